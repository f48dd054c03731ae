using System.Windows.Controls;

namespace JetDrive.View.Controls.Titlebar
{
    /// <summary>
    /// The window's buttons. MainWindow wires Close, Settings and Minimize; Maximize runs the
    /// shared command.
    /// </summary>
    public partial class TitleBar2 : UserControl
    {
        public TitleBar2()
        {
            InitializeComponent();
        }
    }
}
