/*
 * Wizard step that runs an EnvMachineFixture command and, once that command ends, ends itself and
 * moves the wizard to the OK step. StepBegin subscribes to CommandEnded before executing, so an
 * end raised during CommandExe is still caught. StepEnd ends all commands and then switches steps,
 * and HasEnded makes it run once per begin.
 */
using Sylenix.Dental;
using Sylenix.Geo;
using Sylenix.Graphics;
using dorvaVia.Commands;
using fmInterfaceBase.Commands;

namespace dorvaVia.Companion
{
    public class WizardStep_EnvMachineFixture : WizardStep
    {
        private static WizardStep_EnvMachineFixture mInstance;

        public override string StepID { get { return ID; } }
        public static string ID { get { return "envMachineFixture"; } }

        public static WizardStep_EnvMachineFixture Instance
        {
            get
            {
                if (mInstance == null)
                    mInstance = new WizardStep_EnvMachineFixture();
                return mInstance;
            }
        }

        private WizardStep_EnvMachineFixture() { }
        public override bool CanBeExecuted { get { return true; } }
        public override bool StepEndOnPrevious { get { return false; } }

        public override void StepBegin()
        {
            HasEnded = false;
            EnvMachineFixture eCommand = new EnvMachineFixture();
            eCommand.CommandEnded += OnCommandEnded;
            CommandHandler eCommandHandler = CommandHandler.GetInstance();
            // With no command handler the command never runs, so the step stays open until StepEnd
            // is called from elsewhere.
            eCommandHandler?.CommandExe(eCommand);
        }

        private void OnCommandEnded(Command which)
        {
            if (which == null)
                return;
            which.CommandEnded -= OnCommandEnded;
            
            StepEnd();
        }
        

        public override void StepEnd()
        {
            if (HasEnded)
                return;
            HasEnded = true;
            CommandHandler.GetInstance().EndAllCommands();
            WizardStepManager.Instance.SetToWizardStep(WizardStep_OK.ID);
        }


    }
}
