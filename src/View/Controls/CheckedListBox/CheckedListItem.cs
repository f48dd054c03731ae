/*
 * Wraps one value with a check flag for list binding; each set of Item or IsChecked raises
 * PropertyChanged with that property's name, even when the value is unchanged.
 */
using System.ComponentModel;

namespace JetDrive.View.Controls.CheckedListBox {
    public class CheckedListItem<T> : INotifyPropertyChanged {
        public event PropertyChangedEventHandler PropertyChanged;
        private bool isChecked = false;
        private T item;

        public CheckedListItem() {
            
        }
        /// <summary>
        /// Sets the fields directly, so construction raises no PropertyChanged.
        /// </summary>
        public CheckedListItem(T item, bool isChecked = false) {
            this.item = item;
            this.isChecked = isChecked;
        }

        public T Item {
            get {
                return item;
            }
            set {
                item = value;
                if (PropertyChanged != null) {
                    PropertyChanged(this, new PropertyChangedEventArgs("Item"));
                }
            }
        }

        public bool IsChecked {
            get {
                return isChecked;
            }
            set {
                isChecked = value;
                if (PropertyChanged != null) {
                    PropertyChanged(this, new PropertyChangedEventArgs("IsChecked"));
                }
            }
        }
    }
}
