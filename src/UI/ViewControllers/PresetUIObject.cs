/*
 * Holds one preset's name for a list cell and, when the refresh-visuals action fires, resets both
 * the hover and selection backgrounds to the plain list cell color.
 */
using BeatSaberMarkupLanguage.Attributes;
using UnityEngine.UI;

namespace SaberFactory.UI.ViewControllers {
    internal class PresetUIObject {
        [UIValue("Name")]
        public string Name;
        
        [UIComponent("HoveredBackground")]
        public RawImage HoveredBackground;
        
        [UIComponent("SelectedBackground")]
        public RawImage SelectedBackground;

        /// <summary>
        /// The two RawImage fields are filled in when the cell markup is parsed, so Refresh needs
        /// that to have happened first.
        /// </summary>
        public PresetUIObject(string name) {
            Name = name;
        }

        [UIAction("refresh-visuals")]
        public void Refresh(bool selected, bool highlighted) {
            HoveredBackground.texture = null;
            HoveredBackground.color = UIConstants.ListCellColor;
            
            SelectedBackground.texture = null;
            SelectedBackground.color = UIConstants.ListCellColor;
            
        }
    }
}
