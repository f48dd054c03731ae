/*
 * Makes itself its own DataContext so its XAML can bind to ItemsList, which starts empty;
 * replacing the collection raises no change notice.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace JetDrive.View.Controls.CheckedListBox {
    /// <summary>
    /// Interaction logic for CheckedListBox.xaml
    /// </summary>
    public partial class CheckedListBox : UserControl {
        public ObservableCollection<CheckedListItem<Item>> ItemsList { get; set; }

        public CheckedListBox() {
            this.InitializeComponent();
            ItemsList = new ObservableCollection<CheckedListItem<Item>>();
            this.DataContext = this;
        }

    }
}
