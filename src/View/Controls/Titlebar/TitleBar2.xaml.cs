using System.Windows.Controls;

namespace JetDrive.View.Controls.Titlebar
{
    /// <summary>
    /// The window's buttons. MainWindow wires Close and Settings; Minimize and Maximize run the
    /// shared commands.
    /// </summary>
    public partial class TitleBar2 : UserControl
    {
        public TitleBar2()
        {
            InitializeComponent();
        }
    }
}
