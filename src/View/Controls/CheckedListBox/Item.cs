namespace JetDrive.View.Controls.CheckedListBox {
    /// <summary>
    /// What the CheckedListBox lists: a drive, by its name.
    /// </summary>
    public class Item {
        public string Name { get; set; }
    }
}
