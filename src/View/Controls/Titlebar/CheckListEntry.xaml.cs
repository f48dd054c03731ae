using JetDrive.Defragmentation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace JetDrive.View.Controls.Titlebar
{
    /// <summary>
    /// A drive, or the registry, that can be ticked for defragmenting, with a description under
    /// it.
    /// </summary>
    public partial class CheckListEntry : UserControl
    {
        public delegate void Clicked(object sender, DriveObjectHdd hddObject);

        /// <summary>
        /// Raised when the user ticks or unticks the entry.
        /// </summary>
        public event Clicked clicked;

        public DriveObjectHdd hddObject;
        public bool isRegistryDefrag;

        public CheckListEntry(DriveObjectHdd hddObject, bool showCheckBox, bool showDescription, Brush background, Brush foreground, bool isRegistryDefrag)
        {
            InitializeComponent();
            this.hddObject = hddObject;
            this.isRegistryDefrag = isRegistryDefrag;
            checkBox.Visibility = showCheckBox ? Visibility.Visible : Visibility.Collapsed;
            lblDescription.Visibility = showDescription ? Visibility.Visible : Visibility.Collapsed;
            Background = background;
            lblName.Foreground = foreground;
            lblDescription.Foreground = foreground;
            lblName.Content = isRegistryDefrag ? "Registry" : hddObject.ToString();
        }

        /// <summary>
        /// The state of the check box.
        /// </summary>
        public bool checkedField
        {
            get { return checkBox.IsChecked == true; }
            set { checkBox.IsChecked = value; }
        }

        public bool Enabled
        {
            get { return checkBox.IsEnabled; }
            set { checkBox.IsEnabled = value; }
        }

        private void checkBox_Click(object sender, RoutedEventArgs e)
        {
            if (clicked != null)
            {
                clicked(this, hddObject);
            }
        }
    }
}
