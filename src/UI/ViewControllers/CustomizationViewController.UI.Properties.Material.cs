/*
 * Backs one row of a material editor, bound to a single shader property of a single Material.
 * After BSML parses the row, Setup reads the property's current value and shows the matching
 * control: a checkbox for _UseColorScheme, a swatch for colours and textures, or a slider for
 * floats and ranges. Edits write straight into the Material, either through the property setters
 * or through a shared colour picker or texture picker. The texture picker acts on whichever row
 * last set the static CurrentProperty.
 */
using System;
using System.Collections.Generic;
using BeatSaberMarkupLanguage;
using BeatSaberMarkupLanguage.Attributes;
using HMUI;
using UnityEngine;
using UnityEngine.UI;

namespace SaberFactory.UI.ViewControllers
{
    /// <summary>
    /// The object that's being passed to each table cell
    /// </summary>
    internal class UIMaterialPropertyObject
    {
        /// <summary>
        /// Holds only the most recently opened row, so opening another row's texture picker
        /// replaces it.
        /// </summary>
        public static UIMaterialPropertyObject CurrentProperty;

        private BeatSaberMarkupLanguage.Components.ModalColorPicker _modalColorPicker;
        private ModalView _modalTexturePicker;

        public Material Material;


        // Colours, textures and the colour scheme
        [UIValue("Name")] public string ReadableName;

        public string PropertyName;
        private UnityEngine.Rendering.ShaderPropertyType Type;

        [UIObject("ColorTextureContainer")] private GameObject _colorContainer;
        [UIComponent("TextureImage")] public RawImage TextureImage;


        // Floats
        [UIObject("FloatContainer")] private GameObject _floatContainer;

        private float _backedFloatValue;

        /// <summary>
        /// Setup writes the backing field directly, so loading the value from the material does not
        /// write it back; every set through this property reaches the material at once.
        /// </summary>
        [UIValue("FloatValue")]
        private float _floatValue
        {
            get => _backedFloatValue;
            set
            {
                _backedFloatValue = value;
                Material.SetFloat(PropertyName, value);
            }
        }

        [UIComponent("FloatValueSlider")] private BeatSaberMarkupLanguage.Components.Settings.GenericSliderSetting _floatValueSlider;


        // Bools
        [UIObject("BoolContainer")] private GameObject _boolContainer;

        private bool _backedBoolValue;

        /// <summary>
        /// Stored in the material as a float: 1 for checked, 0 for unchecked.
        /// </summary>
        [UIValue("BoolValue")]
        private bool _boolValue
        {
            get => _backedBoolValue;
            set
            {
                _backedBoolValue = value;
                Material.SetFloat(PropertyName, value ? 1 : 0);
            }
        }

        [UIComponent("BoolValueCheckbox")] private BeatSaberMarkupLanguage.Components.Settings.CheckboxSetting _boolValueCheckbox;


        /// <summary>
        /// A list of the properties to be ignored - most of these are internal Unity properties
        /// </summary>
        public static List<string> IgnoredProperties = new() {"__dirty", "_texcoord"};


        public UIMaterialPropertyObject(int propIndex, string propName, string propDescription, Material material, BeatSaberMarkupLanguage.Components.ModalColorPicker modalColorPicker, ModalView modalTexturePicker)
        {
            PropertyName = propName;
            ReadableName = propDescription;
            // propIndex must be this property's index in the material's shader, because the type
            // is looked up by index while the name is stored separately.
            Type = material.shader.GetPropertyType(propIndex);
            Material = material;

            _modalColorPicker = modalColorPicker;
            _modalTexturePicker = modalTexturePicker;
        }

        [UIAction("#post-parse")]
        public void Setup()
        {
            // && binds tighter than ||, so the slider hides for any type that is not Float or
            // Range and also for _UseColorScheme; a Float property named _UseColorScheme gets only
            // the checkbox.
            if (Type != UnityEngine.Rendering.ShaderPropertyType.Range && Type != UnityEngine.Rendering.ShaderPropertyType.Float || PropertyName == "_UseColorScheme")
            {
                _floatContainer.SetActive(false);
            }

            if (PropertyName == "_UseColorScheme")
            {
                _boolContainer.SetActive(true);
                // Values above 0.5 count as on, so 0.4 reads as off and 1 reads as on.
                _backedBoolValue = Material.GetFloat("_UseColorScheme") > 0.5;
                // ReceiveValue makes the checkbox read the value just stored in the backing field.
                _boolValueCheckbox.ReceiveValue();
                // Returns early so the type branches below do not also show a swatch or a slider
                // for this row.
                return;
            }

            if (Type == UnityEngine.Rendering.ShaderPropertyType.Color)
            {
                TextureImage.texture = null;
                TextureImage.color = Material.GetColor(PropertyName);
                _colorContainer.SetActive(true);
            }
            else if (Type == UnityEngine.Rendering.ShaderPropertyType.Texture)
            {
                TextureImage.texture = Material.GetTexture(PropertyName);
                // A white tint lets the texture show in its own colours.
                TextureImage.color = UnityEngine.Color.white;
                _colorContainer.SetActive(true);
            }
            else if (Type == UnityEngine.Rendering.ShaderPropertyType.Range || Type == UnityEngine.Rendering.ShaderPropertyType.Float)
            {
                _backedFloatValue = Material.GetFloat(PropertyName);
                _floatValueSlider.ReceiveValue();
            }
        }


        [UIAction("ChangeColorTexture")]
        private void ChangeColor()
        {
            if (Type == UnityEngine.Rendering.ShaderPropertyType.Color)
            {
                _modalColorPicker.CurrentColor = TextureImage.color;
                // Keeps the colour from before editing so the cancel handler can restore it.
                var ogColor = TextureImage.color;
                // Done only updates the swatch, since onChange has already written each picked
                // colour into the material.
                _modalColorPicker.doneEvent = color => { TextureImage.color = color; };
                _modalColorPicker.cancelEvent = () =>
                {
                    TextureImage.color = ogColor;
                    Material.SetColor(PropertyName, ogColor);
                };
                // Bound by reflection; Type.GetMethod without flags finds only public methods, so
                // OnColorChange must stay public and keep its name.
                _modalColorPicker.onChange = new(this, GetType().GetMethod("OnColorChange"), true);
                _modalColorPicker.modalView.Show(true);
            }
            else if (Type == UnityEngine.Rendering.ShaderPropertyType.Texture)
            {
                // Here's the thing- since you can't pass an instance of a component through an action,
                // we'll create a static variable which stores the CURRENT propertyobject,
                // So that SelectTexture knows which one to operate on.
                CurrentProperty = this;
                _modalTexturePicker.Show(true);
            }
        }

        public void SelectTexture(Texture2D texture)
        {
            // "Select" button click event
            Material.SetTexture(PropertyName, texture);
            TextureImage.texture = texture;
            _modalTexturePicker.Hide();
        }


        public void OnColorChange(UnityEngine.Color color)
        {
            // Change as the colour picker changes
            Material.SetColor(PropertyName, color);
        }

        public void ClearTexture()
        {
            // Null clears the material's texture slot, and the swatch is emptied to match.
            Material.SetTexture(PropertyName, null);
            TextureImage.texture = null;
            _modalTexturePicker.Hide();
        }
    }
}
