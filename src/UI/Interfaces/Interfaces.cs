using System.Collections.Generic;
using UnityEngine;

namespace SaberFactory.UI.Interfaces
{
    /// <summary>
    /// Hands a part's materials to the material editor and brings back their own values.
    /// </summary>
    internal interface IMaterialDescriptor
    {
        List<NamedMaterial> GetNamedMaterials();

        void RevertMaterial(int index);

        void RevertAllMaterials();
    }

    internal class NamedMaterial
    {
        public string MaterialName;
        public Material Material;

        public NamedMaterial(string materialName, Material material)
        {
            MaterialName = materialName;
            Material = material;
        }
    }

    internal interface IMaterialModifier
    {
    }
}

namespace SaberFactory.UI.UILib
{
    /// <summary>
    /// Called by whatever shows the editor, when it opens, once it is open, and when it is left.
    /// </summary>
    internal interface IAnimatedViewController
    {
        void OnOpen();

        void OnFullyOpen();

        void OnExit();
    }

    internal interface ICustomViewController
    {
    }

    internal interface IContainerHost
    {
        bool IsVisible { set; }
    }
}
