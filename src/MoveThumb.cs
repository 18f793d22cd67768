using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace editor
{
    public class MoveThumb:Thumb
    {
        public MoveThumb()
        {
            this.DragDelta += new DragDeltaEventHandler(MoveThumb_DragDelta);
            this.DragCompleted += new DragCompletedEventHandler(MoveThumb_DragCompleted);
        }

        /// <summary>
        /// Moves the item the thumb is bound to through DataContext, and its arrows with it.
        /// </summary>
        void MoveThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            ContentControl designerItem = this.DataContext as ContentControl;
            if (designerItem != null)
            {
                Canvas.SetLeft(designerItem, Canvas.GetLeft(designerItem) + e.HorizontalChange);
                Canvas.SetTop(designerItem, Canvas.GetTop(designerItem) + e.VerticalChange);
                TextBlockRect textBlockRect = designerItem.Content as TextBlockRect;
                if (textBlockRect != null)
                {
                    textBlockRect.UpdateLinks(e.HorizontalChange, e.VerticalChange);
                }
            }
        }

        /// <summary>
        /// Both ends of the item's arrows take the best edges for the new place; UpdateLinks with
        /// no change then redraws the heads, which UpdateLayoutMyArrow does not.
        /// </summary>
        void MoveThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            TextBlockRect textBlockRect = Item();
            if (textBlockRect != null)
            {
                textBlockRect.UpdateLayoutMyArrow();
                textBlockRect.UpdateLinks(0, 0);
            }
        }

        /// <summary>
        /// A double click is handed to the item's TextBlockRect as its MouseLeftButtonDown, whose
        /// handler opens the label editor. The thumb sees the press only when the window's preview
        /// handler has not handled it.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            TextBlockRect textBlockRect = Item();
            if (e.ClickCount == 2 && textBlockRect != null)
            {
                MouseButtonEventArgs press = new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left);
                press.RoutedEvent = UIElement.MouseLeftButtonDownEvent;
                textBlockRect.RaiseEvent(press);
            }
        }

        TextBlockRect Item()
        {
            ContentControl designerItem = this.DataContext as ContentControl;
            return designerItem == null ? null : designerItem.Content as TextBlockRect;
        }
    }
}
