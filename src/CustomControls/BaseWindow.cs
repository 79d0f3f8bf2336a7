/*
 * Base window that gives a window template dependency properties for showing its minimize,
 * maximize and restore buttons and a version string. It also handles the four standard WPF system
 * window commands, so template buttons that raise SystemCommands work without code in derived
 * windows. Their CanExecute checks tie the maximize, restore and minimize buttons to ResizeMode.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MovieMaker.MaterialModule.CustomControls
{
    public class BaseWindow : Window
    {
        //是否显示最小化按钮
        public static readonly DependencyProperty IsMinimizeVisibleProperty =
            DependencyProperty.Register("IsMinimizeVisible", typeof(Visibility), typeof(BaseWindow)
                , new FrameworkPropertyMetadata(Visibility.Visible));
        //是否显示最大化按钮
        public static readonly DependencyProperty IsMaximizeVisibleProperty =
            DependencyProperty.Register("IsMaximizeVisible", typeof(Visibility), typeof(BaseWindow)
                , new PropertyMetadata(Visibility.Visible));
        //是否显示还原按钮
        public static readonly DependencyProperty IsRestoreVisibleProperty =
            DependencyProperty.Register("IsRestoreVisible", typeof(Visibility), typeof(BaseWindow)
                , new PropertyMetadata(Visibility.Hidden));
        //版本
        public static readonly DependencyProperty VersionProperty =
            DependencyProperty.Register("Version", typeof(string), typeof(BaseWindow)
                , new PropertyMetadata(""));

        public Visibility IsMinimizeVisible
        {
            get
            {
                return (Visibility)this.GetValue(IsMinimizeVisibleProperty);
            }
            set
            {
                this.SetValue(IsMinimizeVisibleProperty, value);
            }
        }
        public Visibility IsMaximizeVisible
        {
            get
            {
                return (Visibility)this.GetValue(IsMaximizeVisibleProperty);
            }
            set
            {
                this.SetValue(IsMaximizeVisibleProperty, value);
            }
        }
        public Visibility IsRestoreVisible
        {
            get
            {
                return (Visibility)this.GetValue(IsRestoreVisibleProperty);
            }
            set
            {
                this.SetValue(IsRestoreVisibleProperty, value);
            }
        }
        public string Version
        {
            get
            {
                return (string)this.GetValue(VersionProperty);
            }
            set
            {
                this.SetValue(VersionProperty, value);
            }
        }
        /// <summary>
        /// 静态构造
        /// </summary>
        static BaseWindow()
        {
            // Makes WPF look up the theme style keyed by BaseWindow instead of the plain Window
            // style; derived windows inherit this key unless they override it again.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BaseWindow)
                , new FrameworkPropertyMetadata(typeof(BaseWindow)));
        }
        /// <summary>
        /// 构造
        /// </summary>
        public BaseWindow()
        {
            //添加windows标准命率
            this.CommandBindings.Add(new CommandBinding(SystemCommands.CloseWindowCommand, OnCloseWindow));
            // Close is bound without a CanExecute handler, so it can always run. Maximize and
            // restore share OnCanResizeWindow, and minimize has its own check.
            this.CommandBindings.Add(new CommandBinding(SystemCommands.MaximizeWindowCommand, OnMaximizeWindow, OnCanResizeWindow));
            this.CommandBindings.Add(new CommandBinding(SystemCommands.MinimizeWindowCommand, OnMinimizeWindow, OnCanMinimizeWindow));
            this.CommandBindings.Add(new CommandBinding(SystemCommands.RestoreWindowCommand, OnRestoreWindow, OnCanResizeWindow));

            // Calls the virtual OnApplyTemplate again on every Loaded event, so an override in a
            // derived window also runs once the visual tree exists.
            Loaded += (s, e) =>
            {
                OnApplyTemplate();
            };
        }

        #region Command 处理

        private void OnCanResizeWindow(object sender, CanExecuteRoutedEventArgs e)
        {
            // True only for CanResize and CanResizeWithGrip, so under CanMinimize or NoResize
            // every button bound to maximize or restore is disabled.
            e.CanExecute = this.ResizeMode == ResizeMode.CanResize || this.ResizeMode == ResizeMode.CanResizeWithGrip;
        }

        private void OnCanMinimizeWindow(object sender, CanExecuteRoutedEventArgs e)
        {
            // CanMinimize, CanResize and CanResizeWithGrip all allow minimizing; only NoResize
            // blocks it.
            e.CanExecute = this.ResizeMode != ResizeMode.NoResize;
        }

        private void OnCloseWindow(object target, ExecutedRoutedEventArgs e)
        {
            // Each Executed handler ignores its arguments and passes this window to the matching
            // SystemCommands helper.
            SystemCommands.CloseWindow(this);
        }
        private void OnMaximizeWindow(object target, ExecutedRoutedEventArgs e)
        {
            SystemCommands.MaximizeWindow(this);
        }
        private void OnMinimizeWindow(object target, ExecutedRoutedEventArgs e)
        {
            SystemCommands.MinimizeWindow(this);
        }
        private void OnRestoreWindow(object target, ExecutedRoutedEventArgs e)
        {
            SystemCommands.RestoreWindow(this);
        }      

        #endregion
    }
}
