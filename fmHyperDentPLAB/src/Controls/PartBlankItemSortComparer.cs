/*
 * Orders PartBlankItem objects for a list view by one column and direction set beforehand through
 * Column and Direction. Compare places nulls first, sorts by Name or HeightValue, and treats every
 * pair as equal for any other column.
 */
using System;
using System.Collections;
using System.ComponentModel;
using fmHyperDentWPF.DataBinding;

namespace dorvaVia.Controls
{
    public class PartBlankItemSortComparer : IComparer
    {
        private String mColumn;
        public String Column
        {
            get { return mColumn; }
            set { mColumn = value; }
        }

        private ListSortDirection mDirection;
        public ListSortDirection Direction
        {
            get { return mDirection;}
            set { mDirection = value; }
        }

        public PartBlankItemSortComparer()
        {
        }

        /// <summary>
        /// Two nulls are equal and a single null sorts before a non-null item. A non-null argument
        /// that is not a PartBlankItem makes the cast throw InvalidCastException.
        /// </summary>
        public int Compare(object x, object y)
        {
            if (x == null && y == null)
                return 0;
            if (x == null && y != null)
                return -1;
            if (x != null && y == null)
                return 1;

            PartBlankItem itemX = (PartBlankItem)x;
            PartBlankItem itemY = (PartBlankItem)y;

            if (itemX == null && itemY == null)
                return 0;
            if (itemX == null && itemY != null)
                return -1;
            if (itemX != null && itemY == null)
                return 1;

            // For Descending the operands are swapped, so with heights 2 and 5 the result is
            // negative ascending and positive descending.
            if (Column == "col_name")
            {
                if (Direction == ListSortDirection.Ascending)
                    return itemX.Name.CompareTo(itemY.Name);
                else
                    return itemY.Name.CompareTo(itemX.Name);
            }

            if (Column == "col_height")
            {
                if (Direction == ListSortDirection.Ascending)
                    return itemX.HeightValue.CompareTo(itemY.HeightValue);
                else
                    return itemY.HeightValue.CompareTo(itemX.HeightValue);
            }

            return 0;
        }
    }
}
