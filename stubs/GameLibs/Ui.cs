// Stand-in for the game's UI libraries (TMPro, HMUI): only the members the plug-in and the game
// stand-in call. The game program shows the views of the presented flow coordinator.
using System;
using System.Collections.Generic;
using System.Linq;
using BeatSaberMarkupLanguage.Components.Settings;
using UnityEngine;

namespace TMPro
{
    public class TextMeshProUGUI : MonoBehaviour
    {
        public string text;
    }
}

namespace HMUI
{
    public class ViewController : MonoBehaviour
    {
        private bool _wasActivatedBefore;

        public void __Activate(bool addedToHierarchy, bool screenSystemEnabling)
        {
            gameObject.SetActive(true);
            DidActivate(!_wasActivatedBefore, addedToHierarchy, screenSystemEnabling);
            _wasActivatedBefore = true;
        }

        public void __Deactivate(bool removedFromHierarchy, bool deactivateGameObject, bool screenSystemDisabling)
        {
            if (deactivateGameObject)
                gameObject.SetActive(false);
        }

        protected virtual void DidActivate(bool firstActivation, bool addedToHierarchy, bool screenSystemEnabling)
        {
        }
    }

    public class FlowCoordinator : MonoBehaviour
    {
        /// <summary>
        /// The flow whose views the screen shows; the main menu has none.
        /// </summary>
        public static FlowCoordinator Presented;
        public List<ViewController> ViewControllers = new List<ViewController>();
        private bool _wasActivatedBefore;

        public void PresentFlowCoordinator(FlowCoordinator flowCoordinator)
        {
            Presented = flowCoordinator;
            foreach (var view in flowCoordinator.ViewControllers)
                view.__Activate(true, false);
            flowCoordinator.DidActivate(!flowCoordinator._wasActivatedBefore, true, false);
            flowCoordinator._wasActivatedBefore = true;
        }

        /// <summary>
        /// This only moves Presented back to this coordinator; no deactivation callbacks run and
        /// the dismissed views stay active, unlike HMUI, which deactivates them.
        /// </summary>
        public void DismissFlowCoordinator(FlowCoordinator flowCoordinator) => Presented = this;

        /// <summary>
        /// Views are activated left to right.
        /// </summary>
        protected void ProvideInitialViewControllers(ViewController mainViewController, ViewController leftScreenViewController = null, ViewController rightScreenViewController = null)
        {
            ViewControllers = new[] { leftScreenViewController, mainViewController, rightScreenViewController }.Where(v => v != null).ToList();
            foreach (var view in ViewControllers)
                view.__Activate(true, false);
        }

        protected virtual void DidActivate(bool firstActivation, bool addedToHierarchy, bool screenSystemEnabling)
        {
        }

        public virtual void BackButtonWasPressed(ViewController topViewController)
        {
        }
    }

    public class ModalView : MonoBehaviour
    {
        /// <summary>
        /// The animated and moveToCenter arguments are ignored, and finishedCallback is never
        /// called in this stub.
        /// </summary>
        public void Show(bool animated, bool moveToCenter = false, Action finishedCallback = null) => gameObject.SetActive(true);

        public void Hide(bool animated = true, Action finishedCallback = null) => gameObject.SetActive(false);
    }

    public class TableViewScroller
    {
        public enum ScrollPositionType
        {
            Beginning
        }
    }

    public class TableView : MonoBehaviour
    {
        public int SelectedRow = -1;
        public Action Reloaded;
        public Action<int, bool> Selected;

        public void ReloadData()
        {
            SelectedRow = -1;
            Reloaded?.Invoke();
        }

        /// <summary>
        /// Empty in this stub; the real TableView scrolls to the cell.
        /// </summary>
        public void ScrollToCellWithIdx(int idx, TableViewScroller.ScrollPositionType scrollPositionType, bool animated)
        {
        }

        public void SelectCellWithIdx(int idx, bool callbackTable = false)
        {
            SelectedRow = idx;
            Selected?.Invoke(idx, callbackTable);
        }
    }

    public class SimpleTextDropdown
    {
        public DropDownListSetting Setting;

        public void SelectCellWithIdx(int idx) => Setting.Value = Setting.values[idx];
    }

    public class ImageView : MonoBehaviour
    {
        public float skew;
    }
}
