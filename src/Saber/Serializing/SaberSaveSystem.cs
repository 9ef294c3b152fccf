/*
 * Writes a saber's configuration to a JSON file and rebuilds the saber from one. Saving walks the
 * saber's model and halo part slots, turns each filled slot into a serializable record keyed by
 * slot name, and adds the trail settings and an optional custom saber. Loading reads the same
 * shape back, looks each part up in SaberPool by its saved filename, and applies materials,
 * properties and transform before putting it into its slot. Both methods log failures at debug
 * level and swallow them instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using SaberFactory.Saber.Parts;
using SaberFactory.Serializable;

namespace SaberFactory.Saber.Serializing
{
    class SaberSaveSystem
    {
        public static void SaveSaber(SFSaber saber, FileInfo file)
        {
            // Creates the folder on first save so File.WriteAllText does not fail on a missing
            // directory.
            if (!file.Directory.Exists)
                file.Directory.Create();
            var saberParts = new Dictionary<string, SaberPartSerializable>();
            var haloParts = new Dictionary<string, SaberHaloSerializable>();
            try
            {
                // Empty slots are left out of the dictionary; Add throws if two slots share a
                // name, and the catch below turns that into a logged, unsaved file.
                foreach (var partName in saber.PartNames(EPartSubCategory.Model))
                {
                    var part = (SaberPart)partName.GetValue(saber);
                    if (part != null)
                        saberParts.Add(partName.Name, SaberPartSerializable.FromSaberPart(part));
                }
                foreach (var partName in saber.PartNames(EPartSubCategory.Halo))
                {
                    var part = (SaberHaloPart)partName.GetValue(saber);
                    if (part != null)
                        haloParts.Add(partName.Name, SaberHaloSerializable.FromHalo(part));
                }
                var saveFile = new SaberSaveFile()
                {
                    SaberParts = saberParts,
                    SaberHalos = haloParts,
                    TrailMaterial = MaterialSerializable.FromMaterial(saber.TrailMaterial),
                    TrailWidth = saber.TrailWidth,
                    TrailLength = saber.TrailLength,
                };
                // The custom saber fields stay null when no custom saber is set, and LoadSaber
                // checks for that.
                if (saber.CustomSaber != null)
                {
                    saveFile.CustomSaber = CustomSaberSerializable.FromCustomSaber(saber.CustomSaber);
                    saveFile.CustomSaberTrailMaterial = MaterialSerializable.FromMaterial(saber.CustomSaber.Trail);
                }
                saveFile.UseCustomSaberTrail = saber.UseCustomSaberTrail;
                // Overwrites any existing file at this path.
                File.WriteAllText(file.FullName, JsonConvert.SerializeObject(saveFile, Formatting.Indented));

            }
            catch (Exception ex)
            {
                Plugin.log.Debug("Failed saving Saber: " + ex.Message);
            }
        }

        public static void LoadSaber(SFSaber saber, FileInfo file)
        {
            // A missing file leaves the saber exactly as it was.
            if (!file.Exists) 
                return;
            try
            {
                // A failure anywhere after this point leaves the saber partly loaded, because
                // fields are assigned as they are read.
                var saveFile = JsonConvert.DeserializeObject<SaberSaveFile>(File.ReadAllText(file.FullName)); 
                saber.TrailMaterial = saveFile.TrailMaterial.ToMaterial(SaberAssets.DefaultTrailMat);
                saber.TrailWidth = saveFile.TrailWidth;
                saber.TrailLength = saveFile.TrailLength;

                foreach (var partName in saber.PartNames(EPartSubCategory.Model))
                {
                    // Slots absent from the file, or whose part is no longer in the pool, keep
                    // their current value.
                    if (!saveFile.SaberParts.ContainsKey(partName.Name)) continue;
                    var part = saveFile.SaberParts[partName.Name];
                    var partObject = SaberPool.GetPartByName(part.Filename);
                    if (partObject == null) continue;
                    // Materials, properties, blend shapes and transform are all applied to the
                    // pooled part before it is assigned to the slot.
                    SetPartMaterials(part, partObject);
                    SetProps(part, partObject);
                    partObject.BlendShapes?.ApplyShapeData(part.Shapes);
                    SetPartTransform(part.Transform, partObject);
                    partName.SetValue(saber, partObject);
                }
                foreach (var partName in saber.PartNames(EPartSubCategory.Halo))
                {
                    if (!saveFile.SaberHalos.ContainsKey(partName.Name)) continue;
                    var part = saveFile.SaberHalos[partName.Name];
                    var halo = SaberPool.GetHaloByName(part.Filename);
                    if (halo == null) continue;
                    SetPartMaterials(part, halo);
                    SetProps(part, halo);
                    SetPartTransform(part.Transform, halo);
                    partName.SetValue(saber, halo);
                }
                saber.UseCustomSaberTrail = saveFile.UseCustomSaberTrail;
                if (saveFile.CustomSaber != null)
                {
                    var customSaberSaveData = saveFile.CustomSaber;
                    var customSaber = SaberPool.GetCustomSaberByName(customSaberSaveData.Filename);
                    if (customSaber != null)
                    {
                        SetPartMaterials(customSaberSaveData, customSaber);
                        SetProps(customSaberSaveData, customSaber);
                        SetPartTransform(customSaberSaveData.Transform, customSaber);
                        saber.CustomSaber = customSaber;
                        // The custom saber's current trail material is passed as the base for the
                        // saved one.
                        if (saveFile.CustomSaberTrailMaterial != null)
                            customSaber.Trail = saveFile.CustomSaberTrailMaterial.ToMaterial(customSaber.Trail);
                    }
                }
            }
            catch (Exception ex)
            {
                Plugin.log.Debug("Failed loading Saber: " + ex.Message);
            }
        }
        
        private static void SetPartTransform(PartTransform transform, SaberPart part)
        {
            part.SetWidth(transform.Width);
            part.SetFlipped(transform.Flipped);
            part.SetZOffset(transform.ZOffset);
            part.SetZRotation(transform.ZRotation);
        }
        
        private static void SetPartMaterials(PartSerializable ser, SaberPart part)
        {
            // Sized by the saved material count, and index i is read from both arrays, so the part
            // must have at least that many materials; otherwise the exception ends the whole load.
            var materials = new UnityEngine.Material[ser.Materials.Count];
            var partMaterials = part.GetMaterials();
            for (int i = 0; i < materials.Length; i++)
            {
                materials[i] = ser.Materials[i].ToMaterial(partMaterials[i]);
            }
            part.SetMaterials(materials);
        }

        private static void SetProps(PartSerializable ser, SaberPart part)
        {
            // Each property gets its own try, so one bad value is logged and the rest still apply;
            // property types other than Text and Animator are skipped.
            foreach (var prop in ser.Props)
            {
                try
                {
                    // Json.NET reads untyped JSON numbers with a fraction as double, so animator
                    // values are unboxed as double and then narrowed to float; a whole number in
                    // the file arrives as long, fails this cast and is logged.
                    if (prop.PropType == EPropType.Text)
                        part.Properties.SetProperty(prop.Name, (string)prop.Value, true);
                    else if (prop.PropType == EPropType.Animator)
                        part.Properties.SetProperty(prop.Name, (float)(double)prop.Value, true);
                }
                catch (Exception ex)
                {
                    Plugin.log.Debug($"Couldn't parse prop {prop.Name}({prop.Value} {prop.Value.GetType()}): {ex.Message}");
                }
            }
        }
    }
}
