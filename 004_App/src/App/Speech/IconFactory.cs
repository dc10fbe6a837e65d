/*
 * Builds small square icons as WPF bitmaps, plus one image loaded from a resource embedded in the
 * assembly. Each drawing method lays out shapes on a 32-unit design grid and scales its
 * coordinates by size/32, so the same picture fits any pixel size. It draws into a DrawingVisual
 * and hands that to Render, which rasterises it into a frozen size-by-size bitmap. The embedded
 * image is decoded once and kept in a static field, so later calls return the same object. Apart
 * from that cache and the shared Primary color, the methods keep no state and can be called in any
 * order.
 */
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Media;
using App.Strings;

namespace App.Speech
{
    static class IconFactory
    {
        /// <summary>
        /// Cache for GetEmbeddedImage. It is null until the first successful call, then holds the
        /// decoded, frozen image that each later call returns.
        /// </summary>
        static BitmapImage _embeddedLogo;
        /// <summary>
        /// Opaque background color shared by RouteIcon, PhoneCallIcon, PictureIcon and WindowIcon.
        /// TreeIcon writes the same RGB bytes as its own literal, so changing this field alone does
        /// not recolor TreeIcon.
        /// </summary>
        static readonly Color Primary = Color.FromRgb(0x25, 0x63, 0xEB);

        /// <summary>
        /// Returns the image decoded from the manifest resource whose name comes from
        /// StringTable.GetString98, decoding it only on the first call.
        /// </summary>
        public static ImageSource GetEmbeddedImage()
        {
            // A cached image skips the stream lookup and the decode.
            if (_embeddedLogo != null) return _embeddedLogo;
            // GetManifestResourceStream returns null when no resource of that name exists. The
            // using block disposes the stream once decoding is done.
            using (var stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(StringTable.GetString98()))
            {
                var image = new BitmapImage();
                image.BeginInit();
                // OnLoad makes EndInit read and decode the whole stream right away. Without it the
                // bitmap could read the stream lazily, after the using block has disposed it.
                image.CacheOption = BitmapCacheOption.OnLoad;
                // A missing resource falls back to an empty MemoryStream, so StreamSource is never
                // set to null here.
                image.StreamSource = stream ?? new MemoryStream();
                image.EndInit();
                // Freezing makes the bitmap immutable, so the one cached instance can be shared
                // between callers and threads.
                image.Freeze();
                // The cache is stored only after EndInit returns. If decoding throws, the field
                // stays null and the next call tries again.
                _embeddedLogo = image;
                return image;
            }
        }

        /// <summary>
        /// Draws a white stepped line on the Primary background, with a round dot at each end.
        /// </summary>
        public static ImageSource RouteIcon(int size)
        {
            // Design coordinates assume a 32-unit square. Dividing by 32.0 keeps the math in
            // floating point, so size 16 gives scale 0.5 rather than integer 0, and the 6-unit
            // corner radius becomes 3 pixels.
            double scale = size / 32.0;
            var visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                // The background tile fills the whole bitmap, since Rect(0,0,size,size) matches
                // the size-by-size target in Render. Corners outside the radius stay transparent.
                dc.DrawRoundedRectangle(new SolidColorBrush(Primary), null, new Rect(0, 0, size, size), 6 * scale, 6 * scale);
                // Round caps and joins keep the bends and the open ends of the stroke rounded at
                // every scale.
                Pen pen = new Pen(Brushes.White, 2.5 * scale) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round, LineJoin = PenLineJoin.Round };
                StreamGeometry path = new StreamGeometry();
                using (StreamGeometryContext ctx = path.Open())
                {
                    // isFilled and isClosed are false, so the figure is an open polyline that is
                    // only stroked. It runs (7,23) up to (7,12), right to (18,12), down to
                    // (18,20), right to (25,20), then up to (25,9).
                    ctx.BeginFigure(new Point(7 * scale, 23 * scale), false, false);
                    ctx.LineTo(new Point(7 * scale, 12 * scale), true, true);
                    ctx.LineTo(new Point(18 * scale, 12 * scale), true, true);
                    ctx.LineTo(new Point(18 * scale, 20 * scale), true, true);
                    ctx.LineTo(new Point(25 * scale, 20 * scale), true, true);
                    ctx.LineTo(new Point(25 * scale, 9 * scale), true, true);
                }
                // Frozen geometry is immutable and can be rendered without change tracking.
                path.Freeze();
                dc.DrawGeometry(null, pen, path);
                // The dots are centered on the polyline's first and last points. At 5.2 units
                // across they cover the 2.5-unit round caps.
                dc.DrawEllipse(Brushes.White, null, new Point(7 * scale, 23 * scale), 2.6 * scale, 2.6 * scale);
                dc.DrawEllipse(Brushes.White, null, new Point(25 * scale, 9 * scale), 2.6 * scale, 2.6 * scale);
            }
            return Render(visual, size);
        }

        /// <summary>
        /// Draws a white square outline with a filled white drop shape inside it and a small hole
        /// in the drop.
        /// </summary>
        public static ImageSource LocationPinIcon(int size)
        {
            double scale = size / 32.0;
            var visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                // This background RGB value is repeated for the dot below. Both must change
                // together, or the hole stops matching the tile.
                dc.DrawRoundedRectangle(new SolidColorBrush(Color.FromRgb(0x16, 0xA3, 0x4A)), null, new Rect(0, 0, size, size), 6 * scale, 6 * scale);
                Pen pen = new Pen(Brushes.White, 2.2 * scale) { LineJoin = PenLineJoin.Round };
                // The square outline runs from 7 to 25 units on both axes, centered on the 16-unit
                // midpoint.
                dc.DrawRectangle(null, pen, new Rect(7 * scale, 7 * scale, 18 * scale, 18 * scale));
                StreamGeometry shield = new StreamGeometry();
                using (StreamGeometryContext ctx = shield.Open())
                {
                    // Closed, filled figure made of two mirrored cubic Béziers. They run from the
                    // bottom point (16,22) up to (16,12) and back, giving a shape symmetric about
                    // x = 16 that is pointed at the bottom and rounded at the top.
                    ctx.BeginFigure(new Point(16 * scale, 22 * scale), true, true);
                    ctx.BezierTo(new Point(11 * scale, 17 * scale), new Point(12 * scale, 12 * scale), new Point(16 * scale, 12 * scale), true, true);
                    ctx.BezierTo(new Point(20 * scale, 12 * scale), new Point(21 * scale, 17 * scale), new Point(16 * scale, 22 * scale), true, true);
                }
                shield.Freeze();
                dc.DrawGeometry(Brushes.White, null, shield);
                // This dot uses the background color and is drawn over the white drop, so it reads
                // as a hole. It is centered at (16,15.5) inside the drop, with radius 1.6 units.
                dc.DrawEllipse(new SolidColorBrush(Color.FromRgb(0x16, 0xA3, 0x4A)), null, new Point(16 * scale, 15.5 * scale), 1.6 * scale, 1.6 * scale);
            }
            return Render(visual, size);
        }

        /// <summary>
        /// Draws a filled shield with a dark check mark on a dark tile.
        /// </summary>
        public static ImageSource ShieldCheckIcon(int size)
        {
            double scale = size / 32.0;
            var visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                dc.DrawRoundedRectangle(new SolidColorBrush(Color.FromRgb(0x11, 0x13, 0x1A)), null, new Rect(0, 0, size, size), 6 * scale, 6 * scale);
                SolidColorBrush gold = new SolidColorBrush(Color.FromRgb(0xF4, 0xB8, 0x60));
                StreamGeometry shield = new StreamGeometry();
                using (StreamGeometryContext ctx = shield.Open())
                {
                    // Filled, closed outline. A straight edge goes from the top point (16,4.5) to
                    // (26,8.5), a curve goes down to the bottom point (16,28), and a mirrored
                    // curve goes up to (6,8.5). Closing the figure adds a straight edge back to
                    // (16,4.5), so the two halves mirror about x = 16.
                    ctx.BeginFigure(new Point(16 * scale, 4.5 * scale), true, true);
                    ctx.LineTo(new Point(26 * scale, 8.5 * scale), true, true);
                    ctx.BezierTo(new Point(26 * scale, 18 * scale), new Point(22 * scale, 24.5 * scale), new Point(16 * scale, 28 * scale), true, true);
                    ctx.BezierTo(new Point(10 * scale, 24.5 * scale), new Point(6 * scale, 18 * scale), new Point(6 * scale, 8.5 * scale), true, true);
                }
                shield.Freeze();
                // The shield is drawn before the check, so the check strokes sit on top of the
                // fill.
                dc.DrawGeometry(gold, null, shield);
                Pen check = new Pen(new SolidColorBrush(Color.FromRgb(0x1A, 0x12, 0x03)), 2.6 * scale) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round, LineJoin = PenLineJoin.Round };
                StreamGeometry checkGeometry = new StreamGeometry();
                using (StreamGeometryContext ctx = checkGeometry.Open())
                {
                    // Open, unfilled two-segment stroke: (11,16) to (14.6,19.6) to (21,12.5). The
                    // short leg drops at 45 degrees, 3.6 units along each axis.
                    ctx.BeginFigure(new Point(11 * scale, 16 * scale), false, false);
                    ctx.LineTo(new Point(14.6 * scale, 19.6 * scale), true, true);
                    ctx.LineTo(new Point(21 * scale, 12.5 * scale), true, true);
                }
                checkGeometry.Freeze();
                dc.DrawGeometry(null, check, checkGeometry);
            }
            return Render(visual, size);
        }

        /// <summary>
        /// Draws a white capsule above a U-shaped arc, a stem and a base line.
        /// </summary>
        public static ImageSource MicrophoneIcon(int size)
        {
            double scale = size / 32.0;
            var visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                dc.DrawRoundedRectangle(new SolidColorBrush(Color.FromRgb(0x7C, 0x3A, 0xED)), null, new Rect(0, 0, size, size), 6 * scale, 6 * scale);
                // The rect is 8 wide with corner radius 4, half its width, so the top and bottom
                // are full semicircles. The result is a capsule from x 12 to 20 and y 5 to 19.
                dc.DrawRoundedRectangle(Brushes.White, null, new Rect(12 * scale, 5 * scale, 8 * scale, 14 * scale), 4 * scale, 4 * scale);
                Pen pen = new Pen(Brushes.White, 2.2 * scale) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round };
                StreamGeometry arc = new StreamGeometry();
                using (StreamGeometryContext ctx = arc.Open())
                {
                    // The arc runs from (8.5,14) to (23.5,14). Its 15-unit chord equals twice the
                    // 7.5 horizontal radius, so it is exactly half an ellipse. Counterclockwise on
                    // screen, where y grows downward, routes it through the bottom, which reaches
                    // y = 14 + 8 = 22.
                    ctx.BeginFigure(new Point(8.5 * scale, 14 * scale), false, false);
                    ctx.ArcTo(new Point(23.5 * scale, 14 * scale), new Size(7.5 * scale, 8 * scale), 0, false, SweepDirection.Counterclockwise, true, true);
                }
                arc.Freeze();
                dc.DrawGeometry(null, pen, arc);
                // The stem starts at y 22, the arc's lowest point. It ends at 26, just above the
                // base line at 26.5, and its round cap overlaps the base.
                dc.DrawLine(pen, new Point(16 * scale, 22 * scale), new Point(16 * scale, 26 * scale));
                dc.DrawLine(pen, new Point(11.5 * scale, 26.5 * scale), new Point(20.5 * scale, 26.5 * scale));
            }
            return Render(visual, size);
        }

        /// <summary>
        /// Draws two horizontal tracks, each ending in a ring at x 26, and an upward white arrow
        /// between them.
        /// </summary>
        public static ImageSource SlidersIcon(int size)
        {
            double scale = size / 32.0;
            var visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                dc.DrawRoundedRectangle(new SolidColorBrush(Color.FromRgb(0x0D, 0x94, 0x88)), null, new Rect(0, 0, size, size), 6 * scale, 6 * scale);
                Pen pen = new Pen(Brushes.White, 1.8 * scale) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round };
                // Alpha 150 of 255, about 59 percent, makes the lower track and ring a faded white
                // next to the opaque upper ones.
                Pen line = new Pen(new SolidColorBrush(Color.FromArgb(150, 255, 255, 255)), 1.8 * scale) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round };
                dc.DrawLine(line, new Point(5 * scale, 23 * scale), new Point(24 * scale, 23 * scale));
                // The ring is centered at x 26 with radius 2.2, so it reaches left to 23.8 and
                // just meets the track end at 24.
                dc.DrawEllipse(null, line, new Point(26 * scale, 23 * scale), 2.2 * scale, 2.2 * scale);
                dc.DrawLine(pen, new Point(5 * scale, 9 * scale), new Point(24 * scale, 9 * scale));
                dc.DrawEllipse(null, pen, new Point(26 * scale, 9 * scale), 2.2 * scale, 2.2 * scale);
                Pen arrow = new Pen(Brushes.White, 2.6 * scale) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round, LineJoin = PenLineJoin.Round };
                // The shaft runs from y 20.5 up to 12. The filled head below has its base at y 16,
                // so it covers the shaft's top and its round cap.
                dc.DrawLine(arrow, new Point(12 * scale, 20.5 * scale), new Point(12 * scale, 12 * scale));
                StreamGeometry head = new StreamGeometry();
                using (StreamGeometryContext ctx = head.Open())
                {
                    // Closed, filled triangle with its tip at (12,11) and its base from x 8.6 to
                    // 15.4 at y 16. It is symmetric about the shaft at x 12.
                    ctx.BeginFigure(new Point(12 * scale, 11 * scale), true, true);
                    ctx.LineTo(new Point(8.6 * scale, 16 * scale), true, true);
                    ctx.LineTo(new Point(15.4 * scale, 16 * scale), true, true);
                }
                head.Freeze();
                dc.DrawGeometry(Brushes.White, null, head);
            }
            return Render(visual, size);
        }

        /// <summary>
        /// Draws a box in oblique view from a rectangle and connecting edges, plus a small filled
        /// block with a short vertical line at the lower right.
        /// </summary>
        public static ImageSource PackageIcon(int size)
        {
            double scale = size / 32.0;
            var visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                dc.DrawRoundedRectangle(new SolidColorBrush(Color.FromRgb(0xB4, 0x53, 0x09)), null, new Rect(0, 0, size, size), 6 * scale, 6 * scale);
                Pen uploadPen = new Pen(Brushes.White, 1.9 * scale) { LineJoin = PenLineJoin.Round };
                // The front face spans x 5 to 17 and y 11 to 22. The edge path below reuses
                // uploadPen, so all box edges share one width.
                dc.DrawRectangle(null, uploadPen, new Rect(5 * scale, 11 * scale, 12 * scale, 11 * scale));
                StreamGeometry arrow = new StreamGeometry();
                using (StreamGeometryContext ctx = arrow.Open())
                {
                    // This geometry holds two open figures. The first traces from the front face's
                    // top-left corner (5,11) across the top and down the right side to its
                    // bottom-right corner (17,22). The second adds the diagonal from the front's
                    // top-right (17,11) to (23,6). Because a second BeginFigure starts a separate
                    // subpath, the pen does not join the two.
                    ctx.BeginFigure(new Point(5 * scale, 11 * scale), false, false);
                    ctx.LineTo(new Point(11 * scale, 6 * scale), true, true);
                    ctx.LineTo(new Point(23 * scale, 6 * scale), true, true);
                    ctx.LineTo(new Point(23 * scale, 17 * scale), true, true);
                    ctx.LineTo(new Point(17 * scale, 22 * scale), true, true);
                    ctx.BeginFigure(new Point(17 * scale, 11 * scale), false, false);
                    ctx.LineTo(new Point(23 * scale, 6 * scale), true, true);
                }
                arrow.Freeze();
                dc.DrawGeometry(null, uploadPen, arrow);
                // The filled block spans x 18 to 27 and y 21 to 27.5. It is drawn after the box,
                // so it covers the box edges it overlaps. The line above it rises from its top
                // edge at y 21 to y 18, at x 22.5.
                dc.DrawRoundedRectangle(Brushes.White, null, new Rect(18 * scale, 21 * scale, 9 * scale, 6.5 * scale), 1.5 * scale, 1.5 * scale);
                Pen arrowPen = new Pen(Brushes.White, 1.6 * scale) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round };
                dc.DrawLine(arrowPen, new Point(22.5 * scale, 21 * scale), new Point(22.5 * scale, 18 * scale));
            }
            return Render(visual, size);
        }

        /// <summary>
        /// Draws two overlapping rounded squares: a faded one behind and a strongly outlined one in
        /// front.
        /// </summary>
        public static ImageSource LayersIcon(int size)
        {
            double scale = size / 32.0;
            var visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                dc.DrawRoundedRectangle(new SolidColorBrush(Color.FromRgb(0xBE, 0x18, 0x5D)), null, new Rect(0, 0, size, size), 6 * scale, 6 * scale);
                // Alpha 140 of 255 fades the back square's outline.
                Pen pen = new Pen(new SolidColorBrush(Color.FromArgb(140, 255, 255, 255)), 2 * scale) { LineJoin = PenLineJoin.Round };
                dc.DrawRoundedRectangle(null, pen, new Rect(6 * scale, 6 * scale, 14 * scale, 14 * scale), 2 * scale, 2 * scale);
                Pen strong = new Pen(Brushes.White, 2.4 * scale) { LineJoin = PenLineJoin.Round };
                // The front square sits 6 units down and right and is filled with the tile's own
                // background color. This hides the part of the back outline it overlaps, so
                // drawing order matters and this RGB must match the background above.
                dc.DrawRoundedRectangle(new SolidColorBrush(Color.FromRgb(0xBE, 0x18, 0x5D)), strong, new Rect(12 * scale, 12 * scale, 14 * scale, 14 * scale), 2 * scale, 2 * scale);
            }
            return Render(visual, size);
        }

        /// <summary>
        /// Draws three bars: two outlined ones at the bottom and one filled one at the top.
        /// </summary>
        public static ImageSource StackIcon(int size)
        {
            double scale = size / 32.0;
            var visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                dc.DrawRoundedRectangle(new SolidColorBrush(Color.FromRgb(0x6D, 0x28, 0xD9)), null, new Rect(0, 0, size, size), 6 * scale, 6 * scale);
                Pen pen = new Pen(Brushes.White, 1.8 * scale) { LineJoin = PenLineJoin.Round };
                dc.DrawRoundedRectangle(null, pen, new Rect(6 * scale, 21 * scale, 20 * scale, 5.5 * scale), 1.5 * scale, 1.5 * scale);
                dc.DrawRoundedRectangle(null, pen, new Rect(6 * scale, 14 * scale, 20 * scale, 5.5 * scale), 1.5 * scale, 1.5 * scale);
                // The top bar is filled and shifted 4 units right of the outlined bars. It spans x
                // 10 to 30, ending 2 units from the tile's right edge.
                dc.DrawRoundedRectangle(Brushes.White, null, new Rect(10 * scale, 5 * scale, 20 * scale, 5.5 * scale), 1.5 * scale, 1.5 * scale);
            }
            return Render(visual, size);
        }

        /// <summary>
        /// Draws a faded house outline with a white ring and handle over it.
        /// </summary>
        public static ImageSource HomeSearchIcon(int size)
        {
            double scale = size / 32.0;
            var visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                dc.DrawRoundedRectangle(new SolidColorBrush(Color.FromRgb(0x08, 0x91, 0xB2)), null, new Rect(0, 0, size, size), 6 * scale, 6 * scale);
                Pen pen = new Pen(new SolidColorBrush(Color.FromArgb(135, 255, 255, 255)), 1.7 * scale) { LineJoin = PenLineJoin.Round };
                StreamGeometry cabinet = new StreamGeometry();
                using (StreamGeometryContext ctx = cabinet.Open())
                {
                    // Open outline: the left wall rises from (5,26), the roof goes to the peak
                    // (14,6) and down to (23,12), and the right wall drops to (23,26). The bottom
                    // is left open. The second figure adds a separate horizontal line at y 19
                    // between the walls.
                    ctx.BeginFigure(new Point(5 * scale, 26 * scale), false, false);
                    ctx.LineTo(new Point(5 * scale, 12 * scale), true, true);
                    ctx.LineTo(new Point(14 * scale, 6 * scale), true, true);
                    ctx.LineTo(new Point(23 * scale, 12 * scale), true, true);
                    ctx.LineTo(new Point(23 * scale, 26 * scale), true, true);
                    ctx.BeginFigure(new Point(5 * scale, 19 * scale), false, false);
                    ctx.LineTo(new Point(23 * scale, 19 * scale), true, true);
                }
                cabinet.Freeze();
                dc.DrawGeometry(null, pen, cabinet);
                Pen arrow = new Pen(Brushes.White, 2.4 * scale) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round };
                // The ring is centered at (18,17) with radius 7. The handle starts at (23,22),
                // close to the ring's point at 45 degrees (18 + 4.95 ≈ 22.95, 17 + 4.95 ≈ 21.95),
                // and runs on along the same diagonal to (28,27).
                dc.DrawEllipse(null, arrow, new Point(18 * scale, 17 * scale), 7 * scale, 7 * scale);
                dc.DrawLine(arrow, new Point(23 * scale, 22 * scale), new Point(28 * scale, 27 * scale));
            }
            return Render(visual, size);
        }

        /// <summary>
        /// Draws two faded vertical rails with rings at their tops, crossed by a bold white
        /// horizontal line with a small white bar under its left end.
        /// </summary>
        public static ImageSource ColumnsIcon(int size)
        {
            double scale = size / 32.0;
            var visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                // Uses the same background RGB as LayersIcon, written out separately.
                dc.DrawRoundedRectangle(new SolidColorBrush(Color.FromRgb(0xBE, 0x18, 0x5D)), null, new Rect(0, 0, size, size), 6 * scale, 6 * scale);
                Pen pen = new Pen(new SolidColorBrush(Color.FromArgb(150, 255, 255, 255)), 1.6 * scale);
                dc.DrawLine(pen, new Point(10 * scale, 4 * scale), new Point(10 * scale, 28 * scale));
                dc.DrawLine(pen, new Point(22 * scale, 4 * scale), new Point(22 * scale, 28 * scale));
                // The rings are centered on the rail tops at y 6 with radius 3, so each rail
                // passes through its ring from y 4.
                dc.DrawEllipse(null, pen, new Point(10 * scale, 6 * scale), 3 * scale, 3 * scale);
                dc.DrawEllipse(null, pen, new Point(22 * scale, 6 * scale), 3 * scale, 3 * scale);
                Pen linePen = new Pen(Brushes.White, 2.4 * scale) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round };
                dc.DrawLine(linePen, new Point(4 * scale, 20 * scale), new Point(28 * scale, 20 * scale));
                // The bar spans x 4 to 11 and y 22 to 23.6. It sits just below the bold line at y
                // 20, whose 2.4-unit stroke reaches y 21.2.
                dc.DrawRectangle(Brushes.White, null, new Rect(4 * scale, 22 * scale, 7 * scale, 1.6 * scale));
            }
            return Render(visual, size);
        }

        /// <summary>
        /// Draws two outlined, rounded capsules tilted 45 degrees and placed along a diagonal.
        /// </summary>
        public static ImageSource LinkIcon(int size)
        {
            double scale = size / 32.0;
            var visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                dc.DrawRoundedRectangle(new SolidColorBrush(Color.FromRgb(0x0D, 0x94, 0x88)), null, new Rect(0, 0, size, size), 6 * scale, 6 * scale);
                Pen arrow = new Pen(Brushes.White, 2.8 * scale) { LineJoin = PenLineJoin.Round };
                // This local function captures dc, arrow and scale. Unlike DrawArrow in GridIcon,
                // its x and y are already-scaled pixel positions, while the capsule size is scaled
                // inside.
                void DrawRotatedArrow(double x, double y)
                {
                    // The capsule is 17 by 9 units, centered on (x,y). Corner radii of 4.5, half
                    // the height, make the short ends full semicircles.
                    RectangleGeometry link = new RectangleGeometry(new Rect(x - 8.5 * scale, y - 4.5 * scale, 17 * scale, 9 * scale), 4.5 * scale, 4.5 * scale);
                    // The rotation is about the capsule's own center. WPF angles turn clockwise on
                    // screen, so -45 tilts the long axis to run from lower left to upper right.
                    link.Transform = new RotateTransform(-45, x, y);
                    link.Freeze();
                    dc.DrawGeometry(null, arrow, link);
                }
                // The centers (11.5,20.5) and (20.5,11.5) lie on that same diagonal, 9 units apart
                // on each axis, or about 12.7 units in a straight line. Each capsule is 17 units
                // long, so the two overlap in the middle.
                DrawRotatedArrow(11.5 * scale, 20.5 * scale);
                DrawRotatedArrow(20.5 * scale, 11.5 * scale);
            }
            return Render(visual, size);
        }

        /// <summary>
        /// Draws a filled circle above a filled half-ellipse.
        /// </summary>
        public static ImageSource UserIcon(int size)
        {
            double scale = size / 32.0;
            var visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                dc.DrawRoundedRectangle(new SolidColorBrush(Color.FromRgb(0x11, 0x18, 0x27)), null, new Rect(0, 0, size, size), 6 * scale, 6 * scale);
                // The circle is centered at (16,12) with radius 5, so it ends at y 17.
                dc.DrawEllipse(Brushes.White, null, new Point(16 * scale, 12 * scale), 5 * scale, 5 * scale);
                StreamGeometry streamlined = new StreamGeometry();
                using (StreamGeometryContext ctx = streamlined.Open())
                {
                    // Filled, closed figure. Going clockwise on screen from left to right takes
                    // the arc over the top. The 19-unit chord equals twice the 9.5 horizontal
                    // radius, giving an exact half-ellipse whose top is at 26 − 8.5 = 17.5, half a
                    // unit below the circle. Closing the figure adds the flat base along y 26.
                    ctx.BeginFigure(new Point(6.5 * scale, 26 * scale), true, true);
                    ctx.ArcTo(new Point(25.5 * scale, 26 * scale), new Size(9.5 * scale, 8.5 * scale), 0, false, SweepDirection.Clockwise, true, true);
                }
                streamlined.Freeze();
                dc.DrawGeometry(Brushes.White, null, streamlined);
            }
            return Render(visual, size);
        }

        /// <summary>
        /// Draws a faded horizontal band behind a white bracket whose arms end in arrowheads
        /// pointing right.
        /// </summary>
        public static ImageSource GridIcon(int size)
        {
            double scale = size / 32.0;
            var visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                dc.DrawRoundedRectangle(new SolidColorBrush(Color.FromRgb(0x4F, 0x46, 0xE5)), null, new Rect(0, 0, size, size), 6 * scale, 6 * scale);
                Pen pen = new Pen(new SolidColorBrush(Color.FromArgb(120, 255, 255, 255)), 1.6 * scale);
                // The band spans x 4 to 28 and y 13 to 19. It is drawn first, so the bold strokes
                // sit on top.
                dc.DrawRectangle(null, pen, new Rect(4 * scale, 13 * scale, 24 * scale, 6 * scale));
                Pen strong = new Pen(Brushes.White, 2.4 * scale) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round };
                // The spine runs at x 13 from y 6 to 26. The arms at y 7 and y 25 branch from it
                // to x 19, where each arrowhead's base begins.
                dc.DrawLine(strong, new Point(13 * scale, 6 * scale), new Point(13 * scale, 26 * scale));
                dc.DrawLine(strong, new Point(13 * scale, 7 * scale), new Point(19 * scale, 7 * scale));
                dc.DrawLine(strong, new Point(13 * scale, 25 * scale), new Point(19 * scale, 25 * scale));
                // This local function captures dc and scale. Its y is in 32-unit design
                // coordinates and is scaled inside, so callers pass raw values such as 7 and 25.
                void DrawArrow(double y)
                {
                    StreamGeometry arrow = new StreamGeometry();
                    using (StreamGeometryContext ctx = arrow.Open())
                    {
                        // Filled triangle with its tip at x 25 and its base at x 19, spanning y −
                        // 3.2 to y + 3.2. For example, DrawArrow(7) covers y 3.8 to 10.2 around
                        // the arm at y 7.
                        ctx.BeginFigure(new Point(25 * scale, y * scale), true, true);
                        ctx.LineTo(new Point(19 * scale, (y - 3.2) * scale), true, true);
                        ctx.LineTo(new Point(19 * scale, (y + 3.2) * scale), true, true);
                    }
                    arrow.Freeze();
                    dc.DrawGeometry(Brushes.White, null, arrow);
                }
                DrawArrow(7);
                DrawArrow(25);
            }
            return Render(visual, size);
        }

        /// <summary>
        /// Draws a ring centered on the tile with a filled bar on each side of it.
        /// </summary>
        public static ImageSource ToggleIcon(int size)
        {
            double scale = size / 32.0;
            var visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                dc.DrawRoundedRectangle(new SolidColorBrush(Color.FromRgb(0xEA, 0x58, 0x0C)), null, new Rect(0, 0, size, size), 6 * scale, 6 * scale);
                Pen pen = new Pen(Brushes.White, 2.4 * scale) { LineJoin = PenLineJoin.Round };
                // The bars are 4.8 tall and start at 13.6, so like the ring they are centered on y
                // 16. The left bar spans x 3.5 to 12 and the right one 20 to 28.5, each ending 4
                // units from the center.
                dc.DrawRoundedRectangle(Brushes.White, null, new Rect(3.5 * scale, 13.6 * scale, 8.5 * scale, 4.8 * scale), 1 * scale, 1 * scale);
                dc.DrawRoundedRectangle(Brushes.White, null, new Rect(20 * scale, 13.6 * scale, 8.5 * scale, 4.8 * scale), 1 * scale, 1 * scale);
                // With radius 4.1 and a 2.4-unit pen, the ring reaches 16 − 4.1 − 1.2 = 10.7 on
                // the left and 21.3 on the right. Its stroke therefore overlaps both bar ends.
                dc.DrawEllipse(null, pen, new Point(16 * scale, 16 * scale), 4.1 * scale, 4.1 * scale);
            }
            return Render(visual, size);
        }

        /// <summary>
        /// Draws one box at the top, joined by connector lines to two boxes below.
        /// </summary>
        public static ImageSource TreeIcon(int size)
        {
            double scale = size / 32.0;
            var visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                // Uses the same RGB as Primary, written out directly instead of through the field.
                dc.DrawRoundedRectangle(new SolidColorBrush(Color.FromRgb(0x25, 0x63, 0xEB)), null, new Rect(0, 0, size, size), 6 * scale, 6 * scale);
                Pen pen = new Pen(Brushes.White, 2.2 * scale) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round, LineJoin = PenLineJoin.Round };
                // The top box spans x 11 to 21, centered on x 16, and ends at y 11, where the stem
                // starts.
                dc.DrawRoundedRectangle(Brushes.White, null, new Rect(11 * scale, 4.5 * scale, 10 * scale, 6.5 * scale), 1.2 * scale, 1.2 * scale);
                dc.DrawLine(pen, new Point(16 * scale, 11 * scale), new Point(16 * scale, 16 * scale));
                // The crossbar runs from x 8 to 24 at y 16. The drops at each end reach y 20, the
                // top edge of the lower boxes. Those boxes span x 4 to 12 and 20 to 28, so they
                // are centered on 8 and 24.
                dc.DrawLine(pen, new Point(8 * scale, 16 * scale), new Point(24 * scale, 16 * scale));
                dc.DrawLine(pen, new Point(8 * scale, 16 * scale), new Point(8 * scale, 20 * scale));
                dc.DrawLine(pen, new Point(24 * scale, 16 * scale), new Point(24 * scale, 20 * scale));
                dc.DrawRoundedRectangle(Brushes.White, null, new Rect(4 * scale, 20 * scale, 8 * scale, 6 * scale), 1.2 * scale, 1.2 * scale);
                dc.DrawRoundedRectangle(Brushes.White, null, new Rect(20 * scale, 20 * scale, 8 * scale, 6 * scale), 1.2 * scale, 1.2 * scale);
            }
            return Render(visual, size);
        }

        /// <summary>
        /// Draws a filled box at the top right linked by a line to a filled dot, with a faded ring
        /// and line below.
        /// </summary>
        public static ImageSource PhoneCallIcon(int size)
        {
            double scale = size / 32.0;
            var visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                dc.DrawRoundedRectangle(new SolidColorBrush(Primary), null, new Rect(0, 0, size, size), 6 * scale, 6 * scale);
                Pen pen = new Pen(Brushes.White, 2.2 * scale) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round, LineJoin = PenLineJoin.Round };
                Pen faintPen = new Pen(new SolidColorBrush(Color.FromArgb(120, 255, 255, 255)), 2 * scale) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round };
                dc.DrawRoundedRectangle(Brushes.White, null, new Rect(14 * scale, 4.5 * scale, 14 * scale, 6 * scale), 1.2 * scale, 1.2 * scale);
                // The line runs from the box's bottom-left corner (14,10.5) down to (8,14), next
                // to the dot at (7,14.6) with radius 2.4.
                dc.DrawLine(pen, new Point(14 * scale, 10.5 * scale), new Point(8 * scale, 14 * scale));
                dc.DrawEllipse(Brushes.White, null, new Point(7 * scale, 14.6 * scale), 2.4 * scale, 2.4 * scale);
                // The faded ring and line share alpha 120 of 255. The line starts at x 13, leaving
                // a gap after the ring, whose stroke ends near x 10.4 (9.4 plus the 1-unit pen
                // half-width).
                dc.DrawEllipse(null, faintPen, new Point(7 * scale, 24 * scale), 2.4 * scale, 2.4 * scale);
                dc.DrawLine(faintPen, new Point(13 * scale, 24 * scale), new Point(26 * scale, 24 * scale));
            }
            return Render(visual, size);
        }

        /// <summary>
        /// Draws a rectangle outline divided by faded lines, with the drop shape from
        /// TriangleGeometry inside.
        /// </summary>
        public static ImageSource PictureIcon(int size)
        {
            double scale = size / 32.0;
            var visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                dc.DrawRoundedRectangle(new SolidColorBrush(Primary), null, new Rect(0, 0, size, size), 6 * scale, 6 * scale);
                Pen pen = new Pen(Brushes.White, 2.2 * scale) { LineJoin = PenLineJoin.Round };
                Pen levelPen = new Pen(new SolidColorBrush(Color.FromArgb(120, 255, 255, 255)), 1.8 * scale);
                dc.DrawRectangle(null, pen, new Rect(4.5 * scale, 7 * scale, 23 * scale, 18 * scale));
                // The faded divider at x 22 spans the full rectangle height, from 7 to 25. A
                // second one at y 19 splits off the right strip, reaching the border at 27.5.
                dc.DrawLine(levelPen, new Point(22 * scale, 7 * scale), new Point(22 * scale, 25 * scale));
                dc.DrawLine(levelPen, new Point(22 * scale, 19 * scale), new Point(27.5 * scale, 19 * scale));
                // TriangleGeometry takes an already-scaled anchor point plus scale. The anchor
                // (13,11) puts the drop's tip at (13,20).
                dc.DrawGeometry(Brushes.White, null, TriangleGeometry(13 * scale, 11 * scale, scale));
            }
            return Render(visual, size);
        }

        /// <summary>
        /// Builds a frozen, filled drop shape that is pointed at the bottom and rounded at the top,
        /// positioned relative to an already-scaled anchor (x,y).
        /// </summary>
        static Geometry TriangleGeometry(double x, double y, double scale)
        {
            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext ctx = geometry.Open())
            {
                // The figure starts at the tip, 9 units below the anchor, and goes up-left to (x −
                // 3.4, y + 3.2). It then takes the large, clockwise arc of radius 3.9 over the top
                // to (x + 3.4, y + 3.2). The 6.8-unit chord is shorter than the 7.8-unit diameter,
                // so the arc fits the circle, and closing the figure returns to the tip.
                ctx.BeginFigure(new Point(x, y + 9 * scale), true, true);
                ctx.LineTo(new Point(x - 3.4 * scale, y + 3.2 * scale), true, true);
                ctx.ArcTo(new Point(x + 3.4 * scale, y + 3.2 * scale), new Size(3.9 * scale, 3.9 * scale), 0, true, SweepDirection.Clockwise, true, true);
            }
            // Freezing makes the returned geometry immutable, so any caller can draw it.
            geometry.Freeze();
            return geometry;
        }

        /// <summary>
        /// Draws a rounded frame with two filled blocks inside.
        /// </summary>
        public static ImageSource WindowIcon(int size)
        {
            double scale = size / 32.0;
            var visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                dc.DrawRoundedRectangle(new SolidColorBrush(Primary), null, new Rect(0, 0, size, size), 6 * scale, 6 * scale);
                Pen pen = new Pen(Brushes.White, 2.4 * scale) { LineJoin = PenLineJoin.Round };
                // The frame spans x 4.5 to 27.5 and y 6 to 26. The blocks inside sit at x 8 to 16,
                // y 10 to 17, and at x 17.5 to 24, y 15 to 22.
                dc.DrawRoundedRectangle(null, pen, new Rect(4.5 * scale, 6 * scale, 23 * scale, 20 * scale), 2 * scale, 2 * scale);
                dc.DrawRoundedRectangle(Brushes.White, null, new Rect(8 * scale, 10 * scale, 8 * scale, 7 * scale), 1.2 * scale, 1.2 * scale);
                dc.DrawRoundedRectangle(Brushes.White, null, new Rect(17.5 * scale, 15 * scale, 6.5 * scale, 7 * scale), 1.2 * scale, 1.2 * scale);
            }
            return Render(visual, size);
        }

        /// <summary>
        /// Rasterises a visual into a new size-by-size bitmap. Nothing is cached here, so each icon
        /// call draws and rasterises anew.
        /// </summary>
        static ImageSource Render(Visual visual, int size)
        {
            // At 96 DPI one device-independent unit equals one pixel, so drawing coordinates from
            // 0 to size fill the bitmap exactly. Pbgra32 keeps an alpha channel, so the corners
            // outside the rounded tile stay transparent.
            var bitmap = new RenderTargetBitmap(size, size, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            // Freezing makes the finished bitmap immutable, so it can be shared across threads and
            // callers.
            bitmap.Freeze();
            return bitmap;
        }
    }
}
