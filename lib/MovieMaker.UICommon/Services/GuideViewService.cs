using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using MovieMaker.Bridge;
using MovieMaker.Config.ITF;
using MovieMaker.Controls;
using MovieMaker.GuideService.Interfaces;

namespace MovieMaker.UICommon
{
    /// <summary>
    /// The onboarding guide: an ordered list of pages, shown one at a time over the main window's
    /// content. Completing it is recorded in the user config.
    /// </summary>
    public class GuideViewService : IGuideService
    {
        public const string CompletedKey = "GuideCompleted";

        private readonly IUserConfig _userConfig;
        private readonly List<GuideViewPage> _pages = new List<GuideViewPage>();
        private readonly Dictionary<string, object> _cache = new Dictionary<string, object>();
        private int _index;
        private bool _isShowing;
        private PageAdorner _shown;

        public GuideViewService(IUserConfig userConfig)
        {
            _userConfig = userConfig;
        }

        public void AddPage(GuideViewPage page)
        {
            _pages.Add(page);
        }

        public bool IsShowGuide()
        {
            return _isShowing;
        }

        public void SetCache(string key, object value)
        {
            _cache[key] = value;
        }

        public void ReStart()
        {
            _isShowing = true;
            _index = 0;
            ShowCurrent();
        }

        /// <summary>
        /// Shows the next page; past the last one the guide ends and is recorded as completed.
        /// </summary>
        public void Next()
        {
            _index++;
            if (_index >= _pages.Count)
            {
                Close();
                _userConfig?.Set(CompletedKey, true);
                return;
            }
            ShowCurrent();
        }

        public void CloseView()
        {
            UIThread.Run(Hide);
        }

        public void Close()
        {
            _isShowing = false;
            UIThread.Run(Hide);
        }

        /// <summary>
        /// Marks the current step done, as Next does.
        /// </summary>
        public void Complete()
        {
            Next();
        }

        private void ShowCurrent()
        {
            UIThread.Run(() =>
            {
                Hide();
                if (_index >= _pages.Count || !(Application.Current?.MainWindow?.Content is UIElement content))
                {
                    return;
                }
                var layer = AdornerLayer.GetAdornerLayer(content);
                if (layer == null)
                {
                    return;
                }
                _pages[_index].ParentContent = content;
                _shown = new PageAdorner(content, _pages[_index]);
                layer.Add(_shown);
            });
        }

        private void Hide()
        {
            if (_shown != null)
            {
                AdornerLayer.GetAdornerLayer(_shown.AdornedElement)?.Remove(_shown);
                _shown.Detach();
                _shown = null;
            }
        }

        /// <summary>
        /// Lays a page over the whole of the element it adorns.
        /// </summary>
        private class PageAdorner : Adorner
        {
            private readonly GuideViewPage _page;

            public PageAdorner(UIElement adornedElement, GuideViewPage page)
                : base(adornedElement)
            {
                _page = page;
                AddVisualChild(page);
            }

            /// <summary>
            /// Frees the page, so a later adorner can show it again.
            /// </summary>
            public void Detach()
            {
                RemoveVisualChild(_page);
            }

            protected override int VisualChildrenCount => 1;

            protected override Visual GetVisualChild(int index) => _page;

            protected override Size MeasureOverride(Size constraint)
            {
                _page.Measure(AdornedElement.RenderSize);
                return AdornedElement.RenderSize;
            }

            protected override Size ArrangeOverride(Size finalSize)
            {
                _page.Arrange(new Rect(finalSize));
                return finalSize;
            }
        }
    }
}
