/*
 * Tests the material editor on the Basic Hilt's materials. Each test starts from the hilt with all
 * materials reverted and the Grip row selected. The tests then drive the shader list, colour
 * picker, texture dialog, sliders, checkboxes and revert buttons through commands. The results are
 * read back from the live Unity materials.
 */
using SaberFactory;
using SaberFactory.Serializable;
using UnityEngine;
using Xunit;

namespace Tests
{
    [Collection("Game")]
    public class MaterialEditorTests
    {
        private readonly GameFixture _game;

        public MaterialEditorTests(GameFixture game)
        {
            _game = game;
            // xUnit builds a new instance for each test, so this reset runs before every test. It
            // also undoes whatever earlier tests on the shared game left on the hilt.
            _game.Run("click Model", "click Hilt", "select PartList Basic Hilt", "click Revert all", "select materialList Grip");
        }

        /// <summary>
        /// The hilt's first material is Grip and its second is Ring.
        /// </summary>
        private Material Grip => _game.Hilt.GetMaterials()[0];

        [Fact]
        public void MaterialListShowsShaderAndFilteredProperties()
        {
            // Only some properties get rows: Ring's Glow slider and _Cull stay hidden until
            // advanced mode is on.
            var screen = _game.Run("select materialList Ring", "show");
            Assert.Contains("> 1: SaberFactory/Glow", screen);
            Assert.Contains("0: Color | colour RGBA(0.000, 0.500, 1.000, 1.000) | [Change]", screen);
            Assert.DoesNotContain("Glow | FloatValueSlider", screen);
            Assert.DoesNotContain("_Cull", screen);
            Assert.DoesNotContain("dirty", screen);

            screen = _game.Run("set AdvancedMode true", "show");
            Assert.Contains("1: Glow | FloatValueSlider  = 1", screen);
            Assert.True(PluginConfig.Instance.AdvancedMode);
            // Advanced mode is stored in the shared config, so it is turned off again.
            _game.Run("set AdvancedMode false");
        }

        [Fact]
        public void ChoosingAShaderSetsItAndRebuildsTheRows()
        {
            // A new shader rebuilds the rows from that shader's properties, so the Smoothness row
            // is gone.
            var screen = _game.Run("select shaderList SaberFactory/Glow", "show");
            Assert.Equal("SaberFactory/Glow", Grip.shader.name);
            Assert.DoesNotContain("Smoothness", screen);
            Assert.Contains("0: Color", screen);
        }

        [Fact]
        public void ColourPickerAppliesLiveAndCancelRestores()
        {
            // The picker writes to the material while it is open. Cancel puts back the earlier
            // colour, whose red is 0.2.
            _game.Run("click Change", "set color-picker-modal 1,0,0");
            Assert.Equal(new Color(1, 0, 0), Grip.GetColor("_Color"));
            var screen = _game.Run("click Cancel", "show");
            Assert.Equal(0.2f, Grip.GetColor("_Color").r);
            Assert.DoesNotContain("color-picker-modal", screen);

            // Done keeps the picked colour and closes the picker.
            screen = _game.Run("click Change", "set color-picker-modal 0,1,0", "click Done", "show");
            Assert.Equal(new Color(0, 1, 0), Grip.GetColor("_Color"));
            Assert.Contains("0: Color | colour RGBA(0.000, 1.000, 0.000, 1.000)", screen);
        }

        [Fact]
        public void TextureDialogChoosesTexturesByCategoryAndNoneClears()
        {
            // Change#1 opens the texture dialog from the Texture row, row 1. The All category also
            // lists the trail texture fade.
            var screen = _game.Run("click Change#1", "show", "set TextureDropDown All", "show");
            Assert.Contains("TextureDropDown  = part of All|part|trail", screen);
            Assert.Contains("1: fade (Kyle)", screen);

            screen = _game.Run("select textureList stripes", "show");
            // A width of 8 shows the texture was loaded from stripes.png and is not a blank
            // texture under that name.
            Assert.EndsWith("stripes.png", Grip.GetTexture("_MainTex").name);
            Assert.Equal(8, Grip.GetTexture("_MainTex").width);
            Assert.Contains("1: Texture | image stripes.png", screen);
            Assert.DoesNotContain("texture-dialog", screen);

            // None in the dialog sets the texture to null.
            _game.Run("click Change#1", "click None");
            Assert.Null(Grip.GetTexture("_MainTex"));
        }

        [Fact]
        public void SliderWritesFloatsAndColourSchemeCheckboxWritesOneOrZero()
        {
            // The checkbox writes 1 to the float property when ticked and 0 when cleared.
            var screen = _game.Run("set FloatValueSlider 0.8", "set BoolValueCheckbox true", "show");
            Assert.Equal(0.8f, Grip.GetFloat("_Glossiness"));
            Assert.Equal(1, Grip.GetFloat("_UseColorScheme"));
            Assert.Contains("3: Use color scheme | BoolValueCheckbox  = True", screen);
            _game.Run("set BoolValueCheckbox false");
            Assert.Equal(0, Grip.GetFloat("_UseColorScheme"));
        }

        [Fact]
        public void RevertBringsBackThePartsOwnValues()
        {
            // Changes Grip's glossiness and Ring's colour, then reverts with Ring selected. Only
            // Ring returns to its own values and the selection stays on Ring.
            _game.Run("set FloatValueSlider 0.9", "select materialList Ring", "click Change", "set color-picker-modal 1,1,1", "click Done");
            var screen = _game.Run("click Revert material", "show");
            Assert.Equal(0.5f, _game.Hilt.GetMaterials()[1].GetColor("_Color").g);
            Assert.Contains("> 1: Ring", screen);
            Assert.Equal(0.9f, Grip.GetFloat("_Glossiness"));

            // Revert all also brings Grip's glossiness back to 0.5.
            _game.Run("click Revert all");
            Assert.Equal(0.5f, Grip.GetFloat("_Glossiness"));
        }

        [Fact]
        public void ForbiddenCustomSaberIsDisabledUnlessPowerUser()
        {
            // The current user is put back in finally, since tests share the plug-in.
            var user = Plugin.User;
            try
            {
                // With the sample permissions Neon forbids material editing, so its material list
                // is hidden.
                var screen = _game.Run("click Custom Sabers", "select PartList Neon", "show");
                Assert.Contains("Customization for this saber is disabled", screen);
                Assert.DoesNotContain("materialList", screen);

                // A User built from "1" and "1" makes the lock go away here, even though the
                // saber's permissions are unchanged.
                Plugin.User = new User("1", "1");
                screen = _game.Run("select PartList Neon", "show");
                Assert.DoesNotContain("Customization for this saber is disabled", screen);
                Assert.Contains("> 0: Neon", screen);
            }
            finally
            {
                Plugin.User = user;
            }
        }
    }
}
