/*
 * Music clip item control that turns clicks on its play, pause and delete buttons into the OnPlay,
 * OnPause and OnDelete routed events. Each event carries the clip model the control is bound to.
 * The model is read from DataContext at click time and wrapped in ClipDisplayRoutedEventArgs, so a
 * listener gets the clicked item without tracking which control sent it.
 */
using MovieMaker.Models.CustomerListBoxModel;
using System.Windows;
using System.Windows.Controls;

namespace MovieMaker.MaterialModule.CustomControls
{
    /// <summary>
    /// Routed event args that add the clip model; the two-argument constructor leaves CurrentModel
    /// null.
    /// </summary>
    public class ClipDisplayRoutedEventArgs : RoutedEventArgs
    {
        public ClipDisplayRoutedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source)
        {

        }

        public ClipDisplayRoutedEventArgs(RoutedEvent routedEvent, object source, MaterialModelProxy model) : base(routedEvent, source)
        {
            CurrentModel = model;
        }

        public MaterialModelProxy CurrentModel { get; set; }
    }

    /// <summary>
    /// MusicDisplayControl.xaml 的交互逻辑
    /// </summary>
    public partial class MusicDisplayControl : UserControl
    {
        /// <summary>
        /// 播放事件
        /// </summary>
        public static readonly RoutedEvent OnPlayEvent = EventManager.RegisterRoutedEvent("OnPlay", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(MusicDisplayControl));
        /// <summary>
        /// 暂停事件
        /// </summary>
        public static readonly RoutedEvent OnPauseEvent = EventManager.RegisterRoutedEvent("OnPause", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(MusicDisplayControl));
        /// <summary>
        /// 删除事件
        /// </summary>
        public static readonly RoutedEvent OnDeleteEvent = EventManager.RegisterRoutedEvent("OnDelete", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(MusicDisplayControl));
        /// <summary>
        /// 播放事件
        /// </summary>
        public event RoutedEventHandler OnPlay
        {
            // The events are registered with the Direct strategy, so they neither bubble nor
            // tunnel; a handler must be attached to this control itself, not to a parent.
            add
            {
                this.AddHandler(OnPlayEvent, value);
            }
            remove
            {
                this.RemoveHandler(OnPlayEvent, value);
            }
        }

        /// <summary>
        /// 暂停事件
        /// </summary>
        public event RoutedEventHandler OnPause
        {
            add
            {
                this.AddHandler(OnPauseEvent, value);
            }
            remove
            {
                this.RemoveHandler(OnPauseEvent, value);
            }
        }

        /// <summary>
        /// 删除事件
        /// </summary>
        public event RoutedEventHandler OnDelete
        {
            add
            {
                this.AddHandler(OnDeleteEvent, value);
            }
            remove
            {
                this.RemoveHandler(OnDeleteEvent, value);
            }
        }

        public MusicDisplayControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// If DataContext is not a MaterialModelProxy, the event is still raised, with CurrentModel
        /// null. Handlers are typed RoutedEventHandler, so they must cast the args to
        /// ClipDisplayRoutedEventArgs to read the model.
        /// </summary>
        private void btnPause_Click(object sender, RoutedEventArgs e)
        {
            var model = this.DataContext as MaterialModelProxy;
            ClipDisplayRoutedEventArgs routed = new ClipDisplayRoutedEventArgs(MusicDisplayControl.OnPauseEvent, this, model);
            // RaiseEvent runs every subscribed handler synchronously before this click handler
            // returns.
            this.RaiseEvent(routed);
        }

        private void btnDel_Click(object sender, RoutedEventArgs e)
        {
            var model = this.DataContext as MaterialModelProxy;
            ClipDisplayRoutedEventArgs routed = new ClipDisplayRoutedEventArgs(MusicDisplayControl.OnDeleteEvent, this, model);
            this.RaiseEvent(routed);
        }

        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            var model = this.DataContext as MaterialModelProxy;
            ClipDisplayRoutedEventArgs routed = new ClipDisplayRoutedEventArgs(MusicDisplayControl.OnPlayEvent, this, model);
            this.RaiseEvent(routed);
        }
    }
}
