using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace MovieMaker.Controls
{
    public delegate void LayoutViewEventHandler(GuideViewPage guideView);

    /// <summary>
    /// A page of the onboarding guide, laid over ParentContent; LayoutView is raised once the page
    /// is laid out, and again when ParentContent changes size, so the page can place its bubble.
    /// </summary>
    public class GuideViewPage : UserControl
    {
        private UIElement _parentContent;

        public GuideViewPage()
        {
            Loaded += (s, e) => RaiseLayoutView();
        }

        public event LayoutViewEventHandler LayoutView;

        public UIElement ParentContent
        {
            get => _parentContent;
            set
            {
                if (_parentContent is FrameworkElement oldParent)
                {
                    oldParent.SizeChanged -= ParentContent_SizeChanged;
                }
                _parentContent = value;
                if (_parentContent is FrameworkElement newParent)
                {
                    newParent.SizeChanged += ParentContent_SizeChanged;
                }
            }
        }

        private void ParentContent_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            RaiseLayoutView();
        }

        private void RaiseLayoutView()
        {
            if (ParentContent == null || !IsLoaded)
            {
                return;
            }
            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new System.Action(() => LayoutView?.Invoke(this)));
        }
    }
}
