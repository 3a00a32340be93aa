/*
 * Moves the wizard from the CheckUp step to the nested-part prepare step when exactly one free
 * part or info entity is selected. CanBeExecuted enforces the step and selection conditions.
 * Execute only calls SetToWizardStep with the feature data already stored on the target step,
 * shows a message on failure and ends the command in both cases.
 */
using Sylenix.Dental;
using fmHyperDent.Commands;
using dorvaVia.Companion;
using fmInterfaceBase;
using fmWPFBase.Utilities;
using fmInterfaceBase.Commands;
using InfoBox;
using System;
using System.Collections.Generic;

namespace dorvaVia.Commands
{
    public class SetWizardStep_PrepareCollection : Command
    {
        /// <summary>
        /// Label cache shared by all instances, built on the first GetLabel call.
        /// </summary>
        static Sylenix.Utils.LocString mLabel;

        // constructor
        public SetWizardStep_PrepareCollection() : base()
        {
            mCanBeInterrupted = true;
            mCancelOnInterrupt = false;
        }


        static public Sylenix.Utils.LocString GetLabel(CommandContext cc)
        {
            if (mLabel == null)
            {
                mLabel = new Sylenix.Utils.LocString("Renritro_Prepare_Label", "Prepare");
            }
            return mLabel;
        }

        static public string GetIconName(CommandContext cc)
        {
            return "wizard_prepare";
        }

        static public bool CanBeExecuted(CommandContext cc)
        {
            // Passes only when there is no current step or the current step is CheckUp.
            if((WizardStepManager.Instance.WizardStep_Current != null)
                && (WizardStepManager.Instance.WizardStep_Current != WizardStep_CheckUp.Instance))
            {
                return false;
            }
            if (cc == null)
            {
                return false;
            }
            // Only selection counts here, while SetPrepareMode also accepts a focused object.
            return cc.IsExactlyOneFreeObjectSelected<NestedPart>() || cc.IsExactlyOneFreeObjectSelected<PartInfoEntity>();
        }

        public override List<Type> GetValidCommandsInContext(CommandContext cc)
        {
            return base.GetValidCommandsInContext(cc);
        }

        public override bool PreExecute(CommandContext cc)
        {
            mCc = cc;
            return base.PreExecute(cc);
        }

        public override void PostExecute(CommandContext cc)
        {
            base.PostExecute(cc);
        }

        public override bool Execute(CommandContext cc)
        {
            // Reuses whatever FeatureDataObjects the target step already holds, such as the keys
            // stored by SetPrepareMode, instead of setting new ones.
            try
            {            
                // start to prepare the selected parts
                WizardStepManager.Instance.SetToWizardStep(WizardStep_PreparePartNested.ID, WizardStep_PreparePartNested.Instance.FeatureDataObjects);
            }
            catch (Exception ex)
            {
                CustomMessageBox.ShowMessageBox(ex.Message, MultiLanguageUtil.TranslateStringID("Msg_Title_Error", "Error"), InformationBoxButtons.OK, InformationBoxIcon.Error);
                FireCommandEnded();
                return false;
            }
            // Reached only on success, because the catch block ends the command and returns by
            // itself.
            FireCommandEnded();
            return true;
        }
    }
}
