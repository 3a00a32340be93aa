/*
 * A singleton wizard step with the ID "setoperation" that ends all running commands when it ends.
 * It resets its ended flag on begin, so StepEnd does its work once per begin.
 */
using fmInterfaceBase.Commands;

namespace dorvaVia.Companion
{
    public class WizardStep_SetOperation : WizardStep
    {
        private static WizardStep_SetOperation mInstance = null;
        public override string StepID
        {
            get { return ID; }
        }
        public static string ID
        {
            get { return "setoperation"; }
        }
        public static WizardStep_SetOperation Instance
        {
            // Created on the first read and reused afterwards; the private constructor allows no
            // other instance.
            get
            {
                if (mInstance == null)
                {
                    mInstance = new WizardStep_SetOperation();
                }

                return mInstance;
            }
        }

        private WizardStep_SetOperation()
        {
            
        }

        public override bool StepEndOnPrevious
        {
            get { return false; }
        }
        public override void StepBegin()
        {
            // Clearing HasEnded lets the next StepEnd end all commands again.
            HasEnded = false;
        }
        public override void StepEnd()
        {
            // Repeated StepEnd calls return here without ending commands a second time.
            if (HasEnded)
            {
                return;
            }
            HasEnded = true;

            CommandHandler.GetInstance().EndAllCommands();
        }
    }
}
