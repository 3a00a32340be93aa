/*
 * Defines the wizard's steps as singletons that are created on first use and share one abstract
 * base. Each step reports an ID, whether it may run, and hooks for beginning and ending. In the
 * derived steps, StepBegin clears HasEnded and sets up a view or a command, and StepEnd checks and
 * sets that flag so its work runs once per begin. The part-load step picks the next step from the
 * outcome of its load command and passes that step's ID to WizardStepManager. The
 * prepare-collection step snapshots the blank models when it begins; EndComparable compares them
 * with fresh snapshots and re-nests the blanks whose tilt must change.
 */
using System.Collections.Generic;
using fmHyperDent.AppLogic;
using meltaNor.Commands;
using meltaNor.Controls;
using fmHyperDentWPF.AppLogic;
using fmInterfaceBase.Commands;
using fmWPFBase.Utilities;
using Sylenix.Dental;

namespace meltaNor.Companion
{
    /// <summary>
    /// Base for the wizard steps. Its virtual properties give defaults (empty ID, executable, not
    /// automated, operations shown) that the steps below override where they differ.
    /// </summary>
    public abstract class WizardStep
    {
        #region fields

        private bool         mWasExecutedBefore;
        /// <summary>
        /// Guards StepEnd in the derived steps: StepBegin clears it and the first StepEnd sets it,
        /// so later StepEnd calls return at once.
        /// </summary>
        private bool         mHasEnded;
        /// <summary>
        /// Static, so one value is shared by every step. The part-load step reads it to choose
        /// between the check-up step and the welcome step.
        /// </summary>
        private static bool          mContentWasLoaded = false;

        #endregion

        #region props

        /// <summary>
        /// The default ID is empty, and WorkflowBar ignores step changes whose ID is empty, so a
        /// step must override this to appear in the bar.
        /// </summary>
        public virtual string StepID
        {
            get
            {
                return string.Empty;
            }
        }

        public virtual bool CanBeExecuted
        {
            get
            {
                return true;
            }
        }

        public virtual bool IsAutomated
        {
            get
            {
                return false;
            }
        }

        public virtual bool StepEndOnPrevious
        {
            get
            {
                return false;
            }
        }

        public virtual bool ShowOperations
        {
        	get
        	{
        		return true;
        	}
        }

        public bool WasExecutedBefore
        {
            get
            {
                return mWasExecutedBefore;
            }
            set
            {
                mWasExecutedBefore = value;
            }
        }

        public bool HasEnded
        {
            get
            {
                return mHasEnded;
            }
            set
            {
                mHasEnded = value;
            }
        }

        #endregion

        #region methods

        public virtual void StepBegin()
        {
        }

        public virtual void StepEnd()
        {
        }

        #endregion

        /// <summary>
        /// Static accessor for the shared flag. It is read when the load step ends without a
        /// completed load.
        /// </summary>
        public static bool ContentWasLoaded {
            get => mContentWasLoaded;
            set => mContentWasLoaded = value;
        }

        /// <summary>
        /// Counts all blanks without a blank blank and without a part.
        /// </summary>
        protected uint FreeBlankSlots
        {
            get
            {
                // Walks every blank model of the current scene's domain model; if the handler,
                // scene view or model view is missing, the count stays 0. Example: three blank
                // models, one with a blank, one without a blank but with one part, and one with
                // neither, give 1.
                uint freeCount = 0;
                SceneView sceneView = ModelViewHandler.Instance != null ? ModelViewHandler.Instance.CurrentSceneView : null;
                DomainModel domainModel = sceneView != null && sceneView.ModelView != null ? sceneView.ModelView.Model : null;
                if (domainModel != null)
                {
                    for (uint i = 0; i < domainModel.CountBlankmodels(); i++)
                    {
                        BlankModel currBlank = domainModel.GetBlankmodelAt(i);
                        if (currBlank != null)
                        {
                            if (currBlank.GetBlank() == null)
                            {
                                NestedPart[] currParts = currBlank.GetParts();
                                // A null parts array and an empty one both count as free.
                                if (currParts == null ||                                     //means there is no part
                                    currParts.Length == 0)
                                {
                                    freeCount++;
                                }
                            }
                        }
                    }
                }
                return freeCount;
            }
        }
    }

    /// <summary>
    /// Step that runs the part-load command and, once the command ends, moves the wizard on
    /// according to how far the load got.
    /// </summary>
    public class WizardStep_LoadParts : WizardStep
    {
        #region fields

        private static WizardStep_LoadParts mInstance;

        #endregion

        #region props

        public override string StepID
        {
            get
            {
                return ID;
            }
        }

        public static string ID
        {
            get
            {
                return "loadParts";
            }
        }

        /// <summary>
        /// Created on first access; the private constructor makes this the only way to obtain the
        /// step.
        /// </summary>
        public static WizardStep_LoadParts Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new WizardStep_LoadParts();
                }
                return mInstance;
            }
        }

        #endregion

        #region ctors

        private WizardStep_LoadParts()
        {
        }

        #endregion

        #region methods

        /// <summary>
        /// Loading is refused while a calculation runs, while the machine connection reports
        /// running, or when no blank model is free to take a part.
        /// </summary>
        public override bool CanBeExecuted
        {
            get
            {
                CalculationHandler calcHandler = CalculationHandler.Instance;
                if (calcHandler != null)
                {
                    if (calcHandler.IsCalculating())
                    {
                        return false;
                    }
                    if (calcHandler.MachineConnect != null && calcHandler.MachineConnect.IsRunning)
                    {
                        return false;
                    }
                }
                if (FreeBlankSlots == 0)
                {
                    return false;
                }
                return true;
            }
        }

        public override bool ShowOperations
        {
        	get
        	{
        		return false;
        	}
        }

        public override bool StepEndOnPrevious
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Runs StepCmd_PartLoad through the command handler. If the handler accepts it, the step
        /// waits for CommandEnded; otherwise it ends at once with the command's current load step.
        /// </summary>
        public override void StepBegin()
        {
            HasEnded = false;
            StepCmd_PartLoad cmd = new StepCmd_PartLoad();
            if (CommandHandler.GetInstance().CommandExe(cmd))
            {
                cmd.CommandEnded += OnCommandEnded;
            }
            else
            {
                OnCommandEnded(cmd);
            }
        }

        /// <summary>
        /// Detaches itself first, so a command that ends again cannot end the step twice. It then
        /// passes the command's LoadStep to StepEnd and ignores any other command type.
        /// </summary>
        private void OnCommandEnded(Command which)
        {
            if (which == null)
            {
                return;
            }
            which.CommandEnded -= OnCommandEnded;
            StepCmd_PartLoad stepCmd = which as StepCmd_PartLoad;
            if (stepCmd == null)
            {
                return;
            }
            StepEnd(stepCmd.LoadStep);
        }

        /// <summary>
        /// Ending without a command outcome is treated as PartLoadStep.None.
        /// </summary>
        public override void StepEnd()
        {
            StepEnd(StepCmd_PartLoad.PartLoadStep.None);
        }

        /// <summary>
        /// Runs once per StepBegin because of HasEnded. None goes to the check-up step when content
        /// was already loaded, and otherwise to the check-up view and the welcome step.
        /// PartLoadComplete picks the next step from the loaded part. Any other value only marks
        /// the step as ended.
        /// </summary>
        public void StepEnd(StepCmd_PartLoad.PartLoadStep loadStep)
        {
            if (HasEnded)
            {
                return;
            }
            HasEnded = true;
            switch (loadStep)
            {
                case StepCmd_PartLoad.PartLoadStep.None:
                    if (ContentWasLoaded)
                    {
                        WizardStepManager.Instance.SetToWizardStep(WizardStep_CheckUp.ID);
                    }
                    else
                    {
                        ModelViewHandler.Instance.UseCheckUpView();
                        WizardStepManager.Instance.SetStep_Welcome();
                    }
                    return;
                case StepCmd_PartLoad.PartLoadStep.PartLoadComplete:
                    bool gotCylinderAtLoad = false;
                    TraySceneView traySceneView = ModelViewHandler.Instance != null ? ModelViewHandler.Instance.TraySceneView : null;
                    BlankModel bModel = traySceneView != null ? traySceneView.Model : null;
                    NestedPart[] bParts = bModel != null ? bModel.GetParts() : null;
                    NestedPart bPart = null;
                    if (bParts != null &&
                        bParts.Length > 0)
                    {
                        // The last nested part of the tray blank is taken as the part just loaded.
                        bPart = bParts[bParts.Length - 1];
                    }
                    if (bPart != null && bPart.Part != null)
                    {
                        // Example: a part with 0 prep lines and 2 screw channels sets the flag, so
                        // the load-blank step follows; with 0 and 0 the prepare-part step follows.
                        gotCylinderAtLoad = bPart.Part.CountPrepLines() > 0 || bPart.Part.CountScrewChannels() > 0;
                    }
                    if (gotCylinderAtLoad)
                    {
                        WizardStepManager.Instance.SetToWizardStep(WizardStep_LoadBlank.ID);
                    }
                    else
                    {
                        WizardStepManager.Instance.SetToWizardStep(WizardStep_PreparePart.ID);
                    }
                    return;
            }
        }

        #endregion
    }

    /// <summary>
    /// Step that switches the model view to the prepare view and ends the handler's commands when
    /// the step ends.
    /// </summary>
    public class WizardStep_Prepare : WizardStep
    {
        #region fields

        private static WizardStep_Prepare mInstance;

        #endregion

        #region props

        public override string StepID
        {
            get
            {
                return ID;
            }
        }

        public static string ID
        {
            get
            {
                return "prepare";
            }
        }

        public static WizardStep_Prepare Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new WizardStep_Prepare();
                }
                return mInstance;
            }
        }

        #endregion

        #region ctors

        private WizardStep_Prepare()
        {
        }

        #endregion

        #region methods

        public override bool StepEndOnPrevious
        {
            get
            {
                return false;
            }
        }

        public override void StepBegin()
        {
            HasEnded = false;
            ModelViewHandler.Instance.UsePrepareView();
        }

        public override void StepEnd()
        {
            if (HasEnded)
            {
                return;
            }
            HasEnded = true;
            CommandHandler.GetInstance().EndAllCommands();
        }

        #endregion
    }

    /// <summary>
    /// Step for preparing a selected part. It records the blank models before the user's changes so
    /// that EndComparable can re-nest the blanks whose tilt changed.
    /// </summary>
    public class WizardStep_PrepareCollection : WizardStep
    {
        #region fields

        private static WizardStep_PrepareCollection mInstance;
        /// <summary>
        /// Part selected when the step began. When this list is non-empty, EndComparable re-nests
        /// only these parts instead of every part of an affected blank.
        /// </summary>
        private List<NestedPart>                     mPartsInMode;
        /// <summary>
        /// Snapshots of each blank model, taken in BeginComparable in the domain model's order.
        /// They are disposed and cleared when replaced and after EndComparable.
        /// </summary>
        private List<BlankModelComparable>           mComparablesBefore;

        #endregion

        #region props

        public override string StepID
        {
            get
            {
                return ID;
            }
        }

        public static string ID
        {
            get
            {
                return "prepareCollection";
            }
        }

        public static WizardStep_PrepareCollection Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new WizardStep_PrepareCollection();
                }
                return mInstance;
            }
        }

        #endregion

        #region ctors

        private WizardStep_PrepareCollection()
        {
        }

        #endregion

        #region methods

        /// <summary>
        /// Besides the calculation and machine checks also used by the load step, this needs a
        /// command context in which ExactlyOneFreeObjectSelected returns a NestedPart.
        /// </summary>
        public override bool CanBeExecuted
        {
            get
            {
                CalculationHandler calcHandler = CalculationHandler.Instance;
                if (calcHandler != null)
                {
                    if (calcHandler.IsCalculating())
                    {
                        return false;
                    }
                    if (calcHandler.MachineConnect != null && calcHandler.MachineConnect.IsRunning)
                    {
                        return false;
                    }
                }
                CommandContext commandContext = Globals.GetInstance().GetCommandContext();
                if (commandContext == null)
                {
                    return false;
                }
                if (commandContext.ExactlyOneFreeObjectSelected<NestedPart>() != null)
                {
                    return true;
                }
                return false;
            }
        }

        public override bool StepEndOnPrevious
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// BeginComparable reads CurrentSceneView, so calling it before the view switch snapshots
        /// the model of the scene view that was current when the step began.
        /// </summary>
        public override void StepBegin()
        {
            BeginComparable();
            HasEnded = false;
            ModelViewHandler.Instance.UsePrepareCollectionView(null);
        }

        public override void StepEnd()
        {
            if (HasEnded)
            {
                return;
            }
            HasEnded = true;
            CommandHandler.GetInstance().EndAllCommands();
        }

        /// <summary>
        /// Does nothing for a null part. The fixed part is set on the operation control's view
        /// model, rendering is awaited, and only then is part visibility handled. WPF is then asked
        /// to re-query CanExecute, and the info text is refreshed, so command states follow the new
        /// part.
        /// </summary>
        public void SetPart(NestedPart nPart)
        {
            if (nPart == null)
            {
                return;
            }
            PrepareNestedSceneView prepareNestedSceneView = ModelViewHandler.Instance.PrepareCollectionSceneView;
            if (prepareNestedSceneView != null)
            {
                if (prepareNestedSceneView.OperationView != null)
                {
                    PrepareCollectionOperationControl pnvOpControl = prepareNestedSceneView.OperationView as PrepareCollectionOperationControl;
                    if (pnvOpControl != null)
                    {
                        pnvOpControl.ViewModel.SetFixedPart(nPart);
                    }
                    WindowUtil.WaitForRendering();
                    if (pnvOpControl != null)
                    {
                        pnvOpControl.ViewModel.HandlePartVisibility();
                    }
                }

            }
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            if (CommandContext.CommandInfoText != null)
            {
                CommandContext.CommandInfoText.Update();
            }
        }

        /// <summary>
        /// Disposes and clears earlier snapshots before taking new ones, so each begin starts from
        /// a fresh list. The selected-part list is reset only when a command context exists;
        /// without one it keeps its previous contents.
        /// </summary>
        private void BeginComparable()
        {
            if (mComparablesBefore == null)
            {
                mComparablesBefore = new List<BlankModelComparable>();
            }
            
            foreach (BlankModelComparable comparable in mComparablesBefore)
            {
                if (comparable != null)
                {
                    comparable.Dispose();
                }
            }
            mComparablesBefore.Clear();

            ModelViewHandler mvHandler = ModelViewHandler.Instance;
            DomainModel domainModel = mvHandler != null && mvHandler.CurrentSceneView != null && mvHandler.CurrentSceneView.ModelView != null ? mvHandler.CurrentSceneView.ModelView.Model : null;

            if (domainModel != null)
            {
                for (uint i = 0; i < domainModel.CountBlankmodels(); i++)
                {
                    BlankModel blMod = domainModel.GetBlankmodelAt(i);
                    if (blMod != null)
                    {
                        mComparablesBefore.Add(BlankModelComparable.CreateComparableFromBlankModel(blMod, blMod.GetParts()));
                    }
                }
            }
            CommandContext ctx = Globals.GetInstance() != null ? Globals.GetInstance().GetCommandContext() : null;
            if (ctx != null)
            {
                if (mPartsInMode == null)
                {
                    mPartsInMode = new List<NestedPart>();
                }
                else
                {
                    mPartsInMode.Clear();
                }
                NestedPart planParts = ctx.ExactlyOneFreeObjectSelected<NestedPart>();
                if (planParts != null)
                {
                    mPartsInMode.Add(planParts);
                }
            }
        }

        /// <summary>
        /// Pairs the before and after snapshots by blank index. Example: with two snapshots before
        /// and three blanks now, index 2 has no before snapshot and is skipped. Each pair for which
        /// TiltChangeRequired is true has its blank re-nested with the collection nesting type.
        /// Without an earlier BeginComparable, the before list is empty and nothing is re-nested.
        /// </summary>
        public void EndComparable()
        {
            if (mComparablesBefore == null)
            {
                mComparablesBefore = new List<BlankModelComparable>();
            }
            List<BlankModelComparable> comparablesAfter = new List<BlankModelComparable>();
            ModelViewHandler mvHandler = ModelViewHandler.Instance;
            DomainModel domainModel = mvHandler != null && mvHandler.CurrentSceneView != null && mvHandler.CurrentSceneView.ModelView != null ? mvHandler.CurrentSceneView.ModelView.Model : null;

            if (domainModel != null)
            {
                for (uint i = 0; i < domainModel.CountBlankmodels(); i++)
                {
                    BlankModel blMod = domainModel.GetBlankmodelAt(i);
                    if (blMod != null)
                    {
                        comparablesAfter.Add(BlankModelComparable.CreateComparableFromBlankModel(blMod, blMod.GetParts()));
                    }
                }
                for (uint i = 0; i < domainModel.CountBlankmodels(); i++)
                {
                    BlankModelComparable bMComparableBefore = (int)i < mComparablesBefore.Count ? mComparablesBefore[(int)i] : null;
                    BlankModelComparable bMComparableAfter = (int)i < comparablesAfter.Count ? comparablesAfter[(int)i] : null;
                    if (bMComparableBefore != null &&
                        bMComparableAfter != null &&
                        BlankModelComparable.TiltChangeRequired(bMComparableBefore, bMComparableAfter))
                    {
                        BlankModel bModel = domainModel.GetBlankmodelAt(i);
                        if (bModel != null)
                        {
                            List<NestedPart> nestedParts =
                                mPartsInMode != null && mPartsInMode.Count > 0 ? mPartsInMode : new List<NestedPart>(bModel.GetParts());
                            AutoNester.NestPartsInBlank(bModel, nestedParts, NestingLocation.NestingTypeCollection, true, false);
                        }
                    }
                }
            }
            // The recorded parts and both snapshot lists are released, so the next begin starts
            // fresh.
            if (mPartsInMode != null)
            {
                mPartsInMode.Clear();
            }
            foreach (BlankModelComparable comparable in mComparablesBefore)
            {
                if (comparable != null)
                {
                    comparable.Dispose();
                }
            }
            foreach (BlankModelComparable comparable in comparablesAfter)
            {
                if (comparable != null)
                {
                    comparable.Dispose();
                }
            }
            mComparablesBefore.Clear();
        }

        #endregion
    }

    /// <summary>
    /// Step that shows the welcome control on top of the main window and removes it when the step
    /// ends.
    /// </summary>
    public class WizardStep_Welcome : WizardStep
    {
        #region fields

        private static WizardStep_Welcome mInstance;

        #endregion

        #region props

        public override string StepID
        {
            get
            {
                return ID;
            }
        }

        public static string ID
        {
            get
            {
                return "welcome";
            }
        }

        public static WizardStep_Welcome Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new WizardStep_Welcome();
                }
                return mInstance;
            }
        }

        #endregion

        #region ctors

        private WizardStep_Welcome()
        {
        }

        #endregion

        #region methods

        public override bool StepEndOnPrevious
        {
            get
            {
                return false;
            }
        }

        public override void StepBegin()
        {
            HasEnded = false;
            // The activities enable loading a part, opening a model and closing the app; help and
            // closing the welcome screen are turned off.
            WelcomeStepControl wizardStep = new WelcomeStepControl(new WelcomeActivities(){LoadPart = true, OpenModel = true, ShowHelp = false, CloseWelcome = false, CloseApp = true});
            meltaNorWindow mainWindow = Globals.GetInstance().GetMainAppWindow() as meltaNorWindow;
            if (mainWindow != null)
            {
                mainWindow.ShowDeactivationMask(false);
                mainWindow.ShowTopControl(wizardStep, true);
            }
        }

        /// <summary>
        /// The control is found again in the main window's visual tree, because StepBegin keeps no
        /// reference to it; if it is not found, nothing is hidden.
        /// </summary>
        public override void StepEnd()
        {
            if (HasEnded)
            {
                return;
            }
            HasEnded = true;
            meltaNorWindow mainWindow = Globals.GetInstance().GetMainAppWindow() as meltaNorWindow;
            if (mainWindow == null)
            {
                return;
            }
            var activeCtrl = VisualUtil.FindChild<WelcomeStepControl>(mainWindow, string.Empty);
            if (activeCtrl != null)
            {
                mainWindow.ShowTopControl(activeCtrl, false);
            }
        }

        #endregion
    }
}
