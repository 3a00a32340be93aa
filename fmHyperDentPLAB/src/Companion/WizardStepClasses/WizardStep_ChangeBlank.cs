/*
 * Wizard step that runs a StepCmd_BlankChange command and routes the wizard by that command's
 * LoadStep result when it ends. StepBegin hands the command to CommandHandler, and if CommandExe
 * returns false the end handler runs at once. OnCommandEnded detaches itself and passes LoadStep
 * to StepEnd(loadStep), which HasEnded limits to one run per begin. A None result restores the
 * step cached by WizardStepManager, and BlankChangeComplete moves to the check-up step and zooms
 * the main scene to fit.
 */
using System.Collections.Generic;
using System.Windows.Input;
using dorvaVia.Commands;
using fmHyperDentWPF.AppLogic;
using fmInterfaceBase.Commands;
using fmWPFBase.Utilities;

namespace dorvaVia.Companion
{
    public class WizardStep_ChangeBlank : WizardStep
    {
        static WizardStep_ChangeBlank mInstance;
        public override string StepID { get { return ID; } }
        public static string ID { get { return "changeBlank"; } }
        public override bool ShowOperations { get { return false; } }

        public static WizardStep_ChangeBlank Instance
        {
            get
            {
                if (mInstance == null)
                    mInstance = new WizardStep_ChangeBlank();
                return mInstance;
            }
        }

        protected WizardStep_ChangeBlank() { }
        public override bool CanBeExecuted { get { return true; } }
        public override bool StepEndOnPrevious { get { return false; } }

        /// <summary>
        /// Null here. A subclass may override it to give the command a list of page ids.
        /// </summary>
        protected virtual List<string> AllowedPageIDs { get { return null; } }

        /// <summary>
        /// Only a current command of type StepCmd_BlankChange is cancelled. With no handler or
        /// another command type, the casts yield null and nothing happens.
        /// </summary>
        public void CancelStep()
        {
            StepCmd_BlankChange eStepChange = CommandHandler.GetInstance()?.CurrentCommand as StepCmd_BlankChange;
            eStepChange?.CancelCommand();
        }

        public override void StepBegin()
        {
            HasEnded = false;
            HandleContentWasLoaded();

            StepCmd_BlankChange eStepChange = new StepCmd_BlankChange();
            eStepChange.AllowedPageIDs = AllowedPageIDs;
            if (!CommandHandler.GetInstance().CommandExe(eStepChange))
            {
                OnCommandEnded(eStepChange);
            }

            eStepChange.CommandEnded += OnCommandEnded;
        }

        private void OnCommandEnded(Command which)
        {
            if (which == null)
                return;
            // Detaches so this single step instance keeps no handler on the finished command.
            which.CommandEnded -= OnCommandEnded;

            StepCmd_BlankChange eStepChange = which as StepCmd_BlankChange;
            if (eStepChange == null)
                return;
            StepEnd(eStepChange.LoadStep);
        }


        /// <summary>
        /// An end without a command result counts as None, which falls back to the cached step.
        /// </summary>
        public override void StepEnd()
        {
            StepEnd(StepCmd_BlankChange.BlankChangeStep.None);
        }

        public void StepEnd(StepCmd_BlankChange.BlankChangeStep loadStep)
        {
            if (HasEnded)
                return;
            HasEnded = true;

            switch (loadStep)
            {
                case StepCmd_BlankChange.BlankChangeStep.None:
                    WizardStepManager.Instance.RestoreCachedStep();

                    break;

                case StepCmd_BlankChange.BlankChangeStep.BlankChangeComplete:
                    dorvaViaWindow eMain = Globals.GetInstance().GetMainAppWindow() as dorvaViaWindow;

                    
                    // WaitForRendering lets the check-up view render before ZoomAll fits the main
                    // scene.
                    WizardStepManager.Instance.SetToWizardStep(WizardStep_CheckUp.ID);
                    WindowUtil.WaitForRendering();
                    eMain?.ModelView?.Controller?.Scene?.ZoomAll();
                        

                    // Makes WPF re-evaluate CanExecute for commands, then refreshes the info text
                    // if one exists.
                    CommandManager.InvalidateRequerySuggested();
                    CommandContext.CommandInfoText?.Update();

                    break;
            }
        }

        
    }
}
