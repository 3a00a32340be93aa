/*
 * Wizard step that runs a ProjectOpenWorkflow command and disables the main window's operation
 * container while it runs. The end handler is attached before CommandExe, and a refused command
 * ends the step at once. StepEnd(openStep) re-enables the container, then sends the wizard to the
 * OK step for a None result, or to check-up with a fit-all zoom when the project open completed.
 * HasEnded limits this end sequence to one run per begin.
 */
using System.Windows;
using System.Windows.Input;
using dorvaVia.Commands;
using fmInterfaceBase.Commands;
using fmWPFApp;
using fmWPFBase.Utilities;

namespace dorvaVia.Companion
{
    public class WizardStep_OpenModel : WizardStep
    {
        static WizardStep_OpenModel mInstance;
        public override string StepID { get { return ID; } }
        public static string ID { get { return "openModel"; } }
        public override bool ShowOperations { get { return false; } }

        public static WizardStep_OpenModel Instance
        {
            get
            {
                if (mInstance == null)
                    mInstance = new WizardStep_OpenModel();
                return mInstance;
            }
        }

        private WizardStep_OpenModel() { }
        public override bool StepEndOnPrevious { get { return false; } }

        public override void StepBegin()
        {
            HasEnded = false;
            HandleContentWasLoaded();

            dorvaViaWindow eMain = Globals.GetInstance().GetMainAppWindow() as dorvaViaWindow;
            // Blocks input to the operations area while the workflow runs. StepEnd enables it
            // again before choosing the next step.
            UIElement eElement = eMain?.GetOperationContainer();
            if (eElement != null)
                eElement.IsEnabled = false;

            ProjectOpenWorkflow eWorkflow = new ProjectOpenWorkflow();
            eWorkflow.CommandEnded += OnCommandEnded;
            if (!CommandHandler.GetInstance().CommandExe(eWorkflow))
            {
                OnCommandEnded(eWorkflow);
            }
        }

        public override void StepEnd()
        {
            // An end called from elsewhere is treated as None, so the wizard goes to the OK step.
            StepEnd(ProjectOpenWorkflow.ProjectOpenStep.None);
        }

        public void StepEnd(ProjectOpenWorkflow.ProjectOpenStep openStep)
        {
            if (HasEnded)
                return;
            HasEnded = true;


            dorvaViaWindow eMain = Globals.GetInstance().GetMainAppWindow() as dorvaViaWindow;
            UIElement eElement = eMain?.GetOperationContainer();
            // Re-enabled before the switch, so both results leave the operations area usable.
            if (eElement != null)
                eElement.IsEnabled = true;

            switch (openStep)
            {
                case ProjectOpenWorkflow.ProjectOpenStep.None:
                    WizardStepManager.Instance.SetToWizardStep(WizardStep_OK.ID);
                    break;

                case ProjectOpenWorkflow.ProjectOpenStep.ProjectOpenStepComplete:
                    WizardStepManager.Instance.SetToWizardStep(WizardStep_CheckUp.ID);
                    // Waits for the check-up view to render before zooming the main scene to fit.
                    WindowUtil.WaitForRendering();

                    if (eMain?.ModelView != null && eMain.ModelView.Controller != null && eMain.ModelView.Controller.Scene != null)
                        eMain.ModelView.Controller.Scene.ZoomAll();

                    CommandManager.InvalidateRequerySuggested();
                    if (CommandContext.CommandInfoText != null)
                    {
                        CommandContext.CommandInfoText.Update();
                    }

                    break;
            }
        }


        private void OnCommandEnded(Command which)
        {
            if (which == null)
                return;
            which.CommandEnded -= OnCommandEnded;

            ProjectOpenWorkflow eWorkflow = which as ProjectOpenWorkflow;
            if (eWorkflow == null)
                return;

            // LoadStep carries the workflow's result. For any other command type the handler has
            // already detached and does nothing more.
            StepEnd(eWorkflow.LoadStep);
        }


        
    }
}
