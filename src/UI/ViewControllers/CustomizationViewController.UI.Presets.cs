/*
 * Carries a preset's name into a BSML list cell and restyles the cell's background images when the
 * list refreshes.
 */
using BeatSaberMarkupLanguage;
using BeatSaberMarkupLanguage.Attributes;
using Newtonsoft.Json;
using UnityEngine.UI;

namespace SaberFactory.UI.ViewControllers
{
    /// <summary>
    /// The object that's being passed to each table cell
    /// </summary>
    internal class UIPresetObject
    {
        [UIValue("Name")] public string Name;

        [UIComponent("HoveredBackground")] public RawImage HoveredBackground;

        [UIComponent("SelectedBackground")] public RawImage SelectedBackground;

        public UIPresetObject(string name)
        {
            Name = name;
        }

        [UIAction("refresh-visuals")]
        public void Refresh(bool selected, bool highlighted)
        {
            HoveredBackground.texture = null;
            HoveredBackground.color = UIConstants.ListCellColor;

            SelectedBackground.texture = null;
            SelectedBackground.color = UIConstants.ListCellColor;
        }
    }
}
