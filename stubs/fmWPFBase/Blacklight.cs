// Stand-in for the Blacklight WPF controls (third-party library), not this project's code.
namespace Blacklight.Controls.Wpf
{
    public class StrokeTextBlock : System.Windows.Controls.TextBlock
    {
    }
}
