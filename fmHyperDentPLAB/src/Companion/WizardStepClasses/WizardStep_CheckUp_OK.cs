/*
 * Wizard step whose availability follows the toolpath calculation command. CanBeExecuted asks
 * RunCalculateToolpaths whether it can run on the global command context, and operations are
 * shown.
 */
using fmWPFApp;
using fmHyperDentWPF.AppLogic;
using fmHyperDentWPF.Commands;

namespace dorvaVia.Companion
{
    public class WizardStep_CheckUp_OK : WizardStep
    {
        static WizardStep_CheckUp_OK mInstance;
        public override string StepID { get { return ID; } }
        public static string ID { get { return "checkupOK"; } }
        public override bool ShowOperations { get { return true; } }

        public static WizardStep_CheckUp_OK Instance
        {
            get
            {
                if (mInstance == null)
                    mInstance = new WizardStep_CheckUp_OK();
                return mInstance;
            }
        }

        private WizardStep_CheckUp_OK() { }
        /// <summary>
        /// Evaluated on every read, so the value follows the current command context.
        /// </summary>
        public override bool CanBeExecuted { get { return RunCalculateToolpaths.CanBeExecuted(Globals.GetInstance().GetCommandContext()); } }
        public override bool StepEndOnPrevious { get { return false; } }

        
    }
}
