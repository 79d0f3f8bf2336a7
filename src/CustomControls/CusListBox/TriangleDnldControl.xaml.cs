/*
 * Code-behind for a download indicator control that exposes its appearance and progress as
 * dependency properties for its XAML to bind to. Value and MaxValue are the inputs. Whenever
 * either changes, OnPropertyChanged derives WaveProgressHeight, a height out of 18, and
 * DisplayValue, the value's text. The colour, image, thickness and Downloading properties are only
 * stored and are not read by this code.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MovieMaker.MaterialModule.CustomControls.CusListBox
{
    /// <summary>
    /// TriangleDnldControl.xaml 的交互逻辑
    /// </summary>
    public partial class TriangleDnldControl : UserControl
    {
        public TriangleDnldControl()
        {
            InitializeComponent();
            // These local values override the registered defaults, a thickness of 2 and a maximum
            // of 0.0, for every instance made through this constructor. Setting MaxValue here also
            // runs the recompute, which gives a height of 0 and the text "0" while Value is still
            // 0.
            WaveBorderThickness = 0;
            MaxValue = 100;
        }

        #region 属性、依赖属性

        public ImageSource FillDnldImg
        {
            get
            {
                return (ImageSource)GetValue(FillDnldImgProperty);
            }
            set
            {
                SetValue(FillDnldImgProperty, value);
            }
        }
        /// <summary>
        /// This metadata default is a single BitmapImage, loaded from the module's resources, and
        /// every instance that has no FillDnldImg of its own shows it.
        /// </summary>
        public static readonly DependencyProperty FillDnldImgProperty =
                    DependencyProperty.Register("FillDnldImg", typeof(ImageSource), typeof(TriangleDnldControl), new PropertyMetadata(new BitmapImage(new Uri("pack://application:,,,/MovieMaker.MaterialModule;component/Themes/LighterSkin/Resources/dnldFace.png"))));

        /// <summary>
        /// Fill colour and, below, fill opacity are kept as strings, with defaults "#ffffff" and
        /// "0.3"; this class does no parsing or range check on them.
        /// </summary>
        public string FillRgb
        {
            get { return (string)GetValue(FillRgbProperty); }
            set { SetValue(FillRgbProperty, value); }
        }
        public static readonly DependencyProperty FillRgbProperty =
            DependencyProperty.Register("FillRgb", typeof(string), typeof(TriangleDnldControl), new PropertyMetadata("#ffffff"));

        public string FillOpacity
        {
            get { return (string)GetValue(FillOpacityProperty); }
            set { SetValue(FillOpacityProperty, value); }
        }
        public static readonly DependencyProperty FillOpacityProperty =
            DependencyProperty.Register("FillOpacity", typeof(string), typeof(TriangleDnldControl), new PropertyMetadata("0.3"));

        /// <summary>
        /// Flag for whether a download is in progress, false by default; this class only stores it.
        /// </summary>
        public bool Downloading
        {
            get { return (bool)GetValue(DownloadingProperty); }
            set { SetValue(DownloadingProperty, value); }
        }
        public static readonly DependencyProperty DownloadingProperty =
            DependencyProperty.Register("Downloading", typeof(bool), typeof(TriangleDnldControl), new PropertyMetadata(false));

        /// <summary>
        /// Brushes for the wave's background, border and fill and for the text; the defaults are
        /// the shared Brushes.White, Blue, Red and Black.
        /// </summary>
        public SolidColorBrush WaveProgressBackground
        {
            get { return (SolidColorBrush)GetValue(WaveProgressBackgroundProperty); }
            set { SetValue(WaveProgressBackgroundProperty, value); }
        }

        public static readonly DependencyProperty WaveProgressBackgroundProperty =
            DependencyProperty.Register("WaveProgressBackground", typeof(SolidColorBrush), typeof(TriangleDnldControl), new PropertyMetadata(Brushes.White));

        public SolidColorBrush WaveBorderBrush
        {
            get { return (SolidColorBrush)GetValue(WaveBorderBrushProperty); }
            set { SetValue(WaveBorderBrushProperty, value); }
        }

        public static readonly DependencyProperty WaveBorderBrushProperty =
            DependencyProperty.Register("WaveBorderBrush", typeof(SolidColorBrush), typeof(TriangleDnldControl), new PropertyMetadata(Brushes.Blue));

        public double WaveBorderThickness
        {
            get { return (double)GetValue(WaveBorderThicknessProperty); }
            set { SetValue(WaveBorderThicknessProperty, value); }
        }

        public static readonly DependencyProperty WaveBorderThicknessProperty =
            DependencyProperty.Register("WaveBorderThickness", typeof(double), typeof(TriangleDnldControl), new PropertyMetadata((double)2));

        public SolidColorBrush WaveProgressBarColor
        {
            get { return (SolidColorBrush)GetValue(WaveProgressBarColorProperty); }
            set { SetValue(WaveProgressBarColorProperty, value); }
        }

        public static readonly DependencyProperty WaveProgressBarColorProperty =
            DependencyProperty.Register("WaveProgressBarColor", typeof(SolidColorBrush), typeof(TriangleDnldControl), new PropertyMetadata(Brushes.Red));

        public SolidColorBrush TextColor
        {
            get { return (SolidColorBrush)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        // Using a DependencyProperty as the backing store for TextColor.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TextColorProperty =
            DependencyProperty.Register("TextColor", typeof(SolidColorBrush), typeof(TriangleDnldControl), new PropertyMetadata(Brushes.Black));

        /// <summary>
        /// Current progress in the same units as MaxValue. It is not clamped, so a Value above
        /// MaxValue gives a height above 18.
        /// </summary>
        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double), typeof(TriangleDnldControl), new PropertyMetadata(0.0));



        /// <summary>
        /// Upper end of the progress scale that Value is divided by.
        /// </summary>
        public double MaxValue
        {
            get { return (double)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        public static readonly DependencyProperty MaxValueProperty =
            DependencyProperty.Register("MaxValue", typeof(double), typeof(TriangleDnldControl), new PropertyMetadata(0.0));


        /// <summary>
        /// Text form of Value, written by OnPropertyChanged; it starts as "0".
        /// </summary>
        public String DisplayValue
        {
            get { return (String)GetValue(DisplayValueProperty); }
            set { SetValue(DisplayValueProperty, value); }
        }

        // Using a DependencyProperty as the backing store for DisplayValue.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty DisplayValueProperty =
            DependencyProperty.Register("DisplayValue", typeof(String), typeof(TriangleDnldControl), new PropertyMetadata("0"));


        /// <summary>
        /// Fill height derived from Value and MaxValue. OnPropertyChanged writes it, so a value set
        /// here directly is replaced on the next change to either input.
        /// </summary>
        public double WaveProgressHeight
        {
            get { return (double)GetValue(WaveProgressHeightProperty); }
            set { SetValue(WaveProgressHeightProperty, value); }
        }
        public static readonly DependencyProperty WaveProgressHeightProperty =
            DependencyProperty.Register("WaveProgressHeight", typeof(double), typeof(TriangleDnldControl), new PropertyMetadata(0.0));

        #endregion


        /// <summary>
        /// A change to Value or MaxValue recomputes the height and the display text.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // The base call keeps normal change handling. After it, this override reacts only to
            // the two progress inputs, so changes to other properties cost nothing extra.
            base.OnPropertyChanged(e);
            if (e.Property == ValueProperty || e.Property == MaxValueProperty)
            {
                //计算水波的高度，转换显示的数值
                if (Value >= 0)
                {
                    // The rate is the fraction done, scaled onto a height of 18: Value 45 with
                    // MaxValue 100 gives a rate of 0.45 and a height of 8.1.
                    double rate = Value / MaxValue;
                    WaveProgressHeight = 18 * rate;
                    // Invariant culture keeps a dot as the decimal separator, so 8.5 shows as
                    // "8.5" in every locale; the raw Value is shown, not the rate.
                    DisplayValue = Value.ToString(CultureInfo.InvariantCulture);
                }
                else
                {
                    // A negative value shows as empty, with the text "0", instead of a downward
                    // height.
                    WaveProgressHeight = 0;
                    DisplayValue = "0";
                }
            }
        }
    }
}
