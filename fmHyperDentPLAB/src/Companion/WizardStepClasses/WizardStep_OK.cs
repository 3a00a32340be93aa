/*
 * A singleton wizard step with the ID "ok". On end it ends all running commands, once per begin.
 * It can be executed only when IsOkStepPermitted allows it. That check blocks OK during in-queue
 * preparation whenever the part being prepared carries an error message.
 */
using Sylenix.Dental;
using fmHyperDentWPF.AppLogic;
using fmInterfaceBase.Commands;

namespace dorvaVia.Companion
{
    public class WizardStep_OK : WizardStep
    {
        private static WizardStep_OK mInstance = null;
        public override string StepID
        {
            get { return ID; }
        }
        public static string ID
        {
            get { return "ok"; }
        }
        public static WizardStep_OK Instance
        {
            // Created on the first read and reused afterwards; the private constructor allows no
            // other instance.
            get
            {
                if (mInstance == null)
                {
                    mInstance = new WizardStep_OK();
                }

                return mInstance;
            }
        }

        private WizardStep_OK()
        {
            
        }

        public override bool CanBeExecuted
        {
            get { return IsOkStepPermitted; }
        }

        /// <summary>
        /// Static so it can be checked without the step. It returns false only when the current
        /// step is WizardStep_PrepareInqueue and the chosen part has a message of error severity;
        /// every other path returns true.
        /// </summary>
        public static bool IsOkStepPermitted
        {
            get
            {
                WizardStep wizardStepCurrent = null;
                // With no manager, the current step stays null and the property falls through to
                // true.
                if (WizardStepManager.Instance != null)
                {
                    wizardStepCurrent = WizardStepManager.Instance.WizardStep_Current;
                }

                // in inqueue: don't allow OK editing if part has errors
                if (wizardStepCurrent != null && wizardStepCurrent is WizardStep_PrepareInqueue)
                {
                    Sylenix.Dental.NestedPart part = PrepareObjectGlobals.Instance.PartToPrepare;
                    if (part == null)
                    {
                        // after CANCEL
                        PrepareInqueueSceneView view = ModelViewHandler.Instance?.PreparePartSceneView;
                        BlankModel blank = view?.Model;
                        NestedPart[] parts = blank?.GetParts();
                        if (parts != null && parts.Length > 0)
                        {
                            part = parts[parts.Length - 1];
                        }
                    }
                    // A missing part or inner Part also falls through to the default of true.
                    if (part != null && part.Part != null)
                    {
                        bool hasErrorMessages = false;
                        ObjectMessages messages = part.Part.Messages;
                        if (messages != null)
                        {
                            foreach (ObjectMessageItem item in messages)
                            {
                                // The loop stops at the first error; messages of other severities
                                // never block OK.
                                if (item != null && item.Severity == MessageSeverity.MessageError)
                                {
                                    hasErrorMessages = true;
                                    break;
                                }
                            }
                        }

                        return (!hasErrorMessages);
                    }
                }

                // default: always ok
                return true;
            }
        }

        public override bool StepEndOnPrevious
        {
            get { return false; }
        }
        public override void StepBegin()
        {
            HasEnded = false;
        }
        public override void StepEnd()
        {
            if (HasEnded)
            {
                // The guard keeps EndAllCommands to one call per StepBegin.
                return;
            }
            HasEnded = true;

            CommandHandler.GetInstance().EndAllCommands();
        }
    }
}
