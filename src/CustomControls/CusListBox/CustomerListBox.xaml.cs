/*
 * A WPF list box control for materials that has three features. Hovering an item queues that
 * item's screen position and model on an EventQueue; when the queue calls PreviewHandler, it sends
 * a MaterialPictureMouseMove message, and leaving the item clears the queue and sends a collapsed
 * message instead. When EnableSelect is set, rubber-band selection runs through three
 * scroll-viewer handlers: mouse down adds a SelectorAdorner and captures the mouse, mouse move
 * redraws it, reselects items and scrolls, and mouse up removes it. A slider resizes item
 * containers, and two value converters serve bindings.
 */
using MovieMaker.Common.Base;
using MovieMaker.Common.Utls;
using MovieMaker.MaterialModule.CustomControls.Common;
using MovieMaker.Models.Interfaces;
using MovieMaker.Models.Model.EnumType;
using MovieMaker.UICommon;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;

namespace MovieMaker.MaterialModule.CustomControls.CusListBox
{
    /// <summary>
    /// CustomerListBox.xaml 的交互逻辑
    /// </summary>
    public partial class CustomerListBox : UserControl
    {
        /// <summary>
        /// Taken from DataContext only when it implements ICustomerListBoxData; otherwise null, and
        /// then ClearSelected does nothing and PreviewHandler sends no message.
        /// </summary>
        private ICustomerListBoxData m_vm;
        /// <summary>
        /// Given PreviewHandler and m_delay; border_MouseLeave calls Clear so that a preview still
        /// queued is dropped.
        /// </summary>
        private EventQueue m_previewEventQueue;
        /// <summary>
        /// Set in border_MouseEnter and cleared in border_MouseLeave. PreviewHandler checks it
        /// first and then switches to the Dispatcher, so it is written for reads off the UI thread.
        /// </summary>
        private volatile bool m_isMouseOver;
        /// <summary>
        /// Delay value passed to the EventQueue together with PreviewHandler.
        /// </summary>
        private readonly int m_delay = 1000;

        /// <summary>
        /// The band of the current drag. It is created on mouse down when EnableSelect is set and
        /// set back to null on mouse up, so the move handler checks it for null.
        /// </summary>
        private SelectorAdorner adorner;

        public CustomerListBox()
        {
            this.InitializeComponent();
            m_previewEventQueue = new EventQueue(PreviewHandler, m_delay);
            // m_vm stays null until the first DataContext change arrives.
            this.DataContextChanged += CustomerListBox_DataContextChanged;
        }

        #region Mouse Preview
        /// <summary>
        /// Does nothing once the pointer has left or when arg is not a Tuple&lt;Point,
        /// MaterialModel&gt;. Otherwise it sends the point and model with Visibility.Visible under
        /// the MaterialPictureMouseMove token.
        /// </summary>
        private void PreviewHandler(object sender, object arg)
        {
            if (m_isMouseOver == false)
                return;

            var args = arg as Tuple<Point, MovieMaker.Models.MaterialModel>;
            if (args == null)
                return;

            // Invoke blocks until the lambda has run on the UI thread, where m_vm is read.
            this.Dispatcher.Invoke(() =>
            {
                if (m_vm != null)
                {
                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(
                        Tuple.Create<Point, MovieMaker.Models.MaterialModel, Visibility>(args.Item1, args.Item2, Visibility.Visible),
                        MovieMaker.Models.Model.EnumType.MessageTokenType.MaterialPictureMouseMove);
                }
            });
        }
        #endregion

        private void CustomerListBox_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            m_vm = e.NewValue as ICustomerListBoxData;
            // Moves keyboard focus to the list whenever a new data context arrives.
            listBox.Focus();
        }

        #region 素材多选

        #region listBox Controls
        /// <summary>
        /// A plain click, with neither Ctrl nor Shift held, clears the selection even when
        /// EnableSelect is false. With EnableSelect, only a plain click captures the mouse on
        /// scrllMaterial, so move and up events keep arriving when the pointer leaves the control.
        /// </summary>
        private void listBox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            bool control = ((Keyboard.Modifiers & ModifierKeys.Control) != 0);
            bool shift = ((Keyboard.Modifiers & ModifierKeys.Shift) != 0);
            if (!control && !shift)
            {
                ClearSelected();
            }

            if (this.EnableSelect)
            {
                if (!control && !shift)
                {
                    this.scrllMaterial.CaptureMouse();
                }

                AdornerLayer layer = AdornerLayer.GetAdornerLayer(this.listBox);
                if (layer != null)
                {
                    adorner = new SelectorAdorner(this.listBox, e.GetPosition(this.listBox));
                    // Every adorner on listBox is removed before the new band is added, so at most
                    // one band from this handler is shown.
                    var arrAdorners = layer.GetAdorners(this.listBox);
                    if (arrAdorners != null && arrAdorners.Length > 0)
                    {
                        foreach (var ad in arrAdorners)
                        {
                            layer.Remove(ad);
                        }
                    }
                    layer.Add(adorner);
                }
            }
        }

        private void ClearSelected()
        {
            // Skipped when there is no view model or nothing is currently selected.
            if (this.m_vm == null)
                return;

            if (m_vm.CurrentSelected == null)
                return;

            m_vm.UnSelectedAll();
        }

        #endregion

        #region zoomSlider
        private void zoomSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Ignored until the control is loaded.
            if (!this.IsLoaded)
                return;

            // The cast truncates, so 2.7 becomes 2 and gives 92 by 104.
            int value = (int)e.NewValue;
            double itemWidth = 0d;
            double itemHeight = 0d;
            switch (value)
            {
                case 1:
                    {
                        itemWidth = 72;
                        itemHeight = 80;
                        break;
                    }
                case 2:
                    {
                        itemWidth = 92;
                        itemHeight = 104;
                        break;
                    }
                case 3:
                    {
                        itemWidth = 128;
                        itemHeight = 110;
                        break;
                    }
            }

            for (int i = 0; i < listBox.Items.Count; i++)
            {
                // ContainerFromIndex returns null for items whose container has not been
                // generated, and those are skipped. Only realized containers get the new size.
                DependencyObject d = listBox.ItemContainerGenerator.ContainerFromIndex(i);
                if (d != null)
                {
                    d.SetValue(FrameworkElement.WidthProperty, itemWidth);
                    d.SetValue(FrameworkElement.HeightProperty, itemHeight);
                }
            }
        }

        #endregion

        #region Mouse Preview
        private void border_MouseEnter(object sender, MouseEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            if (element == null)
                return;

            IListBoxItemData vm = element.Tag as IListBoxItemData;
            if (vm == null)
                return;

            m_isMouseOver = true;
            // Imported or not-found items set m_isMouseOver but queue no preview.
            if (vm.IsImport == false && vm.IsNotFound == false)
            {
                // Takes the element's bottom-right corner relative to its window, converts it to
                // screen pixels, and scales it back to 96-DPI units. For example, at 144 DPI a
                // screen X of 600 becomes 600 × 96 / 144 = 400.
                ScreenUtil.GetSystemDPI(out double dx, out double dy);
                Window window = Window.GetWindow(element);
                var relativePt = element.TransformToAncestor(window).Transform(new Point(0, 0));
                relativePt.X = relativePt.X + element.ActualWidth;
                relativePt.Y = relativePt.Y + element.ActualHeight;
                var physicalPt = window.PointToScreen(relativePt);
                physicalPt.X = physicalPt.X * 96d / dx;
                physicalPt.Y = physicalPt.Y * 96d / dy;

                m_previewEventQueue.OnHandler(e, Tuple.Create(physicalPt, ((vm as MovieMaker.Models.CustomerListBoxModel.MaterialModelProxy).RealData as MovieMaker.Models.MaterialModel)));
            }
        }

        private void border_MouseLeave(object sender, MouseEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            if (element == null)
                return;

            IListBoxItemData vm = element.Tag as IListBoxItemData;
            if (vm == null)
                return;

            // Imported items skip this, so leaving one neither clears the queue nor hides the
            // preview.
            if (vm.IsImport == false)
            {
                m_previewEventQueue.Clear();
                m_isMouseOver = false;
                // A null model with Visibility.Collapsed tells the receiver to hide the preview.
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(
                    Tuple.Create(new Point(), (MovieMaker.Models.MaterialModel)null, Visibility.Collapsed),
                    MovieMaker.Models.Model.EnumType.MessageTokenType.MaterialPictureMouseMove);
            }
        }
        #endregion

        private void navList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Before the control loads, and when nothing was deselected (RemovedItems is null or
            // empty), the event is marked handled so it stops routing. Every other change passes
            // through untouched.
            if (!this.IsLoaded)
            {
                e.Handled = true;
                return;
            }

            if (e.RemovedItems == null || e.RemovedItems.Count == 0)
            {
                e.Handled = true;
                return;
            }
        }

        private void navList_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Swallowing Up and Down keeps the arrow keys from moving the selection.
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                e.Handled = true;
                return;
            }
        }

        private void scrllMaterial_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            //listBox的子项会阻塞 外部ScrollViewer PreviewMouseWheelEvent滚动事件 所以换种方式
            var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
            // The bubbling MouseWheelEvent is raised on scrllMaterial itself, so the scroll viewer
            // gets the wheel even though its items block the preview route.
            eventArg.RoutedEvent = MouseWheelEvent;
            eventArg.Source = sender;
            scrllMaterial.RaiseEvent(eventArg);
            // The original wheel is handled here, so it does not also bubble to the ScrollViewer
            // and scroll a second time.
            e.Handled = true;
        }
        #endregion

        #region Select Feature
        /// <summary>
        /// The area is in listBox coordinates. Items touching it are selected and all others are
        /// deselected, unless Ctrl or Shift is held, which extends the existing selection. Imported
        /// items and items without a container are left as they are.
        /// </summary>
        public void UpdateSelection(Rect area)
        {
            // Read once per call. Holding Ctrl or Shift keeps items outside the band selected.
            bool extend = (Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) != 0;
            for (int i = 0; i<listBox.Items.Count;i++)
            {
                if(listBox.ItemContainerGenerator.ContainerFromIndex(i) is FrameworkElement fe)
                {
                    // The item's position is mapped into listBox coordinates, the same space as
                    // the adorner's start and end points.
                    Point pos = fe.TranslatePoint(new Point(0, 0), listBox);
                    var itemRect = new Rect(pos.X, pos.Y, fe.ActualWidth, fe.ActualHeight);
                    if (fe.DataContext is IListBoxItemData vm)
                    {
                        if (vm.IsImport == false)
                        {
                            if (itemRect.IntersectsWith(area))
                            {
                                vm.IsSelected = true;
                                // LastTimeSelectionStatus is always written together with
                                // IsSelected, so both stay in step.
                                vm.LastTimeSelectionStatus = true;
                            }
                            else if (!extend)
                            {
                                vm.IsSelected = false;
                                vm.LastTimeSelectionStatus = false;
                            }
                        }
                    }
                }
            }
        }

        private void scrllMaterial_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // A move with the button up means the drag ended without a mouse-up reaching this
            // handler, so capture is released and the band removed. The adorner field is not
            // cleared here, and the next mouse down replaces it.
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                if(scrllMaterial.IsMouseCaptured)
                {
                    scrllMaterial.ReleaseMouseCapture();
                }

                AdornerLayer layer = AdornerLayer.GetAdornerLayer(this.listBox);
                if (layer != null && adorner != null)
                {
                    layer.Remove(adorner);
                }
            }

            if (e.LeftButton == MouseButtonState.Pressed && EnableSelect)
            {
                double offSet = scrllMaterial.ContentVerticalOffset;
                double height = scrllMaterial.ViewportHeight;
                Point cursor = e.GetPosition(listBox);

                if (adorner != null)
                {
                    // The band is redrawn at the cursor first. The selection is recomputed only
                    // once both start and end points exist.
                    adorner.UpdateVisual(e.GetPosition(this.listBox));
                    if (adorner.StartPoint.HasValue)
                    {
                        if (adorner.EndPoint.HasValue)
                        {
                            UpdateSelection(new Rect(adorner.StartPoint.Value, adorner.EndPoint.Value));
                        }
                    }
                }

                // The cursor is in listBox coordinates, so the visible band runs from offSet to
                // offSet + height. With an offset of 200 and a viewport of 300, it scrolls up at Y
                // ≤ 200 and down at Y ≥ 500, one line per move event.
                if (cursor.Y <= offSet)
                {
                    // Each move event scrolls one line, so the scrolling speed follows how often
                    // the mouse moves.
                    scrllMaterial.LineUp();
                }
                else if (cursor.Y >= offSet + height)
                {
                    scrllMaterial.LineDown();
                }
            }
        }

        private void scrllMaterial_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // The band is removed and focus returns to scrllMaterial only when a band was present.
            // Capture is released in every case.
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(this.listBox);
            if (layer != null && adorner != null)
            {
                layer.Remove(adorner);
                Keyboard.Focus(scrllMaterial);
            }
            adorner = null;

            if (this.scrllMaterial.IsMouseCaptured)
            {
                this.scrllMaterial.ReleaseMouseCapture();
            }
        }
        #endregion
        #region DependencyProperty
        /// <summary>
        /// Default false. It gates band selection and mouse capture, but not the clearing of the
        /// selection on a plain click.
        /// </summary>
        public bool EnableSelect
        {
            get { return (bool)GetValue(EnableSelectProperty); }
            set { SetValue(EnableSelectProperty, value); }
        }

        // Using a DependencyProperty as the backing store for EnableSelect.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty EnableSelectProperty =
            DependencyProperty.Register("EnableSelect", typeof(bool), typeof(CustomerListBox), 
                new PropertyMetadata(defaultValue: false));
        #endregion

        #region DependencyProperty Add
        /// <summary>
        /// Registered with a default of false.
        /// </summary>
        public bool EnableAdd
        {
            get { return (bool)GetValue(EnableAddProperty); }
            set { SetValue(EnableAddProperty, value); }
        }

        // Using a DependencyProperty as the backing store for EnableAdd.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty EnableAddProperty =
            DependencyProperty.Register("EnableAdd", typeof(bool), typeof(CustomerListBox),
                new PropertyMetadata(defaultValue: false));
        #endregion
    }
    /// <summary>
    /// 通过Int32值来判断Visiblity   0显示   非0隐藏
    /// </summary>
    public class IntToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Parses the value's string form, so 0 or "0" gives Visible and 3 gives Collapsed.
            // Text that is not an integer throws FormatException, and a null value throws
            // NullReferenceException.
            return int.Parse(value.ToString()) == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The converter only works one way, from source to target.
            throw new NotSupportedException();
        }
    }

    public class SortCheckedConverter : IValueConverter
    {
        /// <summary>
        /// Compares string forms, so an enum value Name with the parameter "Name" gives true. A
        /// null or unset value gives false.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool result = false;
            if (value != null && value != DependencyProperty.UnsetValue)
            {
                result = (value.ToString() == parameter.ToString());
            }
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only a box being checked returns its parameter. A box being unchecked leaves the
            // source as it is.
            return value is bool isChecked && isChecked ? parameter : Binding.DoNothing;
        }
    }
}
