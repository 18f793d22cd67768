using System;
using System.Windows;
using System.Windows.Media;

namespace editor
{
    /// <summary>
    /// This class describes the arrow that will be show on the Canvas
    /// </summary>
    public class ArrowGeometry
    {
        bool _isDoubleTouch;
        string _typeArrow;

        public bool isDoubleTouch
        {
            get { return _isDoubleTouch; }
            set { _isDoubleTouch = value; }
        }


        public string typeArrow
        {
            get { return _typeArrow; }
            set { _typeArrow = value; }
        }


        public bool isDashLine;

        public LineGeometry lineGeometry;
        public StreamGeometry streamGeometry;
        public StreamGeometry streamGeometryDoubleTouch;
        public System.Windows.Controls.ContentControl startControl;
        public System.Windows.Controls.ContentControl endControl;

        public string lineGeometryStartPosition;
        public string lineGeometryEndPosition;
        

        /// <summary>
        /// XmlSerializer-style creation leaves the geometries null, so callers must assign them
        /// before updating.
        /// </summary>
        public ArrowGeometry()
        {
        }

        /// <summary>
        /// AT start sets two points one is the start point the other is the end point
        /// </summary>
        /// <param name="point">point 1</param>
        /// <param name="point_2">point2 with the small arrow</param>
        public ArrowGeometry(Point point, Point point_2, FillRule fillRule)
        {
            lineGeometry = new LineGeometry(point, point_2);
            streamGeometry = new StreamGeometry();
            streamGeometryDoubleTouch = new StreamGeometry();
            streamGeometry.FillRule = fillRule;
            streamGeometryDoubleTouch.FillRule = fillRule;
        }



        /// <summary>
        /// Updates each lines arrow
        /// </summary>
         internal void UpdateMyArrow()
        {
           
            // The arguments are passed as (dx, dy), not (dy, dx), so the angle is measured from
            // the +Y axis. A line pointing straight down gives 0 degrees, and one pointing right
            // gives 90.
            double angle = Math.Atan2(lineGeometry.EndPoint.X - lineGeometry.StartPoint.X, lineGeometry.EndPoint.Y - lineGeometry.StartPoint.Y);
            angle = (180 / Math.PI) * angle;

            //takes all vairables and adds and transforms it into an arrow 
            //gets the location of the first and end point adds * bx+3 by-10 and bx-3 by-10 the numbers are to change the degrease the angle and increas the lenght to correct  for the outwad movment of the apps
            using (StreamGeometryContext ctx = streamGeometry.Open())
            {
                // The head is drawn pointing down: the tip is at EndPoint and the base is 10 units
                // above it, 6 units wide. The rotation then turns it to match the line.
                ctx.BeginFigure(lineGeometry.EndPoint, true /* is filled */, true /* is closed */);
                ctx.LineTo(new Point(lineGeometry.EndPoint.X + 3, lineGeometry.EndPoint.Y - 10), true /* is stroked */, false /* is smooth join */);
                ctx.LineTo(new Point(lineGeometry.EndPoint.X - 3, lineGeometry.EndPoint.Y - 10), true /* is stroked */, false /* is smooth join */);
                ctx.Close();
            }
            //in the end rotates the arrow to the point of the direction of the other app line
            streamGeometry.Transform = new RotateTransform(-angle, lineGeometry.EndPoint.X, lineGeometry.EndPoint.Y);
        }

        public void UpdateDoubleTouch()
        {
            // An instance created with the parameterless constructor may have no double-bar
            // geometry.
            if (streamGeometryDoubleTouch == null)
            {
                return;
            }
            try
            {
                // A null lineGeometry throws here and is swallowed by the empty catch, leaving the
                // marks unchanged.
                Vector lineGeometryStartEndPosition = lineGeometry.EndPoint - lineGeometry.StartPoint;
                double angle = Math.Atan2(lineGeometry.EndPoint.X - lineGeometry.StartPoint.X, lineGeometry.EndPoint.Y - lineGeometry.StartPoint.Y);
                angle = (180 / Math.PI) * angle;



                // The bars sit 60% of the way back from the end toward the start. For a line from
                // (0,0) to (0,100), they are centred at y = 40.
                double length = 0.6;
                using (StreamGeometryContext ctx = streamGeometryDoubleTouch.Open())
                {
                    ctx.BeginFigure(new Point(lineGeometry.EndPoint.X - lineGeometryStartEndPosition.X * length - 2, lineGeometry.EndPoint.Y - lineGeometryStartEndPosition.Y * length), true /* is filled */, true /* is closed */);
                    ctx.LineTo(new Point(lineGeometry.EndPoint.X - lineGeometryStartEndPosition.X * length + 2, lineGeometry.EndPoint.Y - lineGeometryStartEndPosition.Y * length), true /* is stroked */, false /* is smooth join */);
                    // The second bar is 5 units below the first and 4 units wide. Both bars are
                    // drawn unrotated, then rotated together about the first bar's centre.
                    ctx.BeginFigure(new Point(lineGeometry.EndPoint.X - lineGeometryStartEndPosition.X * length - 2, lineGeometry.EndPoint.Y - lineGeometryStartEndPosition.Y * length + 5), true /* is filled */, true /* is closed */);
                    ctx.LineTo(new Point(lineGeometry.EndPoint.X - lineGeometryStartEndPosition.X * length + 2, lineGeometry.EndPoint.Y - lineGeometryStartEndPosition.Y * length + 5), true /* is stroked */, false /* is smooth join */);

                }

                streamGeometryDoubleTouch.Transform = new RotateTransform(-angle, lineGeometry.EndPoint.X - lineGeometryStartEndPosition.X * length, lineGeometry.EndPoint.Y - lineGeometryStartEndPosition.Y * length);
            }
            catch
            {
            }

        }
    }
}
