/*
 * A modal-style message window with either Yes/No or OK buttons and an optional image. The
 * constructor picks which buttons are visible from ButtonType and fills in the description text
 * through waitforui, which runs the assignment on the UI thread from a worker thread. Each button
 * raises its matching event, records the answer in yes or ok, then hides and closes the window.
 * When the window loads, it centers itself over App.mainWindow.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Threading;

namespace JetDrive.View.Views
{
    /// <summary>
    /// Interaction logic for MessageDialog.xaml
    /// </summary>
    public partial class MessageDialog : Window
    {
        /// <summary>
        /// Set to true by yesClicked and false by noClicked, after the subscribed _yesClicked or
        /// _noClicked handlers have run, so a handler still reads the earlier value.
        /// </summary>
        public bool yes;
        /// <summary>
        /// Set only by okClicked and only ever to true; like yes, it changes after _okClicked has
        /// run.
        /// </summary>
        public bool ok;
        private ButtonType buttonType;

        /// <summary>
        /// yesno shows the Yes and No buttons; ok, or any other value, shows only OK.
        /// </summary>
        public enum ButtonType
        {
            yesno, ok
        }

        /// <summary>
        /// showimg can only make the image visible; false leaves it in whatever state the markup
        /// gives it.
        /// </summary>
        public MessageDialog(string text, ButtonType buttonType , bool showimg)
        {
            InitializeComponent();
            this.buttonType = buttonType;

            if(buttonType == ButtonType.yesno)
            {
                btnOk.Visibility = Visibility.Hidden;
                btnYes.Visibility = Visibility.Visible;
                btnNo.Visibility = Visibility.Visible;
            }
            else
            {
                btnOk.Visibility = Visibility.Visible;
                btnYes.Visibility = Visibility.Hidden;
                btnNo.Visibility = Visibility.Hidden;
            }

            if (showimg)
            {
                img.Visibility = Visibility.Visible;
            }

            // The description is not set here but handed to waitforui, which applies it later
            // through the dispatcher.
            Action a = () => {
                txtdescription.Text = text;
            };

            List<object> l = new List<object>()
            {
                txtdescription
            };

            // The list holds only the txtdescription reference, so waitforui waits on that control
            // alone.
            waitforui(l,a);
        }

        /// <summary>
        /// On an STA thread, it waits until every object in the list is non-null and then runs the
        /// action through the dispatcher.
        /// </summary>
        private void waitforui(List<object> objects, Action a)
        {
            // The polling runs on its own thread so the constructor returns without waiting.
            Thread t = new Thread(new ThreadStart(() => {

                while (true)
                {
                    bool allSet = true;

                    for (int i = 0; i < objects.Count; i++)
                    {
                        if (objects[i] == null)
                        {
                            allSet = false;
                            break;
                        }
                    }

                    if (allSet)
                    {
                        break;
                    }

                    Thread.Sleep(1);
                }

                // Invoke blocks this worker until the action has run on the window's UI thread,
                // where controls may be changed.
                Dispatcher.Invoke(a);

            }));
            // The apartment state must be set before Start; after the thread has started this call
            // throws.
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
        }

        public event RoutedEventHandler _yesClicked;

        public event RoutedEventHandler _noClicked;

        public event RoutedEventHandler _okClicked;

        private void yesClicked(object sender, RoutedEventArgs e)
        {
            if (_yesClicked != null)
            {
                // Subscribers receive a null sender and fresh empty event args, not the original
                // button event.
                _yesClicked(null, new RoutedEventArgs());
            }

            yes = true;
            Visibility = Visibility.Hidden;
            Close();
        }

        private void noClicked(object sender, RoutedEventArgs e)
        {
            if (_noClicked != null)
            {
                _noClicked(null, new RoutedEventArgs());
            }

            yes = false;
            Visibility = Visibility.Hidden;
            Close();
        }

        private void okClicked(object sender, RoutedEventArgs e)
        {
            if (_okClicked != null)
            {
                _okClicked(null, new RoutedEventArgs());
            }

            ok = true;
            Visibility = Visibility.Hidden;
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Centers the dialog over the main window, e.g. main Left 100 and ActualWidth 800 with
            // dialog ActualWidth 300 gives x = 100 + 400 - 150 = 350; y is worked out the same way
            // from the heights.
            double x = App.mainWindow.Left + App.mainWindow.ActualWidth / 2 - this.ActualWidth / 2;
            double y = App.mainWindow.Top + App.mainWindow.ActualHeight / 2 - this.ActualHeight / 2;
            Left = x;
            Top = y;
        }
    }
}
