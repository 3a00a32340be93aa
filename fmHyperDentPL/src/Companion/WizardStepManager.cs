/*
 * Drives the application's step-by-step workflow as one shared manager that is created on first
 * use of Instance. Step buttons, dropped files and other methods here all lead into
 * SetToWizardStep, which turns a mode key into a step setter. Each setter ends running commands,
 * switches the current step, refills the shared previous and next lists and raises
 * WizardStepChangedEvent. Some steps, such as welcome and load parts, are only begun and reported,
 * while the current step is left alone. The same object also refuses prepare-related commands
 * depending on the selected prepare mode, and it handles project and part files dropped on the
 * nesting view. OnInitializeModelViews must run before drops are handled and before the
 * prepare-part step can find a part, and Destroy detaches every handler that was attached.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;

using InfoBox;
using Sylenix.Dental;
using fmUtilities;
using fmWPFApp.Controls;
using fmWPFBase.Interfaces;
using fmWPFBase.Utilities;
using fmWPFApp.Commands;
using fmHyperDent.Commands;
using fmHyperDentWPF.DataBinding;
using fmHyperDentWPF.AppLogic;
using fmHyperDentWPF.Controls;
using fmWPFBase.Window;
using System.Linq;
using System.Windows.Controls;
using meltaNor.Commands;
using fmInterfaceBase.Interaction.Graphics;
using meltaNor.Controls;
using fmWPFBase.Process;
using fmInterfaceBase.Commands;
using fmInterfaceBase.AppLogic;

namespace meltaNor.Companion
{
    /// <summary>
    /// Implements IDestroyable so that Destroy can remove the static button handlers, the command
    /// handler hook and the model and controller handlers that this object attached.
    /// </summary>
    public class WizardStepManager : IDestroyable
    {

        /// <summary>
        /// Backing field of WizardStep_Current. Only the property setter changes it, so every
        /// change ends the old step and begins the new one.
        /// </summary>
        private WizardStep mWizardStep_Current = null;
        private DomainModel mModel = null;
        private BlankModel mBlankModel = null;
        private ObjectSelection mSelection = null;
        /// <summary>
        /// The step to return to when prepare collection is confirmed with OK. CacheCurrentStep
        /// sets it just before that step is entered, and nothing here clears it, so a later OK
        /// restores the same cached step again.
        /// </summary>
        private WizardStep mCachedWizardStep = null;

        public WizardStep WizardStep_Current
        {
            get
            {
                return this.mWizardStep_Current;
            }

            set
            {
                // Only a step that has not ended yet gets StepEnd, so a step already ended
                // elsewhere is not ended a second time.
                if (this.mWizardStep_Current != null)
                {
                    if (this.mWizardStep_Current.HasEnded == false)
                    {
                        this.mWizardStep_Current.StepEnd();
                    }
                }

                this.mWizardStep_Current = value;
                // The inclusive property follows every real step change. Overlay steps such as
                // welcome, load parts, load blank and open model set only the inclusive property
                // and leave this field as it was.
                this.WizardStep_CurrentInclusive = value;

                // The new step begins only after the old one has ended and both properties point
                // at it. Assigning null just ends the old step.
                if (this.mWizardStep_Current != null)
                {
                    this.mWizardStep_Current.StepBegin();
                }
            }
        }

        /// <summary>
        /// The step last shown to the user. This includes overlay steps that never become
        /// WizardStep_Current; for example, OnSlotSelection sets it to load blank while the slot
        /// picker is open.
        /// </summary>
        public WizardStep WizardStep_CurrentInclusive { get; private set; }

        /// <summary>
        /// prevSteps and nextSteps are the shared WizardSteps_Prev and WizardSteps_Next lists
        /// themselves, or null for overlay steps. The next step change clears and refills those
        /// same lists, so a reference a handler keeps will change under it.
        /// </summary>
        public delegate void WizardStepChangedHandler(WizardStep currentStep, List<WizardStep> prevSteps, List<WizardStep> nextSteps);
        public event WizardStepChangedHandler WizardStepChangedEvent;

        /// <summary>
        /// Created lazily by Instance. The private constructor is the only place it is built.
        /// </summary>
        private static WizardStepManager mInstance = null;

        /// <summary>
        /// The first read of Instance runs the constructor, so that same read also starts listening
        /// for step button requests.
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
        /// Public and reused. Each setter that makes a real step current clears this list before
        /// adding the step's neighbours, and it stays empty when the step has none.
        /// </summary>
        public List<WizardStep> WizardSteps_Prev = new List<WizardStep>();

        /// <summary>
        /// Filled the same way as WizardSteps_Prev. OK and Cancel appear here only for the
        /// prepare-part and prepare-collection steps.
        /// </summary>
        public List<WizardStep> WizardSteps_Next = new List<WizardStep>();

        private WizardStepManager()
        {

            this.IntializeSteps();

            // These are static events on the button classes, so the buttons keep this instance
            // referenced until Destroy removes the handlers.
            WizardStepButton.WizardStepRequestEvent += OnWizardStepRequest;
            WizardStepButton.WizardStepCanExeEvent += OnWizardStepCanExe;

            WizardStepCommandButton.WizardStepRequestEvent += OnWizardStepRequest;
            WizardStepCommandButton.WizardStepCanExeEvent += OnWizardStepCanExe;

            // CommandHandler may be null at this point. If it is, no per-context command check is
            // installed, and Destroy checks for null in the same way.
            CommandHandler commandHandler = CommandHandler.GetInstance();
            if (commandHandler != null)
            {
                commandHandler.CommandCanExeInContextEvent += OnCommandCanExeInContext;
            }
        }

        private void IntializeSteps()
        {

        }

        /// <summary>
        /// The central dispatcher: it maps a mode key, coming from a button's ProgressItem or from
        /// code in this class, to a step setter, then refreshes the WPF command states and the
        /// command info text. A null or empty key returns at once without the refresh. An unknown
        /// key changes no step but still gets the refresh.
        /// </summary>
        public void SetToWizardStep(string modeKey)
        {
            if (string.IsNullOrEmpty(modeKey) == true)
            {
                return;
            }

            // Welcome

            if (modeKey == WizardStep_Welcome.ID)
            {
                // Welcome stands in its own if statement, not in the else-if chain. After the
                // welcome setter runs, the key still passes through the chain below before the
                // refresh.
                this.SetStep_Welcome();
            }

            // 1. LoadParts

            if (modeKey == WizardStep_LoadParts.ID)
            {
                this.SetStep_LoadParts();
            }
            else if (modeKey == WizardStep_LoadBlank.ID)
            {
                this.SetStep_LoadBlank();
            }
            else if (modeKey == WizardStep_OpenBlank.ID)
            {
                this.SetStep_OpenBlank();
            }

            // 2. PreparePart

            else if (modeKey == WizardStep_Prepare.ID)
            {
                this.SetStep_Prepare();
            }

            else if (modeKey == WizardStep_PrepareCollection.ID)
            {
                // The step active before entering prepare collection is cached here so that OK can
                // return to it through RestoreCachedStep. It is cached even when
                // SetStep_PrepareCollection then returns early, in which case the cached step
                // equals the unchanged current step.
                this.CacheCurrentStep();

                this.SetStep_PrepareCollection();
            }

            else if (modeKey == WizardStep_PreparePart.ID)
            {
                this.SetStep_PreparePart();
            }

            // 3. BlankParts

            else if (modeKey == WizardStep_Blanks.ID)
            {
                this.SetStep_Blanks();
            }

            // 4. OpenModel

            else if (modeKey == WizardStep_OpenModel.ID)
            {
                this.SetStep_OpenModel();
            }

            // 5. Nesting

            else if (modeKey == WizardStep_Nesting.ID)
            {
                this.SetStep_Nesting();
            }

            // 6. Connectors

            else if (modeKey == WizardStep_Connectors.ID)
            {
                this.SetStep_Connectors();
            }

            // 7. CheckUp

            else if (modeKey == WizardStep_CheckUp.ID)
            {
                this.SetStep_CheckUp();
            }

            // 8. Calculation

            else if (modeKey == WizardStep_Calculate.ID)
            {
                this.SetStep_Calculate();
            }

            // OK, Cancel

            else if (modeKey == WizardStep_OK.ID)
            {
                // The steps that list OK as a next step are prepare part and prepare collection.
                // OK from prepare part moves the prepared part to the tray and goes on to load
                // blank; OK from any other step returns to the cached step.
                if (this.WizardStep_Current != null &&
                    this.WizardStep_Current is WizardStep_PreparePart)
                {
                    this.SetStep_BlanksFromPreparePart();
                }
                else
                {
                    // The current step is captured before RestoreCachedStep replaces it, because
                    // the check below needs the step that was left.
                    WizardStep wizStep_prev = this.WizardStep_Current;
                    this.RestoreCachedStep();

                    // tilt changes of the prepare collection step: not every restored step checks them
                    if (wizStep_prev == WizardStep_PrepareCollection.Instance)
                    {
                        WizardStep_PrepareCollection.Instance.EndComparable();
                    }
                }
            }
            else if (modeKey == WizardStep_Cancel.ID)
            {
                // Cancel is handled only while prepare part is the current step; from any other
                // step it does nothing but refresh the commands. Here it ends commands, resets the
                // prepare control's mode, clears the prepare view's selection and unlinks its
                // parts, then goes to welcome or check-up.
                if (this.WizardStep_Current != null &&
                    this.WizardStep_Current is WizardStep_PreparePart)
                {
                    CommandHandler commandHandler = CommandHandler.GetInstance();
                    if (commandHandler != null)
                    {
                        commandHandler.EndAllCommands();
                    }

                    // The main window must be a meltaNorWindow. If it is another type, the prepare
                    // control reset and the mask below are skipped.
                    meltaNorWindow wnd = ((fmWPFBase.Globals)Globals.GetInstance()).GetMainAppWindow() as meltaNorWindow;
                    if (wnd != null)
                    {
                        PrepareOperationControl prepareControl =
                            VisualUtil.FindChild<PrepareOperationControl>(wnd, string.Empty);
                        if (prepareControl != null)
                        {
                            prepareControl.SetNoMode();
                        }
                    }

                    PrepareInqueueSceneView sceneView_prepare = ModelViewHandler.Instance?.PreparePartSceneView;
                    BlankModel model_prepare = sceneView_prepare?.Model;
                    NestedPart[] parts_prepare = model_prepare?.GetParts();

                    ObjectSelection selection_prepare = sceneView_prepare.ObjectSelection;
                    if (selection_prepare != null)
                    {
                        selection_prepare.Clear();
                    }

                    if (parts_prepare != null)
                    {
                        // Each non-null part is unlinked from the prepare model. Unlike the OK
                        // path, its Part is not added back to the tray model.
                        foreach (NestedPart part_prepare in parts_prepare)
                        {
                            if (part_prepare != null)
                            {
                                model_prepare.UnlinkNestedPart(part_prepare);
                            }
                        }
                    }

                    // WizardStep.ContentWasLoaded is a static flag. When it is false, cancelling
                    // leads to the welcome step behind the deactivation mask, after rendering has
                    // been waited for; otherwise it leads to check-up.
                    if (WizardStep.ContentWasLoaded == false)
                    {
                        WindowUtil.WaitForRendering();

                        if (wnd != null)
                        {
                            wnd.ShowDeactivationMask(true);
                        }

                        // WizardStepManager.Instance is this same object, so this call is the same
                        // as calling SetStep_Welcome on this.
                        WizardStepManager.Instance.SetStep_Welcome();
                    }
                    else
                    {
                        this.SetStep_CheckUp();
                    }
                }
            }

            // Command states

            CommandManager.InvalidateRequerySuggested();

            // CommandInfoText is static and may still be null, in which case the info text is not
            // updated.
            if (CommandContext.CommandInfoText != null)
            {
                CommandContext.CommandInfoText.Update();
            }
        }

        /// <summary>
        /// Stores WizardStep_Current exactly as it is, which may be null; RestoreCachedStep treats
        /// a null cache as nothing to restore.
        /// </summary>
        private void CacheCurrentStep()
        {
            this.mCachedWizardStep = this.WizardStep_Current;
        }

        /// <summary>
        /// Re-enters the cached step through its own setter, so the step's lists and the change
        /// event are rebuilt. Only prepare, blanks, nesting, connectors, check-up and calculate are
        /// restored; a null cache or any other cached step leaves the current step unchanged.
        /// </summary>
        private void RestoreCachedStep()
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
        /// Raised by both WizardStepButton and WizardStepCommandButton. The ProgressItem carries
        /// the mode key that is passed on to SetToWizardStep, and a null item is ignored.
        /// </summary>
        private void OnWizardStepRequest(ProgressItem progressItem)
        {
            if (progressItem == null)
            {
                return;
            }

            string modeKey = progressItem.ModeKey;
            this.SetToWizardStep(modeKey);
        }

        /// <summary>
        /// Returns false while a calculation runs or while the machine connection reports that it
        /// is running; when there is no CalculationHandler it returns true. progressItem is not
        /// read, so every step button gets the same answer.
        /// </summary>
        private bool OnWizardStepCanExe(ProgressItem progressItem)
        {
            CalculationHandler calculationHandler = CalculationHandler.Instance;
            if (calculationHandler != null)
            {
                if (calculationHandler.IsCalculating() == true)
                {
                    return false;
                }

                if (calculationHandler.MachineConnect != null)
                {
                    if (calculationHandler.MachineConnect.IsRunning == true)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// The window argument is not used. StartWorkflow chooses the first step from the macro
        /// load file and the tray contents.
        /// </summary>
        public void OnMainWindowLoad(Window wnd)
        {
            this.StartWorkflow();
        }

        /// <summary>
        /// Waits until no macro is pending. Each empty Invoke at ApplicationIdle priority lets the
        /// dispatcher run queued work of higher priority before it returns, which gives the macro
        /// the chance to finish. If IsMacroPending never turns false, the loop does not end, and
        /// the final rendering wait runs only once it does.
        /// </summary>
        public void OnMainWindowReady(Window wnd)
        {
            MacroHandler macroHandler = MacroHandler.GetInstance();
            if (macroHandler != null)
            {
                while (macroHandler.IsMacroPending == true)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() => { }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
                }
            }

            WindowUtil.WaitForRendering();
        }

        /// <summary>
        /// Attached to ObjectAdded on the nesting and tray models. When the event is raised off the
        /// UI thread, the same call is repeated synchronously on the dispatcher thread and the
        /// background call then returns.
        /// </summary>
        private void OnObjectAdded(object parent, object sender)
        {
            if (Application.Current.Dispatcher.CheckAccess() == false)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    this.OnObjectAdded(parent, sender);
                }));

                return;
            }
        }

        /// <summary>
        /// Handles a file dropped on the nesting view's controller. Only the first file is used, a
        /// shortcut is replaced by its target, and only .hdproj, .hdprojz and .hforder in any
        /// letter case count as projects. It returns false while busy or when no slot is free,
        /// loads straight into a single free slot, and opens the slot picker, returning true, when
        /// several slots are free.
        /// </summary>
        private bool OnDropFileProject(object sender, List<string> files, out bool isProjectExtension)
        {
            // Set to false first, so every early return reports a file that is not a project,
            // unless the extension check below has already set it.
            isProjectExtension = false;

            if (files == null || files.Count == 0)
            {
                return false;
            }

            string file = files[0];
            if (string.IsNullOrEmpty(file))
            {
                return false;
            }

            string fileResolved = string.Empty;

            // When the file is a shortcut, its resolved target replaces it, and a shortcut that
            // resolves to an empty path is refused.
            if (FileSystemUtil.ResolveShortcutFile(file, ref fileResolved) == true)
            {
                file = fileResolved;
                if (string.IsNullOrEmpty(file) == true)
                {
                    return false;
                }
            }

            // For example, a file named Case.HDPROJZ gives ".hdprojz" here and so matches the
            // second allowed extension.
            string ext = Path.GetExtension(file).ToLower();

            if (ext == ".hdproj" ||
                ext == ".hdprojz" ||
                ext == ".hforder")
            {
                isProjectExtension = true;
            }
            else
            {
                return false;
            }

            // This is the same busy check as in OnWizardStepCanExe. isProjectExtension is already
            // true at this point, so a refused project drop still reports that it was a project.
            CalculationHandler calculationHandler = CalculationHandler.Instance;
            if (calculationHandler != null)
            {
                if (calculationHandler.IsCalculating() == true)
                {
                    return false;
                }

                if (calculationHandler.MachineConnect != null)
                {
                    if (calculationHandler.MachineConnect.IsRunning == true)
                    {
                        return false;
                    }
                }
            }

            // A slot counts as free only if its blank model exists, has no blank and holds no
            // parts, and slotIdx ends at the last free index. Example: with slots 0 to 3, where 1
            // and 3 are free, the loop gives slotIdxFreeTotal 2 and slotIdx 3, so the picker
            // opens; if only slot 1 were free, the file would load into slot 1.
            uint slotIdxFreeTotal = 0;
            uint slotIdx = 0;

            // The model comes from the current scene view. Without one, no slot is counted as free
            // and the drop is refused.
            DomainModel model = ModelViewHandler.Instance?.CurrentSceneView?.ModelView?.Model;
            if (model != null)
            {
                for (uint i = 0; i < model.CountBlankmodels(); i++)
                {
                    BlankModel blankModel = model.GetBlankmodelAt(i);
                    if (blankModel == null)
                    {
                        continue;
                    }

                    if (blankModel.GetBlank() != null)
                    {
                        continue;
                    }

                    NestedPart[] parts = blankModel.GetParts();
                    if (parts != null && parts.Length > 0)
                    {
                        continue;
                    }

                    slotIdxFreeTotal++;
                    slotIdx = i;
                }
            }

            if (slotIdxFreeTotal == 0)
            {
                return false;
            }

            // With two or more free slots the user picks one, and the load happens later in
            // OnSlotCloseStep. True is returned at once, before any load.
            if (slotIdxFreeTotal > 1)
            {
                this.OnSlotSelection(file);
            }
            else
            {
                return this.OnLoadBlank(file, slotIdx);
            }

            return true;
        }

        /// <summary>
        /// Handles a dropped part file. It acts only when the load-parts step, StepCmd_PartLoad and
        /// the command handler all allow a part load in the current context, and it refuses when
        /// there is no CommandHandler. After the load it goes to load blank or prepare part.
        /// </summary>
        private bool OnDropFileObject(object sender, List<string> files)
        {
            if (files == null || files.Count == 0)
            {
                return false;
            }

            bool bCanBeExecuted = false;

            CommandHandler commandHandler = CommandHandler.GetInstance();
            if (commandHandler != null)
            {
                CommandContext cc = ((fmWPFApp.Globals)Globals.GetInstance()).GetCommandContext();
                bCanBeExecuted =
                    WizardStep_LoadParts.Instance.CanBeExecuted == true &&
                    StepCmd_PartLoad.CanBeExecuted(cc) == true &&
                    commandHandler.CommandCanBeExecutedInContext(new StepCmd_PartLoad(), cc) == true;
            }

            if (bCanBeExecuted == false)
            {
                return false;
            }

            // Only the first file is loaded. A shortcut that resolves to an empty path is not
            // refused here; the IsNullOrEmpty check before loading catches it and the method
            // returns false.
            string file = files[0];

            string fileResolved = string.Empty;
            if (FileSystemUtil.ResolveShortcutFile(file, ref fileResolved) == true)
            {
                file = fileResolved;
            }

            // When part tracking is on, a file with any status other than NOT_NESTED_NOT_MACHINED
            // brings up a warning that lists its blanks. Abort or Retry end the drop and return
            // true, so the drop counts as handled; only Ignore goes on to load. If no blank names
            // come back, no dialog is shown and loading goes on.
            PartStatusManager partStatusManager = new PartStatusManager();
            if (partStatusManager.PartTrackingEnabled == true)
            {
                if (partStatusManager.GetPartFileStatus(file) != PartFileStatus.NOT_NESTED_NOT_MACHINED)
                {
                    string message = MultiLanguageUtil.TranslateStringID("Form_Dialog_DropPart_Nested", "File is already nested / machined in blank(s)");
                    message += ":\n";
                    string[] strBlankNames = partStatusManager.GetPartNestingBlankNames(file);
                    if (strBlankNames != null)
                    {
                        foreach (string strBlankName in strBlankNames)
                        {
                            message += "    - " + strBlankName + "\n";
                        }

                        if (InfoBox.CustomMessageBox.ShowMessageBox(
                            message,
                            MultiLanguageUtil.TranslateStringID("Msg_Title_Warning", "Warning"),
                            InformationBoxButtons.AbortRetryIgnore,
                            InformationBoxIcon.Warning) != InformationBoxResult.Ignore)
                        {
                            return true;
                        }
                    }
                }
            }

            // The tray view is used when it exists; otherwise the command context's model view is
            // used. isTray records which of the two was chosen.
            TraySceneView sceneView = ModelViewHandler.Instance.TraySceneView != null ? ModelViewHandler.Instance.TraySceneView : null;
            bool isTray = sceneView != null;

            IModelView modelView = sceneView != null && sceneView.ModelView != null ? sceneView.ModelView : ((fmWPFApp.Globals)Globals.GetInstance()).GetCommandContext().ModelView;
            if (string.IsNullOrEmpty(file) == false && modelView != null)
            {
                Window mainWindow = ((fmWPFBase.Globals)Globals.GetInstance()).GetMainAppWindow();
                meltaNorWindow mainWindowHyperDentWPF = mainWindow != null ? mainWindow as meltaNorWindow : null;

                // The ProcessPanel wraps the load, and because it sits in a using block it is
                // disposed even when LoadObject throws.
                using (new ProcessPanel(
                    (mainWindowHyperDentWPF != null ? mainWindowHyperDentWPF.GetBaseControlContainer() : null) as FrameworkElement))
                {
                    NestedPart part = modelView.LoadObject(file, null);

                    if (part != null && part.Part != null)
                    {
                        // ObjectDropped on the main window is called only when the part was not
                        // loaded through the tray view.
                        if (isTray == false && mainWindowHyperDentWPF != null)
                        {
                            mainWindowHyperDentWPF.ObjectDropped(part, false);
                        }


                        // 1) BLANK: Blank with parts

                        bool bHasPrepLine = false;

                        // The newest part is read from the tray model, not from the part returned
                        // by LoadObject. When there is no tray view, sceneView is null,
                        // bHasPrepLine stays false and the next step is prepare part.
                        NestedPart partNetAddedLast = sceneView?.Model?.GetParts()?.LastOrDefault();
                        if (partNetAddedLast != null && partNetAddedLast.Part != null)
                        {
                            bHasPrepLine = partNetAddedLast.Part.CountPrepLines() > 0 || partNetAddedLast.Part.CountScrewChannels() != 0;
                        }

                        if (bHasPrepLine == true)
                        {
                            this.SetToWizardStep(WizardStep_LoadBlank.ID);
                        }

                        // 2) PART: Part only!

                        else
                        {
                            this.SetToWizardStep(WizardStep_PreparePart.ID);
                        }

                        // Returns true once a part with a Part was loaded, whichever step follows;
                        // a failed load falls through and returns false.
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// The project file waiting for a slot choice. OnSlotSelection sets it and OnSlotCloseStep
        /// reads it.
        /// </summary>
        private string mFile = null;

        /// <summary>
        /// The slot picker currently shown, or null. Its CloseStepEvent handler is removed once it
        /// closes after a cancel or a successful load.
        /// </summary>
        private SlotStepControl mSlotStepControl = null;

        /// <summary>
        /// Shows the slot picker as a top control and reports load blank to listeners with null
        /// lists, without making it WizardStep_Current. The empty Invoke at ContextIdle lets queued
        /// dispatcher work of higher priority, rendering included, run before the event is raised.
        /// </summary>
        private void OnSlotSelection(string file)
        {
            if (string.IsNullOrEmpty(file) == true)
            {
                return;
            }

            this.mFile = file;

            this.mSlotStepControl = new SlotStepControl();
            this.mSlotStepControl.CloseStepEvent += OnSlotCloseStep;

            meltaNorWindow wnd = ((fmWPFBase.Globals)Globals.GetInstance()).GetMainAppWindow() as meltaNorWindow;
            if (wnd != null)
            {
                wnd.ShowDeactivationMask(false);
                wnd.ShowTopControl(this.mSlotStepControl, true);

                Application.Current.Dispatcher.Invoke(new Action(() => { }), System.Windows.Threading.DispatcherPriority.ContextIdle);
            }

            this.WizardStepChangedEvent?.Invoke(WizardStep_LoadBlank.Instance, null, null);
            this.WizardStep_CurrentInclusive = WizardStep_LoadBlank.Instance;

            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// On success, loads mFile into the chosen slot, with a negative NewSlotIdx such as -1
        /// mapped to slot 0. If that load fails, the method returns and the picker stays shown.
        /// After a cancel or a successful load, it hides the picker, removes the handler and moves
        /// to check-up.
        /// </summary>
        private void OnSlotCloseStep(bool success, SlotStepControl control)
        {
            if (control == null)
            {
                return;
            }

            meltaNorWindow wnd = ((fmWPFBase.Globals)Globals.GetInstance()).GetMainAppWindow() as meltaNorWindow;
            if (wnd == null)
            {
                return;
            }

            if (success == true)
            {
                int slotIdx = control.NewSlotIdx;
                if (slotIdx < 0)
                {
                    slotIdx = 0;
                }

                if (this.OnLoadBlank(this.mFile, (uint)slotIdx) == false)
                {
                    return;
                }
            }

            wnd.ShowTopControl(this.mSlotStepControl, false);
            wnd.ShowDeactivationMask(false);

            if (this.mSlotStepControl != null)
            {
                this.mSlotStepControl.CloseStepEvent -= OnSlotCloseStep;
                this.mSlotStepControl = null;
            }

            // Setting the property ends the old step and begins check-up. Unlike SetStep_CheckUp,
            // it neither ends commands nor clears and refills the lists, and the event gets null
            // lists.
            this.WizardStep_Current = WizardStep_CheckUp.Instance;
            this.WizardStepChangedEvent?.Invoke(WizardStep_CheckUp.Instance, null, null);
        }

        /// <summary>
        /// Returns false for an empty path or when the main window is not a meltaNorWindow.
        /// Otherwise it returns what the window's LoadBlank returns, with the load wrapped in a
        /// ProcessPanel.
        /// </summary>
        private bool OnLoadBlank(string file, uint slotIdx)
        {
            if (string.IsNullOrEmpty(file) == true)
            {
                return false;
            }

            bool bLoaded = false;

            meltaNorWindow wnd = ((fmWPFBase.Globals)Globals.GetInstance()).GetMainAppWindow() as meltaNorWindow;
            if (wnd != null)
            {
                using (new ProcessPanel(wnd.GetBaseControlContainer() as FrameworkElement))
                {
                    bLoaded = wnd.LoadBlank(file, slotIdx);
                }
            }
            else
            {
                return false;
            }

            return bLoaded;
        }

        /// <summary>
        /// Removes itself from the window's Closed event, so this handler does not stay attached to
        /// a window that has closed.
        /// </summary>
        private void OnWelcomeClosed(object sender, EventArgs e)
        {
            if (sender != null)
            {
                (sender as Window).Closed -= this.OnWelcomeClosed;
            }
        }

        private void OnWelcomeEnded(WelcomeControl.LoadMode loadMode)
        {
        }

        /// <summary>
        /// Calls the Use methods for the nesting, prepare, blank, calculation and check-up views
        /// before reading them. It then attaches ObjectAdded to the nesting and tray models and the
        /// drop handlers to the nesting view's controller. It also stores the tray model and
        /// selection that SetStep_PreparePart needs; until then those fields are null and that step
        /// only ends commands. Calling it twice attaches every handler twice.
        /// </summary>
        public void OnInitializeModelViews()
        {
            ModelViewHandler.Instance.UseNestingView();
            ModelViewHandler.Instance.UsePrepareView();
            ModelViewHandler.Instance.UseBlankView();
            ModelViewHandler.Instance.UseCalculationView();
            ModelViewHandler.Instance.UseCheckUpView();

            NestingSceneView viewNesting = ModelViewHandler.Instance.NestingSceneView;
            this.mModel = viewNesting?.Model;
            if (this.mModel != null)
            {
                this.mModel.ObjectAdded += this.OnObjectAdded;
            }

            IController controller = viewNesting?.ModelView?.Controller;
            if (controller != null)
            {
                controller.DropFileProject += this.OnDropFileProject;
                controller.DropFileObject += this.OnDropFileObject;
            }

            TraySceneView viewTray = ModelViewHandler.Instance.TraySceneView;
            this.mBlankModel = viewTray?.Model;
            this.mSelection = viewTray?.ObjectSelection;
            if (this.mBlankModel != null)
            {
                this.mBlankModel.ObjectAdded += this.OnObjectAdded;
            }
        }

        /// <summary>
        /// Lets the command handler refuse commands. An entry without a command type is allowed.
        /// ExeCommandUtil decides first. Then, only during prepare, prepare collection or prepare
        /// part, the selected prepare mode decides the seven prep-line, margin-line and
        /// screw-channel command families checked below; any other command, mode or step is
        /// allowed.
        /// </summary>
        private bool OnCommandCanExeInContext(CommandEntry cmdEntry, CommandContext cc)
        {
            if (cmdEntry == null || cmdEntry.CmdType == null)
            {
                return true;
            }

            ExeCommandUtil exeCommandUtil = ExeCommandUtil.GetInstance();
            if (exeCommandUtil != null)
            {
                if (exeCommandUtil.CommandCanBeExecuted(cmdEntry.CmdType) == false)
                {
                    return false;
                }
            }

            if (this.WizardStep_Current != null)
            {
                if (this.WizardStep_Current == WizardStep_Prepare.Instance ||
                    this.WizardStep_Current == WizardStep_PrepareCollection.Instance ||
                    this.WizardStep_Current == WizardStep_PreparePart.Instance)
                {
                    // The prepare control is searched for under the main window first. Its view
                    // model is used when it has one.
                    Window wndMain = ((fmWPFBase.Globals)Globals.GetInstance())?.GetMainAppWindow();
                    PrepareOperationViewModel prepareOperationViewModel = null;

                    PrepareOperationControl prepareControl =
                        VisualUtil.FindChild<PrepareOperationControl>(wndMain, string.Empty);
                    if (prepareControl != null)
                    {
                        prepareOperationViewModel = prepareControl.ViewModel;
                    }

                    // The collection control is searched only when no view model came from a
                    // prepare control. With neither view model, all commands pass.
                    if (prepareOperationViewModel == null)
                    {
                        PrepareCollectionOperationControl prepareCollectionControl =
                            VisualUtil.FindChild<PrepareCollectionOperationControl>(wndMain, string.Empty);
                        if (prepareCollectionControl != null)
                        {
                            prepareOperationViewModel = prepareCollectionControl.ViewModel;
                        }
                    }

                    if (prepareOperationViewModel != null)
                    {
                        PrepareModeItem prepareModeSelected = prepareOperationViewModel.SelectedPrepareMode;
                        if (prepareModeSelected != null)
                        {
                            // In partType, partProps, mainDir and occDir modes all seven listed
                            // families are refused, each matched through CommonUtil.IsFromBaseType
                            // on the command's type.
                            if (prepareModeSelected.ModeKey == "partType")
                            {
                                if (CommonUtil.IsFromBaseType(typeof(SetViewToMarginLineInsertDirection), cmdEntry.CmdType) == true)
                                {
                                    return false;
                                }
                                if (CommonUtil.IsFromBaseType(typeof(SetViewToOppositeMarginLineInsertDirection), cmdEntry.CmdType) == true)
                                {
                                    return false;
                                }
                                if (CommonUtil.IsFromBaseType(typeof(MovePrepLine), cmdEntry.CmdType) == true)
                                {
                                    return false;
                                }
                                if (CommonUtil.IsFromBaseType(typeof(MoveScrewChannel), cmdEntry.CmdType) == true)
                                {
                                    return false;
                                }
                                if (CommonUtil.IsFromBaseType(typeof(SetPreplineType), cmdEntry.CmdType) == true)
                                {
                                    return false;
                                }
                                if (CommonUtil.IsFromBaseType(typeof(SetPreplineUndercut), cmdEntry.CmdType) == true)
                                {
                                    return false;
                                }
                                if (CommonUtil.IsFromBaseType(typeof(SetMarginLineInsertDirection), cmdEntry.CmdType) == true)
                                {
                                    return false;
                                }
                            }
                            else if (prepareModeSelected.ModeKey == "partProps")
                            {
                                if (CommonUtil.IsFromBaseType(typeof(SetViewToMarginLineInsertDirection), cmdEntry.CmdType) == true)
                                {
                                    return false;
                                }
                                if (CommonUtil.IsFromBaseType(typeof(SetViewToOppositeMarginLineInsertDirection), cmdEntry.CmdType) == true)
                                {
                                    return false;
                                }
                                if (CommonUtil.IsFromBaseType(typeof(MovePrepLine), cmdEntry.CmdType) == true)
                                {
                                    return false;
                                }
                                if (CommonUtil.IsFromBaseType(typeof(MoveScrewChannel), cmdEntry.CmdType) == true)
                                {
                                    return false;
                                }
                                if (CommonUtil.IsFromBaseType(typeof(SetPreplineType), cmdEntry.CmdType) == true)
                                {
                                    return false;
                                }
                                if (CommonUtil.IsFromBaseType(typeof(SetPreplineUndercut), cmdEntry.CmdType) == true)
                                {
                                    return false;
                                }
                                if (CommonUtil.IsFromBaseType(typeof(SetMarginLineInsertDirection), cmdEntry.CmdType) == true)
                                {
                                    return false;
                                }
                            }
                            else if (prepareModeSelected.ModeKey == "mainDir")
                            {
                                if (CommonUtil.IsFromBaseType(typeof(SetViewToMarginLineInsertDirection), cmdEntry.CmdType) == true)
                                {
                                    return false;
                                }
                                if (CommonUtil.IsFromBaseType(typeof(SetViewToOppositeMarginLineInsertDirection), cmdEntry.CmdType) == true)
                                {
                                    return false;
                                }
                                if (CommonUtil.IsFromBaseType(typeof(MovePrepLine), cmdEntry.CmdType) == true)
                                {
                                    return false;
                                }
                                if (CommonUtil.IsFromBaseType(typeof(MoveScrewChannel), cmdEntry.CmdType) == true)
                                {
                                    return false;
                                }
                                if (CommonUtil.IsFromBaseType(typeof(SetPreplineType), cmdEntry.CmdType) == true)
                                {
                                    return false;
                                }
                                if (CommonUtil.IsFromBaseType(typeof(SetPreplineUndercut), cmdEntry.CmdType) == true)
                                {
                                    return false;
                                }
                                if (CommonUtil.IsFromBaseType(typeof(SetMarginLineInsertDirection), cmdEntry.CmdType) == true)
                                {
                                    return false;
                                }
                            }
                            else if (prepareModeSelected.ModeKey == "occDir")
                            {
                                if (CommonUtil.IsFromBaseType(typeof(SetViewToMarginLineInsertDirection), cmdEntry.CmdType) == true)
                                {
                                    return false;
                                }
                                if (CommonUtil.IsFromBaseType(typeof(SetViewToOppositeMarginLineInsertDirection), cmdEntry.CmdType) == true)
                                {
                                    return false;
                                }
                                if (CommonUtil.IsFromBaseType(typeof(MovePrepLine), cmdEntry.CmdType) == true)
                                {
                                    return false;
                                }
                                if (CommonUtil.IsFromBaseType(typeof(MoveScrewChannel), cmdEntry.CmdType) == true)
                                {
                                    return false;
                                }
                                if (CommonUtil.IsFromBaseType(typeof(SetPreplineType), cmdEntry.CmdType) == true)
                                {
                                    return false;
                                }
                                if (CommonUtil.IsFromBaseType(typeof(SetPreplineUndercut), cmdEntry.CmdType) == true)
                                {
                                    return false;
                                }
                                if (CommonUtil.IsFromBaseType(typeof(SetMarginLineInsertDirection), cmdEntry.CmdType) == true)
                                {
                                    return false;
                                }
                            }
                            else if (prepareModeSelected.ModeKey == "prepLine")
                            {
                                if (CommonUtil.IsFromBaseType(typeof(SetViewToMarginLineInsertDirection), cmdEntry.CmdType) == true)
                                {
                                    return true;
                                }
                                if (CommonUtil.IsFromBaseType(typeof(SetViewToOppositeMarginLineInsertDirection), cmdEntry.CmdType) == true)
                                {
                                    return true;
                                }
                                if (CommonUtil.IsFromBaseType(typeof(MovePrepLine), cmdEntry.CmdType) == true)
                                {
                                    return true;
                                }
                                if (CommonUtil.IsFromBaseType(typeof(MoveScrewChannel), cmdEntry.CmdType) == true)
                                {
                                    return false;
                                }
                                if (CommonUtil.IsFromBaseType(typeof(SetPreplineType), cmdEntry.CmdType) == true)
                                {
                                    return true;
                                }
                                if (CommonUtil.IsFromBaseType(typeof(SetPreplineUndercut), cmdEntry.CmdType) == true)
                                {
                                    return true;
                                }
                                if (CommonUtil.IsFromBaseType(typeof(SetMarginLineInsertDirection), cmdEntry.CmdType) == true)
                                {
                                    return true;
                                }
                            }
                            else if (prepareModeSelected.ModeKey == "implantInterface" ||
                                     prepareModeSelected.ModeKey == "hole")
                            {
                                if (CommonUtil.IsFromBaseType(typeof(SetViewToMarginLineInsertDirection), cmdEntry.CmdType) == true)
                                {
                                    return false;
                                }
                                if (CommonUtil.IsFromBaseType(typeof(SetViewToOppositeMarginLineInsertDirection), cmdEntry.CmdType) == true)
                                {
                                    return false;
                                }
                                if (CommonUtil.IsFromBaseType(typeof(MovePrepLine), cmdEntry.CmdType) == true)
                                {
                                    return false;
                                }
                                if (CommonUtil.IsFromBaseType(typeof(MoveScrewChannel), cmdEntry.CmdType) == true)
                                {
                                    return true;
                                }
                                if (CommonUtil.IsFromBaseType(typeof(SetPreplineType), cmdEntry.CmdType) == true)
                                {
                                    return false;
                                }
                                if (CommonUtil.IsFromBaseType(typeof(SetPreplineUndercut), cmdEntry.CmdType) == true)
                                {
                                    return false;
                                }
                                if (CommonUtil.IsFromBaseType(typeof(SetMarginLineInsertDirection), cmdEntry.CmdType) == true)
                                {
                                    return false;
                                }
                            }
                        }
                    }
                }
            }

            // Reached for commands not matched above, for unknown modes and for every step outside
            // prepare, so all of these are allowed.
            return true;
        }

        /// <summary>
        /// Public so that Cancel can reach it through Instance. It ends commands, begins the
        /// welcome step directly and reports it with null lists; WizardStep_Current and the old
        /// step stay untouched, since StepEnd is not called on it.
        /// </summary>
        public void SetStep_Welcome()
        {
            this.WizardStepEnded();

            if (WizardStep_Welcome.Instance != null)
            {
                WizardStep_Welcome.Instance.StepBegin();
            }

            this.WizardStepChangedEvent?.Invoke(WizardStep_Welcome.Instance, null, null);
            this.WizardStep_CurrentInclusive = WizardStep_Welcome.Instance;
        }

        /// <summary>
        /// Same overlay pattern as SetStep_Welcome, for the load-parts step.
        /// </summary>
        private void SetStep_LoadParts()
        {
            this.WizardStepEnded();

            if (WizardStep_LoadParts.Instance != null)
            {
                WizardStep_LoadParts.Instance.StepBegin();
            }

            this.WizardStepChangedEvent?.Invoke(WizardStep_LoadParts.Instance, null, null);
            this.WizardStep_CurrentInclusive = WizardStep_LoadParts.Instance;
        }

        /// <summary>
        /// Same overlay pattern for load blank. Project drops and OK on prepare part both end up
        /// here.
        /// </summary>
        private void SetStep_LoadBlank()
        {
            this.WizardStepEnded();

            if (WizardStep_LoadBlank.Instance != null)
            {
                WizardStep_LoadBlank.Instance.StepBegin();
            }

            this.WizardStepChangedEvent?.Invoke(WizardStep_LoadBlank.Instance, null, null);
            this.WizardStep_CurrentInclusive = WizardStep_LoadBlank.Instance;
        }

        /// <summary>
        /// Overlay pattern as in SetStep_Welcome, beginning the open-blank step.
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
        /// A real step: it ends commands and makes prepare current, with load parts before it and
        /// blanks after it. The lists are filled after the property setter has run, so they are
        /// still empty while StepBegin of the new step runs.
        /// </summary>
        private void SetStep_Prepare()
        {
            this.WizardStepEnded();

            this.WizardSteps_Prev.Clear();
            this.WizardSteps_Next.Clear();

            this.WizardStep_Current = WizardStep_Prepare.Instance;

            this.WizardSteps_Prev.Add(WizardStep_LoadParts.Instance);
            this.WizardSteps_Next.Add(WizardStep_Blanks.Instance);

            this.WizardStepChangedEvent?.Invoke(
                this.WizardStep_Current,
                this.WizardSteps_Prev,
                this.WizardSteps_Next);
        }

        /// <summary>
        /// Needs exactly one free NestedPart selected in the command context; otherwise it returns
        /// after ending commands, with the current step and lists unchanged. With no command
        /// context the check is skipped. OK is the only next step, and the step gets the last part
        /// of the prepare-collection view's model, if there is one.
        /// </summary>
        private void SetStep_PrepareCollection()
        {
            this.WizardStepEnded();

            CommandContext cc = ((fmWPFApp.Globals)Globals.GetInstance()).GetCommandContext();
            if (cc != null)
            {
                if (cc.IsExactlyOneFreeObjectSelected<NestedPart>() == false)
                {
                    return;
                }
            }

            this.WizardSteps_Prev.Clear();
            this.WizardSteps_Next.Clear();

            this.WizardSteps_Next.Add(WizardStep_OK.Instance);

            this.WizardStep_Current = WizardStep_PrepareCollection.Instance;

            NestedPart part_nested = ModelViewHandler.Instance?.PrepareCollectionSceneView?.Model?.GetParts()?.LastOrDefault();
            if (part_nested != null)
            {
                (this.WizardStep_Current as WizardStep_PrepareCollection).SetPart(part_nested);
            }

            this.WizardStepChangedEvent?.Invoke(
                this.WizardStep_Current,
                this.WizardSteps_Prev,
                this.WizardSteps_Next);
        }

        /// <summary>
        /// Takes the last part of the tray model out of the tray and hands it to the prepare-part
        /// step, with OK and Cancel as next steps. With no tray model or an empty tray it returns
        /// after ending commands and changes nothing else. OK later adds the part's Part back to
        /// the tray model; Cancel does not.
        /// </summary>
        private void SetStep_PreparePart()
        {
            this.WizardStepEnded();

            NestedPart part_prepare = null;

            if (this.mBlankModel != null)
            {
                NestedPart[] parts = this.mBlankModel.GetParts();
                if (parts != null && parts.Length > 0)
                {
                    part_prepare = parts[parts.Length - 1];
                    if (this.mSelection != null)
                    {
                        // The part is removed from the tray selection before it is unlinked, so
                        // the selection no longer holds it.
                        this.mSelection.Remove(part_prepare);
                    }

                    this.mBlankModel.UnlinkNestedPart(part_prepare);
                }
            }


            if (part_prepare == null)
            {
                return;
            }

            this.WizardSteps_Prev.Clear();
            this.WizardSteps_Next.Clear();

            this.WizardSteps_Next.Add(WizardStep_OK.Instance);
            this.WizardSteps_Next.Add(WizardStep_Cancel.Instance);

            this.WizardStep_Current = WizardStep_PreparePart.Instance;

            (this.WizardStep_Current as WizardStep_PreparePart).SetPart(part_prepare);

            this.WizardStepChangedEvent?.Invoke(
                this.WizardStep_Current,
                this.WizardSteps_Prev,
                this.WizardSteps_Next);

            // Refreshes the command states here as well, because this setter is also reached from
            // StartWorkflow and OnDropFileObject through SetToWizardStep.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Makes blanks current with empty previous and next lists.
        /// </summary>
        private void SetStep_Blanks()
        {
            this.WizardStepEnded();

            this.WizardSteps_Prev.Clear();
            this.WizardSteps_Next.Clear();

            this.WizardStep_Current = WizardStep_Blanks.Instance;

            this.WizardStepChangedEvent?.Invoke(
                this.WizardStep_Current,
                this.WizardSteps_Prev,
                this.WizardSteps_Next);
        }

        /// <summary>
        /// Completes OK on prepare part. The tray selection is cleared, the last part of the
        /// prepare model is unlinked and its Part is added to the tray model, and load blank
        /// follows through SetToWizardStep. If either model is missing or the prepare model is
        /// empty, nothing is moved but load blank still follows.
        /// </summary>
        private void SetStep_BlanksFromPreparePart()
        {
            this.WizardStepEnded();

            CommandHandler.GetInstance().EndAllCommands();


            ModelViewHandler modelViewHandler = ModelViewHandler.Instance;

            PrepareInqueueSceneView sceneView_prepare = modelViewHandler?.PreparePartSceneView;
            TraySceneView sceneView_tray = modelViewHandler?.TraySceneView;

            // Model
            BlankModel model_prepare = sceneView_prepare?.Model;
            BlankModel model_tray = sceneView_tray?.Model;

            // Selection
            ObjectSelection selection_tray = sceneView_tray?.ObjectSelection;

            if (selection_tray != null)
            {
                selection_tray.Clear();
            }

            NestedPart part_prepared = null;

            if (model_prepare != null)
            {
                NestedPart[] parts = model_prepare.GetParts();
                if (parts != null && parts.Length > 0)
                {
                    part_prepared = parts[parts.Length - 1];
                    if (part_prepared != null)
                    {
                        model_prepare.UnlinkNestedPart(part_prepared);
                    }
                }
            }

            if (model_tray != null && part_prepared != null)
            {
                // Only the Part is passed on, not the NestedPart that was unlinked from the
                // prepare model.
                model_tray.AddPart(part_prepared.Part);
            }

            this.SetToWizardStep(WizardStep_LoadBlank.ID);
        }

        /// <summary>
        /// Overlay pattern as in SetStep_Welcome, for the open-model step.
        /// </summary>
        private void SetStep_OpenModel()
        {
            this.WizardStepEnded();

            if (WizardStep_OpenModel.Instance != null)
            {
                WizardStep_OpenModel.Instance.StepBegin();
            }

            this.WizardStepChangedEvent?.Invoke(WizardStep_OpenModel.Instance, null, null);
            this.WizardStep_CurrentInclusive = WizardStep_OpenModel.Instance;
        }

        /// <summary>
        /// Makes nesting current with check-up as its only next step.
        /// </summary>
        private void SetStep_Nesting()
        {
            this.WizardStepEnded();

            this.WizardSteps_Prev.Clear();
            this.WizardSteps_Next.Clear();

            this.WizardStep_Current = WizardStep_Nesting.Instance;

            this.WizardSteps_Next.Add(WizardStep_CheckUp.Instance);

            this.WizardStepChangedEvent?.Invoke(
                this.WizardStep_Current,
                this.WizardSteps_Prev,
                this.WizardSteps_Next);
        }

        /// <summary>
        /// Makes connectors current with check-up as its only next step.
        /// </summary>
        private void SetStep_Connectors()
        {
            this.WizardStepEnded();

            this.WizardSteps_Prev.Clear();
            this.WizardSteps_Next.Clear();

            this.WizardStep_Current = WizardStep_Connectors.Instance;

            this.WizardSteps_Next.Add(WizardStep_CheckUp.Instance);

            this.WizardStepChangedEvent?.Invoke(
                this.WizardStep_Current,
                this.WizardSteps_Prev,
                this.WizardSteps_Next);
        }

        /// <summary>
        /// Ends commands and makes check-up current. Prepare collection is offered as the previous
        /// step only when hyperDENT.cl returns true for "featuredetect". When the step being left
        /// was prepare collection, EndComparable runs on it after the event.
        /// </summary>
        private void SetStep_CheckUp()
        {
            this.WizardStepEnded();

            this.WizardSteps_Prev.Clear();
            this.WizardSteps_Next.Clear();

            // Captured before the setter replaces it, because the check after the event needs the
            // step that was left.
            WizardStep wizStep_prev = this.WizardStep_Current;

            this.WizardStep_Current = WizardStep_CheckUp.Instance;

            if (hyperDENT.cl("featuredetect"))
            {
                this.WizardSteps_Prev.Add(WizardStep_PrepareCollection.Instance);
            }

            this.WizardStepChangedEvent?.Invoke(
                this.WizardStep_Current,
                this.WizardSteps_Prev,
                this.WizardSteps_Next);


            // EndComparable runs only after listeners have seen the new step. OK from prepare
            // collection that restores check-up also calls it again in SetToWizardStep.
            if (wizStep_prev != null)
            {
                if (wizStep_prev == WizardStep_PrepareCollection.Instance)
                {
                    WizardStep_PrepareCollection.Instance.EndComparable();
                }
            }
        }

        /// <summary>
        /// Same pattern as check-up but with no neighbours at all; leaving prepare collection here
        /// also ends its comparison after the event.
        /// </summary>
        private void SetStep_Calculate()
        {
            this.WizardStepEnded();

            this.WizardSteps_Prev.Clear();
            this.WizardSteps_Next.Clear();

            WizardStep wizStep_prev = this.WizardStep_Current;

            this.WizardStep_Current = WizardStep_Calculate.Instance;

            this.WizardStepChangedEvent?.Invoke(
                this.WizardStep_Current,
                this.WizardSteps_Prev,
                this.WizardSteps_Next);


            if (wizStep_prev != null)
            {
                if (wizStep_prev == WizardStep_PrepareCollection.Instance)
                {
                    WizardStep_PrepareCollection.Instance.EndComparable();
                }
            }
        }

        /// <summary>
        /// Chooses the first step. It is check-up when the macro handler names an existing load
        /// file. Otherwise, with exactly one tray part that has a Part, it is load blank if that
        /// part has prep lines or screw channels and prepare part if not. In every other case,
        /// including zero parts or several, it is load parts. Example: one tray part with 0 prep
        /// lines and 0 screw channels gives prepare part, which moves that part out of the tray.
        /// </summary>
        private void StartWorkflow()
        {
            if (string.IsNullOrEmpty(MacroHandler.GetInstance().LoadFile) == false &&
                File.Exists(MacroHandler.GetInstance().LoadFile) == true)
            {
                this.SetToWizardStep(WizardStep_CheckUp.ID);
                return;
            }

            TraySceneView sceneView = ModelViewHandler.Instance?.TraySceneView;
            BlankModel model = sceneView?.Model;

            NestedPart[] parts = model?.GetParts();
            if (parts != null && parts.Length == 1)
            {
                NestedPart part = parts[0];
                if (part != null && part.Part != null)
                {
                    if (part.Part.CountPrepLines() > 0 || part.Part.CountScrewChannels() != 0)
                    {
                        this.SetToWizardStep(WizardStep_LoadBlank.ID);
                    }
                    else
                    {
                        this.SetToWizardStep(WizardStep_PreparePart.ID);
                    }

                    return;
                }
            }

            this.SetToWizardStep(WizardStep_LoadParts.ID);
        }

        /// <summary>
        /// Ends every running command. Each SetStep method calls it first, even when it then
        /// returns without changing steps.
        /// </summary>
        private void WizardStepEnded()
        {
            CommandHandler commandHandler = CommandHandler.GetInstance();
            if (commandHandler != null)
            {
                commandHandler.EndAllCommands();
            }
        }

        /// <summary>
        /// Removes the handlers added by the constructor and OnInitializeModelViews. It reads the
        /// nesting and tray views from ModelViewHandler again instead of using the stored fields,
        /// and stores those models back into mModel and mBlankModel.
        /// </summary>
        public void Destroy()
        {
            WizardStepButton.WizardStepRequestEvent -= OnWizardStepRequest;
            WizardStepButton.WizardStepCanExeEvent -= OnWizardStepCanExe;

            WizardStepCommandButton.WizardStepRequestEvent -= OnWizardStepRequest;
            WizardStepCommandButton.WizardStepCanExeEvent -= OnWizardStepCanExe;

            if (CommandHandler.GetInstance() != null)
            {
                CommandHandler.GetInstance().CommandCanExeInContextEvent -= this.OnCommandCanExeInContext;
            }

            NestingSceneView viewNesting = ModelViewHandler.Instance.NestingSceneView;
            this.mModel = viewNesting?.Model;
            if (this.mModel != null)
            {
                this.mModel.ObjectAdded -= this.OnObjectAdded;
            }

            IController controller = viewNesting?.ModelView?.Controller;
            if (controller != null)
            {
                controller.DropFileProject -= this.OnDropFileProject;
                controller.DropFileObject -= this.OnDropFileObject;
            }

            TraySceneView viewTray = ModelViewHandler.Instance.TraySceneView;
            this.mBlankModel = viewTray?.Model;
            if (this.mBlankModel != null)
            {
                this.mBlankModel.ObjectAdded -= this.OnObjectAdded;
            }
        }

    }


}
