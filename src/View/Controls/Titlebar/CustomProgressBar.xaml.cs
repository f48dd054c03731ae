/*
 * A user control with a bar whose value setPercent writes exactly as given, with no scaling.
 */
using System.Windows.Controls;

namespace JetDrive.View.Controls.Titlebar
{
    public partial class CustomProgressBar : UserControl
    {
        public CustomProgressBar()
        {
            InitializeComponent();
        }

        public void setPercent(int percent)
        {
            bar.Value = percent;
        }
    }
}
