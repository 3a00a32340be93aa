/*
 * A singleton wizard step with the ID "setoperationOK". It shows operations, can always be
 * executed, and does not end on previous. It overrides neither StepBegin nor StepEnd, so both keep
 * the WizardStep behaviour.
 */
using fmInterfaceBase.Commands;

namespace dorvaVia.Companion
{
    /// <summary>
    /// set default operation: changing to this step always executes StepEnd()
    /// </summary>
    public class WizardStep_SetOperation_OK : WizardStep
    {
        private static WizardStep_SetOperation_OK mInstance = null;
        public override string StepID
        {
            get { return ID; }
        }
        public static string ID
        {
            get { return "setoperationOK"; }
        }
        public override bool ShowOperations
        {
            get { return true; }
        }
        public static WizardStep_SetOperation_OK Instance
        {
            // Created on the first read and reused afterwards; the private constructor allows no
            // other instance.
            get
            {
                if (mInstance == null)
                {
                    mInstance = new WizardStep_SetOperation_OK();
                }

                return mInstance;
            }
        }

        private WizardStep_SetOperation_OK()
        {
            
        }

        public override bool CanBeExecuted
        {
            // Unlike WizardStep_OK, this step has no condition and can be executed in every state.
            get { return true; }
        }
        public override bool StepEndOnPrevious
        {
            get { return false; }
        }
    }
}
