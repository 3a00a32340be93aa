/*
 * Variant of the blank-loading step with its own ID and its own instance, which limits the load
 * command to two page ids. All begin, end and cancel logic is inherited.
 */
using System.Collections.Generic;

namespace dorvaVia.Companion
{
    public class WizardStep_OpenBlank : WizardStep_LoadBlank
    {
        static WizardStep_OpenBlank mInstance;

        public override string StepID { get { return ID; } }
        public static string ID { get { return "openBlank"; } }

        /// <summary>
        /// The new modifier hides the base Instance, so WizardStep_LoadBlank.Instance and this
        /// property return different objects.
        /// </summary>
        public static new WizardStep_OpenBlank Instance
        {
            get
            {
                if (mInstance == null)
                    mInstance = new WizardStep_OpenBlank();
                return mInstance;
            }
        }

        protected WizardStep_OpenBlank() : base() { }

        protected override List<string> AllowedPageIDs
        {
            get
            {
                return new List<string>(new string[] { "projectManager", "baseFilePicker" });
            }
        }
    }
}
