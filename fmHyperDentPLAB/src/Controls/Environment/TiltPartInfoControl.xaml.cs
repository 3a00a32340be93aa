/*
 * Hosts the tilt-part info view with the same lifecycle as the move-part control: a new
 * TiltPartInfoViewModel becomes the DataContext, and OnLoaded runs on the first Loaded event only.
 * Attach and Detach forward to the view model's command and selection subscriptions, and Destroy
 * calls OnClosing.
 */
using Sylenix.Dental;
using Sylenix.Geo;
using fmHyperDent.AppLogic;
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
    /// Interaction logic for TiltPartInfoControl.xaml
    /// </summary>
    public partial class TiltPartInfoControl : UserControl, IDestroyable
    {
        public TiltPartInfoControl()
        {
            this.InitializeComponent();
            this.DataContext = new TiltPartInfoViewModel();

            this.Loaded += new RoutedEventHandler(this.OnLoaded);
        }
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= new RoutedEventHandler(this.OnLoaded);

            this.ViewModel?.OnLoaded();
        }

        public void Destroy()
        {
            this.Loaded -= new RoutedEventHandler(this.OnLoaded);

            this.ViewModel?.OnClosing();
        }

        public TiltPartInfoViewModel ViewModel
        {
            // Null if the DataContext is replaced by another type, which is why every forwarding
            // call uses the null-conditional operator.
            get { return this.DataContext as TiltPartInfoViewModel; }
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
