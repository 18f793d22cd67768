/*
 * Resizes a ContentControl placed on a Canvas, found through the thumb's DataContext, as the thumb
 * is dragged, and picks the edge to move from the thumb's own vertical and horizontal alignment.
 * Each drag step grows or shrinks the size, shifts Canvas.Top or Canvas.Left by the
 * RenderTransformOrigin share of the change, and passes the offset, the position and size from
 * before the step, and an edge name to SetLinePoints. A thumb with both alignments set runs both
 * steps in turn, and the horizontal one reads the position already moved by the vertical one.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows;

namespace editor
{
    public class ResizeThumb:Thumb
    {
        public ResizeThumb() {
            this.DragDelta += new DragDeltaEventHandler(ResizeThumb_DragDelta);
        }

        /// <summary>
        /// Copied from the item's RenderTransformOrigin at each drag step; 0 keeps Top or Left
        /// still, while 0.5 moves it by half the size change.
        /// </summary>
        Point transformOrigin;

        void ResizeThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            ContentControl designerItem = this.DataContext as ContentControl;

            Point  HandledPoint ;
            Point WidthHeight ;
            // With no ContentControl as DataContext nothing is resized, but the event is still
            // marked handled below.
            if (designerItem != null)
            {
                transformOrigin = designerItem.RenderTransformOrigin;
                double minDeltaHorizontal, minDeltaVertical;
                switch (this.VerticalAlignment)
                {
                    case System.Windows.VerticalAlignment.Bottom:
                        HandledPoint = new Point(Canvas.GetLeft(designerItem), Canvas.GetTop(designerItem));
                        WidthHeight = new Point(designerItem.Width, designerItem.Height);

                        // Dragging down gives a negative delta, so the height grows, and the
                        // ActualHeight - MinHeight cap only limits shrinking. Example: a change of
                        // +10 with origin Y 0.5 gives -10, so Top moves up 5, the height grows 10
                        // and 5 goes to SetLinePoints.
                        minDeltaVertical = Math.Min(-e.VerticalChange, designerItem.ActualHeight - designerItem.MinHeight);
                        Canvas.SetTop(designerItem, Canvas.GetTop(designerItem) + transformOrigin.Y * minDeltaVertical);
                        designerItem.Height -= minDeltaVertical;
                        SetLinePoints(designerItem,0, -1 * transformOrigin.Y * minDeltaVertical,HandledPoint,"bottom",WidthHeight);
                        break;
                    case System.Windows.VerticalAlignment.Top:
                        // HandledPoint and WidthHeight hold the position and size from before this
                        // step changes them.
                        HandledPoint = new Point(Canvas.GetLeft(designerItem), Canvas.GetTop(designerItem));
                        WidthHeight = new Point(designerItem.Width, designerItem.Height);

                        // Example: ActualHeight 50, MinHeight 20 and a 40 drag down give min(40,
                        // 30) = 30, so the height drops by 30 and stays at MinHeight.
                        minDeltaVertical = Math.Min(e.VerticalChange, designerItem.ActualHeight - designerItem.MinHeight);
                        Canvas.SetTop(designerItem, Canvas.GetTop(designerItem) + transformOrigin.Y * minDeltaVertical);
                        designerItem.Height -= minDeltaVertical;
                        SetLinePoints(designerItem, 0, 1 * transformOrigin.Y * minDeltaVertical, HandledPoint, "top", WidthHeight);
                        break;
                    // Center and Stretch alignments leave the height alone.
                    default:
                        break;
                }

                switch (this.HorizontalAlignment)
                {
                    case System.Windows.HorizontalAlignment.Left:
                        HandledPoint = new Point(Canvas.GetLeft(designerItem), Canvas.GetTop(designerItem));
                        WidthHeight = new Point(designerItem.Width, designerItem.Height);
                        //modified the source code to get left and top and save it with "" becase it needs to set a new resize by once
                        //to it work
                        HandledPoint = new Point(Canvas.GetLeft(designerItem), Canvas.GetTop(designerItem));
                        // Uses the same clamp as the Top edge, on width, so a drag to the right
                        // shrinks the item.
                        minDeltaHorizontal = Math.Min(e.HorizontalChange, designerItem.ActualWidth - designerItem.MinWidth);
                        Canvas.SetLeft(designerItem, Canvas.GetLeft(designerItem) + transformOrigin.X * minDeltaHorizontal);
                        designerItem.Width -= minDeltaHorizontal;
                        SetLinePoints(designerItem, 1 * transformOrigin.X * minDeltaHorizontal, 0, HandledPoint, "left", WidthHeight);
                        break;
                    case System.Windows.HorizontalAlignment.Right:
                        HandledPoint = new Point(Canvas.GetLeft(designerItem), Canvas.GetTop(designerItem));
                        WidthHeight = new Point(designerItem.Width, designerItem.Height);
                        //modified the source code to get left and top and save it with -1* becase it needs to set a new resize by once
                        //to it work
                        HandledPoint = new Point(Canvas.GetLeft(designerItem), Canvas.GetTop(designerItem));
                        // Negated so that a drag to the right grows the width; the offset passed
                        // on is the Left shift with its sign flipped.
                        minDeltaHorizontal = Math.Min(-e.HorizontalChange, designerItem.ActualWidth - designerItem.MinWidth);
                        Canvas.SetLeft(designerItem, Canvas.GetLeft(designerItem) + minDeltaHorizontal * transformOrigin.X);
                        designerItem.Width -= minDeltaHorizontal;
                        SetLinePoints(designerItem, -1 * transformOrigin.X * minDeltaHorizontal, 0, HandledPoint, "right", WidthHeight);

                        break;
                    default:
                        break;
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Passes the change on only when the item's Content is a TextBlockRect; any other content
        /// is resized with nothing else updated.
        /// </summary>
        private void SetLinePoints(ContentControl designerItem, double endWidth, double endHeight, Point HandledPoint, string position, Point WidthHeight)
        {
            TextBlockRect textBlockRect = designerItem.Content as TextBlockRect;
            if (textBlockRect != null)
            {

                textBlockRect.setLinePoints(endWidth, endHeight, HandledPoint, position, WidthHeight);

            }
        }


    }
}
