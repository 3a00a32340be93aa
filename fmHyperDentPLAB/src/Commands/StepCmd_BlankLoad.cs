/*
 * Runs an interactive command that loads a blank into the current domain model. It may first ask
 * for a machine tool, then shows a blank manager where the user creates a new blank or opens a
 * saved one, and may then ask for a fixture and a target slot. Each step method shows an overlay
 * control and returns true while the user is still choosing. That control's close event calls the
 * next step, and every path finishes through FireCommandEnded. Callbacks that run after Execute
 * has returned share fields: the step controls, the context stored by PreExecute, the load status
 * and the choices copied before slot selection. PostExecute then moves the parts captured at
 * construction into the loaded blank, releases the blank and slot controls and re-enables the main
 * operation container.
 */
using System;
using Sylenix.Dental;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using fmInterfaceBase.Commands;
using fmWPFBase;
using fmWPFApp;

namespace dorvaVia.Commands
{
    /// <summary>
    /// Load Blank Step Command. ZENVEVO customized for ProjectManagerStepControl.
    /// </summary>
    public class StepCmd_BlankLoad : fmInterfaceBase.Commands.Command
    {
        #region Definitions

        /// <summary>
        /// Overlay controls for the machine, fixture, blank manager and slot steps. Each is created
        /// by its step method, and its CloseStepEvent calls back into this command to continue.
        /// </summary>
        protected fmHyperDentWPF.Controls.MachineStepControl mMachStepControl = null;
        protected fmHyperDentWPF.Controls.FixtureStepControl mFixStepControl = null;
        protected fmHyperDentWPF.Controls.BlankManagerStepControl mBlankStepControl = null;
        protected fmHyperDentWPF.Controls.SlotStep3DControl mSlotStepControl = null;

        /// <summary>
        /// Stays None until a blank has really been loaded by OnBlankLoadCloseStep or
        /// OnSlotCloseStep. PostExecute moves parts only when it reads BlankLoadComplete.
        /// </summary>
        protected BlankLoadStep mBlankLoadStep = BlankLoadStep.None;

        /// <summary>
        /// These five fields are copied from the blank control in Step_SlotSelection.
        /// OnSlotCloseStep can then create or open the blank after the slot has been picked, using
        /// these copies instead of the control.
        /// </summary>
        private fmHyperDentWPF.Controls.BlankManagerStepControl.CreationMode mCreationMode;
        private fmHyperDentWPF.Controls.NewBlankViewModel mBlankViewModel;
        private fmHyperDentWPF.DataBinding.BlankTypeItem mBlankTypeItem;
        private fmHyperDentWPF.DataBinding.ProjectItem mProjectItem;
        private string mProjectFilePath = string.Empty;

        #endregion


        #region Constructor

        /// <summary>
        /// Static cache shared by all instances, built on the first GetLabel call.
        /// </summary>
        private static Sylenix.Utils.LocString mLabel;
        /// <summary>
        /// Parts focused when the command was created. PostExecute unlinks them from their old
        /// model and adds them to the loaded blank.
        /// </summary>
        private List<NestedPart> mPartsBefore;
        /// <summary> list of allowed Page IDs </summary>
        protected List<string> mAllowedPageIDs;


        /// <summary>
        /// Allows interruption without cancelling. The last-loaded blank record, which PostExecute
        /// reads, is cleared here and again in CreateNewBlank before a new blank is created.
        /// </summary>
        public StepCmd_BlankLoad(List<NestedPart> focusedParts) : base()
        {
            mPartsBefore = focusedParts;
            mCanBeInterrupted = true;
            mCancelOnInterrupt = false;
            fmHyperDentWPF.AppLogic.LoadObjectHandler.Instance?.Clear_LastBlankLoaded();

            DomainModel model = this.Model;
            if(model != null)
            {
                // Records whether a machine and a fixture existed before this command. A cancelled
                // or failed load can then reset only what this command assigned (see the else
                // branch of OnBlankLoadCloseStep).
                MachineLoadedBefore = model.GetMachinetool() != null;
                FixtureLoadedBefore = model.GetFixture() != null;
            }
        }




        /// <summary>
        /// Lazily creates the localized label once and returns the same instance afterwards; the
        /// context argument is not used.
        /// </summary>
        public static Sylenix.Utils.LocString GetLabel(fmInterfaceBase.Commands.CommandContext cc)
        {
            if (mLabel == null)
            {
                mLabel = new Sylenix.Utils.LocString("Form_Dialog_LoadBlank", "Load blank");
            }

            return mLabel;
        }


        /// <summary>
        /// No precondition is checked; the command is always offered.
        /// </summary>
        public static bool CanBeExecuted(fmInterfaceBase.Commands.CommandContext cc)
        {
            return true;
        }


        /// <summary>
        /// Extends the base list with commands that may run while this one is active. LoadBlank
        /// must be among them because CreateNewBlank executes it through the command handler while
        /// this command is still running.
        /// </summary>
        public override List<Type> GetValidCommandsInContext(fmInterfaceBase.Commands.CommandContext cc)
        {
            List<Type> validCmds = base.GetValidCommandsInContext(cc);
            validCmds.Add(typeof(fmHyperDent.Commands.MovePart));
            validCmds.Add(typeof(fmHyperDent.Commands.NestPartsInBlank));
            validCmds.Add(typeof(fmHyperDent.Commands.LoadBlank));
            validCmds.Add(typeof(fmHyperDentWPF.Commands.BlankModelSelect));
            return validCmds;
        }

        #endregion



        #region Properties

        /// <summary>
        /// Set only in the constructor, from the model that was current at that moment.
        /// </summary>
        public bool MachineLoadedBefore { get; private set; } = false;
        public bool FixtureLoadedBefore { get; private set; } = false;

        /// <summary>
        /// Read-only view of mBlankLoadStep; PostExecute uses it to decide whether parts must be
        /// moved.
        /// </summary>
        public BlankLoadStep LoadStep
        {
            get { return mBlankLoadStep; }
        }

        /// <summary>
        /// Resolved on every access from the current scene view. Null if the handler, scene view,
        /// model view or model is missing.
        /// </summary>
        private DomainModel Model
        {
            get 
            {
                fmHyperDentWPF.AppLogic.ModelViewHandler mvh = fmHyperDentWPF.AppLogic.ModelViewHandler.Instance;
                DomainModel retVal = mvh?.CurrentSceneView?.ModelView?.Model;
                return retVal;
            }
        }


        #endregion


        /// <summary>
        /// Cancel command, not that complicated :)
        /// </summary>
        public override void CancelCommand()
        {
            // With success false this skips loading, resets machine and fixture if they were not
            // there before, and fires command ended.
            OnBlankLoadCloseStep(false, null, null); // end UI for blank load step

            // note: the execution will continue in base command requestor to evaluate the load status

            FireCommandEnded();
        }



        #region Override Command

        /// <summary>
        /// Pre-Execute: disable base container, if any.
        /// </summary>
        public override bool PreExecute(fmInterfaceBase.Commands.CommandContext cc)
        {
            // Stored for the UI callbacks (machine, fixture, blank and slot close handlers). They
            // run after Execute has returned and receive no context of their own.
            mCc = cc;
            
            // in GUI step mode only
            if (Globals.GetInstance().GetMainAppWindow() is dorvaViaWindow mainWindow)
            {
                // The operation container is disabled while the step overlays are shown, so other
                // operations cannot be started. PostExecute enables it again.
                UIElement baseContainer = mainWindow.GetOperationContainer();
                if (baseContainer != null)
                {
                    baseContainer.IsEnabled = false;
                }
            }

            return base.PreExecute(cc);
        }


        /// <summary>
        /// Post-Execute: close all step controls.
        /// </summary>
        public override void PostExecute(fmInterfaceBase.Commands.CommandContext cc)
        {
            // show waiting cursor
            fmWPFBase.Process.WaitCursor waitCursor = new fmWPFBase.Process.WaitCursor();

            dorvaViaWindow mainWindow = Globals.GetInstance().GetMainAppWindow() as dorvaViaWindow;
            // The blank recorded by the last load is the target for the parts. Parts are moved
            // only if the load completed, a blank was recorded and parts were captured.
            var modifiedBlank = fmHyperDentWPF.AppLogic.LoadObjectHandler.Instance.BlankModelLastBlankLoaded;
            if (LoadStep == BlankLoadStep.BlankLoadComplete && modifiedBlank != null && mPartsBefore != null)
            {
                foreach (var part in mPartsBefore)
                {
                    // First pass: each captured part is removed from the prepare-part selection.
                    // It is unlinked from its old model unless it already sits in the loaded
                    // blank.
                    if (part != null && part.Part != null && part.Model != null)
                    {
                        // if it is deselected HyperDent calls Select during Remove -> that clears all selections. We need to do it here as well.
                        var preparePartSceneView = fmHyperDentWPF.AppLogic.ModelViewHandler.Instance?.PreparePartSceneView;
                        if (preparePartSceneView?.ObjectSelection != null)
                            preparePartSceneView.ObjectSelection.Remove(part);                            
                        
                        
                        
                        // if it is loaded (prefab) no need to unlink - the part stays in the pab
                        if (part.Model != modifiedBlank)// If its not in the blank anymore then unlink
                        {
                            part.Model.UnlinkNestedPart(part);
                        }
                    }
                }
                // A blank counts as prefab when its geometry is a single-element or
                // prefab-abutment blank. Missing blank, type or geometry yields false.
                var blankGeometry = modifiedBlank.GetBlank()?.Type?.Geom;
                bool isPreFab = blankGeometry?.IsSingleElementBlank == true || blankGeometry?.IsPrefabAbutmentBlank == true;
                List<NestedPart> partsToSelectAfterRefresh = new List<NestedPart>();
                List<NestedPart> partsToSelectAfterRefreshPreLoaded = new List<NestedPart>();
                foreach (var part in mPartsBefore)
                {
                    if (part != null && part.Part != null && part.Model != modifiedBlank)
                    {
                        // For a prefab blank that already holds parts, the captured parts are not
                        // added; they are only reported. Example: captured parts A and B and a
                        // prefab blank holding one part gives a pre-loaded list of A and B, and
                        // EvaluatePartsNotLoaded receives their two names.
                        if(isPreFab && modifiedBlank.GetParts()?.Length > 0)
                        {
                             // it was already added to blank in the beginning of the process
                             partsToSelectAfterRefreshPreLoaded.Add(part);
                        }
                        else
                        {
                            // AddPart returns the nested part created in the blank; a null result
                            // is skipped and is not selected later.
                            var partNew = modifiedBlank.AddPart(part.Part);
                            if (partNew != null)
                            {
                                partsToSelectAfterRefresh.Add(partNew);// this is necessary because the blank needs to be visible in window first
                            }
                        }
                        
                    }
                }
                if(partsToSelectAfterRefreshPreLoaded.Count > 0)
                {
                    // Only the names of parts with a non-null Part are passed on for the report.
                    List<string> names = new List<string>();
                    foreach (var part in partsToSelectAfterRefreshPreLoaded)
                        if (part?.Part != null) names.Add(part.Part.Name);
                    dorvaVia.Companion.WizardStep_LoadPartsIntoBlank.EvaluatePartsNotLoaded(names); // show message, and also save MA analysis record for QA
                }

                if (mainWindow != null)
                {
                    // The window gets only the newly added parts, not the pre-loaded ones.
                    mainWindow.ObjectsDropped(partsToSelectAfterRefresh);
                    
                }
                // Connector suggestion runs for the loaded blank with the same list of newly added
                // parts.
                fmHyperDent.AppLogic.ConnectorOperations.DoConnectorSuggestion(modifiedBlank, partsToSelectAfterRefresh);
                if (mainWindow is not null)
                {
                    mainWindow.Model?.GetUndoManager()?.ClearTransactions();
                }
                // The blank-changed event is raised after all parts have been added, so listeners
                // see the final content.
                fmWPFApp.AppLogic.AppEvents.GetInstance()?.RaiseBlankModelChanged(modifiedBlank);
            }
            // Parts have been moved by now, so the wait cursor is released before the controls are
            // torn down.
            waitCursor?.Dispose();
            
            // Handlers are detached before the control is closed and released, so it cannot call
            // back into this command afterwards.
            if (mBlankStepControl != null)
            {
                if (mainWindow != null)
                {
                    mainWindow.ShowTopControl(mBlankStepControl, false);
                }
                // unregister
                mBlankStepControl.UpdateFromParts -= this.OnUpdateFromParts;
                mBlankStepControl.CloseStepEvent -= this.OnBlankLoadCloseStep;                
                mBlankStepControl.OnClosing();
                mBlankStepControl.OnRelease();
                mBlankStepControl = null;                
            }

            // The slot control is still open when OnSlotCloseStep loaded successfully, because
            // that handler closes it only on failure; it is closed here.
            if (mSlotStepControl != null)
            {
                if (mainWindow != null)
                {
                    mainWindow.ShowTopControl(mSlotStepControl, false);
                }
                mSlotStepControl.OnClosing();
                mSlotStepControl.OnRelease();
                mSlotStepControl = null;
            }

            // in GUI step mode only
            if (mainWindow != null)
            {
                // enable base container, if any
                {
                    // Undoes the disabling done in PreExecute.
                    UIElement baseContainer = mainWindow.GetOperationContainer();
                    if (baseContainer != null)
                    {
                        baseContainer.IsEnabled = true;
                    }
                }
            }

            // The base PostExecute runs last, after the command's own controls are gone.
            base.PostExecute(cc);
        }



        /// <summary>
        /// Execute machine load.
        /// </summary>
        /// <param name="cc">Command Context</param>
        /// <returns>success, or not</returns>
        public override bool Execute(fmInterfaceBase.Commands.CommandContext cc)
        {

            // True from Step_Begin means an overlay is waiting for the user, so the command stays
            // open and ends later from a close handler. False ends the command at once.
            try
            {
                bool retVal = this.Step_Begin(cc);

                if(!retVal)
                {
                    FireCommandEnded();
                    return false;
                }
            }
            catch(Exception e)
            {
                Sylenix.Utils.LocString title = new Sylenix.Utils.LocString("Msg_Title_Error", "Error");
                // An exception during step setup is shown in an error box with its message, and
                // the command ends with false.
                InfoBox.CustomMessageBox.ShowMessageBox(e.Message, new Object[] { title.GetString(), InfoBox.InformationBoxButtons.OK, InfoBox.InformationBoxIcon.Error });

                FireCommandEnded();
                return false;
            }


            return true;
        }



        #endregion


        #region Allowed page IDs

        /// <summary>
        /// Get/Set - list of allowed Page IDs. Empty or null = all pages allowed.
        /// </summary>
        public List<string> AllowedPageIDs
        {
            // Used by Step_BlankLoad when the blank manager is built, and by IsPageAllowed.
            get { return mAllowedPageIDs; }
            set { mAllowedPageIDs = value; }
        }

        #endregion

        #region Step functions

        /// <summary>
        /// Step-Begin: first step = Machine select, second step = Blank-Load, ...
        /// </summary>
        protected virtual bool Step_Begin(fmInterfaceBase.Commands.CommandContext cc)
        {
            // The machine step goes first. Its close handler calls Step_BlankLoad itself, so here
            // the blank step starts only when no machine dialog was needed.
            if (this.Step_Machine(cc))
            {
                return true;
            }

            return this.Step_BlankLoad(cc);
        }

        protected virtual bool Step_Machine(fmInterfaceBase.Commands.CommandContext cc)
        {
            // Without a context or model there is nothing to assign a machine to.
            if (cc == null || cc.Model == null)
            {
                return false;
            }

            // only one machine possible in system -> no dialog box needed if machine is already assigned or no selection box needed
            if (cc.Model.GetMachinetool() != null)
            {
                return false;
            }
            // A dialog is shown only when more than one machine exists. With zero or one machine
            // this returns false and no machine is assigned here. Example: one machine gives
            // false, and the blank manager opens directly.
            Machinetool[] machines = MachinetoolSet.GetMachinetools();
            if (machines != null && machines.Length > 1)
            {
                dorvaViaWindow mainWindow = Globals.GetInstance().GetMainAppWindow() as dorvaViaWindow;
                if (mainWindow != null)
                {
                    // The handler is attached before the control is shown, so a close is always
                    // caught.
                    this.mMachStepControl = new fmHyperDentWPF.Controls.MachineStepControl();
                    this.mMachStepControl.CloseStepEvent += OnMachStepCloseStep;
                    mainWindow.ShowTopControl(mMachStepControl, true);

                    // show waiting cursor after the machine selection control appears
                    Application.Current.Dispatcher.Invoke(() => { }, System.Windows.Threading.DispatcherPriority.ContextIdle);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs when the machine overlay closes. On success it assigns the chosen machine to the
        /// stored context's model and continues with the blank step. A cancel ends the command.
        /// </summary>
        private void OnMachStepCloseStep(bool success, fmHyperDentWPF.Controls.MachineStepControl control)
        {
            if (this.mMachStepControl != null)
            {
                this.mMachStepControl.CloseStepEvent -= this.OnMachStepCloseStep;
            }
            Window mainWindow = Globals.GetInstance() != null ? Globals.GetInstance().GetMainAppWindow() : null;
            dorvaViaWindow appWindow = mainWindow != null ? mainWindow as dorvaViaWindow : null;
            if (appWindow != null)
            {
                appWindow.ShowTopControl(control, false);

                if (success && control != null)
                {
                    // select interaction has ended
                    fmHyperDentWPF.DataBinding.MachineItem selectedItem = control.ViewModel != null ? control.ViewModel.SelectedItem : null;
                    if (selectedItem != null && selectedItem.Machine != null && mCc != null && mCc.Model != null)
                    {
                        mCc.Model.SetMachinetool(selectedItem.Machine);
                    }

                    // next continue with blank-load process
                    UIElement baseControlContainer = appWindow.GetBaseControlContainer();
                    // A process panel covers the base container while the blank manager is set up.
                    // If that setup fails, the command ends.
                    using (new fmWPFBase.Process.ProcessPanel(baseControlContainer as FrameworkElement))
                    {
                        if(!this.Step_BlankLoad(mCc))
                        {
                            this.FireCommandEnded();
                        }
                    }
                }
                else
                {
                    this.FireCommandEnded();
                }
            }
        }

        protected virtual bool Step_Fixture(fmInterfaceBase.Commands.CommandContext cc)
        {
            // Returns false once the fixture control holds a selection. This lets the second
            // OnBlankLoadCloseStep call, made by OnFixStepCloseStep, pass this step instead of
            // reopening the dialog.
            if (mFixStepControl != null && mFixStepControl.ViewModel is not null && mFixStepControl.ViewModel.SelectedItem is not null)
                return false;
            if (cc == null || cc.Model == null)
            {
                return false;
            }
            // An existing fixture is kept and no dialog is shown.
            if (cc.Model.GetFixture() != null)
            {
                return false;
            }
            // The suggestion is narrowed by the assigned machine and by the blank type chosen in
            // the blank manager, when they are known.
            FixtureType[] fixTypes = FixtureTypeSet.GetAll();
            SuggestFixtureType suggest = new SuggestFixtureType();
            if (cc.Model.GetMachinetool() != null)
            {
                suggest.SetSelectedMachinetool(cc.Model.GetMachinetool());
            }
            if (mBlankStepControl != null && mBlankStepControl.SelectedBlankType != null && mBlankStepControl.SelectedBlankType.BlankType != null)
            {
                suggest.SetSelectedBlankType(mBlankStepControl.SelectedBlankType.BlankType);
            }
            if (fixTypes != null)
            {
                suggest.SetAvailableFixtureTypes(fixTypes);
            }
            FixtureType[] possibleFixTypes = suggest.GetPossibleFixtureTypes();
            // No fitting fixture type means no fixture is assigned and loading continues.
            if (possibleFixTypes == null || possibleFixTypes.Length == 0)
                return false;// no dialog box needed if no alternative configurations

            bool multipleConfigs = possibleFixTypes.Length > 1;
            FixtureType suggestedType = suggest.GetSuggestedFixtureType();
            // Instances are taken from the suggested type, or from the first possible type when
            // there is no suggestion.
            string[] availableInstances = suggestedType != null ? suggestedType.GetAvailableInstances() : possibleFixTypes[0]?.GetAvailableInstances();
            bool instancesInUse = availableInstances != null && availableInstances.Length > 0;
            // A dialog is needed when more than one type fits or the type offers instances.
            // Example: one possible type with no instances skips the dialog and creates a fixture
            // from that type.
            if (multipleConfigs || instancesInUse)
            {
                dorvaViaWindow mainWindow = Globals.GetInstance().GetMainAppWindow() as dorvaViaWindow;
                if (mainWindow != null)
                {
                    (mBlankStepControl as fmHyperDentWPF.Controls.ProjectManagerStepControl)?.EnableInteraction(false);
                    // The preselection is the only type when just instances must be chosen; a
                    // suggestion overrides it.
                    FixtureType selected = (!multipleConfigs && instancesInUse) ? possibleFixTypes[0] : null; // instances only
                    if (suggestedType != null)
                    {
                        selected = suggestedType; // suggestion any
                    }
                    this.mFixStepControl = new fmHyperDentWPF.Controls.FixtureStepControl(possibleFixTypes.ToList(), selected);
                    this.mFixStepControl.CloseStepEvent += OnFixStepCloseStep;
                    mainWindow.ShowTopControl(mFixStepControl, true);
                    // show waiting cursor after the fixture selection control appears
                    Application.Current.Dispatcher.Invoke(() => { }, System.Windows.Threading.DispatcherPriority.ContextIdle);                    
                }
                return true;
            }
            else
            {
                // Exactly one type and no instances: that fixture is assigned automatically, and
                // false lets loading go on.
                var fixture = new Sylenix.Dental.Fixture(possibleFixTypes[0]); // auto fixture with default name
                cc.Model.SetFixture(fixture);
            }

            return false;
        }
        /// <summary>
        /// Runs when the fixture overlay closes. On success it builds the fixture from the chosen
        /// type and optional instance, then re-enters the blank close step. On cancel it returns to
        /// the blank manager, or ends the command when there is none.
        /// </summary>
        private void OnFixStepCloseStep(bool success, fmHyperDentWPF.Controls.FixtureStepControl control)
        {
            if (this.mFixStepControl != null)
            {
                this.mFixStepControl.CloseStepEvent -= this.OnFixStepCloseStep;
            }
            Window mainWindow = Globals.GetInstance() != null ? Globals.GetInstance().GetMainAppWindow() : null;
            dorvaViaWindow appWindow = mainWindow != null ? mainWindow as dorvaViaWindow : null;
            if (appWindow != null)
            {
                appWindow.ShowTopControl(control, false);

                if (success && control != null)
                {
                    // select interaction has ended
                    fmHyperDentWPF.DataBinding.FixtureTypeItem selectedItem = control.ViewModel != null ? control.ViewModel.SelectedItem : null;
                    if (selectedItem != null && selectedItem.FixtureType != null && mCc != null && mCc.Model != null)
                    {
                        var fixture = new Sylenix.Dental.Fixture(selectedItem.FixtureType);
                        fmHyperDentWPF.DataBinding.FixtureInstanceItem instance = control.ViewModel != null ? control.ViewModel.SelectedInstanceItem : null;
                        // The instance ID is set only when a non-empty instance was chosen.
                        if (instance != null && string.IsNullOrEmpty(instance.FixtureInstance) == false)
                        {
                            fixture.InstanceId = instance.FixtureInstance;
                        }
                        mCc.Model.SetFixture(fixture);
                    }
                    // Re-entering with success continues the load. Step_Fixture now returns false
                    // because a selection exists or a fixture is set.
                    OnBlankLoadCloseStep(true, null, this.mBlankStepControl != null ? this.mBlankStepControl.ViewModel : null);
                }                
                else if (mBlankStepControl != null)
                {
                    // Clearing the fixture control lets a later confirm in the blank manager run
                    // Step_Fixture and show the dialog again.
                    this.mFixStepControl = null;
                    (mBlankStepControl as fmHyperDentWPF.Controls.ProjectManagerStepControl)?.EnableInteraction(true);
                }
                else
                {
                    FireCommandEnded();
                }
            }
        }


        /// <summary>
        /// Builds and shows the blank manager over the main window and returns true. It returns
        /// false, ending the command, when the context or its model view is missing.
        /// </summary>
        protected virtual bool Step_BlankLoad(fmInterfaceBase.Commands.CommandContext cc)
        {
            if (cc != null && cc.ModelView != null)
            {
                fmHyperDentWPF.AppLogic.ModelViewHandler mvh = fmHyperDentWPF.AppLogic.ModelViewHandler.Instance;
                fmHyperDentWPF.AppLogic.TraySceneView traySV = mvh.TraySceneView != null ? mvh.TraySceneView : null;
                // The tray scene view's model view is preferred; the context's model view is the
                // fallback.
                fmWPFApp.ModelView.ModelView preloadMV = traySV != null && traySV.ModelView != null ? traySV.ModelView : cc.ModelView;

                if (preloadMV == null)
                {
                    // this is for developer only
                    return false;
                }

                Sylenix.Dental.BlankModel previewBlank = null;
                if (mvh != null && mvh.TraySceneView != null)
                {
                    // The tray's blank, if any, is passed as context model to the blank manager.
                    previewBlank = mvh.TraySceneView.Model;
                }

                // The manager is configured for project-manager use, with the page list and
                // preselected page of this command.
                mBlankStepControl = new fmHyperDentWPF.Controls.BlankManagerStepControl(
                    new fmHyperDentWPF.Controls.ProjectManagerStepControl.ProjectManagerParams()
                    {
                        UseProjectManager = true,
                        HideManagerIfEmpty = false,
                        TypeDefault = fmHyperDentWPF.Controls.BlankTypeDefault.InSelectedTypeCategory,
                        PreSelectedPageID = this.PreSelectedBlankPageID,
                        AllowedPageIDs = this.AllowedPageIDs,
                        ContextModel = previewBlank
                    }
                );
                // The control's UpdateFromParts request is forwarded to this command's own event.
                mBlankStepControl.UpdateFromParts += this.OnUpdateFromParts;
                mBlankStepControl.CloseStepEvent += this.OnBlankLoadCloseStep;

                dorvaViaWindow mainWindow = Globals.GetInstance().GetMainAppWindow() as dorvaViaWindow;
                if (mainWindow != null)
                {
                    // show Blank Load ProjectManager
                    mainWindow.ShowDeactivationMask(false);
                    mainWindow.ShowTopControl(mBlankStepControl, true);
                }

                return true;
            }

            return false;
        }

        public delegate List<NestedPart> UpdateFromPartsHandler();
        public event UpdateFromPartsHandler UpdateFromParts;

        /// <summary>
        /// Returns the subscriber's part list, or null when nobody has subscribed.
        /// </summary>
        private List<NestedPart> OnUpdateFromParts()
        {
            if (this.UpdateFromParts != null)
            {
                return this.UpdateFromParts();
            }

            return null;
        }

        /// <summary>
        /// Close-Step: The blank is loaded -> close 'blank load' step. If we were doing a step process, probably we are finished now (done or interrupted)
        /// </summary>
        private void OnBlankLoadCloseStep(bool success, fmHyperDentWPF.DataBinding.ProjectItem projectItem, fmHyperDentWPF.Controls.ProjectManagerViewModel viewModel)
        {
            // The success branch runs the remaining steps in order: fixture for new blanks, slot
            // selection if needed, then the actual create or open. Any step that opens an overlay
            // returns early, and its handler continues.
            if (success && mBlankStepControl != null)
            {
                // createNew ... show Fixture selection
                if (mBlankStepControl.Creation == fmHyperDentWPF.Controls.BlankManagerStepControl.CreationMode.createNew && this.Step_Fixture(mCc))
                {
                    // The fixture overlay is open; OnFixStepCloseStep calls this method again when
                    // it closes.
                    return;
                }
                // slot selection is needed (in case of exisitng RH6 content)
                int cnt = 0;
                // Slot selection is skipped when a blank was focused through the context menu,
                // because that blank already defines the slot. When it is shown, OnSlotCloseStep
                // finishes the load.
                bool needed = mBlankStepControl.IsSlotSelectionNeeded(out cnt);
                if (needed && fmHyperDentWPF.AppLogic.LoadObjectHandler.Instance.BlankModelUserFocused == null && this.Step_SlotSelection(mCc))
                {
                    return;
                }

                // Example: -1 becomes slot 0.
                int loadSlotIdx = mBlankStepControl.SelectedSlotIdx; // note: negative means empty slot #0 if there is one
                if (loadSlotIdx < 0)
                {
                    loadSlotIdx = 0;
                }

                // override the selection if context menu was used to load blank from an empty slot:
                if (fmHyperDentWPF.AppLogic.LoadObjectHandler.Instance.BlankModelUserFocused != null)
                {
                    // The focused blank's position among the model's blanks becomes the slot. If
                    // it is not found, the earlier index stays.
                    DomainModel model = this.Model;
                    if (model != null)
                    {
                        for (uint i = 0; i < model.CountBlankmodels(); i++)
                        {
                            BlankModel bl = model.GetBlankmodelAt(i);
                            if (bl != null && bl == fmHyperDentWPF.AppLogic.LoadObjectHandler.Instance.BlankModelUserFocused)
                            {
                                loadSlotIdx = (int)i;
                            }
                        }
                    }
                }

                switch (mBlankStepControl.Creation)
                {
                    case fmHyperDentWPF.Controls.BlankManagerStepControl.CreationMode.createNew:
                        fmHyperDentWPF.DataBinding.BlankTypeItem selectedBlankType = mBlankStepControl.SelectedBlankType;
                        fmHyperDentWPF.Controls.NewBlankViewModel blankViewModel = mBlankStepControl.BlankViewModel;
                        // Nothing is created when the type or the view model is missing.
                        if (selectedBlankType != null && blankViewModel != null)
                        {
                            using (new fmWPFBase.Process.ProcessPanel(mBlankStepControl))
                            {
                                DomainModel model = this.Model;
                                // Unset scalings default to 1, so a type without scaling loads at
                                // its original size. On failure the method returns and leaves the
                                // blank manager open without ending the command.
                                if (!this.CreateNewBlank(
                                    model,
                                    (uint)loadSlotIdx,
                                    selectedBlankType.BlankType,
                                    selectedBlankType.ScalingX.HasValue ? (double)selectedBlankType.ScalingX.Value : 1,
                                    selectedBlankType.ScalingY.HasValue ? (double)selectedBlankType.ScalingY.Value : 1,
                                    selectedBlankType.ScalingZ.HasValue ? (double)selectedBlankType.ScalingZ.Value : 1,
                                    blankViewModel.NameIdentification, blankViewModel.ExternalID, blankViewModel.Charge))
                                {
                                    // user selected blank type could not be loadad
                                    return;
                                }
                            }
                        }
                        break;

                    case fmHyperDentWPF.Controls.BlankManagerStepControl.CreationMode.opened:
                        {
                            // The project passed with the event wins over the control's current
                            // selection.
                            fmHyperDentWPF.DataBinding.ProjectItem selProject = projectItem != null ? projectItem : mBlankStepControl.SelectedProject;

                            if (selProject != null && selProject.PartCollection.Count > 0 && mPartsBefore.Count > 0)
                            {
                                // if blank is single part blank and we carry parts --> do not load parts
                                var blankTypeSet = new BlankTypeSet().GetAll();
                                BlankType blankType = null;
                                foreach (var bt in blankTypeSet)
                                {
                                    if (bt is not null && bt.Name == selProject.OriginalBlankTypeName)
                                    {
                                        blankType = bt;
                                        break;
                                    }
                                }
                                var blankGeometry = blankType?.Geom;
                                // Single-element and prefab-abutment blanks do not take the
                                // project's parts while parts are being carried. The project's
                                // part names are reported as not loaded, and the method returns
                                // without loading.
                                if (blankGeometry?.IsPrefabAbutmentBlank == true || blankGeometry?.IsSingleElementBlank == true)
                                {
                                    //no need to load parts for the blank
                                    List<string> partNames = new(selProject.PartCollection.Count);
                                    foreach (var prt in selProject.PartCollection)
                                    {
                                        partNames.Add(prt);
                                    }
                                    dorvaVia.Companion.WizardStep_LoadPartsIntoBlank.EvaluatePartsNotLoaded(partNames); // show message, and also save MA analysis record for QA
                                    return;
                                }
                            }


                            // The view model's file path is tried first. The project's database
                            // file is used only when no path is set and the file exists on disk.
                            string blankFilePath = mBlankStepControl.ViewModel != null ? mBlankStepControl.ViewModel.FilePath : string.Empty;
                            if (string.IsNullOrEmpty(blankFilePath) == false)
                            {
                                dorvaViaWindow appWindow = Globals.GetInstance().GetMainAppWindow() as dorvaViaWindow;
                                if (appWindow == null)
                                {
                                    break;
                                }
                                using (new fmWPFBase.Process.ProcessPanel(mBlankStepControl))
                                {
                                    // A failed load returns early, so the command stays open on
                                    // the blank manager.
                                    if (!appWindow.LoadBlank(blankFilePath, (uint)loadSlotIdx))
                                    {
                                        // user selected blank file could not be loadad
                                        return;
                                    }
                                }
                            }
                            else if (selProject != null && File.Exists(selProject.DatabaseFile))
                            {
                                dorvaViaWindow appWindow = Globals.GetInstance().GetMainAppWindow() as dorvaViaWindow;
                                if (appWindow == null)
                                {
                                    break;
                                }
                                using (new fmWPFBase.Process.ProcessPanel(mBlankStepControl))
                                {
                                    if (!appWindow.LoadBlank(selProject.DatabaseFile, (uint)loadSlotIdx))
                                    {
                                        // user selected blank file could not be loadad
                                        return;
                                    }
                                }
                            }
                        }
                        break;
                }

                // blank has been loaded -> finish this function in base.
                mBlankLoadStep = BlankLoadStep.BlankLoadComplete;
                // The handler is removed so this control cannot trigger a second load; PostExecute
                // removes it again harmlessly.
                mBlankStepControl.CloseStepEvent -= this.OnBlankLoadCloseStep;
            }
            else
            {
                // Failure or cancel: a machine or fixture that was not there before this command
                // is removed again.
                DomainModel model = this.Model;
                if(model != null)
                {
                    if(!MachineLoadedBefore)
                        model.SetMachinetool(null);
                    if(!FixtureLoadedBefore)
                        model.SetFixture(null);
                }
            }

            FireCommandEnded();
        }


        /// <summary>
        /// Hides the disabled blank manager and shows the slot chooser, then copies the blank
        /// choices into fields for OnSlotCloseStep. Returns false without a context or model view.
        /// </summary>
        protected virtual bool Step_SlotSelection(fmInterfaceBase.Commands.CommandContext cc)
        {
            if (cc != null && cc.ModelView != null)
            {
                dorvaViaWindow mainWindow = Globals.GetInstance().GetMainAppWindow() as dorvaViaWindow;
                if (mainWindow != null)
                {
                    // disable interaction of the window behind the slot selection control
                    if (mBlankStepControl != null)
                    {
                        (mBlankStepControl as fmHyperDentWPF.Controls.ProjectManagerStepControl)?.EnableInteraction(false);
                        mainWindow.ShowTopControl(mBlankStepControl, false);
                    }

                    // show SlotSelection step control
                    mSlotStepControl = new fmHyperDentWPF.Controls.SlotStep3DControl(cc, BlankModelChooseMode.modeOpenClose, null, 0);
                    mSlotStepControl.CloseStepEvent += this.OnSlotCloseStep;
                    mainWindow.ShowDeactivationMask(false);
                    mainWindow.ShowTopControl(mSlotStepControl, true);                
                    
                    // show waiting cursor after the slot selection control appears
                    Application.Current.Dispatcher.Invoke(() => { }, System.Windows.Threading.DispatcherPriority.ContextIdle);
                                        

                    if (mBlankStepControl != null)
                    {
                        // These copies are needed because OnSlotCloseStep works from the fields,
                        // not from the blank control.
                        mCreationMode = mBlankStepControl.Creation;
                        mBlankViewModel = mBlankStepControl.BlankViewModel;
                        mBlankTypeItem = mBlankStepControl.SelectedBlankType;
                        mProjectItem = (mBlankStepControl as fmHyperDentWPF.Controls.ProjectManagerStepControl).SelectedProject;
                        mProjectFilePath = (mBlankStepControl as fmHyperDentWPF.Controls.ProjectManagerStepControl).ViewModel.FilePath;
                    }

                    // zoom out
                    var cmdHandler = fmInterfaceBase.Commands.CommandHandler.GetInstance();
                    if (cmdHandler != null)
                    {
                        cmdHandler.CommandExe(new fmInterfaceBase.Commands.ZoomAll());
                    }
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs when the slot overlay closes. On success it creates or opens the blank in the
        /// chosen slot and ends the command. On cancel or load failure it closes the slot overlay
        /// and returns to the blank manager.
        /// </summary>
        private void OnSlotCloseStep(bool success, int blankModelIdx, Sylenix.Dental.BlankModel blankModel, fmInterfaceBase.Interaction.Point cursorPos)
        {
            dorvaViaWindow mainWindow = Globals.GetInstance().GetMainAppWindow() as dorvaViaWindow;
            if (mainWindow == null)
            {
                return;
            }

            if (mSlotStepControl != null)
            {
                mSlotStepControl.CloseStepEvent -= this.OnSlotCloseStep;
            }

            UIElement baseControlContainer = mainWindow.GetBaseControlContainer();

            bool failed = false;
            if (success)
            {
                // A negative slot index is treated as slot 0, as in OnBlankLoadCloseStep.
                int index = blankModelIdx;
                if (index < 0)
                {
                    index = 0;
                }


                bool success2 = false;
                // The copied creation mode decides between creating and opening; both use the
                // process panel over the base container.
                switch (mCreationMode)
                {
                    case fmHyperDentWPF.Controls.BlankManagerStepControl.CreationMode.createNew:
                        if (mBlankTypeItem == null || mBlankViewModel == null)
                        {
                            break;
                        }

                        using (new fmWPFBase.Process.ProcessPanel(baseControlContainer as FrameworkElement))
                        {
                            DomainModel model = this.Model;
                            bool result = CreateNewBlank(model,
                                (uint)index,
                                mBlankTypeItem.BlankType,
                                mBlankTypeItem.ScalingX.HasValue ? (double)mBlankTypeItem.ScalingX.Value : 1,
                                mBlankTypeItem.ScalingY.HasValue ? (double)mBlankTypeItem.ScalingY.Value : 1,
                                mBlankTypeItem.ScalingZ.HasValue ? (double)mBlankTypeItem.ScalingZ.Value : 1,
                                mBlankViewModel.NameIdentification, mBlankViewModel.ExternalID, mBlankViewModel.Charge);
                            if(!result)
                            {
                                failed = true;
                            }
                            success2 = result;
                        }
                        break;

                    case fmHyperDentWPF.Controls.BlankManagerStepControl.CreationMode.opened:
                        {
                            // Same order as in OnBlankLoadCloseStep: the copied file path first,
                            // then the project's database file if it exists.
                            string blankFilePath = mProjectFilePath;
                            if (string.IsNullOrEmpty(blankFilePath) == false)
                            {
                                using (new fmWPFBase.Process.ProcessPanel(baseControlContainer as FrameworkElement))
                                {
                                    success2 = mainWindow.LoadBlank(blankFilePath, (uint)index);
                                    if(!success2)
                                    {
                                        failed = true;
                                    }
                                }
                            }
                            else if (mProjectItem != null && File.Exists(mProjectItem.DatabaseFile))
                            {
                                using (new fmWPFBase.Process.ProcessPanel(baseControlContainer as FrameworkElement))
                                {
                                    success2 = mainWindow.LoadBlank(mProjectItem.DatabaseFile, (uint)index);
                                    if(!success2)
                                    {
                                        failed = true;
                                    }
                                }
                            }
                        }
                        break;
                }

                // Without a failure the command always ends here. If nothing was loaded, for
                // example with missing choices, the status stays None, so PostExecute moves no
                // parts.
                if (failed == false)
                {
                    mBlankStepControl.CloseStepEvent -= this.OnBlankLoadCloseStep;
                    if (success2)
                    {
                        // blank has been loaded -> finish this function in base.
                        mBlankLoadStep = BlankLoadStep.BlankLoadComplete;
                    }
                    this.FireCommandEnded();
                }
            }
            else
            {
                // A cancel in the slot overlay is handled like a failed load and returns to the
                // blank manager.
                failed = true;
            }

            // The slot overlay is torn down and the blank manager is shown and enabled again, so
            // the user can choose anew.
            if (failed == true)
            {
                // close the slot selection
                if (mSlotStepControl != null)
                {
                    mainWindow.ShowTopControl(mSlotStepControl, false);
                    mSlotStepControl.OnClosing();
                    mSlotStepControl.OnRelease();
                    mSlotStepControl = null;
                }

                // return to the blank load
                if (mBlankStepControl != null)
                {
                    (mBlankStepControl as fmHyperDentWPF.Controls.ProjectManagerStepControl)?.EnableInteraction(true);
                    mainWindow.ShowTopControl(mBlankStepControl, true);
                }                
            }
        }

        /// <summary>
        /// Creates a blank by executing the LoadBlank command for the given slot, with zoom-out
        /// turned off. It returns false when there is no model, no main window or the command
        /// fails. On success the blank in that slot is recorded as last loaded for PostExecute.
        /// </summary>
        protected bool CreateNewBlank(DomainModel model, uint slotIdx, BlankType type, double scalingX, double scalingY, double scalingZ, string name, string extID, string charge)
        {
            if (model == null)
            {
                return false;
            }

            fmHyperDentWPF.AppLogic.LoadObjectHandler.Instance?.Clear_LastBlankLoaded();

            var mainWindow = Globals.GetInstance().GetMainAppWindow() as dorvaViaWindow;
            if (mainWindow != null)
            {
                var cmd = new fmHyperDent.Commands.LoadBlank(scalingX, scalingY, scalingZ, type, name, extID, charge, slotIdx) { ZoomOut = false };
                bool cmdSuccess = fmInterfaceBase.Commands.CommandHandler.GetInstance()?.CommandExe(cmd) ?? false;
                if (cmdSuccess == false)
                {
                    return false;
                }
                // The blank is read back from the slot just filled and reported through the
                // blank-changed event.
                fmHyperDentWPF.AppLogic.LoadObjectHandler.Instance.SetModel_LastBlankLoaded(model.GetBlankmodelAt(slotIdx));
                fmWPFApp.AppLogic.AppEvents.GetInstance()?.RaiseBlankModelChanged(model.GetBlankmodelAt(slotIdx));

                // The type ID is stored as the last used blank type.
                Sylenix.Dental.AppGlobals.Instance()?.SetValue("lastUsedBlankTypeID", type.ID);
                // The stored blank index rises by one only when both indexing settings are true.
                // Example: with both on, savedBlank_LastIndex 7 becomes 8.
                if ((bool)Sylenix.Dental.AppGlobals.Instance().GetValue("savedBlanks_AutoNamingParams_Indexing"))
                {
                    if ((bool)Sylenix.Dental.AppGlobals.Instance().GetValue("savedBlanks_AutoNamingParams_Indexing_Sequential"))
                    {
                        int lastIndex = (int)Sylenix.Dental.AppGlobals.Instance().GetValue("savedBlank_LastIndex");
                        lastIndex++;
                        Sylenix.Dental.AppGlobals.Instance().SetValue("savedBlank_LastIndex", lastIndex);
                    }
                }

                return true;
            }

            return false;
        }


        #endregion


        #region Other functions

        /// <summary>
        /// Determine if the page is allowed. Page ID can't be null and must be included in the list (if list is not empty).
        /// </summary>
        protected bool IsPageAllowed(string pageID)
        {
            // A null or empty list allows every page. Otherwise a null or empty ID is refused, and
            // any other ID must be in the list.
            if (mAllowedPageIDs == null || mAllowedPageIDs.Count == 0)
            {
                return true;// all is allowed, no check
            }
            if (string.IsNullOrEmpty(pageID))
            {
                return false;
            }

            return mAllowedPageIDs.Contains(pageID);
        }

        /// <summary>
        /// ID for the page to be pre-selected (null = none)
        /// </summary>
        protected string PreSelectedBlankPageID
        {
            // A fixed page ID passed to the blank manager as its preselected page.
            get { return "evaluateManagerOrNew"; }
        }

        /// <summary>
        /// Inform the active ProjectManagerPageControl to update the current page
        /// </summary>
        public void UpdateNeeded()
        {
            (mBlankStepControl as fmHyperDentWPF.Controls.ProjectManagerStepControl)?.UpdateNeeded();
        }

        #endregion

        #region BlankLoadStep Enumerator

        /// <summary>
        /// Blank Load Step
        /// </summary>
        public enum BlankLoadStep
        {
            /// <summary>
            /// None until loading succeeds; BlankLoadComplete afterwards.
            /// </summary>
            None = 0,
            BlankLoadComplete,
        }

        #endregion
    }
}
