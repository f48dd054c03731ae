// Plain stand-in for the maker's billing (AbRegistration): the purchase reminder. It shows the text it
// is given and a button that closes it, and offers no purchase.
using System.Windows;
using System.Windows.Controls;

namespace AbRegistration {
    public class BuyFormViewer : Window {
        public TextBlock trialovertxt = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(10) };

        public BuyFormViewer(bool topmost) {
            Topmost = topmost;
            Width = 400;
            SizeToContent = SizeToContent.Height;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            Button close = new Button { Content = "OK", Margin = new Thickness(10), HorizontalAlignment = HorizontalAlignment.Right };
            close.Click += (sender, e) => Close();

            StackPanel panel = new StackPanel();
            panel.Children.Add(trialovertxt);
            panel.Children.Add(close);
            Content = panel;
        }
    }
}
