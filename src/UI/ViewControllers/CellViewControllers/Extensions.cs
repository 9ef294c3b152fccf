using BeatSaberMarkupLanguage.Components;
using UnityEngine;

namespace SaberFactory.UI.ViewControllers.CellViewControllers
{
    internal static class Extensions
    {
        public static void Destroy(GameObject gameObject)
        {
            Object.Destroy(gameObject);
        }

        /// <summary>
        /// Empties the list's items; the rows go on the next ReloadData.
        /// </summary>
        public static void ClearList(CustomCellListTableData list)
        {
            list.data.Clear();
        }
    }
}
