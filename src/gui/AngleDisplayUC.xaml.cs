/*
 * Draws the web running around a roll onto a canvas and exports that drawing as a PNG or JPEG
 * bitmap. Setting Mkb subscribes to change events of the Mkb and of its incoming, outgoing and
 * measure Angle objects. Every such event, and every display property setter, calls Redraw, which
 * clears the canvas and rebuilds each shape from the current values. Shapes are added in painting
 * order: dashed drop lines, sensor block, roll, strands, measure arrow, angle texts, then the
 * optional arcs. All positions derive from myCenter, the canvas middle computed once in the
 * constructor.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using MKB2.src.gui.converter;

namespace MKB2.src.gui
{
    /// <summary>
    /// Draws the roll of an Mkb with its incoming and outgoing strand, the measure direction and
    /// the sensor block. Angles count as in Mkb: 0 right, 90 top, 180 left, 270 bottom.
    /// </summary>
    public partial class AngleDisplayUC : UserControl
    {
        /// <summary>
        /// Sizes in canvas units, one pixel each at export scale 1: the roll is 80 across, a strand
        /// runs 110 from its tangent point, and a drop line reaches 40 + 110 = 150 from the centre.
        /// </summary>
        private const double RollRadius = 40;
        private const double StrandLength = 110;
        private const double MeasureArrowLength = 110;

        private Mkb myMkb;
        private Point myCenter;
        private bool myShowAngleExplanation;
        /// <summary>
        /// Angle texts start fully opaque and the sensor block half transparent.
        /// </summary>
        private double myAngleOpacity = 1;
        private double myBlockOpacity = 0.5;
        private bool myShowDropLines;
        private ResultStringConverter myResultStringConverter = new ResultStringConverter();

        public AngleDisplayUC()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates myCanvas. Width is NaN unless it is
            // set, so the canvas needs a fixed Width and Height in the XAML for the centre to be a
            // real point.
            myCenter = new Point(CanvasWidth / 2, CanvasHeight / 2);
        }

        public Mkb Mkb
        {
            get { return myMkb; }
            set
            {
                // Detaches from the old Mkb and its angles first; otherwise edits to a replaced
                // Mkb would keep redrawing this control.
                if (myMkb != null)
                {
                    myMkb.PropertyChanged -= Mkb_PropertyChanged;
                    myMkb.IncomingAngle.PropertyChanged -= Mkb_PropertyChanged;
                    myMkb.OutgoingAngle.PropertyChanged -= Mkb_PropertyChanged;
                    myMkb.MeasureAngle.PropertyChanged -= Mkb_PropertyChanged;
                }
                myMkb = value;
                if (myMkb != null)
                {
                    myMkb.PropertyChanged += Mkb_PropertyChanged;
                    myMkb.IncomingAngle.PropertyChanged += Mkb_PropertyChanged;
                    myMkb.OutgoingAngle.PropertyChanged += Mkb_PropertyChanged;
                    myMkb.MeasureAngle.PropertyChanged += Mkb_PropertyChanged;
                }
                // Also runs for null, which leaves the canvas empty.
                Redraw();
            }
        }

        public bool ShowAngleExplanation
        {
            get { return myShowAngleExplanation; }
            set
            {
                myShowAngleExplanation = value;
                Redraw();
            }
        }

        public double AngleOpacity
        {
            get { return myAngleOpacity; }
            set
            {
                myAngleOpacity = value;
                Redraw();
            }
        }

        public double BlockOpacity
        {
            get { return myBlockOpacity; }
            set
            {
                myBlockOpacity = value;
                Redraw();
            }
        }

        public bool ShowDropLines
        {
            get { return myShowDropLines; }
            set
            {
                myShowDropLines = value;
                Redraw();
            }
        }

        public double CanvasWidth
        {
            get { return myCanvas.Width; }
        }

        public double CanvasHeight
        {
            get { return myCanvas.Height; }
        }

        /// <summary>
        /// The caller saves the returned encoder. For example, a canvas 300 wide and 200 high gives
        /// 600 by 400 pixels at scale 2.
        /// </summary>
        public PngBitmapEncoder GetAngleDisplayAsPng(double scale)
        {
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(RenderFrame(scale));
            return encoder;
        }

        public JpegBitmapEncoder GetAngleDisplayAsJpeg(double scale)
        {
            JpegBitmapEncoder encoder = new JpegBitmapEncoder();
            encoder.Frames.Add(RenderFrame(scale));
            return encoder;
        }

        /// <summary>
        /// Renders the canvas through a brush rather than the control itself, so a hidden control
        /// (opacity 0) and the canvas's place in the control do not show in the picture.
        /// </summary>
        private BitmapFrame RenderFrame(double scale)
        {
            // Lays out the shapes that Redraw has just added, so the brush has arranged content to
            // render.
            UpdateLayout();
            Rect bounds = new Rect(0, 0, CanvasWidth, CanvasHeight);
            DrawingVisual visual = new DrawingVisual();
            using (DrawingContext context = visual.RenderOpen())
            {
                context.PushTransform(new ScaleTransform(scale, scale));
                // The absolute viewbox equals the canvas rectangle, so anything drawn beyond the
                // canvas edges, such as a long strand, is cut off in the picture.
                context.DrawRectangle(new VisualBrush(myCanvas) { ViewboxUnits = BrushMappingMode.Absolute, Viewbox = bounds }, null, bounds);
            }
            // Rendered at 96 dpi, so one canvas unit is one pixel at scale 1. Non-integer sizes
            // are rounded, for example 150.5 × 1 gives 151.
            RenderTargetBitmap bitmap = new RenderTargetBitmap((int)Math.Round(CanvasWidth * scale), (int)Math.Round(CanvasHeight * scale), 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            return BitmapFrame.Create(bitmap);
        }

        private void Mkb_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Redraw();
        }

        private void Redraw()
        {
            // Nothing is kept between calls; each redraw rebuilds all shapes.
            myCanvas.Children.Clear();
            if (myMkb == null)
            {
                return;
            }
            double incoming = myMkb.IncomingAngle.Value;
            double outgoing = myMkb.OutgoingAngle.Value;
            double measure = myMkb.MeasureAngle.Value;

            if (myShowDropLines)
            {
                // The axes the angles are counted from, and a line from the centre along each strand.
                AddLine(new Point(0, myCenter.Y), new Point(CanvasWidth, myCenter.Y), Brushes.Gray, 1, true);
                AddLine(new Point(myCenter.X, 0), new Point(myCenter.X, CanvasHeight), Brushes.Gray, 1, true);
                AddLine(myCenter, myCenter + Direction(incoming) * (RollRadius + StrandLength), Brushes.Blue, 1, true);
                AddLine(myCenter, myCenter + Direction(outgoing) * (RollRadius + StrandLength), Brushes.DarkGreen, 1, true);
            }

            if (myMkb.BlockPosition != BlockPosition.None)
            {
                // Drawn below the roll, then turned around the roll's centre, clockwise on screen.
                double blockAngle = Convert.ToDouble(new BlockPositionEnumToAngleConverter().Convert(myMkb.BlockPosition, typeof(double), null, null));
                Rectangle block = new Rectangle { Width = 2 * RollRadius, Height = RollRadius / 2, Fill = Brushes.Gray, Opacity = myBlockOpacity };
                // The rotation centre (RollRadius, -RollRadius) counts from the rectangle's top
                // left, which sits at (centre.X - RollRadius, centre.Y + RollRadius), so it lands
                // exactly on the roll's centre.
                block.RenderTransform = new RotateTransform(blockAngle, RollRadius, -RollRadius);
                Canvas.SetLeft(block, myCenter.X - RollRadius);
                Canvas.SetTop(block, myCenter.Y + RollRadius);
                myCanvas.Children.Add(block);
            }

            // Added after the drop lines and block, so it paints over the parts of the dashed
            // lines that lie inside the roll.
            Ellipse roll = new Ellipse { Width = 2 * RollRadius, Height = 2 * RollRadius, Fill = Brushes.LightGray, Stroke = Brushes.Black };
            Canvas.SetLeft(roll, myCenter.X - RollRadius);
            Canvas.SetTop(roll, myCenter.Y - RollRadius);
            myCanvas.Children.Add(roll);

            // Sum of both unit directions. For incoming 180 and outgoing 0 it is the zero vector,
            // so AddStrand flips neither tangent point and both strands leave from the roll's
            // bottom.
            Vector strandSum = Direction(incoming) + Direction(outgoing);
            Point incomingEnd = AddStrand(incoming, 90, strandSum, Brushes.Blue);
            Point outgoingEnd = AddStrand(outgoing, -90, strandSum, Brushes.DarkGreen);

            // Shaft of length 110 from the centre. The head is two 10-unit lines at measure ± 150
            // degrees; for measure 0 they point back up-left and down-left from the tip.
            Point arrowEnd = myCenter + Direction(measure) * MeasureArrowLength;
            AddLine(myCenter, arrowEnd, Brushes.Red, 2, false);
            AddLine(arrowEnd, arrowEnd + Direction(measure + 150) * 10, Brushes.Red, 2, false);
            AddLine(arrowEnd, arrowEnd + Direction(measure - 150) * 10, Brushes.Red, 2, false);

            // The outgoing angle is marked positive, as it is entered.
            AddText(myResultStringConverter.ConvertToString(incoming) + "°", incomingEnd + Direction(incoming) * 16, Brushes.Blue, myAngleOpacity);
            AddText(myResultStringConverter.ConvertToString(-outgoing) + "°", outgoingEnd + Direction(outgoing) * 16, Brushes.DarkGreen, myAngleOpacity);
            AddText(myResultStringConverter.ConvertToString(measure) + "°", arrowEnd + Direction(measure) * 16, Brushes.Red, myAngleOpacity);

            if (myShowAngleExplanation)
            {
                // The radii 60, 85 and 110 keep the arcs and their labels apart; the measure arc's
                // radius equals MeasureArrowLength, so that arc ends at the arrow tip.
                AddArc(RollRadius + 20, incoming, Brushes.Blue, "IncomingAngle");
                AddArc(RollRadius + 45, outgoing, Brushes.DarkGreen, "OutgoingAngle");
                AddArc(RollRadius + 70, measure, Brushes.Red, "MeasureDirection");
            }
        }

        /// <summary>
        /// Screen direction of an angle; the screen's y axis points down.
        /// </summary>
        private static Vector Direction(double angle)
        {
            double radian = MathHelper.DegreeToRadian(angle);
            // Sine is negated because the screen's y axis points down. For example, 90 gives (0,
            // -1), straight up, and 270 gives (0, 1), straight down.
            return new Vector(Math.Cos(radian), -Math.Sin(radian));
        }

        /// <summary>
        /// Draws a strand leaving the roll as a tangent along angle. side (+90 or -90) picks the
        /// tangent point, which is moved to the other side when it faces the sum of both strands,
        /// since the web wraps the roll away from the force. Returns the strand's far end.
        /// </summary>
        private Point AddStrand(double angle, double side, Vector strandSum, Brush brush)
        {
            Vector normal = Direction(angle + side);
            // Example: incoming 0 (right) and outgoing 90 (up) give a sum of (1, -1). Incoming's
            // normal Direction(90) = (0, -1) has a dot product of 1, so it flips to (0, 1) and the
            // strand starts at the roll's bottom. Outgoing's normal Direction(0) = (1, 0) also has
            // a dot product of 1, so it flips and the strand starts at the left. The web thus
            // wraps the lower left.
            if (normal * strandSum > 0)
            {
                normal = -normal;
            }
            Point start = myCenter + normal * RollRadius;
            Point end = start + Direction(angle) * StrandLength;
            AddLine(start, end, brush, 2, false);
            return end;
        }

        private void AddLine(Point from, Point to, Brush brush, double thickness, bool dashed)
        {
            Line line = new Line { X1 = from.X, Y1 = from.Y, X2 = to.X, Y2 = to.Y, Stroke = brush, StrokeThickness = thickness };
            if (dashed)
            {
                // Dash lengths count in stroke thicknesses; at thickness 1 this gives 4-unit
                // dashes with 4-unit gaps.
                line.StrokeDashArray = new DoubleCollection { 4, 4 };
            }
            myCanvas.Children.Add(line);
        }

        /// <summary>
        /// Draws an arc from 0 over sweep degrees (positive counterclockwise) and writes the
        /// Page1/Label text named by labelKey at its middle.
        /// </summary>
        private void AddArc(double radius, double sweep, Brush brush, string labelKey)
        {
            PathFigure figure = new PathFigure { StartPoint = myCenter + Direction(0) * radius };
            // Between two points an ArcSegment has a short and a long arc, and the large-arc flag
            // picks the long one. For example, a sweep of 270 needs the long arc, while a sweep of
            // 90 needs the short one.
            figure.Segments.Add(new ArcSegment(myCenter + Direction(sweep) * radius, new Size(radius, radius), 0, Math.Abs(sweep) > 180,
                sweep > 0 ? SweepDirection.Counterclockwise : SweepDirection.Clockwise, true));
            PathGeometry geometry = new PathGeometry();
            geometry.Figures.Add(figure);
            myCanvas.Children.Add(new Path { Data = geometry, Stroke = brush });

            string label = Localization.Instance.DataProvider.Document.SelectSingleNode(Localization.Instance.DataProvider.XPath + "/Page1/Label/" + labelKey).InnerText;
            // The label sits at half the sweep, 10 units outside the arc; for incoming 60 on
            // radius 60 that is at 30 degrees, 70 from the centre.
            AddText(label, myCenter + Direction(sweep / 2) * (radius + 10), brush, 1);
        }

        /// <summary>
        /// Writes text centred on at.
        /// </summary>
        private void AddText(string text, Point at, Brush brush, double opacity)
        {
            TextBlock textBlock = new TextBlock { Text = text, Foreground = brush, Opacity = opacity };
            // Measuring with unbounded space gives the text's natural size before layout, which is
            // needed to centre the text on the point.
            textBlock.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Canvas.SetLeft(textBlock, at.X - textBlock.DesiredSize.Width / 2);
            Canvas.SetTop(textBlock, at.Y - textBlock.DesiredSize.Height / 2);
            myCanvas.Children.Add(textBlock);
        }
    }
}
