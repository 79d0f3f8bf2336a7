/*
 * Binds commands to mouse actions on any element through attached ICommand properties that XAML
 * can set. Setting a property runs its change callback, which subscribes a matching static handler
 * to a mouse event on that element. When the event fires, the handler reads the command back from
 * the element that raised it and runs it with the element's DataContext as the parameter. No state
 * is kept outside the elements' own property values, so one set of handlers serves every element.
 * The double-click command has no callback of its own and only fires from inside the preview
 * left-button-down handler.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Shapes;

namespace MovieMaker.MaterialModule.CustomControls.Common
{
    /// <summary>
    /// Derives from DependencyObject, but every attached value is stored on the target element, not
    /// on an instance of this class.
    /// </summary>
    public class UICmdUtil:DependencyObject
    {
        /// <summary>
        /// Each property below stores an ICommand, and its callback attaches the handler that later
        /// looks up this same property on the sender, so each property and its handler must stay
        /// paired.
        /// </summary>
        public static readonly DependencyProperty CmdAddProperty =
           DependencyProperty.RegisterAttached("CmdAdd", typeof(ICommand), typeof(UICmdUtil), new PropertyMetadata(CmdAddPropertyChanged));
        public static readonly DependencyProperty CmdDownloadProperty =
          DependencyProperty.RegisterAttached("CmdDownload", typeof(ICommand), typeof(UICmdUtil), new PropertyMetadata(CmdDownloadPropertyChanged));
        public static readonly DependencyProperty CmdDnldAllProperty =
          DependencyProperty.RegisterAttached("CmdDnldAll", typeof(ICommand), typeof(UICmdUtil), new PropertyMetadata(CmdDnldAllPropertyChanged));
        public static readonly DependencyProperty CmdPreviewMouseLeftButtonUpProperty =
        DependencyProperty.RegisterAttached("CmdPreviewMouseLeftButtonUp", typeof(ICommand), typeof(UICmdUtil), new PropertyMetadata(CmdMouseClickPropertyChanged));
        public static readonly DependencyProperty CmdImportProperty =
         DependencyProperty.RegisterAttached("CmdImport", typeof(ICommand), typeof(UICmdUtil), new PropertyMetadata(CmdImportPropertyChanged));
        public static readonly DependencyProperty CmdMouseMoveProperty =
        DependencyProperty.RegisterAttached("CmdMouseMove", typeof(ICommand), typeof(UICmdUtil), new PropertyMetadata(CmdMouseMovePropertyChanged));
        /// <summary>
        /// With a null callback, setting this property alone hooks nothing. Only
        /// DoPreviewMouseLeftButtonDownClick reads it, so an element also needs
        /// CmdPreviewMouseLeftButtonDown set before this command can fire.
        /// </summary>
        public static readonly DependencyProperty CmdDoubleClickDnldProperty =
      DependencyProperty.RegisterAttached("CmdDoubleClickDnld", typeof(ICommand), typeof(UICmdUtil), new PropertyMetadata((PropertyChangedCallback)null));
        public static readonly DependencyProperty CmdPreviewMouseLeftButtonDownProperty =
      DependencyProperty.RegisterAttached("CmdPreviewMouseLeftButtonDown", typeof(ICommand), typeof(UICmdUtil), new PropertyMetadata(CmdPreviewMouseLeftButtonDownPropertyChanged));
        /// <summary>
        /// These Get/Set pairs follow the attached-property accessor naming that XAML looks up.
        /// They wrap SetValue and GetValue with no checks, so a null target throws a
        /// NullReferenceException.
        /// </summary>
        public static void SetCmdDoubleClickDnld(UIElement target, ICommand value)
        {
            target.SetValue(CmdDoubleClickDnldProperty, value);
        }

        public static ICommand GetCmdDoubleClickDnld(UIElement target)
        {
            return (ICommand)target.GetValue(CmdDoubleClickDnldProperty);
        }
        public static void SetCmdPreviewMouseLeftButtonDown(UIElement target, ICommand value)
        {
            target.SetValue(CmdPreviewMouseLeftButtonDownProperty, value);
        }

        public static ICommand GetCmdPreviewMouseLeftButtonDown(UIElement target)
        {
            return (ICommand)target.GetValue(CmdPreviewMouseLeftButtonDownProperty);
        }
        public static void SetCmdAdd(UIElement target, ICommand value)
        {
            target.SetValue(CmdAddProperty, value);
        }

        public ICommand GetCmdAdd(UIElement target)
        {
            return (ICommand)target.GetValue(CmdAddProperty);
        }

        public static void SetCmdDownload(UIElement target, ICommand value)
        {
            target.SetValue(CmdDownloadProperty, value);
        }

        public ICommand GetCmdDownload(UIElement target)
        {
            return (ICommand)target.GetValue(CmdDownloadProperty);
        }
        public static void SetCmdDnldAll(UIElement target, ICommand value)
        {
            target.SetValue(CmdDnldAllProperty, value);
        }

        public ICommand GetCmdDnldAll(UIElement target)
        {
            return (ICommand)target.GetValue(CmdDnldAllProperty);
        }

        public static void SetCmdPreviewMouseLeftButtonUp(UIElement target, ICommand value)
        {
            target.SetValue(CmdPreviewMouseLeftButtonUpProperty, value);
        }

        public static ICommand GetCmdPreviewMouseLeftButtonUp(UIElement target)
        {
            return (ICommand)target.GetValue(CmdPreviewMouseLeftButtonUpProperty);
        }

        public static void SetCmdImport(UIElement target, ICommand value)
        {
            target.SetValue(CmdImportProperty, value);
        }

        public static ICommand GetCmdImport(UIElement target)
        {
            return (ICommand)target.GetValue(CmdImportProperty);
        }

        public static void SetCmdMouseMove(UIElement target, ICommand value)
        {
            target.SetValue(CmdMouseMoveProperty, value);
        }

        public static ICommand GetCmdMouseMove(UIElement target)
        {
            return (ICommand)target.GetValue(CmdMouseMoveProperty);
        }

        /// <summary>
        /// Runs on every value change, including a change to null. Removing the handler before
        /// adding it keeps exactly one subscription per element, because removing a delegate that
        /// isn't attached does nothing. Clearing the property leaves the handler attached; it then
        /// finds no command and exits.
        /// </summary>
        private static void CmdPreviewMouseLeftButtonDownPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as UIElement;
            if (element == null)
                return;
            element.PreviewMouseLeftButtonDown -= DoPreviewMouseLeftButtonDownClick;
            element.PreviewMouseLeftButtonDown += DoPreviewMouseLeftButtonDownClick;
        }

        /// <summary>
        /// Tunnel-phase handler. Preview and bubbling events share the same args, so marking them
        /// handled here also stops normal MouseLeftButtonDown handlers for the same press, such as
        /// those hooked by CmdAdd or CmdDownload.
        /// </summary>
        private static void DoPreviewMouseLeftButtonDownClick(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            if (element == null)
                return;
            if (element.DataContext == null)
                return;
            // Presses that start on a Path shape inside the element are left unhandled, so they
            // keep routing to other handlers.
            if (e.OriginalSource is Path)
            {
                return;
            }
            ICommand cmd = element.GetValue(CmdPreviewMouseLeftButtonDownProperty) as ICommand;
            if (cmd == null)
            {
                return;
            }
            if (cmd.CanExecute(element.DataContext))
            {
                cmd.Execute(element.DataContext);
                // ClickCount rises with each quick press. The first press (1) runs only cmd, the
                // second (2) runs cmd and then the double-click command, and the third (3) runs
                // only cmd again. The double-click command is reached only when cmd could execute.
                if(e.ClickCount==2)
                {
                    ICommand cmdDoubleClick = 
                        element.GetValue(CmdDoubleClickDnldProperty) as ICommand;
                    if(cmdDoubleClick!=null && cmdDoubleClick.CanExecute(element.DataContext))
                    {
                        cmdDoubleClick.Execute(element.DataContext);
                    }
                }
                // Handled is set whenever cmd ran, whether or not the double-click command also
                // ran.
                e.Handled = true;
            }
        }

        private static void CmdMouseMovePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as UIElement;
            if (element == null)
                return;
            element.MouseMove -= DoMouseMove;
            element.MouseMove += DoMouseMove;
        }
        /// <summary>
        /// CmdImport, CmdAdd, CmdDownload and CmdDnldAll each hook their own handler on the
        /// bubbling MouseLeftButtonDown. An element with several of them set runs the handlers in
        /// subscription order, and once one marks the press handled, the later ones are skipped.
        /// </summary>
        private static void CmdImportPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as UIElement;
            if (element == null)
                return;
            element.MouseLeftButtonDown -= DoImportCmd;
            element.MouseLeftButtonDown += DoImportCmd;
        }

        /// <summary>
        /// Despite its name, this callback belongs to CmdPreviewMouseLeftButtonUp and hooks the
        /// preview button-up event.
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
        /// Checks the command before the DataContext. If either is missing, the event stays
        /// unhandled for other handlers.
        /// </summary>
        private static void DoImportCmd(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            if (element == null)
                return;
            ICommand cmd = element.GetValue(CmdImportProperty) as ICommand;
            if (cmd == null)
            {
                return;
            }
            if (element.DataContext == null)
                return;
            if (cmd.CanExecute(element.DataContext))
            {
                cmd.Execute(element.DataContext);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Works like the preview button-down handler but has no double-click step; a Path source
        /// is again passed over.
        /// </summary>
        private static void DoPreviewMouseLeftButtonUpClick(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            if (element == null)
                return;
            if (element.DataContext == null)
                return;
            if (e.OriginalSource is Path)
            {
                return;
            }
            ICommand cmd = element.GetValue(CmdPreviewMouseLeftButtonUpProperty) as ICommand;
            if (cmd == null)
            {
                return;
            }
            if (cmd.CanExecute(element.DataContext))
            {
                cmd.Execute(element.DataContext);
                e.Handled = true;
            }
        }
        /// <summary>
        /// Fires on the bubbling press, so it doesn't run if a preview handler on the route has
        /// already marked the press handled.
        /// </summary>
        private static void DoCmdDownload(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            if (element == null)
                return;
            ICommand cmd = element.GetValue(CmdDownloadProperty) as ICommand;
            if (cmd == null)
            {
                return;
            }
            if (element.DataContext == null)
                return;
            if (cmd.CanExecute(element.DataContext))
            {
                cmd.Execute(element.DataContext);
                e.Handled = true;
            }
        }

        /// <summary>
        /// When CanExecute returns false, the press stays unhandled and keeps bubbling to
        /// ancestors.
        /// </summary>
        private static void DoCmdDnldAll(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            if (element == null)
                return;
            ICommand cmd = element.GetValue(CmdDnldAllProperty) as ICommand;
            if (cmd == null)
            {
                return;
            }
            if (element.DataContext == null)
                return;
            if (cmd.CanExecute(element.DataContext))
            {
                cmd.Execute(element.DataContext);
                e.Handled = true;
            }
        }

        /// <summary>
        /// DataContext is passed as the parameter to both CanExecute and Execute, so the command
        /// receives the object bound to the clicked element.
        /// </summary>
        private static void DoCmdAdd(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            if (element == null)
                return;
            ICommand cmd = element.GetValue(CmdAddProperty) as ICommand;
            if (cmd == null)
            {
                return;
            }
            if (element.DataContext == null)
                return;
            if (cmd.CanExecute(element.DataContext))
            {
                cmd.Execute(element.DataContext);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Runs on every move event while the left button is held, so the command can execute many
        /// times during one drag.
        /// </summary>
        private static void DoMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                // Moves made with the left button up are marked handled, which hides them from
                // later handlers on the route that don't ask for handled events.
                e.Handled = true;
                return;
            }
            FrameworkElement element = sender as FrameworkElement;
            ICommand cmd = element.GetValue(CmdMouseMoveProperty) as ICommand;
            if (cmd == null)
            {
                return;
            }
            if (element.DataContext == null)
                return;
            if (cmd.CanExecute(element.DataContext))
            {
                cmd.Execute(element.DataContext);
                e.Handled = true;
            }
        }
    }
}
