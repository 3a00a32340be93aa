/*
 * Wizard step that runs a StepCmd_BlankLoad command over the parts WizardStepManager reports as
 * focused, and routes the wizard by the command's LoadStep when it ends. While the command runs it
 * can fetch a fresh part list through UpdateFromParts, and UpdateNeeded forwards refresh requests
 * to it. A None result clears the tray view's parts and restores the cached step.
 * BlankLoadComplete restores the cached step if content was loaded, and otherwise goes to check-up
 * and zooms all.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using Sylenix.Dental;
using Sylenix.Geo;
using Sylenix.Graphics;
using dorvaVia.Commands;
using fmHyperDentWPF.AppLogic;
using fmHyperDentWPF.Commands;
using fmInterfaceBase.Commands;
using fmWPFBase.Utilities;
using InfoBox;


namespace dorvaVia.Companion
{
    public class WizardStep_LoadBlank : WizardStep
    {
        static WizardStep_LoadBlank mInstance;
        public override string StepID { get { return ID; } }
        public static string ID { get { return "loadBlank"; } }
        public override bool ShowOperations { get { return false; } }

        public static WizardStep_LoadBlank Instance
        {
            get
            {
                if (mInstance == null)
                    mInstance = new WizardStep_LoadBlank();
                return mInstance;
            }
        }

        /// <summary>
        /// Protected so that WizardStep_OpenBlank can derive from this step.
        /// </summary>
        protected WizardStep_LoadBlank() { }

        public override bool CanBeExecuted { get { return true; } }
        public override bool StepEndOnPrevious { get { return false; } }

        /// <summary>
        /// Null here. WizardStep_OpenBlank overrides it to pass page ids to the command.
        /// </summary>
        protected virtual List<string> AllowedPageIDs {  get { return null; } }

        public void CancelStep()
        {
            StepCmd_BlankLoad eStepLoad = CommandHandler.GetInstance()?.CurrentCommand as StepCmd_BlankLoad;
            eStepLoad?.CancelCommand();
        }

        public override void StepBegin()
        {
            HasEnded = false;
            HandleContentWasLoaded();

            // Uses the same GetFocusedParts(false) query that OnUpdateFromParts repeats, so the
            // start and later refreshes apply the same rule.
            StepCmd_BlankLoad eStepLoad = new StepCmd_BlankLoad(WizardStepManager.Instance.GetFocusedParts(false));
            eStepLoad.AllowedPageIDs = AllowedPageIDs;
            if (!CommandHandler.GetInstance().CommandExe(eStepLoad))
            {
                OnCommandEnded(eStepLoad);
            }

            eStepLoad.UpdateFromParts += OnUpdateFromParts;
            eStepLoad.CommandEnded += OnCommandEnded;
        }

        private List<NestedPart> OnUpdateFromParts()
        {
            return WizardStepManager.Instance.GetFocusedParts(false);
        }

        private void OnCommandEnded(Command which)
        {
            if (which == null)
                return;
            which.CommandEnded -= OnCommandEnded;

            StepCmd_BlankLoad eStepLoad = which as StepCmd_BlankLoad;
            if (eStepLoad == null)
                return;
            // Also detaches the part-list callback, so the finished command no longer calls back
            // into this step.
            eStepLoad.UpdateFromParts -= OnUpdateFromParts;

            StepEnd(eStepLoad.LoadStep);
        }

        public override void StepEnd()
        {
            StepEnd(StepCmd_BlankLoad.BlankLoadStep.None);
        }

        public void StepEnd(StepCmd_BlankLoad.BlankLoadStep loadStep)
        {
            if (HasEnded)
                return;
            HasEnded = true;

            switch (loadStep)
            {
                case StepCmd_BlankLoad.BlankLoadStep.None:
                    {
                        // A None result discards any parts placed in the tray before the wizard
                        // returns to the cached step.
                        TraySceneView eTray = ModelViewHandler.Instance?.TraySceneView;
                        eTray?.ClearParts();
                        WizardStepManager.Instance.RestoreCachedStep();

                        break;
                    }

                case StepCmd_BlankLoad.BlankLoadStep.BlankLoadComplete:
                    {
                        Globals.GetInstance().GetMainAppWindow();

                        // With content loaded, the wizard returns to its cached step. Without it,
                        // the wizard moves to check-up.
                        if (ContentWasLoaded)
                        {
                            WizardStepManager.Instance.RestoreCachedStep();
                        }
                        else
                        {
                            WizardStepManager.Instance.SetToWizardStep(WizardStep_CheckUp.ID);
                            WindowUtil.WaitForRendering();

                            CommandHandler eCmdHandler = CommandHandler.GetInstance();
                            // The zoom runs as a ZoomAll command through the handler after
                            // rendering, so it applies to the check-up scene.
                            eCmdHandler?.CommandExe(new ZoomAll());
                        }

                        CommandManager.InvalidateRequerySuggested();
                        CommandContext.CommandInfoText?.Update();

                        break;
                    }
            }
        }

        /// <summary>
        /// Ignored once the step has ended. Otherwise only a running StepCmd_BlankLoad receives the
        /// update.
        /// </summary>
        public override void UpdateNeeded()
        {
            if (HasEnded)
                return;
            StepCmd_BlankLoad eStepLoad = CommandHandler.GetInstance()?.CurrentCommand as StepCmd_BlankLoad;
            eStepLoad?.UpdateNeeded();
        }

        
    }
}
