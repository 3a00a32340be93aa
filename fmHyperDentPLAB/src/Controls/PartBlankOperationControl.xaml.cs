/*
 * Code-behind for the panel that lists parts not yet assigned to a blank next to the part-blank
 * assignments, each in its own list view with its own sort state. Selection flows both ways: when
 * the view model announces new selected items, the lists are refilled from them. When the user
 * changes a list's selection, the view model is told, unless its matching flag shows it is itself
 * pushing selection. Column header clicks pick or flip the sort, and the sort is reapplied
 * whenever a list's items source updates. Destroy, also reached through Unload, detaches the
 * handlers and lets the view model close.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using fmHyperDentWPF.DataBinding;

namespace dorvaVia.Controls
{
    public partial class PartBlankOperationControl : UserControl, fmWPFBase.Interfaces.IDestroyable
    {
        /// <summary>
        /// Separate comparers keep a column and direction per list, so sorting one list leaves the
        /// other unchanged.
        /// </summary>
        private readonly PartBlankItemSortComparer mNotAssignedSorting = new PartBlankItemSortComparer();
        private readonly PartBlankItemSortComparer mPartBlankSorting = new PartBlankItemSortComparer();

        public PartBlankOperationControl()
        {
            InitializeComponent();
            // The view model is created here, so ViewModel is non-null unless DataContext is
            // replaced.
            DataContext = new PartBlankOperationViewModel();
            ViewModel.PropertyChanged += OnPropertyChanged;
            notAssignedLV.SelectionChanged += OnNotAssignedSelectionChanged;
            partBlankLV.SelectionChanged += OnPartBlankSelectionChanged;
            Loaded += new RoutedEventHandler(OnLoaded);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
                ViewModel.OnLoaded();
        }

        public void Unload()
        {
            Destroy();
        }

        public PartBlankOperationViewModel ViewModel
        {
            get
            {
                return DataContext as PartBlankOperationViewModel;
            }
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these two property names touch the lists; other changes are ignored.
            switch (e.PropertyName)
            {
                case "NotAssignedSelectedItems":
                    SetSelectedItems(notAssignedLV, ViewModel.NotAssignedSelectedItems);
                    break;
                case "PartBlankSelectedItems":
                    SetSelectedItems(partBlankLV, ViewModel.PartBlankSelectedItems);
                    break;
            }
        }

        private static void SetSelectedItems(ListBox listBox, System.Collections.Generic.IEnumerable<PartBlankItem> items)
        {
            // Clearing first makes the list match the given items exactly; null leaves it with no
            // selection.
            listBox.SelectedItems.Clear();
            if (items != null)
            {
                foreach (PartBlankItem item in items)
                    listBox.SelectedItems.Add(item);
            }
        }

        private PartBlankItemSortComparer GetSorting(object listView)
        {
            // Any sender other than the not-assigned list gets the part-blank comparer.
            return listView == notAssignedLV ? mNotAssignedSorting : mPartBlankSorting;
        }

        private void OnColumnHeaderClick(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader header = e.OriginalSource as GridViewColumnHeader;
            // Only headers that carry a Tag, used as the column name, can sort.
            if (header == null || header.Tag == null)
                return;

            // a click on the sorted column toggles the direction, on another one sorts it ascending
            PartBlankItemSortComparer sorting = GetSorting(sender);
            // With Name ascending, clicking Name gives descending; clicking it again, or clicking
            // Material, gives ascending. The Tag must be a string or the cast throws.
            sorting.Direction = sorting.Column == (string)header.Tag && sorting.Direction == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
            sorting.Column = (string)header.Tag;
            ApplySorting((ListView)sender);
        }

        private void OnItemsSourceUpdated(object sender, DataTransferEventArgs e)
        {
            ApplySorting((ListView)sender);
        }

        private void ApplySorting(ListView listView)
        {
            ListCollectionView view = CollectionViewSource.GetDefaultView(listView.ItemsSource) as ListCollectionView;
            PartBlankItemSortComparer sorting = GetSorting(listView);
            // Sorting applies only to a ListCollectionView source and only after a column has been
            // chosen; until then the list keeps its source order.
            if (view != null && sorting.Column != null)
                view.CustomSort = sorting;
        }

        private void OnNotAssignedSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skipped while the view model is writing the selection itself, which would otherwise
            // feed the change straight back.
            if (ViewModel != null && !ViewModel.NAObjectSelectionToSelectedItemsActive)
                ViewModel.SynchronizeObjectSelectionTray(notAssignedLV.SelectedItems);
        }

        private void OnPartBlankSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The same guard for the part-blank list, which syncs through a different view model
            // method than the not-assigned list.
            if (ViewModel != null && !ViewModel.PBObjectSelectionToSelectedItemsActive)
                ViewModel.SynchronizeObjectSelection(partBlankLV.SelectedItems);
        }

        #region IDestroyable interface
        /// <summary>
        /// Also reached through Unload.
        /// </summary>
        public void Destroy()
        {
            if (ViewModel != null)
            {
                ViewModel.PropertyChanged -= OnPropertyChanged;
                ViewModel.OnClosing();
            }
            notAssignedLV.SelectionChanged -= OnNotAssignedSelectionChanged;
            partBlankLV.SelectionChanged -= OnPartBlankSelectionChanged;
        }
        #endregion IDestroyable interface
    }
}
