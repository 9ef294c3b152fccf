/*
 * Feeds one saber part, or an empty choice, into a BSML list cell: name and author from the part's
 * descriptor, its cover image after parsing, and flat backgrounds on each refresh.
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
    internal class UISaberPartObject
    {
        public Saber.Parts.SaberPart Part;

        [UIValue("Name")] public string Name;
        [UIValue("Author")] public string Author;

        [UIComponent("TextureImage")] public RawImage TextureImage;

        [UIComponent("HoveredBackground")] public RawImage HoveredBackground;

        [UIComponent("SelectedBackground")] public RawImage SelectedBackground;

        public UISaberPartObject(Saber.Parts.SaberPart part, string nullName = "None")
        {
            // A null part makes the empty row: Part and Author stay null and the name is nullName,
            // "None" by default.
            if (part == null)
            {
                Name = nullName;
                return;
            }

            Part = part;
            Name = part.Descriptor.Name;
            Author = part.Descriptor.Author;
        }

        [UIAction("#post-parse")]
        public void Setup()
        {
            if (Part == null)
                return;

            // Unity's object bool check skips a missing or destroyed cover and leaves TextureImage
            // untouched.
            if (Part.Descriptor.Cover)
                TextureImage.texture = Part.Descriptor.Cover;
        }

        [UIAction("refresh-visuals")]
        public void Refresh(bool selected, bool highlighted)
        {
            // Both flags are ignored; both backgrounds are reset to the list colour every time.
            HoveredBackground.texture = null;
            HoveredBackground.color = UIConstants.ListCellColor;

            SelectedBackground.texture = null;
            SelectedBackground.color = UIConstants.ListCellColor;
        }
    }
}
