/*
 * Presents one SaberShader in a BSML list cell. Name and author are read from the shader each time
 * they are bound, and the backgrounds are reset to a flat colour on refresh.
 */
using BeatSaberMarkupLanguage;
using BeatSaberMarkupLanguage.Attributes;
using UnityEngine;
using UnityEngine.UI;

namespace SaberFactory.UI.ViewControllers
{
    /// <summary>
    /// The object that's being passed to each table cell
    /// </summary>
    internal class UIShaderObject
    {
        public Saber.Parts.SaberShader SaberShader;

        [UIValue("Name")] public string Name => SaberShader.GetName();

        [UIValue("Author")]
        public string Author
        {
            get
            {
                // A non-empty author gets the " :" prefix, so "X" becomes " :X"; an empty or null
                // author shows nothing.
                return !string.IsNullOrEmpty(SaberShader._descriptor.Author) ? " :" + SaberShader._descriptor.Author : "";
            }
        }

        [UIComponent("TextureImage")] public RawImage TextureImage;

        [UIComponent("HoveredBackground")] public RawImage HoveredBackground;

        [UIComponent("SelectedBackground")] public RawImage SelectedBackground;


        public UIShaderObject(Saber.Parts.SaberShader saberShader)
        {
            SaberShader = saberShader;
        }

        [UIAction("refresh-visuals")]
        public void Refresh(bool selected, bool highlighted)
        {
            // Both flags are ignored; every refresh clears the textures and uses the same list
            // colour.
            HoveredBackground.texture = null;
            HoveredBackground.color = UIConstants.ListCellColor;

            SelectedBackground.texture = null;
            SelectedBackground.color = UIConstants.ListCellColor;
        }
    }
}
