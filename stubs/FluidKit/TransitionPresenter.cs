// Stand-in for FluidKit: only the TransitionPresenter members this program calls (no animation).
using System;
using System.Windows;
using System.Windows.Controls;

namespace FluidKit.Controls
{
    /// <summary>
    /// Shows one of its named children at a time: the last one at first, then the one a transition
    /// goes to.
    /// </summary>
    public class TransitionPresenter : Grid
    {
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            for (int i = 0; i < Children.Count - 1; i++)
            {
                Children[i].Visibility = Visibility.Collapsed;
            }
        }

        public void ApplyTransition(string fromName, string toName)
        {
            foreach (UIElement child in Children)
            {
                var element = child as FrameworkElement;
                if (element == null) continue;
                if (element.Name == fromName) element.Visibility = Visibility.Collapsed;
                if (element.Name == toName) element.Visibility = Visibility.Visible;
            }
        }
    }
}
