// Stand-in for the hyperDENT host framework (fmWPFApp), not this project's code.
using System.Windows.Controls;

namespace fmWPFApp
{
    public class fmAppWindow : fmWPFBase.Window.ExtendedWindow
    {
    }
}

namespace fmWPFApp.Controls
{
    public class DentalPropertyGrid : UserControl
    {
    }
}
