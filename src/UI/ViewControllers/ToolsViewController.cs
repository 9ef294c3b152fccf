/*
 * Registers itself as the shared instance on Awake so previews can be parented under it; turning
 * its own transform about the vertical axis turns them all.
 */
using HMUI;
using SaberFactory.UI.UILib;
using UnityEngine;

namespace SaberFactory.UI.ViewControllers
{
    /// <summary>
    /// Holds the saber previews and turns them.
    /// </summary>
    internal class ToolsViewController : ViewController, IAnimatedViewController
    {
        public static ToolsViewController Instance;

        private void Awake()
        {
            Instance = this;
        }

        public void SetSaberRotation(float rotation)
        {
            // Sets the angle outright rather than adding to it.
            transform.localEulerAngles = new Vector3(0, rotation, 0);
        }

        public void OnOpen()
        {
        }

        public void OnFullyOpen()
        {
        }

        public void OnExit()
        {
            __Deactivate(true, true, false);
        }
    }
}
