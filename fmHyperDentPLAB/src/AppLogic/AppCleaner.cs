/*
 * Tears down shared application state: destroys the wizard step manager singleton when one exists,
 * then hands the remaining cleanup to the WPF-layer AppCleaner.
 */
using Sylenix;
using Sylenix.Dental;



using fmHyperDent;

namespace dorvaVia.AppLogic
{
    public class AppCleaner
    {
        public AppCleaner() { }
        public static void CleanUp()
        {
            var logger = new Sylenix.Utils.Logger("dorvaVia.AppLogic.AppCleaner");
            // The null check lets CleanUp run even when no wizard manager was ever created.
            if (dorvaVia.Companion.WizardStepManager.Instance != null)
            {
                dorvaVia.Companion.WizardStepManager.Instance.Destroy();
            }
            fmHyperDentWPF.AppLogic.AppCleaner.CleanUp();
        }
    }
}
