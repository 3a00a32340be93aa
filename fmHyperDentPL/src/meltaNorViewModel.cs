/*
 * Keeps the layout state of the main window's control bar, namely its width and whether it is
 * expanded, and raises PropertyChanged so bound views follow. Width values outside the allowed
 * range are dropped rather than clamped.
 */
using System.ComponentModel;

namespace meltaNor
{
    public class meltaNorViewModel : INotifyPropertyChanged
    {
        #region control bar size
        /// <summary>
        /// This is the default width and also the minimum, since ControlBarMinSize returns it.
        /// </summary>
        public const double ControlBarSizeDefault = 390;
        double mControlBarSize = ControlBarSizeDefault;

        public meltaNorViewModel()
        {
        }

        public void OnClosing()
        {
        }

        /// <summary>
        /// size of control bar with keyboard and calculation controls 
        /// </summary>
        public double ControlBarSize
        {
            get { return mControlBarSize; }

            set
            {
                // Out-of-range values are ignored: setting 300 or 1000 leaves the width as it was,
                // while 500 is stored and announced.
                if (value < ControlBarMinSize)
                {
                    return;
                }

                if (value > ControlBarMaxSize)
                {
                    return;
                }

                if (mControlBarSize != value)
                {
                    mControlBarSize = value;
                    NotifyPropertyChanged("ControlBarSize");
                }
            }
        }

        /// <summary>
        /// Returns the same stored width as the ControlBarSize getter.
        /// </summary>
        public double GetUserControlBarSize()
        {
            return mControlBarSize;
        }
        #endregion

        #region shrink expand ControlBar (Left)
        public double ControlBarMinSize => ControlBarSizeDefault;
        public double ControlBarMaxSize => 975;

        /// <summary>
        /// The bar starts expanded.
        /// </summary>
        bool mControlBarExpanded = true;

        public bool ControlBarExpanded
        {
            get { return mControlBarExpanded; }
            set
            {
                if (mControlBarExpanded != value)
                {
                    mControlBarExpanded = value;

                    NotifyPropertyChanged("ControlBarExpanded");
                }
            }
        }

        public void ToggleControlBarExpander()
        {
            ControlBarExpanded = !ControlBarExpanded;
        }
        #endregion

        #region view and panel sizes for touch screens
        public void HandleTouchManipulation(bool enableTouchManipulation)
        {
            // The flag is not read; this only re-raises the width notification so bindings read
            // ControlBarSize again.
            NotifyPropertyChanged("ControlBarSize");
        }
        #endregion

        #region INotifyPropertyChanged implementation
        public event PropertyChangedEventHandler PropertyChanged;

        void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
