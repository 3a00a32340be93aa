using System.Windows;
using System.Windows.Controls;

namespace dorvaVia.Controls.Workflow
{
    /// <summary>
    /// Interaction logic for CloseMenuBar.xaml
    /// </summary>
    public partial class CloseMenuBar : UserControl
    {
        public CloseMenuBar()
        {
            // Loads the XAML layout; named elements exist only after this call.
            InitializeComponent();
        }
    }
}
