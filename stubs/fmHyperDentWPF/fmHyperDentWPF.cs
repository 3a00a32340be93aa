// Stand-in for the hyperDENT host framework (fmHyperDentWPF), not this project's code.
using System.Windows.Controls;

namespace fmHyperDentWPF
{
    public class fmHyperDentWPFWindow : fmWPFApp.fmAppWindow
    {
    }
}

namespace fmHyperDentWPF.Controls
{
    public class NavViewControl : UserControl
    {
    }

    public class DragPartInfoControl : UserControl
    {
    }

    public class PartInqueueControl : UserControl
    {
    }
}
