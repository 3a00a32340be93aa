using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using fmHyperDentWPF.DataBinding;

namespace dorvaVia.Controls
{
    public partial class PartBlankOperationControl : UserControl, fmWPFBase.Interfaces.IDestroyable
    {
        public PartBlankOperationControl()
        {
            InitializeComponent();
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
            listBox.SelectedItems.Clear();
            if (items != null)
            {
                foreach (PartBlankItem item in items)
                    listBox.SelectedItems.Add(item);
            }
        }

        private void OnNotAssignedSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ViewModel != null && !ViewModel.NAObjectSelectionToSelectedItemsActive)
                ViewModel.SynchronizeObjectSelectionTray(notAssignedLV.SelectedItems);
        }

        private void OnPartBlankSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ViewModel != null && !ViewModel.PBObjectSelectionToSelectedItemsActive)
                ViewModel.SynchronizeObjectSelection(partBlankLV.SelectedItems);
        }

        #region IDestroyable interface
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
