using System.Windows;
using System.Windows.Controls;

namespace dorvaVia.Controls.Workflow
{
    /// <summary>
    /// Interaction logic for MainMenuBar.xaml
    /// </summary>
    public partial class MainMenuBar : UserControl
    {
        public MainMenuBar()
        {
            // Builds the XAML-defined layout; named elements are usable only afterwards.
            InitializeComponent();
        }
    }
}
