using meltaNor;
using Xunit;

namespace Program.Tests.HyperDentPL
{
    /// <summary>hyperDENT PL: the main window's control bar keeps a width inside its bounds and toggles between expanded and collapsed.</summary>
    public class ControlBarTests
    {
        [Fact]
        public void TheBarKeepsItsWidthInsideItsBoundsAndToggles()
        {
            meltaNorViewModel bar = new meltaNorViewModel();

            bar.ControlBarSize = 500;
            // Widths below the minimum or above the maximum are expected to be rejected rather
            // than clamped, so the last valid width, 500, stays.
            bar.ControlBarSize = bar.ControlBarMinSize - 1;
            bar.ControlBarSize = bar.ControlBarMaxSize + 1;
            Assert.Equal(500, bar.GetUserControlBarSize());

            // A new bar starts expanded.
            Assert.True(bar.ControlBarExpanded);
            bar.ToggleControlBarExpander();
            Assert.False(bar.ControlBarExpanded);
        }
    }
}
