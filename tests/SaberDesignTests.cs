/*
 * Checks the saber pool loaded from UserData and the save system that writes a saber design to
 * JSON and reads it back. Parts come from the shared pool, so loading writes materials, properties
 * and transforms into those same pool instances. The round-trip test therefore changes them,
 * saves, resets them and checks that loading brings the saved values back.
 */
using System;
using System.IO;
using System.Linq;
using SaberFactory.Saber;
using SaberFactory.Saber.Parts;
using SaberFactory.Saber.Serializing;
using UnityEngine;
using Xunit;

namespace Tests
{
    [Collection("Game")]
    public class SaberDesignTests
    {
        private readonly GameFixture _game;
        /// <summary>
        /// Each test instance gets its own temp folder, so saved files do not collide.
        /// </summary>
        private readonly FileInfo _file = new FileInfo(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + "/Saber.json"));

        public SaberDesignTests(GameFixture game)
        {
            _game = game;
            _file.Directory.Create();
        }

        [Fact]
        public void PoolLoadsPartsHalosAndCustomSabersFromUserData()
        {
            Assert.Equal(4, _game.Hilt.Descriptor.Cover.width);
            Assert.Equal(new[] { "Grip: SaberFactory/Standard", "Ring: SaberFactory/Glow" }, _game.Hilt.GetMaterials().Select(m => m.name + ": " + m.shader.name));
            Assert.Equal(new[] { "Engraving" }, _game.Hilt.Properties.Text.Keys);
            Assert.Equal(new[] { "Open" }, _game.Hilt.Properties.Animator.Keys);
            Assert.Equal(new[] { "Length" }, _game.Hilt.BlendShapes.Keys);
            // A part without blend shapes has null and not an empty dictionary.
            Assert.Null(SaberPool.GetPartByName("plain-blade.json").BlendShapes);
            Assert.Equal(EPartCategory.Hilt, SaberPool.GetHaloByName("ring-halo.json").Descriptor.Category);
            Assert.Equal("Neon trail", _game.Neon.Trail.name);
        }

        [Fact]
        public void SavedDesignComesBackWhole()
        {
            var halo = SaberPool.GetHaloByName("ring-halo.json");
            var saber = new SFSaber { Hilt = _game.Hilt, HiltHalo = halo, TrailWidth = 3, TrailLength = 9, CustomSaber = _game.Neon, UseCustomSaberTrail = true };
            // Changes only Ring's colour, so Grip's glossiness should come back at its own 0.5.
            _game.Hilt.GetMaterials()[1].SetColor("_Color", new Color(1, 0, 0));
            _game.Hilt.Properties.SetProperty("Engraving", "Mine", true);
            _game.Hilt.Properties.SetProperty("Open", 0.5f, true);
            _game.Hilt.BlendShapes["Length"] = 0.7f;
            _game.Hilt.SetWidth(2);
            _game.Hilt.SetFlipped(true);
            halo.SetZRotation(45);
            saber.TrailMaterial.SetFloat("_Brightness", 4);
            _game.Neon.Trail.SetFloat("_Brightness", 5);
            _game.Neon.GetMaterials()[0].SetColor("_Color", new Color(0, 0, 1));
            SaberSaveSystem.SaveSaber(saber, _file);
            // The file is indented JSON with parts under SaberParts.
            Assert.Contains("\n  \"SaberParts\": {", File.ReadAllText(_file.FullName).Replace("\r", ""));

            // Every saved value is reset or changed so the checks below can only pass if loading
            // restored them.
            _game.Hilt.RevertAllMaterials();
            _game.Hilt.Properties.SetProperty("Engraving", "SF", true);
            _game.Hilt.Properties.SetProperty("Open", 0f, true);
            _game.Hilt.BlendShapes["Length"] = 0;
            _game.Hilt.SetWidth(1);
            _game.Hilt.SetFlipped(false);
            halo.SetZRotation(0);
            _game.Neon.RevertAllMaterials();
            _game.Neon.Trail.SetFloat("_Brightness", 2);
            var loaded = new SFSaber();
            SaberSaveSystem.LoadSaber(loaded, _file);

            // Loading looks parts up in the pool by name, so the slots hold the pool's instances.
            Assert.Same(_game.Hilt, loaded.Hilt);
            Assert.Same(halo, loaded.HiltHalo);
            // The Blade slot was empty when saved, so it stays empty.
            Assert.Null(loaded.Blade);
            Assert.Equal(new Color(1, 0, 0), _game.Hilt.GetMaterials()[1].GetColor("_Color"));
            Assert.Equal(0.5f, _game.Hilt.GetMaterials()[0].GetFloat("_Glossiness"));
            Assert.Equal("Mine", _game.Hilt.Properties.Text["Engraving"]);
            Assert.Equal(0.5f, _game.Hilt.Properties.Animator["Open"]);
            Assert.Equal(0.7f, _game.Hilt.BlendShapes["Length"]);
            Assert.Equal(2, _game.Hilt.Transform.Width);
            Assert.True(_game.Hilt.Transform.Flipped);
            Assert.Equal(45, halo.Transform.ZRotation);
            Assert.Equal(4, loaded.TrailMaterial.GetFloat("_Brightness"));
            Assert.Equal("SaberFactory/Trail", loaded.TrailMaterial.shader.name);
            Assert.Equal(3, loaded.TrailWidth);
            Assert.Equal(9, loaded.TrailLength);
            Assert.Same(_game.Neon, loaded.CustomSaber);
            Assert.Equal(5, _game.Neon.Trail.GetFloat("_Brightness"));
            Assert.Equal(new Color(0, 0, 1), _game.Neon.GetMaterials()[0].GetColor("_Color"));
            Assert.True(loaded.UseCustomSaberTrail);
        }

        [Fact]
        public void EmptySlotsAreNotWrittenAndWhatTheFileLacksStays()
        {
            // Slots are listed by name in alphabetical order, and PommelHalo is the last halo
            // slot.
            Assert.Equal(new[] { "Blade", "Emitter", "Hilt", "Pommel" }, new SFSaber().PartNames(EPartSubCategory.Model).Select(p => p.Name));
            Assert.Equal("PommelHalo", new SFSaber().PartNames(EPartSubCategory.Halo).Last().Name);
            // Empty slots are left out of the file, but CustomSaber is written even when null.
            SaberSaveSystem.SaveSaber(new SFSaber { Hilt = _game.Hilt }, _file);
            var saved = File.ReadAllText(_file.FullName);
            Assert.Contains("\"Hilt\"", saved);
            Assert.DoesNotContain("\"Blade\"", saved);
            Assert.Contains("\"CustomSaber\": null", saved);

            var blade = SaberPool.GetPartByName("plain-blade.json");
            var saber = new SFSaber { Hilt = blade, TrailWidth = 7 };
            // A missing file leaves the saber as it was.
            SaberSaveSystem.LoadSaber(saber, new FileInfo("missing.json"));
            Assert.Equal(7, saber.TrailWidth);

            // A part name not in the pool keeps the slot's current part, but the other values are
            // still read. TrailWidth comes back as 1, the value the saved empty saber held.
            File.WriteAllText(_file.FullName, saved.Replace("basic-hilt.json", "gone.json"));
            SaberSaveSystem.LoadSaber(saber, _file);
            Assert.Same(blade, saber.Hilt);
            Assert.Equal(1, saber.TrailWidth);
        }

        [Fact]
        public void FailuresAreLoggedAndDoNotStopTheGame()
        {
            // Loading fails on broken JSON, and saving fails on a custom saber with no loaded
            // data.
            File.WriteAllText(_file.FullName, "{ broken");
            var saber = new SFSaber { TrailWidth = 7 };
            var log = new StringWriter();
            var console = Console.Out;
            Console.SetOut(log);
            try
            {
                SaberSaveSystem.LoadSaber(saber, _file);
                SaberSaveSystem.SaveSaber(new SFSaber { CustomSaber = new CustomSaberPart() }, _file);
            }
            finally
            {
                Console.SetOut(console);
            }
            // Both failures are logged, the saber keeps its width and the file keeps its old
            // content.
            Assert.Equal(7, saber.TrailWidth);
            Assert.Contains("[DEBUG @ SaberFactory] Failed loading Saber", log.ToString());
            Assert.Contains("[DEBUG @ SaberFactory] Failed saving Saber", log.ToString());
            Assert.Equal("{ broken", File.ReadAllText(_file.FullName));
        }
    }
}
