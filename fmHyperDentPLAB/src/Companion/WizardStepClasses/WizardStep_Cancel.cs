/*
 * A singleton wizard step with the ID "cancel". It does nothing on begin except reset its ended
 * flag. On end it ends all running commands, and only the first StepEnd after each StepBegin does
 * so.
 */
using fmInterfaceBase.Commands;

namespace dorvaVia.Companion
{
    public class WizardStep_Cancel : WizardStep
    {
        private static WizardStep_Cancel mInstance = null;
        public override string StepID
        {
            get { return ID; }
        }
        public static string ID
        {
            get { return "cancel"; }
        }
        public static WizardStep_Cancel Instance
        {
            // Created on the first read and reused afterwards; the private constructor allows no
            // other instance.
            get
            {
                if (mInstance == null)
                {
                    mInstance = new WizardStep_Cancel();
                }

                return mInstance;
            }
        }

        private WizardStep_Cancel()
        {
            
        }

        public override bool StepEndOnPrevious
        {
            get { return false; }
        }
        public override void StepBegin()
        {
            HasEnded = false;
        }
        public override void StepEnd()
        {
            // Without this guard, a second StepEnd would call EndAllCommands again.
            if (HasEnded)
            {
                return;
            }
            HasEnded = true;

            CommandHandler.GetInstance().EndAllCommands();
        }
    }
}
