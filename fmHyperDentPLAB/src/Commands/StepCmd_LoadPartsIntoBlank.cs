/*
 * Moves the parts currently shown in the tray scene view into a blank model of the document.
 * Execute takes a snapshot of the tray parts and then picks a target blank in one of three ways:
 * the blank the user has focused, the only free blank, or a blank the user picks in a slot
 * selection control when several are free. A blank counts as free unless it is a single-element or
 * prefab-abutment blank that already holds parts. The chosen blank is stored in LoadObjectHandler
 * and the step becomes LoadComplete. PostExecute then does the transfer: it unlinks the tray
 * parts, adds them to the stored blank, reports parts it refused, suggests connectors and clears
 * the undo history. The snapshot and the step value are shared state between Execute and
 * PostExecute.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using Sylenix.Utils;
using InfoBox;
using fmHyperDent;
using fmHyperDent.AppLogic;
using dorvaVia.Companion;
using fmHyperDentWPF;
using fmHyperDentWPF.AppLogic;
using Fmc = fmHyperDentWPF.Controls;
using fmWPFApp;
using fmWPFBase.Process;

using fmInterfaceBase;
using fmInterfaceBase.Commands;
using fmInterfaceBase.Interaction;

using Sylenix.Dental;

namespace dorvaVia.Commands
{
    public class StepCmd_LoadPartsIntoBlank : Command
    {
        /// <summary>
        /// Stays None until a target blank has been stored; PostExecute only moves parts when the
        /// value is LoadComplete.
        /// </summary>
        public enum LoadIntoBlankStep
        {
            None,
            LoadComplete,
        }

        protected Fmc.SlotStep3DControl mSlotStepControl = null;
        /// <summary>
        /// The literal 0 is None, so a new command starts with no load done.
        /// </summary>
        protected LoadIntoBlankStep mLoadIntoBlankStep = 0;
        public LoadIntoBlankStep LoadStep
        {
            get { return mLoadIntoBlankStep; }
        }

        /// <summary>
        /// Created on first request and shared by every instance of the command.
        /// </summary>
        private static LocString mLabel;
        /// <summary>
        /// Snapshot of the tray parts taken in Step_Begin. While it is null, PostExecute neither
        /// clears the tray nor loads anything.
        /// </summary>
        private List<NestedPart> mPartsBefore = null;

        public StepCmd_LoadPartsIntoBlank()
            : base()
        {
            mCanBeInterrupted = true;
            mCancelOnInterrupt = false;

            // Clears any blank stored by an earlier run, so that PostExecute cannot load into it
            // when this run never picks a target.
            LoadObjectHandler.Instance.Clear_LastBlankLoaded();
        }


        //////////////////////////////////////////////////////////////////////////
        #region validation methods
        //////////////////////////////////////////////////////////////////////////
        public static LocString GetLabel(CommandContext cc)
        {
            if (mLabel == null)
                mLabel = new LocString("Renritro_SetStep_LoadPartsIntoBlank_Label", "Load part collection into blank");

            return mLabel;
        }

        public static bool CanBeExecuted(CommandContext cc)
        {
            return true;
        }
        public override List<System.Type> GetValidCommandsInContext(CommandContext cc)
        {
            var lValidCommands = base.GetValidCommandsInContext(cc);
            lValidCommands.Add(typeof(fmHyperDent.Commands.MovePart));
            lValidCommands.Add(typeof(fmHyperDent.Commands.NestPartsInBlank));
            lValidCommands.Add(typeof(fmHyperDentWPF.Commands.BlankModelSelect));
            return lValidCommands;
        }

        public override void CancelCommand()
        {
            // Runs the close handler with success false, which unsubscribes from the slot control
            // and enables the operation container again without loading any parts.
            OnSlotCloseStep(false, -1, null, new fmInterfaceBase.Interaction.Point());
            FireCommandEnded();
        }
        #endregion

        //////////////////////////////////////////////////////////////////////////
        #region methods
        //////////////////////////////////////////////////////////////////////////
        public override bool PreExecute(CommandContext cc)
        {
            // Kept because OnSlotCloseStep receives no context but still has to pass one to
            // Step_LoadPartsIntoBlankModel.
            mCc = cc;
            return base.PreExecute(cc);
        }
        public override void PostExecute(CommandContext cc)
        {
            var lAppWindow = Globals.GetInstance().GetMainAppWindow();
            var lRenritroWindow = lAppWindow as dorvaViaWindow;

            using (new WaitCursor())
            {
                // we remove all parts from the TraySceneView
                if (mPartsBefore != null)
                {
                    // The tray is emptied whenever a snapshot exists, even if no target blank was
                    // chosen. The selection is cleared first, then each part is unlinked from the
                    // tray's blank model.
                    var lTraySceneView = ModelViewHandler.Instance.TraySceneView;
                    if (lTraySceneView != null)
                    {
                        var lObjSelection = lTraySceneView.ObjectSelection;
                        if (lObjSelection != null)
                            lObjSelection.Clear();

                        var lViewBlankModel = lTraySceneView.Model;
                        if (lViewBlankModel != null)
                        {
                            var lViewParts = lViewBlankModel.GetParts();
                            if (lViewParts != null)
                            {
                                foreach (var lPart in lViewParts)
                                {
                                    if (lPart != null)
                                        lViewBlankModel.UnlinkNestedPart(lPart);
                                }
                            }
                        }
                    }
                }

                // Parts are only moved when the load step completed, a target blank was stored and
                // a snapshot exists.
                var lBlankModelLastBlankLoaded = LoadObjectHandler.Instance?.BlankModelLastBlankLoaded;
                if (LoadStep == LoadIntoBlankStep.LoadComplete &&
                    lBlankModelLastBlankLoaded != null &&
                    mPartsBefore != null)
                {
                    var lLastBlankLoadedGeom = lBlankModelLastBlankLoaded?.GetBlank()?.Type?.Geom;
                    // A hyper bond blank here is one whose geometry is single-element or
                    // prefab-abutment; it counts as false when the geometry is missing.
                    var lLastBlankLoadedIsHyperBond = lLastBlankLoadedGeom != null ? lLastBlankLoadedGeom.IsSingleElementBlank || lLastBlankLoadedGeom.IsPrefabAbutmentBlank : false;

                    var lPartsLoaded = new List<NestedPart>();
                    var lPartsNotLoaded = new List<NestedPart>();
                    foreach (var lPart in mPartsBefore)
                    {
                        // the part might not be available anymore
                        if (lPart == null || lPart.Part == null)
                            continue;

                        // Parts that already sit in the target blank are left alone.
                        if (lPart.Model == lBlankModelLastBlankLoaded)
                            continue;

                        // The count is read again for each part because AddPart grows it. For
                        // example, an empty single-element blank accepts the first part, then
                        // reports 1, so the second and every later part go to the not-loaded list.
                        var lBlankModelLastBlankLoadedParts = lBlankModelLastBlankLoaded.GetParts();
                        var lParts_LastBlankLoaded = lBlankModelLastBlankLoadedParts != null ? lBlankModelLastBlankLoadedParts.Length : 0;
                        if (lLastBlankLoadedIsHyperBond && lParts_LastBlankLoaded > 0)
                        {
                            lPartsNotLoaded.Add(lPart);
                        }
                        else
                        {
                            // Only the underlying Part is added. A null result leaves the part out
                            // of both lists, so it is neither passed on nor reported.
                            var lNestedPart = lBlankModelLastBlankLoaded.AddPart(lPart.Part);
                            if (lNestedPart != null)
                            {
                                lPartsLoaded.Add(lNestedPart);
                            }
                        }
                    }

                    if (lPartsNotLoaded.Count > 0)
                    {
                        var lPartNamesNotLoaded = new List<string>();
                        foreach (var lPart in lPartsNotLoaded)
                        {
                            if (lPart != null && lPart.Part != null)
                                lPartNamesNotLoaded.Add(lPart.Part.Name);
                        }

                        // Only the names of the refused parts are handed on for reporting.
                        WizardStep_LoadPartsIntoBlank.EvaluatePartsNotLoaded(lPartNamesNotLoaded);
                    }


                    if (lRenritroWindow != null)
                        lRenritroWindow.ObjectsDropped(lPartsLoaded);

                    ConnectorOperations.DoConnectorSuggestion(lBlankModelLastBlankLoaded, lPartsLoaded);

                    // The undo history is cleared after the load.
                    if (lRenritroWindow != null && lRenritroWindow.Model?.GetUndoManager() is UndoManager lUndoManager) lUndoManager.ClearTransactions();
                }
            }

            // The slot control is hidden, closed and released, and the field is set to null so
            // that it is never used again.
            if (mSlotStepControl != null)
            {
                if (lRenritroWindow != null)
                    lRenritroWindow.ShowTopControl(mSlotStepControl, false);

                mSlotStepControl.OnClosing();
                mSlotStepControl.OnRelease();
                mSlotStepControl = null;
            }

            base.PostExecute(cc);
        }

        public override bool Execute(CommandContext cc)
        {
            // Any exception raised while choosing a target is shown in an error box and ends the
            // command, and Execute returns false.
            try
            {
                if (Step_Begin(cc) == false)
                {
                    FireCommandEnded();
                    return false;
                }
            }
            catch (Exception e)
            {
                LocString lTitle = new LocString("Msg_Title_Error", "Error");
                CustomMessageBox.ShowMessageBox(e.Message,
                    lTitle.GetString(), InformationBoxButtons.OKCancel, InformationBoxIcon.Error);

                FireCommandEnded();
                return false;
            }

            return true;
        }
        protected virtual bool Step_Begin(CommandContext cc)
        {
            // A fresh snapshot replaces any list left from before; if there is no tray view it
            // stays empty but not null.
            mPartsBefore = new List<NestedPart>();
            var lTraySceneView = ModelViewHandler.Instance?.TraySceneView;
            if (lTraySceneView != null)
            {
                var lBlankModel = lTraySceneView.Model;
                if (lBlankModel != null)
                {
                    var lParts = lBlankModel.GetParts();
                    if (lParts != null)
                        mPartsBefore.AddRange(lParts);
                }
            }

            return Step_LoadPartsIntoBlank(cc);
        }

        protected virtual bool Step_LoadPartsIntoBlank(CommandContext cc)
        {
            if (cc != null && cc.Model != null && cc.ModelView != null)
            {
                // A blank the user has focused takes priority, and the free-blank search is
                // skipped.
                BlankModel lLoadIntoBlankModel = LoadObjectHandler.Instance?.BlankModelUserFocused;
                if (lLoadIntoBlankModel != null)
                    return Step_LoadPartsIntoBlankModel(cc, lLoadIntoBlankModel);

                // at first we test which blank is free
                uint lFreeBlankCount = 0;
                // Blank models whose geometry cannot be resolved are not counted. Example: three
                // blanks, two of them single-element blanks that already hold parts and one normal
                // blank, give a count of 1.
                for (uint pBlankModelIdx = 0; pBlankModelIdx < cc.Model.CountBlankmodels(); pBlankModelIdx++)
                {
                    BlankModel lBlankModel = cc.Model.GetBlankmodelAt(pBlankModelIdx);
                    var lBlankModelGeom = lBlankModel?.GetBlank()?.Type?.Geom;
                    if (lBlankModelGeom != null)
                    {
                        //hyper bond check
                        if (lBlankModelGeom.IsSingleElementBlank || lBlankModelGeom.IsPrefabAbutmentBlank)
                        {
                            var lParts = lBlankModel.GetParts();
                            if (lParts != null && lParts.Length > 0)
                            {
                                continue;
                            }
                        }
                        
                        lFreeBlankCount++;
                    }
                }

                // With no free blank the result is false, so Execute ends the command.
                if (lFreeBlankCount == 0)
                {
                    return false;
                }
                if (lFreeBlankCount == 1)
                {
                    return Step_LoadPartsIntoSinglePossibility(cc);
                }
                else if (lFreeBlankCount > 1)
                {
                    return Step_SlotSelection(cc);
                }
            }

            return false;
        }

        /// <summary>
        /// Applies the same free-blank test as the count in Step_LoadPartsIntoBlank and takes the
        /// first match, so it lands on the one blank that was counted.
        /// </summary>
        protected virtual bool Step_LoadPartsIntoSinglePossibility(CommandContext cc)
        {
            if (cc != null && cc.Model != null && cc.ModelView != null)
            {
                // get the free blank
                BlankModel lLastFreeBlankModel = null;
                for (uint pBlankModelIdx = 0; pBlankModelIdx < cc.Model.CountBlankmodels(); pBlankModelIdx++)
                {
                    BlankModel lBlankModel = cc.Model.GetBlankmodelAt(pBlankModelIdx);
                    var lBlankModelGeom = lBlankModel.GetBlank()?.Type?.Geom;
                    if (lBlankModelGeom != null)
                    {
                        //hyper bond check
                        if (lBlankModelGeom.IsSingleElementBlank || lBlankModelGeom.IsPrefabAbutmentBlank)
                        {
                            var lParts = lBlankModel.GetParts();
                            if (lParts != null && lParts.Length > 0)
                            {
                                continue;
                            }
                        }

                        lLastFreeBlankModel = lBlankModel;
                        break;
                    }
                }

                if (lLastFreeBlankModel != null)
                    return Step_LoadPartsIntoBlankModel(cc, lLastFreeBlankModel);
            }

            return false;
        }

        protected virtual bool Step_LoadPartsIntoBlankModel(CommandContext cc, BlankModel blankModelToLoad)
        {
            if (blankModelToLoad == null)
                return false;

            // Stores the target blank; PostExecute reads it back through
            // BlankModelLastBlankLoaded.
            LoadObjectHandler.Instance?.SetModel_LastBlankLoaded(blankModelToLoad);

            mLoadIntoBlankStep = LoadIntoBlankStep.LoadComplete;
            // Only the target is chosen here. The parts themselves are moved in PostExecute, which
            // checks this step value.
            FireCommandEnded();

            return true;
        }

        protected virtual bool Step_SlotSelection(CommandContext cc)
        {
            if (cc != null && cc.ModelView != null)
            {
                var lAppWindow = Globals.GetInstance().GetMainAppWindow();
                var lRenritroWindow = lAppWindow as dorvaViaWindow;
                if (lRenritroWindow != null)
                {
                    // The operation container is disabled while the slot control is open and
                    // enabled again in OnSlotCloseStep.
                    var container = lRenritroWindow.GetOperationContainer();
                    if (container != null)
                    {
                        container.IsEnabled = false;
                    }

                    // The parts from the tray snapshot, minus null entries, are passed to the
                    // control together with their count.
                    var lExceptions = new List<Part>();
                    if (mPartsBefore != null)
                    {
                        foreach (var lPart in mPartsBefore)
                        {
                            if (lPart == null || lPart.Part == null)
                                continue;

                            lExceptions.Add(lPart.Part);
                        }
                    }

                    mSlotStepControl = new Fmc.SlotStep3DControl(cc, BlankModelChooseMode.WithoutPartsAndHyperBondBlank, lExceptions, (uint)lExceptions.Count);
                    mSlotStepControl.CloseStepEvent += OnSlotCloseStep;

                    lRenritroWindow.ShowDeactivationMask(false);
                    lRenritroWindow.ShowTopControl(mSlotStepControl, true);
                    // An empty action invoked at ContextIdle priority blocks until the dispatcher
                    // has handled the pending layout and render work, so the control is shown
                    // before this method returns.
                    System.Windows.Application.Current.Dispatcher.Invoke(() => { }, DispatcherPriority.ContextIdle);
                }

                // Returns true even when the main window is not a dorvaViaWindow, in which case no
                // control is shown and the command stays active.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Called by the slot control when it closes, and by CancelCommand. When the main window is
        /// not a dorvaViaWindow it returns at once, without ending the command or enabling the
        /// container again.
        /// </summary>
        void OnSlotCloseStep(bool success, int blankModelIdx, BlankModel blankModel, fmInterfaceBase.Interaction.Point cursorPos)
        {
            var lAppWindow = Globals.GetInstance().GetMainAppWindow();
            var lRenritroWindow = lAppWindow as dorvaViaWindow;
            if (lRenritroWindow == null)
                return;

            if (mSlotStepControl != null)
            {
                mSlotStepControl.CloseStepEvent -= OnSlotCloseStep;
            }

            var container = lRenritroWindow.GetOperationContainer();
            if (container != null)
            {
                container.IsEnabled = true;
            }

            // On success the chosen blank is stored through Step_LoadPartsIntoBlankModel, which
            // ends the command itself; otherwise the command ends without a target.
            if (success)
            {
                Step_LoadPartsIntoBlankModel(mCc, blankModel);
                return;
            }

            FireCommandEnded();
        }
        #endregion
    }
}
