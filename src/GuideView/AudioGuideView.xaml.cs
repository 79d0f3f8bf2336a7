/*
 * Places a new-feature guide over the audio tab. The host assigns TabItem, and when the base page
 * raises LayoutView, the handler moves the btnBox highlight onto that tab and the popBoxGrid
 * bubble just below it, both in ParentContent coordinates. The close and OK buttons hand control
 * back to the injected guide service through different calls.
 */
using MovieMaker.Controls;
using MovieMaker.GuideService.Interfaces;
using System.Windows;
using System.Windows.Controls;

namespace MovieMaker.MaterialModule.GuideView
{
    /// <summary>
    /// AudioGuideView.xaml 的交互逻辑
    /// </summary>
    public partial class AudioGuideView : GuideViewPage
    {
        #region 字段

        /// <summary>
        /// 音效绑定元素
        /// </summary>
        private TabItem _audioTabItem;

        /// <summary>
        /// 新功能引导服务
        /// </summary>
        private readonly IGuideService _guideService;

        #endregion

        public AudioGuideView(IGuideService guideService)
        {
            InitializeComponent();

            _guideService = guideService;

            // The handler reads _audioTabItem, so TabItem must be assigned before the base page
            // raises LayoutView.
            LayoutView += AudioGuideView_LayoutView;
        }

        /// <summary>
        /// 界面加载完成后处理
        /// </summary>
        /// <param name="guideView"></param>
        private void AudioGuideView_LayoutView(GuideViewPage guideView)
        {
            //计算音效页签的位置，使得气泡框始终在页签下方
            Point tabItemPos = _audioTabItem.TranslatePoint(new Point(0, 0), ParentContent);
            Canvas.SetLeft(btnBox, tabItemPos.X);
            Canvas.SetTop(btnBox, tabItemPos.Y);

            var popBoxLeftOffset = -32;
            // Example: a tab at X=200 with btnBox.Width=80 gives 200-(80+32)/2=144, so the bubble
            // starts 56 units left of the tab.
            tabItemPos.X = tabItemPos.X - (btnBox.Width - popBoxLeftOffset) / 2;
            // The bubble's top sits 10 units above btnBox's rendered bottom edge, so the two
            // overlap slightly.
            tabItemPos.Y = tabItemPos.Y + btnBox.ActualHeight - 10;
            Canvas.SetLeft(popBoxGrid, tabItemPos.X);
            Canvas.SetTop(popBoxGrid, tabItemPos.Y);
        }

        #region Properties

        /// <summary>
        /// 音效绑定元素
        /// </summary>
        public TabItem TabItem
        {
            get { return _audioTabItem; }
            set { _audioTabItem = value; }
        }

        #endregion

        #region 常规命令

        private void closeBtn_Click(object sender, RoutedEventArgs e)
        {
            // Closing goes through CloseView, while OK goes through Complete.
            _guideService.CloseView();
        }

        private void okBtn_Click(object sender, RoutedEventArgs e)
        {
            _guideService.Complete();
        }

        #endregion
    }
}
