/*
 * Shows or hides a spinning arc: show makes the control visible and starts an endless rotation on
 * the rotation transform, hide hides it and removes that rotation, and the two setters change the
 * arc's stroke.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace JetDrive.View.Controls
{
    /// <summary>
    /// A turning arc that shows work under way. Only to be touched on the UI thread.
    /// </summary>
    public partial class CircleLoader : UserControl
    {
        public CircleLoader()
        {
            InitializeComponent();
        }

        public void show()
        {
            Visibility = Visibility.Visible;
            // One full turn from 0 to 360 degrees each second, repeated forever; calling show
            // again replaces the running animation instead of adding a second one.
            rotation.BeginAnimation(RotateTransform.AngleProperty, new DoubleAnimation(0, 360, TimeSpan.FromSeconds(1)) { RepeatBehavior = RepeatBehavior.Forever });
        }

        public void hide()
        {
            Visibility = Visibility.Hidden;
            // Passing null removes the animation, so the angle returns to its base value and no
            // clock keeps running while hidden; Hidden, unlike Collapsed, keeps the arc's layout
            // space.
            rotation.BeginAnimation(RotateTransform.AngleProperty, null);
        }

        public void setArcColor(Brush color)
        {
            arc.Stroke = color;
        }

        public void setArcThickness(double thickness)
        {
            arc.StrokeThickness = thickness;
        }
    }
}
