/*
 * Shared UI values: a list cell colour of white at one-tenth opacity, and the editor's three tabs.
 */
using UnityEngine;

namespace SaberFactory.UI
{
    internal static class UIConstants
    {
        public static Color ListCellColor = new Color(1, 1, 1, 0.1f);
    }

    internal enum ETabSelection
    {
        Part,
        Trail,
        CustomSabers
    }
}
