/*
 * Wizard step with no begin logic of its own. On StepEnd it ends every running command once,
 * because HasEnded makes repeat calls return early.
 */
using fmInterfaceBase.Commands;

namespace dorvaVia.Companion
{
    public class WizardStep_Connectors : WizardStep
    {
        static WizardStep_Connectors mInstance;
        public override string StepID { get { return ID; } }
        public static string ID { get { return "connectors"; } }

        public static WizardStep_Connectors Instance
        {
            get
            {
                if (mInstance == null)
                    mInstance = new WizardStep_Connectors();
                return mInstance;
            }
        }

        private WizardStep_Connectors() { }
        public override bool StepEndOnPrevious { get { return false; } }

        public override void StepEnd()
        {
            if (HasEnded)
                return;
            // Set before ending commands, so if ending them leads back to StepEnd, that call
            // returns early.
            HasEnded = true;

            CommandHandler.GetInstance().EndAllCommands();
        }

        
    }
}
