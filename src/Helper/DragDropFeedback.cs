/*
 * Drag helper for a material view. DoDragDrop builds a cursor that shows the first dragged
 * material's thumbnail with a drag arrow drawn over it, then starts a WPF drag of the material
 * collection. While the drag runs, the GiveFeedback handler hooked in the constructor shows that
 * cursor whenever the effect is Move. The cursor is kept in a field between these steps, so it
 * must be built before the drag starts.
 */
using MovieMaker.Common.Utls;
using MovieMaker.DependencyInjection;
using MovieMaker.LogFactory;
using MovieMaker.LogFactory.ITF;
using MovieMaker.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MovieMaker.MaterialModule.Helper
{
    /// <summary>
    /// 拖动反馈处理类
    /// </summary>
    internal class DragDropFeedback
    {
        /// <summary>
        /// 用于保存自定义素材略缩图片路径
        /// </summary>
        private string _dragimagePath;
        /// <summary>
        /// 用于保存自定义鼠标样式
        /// </summary>
        private Cursor _customCursor;
        /// <summary>
        /// 用于查找更改Page
        /// </summary>     
        private Control _view = null;
        /// <summary>
        /// Size of the thumbnail area in pixels, 124 by 70 unless the constructor is given other
        /// values; it sets both the composed bitmap and the inner border of the cursor.
        /// </summary>
        private int _width;
        private int _height;
        private ILog _logger;

        public DragDropFeedback(Control view, int width = 124, int height = 70)
        {
            this._view = view;
            _width = width;
            _height = height;
            this._view.GiveFeedback += View_GiveFeedback;
            // Logging below uses ?., so a missing logger only skips the log entry.
            _logger = System.Windows.Application.Current.GetService<ILog>();
        }

        /// <summary>
        /// 反馈拖拽事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void View_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            // Only Move uses the custom cursor. With no cursor built, UseDefaultCursors is left
            // unchanged and the system cursor shows. The event is marked handled every time, so
            // handlers that skip handled events don't run.
            if (e.Effects == DragDropEffects.Move)
            {
                if (_customCursor != null)
                {
                    e.UseDefaultCursors = false;
                    Mouse.SetCursor(_customCursor);
                }
            }
            else
                e.UseDefaultCursors = true;
            e.Handled = true;
        }

        /// <summary>
        /// 执行素材界面拖动特效界面
        /// </summary>
        /// <param name="materials"></param>
        public void DoDragDrop(IEnumerable<MaterialModel> materials)
        {
            if (materials == null || materials.Count() == 0)
                return;
            // Only the first material's thumbnail is shown. With no path, no new cursor is made
            // and _customCursor keeps whatever an earlier drag left, which is null on the first
            // drag.
            _dragimagePath = materials.First().ThumImagePath;
            if (!string.IsNullOrEmpty(_dragimagePath))
            {
                ImageBrush imgbrush = new ImageBrush()
                {
                    ImageSource = CreateDragMouseImage(_dragimagePath),
                    Stretch = Stretch.Fill
                };

                // The outer border adds a 1px translucent white edge, 4px rounded corners and a
                // dark backdrop around a child of _width by _height filled with the composed
                // image.
                Border border = new Border()
                {
                    AllowDrop = false,
                    Focusable = false,
                    IsHitTestVisible = false,
                    BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#66FFFFFF")),
                    BorderThickness = new Thickness(1),
                    Child = new Border()
                    {
                        Background = imgbrush,
                        Width = _width,
                        Height = _height,
                    },
                    CornerRadius = new CornerRadius(4),
                    Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#212121")),
                };
                _customCursor = CursorHelper.CreateCursor(border);
            }
            // Blocks until the drop completes or is cancelled, with the collection itself as the
            // drag data and every effect allowed.
            DragDrop.DoDragDrop(_view, materials, DragDropEffects.All);
        }

        /// <summary>
        /// 创建拖拽鼠标的Image
        /// </summary>
        /// <param name="imagePath"></param>
        /// <returns></returns>
        private BitmapImage CreateDragMouseImage(string imagePath)
        {
            double dpi;
            ScreenUtil.GetSystemDPI(out dpi, out _);
            // 我们DPI设计时,对应显示比例是100%
            // 例如,DPI=96时,对应100%显示比例
            double dpizoom = dpi / 96;

            BitmapImage dragcursorbitmap = new BitmapImage();
            try
            {
                using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
                {
                    // 将拖动光标添加到素材预览图片的底层
                    using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(_width, _height))
                    {
                        using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap))
                        {
                            var dragcursor = Properties.Resources.DragDropMouse;
                            // The thumbnail is drawn first and the arrow over it, so the arrow
                            // stays visible in the top-left corner.
                            // The thumbnail is disposed at once, so its file is not left locked.
                            using (System.Drawing.Image thumb = System.Drawing.Image.FromFile(imagePath))
                            {
                                graphics.DrawImage(thumb, 0, 0, _width, _height);
                            }
                            // At 144 DPI the factor is 1.5, so the arrow is drawn
                            // (int)(17.32675*1.5)=25 by (int)(22.24654*1.5)=33 pixels; at 96 DPI
                            // it is 17 by 22.
                            graphics.DrawImage(dragcursor, 0, 0, (int)(17.32675 * dpizoom), (int)(22.24654 * dpizoom));
                        }
                        bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                        dragcursorbitmap.BeginInit();
                        // With OnLoad, EndInit decodes the whole PNG at once, so the stream can be
                        // disposed when the using block ends. Freeze then makes the image
                        // read-only and usable from other threads.
                        dragcursorbitmap.CacheOption = BitmapCacheOption.OnLoad;
                        dragcursorbitmap.StreamSource = stream;
                        dragcursorbitmap.EndInit();
                        dragcursorbitmap.Freeze();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing or unreadable thumbnail file, is logged, and the
                // same BitmapImage object is still returned, never null.
                _logger?.Log(LogType.Error, "CreateDragMouseImage Error.", ex);
            }
            return dragcursorbitmap;
        }
    }
}
