/*
 * Translates the load-object flow's step requests into wizard navigation. Each override either
 * cancels the load-blank step or switches the wizard step manager to a step. The two prepare
 * overrides first pass a load step ID to the prepare-inqueue OK step, then switch to the
 * prepare-inqueue step.
 */
namespace fmHyperDentWPF.AppLogic
{
    public class RenritroLoadObjectHandler : LoadObjectHandler
    {
        /// <summary>
        /// Protected, so instances come from CreateHandler, which returns them typed as the base
        /// handler.
        /// </summary>
        protected RenritroLoadObjectHandler()
        {}


        public static LoadObjectHandler CreateHandler()
        {
            return new RenritroLoadObjectHandler();
        }


        protected override void CancelCurrentStep()
        {
            // With no load-blank step instance, nothing is cancelled.
            dorvaVia.Companion.WizardStep_LoadBlank.Instance?.CancelStep();
        }


        protected override void SetStep_Prepare_LoadBlank()
        {
            dorvaVia.Companion.WizardStep_PreparePartInqueue_OK.Instance.SetPartsLoadIntoBlank(true, dorvaVia.Companion.WizardStep_LoadBlank.ID);
			dorvaVia.Companion.WizardStepManager.Instance.SetToWizardStep(dorvaVia.Companion.WizardStep_PrepareInqueue.ID);
        }
        
        protected override void SetStep_Prepare_LoadPartsIntoBlank()
        {
            dorvaVia.Companion.WizardStep_PreparePartInqueue_OK.Instance.SetPartsLoadIntoBlank(true, dorvaVia.Companion.WizardStep_LoadPartsIntoBlank.ID);
            dorvaVia.Companion.WizardStepManager.Instance.SetToWizardStep(dorvaVia.Companion.WizardStep_PrepareInqueue.ID);
        }


        protected override void SetStep_LoadBlank()
        {
			// Unlike the other overrides, this one does nothing when no step manager instance
			// exists.
			dorvaVia.Companion.WizardStepManager.Instance?.SetToWizardStep(dorvaVia.Companion.WizardStep_LoadBlank.ID);
		}

        protected override void SetStep_LoadPartsIntoBlank()
        {
			dorvaVia.Companion.WizardStepManager.Instance.SetToWizardStep(dorvaVia.Companion.WizardStep_LoadPartsIntoBlank.ID);
		}
    }
}
