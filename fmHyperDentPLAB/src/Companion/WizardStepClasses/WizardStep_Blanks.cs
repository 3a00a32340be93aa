/*
 * Wizard step that shows the blank view with an empty selection and, when it ends, stops every
 * running command. HasEnded is cleared at begin and set at end, so a second StepEnd call does
 * nothing until the next begin.
 */
using fmHyperDentWPF.AppLogic;
using fmInterfaceBase.Commands;

namespace dorvaVia.Companion
{
    public class WizardStep_Blanks : WizardStep
    {
        static WizardStep_Blanks mInstance;
        public override string StepID { get { return ID; } }
        public static string ID { get { return "blanks"; } }

        public static WizardStep_Blanks Instance
        {
            get
            {
                if (mInstance == null)
                    mInstance = new WizardStep_Blanks();
                return mInstance;
            }
        }

        private WizardStep_Blanks() { }
        public override bool StepEndOnPrevious { get { return false; } }

        public override void StepBegin()
        {
            HasEnded = false;
            HandleContentWasLoaded();

            ModelViewHandler.Instance.UseBlankView();
            // Clears the selection of the view that UseBlankView has just made current, so it has
            // to run after the view switch.
            ModelViewHandler.Instance.CurrentSceneView.CommandContext.Selection.Clear();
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
