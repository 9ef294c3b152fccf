using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using SaberFactory.Saber.Parts;
using UnityEngine;

namespace SaberFactory.Saber
{
    /// <summary>
    /// A saber design: one model slot and one halo slot per part category, the trail and the custom
    /// saber.
    /// </summary>
    internal class SFSaber
    {
        public SaberPart Blade { get; set; }
        public SaberPart Emitter { get; set; }
        public SaberPart Hilt { get; set; }
        public SaberPart Pommel { get; set; }
        public SaberHaloPart BladeHalo { get; set; }
        public SaberHaloPart EmitterHalo { get; set; }
        public SaberHaloPart HiltHalo { get; set; }
        public SaberHaloPart PommelHalo { get; set; }

        public Material TrailMaterial = new Material(SaberAssets.DefaultTrailMat);
        public float TrailWidth = 1;
        public float TrailLength = 20;
        public CustomSaberPart CustomSaber;
        public bool UseCustomSaberTrail;

        /// <summary>
        /// The slots of the subcategory, each named after its part category.
        /// </summary>
        public IEnumerable<PropertyInfo> PartNames(EPartSubCategory subCategory) =>
            GetType().GetProperties().Where(p => p.PropertyType == (subCategory == EPartSubCategory.Halo ? typeof(SaberHaloPart) : typeof(SaberPart)));
    }

    internal class SaberSet
    {
        public SFSaber LeftSaber = new SFSaber();
    }

    internal static class SaberAssets
    {
        /// <summary>
        /// The plug-in's own trail material, on its first "trail" shader.
        /// </summary>
        public static readonly Material DefaultTrailMat = new Material(ShaderDatabase.GetByCategory("trail").First().Shader) { name = "Trail" };
    }

    /// <summary>
    /// The plug-in's own shaders, which ship with it, by category.
    /// </summary>
    internal static class ShaderDatabase
    {
        private static readonly List<SaberShader> Shaders = Load();

        public static List<string> ShaderCategories => Shaders.SelectMany(s => s.Categories).Distinct().ToList();

        public static List<SaberShader> GetByCategory(string category) => category == "All" ? Shaders : Shaders.Where(s => s.Categories.Contains(category)).ToList();

        private static List<SaberShader> Load()
        {
            using (var reader = new StreamReader(typeof(ShaderDatabase).Assembly.GetManifestResourceStream("SaberFactory.Resources.Shaders.json")))
                return JsonConvert.DeserializeObject<List<SaberShader>>(reader.ReadToEnd());
        }
    }

    internal class SaberTexture
    {
        public string Name;
        public Texture2D Texture;
        public TexturePath Path;
    }

    internal class TexturePath
    {
        public string Author;
    }

    /// <summary>
    /// The textures in the game's UserData folder, one folder per category. A texture in a folder
    /// under its category folder has that folder's name as author.
    /// </summary>
    internal static class TextureDatabase
    {
        private const string TexturesPath = "UserData/SaberFactory/Textures";

        public static List<string> TextureCategories => Directory.Exists(TexturesPath) ? Directory.GetDirectories(TexturesPath).Select(Path.GetFileName).ToList() : new List<string>();

        /// <summary>
        /// "All" gives the textures of every category.
        /// </summary>
        public static List<SaberTexture> GetByCategory(string category)
        {
            var dir = Path.Combine(TexturesPath, category == "All" ? "" : category);
            if (!Directory.Exists(dir))
                return new List<SaberTexture>();
            return Directory.GetFiles(dir, "*.png", SearchOption.AllDirectories).OrderBy(f => f).Select(file =>
            {
                var folders = file.Substring(TexturesPath.Length + 1).Split('/', '\\');
                return new SaberTexture
                {
                    Name = Path.GetFileNameWithoutExtension(file),
                    Texture = LoadTexture(file),
                    Path = new TexturePath { Author = folders.Length > 2 ? folders[1] : "" }
                };
            }).ToList();
        }

        /// <summary>
        /// The texture is named after its file, so a saved material can find it again; no file gives
        /// null.
        /// </summary>
        public static Texture2D LoadTexture(string file)
        {
            if (!File.Exists(file))
                return null;
            var texture = new Texture2D(2, 2) { name = file };
            texture.LoadImage(File.ReadAllBytes(file));
            return texture;
        }
    }
}
