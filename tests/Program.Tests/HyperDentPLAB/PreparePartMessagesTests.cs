/*
 * Drives the part messages overlay through the PrepareObjectGlobals instance. While the overlay is
 * shown, each new list of parts to prepare updates its single-part flag, its height text and its
 * part list. Once it is hidden, it keeps the last list it saw.
 */
using System.Collections.Generic;
using System.Globalization;
using dorvaVia.Controls;
using fmHyperDentWPF.AppLogic;
using Sylenix.Dental;
using Xunit;

namespace Program.Tests.HyperDentPLAB
{
    /// <summary>hyperDENT PLAB: the part messages overlay follows the parts to prepare while it is shown, and gives the height of a single part.</summary>
    public class PreparePartMessagesTests
    {
        [Fact]
        public void TheOverlayFollowsThePartsToPrepareWhileShown()
        {
            BlankModel blank = new DomainModel().AddBlankmodel();
            NestedPart first = blank.AddPart(new Part());
            first.RequiredHeight = 12.5;
            NestedPart second = blank.AddPart(new Part());
            // IsShown is set before any parts are assigned, so the overlay is already following
            // the globals when the first list arrives.
            PreparePartMessagesViewModel overlay = new PreparePartMessagesViewModel { IsShown = true };

            PrepareObjectGlobals.Instance.PartsToPrepare = new List<NestedPart> { first };
            Assert.True(overlay.IsSinglePart);
            // The expected text is the required height with two decimals in the current culture
            // plus a millimetre unit, so 12.5 becomes 12.50 mm where the decimal sign is a point.
            Assert.Equal(12.5.ToString("F2", CultureInfo.CurrentCulture) + " mm", overlay.PartHeight);

            PrepareObjectGlobals.Instance.PartsToPrepare = new List<NestedPart> { first, second };
            Assert.False(overlay.IsSinglePart);
            // With two parts, the height text is empty rather than either part's height.
            Assert.Equal(string.Empty, overlay.PartHeight);

            overlay.IsShown = false;
            PrepareObjectGlobals.Instance.PartsToPrepare = new List<NestedPart> { second };
            // The one-part list assigned after hiding is not taken up, so the count stays at 2
            // from the last list seen while shown.
            Assert.Equal(2, overlay.Parts.Count);
        }
    }
}
