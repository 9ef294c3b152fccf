/*
 * Gives every active ImageView on a game object and its descendants the same skew; inactive
 * children are skipped.
 */
using HMUI;
using UnityEngine;

namespace SaberFactory.Helpers
{
    internal static class UIHelpers
    {
        public static void SetSkew(GameObject gameObject, float skew)
        {
            foreach (var image in gameObject.GetComponentsInChildren<ImageView>())
                image.skew = skew;
        }
    }
}
