/*
 * Maps the generic load-object steps onto this product's wizard. Both prepare steps go to the
 * prepare-part step, loading a blank goes to the load-blank step, and loading parts into a blank
 * goes to the blanks step.
 */
using fmHyperDentWPF.AppLogic;

namespace meltaNor
{
    public class ChairsideLoadObjectHandler : LoadObjectHandler
    {
        /// <summary>
        /// Protected, so instances come only from CreateHandler.
        /// </summary>
        protected ChairsideLoadObjectHandler()
        {}


        public static LoadObjectHandler CreateHandler()
        {
            return new ChairsideLoadObjectHandler();
        }


        protected override void SetStep_Prepare_LoadBlank()
        {
            meltaNor.Companion.WizardStepManager.Instance.SetToWizardStep(meltaNor.Companion.WizardStep_PreparePart.ID);
        }

        protected override void SetStep_Prepare_LoadPartsIntoBlank()
        {
            meltaNor.Companion.WizardStepManager.Instance.SetToWizardStep(meltaNor.Companion.WizardStep_PreparePart.ID);
        }


        protected override void SetStep_LoadBlank()
        {
            // Skips the step change when no wizard step manager exists.
            meltaNor.Companion.WizardStepManager.Instance?.SetToWizardStep(meltaNor.Companion.WizardStep_LoadBlank.ID);
        }

        protected override void SetStep_LoadPartsIntoBlank()
        {
            meltaNor.Companion.WizardStepManager.Instance.SetToWizardStep(meltaNor.Companion.WizardStep_Blanks.ID);
        }
    }
}
