/*
 * Runs the diagram editor window, with behavior chosen by which tool is checked: mouse handlers
 * add blocks, draw arrows between them, select, edit and delete them, and the menu handlers save
 * the diagram as XML, load it back, export a PNG or clear it. Each block is a ContentControl on
 * canvas1 that holds a TextBlockRect. Arrow lines and heads are geometries kept in the connectors
 * and connectorsDash collections, so any change to an arrow has to touch both those collections
 * and the blocks' StartLines and EndLines lists. Drawing a link spans three preview handlers
 * (press, move, release), which share arrowMyGeometry, linkedTextBlockRect and isLinkStarted.
 * Clearing leaves the first two canvas children in place, and the position search skips them.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;
using System.Xml.Linq;
using System;
using System.Xml;
using System.IO;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using MenuItem = System.Windows.Controls.MenuItem;
using RadioButton = System.Windows.Controls.RadioButton;
using UserControl = System.Windows.Controls.UserControl;
using TextBox = System.Windows.Controls.TextBox;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace editor
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Set to the press position whenever a block is selected in select mode.
        /// </summary>
        Point dragStart;
        bool isAddNewLink = false;
        //Вспомогательная переменная редактирования
        TextBlockRect redactor;
        /// <summary>
        /// Block under the press that started the current link; on release, the link is made from
        /// this block to the block under the pointer.
        /// </summary>
        TextBlockRect linkedTextBlockRect;
        // Флаг установки новой связи
        bool isLinkStarted = false;
        /// <summary>
        /// Arrow being drawn. It is non-null only between the press that starts a link and the
        /// release that ends it, and a press starts a new arrow only while this is null.
        /// </summary>
        ArrowGeometry arrowMyGeometry = null;

        public MainWindow()
        {
            
            InitializeComponent();
            
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Builds a fixed sample diagram: four 90x70 blocks at set positions and three solid
        /// arrows, 4 to 1, 2 to 4 and 3 to 4. For each arrow, the line and head are added to
        /// connectors, and then LinkTo is called on the start block. Slot 0 of the array stays
        /// empty so that the indices match block numbers 1 to 4.
        /// </summary>
        void TestLoad()
        {
            ContentControl[] MyTestControl = new ContentControl[5];
            ArrowGeometry testL;

            for (int i = 1; i < 5; i++)
            {
                ContentControl TestContentControl = new ContentControl();
                TestContentControl.Padding = new Thickness(1);
                TestContentControl.Style = Application.Current.Resources["DesignerItemStyle"] as Style;

                TestContentControl.Width = 90;
                TestContentControl.Height = 70;
                TextBlockRect TestTextBlockrect = new TextBlockRect("BasicShapeTextblock", this.textBlock_MouseDoubleClick);
                TestTextBlockrect.ParentMy = TestContentControl;
                TestTextBlockrect.IsHitTestVisible = false;

                TestContentControl.Content = TestTextBlockrect;
                if (i == 1)
                {
                    Canvas.SetLeft(TestContentControl, 10);
                    Canvas.SetTop(TestContentControl, 10);
                }
                if (i == 2)
                {
                    Canvas.SetLeft(TestContentControl, 300);
                    Canvas.SetTop(TestContentControl, 100);
                }
                if (i == 3)
                {
                    Canvas.SetLeft(TestContentControl, 300);
                    Canvas.SetTop(TestContentControl, 300);
                }
                if (i == 4)
                {
                    Canvas.SetLeft(TestContentControl, 410);
                    Canvas.SetTop(TestContentControl, 10);
                }
                canvas1.Children.Add(TestContentControl);
                MyTestControl[i] = TestContentControl;
            }

            canvas1.InvalidateVisual();

            // Endpoints are fixed offsets from each block's corner. Block 4 at (410, 10) gives a
            // start of (420, 40), and block 1 at (10, 10) gives an end of (20, 40).
            testL = new ArrowGeometry(new Point(Canvas.GetLeft(MyTestControl[4]) + 10, Canvas.GetTop(MyTestControl[4]) + 30), new Point(Canvas.GetLeft(MyTestControl[1]) + 10, Canvas.GetTop(MyTestControl[1]) + 30), System.Windows.Media.FillRule.Nonzero);
            testL.typeArrow = "Arrow";
            connectors.Children.Add(testL.lineGeometry);
            connectors.Children.Add(testL.streamGeometry);
            ((TextBlockRect)MyTestControl[4].Content).LinkTo((TextBlockRect)MyTestControl[1].Content, testL);

            // The end sits 10 units in from block 4's bottom-right corner: 410 + 80 and 10 + 60
            // give (490, 70).
            testL = new ArrowGeometry(new Point(Canvas.GetLeft(MyTestControl[2]) + 10 , Canvas.GetTop(MyTestControl[2]) + 30), new Point(Canvas.GetLeft(MyTestControl[4]) + (MyTestControl[4].Width - 10), Canvas.GetTop(MyTestControl[4]) + (MyTestControl[4].Height - 10)), System.Windows.Media.FillRule.Nonzero);
            testL.typeArrow = "Arrow";
            connectors.Children.Add(testL.lineGeometry);
            connectors.Children.Add(testL.streamGeometry);
            ((TextBlockRect)MyTestControl[2].Content).LinkTo((TextBlockRect)MyTestControl[4].Content, testL);

            testL = new ArrowGeometry(new Point(Canvas.GetLeft(MyTestControl[3]) + 30, Canvas.GetTop(MyTestControl[3]) + 10), new Point(Canvas.GetLeft(MyTestControl[4]) + (MyTestControl[4].Width - 30), Canvas.GetTop(MyTestControl[4]) + (MyTestControl[4].Height - 10)), System.Windows.Media.FillRule.Nonzero);
            testL.typeArrow = "Arrow";
            connectors.Children.Add(testL.lineGeometry);
            connectors.Children.Add(testL.streamGeometry);
            ((TextBlockRect)MyTestControl[3].Content).LinkTo((TextBlockRect)MyTestControl[4].Content, testL);
        }

        /// <summary>
        /// Clears the selected flag on each block container; the as-cast makes it skip canvas
        /// children that are not ContentControls.
        /// </summary>
        public void DeselectAll()
        {
            foreach (UIElement element in canvas1.Children)
            {
                ContentControl contentControl = element as ContentControl;
                if (contentControl != null)
                {
                    Selector.SetIsSelected(contentControl, false);
                }
            }
        }

        /// <summary>
        /// Places a new 92x72 block centered on the click when one of the four shape tools is
        /// checked; in any other mode a click on the canvas does nothing here.
        /// </summary>
        private void canvas1_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            
            if (Convert.ToBoolean(BasicShapeTextblock.IsChecked)
                || Convert.ToBoolean(BasicShapeElipse.IsChecked)
                || Convert.ToBoolean(BasicShapeRomb.IsChecked)
                || Convert.ToBoolean(Comentary.IsChecked)
                )
            {
                ContentControl myContentControl = new ContentControl();

                myContentControl.Padding = new Thickness(1);
                myContentControl.Style = Application.Current.Resources["DesignerItemStyle"] as Style;

                myContentControl.Width = 92;
                myContentControl.Height = 72;

                // Each later check overwrites the earlier ones, so if several tools were checked,
                // the last match in this order decides the block's type.
                string TypeElem = "";
                if (Convert.ToBoolean(BasicShapeTextblock.IsChecked))
                    TypeElem = "BasicShapeTextblock";
                if (Convert.ToBoolean(BasicShapeElipse.IsChecked))
                    TypeElem = "BasicShapeElipse";
                if (Convert.ToBoolean(BasicShapeRomb.IsChecked))
                    TypeElem = "BasicShapeRomb";
                if (Convert.ToBoolean(Comentary.IsChecked))
                    TypeElem = "Comentary";

                TextBlockRect textBlock = new TextBlockRect(TypeElem, textBlock_MouseDoubleClick);
                textBlock.ParentMy = myContentControl;
                // The block ignores hit testing, so clicks land on its ContentControl, which is
                // the type the preview handlers compare e.Source against.
                textBlock.IsHitTestVisible = false;
                myContentControl.Content = textBlock;

                // Subtracting half the size centers the block on the pointer: a click at (200,
                // 150) puts its top-left corner at (154, 114).
                Canvas.SetLeft(myContentControl, e.GetPosition(canvas1).X - myContentControl.Width / 2);
                Canvas.SetTop(myContentControl, e.GetPosition(canvas1).Y - myContentControl.Height / 2);
                canvas1.Children.Add(myContentControl);
            }
        }

  
        /// <summary>
        /// Removes every open edit box that a double-click left on the canvas and clears its
        /// block's BufTextBox reference. Scanning starts at index 1.
        /// </summary>
        void DeleteTextBoxes()
        {
            for (int i = canvas1.Children.Count, j = 1; j < i; j++)
            {
                ContentControl contentControl = this.canvas1.Children[j] as ContentControl;
                if (contentControl != null)
                {
                    TextBlockRect textBlockRect = contentControl.Content as TextBlockRect;
                    if (textBlockRect != null)
                    {
                        if (textBlockRect.BufTextBox != null)
                        {
                            canvas1.Children.Remove(textBlockRect.BufTextBox);
                            textBlockRect.BufTextBox = null;
                            // Removing the box shortens Children, so the loop bound is reset to
                            // the new count before the next index is read.
                            i = canvas1.Children.Count;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens an in-place editor for the double-clicked block, which arrives as the sender. A
        /// TextBox filled with the block's text is laid over the block, and InText_KeyDown writes
        /// the text back on Enter. The current selection and any earlier editors are cleared first.
        /// </summary>
        private void textBlock_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DeselectAll();
            DeleteTextBoxes();
            
            // The block is kept in redactor because the key handler receives only the TextBox and
            // needs to know which block to update.
            redactor = (TextBlockRect)sender;
            redactor.BufTextBox = new TextBox();
            redactor.BufTextBox.KeyDown += InText_KeyDown;
            redactor.BufTextBox.Text = redactor.TextMy;
            redactor.BufTextBox.TextWrapping = TextWrapping.Wrap;
            // The box is 2 units larger than the block and, below, is placed 1 unit up and left of
            // the container. A block 90 units wide therefore gets a 92-unit box that overlaps its
            // edges.
            redactor.BufTextBox.Width = redactor.ActualWidth + 2;
            redactor.BufTextBox.Height = redactor.ActualHeight + 2;
            // Puts the caret after the existing text, so typing appends to it.
            redactor.BufTextBox.SelectionStart = redactor.BufTextBox.Text.Length;
            Canvas.SetLeft(redactor.BufTextBox, Canvas.GetLeft(redactor.ParentMy) - 1);
            Canvas.SetTop(redactor.BufTextBox, Canvas.GetTop(redactor.ParentMy) - 1);
            canvas1.Children.Add(redactor.BufTextBox);
            // Keyboard focus is set at ContextIdle, once the dispatcher has processed the newly
            // added box; focusing it straight away can fail because it is not loaded yet.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, (Action)delegate { Keyboard.Focus(redactor.BufTextBox); });
        }

        /// <summary>
        /// On Enter, copies the typed text into the block being edited and takes the box off the
        /// canvas; other keys reach the TextBox as normal typing. The block's BufTextBox keeps
        /// pointing at the removed box until DeleteTextBoxes clears it.
        /// </summary>
        void InText_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                redactor.TextMy = ((TextBox)sender).Text;
                this.canvas1.Children.Remove((TextBox)sender);
            }
        }

        private void canvas1_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Asks for a file name, with .avg offered first, and writes the diagram through
        /// SaveDiagram. A cancelled dialog does nothing, and any exception is only reported in a
        /// message box.
        /// </summary>
        private void ElementSaveToFile(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            saveFileDialog.Filter = "files (*.avg)|*.avg|files (*.)|*.*";
            saveFileDialog.RestoreDirectory = true;
            if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
               try
                {
                    SaveDiagram(saveFileDialog.FileName);
                }
                catch (System.Exception error)
                {
                    System.Windows.Forms.MessageBox.Show("Error: Could not read file from disk. Original error: " + error.Message);
                }
            }
        }

        /// <summary>
        /// Writes the diagram as XML under a library root. There is one TextBlockRect element per
        /// block, holding its position, size, text, type and arrows, followed by one Geometry
        /// element per line in connectors. Each arrow is written twice: in its start block's
        /// StartLines and in its end block's EndLines. LoadFile reads back only the StartLines
        /// copy.
        /// </summary>
        void SaveDiagram(string fileName)
        {
            XDocument XDoc = new XDocument();
            var library = new XElement("library"); //Новый новый элемент
            XDoc.Add(library); // Добавить в Root элемент
            int i = canvas1.Children.Count;
            // Starts at index 1, so the first canvas child is never written.
            for (int j = 1; j < i; j++)
            {
                //Элементы
                ContentControl contentControl = this.canvas1.Children[j] as ContentControl;

                if (contentControl != null)
                {


                    TextBlockRect textBlockRect = contentControl.Content as TextBlockRect;
                    if (textBlockRect != null)
                    {

                        var Node = new XElement("TextBlockRect");

                        //Сохранение родителя
                        Node.Add(new XElement("ParentLeft", Canvas.GetLeft(textBlockRect.ParentMy)));
                        Node.Add(new XElement("ParentTop", Canvas.GetTop(textBlockRect.ParentMy)));
                        // Actual sizes are stored, and LoadFile uses them as the new container's
                        // Width and Height, so a block keeps its rendered size across save and
                        // load. XElement writes doubles in culture-invariant form, which the
                        // double casts in LoadFile parse back.
                        Node.Add(new XElement("ParentActualHeight", textBlockRect.ParentMy.ActualHeight));
                        Node.Add(new XElement("ParentActualWidth", textBlockRect.ParentMy.ActualWidth));
                        Node.Add(new XElement("ParentTextMy", textBlockRect.TextMy));
                        // The stored type is passed to the TextBlockRect constructor on load, and
                        // a Comentary type makes LoadFile skip that block's arrows.
                        Node.Add(new XElement("ParentTypeObject", textBlockRect.typeObject));

                       // Сохранение дочерних

                        XElement StartLines = new XElement("StartLines");
                        for (int m = 0; m < textBlockRect.StartLines.Count; m++)
                        {
                            ArrowGeometry temp = textBlockRect.StartLines[m];
                            // Records only the type and the two endpoints; on load, the blocks at
                            // each end are found again from these points.
                            XElement subelement = new XElement("Arrow",
                                new XElement("ArrowType", temp.typeArrow),
                                new XElement("StartPointX", temp.lineGeometry.StartPoint.X),
                                new XElement("StartPointY", temp.lineGeometry.StartPoint.Y),
                                new XElement("EndPointX", temp.lineGeometry.EndPoint.X),
                                new XElement("EndPointY", temp.lineGeometry.EndPoint.Y) );
                            StartLines.Add(subelement);

                        }
                        // IsEmpty is true for an element with no content, so a block without
                        // outgoing arrows gets no StartLines element, and LoadFile then reads it
                        // as null.
                        if (!StartLines.IsEmpty)
                        { Node.Add(StartLines); }
                        
                        XElement EndLines = new XElement("EndLines");
                        for (int m = 0; m < textBlockRect.EndLines.Count; m++)
                        {
                            ArrowGeometry temp = textBlockRect.EndLines[m];
                            XElement subelement = new XElement("Arrow",
                                new XElement("ArrowType", temp.typeArrow),
                                new XElement("StartPointX", temp.lineGeometry.StartPoint.X),
                                new XElement("StartPointY", temp.lineGeometry.StartPoint.Y),
                                new XElement("EndPointX", temp.lineGeometry.EndPoint.X),
                                new XElement("EndPointY", temp.lineGeometry.EndPoint.Y));
                            EndLines.Add(subelement);
                        }

                        if (!EndLines.IsEmpty)
                        { Node.Add(EndLines); }
                        XDoc.Root.Add(Node);
                    }
                }
            }
             // Only lines in connectors are written here. Dashed lines live in connectorsDash and
             // appear in the file only inside the blocks' lists, and the LineGeometry cast skips
             // the heads.
             i = this.connectors.Children.Count;
             for (int j = 0; j < i; j++)
            {
                // Стрелки сохранение
                System.Windows.Media.LineGeometry ArrowT = this.connectors.Children[j] as System.Windows.Media.LineGeometry;
                if (ArrowT != null)
                {
                    // The type is found by matching this exact LineGeometry object in every
                    // block's StartLines. If no block holds it, FirstOrDefault yields null and
                    // typeArrow is written as an empty element.
                    var Node = new XElement("Geometry",
                                new XElement("typeArrow", canvas1.Children.OfType<ContentControl>().Select(c => c.Content as TextBlockRect).Where(t => t != null).SelectMany(t => t.StartLines).Where(a => a.lineGeometry == ArrowT).Select(a => a.typeArrow).FirstOrDefault()),
                                new XElement("StartPointX", ArrowT.StartPoint.X), 
                                new XElement("StartPointY", ArrowT.StartPoint.Y), 
                                new XElement("EndPointX", ArrowT.EndPoint.X), 
                                new XElement("EndPointY", ArrowT.EndPoint.Y));
                    XDoc.Root.Add(Node);
                }
            }

            // A file that already exists under this name is overwritten.
            XDoc.Save(fileName);
        }

        /// <summary>
        /// Save the contents of the canvas to a PNG file
        /// </summary>
        /// <param name="surface"></param>
        /// <param name="filename"></param>
        public static void SaveCanvasToFile(Canvas surface, string filename)
        {
            // Get the size of canvas
            Size size = new Size(surface.ActualWidth, surface.ActualHeight);
            // Measure and arrange the surface
            // VERY IMPORTANT
            surface.Measure(size);
            // Arranging at the origin with the canvas's own size gives it a fresh layout, so the
            // bitmap captures it starting from its top-left corner.
            surface.Arrange(new Rect(size));

            // Create a render bitmap and push the surface to it
            RenderTargetBitmap renderBitmap =
              new RenderTargetBitmap(
                (int)size.Width,
                (int)size.Height,
                96d,
                96d,
                PixelFormats.Pbgra32);
            // The bitmap was created at 96 DPI, where one device-independent unit is one pixel, so
            // an 800x600 canvas renders to an 800x600 image; fractional sizes are truncated by the
            // int casts.
            renderBitmap.Render(surface);

            // Create a file stream for saving image
            using (FileStream outStream = new FileStream(filename, FileMode.Create))
            {
                // Use png encoder for our data
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                // push the rendered bitmap to it
                encoder.Frames.Add(BitmapFrame.Create(renderBitmap));
                // save the data to the stream
                encoder.Save(outStream);
            }
        }


        /// <summary>
        /// Asks for a PNG file name and exports canvas1 through SaveCanvasToFile; a cancelled
        /// dialog does nothing, and failures are reported in a message box.
        /// </summary>
        private void SaveToImage(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            saveFileDialog.Filter = "files (*.png)|*.png|files (*.)|*.*";
            saveFileDialog.RestoreDirectory = true;
            if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    SaveCanvasToFile(this.canvas1, saveFileDialog.FileName);
                }
                catch (System.Exception error)
                {
                    System.Windows.Forms.MessageBox.Show("Error: Could not read file from disk. Original error: " + error.Message);
                }
            }
        }

        /// <summary>
        /// Loads the chosen file. Errors are shown in a message box.
        /// </summary>
        private void ElementOpenFromFile(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.RestoreDirectory = true;
            openFileDialog.Filter = "files (*.avg)|*.avg|files (*.)|*.*";
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    // Every exception from LoadFile ends up here, including those raised after it
                    // has already cleared the canvas.
                    LoadFile(openFileDialog.FileName);
                }
                catch (System.Exception error)
                {
                    System.Windows.Forms.MessageBox.Show("Error: Could not read file from disk. Original error: " + error.Message);
                }
            }
        }

        //Загрузка файла
        void LoadFile(string fileName)
        {
            XDocument xDoc;
            // With DTDs prohibited, a file that contains one throws XmlException. With no
            // resolver, no external resource is fetched while reading.
            XmlReaderSettings readerSettings = new XmlReaderSettings();
            readerSettings.DtdProcessing = DtdProcessing.Prohibit;
            readerSettings.XmlResolver = null;
            using (XmlReader reader = XmlReader.Create(fileName, readerSettings))
            {
                xDoc = XDocument.Load(reader);
            }
            // The canvas is cleared only after the file has parsed as XML, so a file that is not
            // XML leaves the current diagram in place.
            ClearCanvasandConnectors();
            // The query is deferred, so each foreach below evaluates it again. A missing numeric
            // element makes its double cast throw during that loop, after the canvas has been
            // cleared; a missing string element just gives null.
            var query =
                from item2 in xDoc.Descendants("TextBlockRect")
                select 
                new
                {
                    typeObject = (string)item2.Element("ParentTypeObject"),
                    Left = (double)item2.Element("ParentLeft"),
                    Top = (double)item2.Element("ParentTop"),
                    ActualHeight = (double)item2.Element("ParentActualHeight"),
                    ActualWidth = (double)item2.Element("ParentActualWidth"),
                    TextMy = (string)item2.Element("ParentTextMy"),
                    StartLines = item2.Element("StartLines"),
                    EndLines = item2.Element("EndLines")
                };
            // The first pass creates every block before any arrow is rebuilt, because arrows find
            // their end blocks by position through getTextBlock.
            foreach (var TextB in query)
            {
                ContentControl TestContentControl = new ContentControl();
                TestContentControl.Padding = new Thickness(1);
                TestContentControl.Style = Application.Current.Resources["DesignerItemStyle"] as Style;

                // The stored actual size becomes the fixed size, so a block saved at 92x72 comes
                // back at 92x72.
                TestContentControl.Width = TextB.ActualWidth;
                TestContentControl.Height = TextB.ActualHeight;
                TextBlockRect TestTextBlockrect = new TextBlockRect(TextB.typeObject, this.textBlock_MouseDoubleClick);
                TestTextBlockrect.ParentMy = TestContentControl;
                TestTextBlockrect.TextMy = TextB.TextMy;
                TestTextBlockrect.IsHitTestVisible = false;
                TestContentControl.Content = TestTextBlockrect;
                Canvas.SetLeft(TestContentControl, TextB.Left);
                Canvas.SetTop(TestContentControl, TextB.Top);
                this.canvas1.Children.Add(TestContentControl);
            }
            // The second pass rebuilds arrows only from each block's StartLines, so each arrow is
            // created once; the EndLines and Geometry elements in the file are not read.
            foreach (var TextB in query)
            {
                // Arrows stored under a comment block are not recreated.
                if(TextB.typeObject == "Comentary")
                { //Для коментараия пропукаем создания коннекторов
                }
                else
                { 
                if (TextB.StartLines != null)
                    {
                    var query2 = from item in TextB.StartLines.Descendants("Arrow")
                        select
                            new
                            {
                                TypeArrow = (string)item.Element("ArrowType"),
                                StartPointX = (double)item.Element("StartPointX"),
                                StartPointY = (double)item.Element("StartPointY"),
                                EndPointX = (double)item.Element("EndPointX"),
                                EndPointY = (double)item.Element("EndPointY")
                            };
                    foreach (var TextB2 in query2)
                        {
                            ArrowGeometry TempGeom = new ArrowGeometry(new Point(TextB2.StartPointX, TextB2.StartPointY), new Point(TextB2.EndPointX, TextB2.EndPointY), System.Windows.Media.FillRule.Nonzero);
                            // The line goes into connectorsDash for ArrowDash and into connectors
                            // for Arrow and ArrowDoubleTouch, and a double-touch arrow also gets
                            // its second mark. Any other ArrowType adds no line to either
                            // collection, but the head is still added and the link still made.
                            if (TextB2.TypeArrow == "Arrow")
                            {
                                TempGeom.typeArrow = "Arrow";
                                connectors.Children.Add(TempGeom.lineGeometry);

                            }
                            if (TextB2.TypeArrow == "ArrowDash")
                            {
                                TempGeom.typeArrow = "ArrowDash";
                                connectorsDash.Children.Add(TempGeom.lineGeometry);
                                TempGeom.isDashLine = true;
                            }
                            if (TextB2.TypeArrow == "ArrowDoubleTouch")
                            {
                                TempGeom.typeArrow = "ArrowDoubleTouch";
                                connectors.Children.Add(TempGeom.lineGeometry);
                                TempGeom.streamGeometryDoubleTouch.FillRule = System.Windows.Media.FillRule.Nonzero;
                                connectors.Children.Add(TempGeom.streamGeometryDoubleTouch);
                                TempGeom.isDoubleTouch = true;
                            }
                            TempGeom.streamGeometry.FillRule = System.Windows.Media.FillRule.Nonzero;
                            connectors.Children.Add(TempGeom.streamGeometry);
                            // Each end block is found as the block with an edge within 3 units of
                            // the saved point. If no block has one, getTextBlock returns a new
                            // block that is not on the canvas.
                            var start = getTextBlock(TempGeom.lineGeometry.StartPoint);
                            var end = getTextBlock(TempGeom.lineGeometry.EndPoint);
                            start.LinkTo(end, TempGeom);
                        }
                    }
                    }
                }
        }

        /// <summary>
        /// Returns the first block, in canvas order from index 2, with its left, top, right or
        /// bottom edge within WeekSelect (3 units) of the point, measured against the container's
        /// Width and Height. For a block at (100, 50) sized 92x72, the point (101, 80) matches the
        /// left edge, since 97 ≤ 101 ≤ 103 and 47 ≤ 80 ≤ 125. Its center (146, 86) matches no edge.
        /// When nothing matches, a new TextBlockRect is returned.
        /// </summary>
        TextBlockRect getTextBlock(Point _Point)
        {
            double WeekSelect = 3;
            int i = canvas1.Children.Count;
            for (int j = 2; j < i; j++)
            {
                //Элементы
                ContentControl contentControl = this.canvas1.Children[j] as ContentControl;
                if (contentControl == null)
                    continue;
                TextBlockRect test = contentControl.Content as TextBlockRect;
                if (test != null)
                {
                    //Блок граф элемента

                    double element_X = Canvas.GetLeft(contentControl);
                    double element_Y = Canvas.GetTop(contentControl);
                    //Верхняя граница
                    if(element_X - WeekSelect <= _Point.X && element_X + WeekSelect >= _Point.X)
                    {
                        if (element_Y - WeekSelect <= _Point.Y && element_Y + contentControl.Height + WeekSelect >= _Point.Y)
                            return test;
                    }
                    if (element_X - WeekSelect <= _Point.X && element_X + contentControl.Width + WeekSelect >= _Point.X)
                    {
                        if (element_Y - WeekSelect <= _Point.Y && element_Y + WeekSelect >= _Point.Y)
                            return test;

                    }
                    if (element_X + contentControl.Width + WeekSelect >= _Point.X && element_X + contentControl.Width - WeekSelect <= _Point.X )
                    {
                        if (element_Y - WeekSelect <= _Point.Y && element_Y + contentControl.Height + WeekSelect >= _Point.Y)
                            return test;
                    }
                    if (element_X - WeekSelect <= _Point.X && element_X + contentControl.Width + WeekSelect >= _Point.X)
                    {
                        if (element_Y + contentControl.Height - WeekSelect <= _Point.Y && element_Y + contentControl.Height + WeekSelect >= _Point.Y)
                            return test;
                    }

                }
            }
            return new TextBlockRect();
        }

        /// <summary>
        /// When blocks are present, offers to save before clearing. Cancel keeps everything and No
        /// clears at once. Yes shows a save dialog and then clears even if that dialog is dismissed
        /// or the save fails.
        /// </summary>
        private void MenuItemNew_Click(object sender, RoutedEventArgs e)
        {
            //Создать новый элемент
            if (this.canvas1.Children.Count > 2)
            {
                System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show("Вы хотите сохранить элементы?", "Создание поля для рисования",
                       System.Windows.Forms.MessageBoxButtons.YesNoCancel);
                // Если кнопка Yes, то производим операции сохранения
                if (result == System.Windows.Forms.DialogResult.Cancel)
                    return;
                if (result == System.Windows.Forms.DialogResult.Yes)
                {
                    
                    System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
                    saveFileDialog.Filter = "files (*.avg)|*.avg";
                    saveFileDialog.RestoreDirectory = true;
                    if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        try
                        {
                            SaveDiagram(saveFileDialog.FileName);
                        }
                        catch (System.Exception error)
                        {
                            System.Windows.Forms.MessageBox.Show("Error: Could not read file from disk. Original error: " + error.Message);
                        }
                    }
                }
            }
            ClearCanvasandConnectors();
        }

        /// <summary>
        /// Removes the blocks from the canvas and every geometry from both arrow collections,
        /// keeping the first two canvas children. When the canvas holds two children or fewer,
        /// nothing is cleared, the collections included.
        /// </summary>
        void ClearCanvasandConnectors()
        {
            if (this.canvas1.Children.Count > 2)
            {
                int i = this.canvas1.Children.Count - 2;
                for (int j = 0; j < i; j++)
                {
                    // The index is always 2, because each removal shifts the later children down
                    // one place. Only ContentControls are removed.
                    ContentControl contentControl = this.canvas1.Children[2] as ContentControl;
                    if (contentControl != null)
                    {
                        this.canvas1.Children.Remove(contentControl);
                    }
                }

                int lineCount = connectors.Children.Count;
                for (int j = 0; j < lineCount; j++)
                {
                    // The count is captured before the loop because it shrinks; removing index 0
                    // that many times empties the collection.
                    System.Windows.Media.Geometry finger = connectors.Children[0] ;
                    if (finger != null)
                    {
                        connectors.Children.Remove(finger);
                    }
                }
                int lineCountDash = connectorsDash.Children.Count;
                for (int j = 0; j < lineCountDash; j++)
                {
                    System.Windows.Media.Geometry finger = connectorsDash.Children[0];
                    if (finger != null)
                    {
                        connectorsDash.Children.Remove(finger);
                    }
                }
            }
            
        }

        /// <summary>
        /// Runs before the canvas and blocks see the press, and acts according to the checked tool.
        /// Select mode selects the pressed block, or clears the selection when the bare canvas is
        /// pressed. An arrow tool starts a line from the pressed block, and delete mode removes the
        /// pressed block with its arrows. The exact-type checks mean only a press reported from a
        /// ContentControl or from the Canvas itself counts.
        /// </summary>
        private void Window_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Convert.ToBoolean(this.cu.IsChecked))
            {
                if (e.Source.GetType() == typeof(System.Windows.Controls.ContentControl))
                {
                    DeselectAll();
                    DeleteTextBoxes();
                    var control = e.Source as System.Windows.Controls.Control;
                    Selector.SetIsSelected(control, true);
                    dragStart = e.GetPosition(canvas1);

                }
                if (e.Source.GetType() == typeof(System.Windows.Controls.Canvas))
                {
                    DeselectAll();
                    DeleteTextBoxes();
                }
            }

            if (Convert.ToBoolean(this.ArrowDash.IsChecked)
                || Convert.ToBoolean(this.ArrowDoubleTouch.IsChecked)
                || Convert.ToBoolean(this.Arrow.IsChecked) 
                )
            {
                if (e.Source.GetType() == typeof(System.Windows.Controls.ContentControl))
                {
                    TextBlockRect Select_textbox = ((System.Windows.Controls.ContentControl)e.Source).Content as TextBlockRect;
                    if (Select_textbox != null)
                    {
                        // A link cannot start at a comment, so the press is swallowed and no line
                        // is made; a link may still end at a comment on release.
                        if (Select_textbox.typeObject == "Comentary")
                        {
                            e.Handled = true;
                            return; //Для коментираев отдельная логика работы
                        }
                    }
                    // Marking the press handled keeps it from reaching the block's own handlers
                    // while a line is being drawn.
                    e.Handled = true;

                    // The new line has zero length at the press point; mouse move stretches it,
                    // and the release either links it or discards it.
                    if (!isLinkStarted && arrowMyGeometry == null)
                    {
                        arrowMyGeometry = new ArrowGeometry();
                        var position = e.GetPosition(canvas1);
                        arrowMyGeometry.lineGeometry = new System.Windows.Media.LineGeometry(position, position);
                        //Если рисуется пунктирная - добавляем сразу в пунктиры
                        if (Convert.ToBoolean(this.ArrowDash.IsChecked))
                        {
                            connectorsDash.Children.Add(arrowMyGeometry.lineGeometry);
                            arrowMyGeometry.isDashLine = true;
                        }
                        else //Иначе в коннекторы
                            connectors.Children.Add(arrowMyGeometry.lineGeometry);

                        isLinkStarted = true;

                        var container = e.Source as ContentControl;
                        linkedTextBlockRect = container.Content as TextBlockRect;
                        e.Handled = true;
                        //Стрелка
                        //Для стрелки
                        arrowMyGeometry.streamGeometry = new System.Windows.Media.StreamGeometry();
                        // The collection each part goes into matters, because the delete and
                        // discard code must remove every part from the same collection it was
                        // added to.
                        if (Convert.ToBoolean(this.ArrowDoubleTouch.IsChecked))
                        {
                           
                            arrowMyGeometry.streamGeometryDoubleTouch = new System.Windows.Media.StreamGeometry();
                            arrowMyGeometry.streamGeometryDoubleTouch.FillRule = System.Windows.Media.FillRule.Nonzero;
                            connectors.Children.Add(arrowMyGeometry.streamGeometryDoubleTouch);
                            arrowMyGeometry.isDoubleTouch = true;

                        }
                        arrowMyGeometry.streamGeometry.FillRule = System.Windows.Media.FillRule.Nonzero;
                        connectors.Children.Add(arrowMyGeometry.streamGeometry);
                    }
                }
            }

            // In delete mode, every line and head attached to the block is removed from the group
            // it was added to and from the list of the block at its other end, and then the block
            // itself is removed.
            if (Convert.ToBoolean(this.delete.IsChecked))
            {
                 
                if (e.Source.GetType() == typeof(System.Windows.Controls.ContentControl))
                {
                    ContentControl contentControl = e.Source as ContentControl;
                    if (contentControl != null)
                    {
                        TextBlockRect textBlockRect = contentControl.Content as TextBlockRect;
                        // Inside these loops only the other end's list is edited, so this block's
                        // StartLines and EndLines keep their length and indexing by i stays valid.
                        // The other block is reached through endControl or startControl.
                        for (int i = 0; i < textBlockRect.StartLines.Count; i++)
                        {
                            //Удаление в зависимости от типа
                            if (textBlockRect.StartLines[i].isDashLine)
                                this.connectorsDash.Children.Remove(textBlockRect.StartLines[i].lineGeometry);
                            else
                                this.connectors.Children.Remove(textBlockRect.StartLines[i].lineGeometry);

                            // A double-touch line was added to connectors, where the second mark
                            // also lives, so both are removed from there.
                            if(textBlockRect.StartLines[i].isDoubleTouch)
                            {
                                connectors.Children.Remove(textBlockRect.StartLines[i].lineGeometry);
                                connectors.Children.Remove(textBlockRect.StartLines[i].streamGeometryDoubleTouch);
                            }
                            this.connectors.Children.Remove(textBlockRect.StartLines[i].streamGeometry);
                            (textBlockRect.StartLines[i].endControl.Content as TextBlockRect)?.EndLines.Remove(textBlockRect.StartLines[i]);
                        }

                        for (int i = 0; i < textBlockRect.EndLines.Count; i++)
                        {

                            if (textBlockRect.EndLines[i].isDashLine)
                                this.connectorsDash.Children.Remove(textBlockRect.EndLines[i].lineGeometry);
                            else
                                this.connectors.Children.Remove(textBlockRect.EndLines[i].lineGeometry);

                            if (textBlockRect.EndLines[i].isDoubleTouch)
                            {
                                connectors.Children.Remove(textBlockRect.EndLines[i].lineGeometry);
                                connectors.Children.Remove(textBlockRect.EndLines[i].streamGeometryDoubleTouch);
                            }
                            this.connectors.Children.Remove(textBlockRect.EndLines[i].streamGeometry);
                            (textBlockRect.EndLines[i].startControl.Content as TextBlockRect)?.StartLines.Remove(textBlockRect.EndLines[i]);
                        }
                        // The block is removed last, after its arrows have been detached from both
                        // collections and from the blocks at their other ends.
                        canvas1.Children.Remove(contentControl);
                    }
                }
            }
        }

        /// <summary>
        /// While a link is being drawn and an arrow tool is still checked, moves the line's end to
        /// the pointer and recomputes the head, plus the second mark for double-touch arrows. The
        /// move is marked handled so blocks do not react to it.
        /// </summary>
        private void Window_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if ((Convert.ToBoolean(this.Arrow.IsChecked) && isLinkStarted )
                || (Convert.ToBoolean(this.ArrowDash.IsChecked) && isLinkStarted )
                || (Convert.ToBoolean(this.ArrowDoubleTouch.IsChecked) && isLinkStarted )
                )
            {
                arrowMyGeometry.lineGeometry.EndPoint = e.GetPosition(canvas1);
                arrowMyGeometry.UpdateMyArrow();
                if (Convert.ToBoolean(this.ArrowDoubleTouch.IsChecked))
                {
                    arrowMyGeometry.UpdateDoubleTouch();
                }

                e.Handled = true;
            }
            
        }

        /// <summary>
        /// Ends a link: the arrow is kept only when it is released on a different block, away from
        /// the press point, and the two blocks are not already linked. Otherwise all its geometry
        /// is taken off the collections. Either way the drawing state is reset, so the next press
        /// can start a new arrow.
        /// </summary>
        private void Window_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if ((Convert.ToBoolean(this.Arrow.IsChecked) && isLinkStarted )
                || (Convert.ToBoolean(this.ArrowDash.IsChecked) && isLinkStarted)
                || (Convert.ToBoolean(this.ArrowDoubleTouch.IsChecked) && isLinkStarted) )
            {
                
                bool isSuccessfullyLinked = false;
                if (e.Source.GetType() == typeof(System.Windows.Controls.ContentControl))
                {
                    var container = e.Source as ContentControl;
                    TextBlockRect Select_textbox = container.Content as TextBlockRect;
                    arrowMyGeometry.lineGeometry.EndPoint = e.GetPosition(canvas1);
                    // A release exactly at the press point, or back on the start block, makes no
                    // link.
                    if (arrowMyGeometry.lineGeometry.EndPoint != arrowMyGeometry.lineGeometry.StartPoint && linkedTextBlockRect != Select_textbox)
                    {
                        //Проверка созданной связи
                        if (!TextBlockRect.IsLinked(Select_textbox, linkedTextBlockRect))
                        { 
                        // LinkTo receives the arrow object itself, so the type string set just
                        // after is seen through that same object later, for example by
                        // SaveDiagram.
                        linkedTextBlockRect.LinkTo(Select_textbox, arrowMyGeometry);
                        isSuccessfullyLinked = true;
                        if (Convert.ToBoolean(this.Arrow.IsChecked))
                            arrowMyGeometry.typeArrow = "Arrow";
                        if (Convert.ToBoolean(this.ArrowDash.IsChecked))
                            arrowMyGeometry.typeArrow = "ArrowDash";
                        if (Convert.ToBoolean(this.ArrowDoubleTouch.IsChecked))
                            arrowMyGeometry.typeArrow = "ArrowDoubleTouch";
                        }
                        else
                        {
                            // When either end is a comment, an existing link is refused silently,
                            // without the message.
                            if (Select_textbox.typeObject == "Comentary" || linkedTextBlockRect.typeObject == "Comentary" ) //Разрез для коментария
                            { }
                            else
                            { 
                                System.Windows.Forms.MessageBox.Show("Объекты уже связаны.Cвязь не создана");
                            }
                        }
                    }
                }
                if (!isSuccessfullyLinked)
                {
                    // Удаление стрелки при неуспешном соединении
                    if (Convert.ToBoolean(this.Arrow.IsChecked))
                        connectors.Children.Remove(arrowMyGeometry.lineGeometry);
                    else
                        connectorsDash.Children.Remove(arrowMyGeometry.lineGeometry);

                    // A double-touch line was added to connectors, not connectorsDash, so the else
                    // branch above misses it; this block removes it together with the second mark.
                    if (Convert.ToBoolean(this.ArrowDoubleTouch.IsChecked))
                    {
                        connectors.Children.Remove(arrowMyGeometry.streamGeometryDoubleTouch);
                        connectors.Children.Remove(arrowMyGeometry.lineGeometry);
                    }
                    connectors.Children.Remove(arrowMyGeometry.streamGeometry);

                    arrowMyGeometry.lineGeometry=null;
                    arrowMyGeometry.streamGeometry = null;
                }

                // Clearing the arrow and the flags lets the next press start a new link and stops
                // mouse move from updating the one just finished.
                arrowMyGeometry = null;
                isLinkStarted = isAddNewLink =false;

                System.Windows.Input.Mouse.OverrideCursor = null;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Switching to delete mode clears the selection and closes any open editor, so no block
        /// stays selected or half-edited under the new tool.
        /// </summary>
        private void delete_Checked(object sender, RoutedEventArgs e)
        {
            DeselectAll();
            DeleteTextBoxes();
        }

        /// <summary>
        /// Same reset as for delete mode, on switching to the solid arrow tool.
        /// </summary>
        private void Arrow_Checked(object sender, RoutedEventArgs e)
        {
            DeselectAll();
            DeleteTextBoxes();
        }

        /// <summary>
        /// Same reset, on switching to the dashed arrow tool.
        /// </summary>
        private void ArrowDash_Checked(object sender, RoutedEventArgs e)
        {
            DeselectAll();
            DeleteTextBoxes();
        }

        /// <summary>
        /// Same reset, on switching to the double-touch arrow tool.
        /// </summary>
        private void ArrowDoubleTouch_Checked(object sender, RoutedEventArgs e)
        {
            DeselectAll();
            DeleteTextBoxes();
        }

        /// <summary>
        /// Same reset, on switching to the comment tool.
        /// </summary>
        private void Comentary_Checked(object sender, RoutedEventArgs e)
        {
            DeselectAll();
            DeleteTextBoxes();
        }
    }
}
