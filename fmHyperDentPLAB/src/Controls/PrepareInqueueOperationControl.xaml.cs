/*
 * Hosts a step-by-step preparation workflow in a WPF user control. It builds a toolbar of toggle
 * buttons from the view model's prepare modes, keeps the checked button and the view model's
 * SelectedPrepareMode in step, and swaps in a matching editing control inside operationGrid for
 * each mode. When no mode is selected, the control falls back to free mode, where
 * SelectionOperationManager picks the hosted control from the current selection. Three fields hold
 * the shared state: mCurrentControl is the hosted element, mIsPrepareModeElementSelected stops
 * button events and view-model changes from feeding back into each other, and mIsFreeModeActive
 * decides whether a removed element is destroyed. Subscriptions made on construction and load are
 * removed in Destroy, which Unload calls.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Automation;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using fmInterfaceBase;
using fmInterfaceBase.Commands;


using fmWPFBase.Interfaces;
using fmWPFBase.Utilities;

using fmUtilities;

using Sylenix.Dental;




using fmHyperDentWPF.Controls;
using fmHyperDentWPF.DataBinding;
using fmHyperDentWPF.Operation;

using fmWPFApp.Commands;
using fmWPFApp.Interaction.WPF;


using fmWPFBase.Controls.UserControls;

namespace dorvaVia.Controls
{
    /// <summary>
    /// Interaction logic for PrepareInqueueOperationControl.xaml
    /// </summary>
    public partial class PrepareInqueueOperationControl : UserControl, IDestroyable
    {
        #region constructor/destructor

        public PrepareInqueueOperationControl()
        {
            InitializeComponent();

            // The control creates and owns its view model; the ViewModel property only casts
            // DataContext back, so replacing DataContext elsewhere would make ViewModel null.
            DataContext = new PrepareOperationViewModel();
            ViewModel.StartWithAutomaticWizard = true;

            Loaded += OnLoaded;

            // The main window's size feeds the height of the selection backdrop (see
            // UpdateSelBackGrid); with no main window this subscription is skipped.
            var mainWnd = Globals.GetInstance().GetMainAppWindow();
            if (mainWnd != null)
            {
                mainWnd.SizeChanged += OnMainWnd_SizeChanged;
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Runs once: the handler detaches itself, so a later Loaded event after re-attaching
            // to the visual tree does not rebuild the toolbar or subscribe a second time.
            Loaded -= OnLoaded;

            if (ViewModel != null)
            {
                // Subscribing before ViewModel.OnLoaded lets this control react to property
                // changes that the view model raises while it loads.
                ViewModel.PropertyChanged += OnPropertyChanged;
                ViewModel.OnLoaded();

                // In the load-part workflow the close button is restyled as an apply-style
                // "continue" action instead of a plain close.
                if (ViewModel.IsLoadPartWorkflow)
                {
                    closeButton.Style = TryFindResource("ApplyButtonStyle") as Style;
                    closeText.Text = MultiLanguageUtil.TranslateStringID("...", "Continue to blank");
                }
                else 
                {
                    closeButton.Style = TryFindResource("ButtonStyle") as Style;
                    closeText.Text = MultiLanguageUtil.TranslateStringID("General_Close", "Close");
                }
            }

            // Built after ViewModel.OnLoaded so the toolbar reflects the prepare modes as they
            // stand after loading.
            InitializeModeToolbars();

            ViewModel?.OnLoadedPost();

            string modeKey = ViewModel?.SelectedPrepareMode?.ModeKey ?? string.Empty;
            // No mode selected after loading means free mode, where the hosted control follows the
            // selection.
            if (string.IsNullOrEmpty(modeKey))
            {
                OnFreeModeActive();
            }

            // PartTypeUserDecisionEvent is accessed on the type, so it is a static event that
            // keeps this instance reachable until Destroy removes the handler.
            PartTypeControl.PartTypeUserDecisionEvent += OnPartTypeUserDecision;

            AppNavigations.Instance.RegisterKeyDown(AppKeyDown);
            
            // Focusing and activating the main window lets key presses, Escape included, reach the
            // handler registered just above.
            Window mainWindow = Globals.GetInstance().GetMainAppWindow();
            if (mainWindow != null)
            {
                mainWindow.Focus();
                mainWindow.Activate();
            }
        }

        public void Unload()
        {
            Destroy();
        }

        #endregion

        #region properties

        public PrepareOperationViewModel ViewModel => (DataContext as PrepareOperationViewModel);

        #endregion

        #region interface

        /// <summary>
        /// Drops the handlers of the old buttons before clearing them, so discarded buttons cannot
        /// call back into this control, then adds one button per non-null mode in the view model's
        /// order.
        /// </summary>
        private void InitializeModeToolbars()
        {
            foreach (var modeButton in GetModeButtons())
            {
                if (modeButton == null)
                    continue;

                modeButton.Checked -= OnModeChoiceChecked;
                modeButton.Unchecked -= OnModeChoiceChecked;
            }

            toolbarStackPanel.Children.Clear();

            var prepareModes = ViewModel.PrepareModes;
            if (prepareModes != null && prepareModes.Count > 0)
            {
                foreach (var mode in prepareModes)
                {
                    if (mode == null)
                        continue;

                    InsertModeButton(mode);
                }
            }
        }

        /// <summary>
        /// SelectedPrepareMode and PrepareModes drive the toolbar and the hosted control; the label
        /// and item properties only update tooltips and the next-button text.
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            string propertyName = e.PropertyName;
            if (propertyName == "SelectedPrepareMode")
            {
                // Buttons are synced first, under the reentrancy flag, so their Checked and
                // Unchecked events do not write the selection back before the hosted control is
                // swapped.
                SynchronizeSelectedPrepareModeToCarousel();

                OnSelectedPrepareModeChanged();
            }
            else if (propertyName == "PrepareModes")
            {
                // The checked button's key is remembered across the rebuild. Example: with
                // "prepLine" checked, the new "prepLine" button is checked again, and its Checked
                // event sets SelectedPrepareMode to the mode with that key in the new list.
                string checkKey = string.Empty;

                foreach (var modeButton in GetModeButtons())
                {
                    if (modeButton == null)
                        continue;

                    if (!modeButton.IsChecked.HasValue)
                        continue;
                    if (modeButton.IsChecked.Value == false)
                        continue;

                    checkKey = modeButton.ModeKey;
                    break;
                }

                InitializeModeToolbars();
                if (!string.IsNullOrEmpty(checkKey))
                {
                    foreach (var modeButton in GetModeButtons())
                    {
                        if (modeButton == null)
                            continue;
                        if (modeButton.ModeKey != checkKey)
                            continue;

                        modeButton.IsChecked = true;
                        break;
                    }
                }
            }
            else if (propertyName == "PreviousPrepareModeLabel")
            {
                prevModeButton.ToolTip = ViewModel.PreviousPrepareModeLabel;
            }
            else if (propertyName == "NextPrepareModeLabel")
            {
                nextModeButton.ToolTip = ViewModel.NextPrepareModeLabel;
            }
            else if (propertyName == "NextPrepareModeItem")
            {
                string nextMode = ViewModel?.NextPrepareModeItem?.ModeKey ?? String.Empty;
                // "checkOK" is the final step: the next button takes that item's label, and
                // cancelling the wizard is hidden.
                if (!string.IsNullOrEmpty(nextMode) && nextMode == "checkOK")
                {
                    string label = ViewModel?.NextPrepareModeItem != null ? ViewModel.NextPrepareModeItem.Label : MultiLanguageUtil.TranslateStringID("...", "Complete wizard");
                    nextModeButtonTextBlock.Text = label;

                    cancelWizardButton.Visibility = Visibility.Collapsed;
                }
                else 
                {
                    nextModeButtonTextBlock.Text = MultiLanguageUtil.TranslateStringID("Renritro_Prepare_Next", "Next");
                    cancelWizardButton.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Clearing the selection leads, once the view model reports the change, to
        /// OnSelectedPrepareModeChanged with an empty key and so to free mode.
        /// </summary>
        public void SetNoMode()
        {
            if (ViewModel != null)
            {
                ViewModel.SelectedPrepareMode = null;
            }
        }

        private void OnPrevModeClick(object sender, RoutedEventArgs e)
        {
            ViewModel?.ChangeToPreviousPrepareMode();
        }

        private void OnNextModeClick(object sender, RoutedEventArgs e)
        {
            ViewModel?.ChangeToNextPrepareMode();
        }

        private void OnControl_LayoutUpdated(object sender, EventArgs e)
        {
            UpdateSelBackGrid();
        }

        private void OnMainWnd_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateSelBackGrid();
        }

        /// <summary>
        /// Handlers are detached while heights are set and re-attached at the end, because resizing
        /// the grids raises LayoutUpdated, which would re-enter this method.
        /// </summary>
        private void UpdateSelBackGrid()
        {
            if (mCurrentControl != null)
            {
                mCurrentControl.LayoutUpdated -= OnControl_LayoutUpdated;
            }
            Globals.GetInstance().GetMainAppWindow().SizeChanged -= OnMainWnd_SizeChanged;

            double contHeight = mCurrentControl?.DesiredSize.Height ?? 0;
            if (OKGrid.Visibility == Visibility.Visible)
            {
                contHeight += OKGrid.DesiredSize.Height;
            }

            // Example: hosted control 200 high plus a visible OKGrid of 40 gives contHeight 240
            // and height 250. If operRow is 400 high, operationGrid gets 250 and selBackGrid 270;
            // if operRow is 230, they get 230 and 250.
            double height = contHeight + 10;

            // With no hosted control, or one that measures zero height, the backdrop is hidden
            // instead of sized.
            if (mCurrentControl == null || contHeight == 0)
            {
                selBackGrid.Visibility = Visibility.Collapsed;
            }
            else 
            {
                selBackGrid.Visibility = Visibility.Visible;

                if (height < operRow.ActualHeight)
                {
                    operationGrid.Height = contHeight + 10;
                    selBackGrid.Height = height + 20;
                }
                else 
                {
                    operationGrid.Height = operRow.ActualHeight;
                    selBackGrid.Height = operRow.ActualHeight + 20;
                }
            }

            if (mCurrentControl != null)
            {
                mCurrentControl.LayoutUpdated += OnControl_LayoutUpdated;
            }
            Globals.GetInstance().GetMainAppWindow().SizeChanged += OnMainWnd_SizeChanged;
        }

        #endregion

        #region mode choice management

        /// <summary>
        /// Shared by Checked and Unchecked. The flag makes the button changes made below, and any
        /// view-model change they cause, return early instead of recursing.
        /// </summary>
        private void OnModeChoiceChecked(object sender, RoutedEventArgs e)
        {
            if (mIsPrepareModeElementSelected)
                return;

            if (sender == null)
                return;

            try
            {
                mIsPrepareModeElementSelected = true;
                
                ModeChoiceButton modeSender = (sender as ModeChoiceButton);
                if (modeSender != null)
                {
                    if (modeSender.IsChecked.HasValue)
                    {
                        // While the wizard runs, the current step cannot be unchecked: the button
                        // is forced back on, and the re-raised Checked event is ignored because of
                        // the flag.
                        if (modeSender.IsChecked.Value == false && ViewModel.IsWizardEnabled)
                        {
                            modeSender.IsChecked = true;
                            return;
                        }
                    }

                    // Emulates a radio group: every other button is unchecked, and their Unchecked
                    // events are ignored by the flag.
                    foreach (var childButton in GetModeButtons())
                    {
                        if (childButton == null)
                            continue;

                        if (childButton == modeSender)
                            continue;

                        childButton.IsChecked = false;
                    }

                    if (ViewModel != null)
                    {
                        foreach (var mode in ViewModel.PrepareModes)
                        {
                            if (mode == null)
                                continue;

                            if (mode.ModeKey == modeSender.ModeKey)
                            {
                                // An unchecked button clears the selection, which leads to free
                                // mode; this assignment triggers OnPropertyChanged, where the sync
                                // step returns early because the flag is still set, but the hosted
                                // control is still swapped.
                                ViewModel.SelectedPrepareMode = modeSender.IsChecked.HasValue && modeSender.IsChecked.Value ? mode : null;
                                break;
                            }
                        }
                    }
                    
                    return;
                }
            }
            finally
            {
                mIsPrepareModeElementSelected = false;
            }
        }

        #endregion

        #region prepare mode management

        /// <summary>
        /// Checks exactly the button whose key matches the selected mode; a null selection unchecks
        /// every button.
        /// </summary>
        private void SynchronizeSelectedPrepareModeToCarousel()
        {
            if (mIsPrepareModeElementSelected)
                return;

            try
            {
                mIsPrepareModeElementSelected = true;

                foreach (var childButton in GetModeButtons())
                {
                    if (childButton == null)
                        continue;

                    PrepareModeItem prepareModeItem = ViewModel.SelectedPrepareMode;
                    childButton.IsChecked = ((prepareModeItem != null) && (childButton.ModeKey == prepareModeItem.ModeKey));
                }
            }
            finally
            {
                mIsPrepareModeElementSelected = false;
            }
        }

        /// <summary>
        /// Swaps the control in operationGrid to match the selected mode, or switches to free mode
        /// when none is selected.
        /// </summary>
        private void OnSelectedPrepareModeChanged()
        {
            if (operationGrid == null)
                return;

            string modeKey = ViewModel?.SelectedPrepareMode?.ModeKey ?? string.Empty;
            if (!string.IsNullOrEmpty(modeKey))
            {
                // Part type and part properties keep their existing instance when they are already
                // hosted; every other key gets a new control.
                if (modeKey == "partType")
                {
                    if (mCurrentControl is PartTypeControl)
                        return;
                }
                else if (modeKey == "partProps")
                {
                    if (mCurrentControl is PartPropertiesControl)
                        return;
                }
            }

            if (mCurrentControl != null)
            {
                mCurrentControl.LayoutUpdated -= OnControl_LayoutUpdated;
                operationGrid.Children.Remove(mCurrentControl);
            }
            // Detached here and re-attached at the end of the method, so resizing does not run
            // UpdateSelBackGrid against a half-swapped control.
            Globals.GetInstance().GetMainAppWindow().SizeChanged -= OnMainWnd_SizeChanged;

            // Only controls created here are destroyed. A free-mode control comes from
            // SelectionOperationManager and is only removed from the grid.
            if (!mIsFreeModeActive && (mCurrentControl != null))
            {
                Destroyable.DestroyElement(mCurrentControl);
            }

            if (string.IsNullOrEmpty(modeKey))
            {
                OnFreeModeActive();
                return;
            }

            // Leaving free mode stops selection changes from replacing the mode's control.
            mIsFreeModeActive = false;
            if (ViewModel.InitialSelection != null)
            {
                ViewModel.InitialSelection.Changed -= OnFreeModeSelectionChanged;
            }

            FrameworkElement currFreeElem = null;
            {
                if (modeKey == "partType")
                {
                    currFreeElem = new PartTypeControl();
                }
                else if (modeKey == "partProps")
                {
                    currFreeElem = new PartPropertiesControl();
                }
                else if (modeKey == "mainDir")
                {
                    currFreeElem = new MillingDirectionControl();
                }
                else if (modeKey == "occDir")
                {
                    currFreeElem = new OcclusalDirectionControl();
                }
                else if (modeKey == "prepLine")
                {
                    currFreeElem = new PreparationLineControl();
                }
                else if (modeKey == "pontic")
                {
                    currFreeElem = new PonticControl();
                }
                else if (modeKey == "implantInterface")
                {
                    currFreeElem = new ImplantInterface();
                }
                else if (modeKey == "hole")
                {
                    currFreeElem = new HoleControl();
                }
                else if (modeKey == "featureCurve")
                {
                    currFreeElem = new FeatureCurveControl();
                }
                else if (modeKey == "checkOK")
                {
                    ViewModel?.CompleteWizard();
                }
            }

            if (currFreeElem != null)
            {
                currFreeElem.HorizontalAlignment = HorizontalAlignment.Stretch;
                currFreeElem.VerticalAlignment = VerticalAlignment.Stretch;

                operationGrid.Children.Add(currFreeElem);
            }

            mCurrentControl = currFreeElem;
            if (mCurrentControl != null)
            {
                mCurrentControl.LayoutUpdated += OnControl_LayoutUpdated;
            }
            else 
            {
                selBackGrid.Visibility = Visibility.Collapsed;
            }
            Globals.GetInstance().GetMainAppWindow().SizeChanged += OnMainWnd_SizeChanged;
        }

        /// <summary>
        /// Ends running commands, re-enables selection changes, and immediately builds the control
        /// for the current selection. The -= before += keeps exactly one subscription when free
        /// mode is entered repeatedly.
        /// </summary>
        private void OnFreeModeActive()
        {
            CommandHandler.GetInstance()?.EndAllCommands();

            mIsFreeModeActive = true;

            if (ViewModel.InitialSelection != null)
            {
                ViewModel.InitialSelection.DisableChanges = false;
                ViewModel.InitialSelection.EnableSelectionChangedEvent = true;

                ViewModel.InitialSelection.Changed -= OnFreeModeSelectionChanged;
                ViewModel.InitialSelection.Changed += OnFreeModeSelectionChanged;

                OnFreeModeSelectionChanged(ViewModel.InitialSelection);
            }
        }

        private void OnFreeModeSelectionChanged(object pSender)
        {
            if (operationGrid == null)
                return;

            if (mCurrentControl != null)
            {
                mCurrentControl.LayoutUpdated -= OnControl_LayoutUpdated;
                operationGrid.Children.Remove(mCurrentControl);
            }

            // In free mode the flag is already true, so the previous selection-driven control is
            // removed but not destroyed.
            if (!mIsFreeModeActive && (mCurrentControl != null))
            {
                Destroyable.DestroyElement(mCurrentControl);
            }

            object[] selObjects = ViewModel.InitialSelection.GetObjects();

            // A null selection array is passed as an empty list, so the manager always receives a
            // list.
            FrameworkElement currFreeElem = SelectionOperationManager.Instance?.GetSelectionPrepareControl(ViewModel?.InitialModel, selObjects != null ? new List<object>(selObjects) : new List<object>(0));
            mCurrentControl = currFreeElem;

            if (currFreeElem != null)
            {
                currFreeElem.HorizontalAlignment = HorizontalAlignment.Stretch;
                currFreeElem.VerticalAlignment = VerticalAlignment.Stretch;

                operationGrid.Children.Add(currFreeElem);
                // IsFreeModeSelected tells the view model whether a control for the selection is
                // currently hosted.
                ViewModel.IsFreeModeSelected = true;

                currFreeElem.LayoutUpdated += OnControl_LayoutUpdated;
            }
            else 
            {
                ViewModel.IsFreeModeSelected = false;

                selBackGrid.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Choosing a part type advances the wizard by one step; a null choice is ignored.
        /// </summary>
        private void OnPartTypeUserDecision(PartTypeItem pType)
        {
            if (pType == null)
                return;

            ViewModel?.ChangeToNextPrepareMode();
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            // As with mode switches, the grid's content is destroyed only when it came from a mode
            // and not from free mode.
            if ((operationGrid != null) && !mIsFreeModeActive)
            {
                Destroyable.DestroyElement(operationGrid);
            }

            ViewModel?.OnClose();
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            if ((operationGrid != null) && !mIsFreeModeActive)
            {
                Destroyable.DestroyElement(operationGrid);
            }

            ViewModel?.OnCancel();
        }

        #endregion

        #region key shot

        /// <summary>
        /// Escape with a mode selected confirms that step through Execute_OK; with no mode selected
        /// it cancels like the cancel button. Other keys and already handled events pass through.
        /// </summary>
        private void AppKeyDown(KeyEventArgs e)
        {
            if (e.Handled)
                return;

            if (e.Key == Key.Escape)
            {
                if (ViewModel?.SelectedPrepareMode != null)
                {
                    ViewModel?.Execute_OK();

                    e.Handled = true;

                    return;
                }
                else 
                {
                    if ((operationGrid != null) && !mIsFreeModeActive)
                    {
                        Destroyable.DestroyElement(operationGrid);
                    }

                    if (ViewModel != null)
                    {
                        ViewModel?.OnCancel();

                        e.Handled = true;
                    }
                }
            }
        }

        #endregion

        #region buttons management

        /// <summary>
        /// Each mode becomes a 64-wide vertical panel holding a 60x60 icon toggle and a wrapped
        /// label capped at 42 high. GetModeButtons depends on this exact nesting to find the
        /// buttons.
        /// </summary>
        private void InsertModeButton(PrepareModeItem item)
        {
            StackPanel panel = new StackPanel();
            {
                panel.Orientation = Orientation.Vertical;
                panel.Width = 64;
                panel.Margin = new Thickness(5f, 5f, 5f, 8f);

                ModeChoiceButton modeChoiceButton = new ModeChoiceButton();
                {
                    modeChoiceButton.ModeKey = item.ModeKey;
                    modeChoiceButton.IsToggable = true;
                    modeChoiceButton.ItemWidth = 60;
                    modeChoiceButton.ItemHeight = 60;                                       
                    modeChoiceButton.VerticalAlignment = VerticalAlignment.Top;
                    modeChoiceButton.ImageVisible = true;
                    modeChoiceButton.LabelVisible = false;
                    modeChoiceButton.ImageSrc = item.ImageSrc;
                    modeChoiceButton.ToolTipLabel = item.Label;
                    modeChoiceButton.IsFrameColoredStyle = true;
                    modeChoiceButton.Margin = new Thickness(0);

                    // Both events go to one handler so that both checking and unchecking update
                    // the view model's selection.
                    modeChoiceButton.Checked += OnModeChoiceChecked;
                    modeChoiceButton.Unchecked += OnModeChoiceChecked;

                    panel.Children.Add(modeChoiceButton);
                }

                TextBlock textBlock = new TextBlock();
                {
                    textBlock.Style = FindResource("TextBlockLabelStyle") as Style;
                    textBlock.Margin = new Thickness(0);
                    textBlock.TextAlignment = TextAlignment.Center;
                    textBlock.TextWrapping = TextWrapping.Wrap;
                    textBlock.Text = item.Label;
                    textBlock.MaxHeight = 42;

                    panel.Children.Add(textBlock);
                }

                toolbarStackPanel.Children.Add(panel);
            }
        }

        /// <summary>
        /// Returns a new list, so callers can change IsChecked or rebuild the toolbar while
        /// iterating. Only ModeChoiceButtons that are direct children of the toolbar's StackPanels
        /// are found.
        /// </summary>
        private List<ModeChoiceButton> GetModeButtons()
        {
            List<ModeChoiceButton> modeButtons = new List<ModeChoiceButton>(toolbarStackPanel.Children.Count);

            foreach (var child in toolbarStackPanel.Children)
            {
                {
                    StackPanel panel = child as StackPanel;
                    if (panel != null)
                    {
                        foreach (var up in panel.Children)
                        {
                            {
                                ModeChoiceButton button = up as ModeChoiceButton;
                                if (button != null)
                                {
                                    modeButtons.Add(button);
                                }
                            }
                        }
                    }
                }
            }

            return modeButtons;
        }

        #endregion
   
        #region destruction

        /// <summary>
        /// Undoes the subscriptions made in the constructor, OnLoaded, the mode switches and free
        /// mode, clears both panels, and finally lets the view model close.
        /// </summary>
        public void Destroy()
        {
            Loaded -= OnLoaded;

            AppNavigations.Instance.DeregisterKeyDown(AppKeyDown);

            PartTypeControl.PartTypeUserDecisionEvent -= OnPartTypeUserDecision;

            if (mCurrentControl != null)
            {
                mCurrentControl.LayoutUpdated -= OnControl_LayoutUpdated;
            }
            
            Window mainAppWindow = Globals.GetInstance().GetMainAppWindow();
            if (mainAppWindow != null)
            {
                mainAppWindow.SizeChanged -= OnMainWnd_SizeChanged;
            }

            foreach (var modeButton in GetModeButtons())
            {
                if (modeButton == null)
                    continue;

                modeButton.Checked -= OnModeChoiceChecked;
                modeButton.Unchecked -= OnModeChoiceChecked;
            }

            toolbarStackPanel?.Children?.Clear();
            operationGrid?.Children?.Clear();

            if (ViewModel.InitialSelection != null)
            {
                ViewModel.InitialSelection.Changed -= OnFreeModeSelectionChanged;
            }

            if (ViewModel != null)
            {
                ViewModel.PropertyChanged -= OnPropertyChanged;

                ViewModel.OnClosing();
            }
        }

        #endregion

        #region members

        /// <summary>
        /// Reentrancy flag set while button states or the selected mode are being changed from this
        /// control.
        /// </summary>
        private bool mIsPrepareModeElementSelected = false;

        /// <summary>
        /// Element currently hosted in operationGrid, or null when the step shows nothing.
        /// </summary>
        private FrameworkElement mCurrentControl = null;

        /// <summary>
        /// True while the hosted control follows the selection rather than a prepare mode. Elements
        /// hosted in this state are not destroyed when removed.
        /// </summary>
        private bool mIsFreeModeActive = false;

        #endregion
    }
}
