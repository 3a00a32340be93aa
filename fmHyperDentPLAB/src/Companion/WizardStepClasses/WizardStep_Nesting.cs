/*
 * Wizard step that switches to the nesting view on begin and ends all running commands on end.
 * HasEnded is cleared in StepBegin and set in StepEnd, so a second StepEnd does nothing until the
 * next begin.
 */
using fmHyperDentWPF.AppLogic;
using fmInterfaceBase.Commands;

namespace dorvaVia.Companion
{
    public class WizardStep_Nesting : WizardStep
    {
        static WizardStep_Nesting mInstance;
        public override string StepID { get { return ID; } }
        public static string ID { get { return "nesting"; } }

        public static WizardStep_Nesting Instance
        {
            get
            {
                if (mInstance == null)
                    mInstance = new WizardStep_Nesting();
                return mInstance;
            }
        }

        private WizardStep_Nesting() { }
        public override bool StepEndOnPrevious { get { return false; } }

        public override void StepBegin()
        {
            HasEnded = false;
            // Only the view changes here, and the selection is left as it is.
            ModelViewHandler.Instance.UseNestingView();
        }

        public override void StepEnd()
        {
            if (HasEnded)
                return;
            HasEnded = true;
            
            CommandHandler.GetInstance().EndAllCommands();   
        }

        
    }
}
