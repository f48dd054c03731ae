/*
 * Paints a pseudo-3D cylinder onto a WPF Canvas as filled Path shapes: a body outline closed by a
 * lower half-ellipse, a top ellipse drawn over it, and optional grid lines.
 * DrawCylinderWithPercent clears the canvas and stacks four DrawCylinder calls to show a fill
 * level, relying on later children painting over earlier ones.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace JetDrive.Helper {
    public class CylinderPainter3D {

        /// <summary>
        /// Adds shapes to cnv and returns the same canvas. The cylinder's top edge sits at yOffset
        /// + 24, two vertical ellipse radii below yOffset, and its body spans height below that.
        /// </summary>
        private static Canvas DrawCylinder(Canvas cnv,
            double xOffset,
            double yOffset,
            double radius,
            double height,
            bool drawGridLines,
            double divisions,
            Color color,
            byte transparency,
            bool drawGround) {
            var fillColor = Color.FromArgb(transparency, color.R, color.G, color.B);

            var pen = new Pen(new SolidColorBrush(fillColor), 10);
            var fill = new SolidColorBrush(fillColor);

            // Vertical radius of every top, bottom and ring ellipse, fixed whatever the radius.
            double yRadiusFactor = 12;

            if (drawGround) {
                var ground = new Ellipse();
                // The ground ellipse is 4r wide and 2r high and centred under the cylinder; with
                // radius 50 it is 200 by 100, its left edge at xOffset - 50 and its top 25 above
                // yOffset + height.
                ground.Width = radius * 4;
                ground.Height = radius * 2;
                var heightBottom = yOffset + height;
                ground.Margin = new Thickness(xOffset + radius - ground.Width / 2, heightBottom - ground.Height / 4, 0, 0);
                ground.Fill = fill;
                cnv.Children.Add(ground);
            }


            Point p1 = new Point(xOffset, yRadiusFactor * 2); //top left
            Point p2 = new Point(xOffset + radius * 2, p1.Y); //top right

            Point p3left = new Point(xOffset, p1.Y + (height - radius)); //middle left
            Point p3right = new Point(p1.X + radius * 2, p1.Y + (height - radius)); //middle right

            Point p4 = new Point(xOffset, p1.Y + height); //bottom left
            Point p5 = new Point(p1.X + radius * 2, p1.Y + height); //bottom right
            Point center = new Point(xOffset + radius, p1.Y);

            p1.Y += yOffset;
            p2.Y += yOffset;
            p4.Y += yOffset;
            p5.Y += yOffset;
            center.Y += yOffset;

            Path startCircle = new Path();
            // Body outline: down the left side, along the front half of the bottom ellipse to the
            // right side, then up; the fill closes it back to p1 along a straight top.
            LineSegment line = new LineSegment(p4, true);
            ArcSegment arc = new ArcSegment(p5, new Size(radius, yRadiusFactor), 0, false, SweepDirection.Counterclockwise, true);
            PathFigure figure = new PathFigure();
            figure.StartPoint = p1;
            figure.Segments.Add(line);
            figure.Segments.Add(arc);
            line = new LineSegment(p2, true);
            figure.Segments.Add(line);
            PathGeometry geo = new PathGeometry();
            geo.Figures.Add(figure);

            startCircle.Stroke = new SolidColorBrush(Colors.Black);
            startCircle.StrokeThickness = 2;

            startCircle = new Path();
            startCircle.Stroke = (new SolidColorBrush(Colors.Black));
            startCircle.StrokeThickness = 2;
            startCircle.Fill = fill;
            startCircle.Data = geo;

            cnv.Children.Add(startCircle);


            startCircle = new Path();
            startCircle.Stroke = (new SolidColorBrush(Colors.Black));
            startCircle.StrokeThickness = 2;
            startCircle.Fill = fill;

            geo = new PathGeometry();
            // Top face, added after the body so it covers the body's straight top edge.
            EllipseGeometry ellipseGeo = new EllipseGeometry(center, radius, yRadiusFactor);
            geo.AddGeometry(ellipseGeo);
            startCircle.Data = geo;
            cnv.Children.Add(startCircle);

            if (drawGridLines) {
                startCircle = new Path();

                startCircle.Stroke = (new SolidColorBrush(Colors.Black));
                startCircle.StrokeThickness = 1;


                geo = new PathGeometry();
                // Vertical lines at angles 2πi/divisions, front half only; with divisions 4 they
                // fall at x = p1.X, p1.X + r and p1.X + 2r, rounded to whole pixels.
                for (double i = 0; i <= divisions / 2; i++) {
                    var x = Convert.ToInt32((radius - (Math.Cos((2 * Math.PI / divisions) * i)) * radius) + p1.X);

                    var y = Convert.ToInt32(Math.Sin((2 * Math.PI / divisions) * i) * yRadiusFactor + p1.Y);
                    var y2 = y + height;
                    geo.AddGeometry(new LineGeometry(new Point(x, y), new Point(x, y2)));
                }

                startCircle.Data = geo;
                cnv.Children.Add(startCircle);

                startCircle = new Path();
                startCircle.Stroke = (new SolidColorBrush(Colors.Black));
                startCircle.StrokeThickness = 1;

                geo = new PathGeometry();
                // Spokes from each division point on the top rim to its centre.
                for (double i = 0; i <= divisions; i++) {
                    var x = Convert.ToInt32((radius - (Math.Cos((2 * Math.PI / divisions) * i)) * radius) + p1.X);

                    var y = Convert.ToInt32(Math.Sin((2 * Math.PI / divisions) * i) * yRadiusFactor + p1.Y);
                    geo.AddGeometry(new LineGeometry(new Point(x, y), center));
                }

                startCircle.Data = geo;

                cnv.Children.Add(startCircle);


                startCircle = new Path();

                startCircle.Stroke = (new SolidColorBrush(Colors.Black));
                startCircle.StrokeThickness = 1;

                geo = new PathGeometry();
                // Inner rings at a quarter, a half and three quarters of the top ellipse; the full
                // ring is the top face itself.
                var divide = 4;
                for (double i = 1 /*we dont want to create a gridline where theres always allready another*/; i <= divide - 1; i++) {
                    var factor = (i / Convert.ToDouble(divide));
                    ellipseGeo = new EllipseGeometry(center, radius * factor, yRadiusFactor * factor);
                    geo.AddGeometry(ellipseGeo);
                }

                startCircle.Data = geo;

                cnv.Children.Add(startCircle);

                startCircle = new Path();
                startCircle.Stroke = (new SolidColorBrush(Colors.Black));
                startCircle.StrokeThickness = 1;

                geo = new PathGeometry();
                // Front-half rings spaced evenly down the body; with divisions 4 and height 100
                // they sit 50 and 100 below the top, the last on the bottom edge.
                for (double i = 1; i <= divisions / 2; i++) {
                    var tempHeight = i * (height / (divisions / 2));
                    Point start = new Point(p1.X, p1.Y + tempHeight);
                    arc = new ArcSegment(new Point(p2.X, p2.Y + tempHeight), new Size(radius, yRadiusFactor), 0, false, SweepDirection.Counterclockwise, true);
                    figure = new PathFigure();
                    figure.StartPoint = start;
                    figure.Segments.Add(arc);
                    geo.Figures.Add(figure);
                }

                startCircle.Data = geo;

                cnv.Children.Add(startCircle);
            }
            return cnv;
        }

        public static void DrawCylinderWithPercent(Canvas cnv, double xOffset, double yOffset, double height, double radius, int transparencyInpercent, Color firstColor, Color secondColor, int percent) {
            cnv.Children.Clear();


            // Turns a transparency percent p into alpha 2 * (100 - p): 20 gives 160, 0 gives 200,
            // 100 gives 0. Outside -27 to 100 the cast to byte wraps.
            transparencyInpercent = 100 - transparencyInpercent;
            byte transparencyFinal = (byte)(2 * transparencyInpercent);

            // Filled height; with height 200 and percent 30, h is 60.
            double h = (height / 100) * percent;//get the percentage of the heigt

            // Order matters: the ground and base ellipse first, then an opaque white filled
            // section so the ground does not show through the tint, the tinted filled section over
            // it, and last the empty section, whose bottom meets the filled top at yOffset +
            // height - h + 24.
            DrawCylinder(cnv, xOffset, yOffset + height, radius, 0/*Not needed*/, false/*Not needed*/, 100, firstColor, transparencyFinal, true);
            DrawCylinder(cnv, xOffset, yOffset + height - h, radius, h, false, 100, Colors.White, 255, false);
            DrawCylinder(cnv, xOffset, yOffset + height - h, radius, h, false, 100, secondColor, transparencyFinal, false);
            DrawCylinder(cnv, xOffset, yOffset, radius, height - h, false, 100, firstColor, transparencyFinal, false);
        }
    }
}
