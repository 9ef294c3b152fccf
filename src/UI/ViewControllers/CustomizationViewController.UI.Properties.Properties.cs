/*
 * Binds one editable saber property, either a text value or an animator float, to a BSML row.
 * Exactly one descriptor is set, chosen by the constructor used, and the bound values read and
 * write through it. Once the row is parsed, Setup adjusts which containers show and some of the
 * layout.
 */
using BeatSaberMarkupLanguage;
using BeatSaberMarkupLanguage.Attributes;
using BeatSaberMarkupLanguage.Components.Settings;
using UnityEngine;
using UnityEngine.UI;

namespace SaberFactory.UI.ViewControllers
{
    /// <summary>
    /// The object that's being passed to each table cell
    /// </summary>
    internal class UIPropertyObject
    {
        public Saber.SaberProperty<string>.TextDescriptor TextDescriptor;
        public Saber.SaberProperty<float>.AnimatorDescriptor AnimDescriptor;

        [UIObject("StringContainer")] private GameObject _stringContainer;
        [UIObject("FloatContainer")] private GameObject _floatContainer;

        [UIValue("Text")]
        private string text
        {
            // With no text descriptor the field shows an empty string and edits are dropped.
            get => TextDescriptor != null ? TextDescriptor.Get() : "";
            set
            {
                if (TextDescriptor != null)
                    TextDescriptor.Set(value);
            }
        }

        [UIValue("FloatValue")]
        private float floatValue
        {
            // Falls back to 1 when the row is for text.
            get => AnimDescriptor != null ? AnimDescriptor.Get() : 1;
            set
            {
                if (AnimDescriptor != null)
                    AnimDescriptor.Set(value);
            }
        }

        [UIValue("Name")]
        private string name
        {
            get => TextDescriptor != null ? TextDescriptor.Name : AnimDescriptor.Name;
        }

        [UIComponent("Slider")] private GenericSliderSetting _slider;
        [UIComponent("Keyboard")] private StringSetting _keyboard;
        
        
        public UIPropertyObject(Saber.SaberProperty<string>.TextDescriptor descriptor)
        {
            this.TextDescriptor = descriptor;
        }

        public UIPropertyObject(Saber.SaberProperty<float>.AnimatorDescriptor descriptor)
        {
            this.AnimDescriptor = descriptor;
        }


        [UIAction("#post-parse")]
        private void Setup()
        {
            // Only text rows toggle containers; animator rows keep whatever visibility the markup
            // gives them.
            if (TextDescriptor != null)
            {
                _floatContainer.SetActive(false);
                _stringContainer.SetActive(true);
            }

            if (AnimDescriptor != null)
            {
                (_slider.transform.Find("ValuePicker") as RectTransform).sizeDelta = new Vector2(25, 0);
            }

            // Runs for both kinds of row and moves the keyboard modal to z -10 in its parent's
            // space.
            _keyboard.modalKeyboard.transform.localPosition = new Vector3(0, 0, -10);
        }
    }
}
