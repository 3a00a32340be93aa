/*
 * Holds control bar layout state for a WPF view and raises PropertyChanged for its bindings. It
 * also keeps the current 3D scene's resize offsets in step with the bar. ControlPanelSizeMode
 * picks the reported width: in Default the user width in mControlBarSize applies, while the other
 * modes use fixed sizes. Any change of mode, width, expansion or alignment runs
 * OnControlBarFocusChanged, which offsets the scene on the bar's side. If the scene is not ready,
 * it waits for SceneReady and retries. OnLoaded must be called to hook the control events.
 */
using System.ComponentModel;
using System.Windows;
using Sylenix.AppBase;
using Sylenix.Dental;
using Sylenix.Graphics;
using fmHyperDentWPF.AppLogic;
using fmHyperDentWPF.Controls;
using fmInterfaceBase.Interaction.Graphics;
using fmInterfaceBase.Windows.Dialogs;
using fmWPFApp;
using InfoBox;
using Sylenix.Utils;

namespace dorvaVia
{
    public partial class DorvaViaViewModel : INotifyPropertyChanged
    {
        #region control bar size
        /// <summary>
        /// Selects which width ControlBarSize reports; only Default lets the stored user width take
        /// effect.
        /// </summary>
        ControlBarMode mControlPanelSizeMode;
        public const double ControlBarSizeDefault = 390;
        /// <summary>
        /// User width, kept while another mode is active so it comes back when the mode returns to
        /// Default; starts at 390.
        /// </summary>
        double mControlBarSize = ControlBarSizeDefault;

        public DorvaViaViewModel()
        {
            ModelViewHandler.Instance.ModelViewChangedEvent += OnModelViewChanged;
        }

        public void OnLoaded()
        {
            // These are events on the control types; each call of OnLoaded adds another
            // subscription.
            CalculationControl.CalcMessagesExpanded += OnCalcMessagesExpanded;
            EnvironmentSelectionControl.EnvironmentSelectionLoaded += OnToolbarSelectionLoaded;
            PartSelectionControl.PartSelectionLoaded += OnToolbarSelectionLoaded;
        }

        public ControlBarMode ControlPanelSizeMode
        {
            get { return mControlPanelSizeMode; }

            set
            {
                if (mControlPanelSizeMode != value)
                {
                    mControlPanelSizeMode = value;
                    // Both are notified because both derive from the mode, e.g. switching to
                    // Toolbars makes ControlBarSize 290 and ControlBarShown false.
                    NotifyPropertyChanged("ControlBarSize");
                    NotifyPropertyChanged("ControlBarShown");
                    OnControlBarFocusChanged();
                }
            }
        }
        
        /// <summary>
        /// Control bar is shown only when width is set in ControlPanelSizeMode.Default
        /// </summary>
        public bool ControlBarShown => ControlPanelSizeMode == ControlBarMode.Default;

        /// <summary>
        /// size of control bar with keyboard and calculation controls 
        /// </summary>
        public double ControlBarSize
        {
            get
            {
                // Default breaks out to the stored user width; Toolbars returns 290 and
                // CalculationMessages 975, whatever mControlBarSize holds.
                switch (ControlPanelSizeMode)
                {
                    case ControlBarMode.Default:
                        break;
                    case ControlBarMode.Toolbars:
                        return ControlBarToolsSmallSize;
                    case ControlBarMode.CalculationMessages:
                        return ControlBarMaxSize;
                }

                return mControlBarSize;
            }

            set
            {
                // Writes are ignored outside Default, so the stored user width is not changed
                // while a fixed width is shown.
                if (ControlPanelSizeMode != ControlBarMode.Default)
                {
                    return;
                }

                // Out-of-range values are dropped, not clamped: with bounds 390 to 975, setting
                // 1000 leaves the width unchanged and raises no notification.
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

                    OnControlBarFocusChanged();
                }
            }
        }


        /// <summary>
        /// Computes the same offsets OnControlBarFocusChanged applies, but only hands them back to
        /// the caller.
        /// </summary>
        void OnGetFocusOffset(out int widthFocusBeginOffset, out int heightFocusBeginOffset, out int widthFocusEndOffset, out int heightFocusEndOffset)
        {
            widthFocusBeginOffset = 0;
            heightFocusBeginOffset = 0;
            widthFocusEndOffset = 0;
            heightFocusEndOffset = 0;

            if (ControlBarExpanded)
            {
                if (Globals.GetInstance().OperationAlignment == ControlAlignment.HORIZONTAL_LEFT)
                    widthFocusBeginOffset = (int)ControlBarSize;
                else
                    widthFocusEndOffset = (int)ControlBarSize;
            }
        }


        void OnControlBarFocusChanged()
        {
            // With no current scene view or controller, modelControl is null and neither branch
            // below runs.
            IController modelControl = ModelViewHandler.Instance.CurrentSceneView?.ModelView.Controller;

            ModelScene3d currentScene = modelControl?.Scene as ModelScene3d;
            if (currentScene != null)
            {
                // Removed before the offsets are applied, so a pending retry from an earlier call
                // does not fire again.
                modelControl.SceneReady -= OnSceneReady;

                int widthFocusBeginOffset = 0;
                int heightFocusBeginOffset = 0;
                int widthFocusEndOffset = 0;
                int heightFocusEndOffset = 0;

                // Example: expanded and left-aligned with width 390 gives a begin width offset of
                // 390 and all others 0; collapsed gives all zeros. Height offsets stay 0.
                if (ControlBarExpanded)
                {
                    if (Globals.GetInstance().OperationAlignment == ControlAlignment.HORIZONTAL_LEFT)
                    {
                        widthFocusBeginOffset = (int)ControlBarSize;
                    }
                    else
                    {
                        widthFocusEndOffset = (int)ControlBarSize;
                    }
                }

                currentScene.ResizeOffset(
                    widthBeginOffset: widthFocusBeginOffset, 
                    heightBeginOffset: heightFocusBeginOffset, 
                    widthEndOffset: widthFocusEndOffset, 
                    heightEndOffset: heightFocusEndOffset);
            }
            else if (modelControl != null)
            {
                // The scene is not a ModelScene3d yet, so the computation is repeated when
                // SceneReady fires.
                modelControl.SceneReady += OnSceneReady;
            }
        }

        void OnSceneReady()
        {
            OnControlBarFocusChanged();
        }

        public void ReactOnOperationAlignment()
        {
            OnControlBarFocusChanged();
        }

        public double GetUserControlBarSize()
        {
            // Returns the stored user width even when a mode makes ControlBarSize report a fixed
            // size.
            return mControlBarSize;
        }
        #endregion

        #region shrink expand ControlBar (Left)
        /// <summary>
        /// The minimum equals the default width of 390, so the user width can only grow from its
        /// default.
        /// </summary>
        public double ControlBarMinSize => ControlBarSizeDefault;
        public double ControlBarMaxSize => 975;

        public double ControlBarToolsSmallSize => 290;

        /// <summary>
        /// Starts expanded, so the first offset update shifts the scene by the bar width.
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

                    OnControlBarFocusChanged();
                }
            }
        }

        public void ToggleControlBarExpander()
        {
            ControlBarExpanded = !ControlBarExpanded;
        }
        #endregion

        #region calculation messages expanded / collapsed
        void OnCalcMessagesExpanded(object sender, bool isExpanded)
        {
            // Expanding the messages switches to the 975 width; collapsing returns to Default and
            // the stored user width.
            ControlPanelSizeMode = isExpanded ? ControlBarMode.CalculationMessages : ControlBarMode.Default;
        }
        #endregion

        #region display additional functions

        public void OnShowAdditionalFunctionsChanged(object sender, bool additionalFunctions)
        {
            // Only tells bindings to re-read the width; the flag itself is not stored.
            NotifyPropertyChanged("ControlBarSize");
        }

        #endregion

        #region environment and part selection
        void OnToolbarSelectionLoaded(object sender, bool loaded)
        {
        }
        #endregion

        #region view and panel sizes for touch screens

        public double ViewsSplitterSize
        {
            get
            {
                var appGlobals = AppGlobals.Instance();
                if (appGlobals != null)
                {
                    // A missing setting casts to null and counts as false; a stored value that is
                    // not a bool makes the cast throw.
                    if ((bool?) appGlobals.GetValue("enableTouchManipulation") ?? false)
                    {
                        return 20;
                    }
                }

                // Touch on: 20, otherwise 5.
                return 5;
            }
        }

        public double ExpanderThumbWidth
        {
            get
            {
                var appGlobals = AppGlobals.Instance();
                if (appGlobals != null)
                {
                    if ((bool?) appGlobals.GetValue("enableTouchManipulation") ?? false)
                    {
                        return 20;
                    }
                }

                return 12;
            }
        }

        public double ExpanderThumbHeight
        {
            get
            {
                var appGlobals = AppGlobals.Instance();
                if (appGlobals != null)
                {
                    if ((bool?) appGlobals.GetValue("enableTouchManipulation") ?? false)
                    {
                        return 48;
                    }
                }

                return 32;
            }
        }

        /// <summary>
        /// Only raises notifications; the three getters re-read enableTouchManipulation from
        /// AppGlobals, so the setting must be stored there before this call.
        /// </summary>
        public void HandleTouchManipulation(bool enableTouchManipulation)
        {
            NotifyPropertyChanged("ViewsSplitterSize");
            NotifyPropertyChanged("ExpanderThumbWidth");
            NotifyPropertyChanged("ExpanderThumbHeight");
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
