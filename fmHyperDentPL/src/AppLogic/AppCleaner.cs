using System.Runtime.Remoting;

using Sylenix.Utils;
using meltaNor.Commands;
using fmInterfaceBase.Interaction.Graphics;

namespace meltaNor.AppLogic
{
    /// <summary>
    /// Tears down app-specific singletons and then runs the shared fmHyperDentWPF cleanup.
    /// </summary>
    public class AppCleaner
    {
        /// <summary>
        /// Cleans up App
        /// </summary>
        public static void CleanUp()
        {

            Logger log = new Logger("meltaNor.AppLogic.AppCleaner");

            // Application singleton: WizardStepManager

            // Destroy singleton at termination, it has references to commands etc
            if (meltaNor.Companion.WizardStepManager.Instance != null)
            {
                // The wizard step manager is destroyed before the shared cleanup runs.
                meltaNor.Companion.WizardStepManager.Instance.Destroy();
            }

            fmHyperDentWPF.AppLogic.AppCleaner.CleanUp();
        }
    }
}
