/*
 * Templated busy overlay whose template displays BusyContent, Content and ContentTemplate. Setting
 * IsBusy shows or collapses the control. OnApplyTemplate finds the template button named
 * PART_CancelButton and subscribes to its Click. A click clears IsBusy, which collapses the
 * control through the change callback, and then raises CancelClick to the owner.
 */
using System.Windows;
using System.Windows.Controls;

namespace MovieMaker.MaterialModule.CustomControls
{
    public class CustomBusyIndicator : Control
    {
        /// <summary>
        /// This is the name a control template must give its cancel button. If the template has no
        /// Button by that name, cancelling is unavailable and nothing fails.
        /// </summary>
        private const string PART_CancelButton = "PART_CancelButton";

        private Button innerCancelButton;

        /// <summary>
        /// 进度条原本文本
        /// </summary>
        public static readonly DependencyProperty BusyContentProperty =
            DependencyProperty.Register(nameof(BusyContent)
                , typeof(string), typeof(CustomBusyIndicator)
                , new PropertyMetadata(""));

        /// <summary>
        /// 进度条开关
        /// </summary>
        public static readonly DependencyProperty IsBusyProperty =
            DependencyProperty.Register(nameof(IsBusy)
                , typeof(bool), typeof(CustomBusyIndicator), new PropertyMetadata(false, OnIsBusyChanged));

        /// <summary>
        /// 内容
        /// </summary>
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content"
                , typeof(object), typeof(CustomBusyIndicator)
                , new PropertyMetadata(null));

        /// <summary>
        /// 内容模板
        /// </summary>
        public static readonly DependencyProperty ContentTemplateProperty =
            DependencyProperty.Register(nameof(ContentTemplate)
                , typeof(DataTemplate), typeof(CustomBusyIndicator)
                , new PropertyMetadata(null));

        /// <summary>
        /// 取消事件
        /// </summary>
        public event RoutedEventHandler CancelClick;
        /// <summary>
        /// 静态构造
        /// </summary>
        static CustomBusyIndicator()
        {
            // Makes WPF apply the style keyed by this type, which supplies the template that
            // OnApplyTemplate searches.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomBusyIndicator)
                , new FrameworkPropertyMetadata(typeof(CustomBusyIndicator)));
        }

        public string BusyContent
        {
            get { return (string)GetValue(BusyContentProperty); }
            set { SetValue(BusyContentProperty, value); }
        }
        public bool IsBusy
        {
            get
            {
                return (bool)GetValue(IsBusyProperty);
            }
            set
            {
                SetValue(IsBusyProperty, value);
            }
        }

        private static void OnIsBusyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Visibility follows IsBusy however it is set: the CLR setter, a binding or a style.
            ((CustomBusyIndicator)d).Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
        }
        public object Content
        {
            get
            {
                return GetValue(ContentProperty);
            }
            set
            {
                SetValue(ContentProperty, value);
            }
        }
        public DataTemplate ContentTemplate
        {
            get
            {
                return (DataTemplate)GetValue(ContentTemplateProperty);
            }
            set
            {
                SetValue(ContentTemplateProperty, value);
            }
        }
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // A template can be applied more than once. Detaching from the previous button first
            // stops a stale button from cancelling and avoids a second subscription on the same
            // button.
            if (innerCancelButton != null)
            {
                innerCancelButton.Click -= InnerCancelButton_Click;
            }
            innerCancelButton = GetTemplateChild(PART_CancelButton) as Button;
            if (innerCancelButton != null)
            {
                innerCancelButton.Click += InnerCancelButton_Click;
            }
        }

        private void InnerCancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Clearing IsBusy first means the control is already collapsed when CancelClick
            // handlers run.
            if (IsBusy)
                IsBusy = false;
            // CancelClick is a plain CLR event, not a routed one, so only handlers attached to
            // this instance receive it. They get this indicator as sender and the button's own
            // Click args.
            if (CancelClick != null)
                CancelClick(this, e);
        }
    }
}
