/*
 * Tab buttons for the part navbar, and a shared pair of gradient colours. Each button keeps its
 * category, its subcategory and which of the two it stands for, and shows that one's enum name as
 * its label. Clicks go to the callback the button was built with. Selecting and deselecting only
 * rewrite the underline tags of the label.
 */
using System;
using BeatSaberMarkupLanguage.Attributes;
using SaberFactory.Saber.Parts;
using TMPro;
using UnityEngine;

namespace SaberFactory.UI.UILib
{
    /// <summary>
    /// A navbar button for a part category (side) or subcategory (top). A selected button shows its
    /// label underlined.
    /// </summary>
    internal class CategoryTabButton
    {
        public EPartCategory PartCategory;
        public EPartSubCategory SubPartCategory;
        public bool IsSubPart;
        private Action<CategoryTabButton> _onClick;

        [UIObject("Button")]
        private GameObject _button;

        [UIValue("Name")]
        private string Name => IsSubPart ? SubPartCategory.ToString() : PartCategory.ToString();

        public CategoryTabButton(EPartCategory partCategory, EPartSubCategory subPartCategory, bool isSubPart, Action<CategoryTabButton> onClick)
        {
            PartCategory = partCategory;
            SubPartCategory = subPartCategory;
            IsSubPart = isSubPart;
            _onClick = onClick;
        }

        [UIAction("Click")]
        private void Click() => _onClick(this);

        public void Select() => SelectNavbarButton(_button, true);

        public void Deselect() => SelectNavbarButton(_button, false);

        public static void SelectNavbarButton(GameObject button, bool selected)
        {
            var label = button.GetComponentInChildren<TextMeshProUGUI>();
            // Existing tags are stripped first, so repeated calls never nest them: selecting
            // "Hilt" twice still gives "<u>Hilt</u>", and deselecting gives "Hilt".
            var text = label.text.Replace("<u>", "").Replace("</u>", "");
            label.text = selected ? $"<u>{text}</u>" : text;
        }
    }

    internal static class UIGlobals
    {
        public static Color GradientColor0 = new Color(0.2f, 0.6f, 1f);
        public static Color GradientColor1 = new Color(0.8f, 0.2f, 1f);
    }
}
