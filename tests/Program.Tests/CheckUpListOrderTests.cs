/*
 * Feeds one theory the two part-item comparers in turn, each built from a fixture type, and checks
 * the order both give a check-up list of parts and which item both mark as sitting in the last
 * slot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using fmHyperDentWPF.DataBinding;
using Sylenix.Dental;
using Xunit;

namespace Program.Tests
{
    /// <summary>Both hyperDENT versions: the check-up list of parts in blanks, sorted by the fixture's slot order and the part's place in its blank.</summary>
    public class CheckUpListOrderTests
    {
        public static IEnumerable<object[]> Versions()
        {
            // Each row hands over a factory instead of a comparer, because a comparer needs the
            // fixture type that the test only creates later.
            yield return new object[] { (Func<FixtureType, IComparer>)(f => new dorvaVia.Controls.PartItemSortComparer(f)) };
            yield return new object[] { (Func<FixtureType, IComparer>)(f => new meltaNor.Controls.PartItemSortComparer(f)) };
        }

        [Theory]
        [MemberData(nameof(Versions))]
        public void TheListFollowsTheSlotsThenThePartsAndMarksTheLastSlot(Func<FixtureType, IComparer> comparer)
        {
            BlankModel model = new DomainModel().AddBlankmodel();
            PartBlankItem Item(string name, uint partIdx, uint slotIdx) => new PartBlankItem(model.AddPart(new Part { Name = name }), partIdx, slotIdx);
            // Arguments are name, part index and slot index: c (0,2), b (1,0), a (0,0), d (0,1).
            // They are listed out of order so that the sort has to move every one of them.
            List<PartBlankItem> items = new List<PartBlankItem> { Item("c", 0, 2), Item("b", 1, 0), Item("a", 0, 0), Item("d", 0, 1) };

            items.Sort(comparer(new FixtureType { NrOfSlots = 3 }).Compare);

            // Slot order comes first and the part index breaks ties inside a slot: slot 0 gives a
            // (part 0) then b (part 1), then d in slot 1, then c in slot 2.
            Assert.Equal(new[] { "a", "b", "d", "c" }, items.ConvertAll(i => i.Name));
            // Only c is expected to be flagged, because it sits in slot 2, the highest index of a
            // fixture with NrOfSlots = 3.
            Assert.Equal(new[] { false, false, false, true }, items.ConvertAll(i => i.IsLastSlot));
        }
    }
}
