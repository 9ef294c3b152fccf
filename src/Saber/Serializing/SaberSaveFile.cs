/*
 * Data shapes for writing a saber design as JSON: the whole save, a part's transform and props,
 * and materials by value. Each FromX method copies a live part through FromPart. FromPart records
 * the file name, snapshots the materials with MaterialSerializable.FromMaterial and flattens both
 * property dictionaries into one typed prop list. MaterialSerializable.ToMaterial goes the other
 * way and rebuilds a Material from the stored values, over an optional base material.
 */
using System.Collections.Generic;
using System.Linq;
using SaberFactory.Saber.Parts;
using UnityEngine;
using UnityEngine.Rendering;

namespace SaberFactory.Saber.Serializing
{
    internal class SaberSaveFile
    {
        public Dictionary<string, SaberPartSerializable> SaberParts;
        public Dictionary<string, SaberHaloSerializable> SaberHalos;
        public MaterialSerializable TrailMaterial;
        public float TrailWidth;
        public float TrailLength;
        public CustomSaberSerializable CustomSaber;
        public MaterialSerializable CustomSaberTrailMaterial;
        public bool UseCustomSaberTrail;
    }

    internal class PartTransform
    {
        /// <summary>
        /// Width starts at 1, while the offset and rotation start at 0 and Flipped at false; fields
        /// missing from the JSON keep these.
        /// </summary>
        public float Width = 1;
        public bool Flipped;
        public float ZOffset;
        public float ZRotation;
    }

    internal class PropSerializable
    {
        public string Name;
        public EPropType PropType;
        /// <summary>
        /// FromPart puts a string here for Text props and a float for Animator props. Because the
        /// field is typed object, after reading JSON back PropType, not the value's runtime type,
        /// tells which kind it was.
        /// </summary>
        public object Value;
    }

    internal class PartSerializable
    {
        public string Filename;
        public List<MaterialSerializable> Materials;
        public List<PropSerializable> Props;
        public PartTransform Transform;

        /// <summary>
        /// The materials are converted now, so later edits to them don't show in the result.
        /// Transform is the part's own object, though, so later edits to it do show. Props list
        /// text first, then animator values; e.g. Text {Label: "A"} and Animator {Spin: 0.5} give
        /// Label/Text/"A", then Spin/Animator/0.5.
        /// </summary>
        protected static T FromPart<T>(SaberPart part) where T : PartSerializable, new() => new T
        {
            Filename = part.FileName,
            Materials = part.GetMaterials().Select(MaterialSerializable.FromMaterial).ToList(),
            Props = part.Properties.Text.Select(p => new PropSerializable { Name = p.Key, PropType = EPropType.Text, Value = p.Value })
                .Concat(part.Properties.Animator.Select(p => new PropSerializable { Name = p.Key, PropType = EPropType.Animator, Value = p.Value })).ToList(),
            Transform = part.Transform
        };
    }

    internal class SaberPartSerializable : PartSerializable
    {
        public Dictionary<string, float> Shapes;

        public static SaberPartSerializable FromSaberPart(SaberPart part)
        {
            var result = FromPart<SaberPartSerializable>(part);
            // The part's own BlendShapes object, not a copy; null for parts that have none.
            result.Shapes = part.BlendShapes;
            return result;
        }
    }

    /// <summary>
    /// Halos and custom sabers save only what FromPart copies; only ordinary parts keep blend
    /// shapes.
    /// </summary>
    internal class SaberHaloSerializable : PartSerializable
    {
        public static SaberHaloSerializable FromHalo(SaberHaloPart part) => FromPart<SaberHaloSerializable>(part);
    }

    internal class CustomSaberSerializable : PartSerializable
    {
        public static CustomSaberSerializable FromCustomSaber(CustomSaberPart part) => FromPart<CustomSaberSerializable>(part);
    }

    /// <summary>
    /// A material by its shader's name and values; textures by their file.
    /// </summary>
    internal class MaterialSerializable
    {
        public string Name;
        public string Shader;
        /// <summary>
        /// Values keyed by shader property name. FromMaterial fills them and ToMaterial applies
        /// them in the order floats, colours, textures.
        /// </summary>
        public Dictionary<string, float> Floats = new Dictionary<string, float>();
        public Dictionary<string, Color> Colors = new Dictionary<string, Color>();
        public Dictionary<string, string> Textures = new Dictionary<string, string>();

        /// <summary>
        /// Keeps every value that the material's shader lists.
        /// </summary>
        public static MaterialSerializable FromMaterial(Material material)
        {
            var result = new MaterialSerializable { Name = material.name, Shader = material.shader.name };
            for (int i = 0; i < material.shader.GetPropertyCount(); i++)
            {
                var name = material.shader.GetPropertyName(i);
                switch (material.shader.GetPropertyType(i))
                {
                    case ShaderPropertyType.Color:
                        result.Colors[name] = material.GetColor(name);
                        break;
                    case ShaderPropertyType.Texture:
                        // A texture is kept by its name only; an empty slot saves null.
                        result.Textures[name] = material.GetTexture(name)?.name;
                        break;
                    // Range properties are stored as plain floats, so they come back through
                    // SetFloat.
                    case ShaderPropertyType.Float:
                    case ShaderPropertyType.Range:
                        result.Floats[name] = material.GetFloat(name);
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// The values over a copy of baseMaterial, on the named shader if the plug-in has it. With no
        /// base, a new material of the named shader.
        /// </summary>
        public Material ToMaterial(Material baseMaterial)
        {
            // Looks the saved shader name up among the shaders in the "All" category; an unknown
            // name gives null.
            var shader = ShaderDatabase.GetByCategory("All").FirstOrDefault(s => s.GetName() == Shader)?.Shader;
            // Unity's bool test is false for a null or destroyed material, so either case takes
            // the named shader.
            var material = baseMaterial ? new Material(baseMaterial) : new Material(shader);
            // A null saved name keeps the name the new material already has.
            material.name = Name ?? material.name;
            // With a base material, the copy takes the saved shader when that shader is known and
            // otherwise keeps the base's shader.
            if (shader)
                material.shader = shader;
            foreach (var value in Floats)
                material.SetFloat(value.Key, value.Value);
            foreach (var value in Colors)
                material.SetColor(value.Key, value.Value);
            // Each texture is loaded again through TextureDatabase by its saved name.
            foreach (var value in Textures)
                material.SetTexture(value.Key, TextureDatabase.LoadTexture(value.Value));
            return material;
        }
    }
}
