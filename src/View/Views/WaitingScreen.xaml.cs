/*
 * Waiting-screen user control that loads its markup and passes a blue brush to setArcColor on its
 * cl element.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace JetDrive.View.Views
{
    /// <summary>
    /// Interaction logic for WaitingScreen.xaml
    /// </summary>
    public partial class WaitingScreen : UserControl
    {
        public WaitingScreen()
        {
            InitializeComponent();
            cl.setArcColor(Brushes.Blue);
        }
    }
}
