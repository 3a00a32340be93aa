/*
 * Toggle-button tile that takes a PrepareModeItem as its DataContext and tells that item to swap
 * its image each time the check state flips. Unless CanUntoggleItself is set, a click can never
 * leave the tile unchecked, so it acts as one choice in a group.
 */
using fmHyperDentWPF.DataBinding;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace dorvaVia.Controls.Prepare
{
    /// <summary>
    /// Interaction logic for PrepareModeTile.xaml
    /// </summary>
    public partial class PrepareModeTile : ToggleButton
    {
        public PrepareModeTile(PrepareModeItem prepareModeItem)
        {
            InitializeComponent();

            if (prepareModeItem != null)
            {
                this.DataContext = prepareModeItem;
            }
            SetDefaultStyle("PrepareModeTileStyle");

            this.Checked += OnCheckedChanged;
            this.Unchecked += OnCheckedChanged;
        }

        protected void SetDefaultStyle(string styleKey)
        {
            try
            {
                // TryFindResource returns null for a missing key, so an unknown styleKey leaves
                // the tile with no explicit Style.
                Style = TryFindResource(styleKey) as Style;
            }
            catch (Exception)
            {
                Style = null;
            }
        }

        private void OnCheckedChanged(object sender, RoutedEventArgs e)
        {
            ViewModel?.UpdateToggledImage(this.IsChecked == true);
        }

        public PrepareModeItem ViewModel
        {
            get
            {
                return this.DataContext as PrepareModeItem;
            }
        }

        private bool mCanUntoggleItself = false;
        public bool CanUntoggleItself
        {
            get
            {
                return mCanUntoggleItself;
            }
            set
            {
                mCanUntoggleItself = value;
            }
        }

        protected override void OnClick()
        {
            base.OnClick();
            if (!CanUntoggleItself)
            {
                // base.OnClick has already flipped the state, so a checked tile clicked again is
                // unchecked here and is set back. OnCheckedChanged therefore runs twice, first
                // with false and then with true.
                if (IsChecked != null && !IsChecked.Value)
                {
                    IsChecked = true;
                }
            }
        }
    }
}
