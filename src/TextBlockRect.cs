/*
 * Models a diagram vertex as a WPF control whose container sits on a Canvas, and keeps two lists
 * of arrows: those that start at it and those that end at it. Linking registers an arrow in both
 * vertices' lists, then snaps each arrow end to the point where the line toward the other vertex's
 * centre crosses its own vertex border. The crossed edge is stored on the arrow as a "top",
 * "left", "right" or "bottom" label. Later moves translate attached ends by a delta, edge changes
 * shift them according to those labels, and a full relayout recomputes every attachment and label
 * from the container positions. The text dependency property raises a bubbling TextChanged routed
 * event on each change.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;
using System.Windows.Controls.Primitives;

namespace editor
{
    public class TextBlockRect : Control
    {
        public TextBox BufTextBox;
        /// <summary>
        /// Bubbling routed event carrying the old and new string; it is raised only from
        /// OnTextChanged, including for the captions the constructors assign, which happen before
        /// any handler can be added through TextChanged.
        /// </summary>
        public static readonly RoutedEvent TextChangedEvent = EventManager.RegisterRoutedEvent("TextChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<string>), typeof(TextBlockRect));
        /// <summary>
        /// Registered without a default value, so the property reads null until a constructor
        /// assigns it; every change goes through OnTextChanged.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("TextMy", typeof(string), typeof(TextBlockRect),
            new PropertyMetadata(new PropertyChangedCallback(TextBlockRect.OnTextChanged)));

        /// <summary>
        /// Vertex kind, also used as the resource key of the control template; the value
        /// "Comentary" is special-cased by the constructor and by IsLinked.
        /// </summary>
        private string typeObjectMy;
        /// <summary>
        /// Container actually positioned on the Canvas: all geometry reads Canvas.Left/Top and
        /// ActualWidth/ActualHeight from it, and arrows identify vertices by this reference
        /// (startControl/endControl), not by the TextBlockRect itself.
        /// </summary>
        private ContentControl parentMy;
        /// <summary>
        /// StartLines hold arrows whose StartPoint is attached to this vertex, EndLines those whose
        /// EndPoint is; LinkTo adds the same arrow object to the source's StartLines and the
        /// target's EndLines, and duplicates are not filtered.
        /// </summary>
        private List<ArrowGeometry> endLinesMyList, startLinesMyList;

        public string typeObject
        {
            get { return typeObjectMy; }
            set { typeObjectMy = value; }
        }
       
        public ContentControl ParentMy
        {
            get { return parentMy; }
            set { parentMy = value; }
        }
               
        /// <summary>
        /// The private setter fixes which list object is used after construction, but callers
        /// receive the live list and can change its contents directly.
        /// </summary>
        public List<ArrowGeometry> EndLines
        {
            get { return endLinesMyList; }
            private set { endLinesMyList = value; }
        }

        public List<ArrowGeometry> StartLines
        {
            get { return startLinesMyList; }
            private set { startLinesMyList = value; }
        }
       
        public event RoutedPropertyChangedEventHandler<string> TextChanged
        {
            add { this.AddHandler(TextChangedEvent, value); }
            remove { this.RemoveHandler(TextChangedEvent, value); }
        }
        
        /// <summary>
        /// CLR wrapper only; WPF bindings and styles write TextProperty without calling it, so
        /// change handling belongs in OnTextChanged rather than here.
        /// </summary>
        public string TextMy
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so the lists, the container and the
        /// default caption exist before the template and kind are applied; a "Comentary" kind then
        /// overwrites the caption, raising TextChanged a second time.
        /// </summary>
        public TextBlockRect(String type, System.Windows.Input.MouseButtonEventHandler mouseLeftButtonDown)
            : this()
        {
            this.MouseLeftButtonDown += mouseLeftButtonDown;
            // The as-cast leaves Template null when the application resources hold no
            // ControlTemplate under the key type.
            Template = System.Windows.Application.Current.Resources[type] as ControlTemplate;
            typeObject = type;
            if (typeObject == "Comentary")
            {
                TextMy = "Комментарий";
            }
        }

        /// <summary>
        /// Creates a fresh, unplaced container; it must be put on a Canvas with Left and Top set
        /// before LinkTo or the layout methods run, because Canvas.GetLeft/GetTop return NaN for
        /// unset positions and that NaN would spread into every computed point.
        /// </summary>
        public TextBlockRect()
        {
            ParentMy = new ContentControl();
            StartLines = new List<ArrowGeometry>();
            EndLines = new List<ArrowGeometry>();
            TextMy = "Вершина ";
        }
        
        /* Соединить вершины линиями (даже если несколько раз подряд)*/
        public bool LinkTo(
            TextBlockRect target,
            ArrowGeometry arrowMyGeometry
            )
        {            
            // The arrow is registered on both vertices first, so later move and resize calls on
            // either vertex update it; the method returns true even when the same pair is linked
            // again.
            this.StartLines.Add(arrowMyGeometry);
            target.EndLines.Add(arrowMyGeometry);
            // Forces a layout pass so the ActualWidth/ActualHeight read below are current; a
            // container never measured reports 0, and with zero size CalculatePoint returns its
            // top-left corner for every line.
            this.UpdateLayout();
            target.UpdateLayout();
            // Probe line for the source end, from the arrow's current EndPoint to the centre of
            // this vertex's container; CalculatePoint treats the probe's EndPoint as the rectangle
            // centre, so this argument order matters.
            LineGeometryMy geometryDraw = new LineGeometryMy(arrowMyGeometry.lineGeometry.EndPoint, new Point(Canvas.GetLeft(ParentMy) + ParentMy.ActualWidth / 2, Canvas.GetTop(ParentMy) + ParentMy.ActualHeight / 2));
            // Probe line for the target end, built before the arrow's StartPoint is replaced
            // below, so it aims from the pre-link start rather than from the snapped edge point.
            LineGeometryMy geometryDraw_2 = new LineGeometryMy(arrowMyGeometry.lineGeometry.StartPoint, new Point(Canvas.GetLeft(target.ParentMy) + target.ParentMy.ActualWidth / 2, Canvas.GetTop(target.ParentMy) + target.ParentMy.ActualHeight / 2));

            // startControl and endControl are what IsLinked and UpdateLayoutMyArrow use to find
            // the two vertices again.
            arrowMyGeometry.startControl = this.ParentMy;
            Point pPositionRect = new Point(Canvas.GetLeft(this.ParentMy), Canvas.GetTop(this.ParentMy));
            double controlWidth = this.ParentMy.ActualWidth;
            double controlHeight = this.ParentMy.ActualHeight;
            // The chosen edge is written by ref into lineGeometryStartPosition; setLinePoints
            // later reads that label to decide which way to shift this end.
            arrowMyGeometry.lineGeometry.StartPoint = CalculatePoint(
                pPositionRect,
                controlWidth,
                controlHeight,
                geometryDraw,
                ref arrowMyGeometry.lineGeometryStartPosition
                );


            arrowMyGeometry.endControl = target.ParentMy;
            arrowMyGeometry.lineGeometry.EndPoint = CalculatePoint(
                new Point(Canvas.GetLeft(target.ParentMy), Canvas.GetTop(target.ParentMy)),
                target.ParentMy.ActualWidth,
                target.ParentMy.ActualHeight,
                geometryDraw_2,
                ref arrowMyGeometry.lineGeometryEndPosition
                );

            // Both refresh calls come after both points are final, the same pair that UpdateLinks
            // and setLinePoints make after each point change.
            arrowMyGeometry.UpdateMyArrow();
            arrowMyGeometry.UpdateDoubleTouch();
            return true;            
        }

        /// <summary>
        /// Strict comparisons, so a point exactly on the border counts as outside: for a container
        /// at (10,10) sized 100x50, (10,30) and (110,30) give false while (11,30) gives true.
        /// </summary>
        private bool isRectInPoint(Point point, ContentControl contentControl)
        {
            if (point.X > Canvas.GetLeft(contentControl) && point.Y > Canvas.GetTop(contentControl) &&
                point.Y < Canvas.GetTop(contentControl) + contentControl.ActualHeight && point.X < Canvas.GetLeft(contentControl) + contentControl.ActualWidth)
                return true;
            else return false;
        }

        /* Изменить координаты линий, связанных с вершиной на messageX, messageY*/
        internal void UpdateLinks(double messageX, double messageY)
        {
            // Pure translation by the drag delta: only the end attached to this vertex moves, and
            // the edge labels are not recomputed. Example: delta (5,-3) moves a start point
            // (100,40) to (105,37).
            for (int i = 0; i < StartLines.Count; i++)
            {
                StartLines[i].lineGeometry.StartPoint = new Point(StartLines[i].lineGeometry.StartPoint.X + messageX, StartLines[i].lineGeometry.StartPoint.Y + messageY);                
                StartLines[i].UpdateMyArrow();
                StartLines[i].UpdateDoubleTouch();
            }
            for (int i = 0; i < EndLines.Count; i++)
            {
                EndLines[i].lineGeometry.EndPoint = new Point(EndLines[i].lineGeometry.EndPoint.X + messageX, EndLines[i].lineGeometry.EndPoint.Y + messageY);
                EndLines[i].UpdateMyArrow();
                EndLines[i].UpdateDoubleTouch();
            }
        }       
        
        /*Вычислить оптимальные координаты присоединения линии к вершине*/
        private Point CalculatePoint(Point pPositionRect, double controlWidth, double controlHeight, LineGeometryMy lineGeometry, ref string position)
        {
            // lineGeometry runs from the far end (StartPoint) to the centre (EndPoint) of the
            // rectangle whose top-left is pPositionRect; the result is where that line crosses the
            // rectangle border, and position receives the crossed edge label.
            Point newStartPoint = new Point();
            // Atan2 receives (dx, dy) in that order, so the angle is measured from the downward Y
            // axis: 0 means the far end is straight above the centre, +90 straight left, -90
            // straight right, ±180 straight below.
            double startAngle = Math.Atan2(lineGeometry.EndPoint.X - lineGeometry.StartPoint.X, lineGeometry.EndPoint.Y - lineGeometry.StartPoint.Y);//угол наклона
            startAngle *= 180 / Math.PI;//градусы
            double tX = lineGeometry.EndPoint.X - lineGeometry.StartPoint.X;
            double tY = lineGeometry.EndPoint.Y - lineGeometry.StartPoint.Y;
            tX = Math.Abs(tX);
            tY = Math.Abs(tY);
            double tempLine = 0, tempX = 0, tempCalcX = 0;
            // |angle| below 90 means the far end is above the centre; tempLine and tempX are then
            // half the height and half the width, and tempCalcX is the horizontal run of the line
            // over that half height. If the run fits inside half the width the line exits through
            // the top, otherwise through a side.
            if (Math.Abs(startAngle) < 90)
            {
                tempLine = lineGeometry.EndPoint.Y - pPositionRect.Y;
                tempX = Math.Abs(lineGeometry.EndPoint.X - pPositionRect.X);
                // When the two points coincide Atan2 returns 0 and this is 0/0 = NaN; every
                // comparison with NaN is false, so the edge chosen is "right".
                tempCalcX = (tX * tempLine) / tY;
                // A positive angle means the far end lies left of the centre, a negative one right
                // of it, which picks the side edge.
                if (startAngle > 0)
                {
                    if (tempCalcX < tempX) position = "top";
                    else position = "left";
                }
                else
                {
                    if (tempCalcX < tempX) position = "top";
                    else position = "right";
                }
            }
            else
            {
                // Far end below or level with the centre: tempLine is again half the height,
                // measured down to the bottom edge. For a level line tY is 0, so tempCalcX is
                // infinite and a side edge is always chosen.
                tempLine = controlHeight - lineGeometry.EndPoint.Y + pPositionRect.Y;
                tempX = Math.Abs(lineGeometry.EndPoint.X - pPositionRect.X);
                tempCalcX = (tX * tempLine) / tY;
                if (startAngle > 0)
                {
                    if (tempCalcX < tempX) position = "bottom";
                    else position = "left";
                }
                else
                {
                    if (tempCalcX < tempX) position = "bottom";
                    else position = "right";
                }
            }
            // Each case turns the angle into the offset from the centre along the chosen edge.
            // Example: rectangle at (0,0) sized 100x50, centre (50,25), far end (-200,-75): dx
            // 250, dy 100, angle about 68.2; tempCalcX = 250*25/100 = 62.5 is not below 50, so
            // "left", and y = 50*tan(21.8°) = 20 gives (0,5).
            double x = 0, y = 0;
            switch (position)
            {
                case "left":
                    if (startAngle > 0 && startAngle <= 90)
                    {
                        y = (lineGeometry.EndPoint.X - pPositionRect.X) * Math.Tan((Math.PI * (90 - startAngle)) / 180);
                        newStartPoint = new Point(pPositionRect.X, lineGeometry.EndPoint.Y - y);
                    }
                    else
                    {
                        y = (lineGeometry.EndPoint.X - pPositionRect.X) * Math.Tan((Math.PI * (startAngle - 90)) / 180);
                        newStartPoint = new Point(pPositionRect.X, lineGeometry.EndPoint.Y + y);
                    }
                    break;
                // Example: same rectangle, far end (80,-95): dx -30, dy 120, angle about -14.04;
                // tempCalcX = 30*25/120 = 6.25 is below 50, so "top", and x = 25*tan(14.04°) =
                // 6.25 gives (56.25,0).
                case "top":
                    if (startAngle < 0)
                    {
                        x = (lineGeometry.EndPoint.Y - pPositionRect.Y) * Math.Tan((Math.PI * Math.Abs(startAngle)) / 180);
                        newStartPoint = new Point(lineGeometry.EndPoint.X + x, pPositionRect.Y);
                    }
                    else
                    {
                        x = (lineGeometry.EndPoint.Y - pPositionRect.Y) * Math.Tan((Math.PI * startAngle) / 180);
                        newStartPoint = new Point(lineGeometry.EndPoint.X - x, pPositionRect.Y);
                    }
                    break;
                case "right":
                    // An angle of exactly -90 takes this branch with tan(0) = 0, so a level line
                    // toward the right attaches at the middle of the right edge.
                    if (startAngle <= -90)
                    {
                        y = (-lineGeometry.EndPoint.X + pPositionRect.X + controlWidth) * Math.Tan((Math.PI * (Math.Abs(startAngle) - 90)) / 180);
                        newStartPoint = new Point(pPositionRect.X + controlWidth, lineGeometry.EndPoint.Y + y);
                    }
                    else
                    {
                        y = (-lineGeometry.EndPoint.X + pPositionRect.X + controlWidth) * Math.Tan((Math.PI * (90 - Math.Abs(startAngle))) / 180);
                        newStartPoint = new Point(pPositionRect.X + controlWidth, lineGeometry.EndPoint.Y - y);
                    }
                    break;
                case "bottom":
                    // tan(180 - |angle|) is the horizontal run per unit of drop; a positive angle
                    // (far end on the left) puts the point left of the centre, a negative one
                    // right of it.
                    if (startAngle > 0)
                    {
                        x = (-lineGeometry.EndPoint.Y + pPositionRect.Y + controlHeight) * Math.Tan((Math.PI * (180 - startAngle)) / 180);
                        newStartPoint = new Point(lineGeometry.EndPoint.X - x, pPositionRect.Y + controlHeight);
                    }
                    else
                    {
                        x = (-lineGeometry.EndPoint.Y + pPositionRect.Y + controlHeight) * Math.Tan((Math.PI * (180 - Math.Abs(startAngle))) / 180);
                        newStartPoint = new Point(lineGeometry.EndPoint.X + x, pPositionRect.Y + controlHeight);
                    }
                    break;
            }
            return newStartPoint;

        }
        
        /*Изменить позиции линий, связанных с вершиной, если запонения линии при присоединении другой вершины изменилось*/
        internal void setLinePoints(double endWidth, double endHeight, Point HandledPoint, string position, Point WidthHeight)
        {            
            // summ chooses the direction of the shift per arrow: 1 moves by (endWidth, endHeight),
            // -1 moves the other way, 0 leaves the point where it is. It depends on which edge
            // changed (position) and which edge the arrow sits on.
            double summ = 1;
            // Rule per arrow end: an end on the edge named by position moves by +1 times
            // (endWidth, endHeight), an end on the opposite edge by -1 times, and an end on a
            // perpendicular edge compares its coordinate with the vertex centre HandledPoint +
            // WidthHeight/2. Example with "top", HandledPoint (100,100), WidthHeight (80,40):
            // centre Y is 120, so a "left" end at Y 110 gets 1, at 120 gets 0, at 130 gets -1.
            for (int j = 0; j < StartLines.Count; j++)
            {
                //означает значение выбранного блока в результате сравнения координат
                String dobST = StartLines[j].lineGeometryStartPosition;
                //означает координаты присоединения
                Point pPositionRect = new Point(StartLines[j].lineGeometry.StartPoint.X, StartLines[j].lineGeometry.StartPoint.Y);
                // summ is not reset per arrow: if position or the arrow's label matches no case,
                // the previous arrow's value, or the initial 1, is used.
                switch (position)
                {
                    case "top":
                        switch (dobST)
                        { 
                            case "top": summ = 1; break;
                            // Exact equality on doubles, so 0 results only when the end lies
                            // precisely at the centre's coordinate, as an end attached by a level
                            // line does.
                            case "left": if (HandledPoint.Y + WidthHeight.Y / 2 > pPositionRect.Y) summ = 1; else if (HandledPoint.Y + WidthHeight.Y / 2 == pPositionRect.Y) summ = 0; else summ = -1;  break;
                            case "right": if (HandledPoint.Y + WidthHeight.Y / 2 > pPositionRect.Y) summ = 1; else if (HandledPoint.Y + WidthHeight.Y / 2 == pPositionRect.Y) summ = 0; else summ = -1;break;
                            case "bottom": summ = -1; break;
                        }
                        break;
                    case "left":
                        switch (dobST)
                        { 
                            case "top": if (HandledPoint.X + WidthHeight.X / 2 > pPositionRect.X) summ = 1; else if (HandledPoint.X + WidthHeight.X / 2 == pPositionRect.X) summ = 0; else summ = -1; break;
                            case "left": summ = 1; break;
                            case "right": summ = -1; break;
                            case "bottom": if (HandledPoint.X + WidthHeight.X / 2 > pPositionRect.X) summ = 1; else if (HandledPoint.X + WidthHeight.X / 2 == pPositionRect.X) summ = 0; else summ = -1; break;
                        }
                        break;
                    case "right":
                        switch (dobST)
                        { 
                            // For "right" and "bottom" the perpendicular-edge signs are the mirror
                            // of "left" and "top": an end before the centre gets -1, an end past
                            // it gets 1.
                            case "top": if (HandledPoint.X + WidthHeight.X / 2 > pPositionRect.X) summ = -1; else if (HandledPoint.X + WidthHeight.X / 2 == pPositionRect.X) summ = 0; else summ = 1; break;
                            case "left": summ = -1; break;
                            case "right": summ = 1; break;
                            case "bottom": if (HandledPoint.X + WidthHeight.X / 2 > pPositionRect.X) summ = -1; else if (HandledPoint.X + WidthHeight.X / 2 == pPositionRect.X) summ = 0; else summ = 1; break;
                        }
                        break;
                    case "bottom":
                        switch (dobST)
                        { 
                            case "top": summ = -1; break;
                            case "left": if (HandledPoint.Y + WidthHeight.Y / 2 > pPositionRect.Y) summ = -1; else if (HandledPoint.Y + WidthHeight.Y / 2 == pPositionRect.Y) summ = 0; else summ = 1; break;
                            case "right": if (HandledPoint.Y + WidthHeight.Y / 2 > pPositionRect.Y) summ = -1; else if (HandledPoint.Y + WidthHeight.Y / 2 == pPositionRect.Y) summ = 0; else summ = 1; break;
                            case "bottom": summ = 1; break;
                        }
                        break;
                }
                // Both coordinates are shifted by the same factor; with summ 0 the end stays put,
                // and the edge label itself is left unchanged.
                StartLines[j].lineGeometry.StartPoint = new Point(StartLines[j].lineGeometry.StartPoint.X + summ * endWidth, StartLines[j].lineGeometry.StartPoint.Y + summ * endHeight);                
                StartLines[j].UpdateMyArrow();
                StartLines[j].UpdateDoubleTouch();
            }
            // Reset before the end-point pass so its first arrow does not inherit the last
            // start-point factor; the second loop applies the same table to each arrow's EndPoint
            // and its lineGeometryEndPosition label.
            summ = 1;
            for (int j = 0; j < EndLines.Count; j++)
            {
                //положение прошлого начала
                String dobST = EndLines[j].lineGeometryEndPosition;
                //точка присоединения
                Point pPositionRect = new Point(EndLines[j].lineGeometry.EndPoint.X, EndLines[j].lineGeometry.EndPoint.Y);
                switch (position)
                {
                    case "top":
                        switch (dobST)
                        { 
                            case "top": summ = 1; break;
                            case "left": if (HandledPoint.Y + WidthHeight.Y / 2 > pPositionRect.Y) summ = 1; else if (HandledPoint.Y + WidthHeight.Y / 2== pPositionRect.Y) summ = 0; else summ = -1; break;
                            case "right": if (HandledPoint.Y + WidthHeight.Y / 2 > pPositionRect.Y) summ = 1; else if (HandledPoint.Y + WidthHeight.Y / 2 == pPositionRect.Y) summ = 0; else summ = -1; break;
                            case "bottom": summ = -1; break;
                        }
                        break;
                    case "left":
                        switch (dobST)
                        { 
                            case "top": if (HandledPoint.X + WidthHeight.X / 2 > pPositionRect.X) summ = 1; else if (HandledPoint.X + WidthHeight.X / 2 == pPositionRect.X) summ = 0; else summ = -1; break;
                            case "left": summ = 1; break;
                            case "right": summ = -1; break;
                            case "bottom": if (HandledPoint.X + WidthHeight.X / 2 > pPositionRect.X) summ = 1; else if (HandledPoint.X + WidthHeight.X / 2 == pPositionRect.X) summ = 0; else summ = -1; break;
                        }
                        break;
                    case "right":
                        switch (dobST)
                        { 
                            case "top": if (HandledPoint.X + WidthHeight.X / 2 > pPositionRect.X) summ = -1; else if (HandledPoint.X + WidthHeight.X / 2 == pPositionRect.X) summ = 0; else summ = 1; break;
                            case "left": summ = -1; break;
                            case "right": summ = 1; break;
                            case "bottom": if (HandledPoint.X + WidthHeight.X / 2 > pPositionRect.X) summ = -1; else if (HandledPoint.X + WidthHeight.X / 2 == pPositionRect.X) summ = 0; else summ = 1; break;
                        }
                        break;
                    case "bottom":
                        switch (dobST)
                        { 

                            case "top": summ = -1; break;
                            case "left": if (HandledPoint.Y + WidthHeight.Y / 2 > pPositionRect.Y) summ = -1; else if (HandledPoint.Y + WidthHeight.Y / 2== pPositionRect.Y) summ = 0; else summ = 1; break;
                            case "right": if (HandledPoint.Y + WidthHeight.Y / 2 > pPositionRect.Y) summ = -1; else if (HandledPoint.Y + WidthHeight.Y / 2== pPositionRect.Y) summ = 0; else summ = 1; break;
                            case "bottom": summ = 1; break;
                        }
                        break;
                }
                EndLines[j].lineGeometry.EndPoint = new Point(EndLines[j].lineGeometry.EndPoint.X + summ * endWidth, EndLines[j].lineGeometry.EndPoint.Y + summ * endHeight);
                EndLines[j].UpdateMyArrow();
                EndLines[j].UpdateDoubleTouch();
            }
        }

        
        /*Пересчитать позиции соединения всех вершин при изменении размеров рабочего поля*/
        internal void UpdateLayoutMyArrow()
        {
            LineGeometryMy geometryDraw;
            // Recomputes both ends of every arrow touching this vertex, including the end on the
            // other vertex, and refreshes both edge labels through ref. The start is fitted first,
            // aiming from the current EndPoint toward startControl's centre; the end is then
            // fitted aiming from that new StartPoint, so its result depends on the start result.
            for (int i = 0; i < StartLines.Count; i++)
            {
                geometryDraw = new LineGeometryMy(StartLines[i].lineGeometry.EndPoint, new Point(Canvas.GetLeft(StartLines[i].startControl) + StartLines[i].startControl.ActualWidth / 2, Canvas.GetTop(StartLines[i].startControl) + StartLines[i].startControl.ActualHeight / 2));
                StartLines[i].lineGeometry.StartPoint = CalculatePoint(
                    new Point(Canvas.GetLeft(StartLines[i].startControl), Canvas.GetTop(StartLines[i].startControl)),
                    StartLines[i].startControl.ActualWidth,
                    StartLines[i].startControl.ActualHeight,
                    geometryDraw,
                    ref StartLines[i].lineGeometryStartPosition
                    );

                geometryDraw = new LineGeometryMy(StartLines[i].lineGeometry.StartPoint, new Point(Canvas.GetLeft(StartLines[i].endControl) + StartLines[i].endControl.ActualWidth / 2, Canvas.GetTop(StartLines[i].endControl) + StartLines[i].endControl.ActualHeight / 2));
                StartLines[i].lineGeometry.EndPoint = CalculatePoint(
                    new Point(Canvas.GetLeft(StartLines[i].endControl), Canvas.GetTop(StartLines[i].endControl)),
                    StartLines[i].endControl.ActualWidth,
                    StartLines[i].endControl.ActualHeight,
                    geometryDraw,
                    ref StartLines[i].lineGeometryEndPosition
                    );               
            }
            // Incoming arrows get the same treatment; an arrow linking a vertex to itself appears
            // in both of its lists and is computed twice.
            for (int i = 0; i < EndLines.Count; i++)
            {
                geometryDraw = new LineGeometryMy(EndLines[i].lineGeometry.EndPoint, new Point(Canvas.GetLeft(EndLines[i].startControl) + EndLines[i].startControl.ActualWidth / 2, Canvas.GetTop(EndLines[i].startControl) + EndLines[i].startControl.ActualHeight / 2));
                EndLines[i].lineGeometry.StartPoint = CalculatePoint(
                    new Point(Canvas.GetLeft(EndLines[i].startControl), Canvas.GetTop(EndLines[i].startControl)),
                    EndLines[i].startControl.ActualWidth,
                    EndLines[i].startControl.ActualHeight,
                    geometryDraw,
                    ref EndLines[i].lineGeometryStartPosition
                    );

                geometryDraw = new LineGeometryMy(EndLines[i].lineGeometry.StartPoint, new Point(Canvas.GetLeft(EndLines[i].endControl) + EndLines[i].endControl.ActualWidth / 2, Canvas.GetTop(EndLines[i].endControl) + EndLines[i].endControl.ActualHeight / 2));
                EndLines[i].lineGeometry.EndPoint = CalculatePoint(
                    new Point(Canvas.GetLeft(EndLines[i].endControl), Canvas.GetTop(EndLines[i].endControl)),
                    EndLines[i].endControl.ActualWidth,
                    EndLines[i].endControl.ActualHeight,
                    geometryDraw,
                    ref EndLines[i].lineGeometryEndPosition
                    );
            }
        }

        /*Проверить, что разрабатываемая вершина связана с заданной вершиной*/
        internal static bool IsLinked(TextBlockRect targetThumb, TextBlockRect linkedTextBlockRect)
        {
            // A commentary on either side counts as linked to everything, without looking at any
            // arrow.
            if (targetThumb.typeObject == "Comentary" || linkedTextBlockRect.typeObject == "Comentary")
            {
                return true;
            }
            else
            {
                // Only targetThumb's lists are searched; because LinkTo adds each arrow to both
                // vertices, either vertex's lists show the link, matched by reference to the other
                // vertex's ParentMy container.
                for (int i = 0; i < targetThumb.StartLines.Count; i++)
                {
                    if (targetThumb.StartLines[i].endControl == linkedTextBlockRect.ParentMy)
                    {
                        return true;
                    }
                }
                for (int i = 0; i < targetThumb.EndLines.Count; i++)
                {
                    if (targetThumb.EndLines[i].startControl == linkedTextBlockRect.ParentMy)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /* Вспомогательный класс для хранения координат присоединения вершины к линии*/
        public class LineGeometryMy
        {
            private Point startPointMy, endPointMy;

            public Point StartPoint
            {
                get { return startPointMy; }
                set { startPointMy = value; }
            }

            public Point EndPoint
            {
                get { return endPointMy; }
                set { endPointMy = value; }
            }

            /// <summary>
            /// When handed to CalculatePoint, StartPoint is the far end and EndPoint the vertex
            /// centre; the class only holds the two points and has no tie to any drawn geometry.
            /// </summary>
            public LineGeometryMy(Point point, Point point_2)
            {
                StartPoint = point;
                EndPoint = point_2;
            }
        }

        /*Обработка события изменения текста*/
        private static void OnTextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Old and new values come from the property system, which calls this only when the
            // value actually changes, so assigning the same text again raises nothing; the event
            // starts at the control itself and bubbles up the element tree.
            string newValue = (string)e.NewValue;
            TextBlockRect control = (TextBlockRect)sender;
            string oldValue = (string)e.OldValue;
            RoutedPropertyChangedEventArgs<string> newEvent = new RoutedPropertyChangedEventArgs<string>(oldValue, newValue);
            newEvent.RoutedEvent = TextChangedEvent;

            control.RaiseEvent(newEvent);
        }
    }
}
