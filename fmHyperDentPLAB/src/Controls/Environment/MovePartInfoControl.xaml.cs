/*
 * Hosts the move-part info view: the constructor installs a new MovePartInfoViewModel as
 * DataContext, the first Loaded event runs its OnLoaded once, Attach and Detach forward to the
 * view model's command subscription, and Destroy calls its OnClosing.
 */
using Sylenix.Dental;
using Sylenix.Geo;
using fmHyperDent.Commands;
using fmHyperDentWPF.Commands;
using fmInterfaceBase.Commands;
using fmWPFBase.Interfaces;
using fmWPFBase.Utilities;
using System.Windows;
using System.Windows.Controls;

namespace dorvaVia.Controls
{
    /// <summary>
    /// Interaction logic for MovePartInfoControl.xaml
    /// </summary>
    public partial class MovePartInfoControl : UserControl, IDestroyable
    {
        public MovePartInfoControl()
        {
            this.InitializeComponent();
            this.DataContext = new MovePartInfoViewModel();

            this.Loaded += new RoutedEventHandler(this.OnLoaded);
        }
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Unhooking inside the handler means later reloads of the control do not call OnLoaded
            // again.
            this.Loaded -= new RoutedEventHandler(this.OnLoaded);

            this.ViewModel?.OnLoaded();
        }

        public void Destroy()
        {
            // Also removed here in case the control is destroyed before it ever loaded.
            this.Loaded -= new RoutedEventHandler(this.OnLoaded);

            this.ViewModel?.OnClosing();
        }

        public MovePartInfoViewModel ViewModel
        {
            get { return this.DataContext as MovePartInfoViewModel; }
        }

        public void Attach()
        {
            this.ViewModel?.Attach();
        }

        public void Detach()
        {
            this.ViewModel?.Detach();
        }
    }
}
