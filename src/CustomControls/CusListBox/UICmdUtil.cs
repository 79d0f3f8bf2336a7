/*
 * Attached properties that let XAML bind an ICommand to mouse actions on any element. Each
 * property except CmdDoubleClickDnld has a change callback that subscribes one shared static
 * handler to a mouse event on the element. The handler reads the command back from the element
 * and, if CanExecute allows, runs it with the element's DataContext as the parameter and marks the
 * event handled. No state is kept per element beyond the attached values, so changing a property
 * only swaps the command the handler will find.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;

namespace MovieMaker.MaterialModule.CustomControls.CusListBox
{
    /// <summary>
    /// 单击、双击命令
    /// </summary>
    public class UICmdUtil : DependencyObject
    {
        #region 增加，下载命令

        #region 添加按钮
        //建立附件属性
        public static readonly DependencyProperty CmdAddProperty =
            DependencyProperty.RegisterAttached(
                "CmdAdd",
                typeof(ICommand),
                typeof(UICmdUtil), new PropertyMetadata(CmdAddPropertyChanged));


        /// <summary>
        /// XAML uses this setter for the attached CmdAdd; assigning the value runs
        /// CmdAddPropertyChanged, which wires the click handler.
        /// </summary>
        public static void SetCmdAdd(UIElement target, ICommand value)
        {
            target.SetValue(CmdAddProperty, value);
        }

        public ICommand GetCmdAdd(UIElement target)
        {
            return (ICommand)target.GetValue(CmdAddProperty);
        }
        #endregion


        #region 继续下载按钮
        //建立附件属性
        public static readonly DependencyProperty CmdDownloadProperty =
            DependencyProperty.RegisterAttached(
                "CmdDownload",
                typeof(ICommand),
                typeof(UICmdUtil), new PropertyMetadata(CmdDownloadPropertyChanged));

        /// <summary>
        /// Same pattern as CmdAdd: DoCmdDownload runs the command on the element's
        /// MouseLeftButtonDown.
        /// </summary>
        public static void SetCmdDownload(UIElement target, ICommand value)
        {
            target.SetValue(CmdDownloadProperty, value);
        }

        public ICommand GetCmdDownload(UIElement target)
        {
            return (ICommand)target.GetValue(CmdDownloadProperty);
        }

        #endregion


        #region 全部下载按钮
        //建立附件属性
        public static readonly DependencyProperty CmdDnldAllProperty =
            DependencyProperty.RegisterAttached(
                "CmdDnldAll",
                typeof(ICommand),
                typeof(UICmdUtil), new PropertyMetadata(CmdDnldAllPropertyChanged));

        /// <summary>
        /// Same pattern for CmdDnldAll, handled by DoCmdDnldAll.
        /// </summary>
        public static void SetCmdDnldAll(UIElement target, ICommand value)
        {
            target.SetValue(CmdDnldAllProperty, value);
        }

        public ICommand GetCmdDnldAll(UIElement target)
        {
            return (ICommand)target.GetValue(CmdDnldAllProperty);
        }

        #endregion

        #region 双击下载按钮
        //建立附件属性
        public static readonly DependencyProperty CmdDoubleClickDnldProperty =
            DependencyProperty.RegisterAttached(
                "CmdDoubleClickDnld",
                typeof(ICommand),
                typeof(UICmdUtil), new PropertyMetadata(null));


        /// <summary>
        /// This property registers no change callback, so setting it wires no event. Its command
        /// runs only from DoPreviewMouseLeftButtonDownClick on a double press, and only on an
        /// element that also has CmdPreviewMouseLeftButtonDown set.
        /// </summary>
        public static void SetCmdDoubleClickDnld(UIElement target, ICommand value)
        {
            target.SetValue(CmdDoubleClickDnldProperty, value);
        }

        public static ICommand GetCmdDoubleClickDnld(UIElement target)
        {
            return (ICommand)target.GetValue(CmdDoubleClickDnldProperty);
        }

        #endregion


        #region 鼠标左击事件--上下线源码

        //建立附件属性
        public static readonly DependencyProperty CmdPreviewMouseLeftButtonUpProperty =
            DependencyProperty.RegisterAttached(
                "CmdPreviewMouseLeftButtonUp",
                typeof(ICommand),
                typeof(UICmdUtil), new PropertyMetadata(CmdMouseClickPropertyChanged));


        /// <summary>
        /// Handled in the tunnelling PreviewMouseLeftButtonUp, so the command runs before child
        /// elements see the release.
        /// </summary>
        public static void SetCmdPreviewMouseLeftButtonUp(UIElement target, ICommand value)
        {
            target.SetValue(CmdPreviewMouseLeftButtonUpProperty, value);
        }

        public static ICommand GetCmdPreviewMouseLeftButtonUp(UIElement target)
        {
            return (ICommand)target.GetValue(CmdPreviewMouseLeftButtonUpProperty);
        }
        #endregion

        #region 鼠标左击事件--按住下载

        //建立附件属性
        public static readonly DependencyProperty CmdPreviewMouseLeftButtonDownProperty =
            DependencyProperty.RegisterAttached(
                "CmdPreviewMouseLeftButtonDown",
                typeof(ICommand),
                typeof(UICmdUtil), new PropertyMetadata(CmdPreviewMouseLeftButtonDownPropertyChanged));


        /// <summary>
        /// Handled in the tunnelling PreviewMouseLeftButtonDown. The preview and bubbling press
        /// events share one handled flag, so running this command stops the bubbling
        /// MouseLeftButtonDown handlers that CmdAdd, CmdDownload, CmdDnldAll and CmdImport use on
        /// the same route.
        /// </summary>
        public static void SetCmdPreviewMouseLeftButtonDown(UIElement target, ICommand value)
        {
            target.SetValue(CmdPreviewMouseLeftButtonDownProperty, value);
        }

        public static ICommand GetCmdPreviewMouseLeftButtonDown(UIElement target)
        {
            return (ICommand)target.GetValue(CmdPreviewMouseLeftButtonDownProperty);
        }
        #endregion
        #endregion


        #region 导入命令

        //建立附件属性
        public static readonly DependencyProperty CmdImportProperty =
            DependencyProperty.RegisterAttached(
                "CmdImport",
                typeof(ICommand),
                typeof(UICmdUtil), new PropertyMetadata(CmdImportPropertyChanged));


        /// <summary>
        /// Import runs on the bubbling MouseLeftButtonDown, like the add and download commands.
        /// </summary>
        public static void SetCmdImport(UIElement target, ICommand value)
        {
            target.SetValue(CmdImportProperty, value);
        }

        public static ICommand GetCmdImport(UIElement target)
        {
            return (ICommand)target.GetValue(CmdImportProperty);
        }

        #endregion


        #region 鼠标移动命令

        //建立附件属性
        public static readonly DependencyProperty CmdMouseMoveProperty =
            DependencyProperty.RegisterAttached(
                "CmdMouseMove",
                typeof(ICommand),
                typeof(UICmdUtil), new PropertyMetadata(CmdMouseMovePropertyChanged));


        /// <summary>
        /// The move command fires on every MouseMove while the left button is held, so it can run
        /// many times during one drag.
        /// </summary>
        public static void SetCmdMouseMove(UIElement target, ICommand value)
        {
            target.SetValue(CmdMouseMoveProperty, value);
        }

        public static ICommand GetCmdMouseMove(UIElement target)
        {
            return (ICommand)target.GetValue(CmdMouseMoveProperty);
        }

        #endregion


        #region 事件处理

        private static void CmdPreviewMouseLeftButtonDownPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as UIElement;

            if (element == null)
                return;

            // Removing before adding keeps one subscription however often the value changes;
            // without it, a second assignment would make each press run the command twice. The
            // handler stays attached even when the value is set back to null, and it then finds no
            // command and returns.
            element.PreviewMouseLeftButtonDown -= DoPreviewMouseLeftButtonDownClick;
            element.PreviewMouseLeftButtonDown += DoPreviewMouseLeftButtonDownClick;

        }

        /// <summary>
        /// Runs the press command with the DataContext as the parameter, and on the second press of
        /// a double click also runs CmdDoubleClickDnld. The double-click command runs only after
        /// the press command's CanExecute has passed and the press command has run.
        /// </summary>
        private static void DoPreviewMouseLeftButtonDownClick(object sender, MouseButtonEventArgs e)
        {
            var element = sender as FrameworkElement;

            if (element == null)
                return;

            // Without a DataContext there is no parameter, so the press is left alone.
            if (element.DataContext == null)
                return;

            // A press whose original source is a Path shape inside the element is ignored and left
            // unhandled for other handlers.
            if (e.OriginalSource is System.Windows.Shapes.Path)
                return;
            var cmd = element.GetValue(CmdPreviewMouseLeftButtonDownProperty) as ICommand;

            if (cmd == null)
                return;


            if (cmd.CanExecute(element.DataContext))//如果命令可以执行
            {
                cmd.Execute(element.DataContext);//执行命令

                // ClickCount is 2 on the second press of a double click. A double click therefore
                // runs the press command twice, once per press, and then runs the double-click
                // command.
                if (e.ClickCount == 2)
                {
                    var cmdDoubleClick = element.GetValue(CmdDoubleClickDnldProperty) as ICommand;
                    if (cmdDoubleClick != null && cmdDoubleClick.CanExecute(element.DataContext))
                    {
                        cmdDoubleClick.Execute(element.DataContext);//执行命令
                    }
                }
                // Handled is set only when the press command ran; if CanExecute is false, the
                // press continues to other handlers.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Move subscriptions use the plain MouseMove event, which bubbles from children up to this
        /// element.
        /// </summary>
        private static void CmdMouseMovePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as UIElement;

            if (element == null)
                return;

            element.MouseMove -= DoMouseMove;
            element.MouseMove += DoMouseMove;
        }

        private static void CmdImportPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as UIElement;

            if (element == null)
                return;

            element.MouseLeftButtonDown -= DoImportCmd;
            element.MouseLeftButtonDown += DoImportCmd;
        }


        /// <summary>
        /// Despite the click name, this is wired to PreviewMouseLeftButtonUp, the release of the
        /// left button.
        /// </summary>
        private static void CmdMouseClickPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as UIElement;

            if (element == null)
                return;

            element.PreviewMouseLeftButtonUp -= DoPreviewMouseLeftButtonUpClick;
            element.PreviewMouseLeftButtonUp += DoPreviewMouseLeftButtonUpClick;

        }

        private static void CmdAddPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as UIElement;

            if (element == null)
                return;

            element.MouseLeftButtonDown -= DoCmdAdd;
            element.MouseLeftButtonDown += DoCmdAdd;
        }

        private static void CmdDownloadPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as UIElement;

            if (element == null)
                return;

            element.MouseLeftButtonDown -= DoCmdDownload;
            element.MouseLeftButtonDown += DoCmdDownload;
        }

        private static void CmdDnldAllPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as UIElement;

            if (element == null)
                return;

            element.MouseLeftButtonDown -= DoCmdDnldAll;
            element.MouseLeftButtonDown += DoCmdDnldAll;
        }

        /// <summary>
        /// The import, download, download-all and add handlers share one shape: they get the
        /// command first, then require a DataContext, and then run the command only if CanExecute
        /// passes.
        /// </summary>
        private static void DoImportCmd(object sender, MouseButtonEventArgs e)
        {
            var element = sender as FrameworkElement;

            // The sender must be a FrameworkElement to have a DataContext; an element that is only
            // a UIElement is subscribed, but every call returns here.
            if (element == null)
                return;

            var cmd = element.GetValue(CmdImportProperty) as ICommand;

            if (cmd == null)
                return;
            if (element.DataContext == null)
                return;

            if (cmd.CanExecute(element.DataContext))//如果命令可以执行
            {
                cmd.Execute(element.DataContext);//执行命令

                e.Handled = true;
            }
        }

        private static void DoPreviewMouseLeftButtonUpClick(object sender, MouseButtonEventArgs e)
        {
            var element = sender as FrameworkElement;

            if (element == null)
                return;

            if (element.DataContext == null)
                return;

            // Same Path exclusion as on press: a release whose original source is a Path shape
            // does not run the command.
            if (e.OriginalSource is Path)
                return;

            var cmd = element.GetValue(CmdPreviewMouseLeftButtonUpProperty) as ICommand;

            if (cmd == null)
                return;


            if (cmd.CanExecute(element.DataContext))//如果命令可以执行
            {
                cmd.Execute(element.DataContext);//执行命令
                e.Handled = true;
            }
        }

        private static void DoCmdDownload(object sender, MouseButtonEventArgs e)
        {
            var element = sender as FrameworkElement;

            if (element == null)
                return;

            var cmd = element.GetValue(CmdDownloadProperty) as ICommand;

            if (cmd == null)
                return;
            if (element.DataContext == null)
                return;

            if (cmd.CanExecute(element.DataContext))//如果命令可以执行
            {
                cmd.Execute(element.DataContext);//执行命令

                e.Handled = true;
            }
        }

        private static void DoCmdDnldAll(object sender, MouseButtonEventArgs e)
        {
            var element = sender as FrameworkElement;

            if (element == null)
                return;

            var cmd = element.GetValue(CmdDnldAllProperty) as ICommand;

            if (cmd == null)
                return;
            if (element.DataContext == null)
                return;

            if (cmd.CanExecute(element.DataContext))//如果命令可以执行
            {
                cmd.Execute(element.DataContext);//执行命令

                e.Handled = true;
            }
        }


        private static void DoCmdAdd(object sender, MouseButtonEventArgs e)
        {
            var element = sender as FrameworkElement;

            if (element == null)
                return;

            var cmd = element.GetValue(CmdAddProperty) as ICommand;

            if (cmd == null)
                return;
            if (element.DataContext == null)
                return;

            if (cmd.CanExecute(element.DataContext))//如果命令可以执行
            {
                cmd.Execute(element.DataContext);//执行命令

                e.Handled = true;
            }
        }

        /// <summary>
        /// Unlike the other handlers, this one marks the event handled even when it does nothing,
        /// whenever the left button is up. For plain hovering, that stops other MouseMove handlers
        /// on the route.
        /// </summary>
        private static void DoMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                e.Handled = true;
                return;
            }
            var element = sender as FrameworkElement;
            var cmd = element.GetValue(CmdMouseMoveProperty) as ICommand;

            if (cmd == null)
                return;
            if (element.DataContext == null)
                return;

            // While the button is held, the command runs on each move event, and the event is
            // handled only when CanExecute passes.
            if (cmd.CanExecute(element.DataContext))//如果命令可以执行
            {
                cmd.Execute(element.DataContext);//执行命令

                e.Handled = true;
            }
        }

        #endregion
    }

}
