/*
 * Adds a BSML button under a parent RectTransform, puts the text on the first TextMeshProUGUI
 * found inside it, and returns the button's RectTransform.
 */
using BeatSaberMarkupLanguage.Tags;
using TMPro;
using UnityEngine;

namespace SaberFactory.UI
{
    public static class UIExtensions
    {
        public static RectTransform CreateButton(this RectTransform parent, string text)
        {
            var button = new ButtonTag().CreateObject(parent).transform as RectTransform;
            button.GetComponentInChildren<TextMeshProUGUI>().text = text;
            return button;
        }
    }
}
