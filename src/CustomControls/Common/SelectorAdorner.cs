/*
 * Draws a dashed rubber-band selection rectangle over a canvas element. The start point is fixed
 * when the adorner is made, and the end point is updated either by UpdateVisual or by mouse moves
 * while the left button is down; each update redraws the rectangle. The rectangle is drawn only
 * once both points exist. Releasing the mouse releases capture and removes the adorner from the
 * canvas's adorner layer, so the next drag needs a new instance.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace MovieMaker.MaterialModule.CustomControls.Common
{
    public class SelectorAdorner : Adorner
    {
        private Point? startPoint;

        private Point? endPoint;

        private Pen rubberbandPen;

        private FrameworkElement designerCanvas;

        public Point? StartPoint
        {
            get { return startPoint; }
        }

        public Point? EndPoint
        {
            get { return endPoint; }
        }

        public SelectorAdorner(FrameworkElement designerCanvas, Point? dragStartPoint)
            : base(designerCanvas)
        {
            this.designerCanvas = designerCanvas;

            this.startPoint = dragStartPoint;

            this.rubberbandPen = new Pen(Brushes.LightSlateGray, 1);
            // Each dash and each gap is 2 pen widths long, and the pattern starts 1 unit in.
            this.rubberbandPen.DashStyle = new DashStyle(new double[] { 2 }, 1);

            this.IsHitTestVisible = false;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (!this.IsMouseCaptured)
                    this.CaptureMouse();

                var position = e.GetPosition(this);
                // Points with a Y of 0 or less are ignored, so the end of the rectangle never goes
                // above the top of the adorned element.
                if (position.Y > 0)
                {

                    endPoint = position;
                    this.InvalidateVisual();
                }
            }
            else
            {
                if (this.IsMouseCaptured)
                    this.ReleaseMouseCapture();
            }
        }

        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            if (this.IsMouseCaptured)
                this.ReleaseMouseCapture();

            // Remove this adorner from adorner layer
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(designerCanvas);
            if (layer != null)
                layer.Remove(this);
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            // Without a background the OnMouseMove event would not be fired!
            dc.DrawRectangle(Brushes.Transparent, null, new Rect(this.RenderSize));

            // The fill is light blue at 10% opacity, so items under the selection stay visible.
            var fillBrush = new SolidColorBrush(Colors.LightBlue);
            fillBrush.Opacity = 0.10;
            if (startPoint.HasValue && endPoint.HasValue)
                dc.DrawRectangle(fillBrush, rubberbandPen, new Rect(startPoint.Value, endPoint.Value));
        }

        public void UpdateVisual(Point? dragEndPoint)
        {
            endPoint = dragEndPoint;
            this.InvalidateVisual();
        }
    }
}
