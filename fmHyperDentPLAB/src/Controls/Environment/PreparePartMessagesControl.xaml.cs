/*
 * Code-behind for the prepare-part messages view. It creates a PreparePartMessagesViewModel as
 * DataContext and relays the control's lifecycle to it: each Loaded and Unloaded event calls
 * OnLoaded or OnUnloaded, visibility changes set IsShown, and a click handler triggers
 * OnCopyToClipboard. Destroy unhooks those events and calls OnClosing.
 */
using fmWPFBase.Interfaces;
using System.Windows;
using System.Windows.Controls;
using Sylenix.Dental;
using fmWPFBase.Utilities;

namespace dorvaVia.Controls
{
    /// <summary>
    /// Interaction logic for PreparePartMessagesControl.xaml
    /// </summary>
    public partial class PreparePartMessagesControl : UserControl, IDestroyable
    {
        public PreparePartMessagesControl()
        {
            this.InitializeComponent();
            this.DataContext = new PreparePartMessagesViewModel();

            // Unlike the info controls, these handlers stay attached, so the view model hears
            // every load and unload as the control moves in and out of the visual tree.
            this.Loaded += new RoutedEventHandler(this.OnLoaded);
            this.Unloaded += new RoutedEventHandler(this.OnUnloaded);
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(this.OnIsVisibleChanged);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.ViewModel?.OnLoaded();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            this.ViewModel?.OnUnloaded();
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.ViewModel != null)
            {
                // The new value is a boxed bool; a null value is mapped to false.
                this.ViewModel.IsShown = e.NewValue != null ? (bool)e.NewValue : false;
            }
        }

        public PreparePartMessagesViewModel ViewModel
        {
            get { return this.DataContext as PreparePartMessagesViewModel; }
        }

        private void OnCopyToClipboardClick(object sender, RoutedEventArgs e)
        {
            this.ViewModel?.OnCopyToClipboard();
        }

        public void Destroy()
        {
            this.Loaded -= new RoutedEventHandler(this.OnLoaded);
            this.Unloaded -= new RoutedEventHandler(this.OnUnloaded);
            this.IsVisibleChanged -= new DependencyPropertyChangedEventHandler(this.OnIsVisibleChanged);

            this.ViewModel?.OnClosing();
        }
    }
}
