/*
 * Puts three parts with known names and required heights into one blank and sorts the same list
 * with the blank panel's comparer, checking the order for each column key and direction.
 */
using System.Collections.Generic;
using System.ComponentModel;
using dorvaVia.Controls;
using fmHyperDentWPF.DataBinding;
using Sylenix.Dental;
using Xunit;

namespace Program.Tests.HyperDentPLAB
{
    /// <summary>hyperDENT PLAB: the part/blank list of the blank panel sorted by the program's comparer.</summary>
    public class PartBlankItemSortComparerTests
    {
        /// <summary>
        /// The height is set on the nested part before it is wrapped, and every item gets the same
        /// index 0, so items differ only by name and height.
        /// </summary>
        private static PartBlankItem Item(BlankModel model, string name, double height)
        {
            NestedPart part = model.AddPart(new Part { Name = name });
            part.RequiredHeight = height;
            return new PartBlankItem(part, 0);
        }

        [Fact]
        public void TheListSortsByNameOrHeightInTheChosenDirection()
        {
            BlankModel model = new DomainModel().AddBlankmodel();
            // Heights are b 12, c 9 and a 15, so names and heights give different orders.
            List<PartBlankItem> items = new List<PartBlankItem> { Item(model, "b", 12), Item(model, "c", 9), Item(model, "a", 15) };

            // The comparer is chosen by column key strings, and a new comparer is made for each
            // sort.
            items.Sort(new PartBlankItemSortComparer { Column = "col_name", Direction = ListSortDirection.Ascending }.Compare);
            Assert.Equal(new[] { "a", "b", "c" }, items.ConvertAll(i => i.Name));

            items.Sort(new PartBlankItemSortComparer { Column = "col_height", Direction = ListSortDirection.Descending }.Compare);
            // Descending by height, 15, 12 and 9, gives a, b, c, the same order that the name sort
            // left behind.
            Assert.Equal(new[] { "a", "b", "c" }, items.ConvertAll(i => i.Name));

            items.Sort(new PartBlankItemSortComparer { Column = "col_height", Direction = ListSortDirection.Ascending }.Compare);
            // Ascending by height, 9, 12 and 15, turns the list into c, b, a.
            Assert.Equal(new[] { "c", "b", "a" }, items.ConvertAll(i => i.Name));
        }
    }
}
