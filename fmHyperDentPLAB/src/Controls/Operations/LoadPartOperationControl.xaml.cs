/*
 * Drives the panel for loading queued parts into blanks and orders part-in-blank items by the slot
 * layout of a fixture. The control builds its own view model and wires itself to a nested queue
 * control, so any selection change there refreshes the button state and the wizard step. Parts
 * dropped on the 3D load view, blanks picked in the queue, and button clicks all pass the selected
 * parts to the LoadObjectHandler singleton, which loads them into a blank or suggests a new one.
 * Subscriptions to global singletons are made in OnLoaded and removed in OnUnloaded, while Destroy
 * also removes the handlers added in the constructor and closes the view model.
 */
using dorvaVia.Companion;
using fmHyperDentWPF.AppLogic;
using fmHyperDentWPF.Controls;
using fmHyperDentWPF.DataBinding;
using Sylenix.Dental;
using InfoBox;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using fmWPFApp.Interaction.WPF;
using Point = fmInterfaceBase.Interaction.Point;
using DragEventArgs = fmInterfaceBase.Interaction.Events.DragEventArgs;
using System.Windows;
using System.Windows.Controls;

namespace dorvaVia.Controls
{
    /// <summary>
    /// Orders PartBlankItem objects by the position their slot index maps to in the fixture layout,
    /// and then by PartInBlankIdx. As a side effect it marks each compared item that sits in the
    /// highest position as the last slot.
    /// </summary>
    public class PartItemSortComparer : IComparer
    {
        /// <summary>
        /// Highest value in mPosOrder; stays 0 when the table is empty.
        /// </summary>
        private int mMaxPos;
        /// <summary>
        /// Indexed by slot index; each value is the display position of that slot.
        /// </summary>
        private List<int> mPosOrder = new List<int>();

        /// <summary>
        /// A null fixture leaves the table empty, so every slot maps to position 0, equal to
        /// mMaxPos, and each compared item is marked as last slot.
        /// </summary>
        public PartItemSortComparer(FixtureType fixType)
        {
            InitFixtureDependencies(fixType);
        }

        /// <summary>
        /// Nulls sort before non-null values, and the same reference compares equal without a cast.
        /// </summary>
        public int Compare(object x, object y)
        {
            if (x == null && y == null)
                return 0;
            if (x == null && y != null)
                return -1;

            if (x != null && y == null)
                return 1;

            if (x == y)
                return 0;

            // An explicit cast, so an argument of any other type throws InvalidCastException.
            PartBlankItem vx = (PartBlankItem) x;
            PartBlankItem vy = (PartBlankItem) y;

            if (vx == null && vy == null)
                return 0;
            if (vx == null && vy != null)
                return -1;
            if (vx != null && vy == null)
                return 1;

            // A slot index past the end of the table maps to position 0. Example: rows [[3,1],[2]]
            // give table [3,1,2] and mMaxPos 3. Slot 1 maps to 1, slot 2 to 2 and slot 0 to 3, so
            // slot 0 sorts last and gets IsLastSlot.
            int tmp1 = vx.SlotIdx < mPosOrder.Count ? mPosOrder[(int) vx.SlotIdx] : 0;
            int tmp2 = vy.SlotIdx < mPosOrder.Count ? mPosOrder[(int) vy.SlotIdx] : 0;

            // IsLastSlot is only ever set to true here and never cleared. An item is marked only
            // if a sort actually compares it.
            if (tmp1 == mMaxPos)
                vx.IsLastSlot = true;
            if (tmp2 == mMaxPos)
                vy.IsLastSlot = true;

            // Items in the same position keep ascending PartInBlankIdx order; equal indices
            // compare as 0.
            if (tmp1 == tmp2)
            {
                if (vx.PartInBlankIdx == vy.PartInBlankIdx)
                    return 0;
                if (vx.PartInBlankIdx <= vy.PartInBlankIdx)
                    return -1;
                return 1;
            }
            if (tmp1 <= tmp2)
                return -1;

            return 1;
        }

        /// <summary>
        /// Fills mPosOrder and mMaxPos once, from the constructor.
        /// </summary>
        private void InitFixtureDependencies(FixtureType fixtureType)
        {
            if (fixtureType == null)
                return;

            FixtureTypeViewInfo fixtureViewInfo = FixtureTypeViewInfo.GetFromFixtureType(fixtureType);

            // With no view info the mapping is 1-based and in order: NrOfSlots 4 gives [1,2,3,4]
            // and mMaxPos 4.
            if (fixtureViewInfo == null)
            {
                for (uint ii = 0; ii < fixtureType.NrOfSlots; ii++)
                {
                    mPosOrder.Add((int)ii + 1);
                }
            }
            else
            {
                // Rows are flattened in row order and null rows are skipped. A null Rows list
                // leaves the table empty.
                if (fixtureViewInfo.Rows != null)
                {
                    foreach (List<int> elem in fixtureViewInfo.Rows)
                    {
                        if (elem == null)
                            continue;

                        foreach (int posElem in elem)
                        {
                            mPosOrder.Add(posElem);
                        }
                    }
                }
            }

            foreach (int item in mPosOrder)
                mMaxPos = Math.Max(mMaxPos, item);
        }
    }

    /// <summary>
    /// Interaction logic for LoadPartOperationControl.xaml
    /// </summary>
    public partial class LoadPartOperationControl : System.Windows.Controls.UserControl, fmWPFBase.Interfaces.IDestroyable
    {
        /// <summary>
        /// The view model created here and the queue control's events stay subscribed until Destroy
        /// runs. Unloading alone does not remove them.
        /// </summary>
        public LoadPartOperationControl()
        {
            InitializeComponent();

            this.DataContext = new LoadPartOperationViewModel();

            // OnLoadedFirst is a one-shot for recording setup; OnLoaded runs on every load.
            Loaded += OnLoadedFirst;
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;

            ViewModel.PropertyChanged += OnPropertyChanged;

            partInqueueControl.ViewModel.PropertyChanged += OnInqueueViewModelPropertyChanged;
            partInqueueControl.ViewModel.PartCmdTypeFired += OnPartCmdTypeFired;
            partInqueueControl.ViewModel.PartInBlankTypeFired += OnPartInBlankTypeFired;
        }

        private void OnLoadedFirst(object sender, RoutedEventArgs e)
        {
            // Removing itself here means recordings are set up only once, even when the control is
            // loaded again.
            Loaded -= OnLoadedFirst;

            InitUserActionRecordings();
        }

        /// <summary>
        /// Pairs with OnUnloaded: every subscription to a global singleton made here is removed
        /// there.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            ViewModel?.OnLoaded();
            // Copies the active flag so the queue control matches this panel before any step
            // change arrives.
            partInqueueControl.ViewModel.IsLoadPartsActive = ViewModel.IsLoadPartsActive;

            WizardStepManager.Instance.WizardStepChangedEvent += OnWizardStepChanged;
            WizardStepManager.Instance.GetFocusedPartsInStep += OnGetFocusedPartsInStep;

            // The controller is resolved again on each load. Drops are handled only when it is a
            // WPFOpenGLController.
            fmInterfaceBase.Interaction.Graphics.IController mainController = ModelViewHandler.Instance?.LoadPartSceneView?.ModelView?.Controller;
            WPFOpenGLController wpfMainController = mainController as WPFOpenGLController;
            if (wpfMainController != null)
            {
                wpfMainController.DropOnController += OnDropOnMainController;
            }

            if (partInqueueControl != null)
            {
                partInqueueControl.BlankModelSelected += OnBlankModelSelected;
            }

            UpdateButtonEnabledness();
        }

        /// <summary>
        /// Also called by Destroy with null event args, which this handler does not read.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            WizardStepManager.Instance.WizardStepChangedEvent -= OnWizardStepChanged;
            WizardStepManager.Instance.GetFocusedPartsInStep -= OnGetFocusedPartsInStep;

            fmInterfaceBase.Interaction.Graphics.IController mainController = ModelViewHandler.Instance?.LoadPartSceneView?.ModelView?.Controller;
            WPFOpenGLController wpfMainController = mainController as WPFOpenGLController;
            if (wpfMainController != null)
            {
                wpfMainController.DropOnController -= OnDropOnMainController;
            }

            if (partInqueueControl != null)
            {
                partInqueueControl.BlankModelSelected -= OnBlankModelSelected;
            }
        }

        private void OnWizardStepChanged(WizardStep currentStep, List<WizardStep> prevSteps, List<WizardStep> nextSteps)
        {
            // The panel is active only while the current step is the LoadParts step singleton.
            // Both view models get the flag.
            bool changed = currentStep != null && currentStep == WizardStep_LoadParts.Instance;
            ViewModel.IsLoadPartsActive = changed;
            partInqueueControl.ViewModel.IsLoadPartsActive = changed;
        }

        /// <summary>
        /// Answers the wizard manager's request for focused parts. It loads each selected queue
        /// item's PartFile into the tray scene view and returns the nested parts it created. With
        /// onlyValidParts, items without metadata are skipped. Exceptions are only written to debug
        /// output, and the parts loaded so far are still returned.
        /// </summary>
        private List<NestedPart> OnGetFocusedPartsInStep(bool onlyValidParts)
        {
            ObservableRangeCollection<PartItem> foc = partInqueueControl?.ViewModel?.SelectedItems;
            List<NestedPart> res = new List<NestedPart>(foc?.Count ?? 0);

            try
            {
                TraySceneView sView = ModelViewHandler.Instance?.TraySceneView;
                fmInterfaceBase.Interaction.Graphics.IModelView mView = sView?.ModelView;

                if (sView == null)
                {
                    return res;
                }

                // Tray parts are cleared before loading, so the tray shows only this selection;
                // the clear runs even when the model view is null.
                sView.ClearParts();

                if (mView != null)
                {
                    foreach (PartItem pItem in foc)
                    {
                        if (pItem == null)
                            continue;
                        if (onlyValidParts && !pItem.HasMetaData)
                            continue;

                        NestedPart part = mView.LoadObject(pItem.PartFile, null);
                        if (part != null)
                        {
                            res.Add(part);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }
            return res;
        }
        /// <summary>
        /// Drop handler for the main 3D view. It keeps only the PartItem entries from the drag
        /// data, picks the blank model whose on-screen centre is nearest the drop point, and asks
        /// the load handler to place the parts. It returns true only when a load or a suggestion
        /// was issued.
        /// </summary>
        private bool OnDropOnMainController(object sender, DragEventArgs args)
        {
            if (args.Data != null)
            {
                List<PartItem> pItems = new List<PartItem>();
                foreach (object dat in args.Data)
                {
                    if (dat == null)
                        continue;

                    PartItem pItem = dat as PartItem;
                    if (pItem != null)
                    {
                        pItems.Add(pItem);
                    }
                }

                // A drop without any PartItem returns false.
                if (pItems.Count > 0)
                {
                    BlankModel modelToJudge = null;
                    double minDiff = Double.MaxValue;

                    DomainModel model = ModelViewHandler.Instance?.LoadPartSceneView?.Model;
                    if (model != null)
                    {
                        for (uint ii = 0; ii < model.CountBlankmodels(); ii++)
                        {
                            BlankModel curModel = model.GetBlankmodelAt(ii);
                            if (curModel == null)
                                continue;

                            if (curModel.GetBlank()?.Type?.Geom != null)
                            {
                                BlankGeometry geom = curModel.GetBlank()?.Type?.Geom;
                                if (geom != null)
                                {
                                    // A single-element or prefab-abutment blank that already holds
                                    // parts is never chosen as a drop target.
                                    if (geom.IsSingleElementBlank || geom.IsPrefabAbutmentBlank)
                                    {
                                        NestedPart[] parts = curModel.GetParts();
                                        if (parts != null && parts.Length > 0)
                                        {
                                            // Skip this blank with parts inside.
                                            continue;
                                        }
                                    }
                                }
                            }

                            Presentation presentation = ModelViewHandler.Instance?.LoadPartSceneView?.ModelView?.Controller?.Scene?.GetPresentation(curModel);
                            if (presentation != null)
                            {
                                // The blank's local origin is moved to world space and then to
                                // window coordinates. The distance is measured in XY: a drop at
                                // (100,100) with the centre at (103,104) gives 5.
                                Sylenix.Geo.Point3d paCenter = new Sylenix.Geo.Point3d(0, 0, 0);
                                paCenter = presentation.ObjectToWorldTransformation * paCenter;
                                Sylenix.Geo.Point3d winCenter = ModelViewHandler.Instance?.LoadPartSceneView?.ModelView?.WorldToWinCoordInView(paCenter);

                                double diffXY = Math.Sqrt((args.Position.X - winCenter.X) * (args.Position.X - winCenter.X) +
                                                          (args.Position.Y - winCenter.Y) * (args.Position.Y - winCenter.Y));
                                if (diffXY < minDiff)
                                {
                                    minDiff = diffXY;
                                    modelToJudge = curModel;
                                }
                            }
                        }
                    }

                    // If no blank model has a presentation, modelToJudge stays null and is still
                    // passed to the handler.
                    string trans = string.Empty;
                    var lh = LoadObjectHandler.Instance;
                    // The part-count limit is checked first. On failure the handler's text in
                    // trans is shown as a warning titled with the app name, and the drop returns
                    // false.
                    if (lh?.CanLoad_CheckForPartCountLimit(modelToJudge, pItems.Count, out trans) == true)
                    {
                        bool allValid = lh.AllPartsValid(pItems);

                        lh.SetModel_BlankModelUserFocused(modelToJudge);
                        // Order of choice: load into the nearest blank if it can take the parts,
                        // else into existing blanks only when no more blanks can be added, else
                        // suggest a new blank. If none applies, false is returned.
                        if (lh.CanLoadIntoExistingBlank(modelToJudge))
                        {
                            lh.LoadIntoBlank(pItems.Count, allValid);
                            return true;
                        }

                        if (lh.CanLoadIntoExistingBlanks(pItems.Count) && !lh.CanLoadMoreBlanks)
                        {
                            lh.LoadIntoBlank(pItems.Count, allValid);
                            return true;
                        }

                        if (lh.CanLoadMoreBlanks)
                        {
                            lh.SuggestBlank(pItems.Count, allValid);
                            return true;
                        }
                    }
                    else
                    {
                        InfoBox.CustomMessageBox.ShowMessageBox(trans, new object[]
                        {
                            Globals.GetInstance().TranslatedAppName,
                            InformationBoxButtons.OK,
                            InformationBoxIcon.Warning
                        });
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Same decision order as a drop, but the blank comes from the queue control by index and
        /// the part-count limit is not checked. A negative or out-of-range index does nothing.
        /// </summary>
        private void OnBlankModelSelected(int blankModelIdx, Point cursorPos)
        {
            if (blankModelIdx < 0)
                return;

            List<PartItem> pItems = partInqueueControl?.ViewModel?.SelectedItems?.ToList();
            if (pItems != null && pItems.Count > 0)
            {
                BlankModel modelToJudge = null;

                DomainModel model = ModelViewHandler.Instance?.LoadPartSceneView?.Model;
                if (model != null)
                {
                    BlankModel tmpModel = blankModelIdx < model.CountBlankmodels() ? model.GetBlankmodelAt((uint)blankModelIdx): null;
                    if (tmpModel != null)
                    {
                        modelToJudge = tmpModel;
                    }
                }

                if (modelToJudge == null)
                    return;

                var lh = LoadObjectHandler.Instance;
                if (lh != null)
                {
                    lh.SetModel_BlankModelUserFocused(modelToJudge);
                    bool allValid = lh.AllPartsValid(pItems);

                    if (lh.CanLoadIntoExistingBlank(modelToJudge))
                    {
                        lh.LoadIntoBlank(pItems.Count, allValid);
                        return;
                    }

                    if (lh.CanLoadIntoExistingBlanks(pItems.Count) && !lh.CanLoadMoreBlanks)
                    {
                        lh.LoadIntoBlank(pItems.Count, allValid);
                        return;
                    }

                    if (lh.CanLoadMoreBlanks)
                    {
                        lh.SuggestBlank(pItems.Count, allValid);
                        return;
                    }
                }
            }
        }

        /// <inheritdoc />
        public void Unload()
        {
            // Unloading from outside does the full teardown.
            Destroy();
        }

        /// <summary>
        /// Null if DataContext has been replaced by an object of another type.
        /// </summary>
        public LoadPartOperationViewModel ViewModel => DataContext as LoadPartOperationViewModel;

        public void Reupdate()
        {
            partInqueueControl?.Reupdate();
        }

        /// <summary>
        /// Overridable hooks that forward to the queue control. Init runs once on first load and
        /// release runs in Destroy.
        /// </summary>
        protected virtual void InitUserActionRecordings()
        {
            partInqueueControl?.InitUserActionRecordings();
        }

        protected virtual void ReleaseUserActionRecordings()
        {
            partInqueueControl?.ReleaseUserActionRecordings();
        }

        private void OnPreparePartButtonClick(object sender, RoutedEventArgs e)
        {
            CallPreparePart();
        }

        private void OnLoadBlankButtonClick(object sender, RoutedEventArgs e)
        {
            CallLoadBlank();
        }

        private void OnSuggestBlankButtonClick(object sender, RoutedEventArgs e)
        {
            CallSuggestBlank();
        }

        private void OnLoadIntoBlankButtonClick(object sender, RoutedEventArgs e)
        {
            CallLoadIntoBlank();
        }

        private void OnOKClick(object sender, RoutedEventArgs e)
        {
            ViewModel?.OnOK();
        }

        private void CallPreparePart()
        {
            // Moves the wizard to the prepare-inqueue step; the selection is not passed on here.
            WizardStepManager.Instance.SetToWizardStep(WizardStep_PrepareInqueue.ID);
        }

        /// <summary>
        /// Makes the same call as CallSuggestBlank: it asks the handler to suggest a blank for the
        /// selected count, with a flag saying whether all parts are valid.
        /// </summary>
        private void CallLoadBlank()
        {
            List<PartItem> pItems = partInqueueControl?.ViewModel?.SelectedItems?.ToList();

            var lh = LoadObjectHandler.Instance;
            if (lh != null)
            {
                bool allValid = lh.AllPartsValid(pItems);
                lh.SuggestBlank(pItems.Count, allValid);
            }
        }

        private void CallSuggestBlank()
        {
            List<PartItem> pItems = partInqueueControl?.ViewModel?.SelectedItems?.ToList();

            var lh = LoadObjectHandler.Instance;
            if (lh != null)
            {
                bool allValid = lh.AllPartsValid(pItems);
                lh.SuggestBlank(pItems.Count, allValid);
            }
        }

        private void CallLoadIntoBlank()
        {
            // Reads the selection again at call time instead of taking it from the caller.
            List<PartItem> pItems = partInqueueControl?.ViewModel?.SelectedItems?.ToList();

            var lh = LoadObjectHandler.Instance;
            if (lh != null)
            {
                bool allValid = lh.AllPartsValid(pItems);
                lh.LoadIntoBlank(pItems.Count, allValid);
            }
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of IsLoadPartsActive refreshes the buttons.
            switch (e.PropertyName)
            {
                case "IsLoadPartsActive":
                    {
                        UpdateButtonEnabledness();
                        break;
                    }
            }
        }

        private void OnInqueueViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // A selection change refreshes the buttons and, while on the load-blank step,
                // flags that step for update.
                case "SelectedItems":
                    {
                        UpdateButtonEnabledness();
                        UpdateSteps();
                        break;
                    }
            }
        }

        /// <summary>
        /// Derives button state from the selection, the active flag and the handler. Prepare needs
        /// a selection and an active panel. Load blank follows CanLoadMoreBlanks. Suggest and
        /// load-into need an active panel and a project type that allows loading parts.
        /// </summary>
        private void UpdateButtonEnabledness()
        {
            ObservableRangeCollection<PartItem> parts = partInqueueControl?.ViewModel?.SelectedItems;
            PartItem firstPart = (parts != null && parts.Count > 0) ? parts[0] : null;

            LoadObjectHandler lh = LoadObjectHandler.Instance;

            preparePartButton.IsEnabled = firstPart != null && ViewModel.IsLoadPartsActive;
            loadBlankButton.IsEnabled = lh?.CanLoadMoreBlanks ?? false;

            ViewModel.CanSuggestOrLoadIntoBlank = ViewModel.IsLoadPartsActive && Globals.GetInstance().IsLoadPartsValidForProjectType;
            suggestBlankButton.IsEnabled = ViewModel.CanSuggestOrLoadIntoBlank;
            loadIntoBlankButton.IsEnabled = ViewModel.CanSuggestOrLoadIntoBlank;

            // Prepare takes the apply style when parts are selected but suggest or load-into is
            // not allowed, making it the main action.
            preparePartButton.Style = (firstPart != null && !ViewModel.CanSuggestOrLoadIntoBlank) ? Globals.GetInstance().GetResource("ApplyButtonStyle") as System.Windows.Style : Globals.GetInstance().GetResource("ButtonStyle") as System.Windows.Style;

            // Expects buttonGrid to have at least four columns. Without a selection only column 1
            // takes space; with one, column 1 collapses and columns 2 and 3 show only when their
            // action is available.
            if (firstPart == null)
            {
                ViewModel.SuggestBlankActive = false;
                ViewModel.LoadIntoBlankActive = false;

                buttonGrid.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);
                buttonGrid.ColumnDefinitions[2].Width = new GridLength(0, GridUnitType.Pixel);
                buttonGrid.ColumnDefinitions[3].Width = new GridLength(0, GridUnitType.Pixel);
            }
            else
            {
                ViewModel.SuggestBlankActive = lh?.CanLoadMoreBlanks ?? false;
                // Load-into is offered only if existing blanks can hold the number of selected
                // parts.
                ViewModel.LoadIntoBlankActive = lh?.CanLoadIntoExistingBlanks(parts?.Count ?? 0) ?? false;

                buttonGrid.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Pixel);
                buttonGrid.ColumnDefinitions[2].Width = ViewModel.SuggestBlankActive ? new GridLength(1, GridUnitType.Star) : new GridLength(0, GridUnitType.Pixel);
                buttonGrid.ColumnDefinitions[3].Width = ViewModel.LoadIntoBlankActive ? new GridLength(1, GridUnitType.Star) : new GridLength(0, GridUnitType.Pixel);
            }
        }

        private void UpdateSteps()
        {
            // Only the load-blank step is flagged; any other current step is left as it is.
            if (WizardStepManager.Instance.WizardStep_CurrentInclusive != null)
            {
                if (WizardStepManager.Instance.WizardStep_CurrentInclusive == WizardStep_LoadBlank.Instance)
                {
                    WizardStepManager.Instance.WizardStep_CurrentInclusive.UpdateNeeded();
                }
            }
        }

        /// <summary>
        /// Commands sent by the queue control. An empty or null list is ignored, and the Call
        /// methods read the selection again instead of using pItems.
        /// </summary>
        private void OnPartCmdTypeFired(PartInqueueViewModel.PartCmdType cmdType, List<PartItem> pItems)
        {
            if (pItems == null || pItems.Count == 0)
                return;

            switch (cmdType)
            {
                case PartInqueueViewModel.PartCmdType.LoadToPosition:
                    {
                        CallPreparePart();
                        break;
                    }
                case PartInqueueViewModel.PartCmdType.SuggestOrLoadIntoBlank:
                    {
                        // Suggesting a blank takes priority over loading into one; if neither is
                        // active nothing happens.
                        if (ViewModel.SuggestBlankActive)
                        {
                            CallSuggestBlank();
                        }
                        else if (ViewModel.LoadIntoBlankActive)
                        {
                            CallLoadIntoBlank();
                        }

                        break;
                    }
            }
        }

        private PartInqueueViewModel.PartInBlankType OnPartInBlankTypeFired(List<PartItem> pItems)
        {
            // Multi is returned only when load-into is active and suggest is not; every other case
            // gives Single.
            return ViewModel.SuggestBlankActive ? PartInqueueViewModel.PartInBlankType.Single : ViewModel.LoadIntoBlankActive ? PartInqueueViewModel.PartInBlankType.Multi : PartInqueueViewModel.PartInBlankType.Single;
        }

        /// <summary>
        /// Lets a caller manage the focused-parts hook separately from loading. Calling this while
        /// loaded adds a second subscription, because delegate combination keeps duplicates.
        /// </summary>
        public void AttachToFocusedParts()
        {
            WizardStepManager.Instance.GetFocusedPartsInStep += OnGetFocusedPartsInStep;
        }

        public void DetachFromFocusedParts()
        {
            WizardStepManager.Instance.GetFocusedPartsInStep -= OnGetFocusedPartsInStep;
        }

        public void Destroy()
        {
            // Load handlers are removed first, so a later Loaded cannot subscribe again after
            // teardown.
            Loaded -= OnLoadedFirst;
            Loaded -= OnLoaded;
            Unloaded -= OnUnloaded;
            // Runs the unload cleanup directly, since the control may be destroyed without being
            // unloaded.
            OnUnloaded(this, null);

            if (WizardStepManager.Instance != null)
            {
                // Removes a subscription made by AttachToFocusedParts that OnUnloaded would not
                // cover.
                WizardStepManager.Instance.GetFocusedPartsInStep -= OnGetFocusedPartsInStep;
            }

            if (ViewModel != null)
            {
                ViewModel.PropertyChanged -= OnPropertyChanged;
            }

            if (partInqueueControl?.ViewModel != null)
            {
                partInqueueControl.ViewModel.PropertyChanged -= OnInqueueViewModelPropertyChanged;
                partInqueueControl.ViewModel.PartCmdTypeFired -= OnPartCmdTypeFired;
                partInqueueControl.ViewModel.PartInBlankTypeFired -= OnPartInBlankTypeFired;
            }

            ReleaseUserActionRecordings();

            // The view model is told last, after every event link to this control is gone.
            ViewModel?.OnClosing();
        }
    }
}
