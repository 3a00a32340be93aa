/*
 * Drives the application's step-based workflow as a single shared object. String mode keys are
 * mapped to step objects, one step is made current, the previous and next step lists are filled,
 * and WizardStepChangedEvent tells listeners about the change. The constructor subscribes to the
 * static step-button events, to command enablement checks and to operation insert and remove
 * events. OnInitializeModelViews and StartWorkflow later hook the scene views, file drops and
 * selection, and Destroy detaches all of these handlers. A single cached step lets temporary
 * steps, such as nested prepare, machine fixture, operation panels and blank loading, hand control
 * back to the step that was active before them.
 */
using Sylenix.Dental;
using Sylenix.Utils;
using fmHyperDentWPF.AppLogic;
using fmHyperDentWPF.Commands;
using fmHyperDentWPF.Controls;
using fmHyperDentWPF.Operation;
using fmInterfaceBase.AppLogic;
using fmInterfaceBase.Commands;
using fmInterfaceBase.Interaction.Graphics;
using fmUtilities;
using fmWPFApp;
using fmWPFApp.Commands;
using fmWPFApp.Controls;
using fmWPFBase;
using fmWPFBase.Interfaces;
using fmWPFBase.Process;
using fmWPFBase.Utilities;
using fmWPFBase.Window;
using InfoBox;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using dorvaVia.Controls;

namespace dorvaVia.Companion
{
    /// <summary>
    /// Implements IDestroyable so that its subscriptions to static and singleton events can be
    /// released through Destroy. The private constructor together with Instance means only one
    /// manager is ever created.
    /// </summary>
    public class WizardStepManager : IDestroyable
    {
        private WizardStep mWizardStep_Current;
        public WizardStep WizardStep_Current
        {
            get { return this.mWizardStep_Current; }
            // The outgoing step is ended only if it has not ended already, so StepEnd does not run
            // twice. The new step is then stored in both properties and begun. Assigning the step
            // that is already current ends it and restarts it. Assigning null only ends the old
            // step.
            set
            {
                // last step has ended ?
                if (this.mWizardStep_Current != null && !this.mWizardStep_Current.HasEnded)
                {
                    this.mWizardStep_Current.StepEnd();
                }

                this.mWizardStep_Current = value;
                // Both properties now point at the new step. The overlay-style SetStep methods
                // later move only the inclusive property.
                this.WizardStep_CurrentInclusive = value;

                if (this.mWizardStep_Current != null)
                {
                    this.mWizardStep_Current.StepBegin();
                }
            }
        }

        /// <summary>
        /// Holds the step that was last reported to listeners. This includes overlay steps (load
        /// blank, change blank, open blank, open model, parts into blank), which set this property
        /// without replacing WizardStep_Current, so their StepBegin is called directly instead of
        /// through the setter.
        /// </summary>
        public WizardStep WizardStep_CurrentInclusive { get; private set; }

        private DomainModel mModel;
        private BlankModel mBlankModel;

        /// <summary>
        /// These lists are handed by reference to WizardStepChangedEvent, and each SetStep method
        /// clears and refills them. A listener that keeps the lists will therefore see later
        /// transitions.
        /// </summary>
        public List<WizardStep> WizardSteps_Prev = new List<WizardStep>();
        public List<WizardStep> WizardSteps_Next = new List<WizardStep>();

        public event WizardStepChangedHandler WizardStepChangedEvent;

        /// <summary>
        /// A single slot for the step to return to. CacheCurrentStep writes it and
        /// RestoreCachedStep reads it. Restoring does not reset it, so a later restore can return
        /// to the same step again.
        /// </summary>
        WizardStep mCachedWizardStep;

        private static WizardStepManager mInstance;
        /// <summary>
        /// Created lazily on first access. Creating it runs the constructor, which subscribes to
        /// the static button events and to other singletons.
        /// </summary>
        public static WizardStepManager Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new WizardStepManager();
                }

                return mInstance;
            }
        }

        /// <summary>
        /// The blank file path and the slot picker control, kept between OnSlotSelection and
        /// OnSlotCloseStep.
        /// </summary>
        string mFile;
        SlotStepControl mSlotStepControl;

        /// <summary>
        /// Subscribes to the static events of both step-button types, to the command handler and to
        /// the operation manager. The button events are static, so these subscriptions keep this
        /// instance reachable until Destroy removes the same handlers.
        /// </summary>
        private WizardStepManager()
        {
            this.InitializeSteps();

            WizardStepButton.WizardStepRequestEvent += this.OnWizardStepRequest;
            WizardStepButton.WizardStepCanExeEvent += this.OnWizardStepCanExe;
            WizardStepCommandButton.WizardStepRequestEvent += this.OnWizardStepRequest;
            WizardStepCommandButton.WizardStepCanExeEvent += this.OnWizardStepCanExe;

            CommandHandler handler = CommandHandler.GetInstance();
            // If the command handler does not exist yet when the singleton is created, this
            // instance never filters command enablement.
            if (handler != null)
            {
                handler.CommandCanExeInContextEvent += this.OnCommandCanExeInContext;
            }

            SetModeOperationManager.Instance.InsertControl += this.OnSetModeOperation_InsertControl;
            SetModeOperationManager.Instance.RemoveControl += this.CloseOperation;
        }

        private void InitializeSteps()
        {
        }

        /// <summary>
        /// Dispatches a mode key to its transition by comparing it with each step type's ID in
        /// turn. An unknown key changes nothing apart from the command requery at the end. Several
        /// OK keys lead to a follow-up step rather than to their own step: the load-parts OK key
        /// goes to check-up, and the check-up OK key runs the calculation. paramObjs is read only
        /// for the nested prepare key and the set-operation key.
        /// </summary>
        public void SetToWizardStep(string modeKey, params object[] paramObjs)
        {
            // A null or empty key returns before the requery at the end, so command states are not
            // refreshed.
            if (string.IsNullOrEmpty(modeKey)) return;

            if (modeKey == WizardStep_LoadParts.ID)
            {
                this.SetStep_LoadParts();
            }
            else if (modeKey == WizardStep_LoadParts_OK.ID)
            {
                this.SetStep_CheckUp();
            }
            else if (modeKey == WizardStep_LoadBlank.ID)
            {
                this.SetStep_LoadBlank();
            }
            else if (modeKey == WizardStep_ChangeBlank.ID)
            {
                this.SetStep_ChangeBlank();
            }
            else if (modeKey == WizardStep_LoadPartsIntoBlank.ID)
            {
                this.SetStep_LoadPartsIntoBlank();
            }
            else if (modeKey == WizardStep_OpenBlank.ID)
            {
                this.SetStep_OpenBlank();
            }
            else if (modeKey == WizardStep_Prepare.ID)
            {
                this.SetStep_Prepare();
            }
            else if (modeKey == WizardStep_PreparePartNested.ID)
            {
                // cache current step
                this.CacheCurrentStep();

                // get featureDataObjects if available
                List<object> dataObjects = null;
                // Only the first parameter is used, and only when it is a List<object>. Anything
                // else becomes null, which makes SetStep_PrepareCollection require a selected free
                // part instead.
                object obj = (paramObjs != null && paramObjs.Length > 0) ? paramObjs[0] : null;
                dataObjects = obj as List<object>;

                // start step
                this.SetStep_PrepareCollection(dataObjects);
            }
            else if (modeKey == WizardStep_PreparePartNested_OK.ID)
            {
                // Re-enters this method with the OK key, which either finishes an in-queue prepare
                // or restores the cached step.
                this.SetToWizardStep(WizardStep_OK.ID);
            }
            else if (modeKey == WizardStep_PrepareInqueue.ID)
            {
                this.SetStep_PreparePart();
            }
            else if (modeKey == WizardStep_PreparePartInqueue_OK.ID)
            {
                // inqueue finish part in HD

                if (WizardStep_PreparePartInqueue_OK.Instance.PartsLoadIntoBlank)
                {
                    // load parts into blank from last prepare
                    this.SetStep_LoadParts();
                    // The load-parts step is entered first. Then the load-part operation control,
                    // if the scene view has one, is attached to the focused parts while the
                    // follow-up step runs, and detached afterwards.
                    var operationCtrl = fmHyperDentWPF.AppLogic.ModelViewHandler.Instance?.LoadPartSceneView?.OperationView as LoadPartOperationControl;
                    operationCtrl?.AttachToFocusedParts();

                    // next step, depending on situation
                    if (WizardStep_PreparePartInqueue_OK.Instance.NextStepID == WizardStep_LoadBlank.ID)
                    {
                        this.SetStep_LoadBlank();
                    }
                    else if (WizardStep_PreparePartInqueue_OK.Instance.NextStepID == WizardStep_LoadPartsIntoBlank.ID)
                    {
                        this.SetStep_LoadPartsIntoBlank();
                    }

                    // reset
                    WizardStep_PreparePartInqueue_OK.Instance.SetPartsLoadIntoBlank(false);
                    operationCtrl?.DetachFromFocusedParts();

                }
                else
                {
                    // just parts were prepared
                    this.SetStep_LoadParts();
                }
            }
            else if (modeKey == WizardStep_Blanks.ID)
            {
                this.SetStep_Blanks();
            }
            else if (modeKey == WizardStep_OpenModel.ID)
            {
                this.SetStep_OpenModel();
            }
            else if (modeKey == WizardStep_Nesting.ID)
            {
                this.SetStep_Nesting();
            }
            else if (modeKey == WizardStep_Connectors.ID)
            {
                this.SetStep_Connectors();
            }
            else if (modeKey == WizardStep_CheckUp.ID)
            {
                this.SetStep_CheckUp();
            }
            else if (modeKey == WizardStep_CheckUp_OK.ID)
            {
                this.SetStep_RunCalculation();
            }
            else if (modeKey == WizardStep_Calculate.ID)
            {
                this.SetStep_Calculate();
            }
            else if (modeKey == WizardStep_EnvMachineFixture.ID)
            {
                // cache current step
                this.CacheCurrentStep();

                // start step
                this.SetStep_EnvMachineFixture();
            }
            else if (modeKey == WizardStep_OK.ID)
            {
                // While the in-queue prepare step is current, OK finishes it the same way as the
                // in-queue OK key does. For any other current step, OK returns to the cached step.
                if (WizardStep_Current != null && WizardStep_Current is WizardStep_PrepareInqueue)
                {
                    // inqueue finish part in apostrof

                    if (WizardStep_PreparePartInqueue_OK.Instance.PartsLoadIntoBlank)
                    {
                        // load parts into blank from last prepare
                        this.SetStep_LoadParts();
                        var operationCtrl = fmHyperDentWPF.AppLogic.ModelViewHandler.Instance?.LoadPartSceneView?.OperationView as LoadPartOperationControl;
                        operationCtrl?.AttachToFocusedParts();

                        // next step, depending on situation
                        if (WizardStep_PreparePartInqueue_OK.Instance.NextStepID == WizardStep_LoadBlank.ID)
                        {
                            this.SetStep_LoadBlank();
                        }
                        else if (WizardStep_PreparePartInqueue_OK.Instance.NextStepID == WizardStep_LoadPartsIntoBlank.ID)
                        {
                            this.SetStep_LoadPartsIntoBlank();
                        }

                        // reset
                        WizardStep_PreparePartInqueue_OK.Instance.SetPartsLoadIntoBlank(false);
                        operationCtrl?.DetachFromFocusedParts();

                    }
                    else
                    {
                        // just parts were prepared
                        this.SetStep_LoadParts();
                    }
                }
                else
                {
                    // Captured before restoring because RestoreCachedStep replaces
                    // WizardStep_Current. If nothing is cached, the current step stays as it is,
                    // but EndComparable still runs when that step is the nested prepare step.
                    WizardStep prevStep = this.WizardStep_Current;
                    this.RestoreCachedStep();

                    // tilt changes of the prepare in collection step: not every restored step checks them
                    if (prevStep == WizardStep_PreparePartNested.Instance)
                    {
                        WizardStep_PreparePartNested.Instance.EndComparable();
                    }
                }
            }
            else if (modeKey == WizardStep_Cancel.ID)
            {
                // (user) cancel
                if (WizardStep_Current != null && WizardStep_Current is WizardStep_PrepareInqueue)
                {
                    // reset
                    CommandHandler commandHandler = CommandHandler.GetInstance();
                    // Cancel acts only while the in-queue prepare step is current. It ends running
                    // commands, resets the operation control's mode, clears the prepare selection
                    // and removes every part from the prepare model.
                    commandHandler?.EndAllCommands();

                    dorvaViaWindow wnd = Globals.GetInstance().GetMainAppWindow() as dorvaViaWindow;
                    if (wnd != null)
                    {
                        // Searches the window's visual tree for the control, passing an empty
                        // name.
                        VisualUtil.FindChild<PrepareInqueueOperationControl>(wnd, string.Empty)?.SetNoMode();
                    }

                    PrepareInqueueSceneView prepareSceneView = ModelViewHandler.Instance?.PreparePartSceneView;
                    BlankModel prepareModel = prepareSceneView?.Model;
                    NestedPart[] prepareParts = prepareModel?.GetParts();
                    ObjectSelection prepareSelection = prepareSceneView.ObjectSelection;
                    if (prepareSelection != null)
                    {
                        prepareSelection.Clear();
                    }

                    if (prepareParts != null)
                    {
                        // Each part is unlinked from the prepare model before it is marked deleted
                        // and disposed.
                        foreach (NestedPart preparePart in prepareParts)
                        {
                            if (preparePart != null)
                            {
                                prepareModel.UnlinkNestedPart(preparePart);
                                preparePart.SetDeleted();
                                preparePart.Dispose();
                            }
                        }
                    }

                    // If the step never loaded content, the window is masked once rendering has
                    // settled and no new step is set, so the in-queue step stays current.
                    // Otherwise the workflow moves on to check-up.
                    if (!WizardStep_Current.ContentWasLoaded)
                    {
                        WindowUtil.WaitForRendering();
                        if (wnd != null)
                        {
                            wnd.ShowDeactivationMask(true);
                        }
                    }
                    else
                    {
                        this.SetStep_CheckUp();
                    }
                }
            }
            else if (modeKey == WizardStep_SetOperation.ID)
            {
                // Takes the first FrameworkElement and the first non-empty label from paramObjs,
                // in any order. A later string or LocString is used only if the label is still
                // empty. For example, (element, locString, "x") takes the locString's text unless
                // that text is empty.
                FrameworkElement frameworkElement = null;
                string label = string.Empty;

                if (paramObjs != null)
                {
                    // enum arguments
                    foreach (var paramObj in paramObjs)
                    {
                        if (paramObj != null)
                        {
                            if (paramObj is FrameworkElement pFrameworkElement)
                            {
                                if (frameworkElement == null)
                                {
                                    frameworkElement = pFrameworkElement;
                                }
                            }

                            if (paramObj is string pLabel)
                            {
                                if (string.IsNullOrEmpty(label))
                                {
                                    label = pLabel;
                                }
                            }

                            if (paramObj is LocString pLocString)
                            {
                                if (string.IsNullOrEmpty(label))
                                {
                                    label = pLocString.GetString();
                                }
                            }
                        }
                    }
                }

                // If no element was found, SetStep_SetOperation returns without changing the step.
                this.SetStep_SetOperation(frameworkElement, label);
            }
            else if (modeKey == WizardStep_SetOperation_OK.ID)
            {
                this.SetStep_CheckUp();
            }

            // Makes WPF re-evaluate CanExecute on all commands, so step buttons reflect the new
            // state.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// The operation step itself is never cached, so operations opened from other operations
        /// keep pointing back at the step underneath. With no current step, null is cached, and a
        /// later restore then does nothing.
        /// </summary>
        public void CacheCurrentStep()
        {
            // null and "operation step" check
            if (WizardStep_Current is WizardStep_SetOperation)
            {
                return;
            }

            this.mCachedWizardStep = WizardStep_Current;
        }

        /// <summary>
        /// Re-enters the cached step through its SetStep method rather than assigning it, so the
        /// previous and next lists and the change event are rebuilt. Any cached step that is not
        /// listed here, such as nested prepare or machine fixture, leaves the current step
        /// unchanged.
        /// </summary>
        public void RestoreCachedStep()
        {
            if (this.mCachedWizardStep == null)
            {
                return;
            }

            if (this.mCachedWizardStep == WizardStep_Prepare.Instance)
            {
                this.SetStep_Prepare();
            }
            else if (this.mCachedWizardStep == WizardStep_Blanks.Instance)
            {
                this.SetStep_Blanks();
            }
            else if (this.mCachedWizardStep == WizardStep_Nesting.Instance)
            {
                this.SetStep_Nesting();
            }
            else if (this.mCachedWizardStep == WizardStep_Connectors.Instance)
            {
                this.SetStep_Connectors();
            }
            else if (this.mCachedWizardStep == WizardStep_LoadParts.Instance)
            {
                this.SetStep_LoadParts();
            }
            else if (this.mCachedWizardStep == WizardStep_CheckUp.Instance)
            {
                this.SetStep_CheckUp();
            }
            else if (this.mCachedWizardStep == WizardStep_Calculate.Instance)
            {
                this.SetStep_Calculate();
            }
        }

        /// <summary>
        /// A button press carries a progress item whose mode key goes through the normal dispatch,
        /// with no parameters.
        /// </summary>
        private void OnWizardStepRequest(ProgressItem progressItem)
        {
            if (progressItem == null) return;

            this.SetToWizardStep(progressItem.ModeKey);
        }

        /// <summary>
        /// Refuses every step button while a calculation runs or the machine connection is running.
        /// The progress item is not inspected, so all steps are treated the same. Without a
        /// calculation handler, all steps are allowed.
        /// </summary>
        private bool OnWizardStepCanExe(ProgressItem progressItem)
        {
            // disallow change to different step modes while calculating
            CalculationHandler calcHndl = CalculationHandler.Instance;
            if (calcHndl != null)
            {
                if (calcHndl.IsCalculating())
                {
                    return false;
                }

                if (calcHndl.MachineConnect != null && calcHndl.MachineConnect.IsRunning)
                {
                    return false;
                }
            }

            return true;
        }

        public void OnMainWindowLoad(Window wnd)
        {
            this.StartWorkflow();
        }

        /// <summary>
        /// Pumps the dispatcher synchronously with empty work items at ApplicationIdle priority
        /// until no macro is pending. This lets queued UI work run without leaving the UI thread,
        /// and it blocks for as long as a macro stays pending.
        /// </summary>
        public void OnMainWindowReady(Window wnd)
        {
            var macroHandler = MacroHandler.GetInstance();
            if (macroHandler != null)
            {
                while (macroHandler.IsMacroPending)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                    }, System.Windows.Threading.DispatcherPriority.ApplicationIdle);
                }
            }

            WindowUtil.WaitForRendering();
        }

        /// <summary>
        /// When raised off the UI thread, it re-enters itself synchronously through the dispatcher,
        /// so the body runs only on the UI thread.
        /// </summary>
        private void OnObjectAdded(object parent, object sender)
        {
            if (System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                var _ = sender as NestedPart;
            }
            else
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    this.OnObjectAdded(parent, sender);
                }));

                return;
            }
        }

        /// <summary>
        /// Handles a file drop on the nesting view. Only the first file is used and a shortcut is
        /// resolved first. The out flag reports a project extension even when the load is then
        /// refused. Returns true only if the main window opened the file.
        /// </summary>
        private bool OnDropFileProject(object sender, List<string> files, out bool isProjectExtension)
        {
            isProjectExtension = false;
            if (files == null || files.Count == 0) return false;

            string @file = files[0];
            if (string.IsNullOrEmpty(@file)) return false;

            string resultFilename = string.Empty;

            // resultFilename is used only when resolution reports success. An empty resolved name
            // aborts the drop.
            if (FileSystemUtil.ResolveShortcutFile(@file, ref resultFilename))
            {
                @file = resultFilename;
                if (string.IsNullOrEmpty(@file)) return false;
            }

            // The extension is lowercased before comparing, so an upper-case extension matches
            // too.
            string ext = Path.GetExtension(@file).ToLower();
            if (ext == ".hdproj" || ext == ".hdprojz" || ext == ".hforder")
            {
                isProjectExtension = true;
            }
            else
            {
                return false;
            }

            // disallow load model while calculating
            CalculationHandler calcHndl = CalculationHandler.Instance;
            // The same calculation and machine guard as for the step buttons. isProjectExtension
            // is already true when the load is refused here.
            if (calcHndl != null)
            {
                if (calcHndl.IsCalculating())
                {
                    return false;
                }

                if (calcHndl.MachineConnect != null && calcHndl.MachineConnect.IsRunning)
                {
                    return false;
                }
            }

            CommandContext context = Globals.GetInstance()?.GetCommandContext();
            DomainModel model = context?.Model;
            // Prompt for unsaved changes. With blanks present, Yes saves and a failed save aborts,
            // No discards, and any other answer aborts. Without blanks, only Yes continues.
            if (model != null && model.IsModified)
            {
                if (context.GetAllBlanks().Count > 0)
                {
                    InformationBoxResult boxResult = CustomMessageBox.ShowMessageBox(
                        MultiLanguageUtil.TranslateStringID("Form_HyperDent_Project_NotSaved", "Current project has been modified. Save changes?"),
                        AppGlobals.Instance().AppName(),
                        InformationBoxButtons.YesNoCancel,
                        InformationBoxIcon.Question);

                    if (boxResult == InformationBoxResult.Yes)
                    {
                        if ((Globals.GetInstance().GetMainAppWindow() as dorvaViaWindow).DoSaveModel() == false)
                        {
                            return false;
                        }
                    }
                    else if (boxResult != InformationBoxResult.No)
                    {
                        return false;
                    }
                }
                else
                {
                    if (CustomMessageBox.ShowMessageBox(
                        MultiLanguageUtil.TranslateStringID("Form_HyperDent_Project_NotSavedCont", "Current project has been modified. Continue?"),
                        AppGlobals.Instance().AppName(),
                        InformationBoxButtons.YesNo,
                        InformationBoxIcon.Question) != InformationBoxResult.Yes)
                    {
                        return false;
                    }
                }
            }

            dorvaViaWindow wnd = (Globals.GetInstance().GetMainAppWindow() as dorvaViaWindow);
            if (wnd != null)
            {
                bool success = false;

                // The ProcessPanel covers the view container while the model opens, and the using
                // block disposes it even if OpenModel throws.
                using (new ProcessPanel(wnd.GetViewContainer() as FrameworkElement))
                {
                    success = wnd.OpenModel(@file);
                }

                if (success)
                {
                    CommandHandler commandHandler = CommandHandler.GetInstance();
                    // After a successful open, a ZoomAll command frames the loaded content.
                    commandHandler?.CommandExe(new ZoomAll());
                }

                return success;
            }

            return false;
        }

        /// <summary>
        /// Part drops are ignored during the three prepare steps. Otherwise the workflow is
        /// switched to check-up, the tray scene is emptied and each file is loaded into it. The
        /// load-object handler then chooses between loading into a blank and suggesting a new one.
        /// </summary>
        private bool OnDropFileObject(object sender, List<string> files)
        {
            if (this.WizardStep_Current == WizardStep_Prepare.Instance ||
                this.WizardStep_Current == WizardStep_PrepareInqueue.Instance ||
                this.WizardStep_Current == WizardStep_PreparePartNested.Instance)
            {
                return false;
            }

            if (files == null || files.Count == 0) return false;

            // Each dropped file is added either as its resolved shortcut target or unchanged, so
            // the list keeps one entry per dropped file.
            List<string> filenames = new List<string>(files.Count);
            string resultFilename = string.Empty;
            foreach (string @file in files)
            {
                if (FileSystemUtil.ResolveShortcutFile(@file, ref resultFilename))
                {
                    filenames.Add(resultFilename);
                }
                else
                {
                    filenames.Add(@file);
                }
            }

            // Set before loading, so the check-up step is current while the parts are loaded.
            this.SetToWizardStep(WizardStep_CheckUp.ID);
            try
            {
                // While loading, GetFocusedParts returns every tray part through this handler. The
                // finally block removes the handler even if loading throws.
                this.GetFocusedPartsInStep += this.OnGetFocusedPartsInStep;

                // load freeselected parts into hd
                bool allowedCombination = true;
                var partSceneView = ModelViewHandler.Instance?.TraySceneView;
                partSceneView?.ClearParts();

                var parts = new List<NestedPart>(filenames.Count);
                foreach (string fileName in filenames)
                {
                    if (!string.IsNullOrEmpty(fileName))
                    {
                        // Empty names and files that load as null are skipped without a message.
                        // One part that reports an error message clears allowedCombination for the
                        // whole batch.
                        NestedPart loadedNestedPart = partSceneView?.ModelView?.LoadObject(fileName, null);
                        if (loadedNestedPart != null)
                        {
                            parts.Add(loadedNestedPart);
                            if (loadedNestedPart.Part.HasErrorMessage())
                            {
                                allowedCombination = false;
                            }
                        }
                    }
                }

                string msg = string.Empty;

                LoadObjectHandler handler = LoadObjectHandler.Instance;
                if (handler != null)
                {
                    var blankModel = ModelViewHandler.Instance?.CheckUpSceneView?.CommandContext?.GetBlankModelFromContext(true);
                    // The blank model comes from the check-up scene's command context. If the
                    // part-count check fails, msg is shown and nothing is loaded. Otherwise the
                    // parts go into the focused blank if it can take them; else into the existing
                    // blanks when they fit and no more blanks may be added; else a new blank is
                    // suggested when more are allowed. If none of these apply, the parts stay in
                    // the tray.
                    if (handler.CanLoad_CheckForPartCountLimit(blankModel, parts.Count, out msg))
                    {
                        handler.SetModel_BlankModelUserFocused(blankModel);

                        if (handler.CanLoadIntoExistingBlank(blankModel))
                        {
                            handler.LoadIntoBlank(parts.Count, allowedCombination, false);
                        }
                        else if (handler.CanLoadIntoExistingBlanks(parts.Count) && !handler.CanLoadMoreBlanks)
                        {
                            handler.LoadIntoBlank(parts.Count, allowedCombination, false);
                        }
                        else if (handler.CanLoadMoreBlanks)
                        {
                            handler.SuggestBlank(parts.Count, allowedCombination, false);
                        }
                    }
                    else
                    {
                        CustomMessageBox.ShowMessageBox(
                            msg,
                            Globals.GetInstance().TranslatedAppName,
                            InformationBoxButtons.OK,
                            InformationBoxIcon.Exclamation);
                    }
                }

                // True means the drop was handled, even when the limit message was shown or no
                // load branch applied.
                return true;
            }
            catch (System.Exception ex)
            {
                // Exceptions are shown in a message box and the method then returns false.
                CustomMessageBox.ShowMessageBox(ex.Message,
                    Globals.GetInstance().TranslatedAppName,
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Error);
            }
            finally
            {
                this.GetFocusedPartsInStep -= this.OnGetFocusedPartsInStep;
            }

            return false;
        }

        /// <summary>
        /// Returns a new list of every tray part and does not use onlyValidParts. If there is no
        /// tray model, it returns an empty list.
        /// </summary>
        private List<NestedPart> OnGetFocusedPartsInStep(bool onlyValidParts)
        {
            NestedPart[] partSceneParts = ModelViewHandler.Instance?.TraySceneView?.Model?.GetParts();
            if (partSceneParts == null)
            {
                return new List<NestedPart>(0);
            }

            return new List<NestedPart>(partSceneParts);
        }

        #region SlotSelection

        /// <summary>
        /// Remembers the blank file and shows a slot picker as the top control. The file is loaded
        /// only when the picker closes successfully. Listeners are told the load-blank step is
        /// shown, but WizardStep_Current does not change and no StepBegin runs.
        /// </summary>
        private void OnSlotSelection(string @file)
        {
            if (string.IsNullOrEmpty(@file)) return;

            this.mFile = @file;
            this.mSlotStepControl = new SlotStepControl();
            this.mSlotStepControl.CloseStepEvent += this.OnSlotCloseStep;

            if (Globals.GetInstance().GetMainAppWindow() is dorvaViaWindow mainPanel)
            {
                mainPanel.ShowDeactivationMask(false);
                mainPanel.ShowTopControl(this.mSlotStepControl, true);
                // Invoking empty work synchronously at ContextIdle returns only after pending
                // layout and render work has run, so the picker is on screen before listeners are
                // notified.
                System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                }), System.Windows.Threading.DispatcherPriority.ContextIdle);
            }

            this.WizardStepChangedEvent?.Invoke(WizardStep_LoadBlank.Instance, null, null);
            this.WizardStep_CurrentInclusive = WizardStep_LoadBlank.Instance;
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// On success, mFile is loaded into the chosen slot, and if that load fails the picker
        /// stays open and nothing else changes. On cancel, or after a successful load, the picker
        /// is hidden and unsubscribed and the workflow returns to check-up.
        /// </summary>
        private void OnSlotCloseStep(bool success, SlotStepControl control)
        {
            if (control == null) return;

            if (Globals.GetInstance().GetMainAppWindow() is not dorvaViaWindow mainPanel)
            {
                return;
            }

            if (success)
            {
                int slotIdx = control.NewSlotIdx;
                // A negative index is clamped before the uint cast: -1 becomes 0 instead of
                // wrapping to 4294967295.
                if (slotIdx < 0) slotIdx = 0;
                if (!this.OnLoadBlank(this.mFile, (uint)slotIdx))
                {
                    return;
                }
            }

            mainPanel.ShowTopControl(this.mSlotStepControl, false);
            mainPanel.ShowDeactivationMask(false);

            if (this.mSlotStepControl != null)
            {
                this.mSlotStepControl.CloseStepEvent -= this.OnSlotCloseStep;
                this.mSlotStepControl = null;
            }

            // Assigning through the property ends the previous step and begins check-up. Unlike
            // SetStep_CheckUp, this leaves the previous and next lists untouched and passes null
            // lists to listeners.
            this.WizardStep_Current = WizardStep_CheckUp.Instance;
            this.WizardStepChangedEvent?.Invoke(WizardStep_CheckUp.Instance, null, null);
        }

        /// <summary>
        /// Returns false when there is no file or no main window of the expected type. A
        /// ProcessPanel covers the base control container while the blank loads.
        /// </summary>
        private bool OnLoadBlank(string @file, uint slotIdx)
        {
            if (string.IsNullOrEmpty(@file)) return false;

            bool success = false;

            if (Globals.GetInstance().GetMainAppWindow() is dorvaViaWindow window)
            {
                using (new ProcessPanel(window.GetBaseControlContainer() as FrameworkElement))
                {
                    success = window.LoadBlank(@file, slotIdx);
                }
            }
            else return false;

            return success;
        }

        #endregion

        /// <summary>
        /// Enables five scene views before reading the nesting and tray views from the handler. It
        /// hooks ObjectAdded on both models and file drops on the nesting controller. Destroy looks
        /// these views up again to detach the handlers.
        /// </summary>
        public void OnInitializeModelViews()
        {
            ModelViewHandler.Instance.UseNestingView();
            ModelViewHandler.Instance.UsePrepareView();
            ModelViewHandler.Instance.UseBlankView();
            ModelViewHandler.Instance.UseCalculationView();
            ModelViewHandler.Instance.UseCheckUpView();

            var modelView = ModelViewHandler.Instance.NestingSceneView;
            this.mModel = modelView?.Model;
            if (this.mModel != null)
            {
                this.mModel.ObjectAdded += this.OnObjectAdded;
            }

            var controller = modelView?.ModelView?.Controller;
            if (controller != null)
            {
                controller.DropFileProject += this.OnDropFileProject;
                controller.DropFileObject += this.OnDropFileObject;
            }

            var traySceneView = ModelViewHandler.Instance.TraySceneView;
            this.mBlankModel = traySceneView?.Model;
            if (this.mBlankModel != null)
            {
                this.mBlankModel.ObjectAdded += this.OnObjectAdded;
            }
        }

        /// <summary>
        /// A command with no type is allowed. Otherwise the command utility can refuse it by type,
        /// and without that utility everything is allowed. The context argument is not read.
        /// </summary>
        private bool OnCommandCanExeInContext(CommandEntry cmdEntry, CommandContext cc)
        {
            if (cmdEntry?.CmdType == null) return true;

            ExeCommandUtil commandUtil = ExeCommandUtil.GetInstance();
            if (commandUtil != null && !commandUtil.CommandCanBeExecuted(cmdEntry.CmdType))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Any non-null selected object counts, whatever its type. In the load-parts or calculate
        /// step, a selection switches to check-up. An empty list, or a list of only nulls, does
        /// nothing.
        /// </summary>
        private void OnObjectSelected(object sender, List<object> selObjs)
        {
            if (selObjs == null) return;
            bool selParts = false;
            foreach (object selObj in selObjs)
            {
                if (selObj != null)
                {
                    selParts = true;
                    break;
                }
            }

            if (selParts)
            {
                if (this.WizardStep_Current == WizardStep_LoadParts.Instance || this.WizardStep_Current == WizardStep_Calculate.Instance)
                {
                    this.SetStep_CheckUp();
                }
            }
        }

        /// <summary>
        /// Ends commands, empties both lists because this step has no neighbours, and sets the step
        /// through the property. The old step is therefore ended and this one begun before
        /// listeners hear of it. Leaving the nested prepare step ends its comparison afterwards.
        /// </summary>
        private void SetStep_LoadParts()
        {
            this.WizardStepEnded();

            this.WizardSteps_Prev.Clear();
            this.WizardSteps_Next.Clear();

            WizardStep prevStep = this.WizardStep_Current;

            this.WizardStep_Current = WizardStep_LoadParts.Instance;
            this.WizardStepChangedEvent?.Invoke(this.WizardStep_Current, this.WizardSteps_Prev, this.WizardSteps_Next);

            if (prevStep != null && prevStep == WizardStep_PreparePartNested.Instance)
            {
                WizardStep_PreparePartNested.Instance.EndComparable();
            }
        }

        /// <summary>
        /// Overlay step: it is begun directly and published only through
        /// WizardStep_CurrentInclusive. WizardStep_Current keeps the step this was opened from, and
        /// that step is also cached for a later restore. Listeners receive null lists.
        /// </summary>
        private void SetStep_LoadBlank()
        {
            this.WizardStepEnded();
            this.CacheCurrentStep();

            if (WizardStep_LoadBlank.Instance != null)
            {
                WizardStep_LoadBlank.Instance.StepBegin();
            }

            this.WizardStepChangedEvent?.Invoke(WizardStep_LoadBlank.Instance, null, null);
            this.WizardStep_CurrentInclusive = WizardStep_LoadBlank.Instance;
        }

        /// <summary>
        /// Follows the same overlay pattern as SetStep_LoadBlank, for the change-blank step.
        /// </summary>
        private void SetStep_ChangeBlank()
        {
            this.WizardStepEnded();
            this.CacheCurrentStep();

            if (WizardStep_ChangeBlank.Instance != null)
            {
                WizardStep_ChangeBlank.Instance.StepBegin();
            }

            this.WizardStepChangedEvent?.Invoke(WizardStep_ChangeBlank.Instance, null, null);
            this.WizardStep_CurrentInclusive = WizardStep_ChangeBlank.Instance;
        }

        /// <summary>
        /// Overlay step that does not cache. If StepBegin leaves the step ended, for example after
        /// a cancel, listeners are not notified and the inclusive step stays unchanged.
        /// </summary>
        private void SetStep_LoadPartsIntoBlank()
        {
            this.WizardStepEnded();

            if (WizardStep_LoadPartsIntoBlank.Instance != null)
            {
                this.GetFocusedPartsInStep?.Invoke(false);

                // doing step stuff (load parts)
                WizardStep_LoadPartsIntoBlank.Instance.StepBegin();

                // wizard canceled
                if (WizardStep_LoadPartsIntoBlank.Instance.HasEnded) return;
            }

            this.WizardStepChangedEvent?.Invoke(WizardStep_LoadPartsIntoBlank.Instance, null, null);
            this.WizardStep_CurrentInclusive = WizardStep_LoadPartsIntoBlank.Instance;
        }

        /// <summary>
        /// Begins the open-blank step but reports the load-blank step, both to listeners and in
        /// WizardStep_CurrentInclusive. The current step is not cached.
        /// </summary>
        private void SetStep_OpenBlank()
        {
            this.WizardStepEnded();

            if (WizardStep_OpenBlank.Instance != null)
            {
                WizardStep_OpenBlank.Instance.StepBegin();
            }

            this.WizardStepChangedEvent?.Invoke(WizardStep_LoadBlank.Instance, null, null);
            this.WizardStep_CurrentInclusive = WizardStep_LoadBlank.Instance;
        }

        /// <summary>
        /// This step has neighbours: load-parts as the previous step and blanks as the next. The
        /// lists are filled after the property setter has begun the step but before the event
        /// fires.
        /// </summary>
        private void SetStep_Prepare()
        {
            this.WizardStepEnded();

            this.WizardSteps_Prev.Clear();
            this.WizardSteps_Next.Clear();

            this.WizardStep_Current = WizardStep_Prepare.Instance;
            this.WizardSteps_Prev.Add(WizardStep_LoadParts.Instance);
            this.WizardSteps_Next.Add(WizardStep_Blanks.Instance);

            this.WizardStepChangedEvent?.Invoke(this.WizardStep_Current, this.WizardSteps_Prev, this.WizardSteps_Next);
        }

        /// <summary>
        /// Lets the current owner of the focused parts supply them. With several subscribers, the
        /// multicast call returns only the last handler's list.
        /// </summary>
        public delegate List<NestedPart> GetFocusedPartsInStepHandler(bool onlyValidParts);
        public event GetFocusedPartsInStepHandler GetFocusedPartsInStep;
        /// <summary>
        /// When no handler is subscribed, it falls back to a new list of all tray parts, or an
        /// empty list when there is no tray model.
        /// </summary>
        public List<NestedPart> GetFocusedParts(bool onlyValidParts)
        {
            if (this.GetFocusedPartsInStep != null)
            {
                return this.GetFocusedPartsInStep(onlyValidParts);
            }

            NestedPart[] partSceneParts = ModelViewHandler.Instance?.TraySceneView?.Model?.GetParts();
            if (partSceneParts == null)
            {
                return new List<NestedPart>(0);
            }

            return new List<NestedPart>(partSceneParts);
        }

        /// <summary>
        /// Without feature data objects, at least one selected free part is required whenever a
        /// command context exists. If there is none, it returns after ending commands and the step
        /// stays as it is. featureDataObjects is only checked for null. The next list holds only
        /// OK. The parts come from the prepare-collection scene and are set after the step has
        /// begun but before listeners are notified.
        /// </summary>
        private void SetStep_PrepareCollection(List<object> featureDataObjects)
        {
            this.WizardStepEnded();

            NestedPart[] parts;

            if (featureDataObjects == null)
            {
                var commandContext = Globals.GetInstance()?.GetCommandContext();
                if (commandContext != null)
                {
                    if (!commandContext.IsAtLeastOneFreeObjectSelected<NestedPart>()) return;
                }
            }

            this.WizardSteps_Prev.Clear();
            this.WizardSteps_Next.Clear();
            this.WizardSteps_Next.Add(WizardStep_OK.Instance);

            this.WizardStep_Current = WizardStep_PreparePartNested.Instance;

            parts = ModelViewHandler.Instance?.PrepareCollectionSceneView?.Model?.GetParts();
            if (parts != null)
            {
                (this.WizardStep_Current as WizardStep_PreparePartNested).SetParts(parts.ToList());
            }

            this.WizardStepChangedEvent?.Invoke(this.WizardStep_Current, this.WizardSteps_Prev, this.WizardSteps_Next);
        }

        /// <summary>
        /// Proceeds only when a focused-parts handler is subscribed and returns at least one part;
        /// otherwise it only ends commands. The next list offers OK and Cancel. The parts are
        /// handed to the step after the setter has already run StepBegin.
        /// </summary>
        private void SetStep_PreparePart()
        {
            this.WizardStepEnded();

            // enum all selected parts (TraySceneView)
            List<NestedPart> parts = null;
            if (this.GetFocusedPartsInStep != null)
            {
                parts = this.GetFocusedPartsInStep(false);
            }
            
            if (parts == null || parts.Count == 0) return;

            this.WizardSteps_Prev.Clear();
            this.WizardSteps_Next.Clear();
            this.WizardSteps_Next.Add(WizardStep_OK.Instance);
            this.WizardSteps_Next.Add(WizardStep_Cancel.Instance);

            this.WizardStep_Current = WizardStep_PrepareInqueue.Instance;
            (this.WizardStep_Current as WizardStep_PrepareInqueue).SetParts(parts);

            this.WizardStepChangedEvent?.Invoke(this.WizardStep_Current, this.WizardSteps_Prev, this.WizardSteps_Next);
            

            // Requeries commands here as well, because this method also runs from the restore
            // paths, which have no requery of their own.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Blanks step with no neighbours in either list.
        /// </summary>
        private void SetStep_Blanks()
        {
            this.WizardStepEnded();

            this.WizardSteps_Prev.Clear();
            this.WizardSteps_Next.Clear();

            this.WizardStep_Current = WizardStep_Blanks.Instance;

            this.WizardStepChangedEvent?.Invoke(this.WizardStep_Current, this.WizardSteps_Prev, this.WizardSteps_Next);
        }

        /// <summary>
        /// Moves the last part of the prepare-part model into the tray: it is unlinked from the
        /// prepare model, its underlying part is added to the tray model, and then the load-blank
        /// step is requested. If the prepare model has no parts, nothing moves but the step still
        /// changes.
        /// </summary>
        private void SetStep_BlanksFromPreparePart()
        {
            this.WizardStepEnded();

            // unselect all severywhere
            CommandHandler.GetInstance().EndAllCommands();

            ModelViewHandler handler = ModelViewHandler.Instance;
            var preparePartSceneView = handler?.PreparePartSceneView;
            var traySceneView = handler?.TraySceneView;

            BlankModel blankPreparePart = preparePartSceneView?.Model;
            BlankModel blankHyperdent = traySceneView?.Model;
            ObjectSelection traySceneSelection = traySceneView?.ObjectSelection;

            if (traySceneSelection != null)
                traySceneSelection.Clear();

            // get last part in the prepare part view (only focused part, not yet added in model view)
            NestedPart lastPart = null;
            if (blankPreparePart != null)
            {
                NestedPart[] blankParts = blankPreparePart.GetParts();
                if (blankParts != null && blankParts.Length > 0)
                {
                    // Length - 1 picks the last part; with three parts, that is index 2.
                    lastPart = blankParts[blankParts.Length - 1];

                    if (lastPart != null)
                        blankPreparePart.UnlinkNestedPart(lastPart);
                }
            }

            // add part in model view
            if (blankHyperdent != null && lastPart != null)
                blankHyperdent.AddPart(lastPart.Part);

            // change state
            this.SetToWizardStep(WizardStep_LoadBlank.ID);
        }

        /// <summary>
        /// Overlay step that caches the step it was opened from. If StepBegin ends the step,
        /// listeners are not notified.
        /// </summary>
        private void SetStep_OpenModel()
        {
            this.WizardStepEnded();
            this.CacheCurrentStep();

            if (WizardStep_OpenModel.Instance != null)
            {
                WizardStep_OpenModel.Instance.StepBegin();

                // wizard canceled
                if (WizardStep_OpenModel.Instance.HasEnded) return;
            }

            this.WizardStepChangedEvent?.Invoke(WizardStep_OpenModel.Instance, null, null);
            this.WizardStep_CurrentInclusive = WizardStep_OpenModel.Instance;
        }

        /// <summary>
        /// The nesting step's only neighbour is check-up, in the next list.
        /// </summary>
        private void SetStep_Nesting()
        {
            this.WizardStepEnded();

            this.WizardSteps_Prev.Clear();
            this.WizardSteps_Next.Clear();

            this.WizardStep_Current = WizardStep_Nesting.Instance;
            this.WizardSteps_Next.Add(WizardStep_CheckUp.Instance);

            this.WizardStepChangedEvent?.Invoke(this.WizardStep_Current, this.WizardSteps_Prev, this.WizardSteps_Next);
        }

        /// <summary>
        /// Like nesting, the connectors step offers only check-up as its next step.
        /// </summary>
        private void SetStep_Connectors()
        {
            this.WizardStepEnded();

            this.WizardSteps_Prev.Clear();
            this.WizardSteps_Next.Clear();

            this.WizardStep_Current = WizardStep_Connectors.Instance;
            this.WizardSteps_Next.Add(WizardStep_CheckUp.Instance);

            this.WizardStepChangedEvent?.Invoke(this.WizardStep_Current, this.WizardSteps_Prev, this.WizardSteps_Next);
        }

        /// <summary>
        /// The previous list holds the nested prepare step. If the step being left is nested
        /// prepare, its comparison is ended after listeners have been notified.
        /// </summary>
        private void SetStep_CheckUp()
        {
            this.WizardStepEnded();

            this.WizardSteps_Prev.Clear();
            this.WizardSteps_Next.Clear();

            WizardStep prevStep = this.WizardStep_Current;

            this.WizardStep_Current = WizardStep_CheckUp.Instance;
            this.WizardSteps_Prev.Add(WizardStep_PreparePartNested.Instance);

            this.WizardStepChangedEvent?.Invoke(this.WizardStep_Current, this.WizardSteps_Prev, this.WizardSteps_Next);

            if (prevStep != null && prevStep == WizardStep_PreparePartNested.Instance)
            {
                WizardStep_PreparePartNested.Instance.EndComparable();
            }
        }

        /// <summary>
        /// Runs the toolpath calculation only if the command can execute in the current context.
        /// The window is masked and the operation container hidden while it runs, and the finally
        /// blocks restore both even if the command throws. Commands are ended by the nested
        /// SetToWizardStep calls, not here.
        /// </summary>
        private void SetStep_RunCalculation()
        {
            if (Globals.GetInstance().GetMainAppWindow() is dorvaViaWindow mainPanel)
            {
                try
                {
                    CommandContext commandContext = Globals.GetInstance()?.GetCommandContext();
                    if (RunCalculateToolpaths.CanBeExecuted(commandContext))
                    {
                        mainPanel.ShowDeactivationMask(true);

                        FrameworkElement frameworkElement = mainPanel.GetOperationContainer() as FrameworkElement;
                        if (frameworkElement != null)
                        {
                            frameworkElement.Visibility = Visibility.Hidden;

                            try
                            {
                                // The calculate step is set before the command runs. A false
                                // result returns to check-up; a true result leaves the calculate
                                // step current.
                                using (new ProcessPanel(frameworkElement))
                                {
                                    // calculation state
                                    this.SetToWizardStep(WizardStep_Calculate.ID);

                                    // calculation exe
                                    if (CommandHandler.GetInstance() != null && !CommandHandler.GetInstance().CommandExe(new RunCalculateToolpaths()))
                                    {
                                        // pf canceled
                                        this.SetToWizardStep(WizardStep_CheckUp.ID);
                                    }
                                }
                            }
                            finally
                            {
                                frameworkElement.Visibility = Visibility.Visible;
                            }
                        }
                    }
                }
                finally
                {
                    mainPanel.ShowDeactivationMask(false);
                }
            }
        }

        /// <summary>
        /// Calculate step with no neighbours. Leaving the nested prepare step ends its comparison
        /// after listeners have been notified.
        /// </summary>
        private void SetStep_Calculate()
        {
            this.WizardStepEnded();

            this.WizardSteps_Prev.Clear();
            this.WizardSteps_Next.Clear();

            WizardStep prevStep = this.WizardStep_Current;

            this.WizardStep_Current = WizardStep_Calculate.Instance;

            this.WizardStepChangedEvent?.Invoke(this.WizardStep_Current, this.WizardSteps_Prev, this.WizardSteps_Next);

            if (prevStep != null && prevStep == WizardStep_PreparePartNested.Instance)
            {
                WizardStep_PreparePartNested.Instance.EndComparable();
            }
        }

        /// <summary>
        /// No neighbours. The dispatch in SetToWizardStep caches the previous step first, so an OK
        /// key can return to it.
        /// </summary>
        private void SetStep_EnvMachineFixture()
        {
            this.WizardStepEnded();

            this.WizardSteps_Prev.Clear();
            this.WizardSteps_Next.Clear();

            this.WizardStep_Current = WizardStep_EnvMachineFixture.Instance;

            this.WizardStepChangedEvent?.Invoke(this.WizardStep_Current, this.WizardSteps_Prev, this.WizardSteps_Next);
        }

        /// <summary>
        /// With no element, it returns before ending commands. CacheCurrentStep skips caching while
        /// the operation step is current, so opening an operation from another operation keeps the
        /// earlier step cached.
        /// </summary>
        private void SetStep_SetOperation(FrameworkElement frameworkElement, string label)
        {
            // no element to set
            if (frameworkElement == null)
            {
                return;
            }

            this.WizardStepEnded();

            // null and "operation step" check
            if (this.mCachedWizardStep == null || this.mCachedWizardStep is not WizardStep_SetOperation)
            {
                this.CacheCurrentStep();
            }

            this.WizardSteps_Prev.Clear();
            this.WizardSteps_Next.Clear();

            this.WizardStep_Current = WizardStep_SetOperation.Instance;
            this.WizardStepChangedEvent?.Invoke(this.WizardStep_Current, this.WizardSteps_Prev, this.WizardSteps_Next);

            // The element is inserted after the change event, so listeners run before the panel
            // appears.
            this.InsertOperationElement(frameworkElement, label);
        }

        /// <summary>
        /// The image name is not used. The element and the label are passed on as parameters, and
        /// SetToWizardStep sorts them by type.
        /// </summary>
        private void OnSetModeOperation_InsertControl(FrameworkElement elementToInsert, LocString label, string imageName)
        {
            this.SetToWizardStep(WizardStep_SetOperation.ID, elementToInsert, label);
        }

        /// <summary>
        /// If the macro handler names a load file that exists, the workflow goes straight to
        /// check-up. Otherwise the application setting read here chooses between the load-parts
        /// step and check-up.
        /// </summary>
        private void StartWorkflow()
        {
            if (!string.IsNullOrEmpty(MacroHandler.GetInstance().LoadFile) &&
                File.Exists(MacroHandler.GetInstance().LoadFile))
            {
                // dont show Assistent, go to calculation
                this.SetToWizardStep(WizardStep_CheckUp.ID);
            }
            else
            {
                // A missing value casts to null and falls back to true. For example, with no
                // stored setting the load-parts step is shown.
                bool inqueue = (bool?)Sylenix.AppBase.Application.Instance?.AppSettings?.GetValue("partstatinqueue") ?? true;
                if (inqueue)
                {
                    // show Assistent
                    this.SetToWizardStep(WizardStep_LoadParts.ID);
                }
                else
                {
                    // dont show Assistent, go to calculation
                    this.SetToWizardStep(WizardStep_CheckUp.ID);
                }
            }

            // Selection handling is hooked only once the workflow starts from OnMainWindowLoad.
            // Selections made before that do not change steps.
            var controller = ModelViewHandler.Instance?.CheckUpSceneView?.ModelView?.Controller;
            if (controller != null)
            {
                controller.ObjectSelected += this.OnObjectSelected;
            }
        }

        /// <summary>
        /// Ends every running command before a transition, so that commands started in one step do
        /// not keep running into the next.
        /// </summary>
        private void WizardStepEnded()
        {
            CommandHandler commandHandler = CommandHandler.GetInstance();
            commandHandler?.EndAllCommands();
        }

        /// <summary>
        /// Replaces the operation grid's content with the element, shows the back grid, and sets
        /// the header label only when the text block exists. A toolbar is added when the element
        /// provides one. CloseOperation undoes the grid and toolbar changes.
        /// </summary>
        private void InsertOperationElement(FrameworkElement frameworkElement, string label)
        {
            if (frameworkElement == null) return;

            Window mainWindow = Globals.GetInstance().GetMainAppWindow();
            dorvaViaWindow wnd = mainWindow as dorvaViaWindow;
            if (wnd == null) return;

            if (wnd.operationTextBlock != null)
            {
                // title
                wnd.operationHeaderGrid.Visibility = Visibility.Visible;
                wnd.operationTextBlock.Text = label;
            }

            // operation
            wnd.operationGrid.Children.Clear();
            wnd.operationGrid.Children.Add(frameworkElement);
            wnd.operationBackGrid.Visibility = Visibility.Visible;

            if (frameworkElement is IToolbarProvider toolbarProvider)
            {
                wnd.AddVolatileToolbar(toolbarProvider.Toolbar);
            }
        }

        /// <summary>
        /// Clears the whole grid whichever element is passed; the element only selects which
        /// toolbar to remove. Only a parent operation returns to the cached step, while nested ones
        /// leave the operation step current.
        /// </summary>
        public void CloseOperation(FrameworkElement frameworkElement, bool isParentOperation)
        {
            if (frameworkElement == null) return;

            Window mainWindow = Globals.GetInstance().GetMainAppWindow();
            dorvaViaWindow wnd = mainWindow as dorvaViaWindow;
            if (wnd == null) return;

            wnd.operationGrid.Children.Clear();
            wnd.operationBackGrid.Visibility = Visibility.Collapsed;

            if (frameworkElement is IToolbarProvider toolbarProvider)
            {
                wnd.RemoveVolatileToolbar(toolbarProvider.Toolbar);
            }

            if (isParentOperation)
            {
                this.RestoreCachedStep();
            }
        }

        /// <summary>
        /// Detaches the handlers added by the constructor, OnInitializeModelViews and
        /// StartWorkflow. It looks the views up again, so it detaches from whatever views the
        /// handler holds at that moment.
        /// </summary>
        public void Destroy()
        {
            WizardStepButton.WizardStepRequestEvent -= this.OnWizardStepRequest;
            WizardStepButton.WizardStepCanExeEvent -= this.OnWizardStepCanExe;
            WizardStepCommandButton.WizardStepRequestEvent -= this.OnWizardStepRequest;
            WizardStepCommandButton.WizardStepCanExeEvent -= this.OnWizardStepCanExe;

            CommandHandler handler = CommandHandler.GetInstance();
            if (handler != null)
            {
                handler.CommandCanExeInContextEvent -= this.OnCommandCanExeInContext;
            }

            SetModeOperationManager.Instance.InsertControl -= this.OnSetModeOperation_InsertControl;
            SetModeOperationManager.Instance.RemoveControl -= this.CloseOperation;

            var modelView = ModelViewHandler.Instance.NestingSceneView;
            this.mModel = modelView?.Model;
            if (this.mModel != null)
            {
                this.mModel.ObjectAdded -= this.OnObjectAdded;
            }

            var controller = modelView?.ModelView?.Controller;
            if (controller != null)
            {
                controller.DropFileProject -= this.OnDropFileProject;
                controller.DropFileObject -= this.OnDropFileObject;
            }

            var checkUpController = ModelViewHandler.Instance.CheckUpSceneView?.ModelView?.Controller;
            if (checkUpController != null)
            {
                checkUpController.ObjectSelected -= this.OnObjectSelected;
            }

            var traySceneView = ModelViewHandler.Instance.TraySceneView;
            this.mBlankModel = traySceneView?.Model;
            if (this.mBlankModel != null)
            {
                this.mBlankModel.ObjectAdded -= this.OnObjectAdded;
            }
        }

        /// <summary>
        /// prevSteps and nextSteps are the manager's own lists, or null for overlay steps and slot
        /// handling.
        /// </summary>
        public delegate void WizardStepChangedHandler(WizardStep currentStep, List<WizardStep> prevSteps, List<WizardStep> nextSteps);
    }
}
