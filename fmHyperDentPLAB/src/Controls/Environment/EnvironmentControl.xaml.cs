/*
 * Hosts an EnvironmentViewModel as its own data context and forwards lifecycle calls to it: the
 * first Loaded event, Initialize, and Destroy, which is passed on as OnClosing.
 */
using System.Windows;
using System.Windows.Controls;
using Sylenix.AppBase;
using Sylenix.Dental;
using fmWPFBase.Interfaces;
using fmInterfaceBase.Commands;

namespace dorvaVia.Controls
{
    /// <summary>
    /// Interaktionslogik für EnvironmentControl.xaml
    /// </summary>
    public partial class EnvironmentControl : UserControl, IDestroyable
    {
        public EnvironmentControl()
        {
            InitializeComponent();

            DataContext = new EnvironmentViewModel();
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing first makes the view model's OnLoaded run only once, even if the
            // control is loaded again.
            Loaded -= OnLoaded;
            ViewModel?.OnLoaded();
        }

        public EnvironmentViewModel ViewModel
        {
            get
            {
                // Returns null if DataContext has been replaced by something else, so each caller
                // uses ?. and then does nothing.
                return DataContext as EnvironmentViewModel;
            }
        }

        public void Initialize()
        {
            ViewModel?.Initialize();
        }

        public void Destroy()
        {
            Loaded -= OnLoaded;
            ViewModel?.OnClosing();
        }
    }
}
