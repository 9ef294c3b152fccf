/*
 * Describes saber parts as read from JSON and keeps the loaded pool of them. A SaberPart carries
 * its descriptor, text and animator properties, blend shapes, transform and materials. After
 * Json.NET fills a part, an OnDeserialized hook rebuilds live Material objects from the stored
 * material data, and a custom saber also builds its trail on the default trail material. SaberPool
 * must be loaded before any lookup. It reads every JSON file of three folders, stamps each part
 * with its file name and loads its cover, and all lookups match that file name.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using SaberFactory.Saber.Serializing;
using SaberFactory.UI.Interfaces;
using UnityEngine;

namespace SaberFactory.PartsInternal
{
    /// <summary>
    /// What the editor asks of the chosen part: whether its materials may be edited, and what hands
    /// them to the material editor.
    /// </summary>
    internal abstract class Part
    {
        /// <summary>
        /// Parts allow editing unless they override this; a custom saber ties it to its
        /// MaterialAllowed flag.
        /// </summary>
        public virtual bool IsMaterialEditingAllowed => true;

        /// <summary>
        /// The object whose materials the editor lists and reverts; a SaberPart returns itself.
        /// </summary>
        public abstract IMaterialDescriptor MaterialSetter { get; }
    }
}

namespace SaberFactory.Saber.Parts
{
    /// <summary>
    /// The names are used as text. The editor finds a saber's slot property by a name that starts
    /// with the category's name, so renaming a member changes which slot is found.
    /// </summary>
    internal enum EPartCategory
    {
        Blade,
        Emitter,
        Hilt,
        Pommel
    }

    /// <summary>
    /// In SaberPool.GetParts, Halo picks the halo pool and any other value picks the ordinary
    /// parts.
    /// </summary>
    internal enum EPartSubCategory
    {
        Model,
        Halo
    }

    /// <summary>
    /// Records which of PartProperties' two dictionaries a saved prop came from.
    /// </summary>
    internal enum EPropType
    {
        Text,
        Animator
    }

    internal class PartDescriptor
    {
        public string Name;
        public string Author;
        public EPartCategory Category;
        public string CoverFile;
        /// <summary>
        /// Not in the JSON; SaberPool loads it from CoverFile, beside the part's file.
        /// </summary>
        [JsonIgnore] public Texture2D Cover;
    }

    internal class PartProperties
    {
        /// <summary>
        /// Text values and animator floats are kept apart, and each SetProperty overload picks its
        /// dictionary by the value's type.
        /// </summary>
        public Dictionary<string, string> Text = new Dictionary<string, string>();
        public Dictionary<string, float> Animator = new Dictionary<string, float>();

        /// <summary>
        /// With onlyExisting, a property the part doesn't have is left out.
        /// </summary>
        public void SetProperty(string name, string value, bool onlyExisting) => Set(Text, name, value, onlyExisting);

        public void SetProperty(string name, float value, bool onlyExisting) => Set(Animator, name, value, onlyExisting);

        /// <summary>
        /// Indexer assignment adds or overwrites. With onlyExisting false, a call can add a name
        /// the part never had; e.g. setting "Spin" to 2 adds Spin.
        /// </summary>
        private static void Set<T>(Dictionary<string, T> properties, string name, T value, bool onlyExisting)
        {
            if (!onlyExisting || properties.ContainsKey(name))
                properties[name] = value;
        }
    }

    internal class BlendShapes : Dictionary<string, float>
    {
        /// <summary>
        /// A merge: names in shapes overwrite or are added, and names absent from shapes keep their
        /// weights.
        /// </summary>
        public void ApplyShapeData(Dictionary<string, float> shapes)
        {
            foreach (var shape in shapes)
                this[shape.Key] = shape.Value;
        }
    }

    /// <summary>
    /// A part as its file describes it; the materials start from the file's and revert to them.
    /// </summary>
    internal class SaberPart : PartsInternal.Part, IMaterialDescriptor
    {
        /// <summary>
        /// Set by SaberPool from the file's name, extension included, and used as the key of every
        /// lookup.
        /// </summary>
        [JsonIgnore] public string FileName;
        public PartDescriptor Descriptor;
        public PartProperties Properties = new PartProperties();
        /// <summary>
        /// Null for parts that have none.
        /// </summary>
        public BlendShapes BlendShapes;
        /// <summary>
        /// Changed in place by the four setters below; FromPart saves this same object.
        /// </summary>
        public PartTransform Transform = new PartTransform();
        /// <summary>
        /// The file's materials as data, read from the "Materials" key. Nothing here changes them,
        /// so reverting always goes back to the file's values.
        /// </summary>
        [JsonProperty("Materials")] private List<MaterialSerializable> _materialData = new List<MaterialSerializable>();
        /// <summary>
        /// The live materials the editor changes. They are built from _materialData after
        /// deserialization and rebuilt on revert.
        /// </summary>
        private Material[] _materials;

        public override IMaterialDescriptor MaterialSetter => this;

        public Material[] GetMaterials() => _materials;

        public void SetMaterials(Material[] materials) => _materials = materials;

        /// <summary>
        /// Each entry is named by its material's current name.
        /// </summary>
        public List<NamedMaterial> GetNamedMaterials() => _materials.Select(m => new NamedMaterial(m.name, m)).ToList();

        /// <summary>
        /// Builds a fresh Material from the stored data with no base and puts it in the array. An
        /// index outside either list throws.
        /// </summary>
        public void RevertMaterial(int index) => _materials[index] = _materialData[index].ToMaterial(null);

        /// <summary>
        /// Replaces the whole array, so a caller still holding the array from an earlier
        /// GetMaterials keeps the edited materials.
        /// </summary>
        public void RevertAllMaterials() => _materials = _materialData.Select(m => m.ToMaterial(null)).ToArray();

        public void SetWidth(float width) => Transform.Width = width;

        public void SetFlipped(bool flipped) => Transform.Flipped = flipped;

        public void SetZOffset(float zOffset) => Transform.ZOffset = zOffset;

        public void SetZRotation(float zRotation) => Transform.ZRotation = zRotation;

        /// <summary>
        /// Runs after Json.NET has filled _materialData, so the live materials exist as soon as a
        /// part is read.
        /// </summary>
        [OnDeserialized]
        private void LoadMaterials(StreamingContext context) => RevertAllMaterials();
    }

    /// <summary>
    /// A type of its own so SaberPool can load halos from their own folder and return them for the
    /// Halo subcategory.
    /// </summary>
    internal class SaberHaloPart : SaberPart
    {
    }

    /// <summary>
    /// The permission flags come from the API only; until then everything is forbidden.
    /// </summary>
    internal class CustomSaberPart : SaberPart
    {
        [JsonIgnore] public Material Trail;
        [JsonIgnore] public bool HalosAllowed;
        [JsonIgnore] public bool MaterialAllowed;
        [JsonIgnore] public bool TrailEditAllowed;
        /// <summary>
        /// When the file has no "Trail" key, the initializer's empty data is used. The trail then
        /// is a copy of the default trail material.
        /// </summary>
        [JsonProperty("Trail")] private MaterialSerializable _trailData = new MaterialSerializable();

        public override bool IsMaterialEditingAllowed => MaterialAllowed;

        /// <summary>
        /// Json.NET runs the base class's OnDeserialized callback before this one, so the part
        /// materials are built first, then the trail.
        /// </summary>
        [OnDeserialized]
        private void LoadTrail(StreamingContext context) => Trail = _trailData.ToMaterial(SaberAssets.DefaultTrailMat);
    }

    /// <summary>
    /// A shader the plug-in offers, with the categories it is listed under; ToMaterial looks
    /// shaders up by GetName.
    /// </summary>
    internal class SaberShader
    {
        public Shader Shader;
        public PartDescriptor _descriptor;
        public List<string> Categories;

        public string GetName() => Shader.name;
    }

    internal static class SaberPool
    {
        /// <summary>
        /// Relative to the working directory; the three pools are subfolders of it.
        /// </summary>
        private const string PartsPath = "UserData/SaberFactory";

        /// <summary>
        /// Load replaces each pool whole, so lists handed out earlier keep the old parts.
        /// </summary>
        private static List<SaberPart> Parts = new List<SaberPart>();
        private static List<SaberHaloPart> Halos = new List<SaberHaloPart>();
        public static List<CustomSaberPart> CustomSabers = new List<CustomSaberPart>();

        public static void Load()
        {
            Parts = Load<SaberPart>("Parts");
            Halos = Load<SaberHaloPart>("Halos");
            CustomSabers = Load<CustomSaberPart>("CustomSabers");
        }

        /// <summary>
        /// Matches the whole file name, extension included; null when no part has it.
        /// </summary>
        public static SaberPart GetPartByName(string name) => Parts.FirstOrDefault(p => p.FileName == name);

        public static SaberHaloPart GetHaloByName(string name) => Halos.FirstOrDefault(p => p.FileName == name);

        public static CustomSaberPart GetCustomSaberByName(string name) => CustomSabers.FirstOrDefault(p => p.FileName == name);

        /// <summary>
        /// Filters lazily over the pool chosen at call time. E.g. Hilt with Model yields the parts
        /// whose descriptor says Hilt, while Hilt with Halo searches the halos.
        /// </summary>
        public static IEnumerable<SaberPart> GetParts(EPartCategory category, EPartSubCategory subCategory) =>
            (subCategory == EPartSubCategory.Halo ? Halos : Parts.AsEnumerable()).Where(p => p.Descriptor.Category == category);

        /// <summary>
        /// Every json file in the folder is a part; its cover image sits beside it.
        /// </summary>
        private static List<T> Load<T>(string folder) where T : SaberPart
        {
            // A missing folder gives an empty pool, not an error.
            var dir = new DirectoryInfo(Path.Combine(PartsPath, folder));
            if (!dir.Exists)
                return new List<T>();
            return dir.GetFiles("*.json").Select(file =>
            {
                // A file that can't be parsed throws out of SaberPool.Load, and the pools after it
                // keep their earlier lists.
                var part = JsonConvert.DeserializeObject<T>(File.ReadAllText(file.FullName));
                part.FileName = file.Name;
                // The cover path is resolved against the part's own folder.
                part.Descriptor.Cover = TextureDatabase.LoadTexture(Path.Combine(dir.FullName, part.Descriptor.CoverFile ?? ""));
                return part;
            }).ToList();
        }
    }
}
