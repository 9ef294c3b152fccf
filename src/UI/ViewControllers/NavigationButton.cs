/*
 * Links a hover hint and click callback to BeatSaberMarkupLanguage markup, which reads the hint
 * via the UIValue field and routes clicks through the UIAction method to the stored callback.
 */
namespace SaberFactory.UI.ViewControllers
{
    using System;
    using BeatSaberMarkupLanguage.Attributes;

    #pragma warning disable 649, 169, 414, 109
    internal class NavigationButton
    {
        [UIValue("HoverHint")] private string _hoverHint;

        public void Select() { }

        public void Deselect() { }

        private event Action _onClickAction;

        public NavigationButton(string hoverHint, Action onClick)
        {
            _hoverHint = hoverHint;
            _onClickAction = onClick;
        }

        [UIAction("OnClick")]
        private void ButtonClicked()
        {
            // A button built with a null callback ignores clicks instead of throwing.
            _onClickAction?.Invoke();
        }
    }
    #pragma warning restore 649, 169, 414, 109
}
