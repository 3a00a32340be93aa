using System.Windows.Controls;

namespace meltaNor.Controls.Workflow
{
    /// <summary>
    /// Interaction logic for NavigationPanel.xaml
    /// </summary>
    public partial class NavigationPanel : UserControl
    {
        /// <summary>
        /// This panel adds no logic beyond loading its XAML.
        /// </summary>
        public NavigationPanel()
        {
            InitializeComponent();
        }
    }
}
