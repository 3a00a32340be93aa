/*
 * Toggle tile for a prepare mode, whose PrepareModeItem serves as both DataContext and view model.
 * Every change to its check state tells the item to swap its image. When CanUntoggleItself is
 * false, a click cannot leave the tile unchecked, so it acts like a radio choice.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using fmHyperDentWPF.DataBinding;

namespace meltaNor.Controls.Prepare
{
    public partial class PrepareModeTile : ToggleButton
    {
        #region fields

        private bool                  mCanUntoggleItself;

        #endregion

        #region ctors

        public PrepareModeTile(PrepareModeItem prepareModeItem)
        {
            InitializeComponent();
            if (prepareModeItem != null)
            {
                DataContext = prepareModeItem;
            }
            // If the style resource is missing or the lookup throws, Style is set to null and the
            // default ToggleButton look applies.
            SetDefaultStyle("PrepareModeTileStyle");
            Checked += OnCheckedChanged;
            Unchecked += OnCheckedChanged;
        }

        #endregion

        #region methods

        protected void SetDefaultStyle(string styleKey)
        {
            try
            {
                Style = TryFindResource(styleKey) as Style;
            }
            catch(Exception)
            {
                Style = null;
            }
        }

        private void OnCheckedChanged(object sender, RoutedEventArgs e)
        {
            if(ViewModel != null)
            {
                // A null IsChecked counts as unchecked.
                ViewModel.UpdateToggledImage(IsChecked.HasValue && IsChecked.Value);
            }
        }

        #endregion

        #region props

        public PrepareModeItem ViewModel
        {
            get
            {
                return DataContext as PrepareModeItem;
            }
        }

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

        #endregion

        /// <summary>
        /// base.OnClick toggles the state first. A click that unchecked the tile is reversed here,
        /// so Unchecked and then Checked fire and the image ends up toggled.
        /// </summary>
        protected override void OnClick(){
            base.OnClick();
            if (!CanUntoggleItself){
                if (!IsChecked.Value){
                    IsChecked = true;
                }
            }
        }
    }
}
