using fmHyperDentWPF.Target;
using System.Windows;
using System.Windows.Controls;
using fmWPFApp.Windows.Controls;
using fmGraphics;
using Sylenix.AppBase;
using Sylenix.Dental;
using fmWPFBase.Interfaces;
using fmInterfaceBase.Messaging;
using fmInterfaceBase.Commands;
using Sylenix.Graphics.Scene;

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
            Loaded -= OnLoaded;
            ViewModel?.OnLoaded();
        }

        public EnvironmentViewModel ViewModel
        {
            get
            {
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
