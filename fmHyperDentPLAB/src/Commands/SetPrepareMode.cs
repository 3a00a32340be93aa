/*
 * Switches the prepare workflow to a mode named by a key and an optional sub key; the subclasses
 * only fix these keys. Execute checks whether the current wizard step is one of the three prepare
 * steps. If it is, it raises the static SetToPrepareMode event with the mode key and returns the
 * handler's answer. Otherwise it stores both keys as the feature data of the nested-part prepare
 * step and moves the wizard to that step. The command ends itself on every path.
 */
using Sylenix.Dental;
using fmHyperDent.Commands;
using dorvaVia.Companion;
using fmInterfaceBase.AppLogic;
using fmInterfaceBase.Commands;
using InfoBox;
using System;
using System.Collections.Generic;

namespace dorvaVia.Commands
{
    public class SetPrepareMode : InstantCommand
    {
        /// <summary>
        /// The handler reports whether the mode was set; only the mode key is passed to it, never
        /// the sub key.
        /// </summary>
        public delegate bool SetToPrepareModeHandler(string modeKey);
        /// <summary>
        /// Static, so one subscriber list serves every instance and subclass; with no subscriber,
        /// Execute in a prepare step returns false.
        /// </summary>
        public static event SetToPrepareModeHandler SetToPrepareMode;
        string mModeKey;
        string mSubKey;

        /// <summary>
        /// Both keys default to empty strings.
        /// </summary>
        public SetPrepareMode() : this( string.Empty, string.Empty)
        {
        }
        public SetPrepareMode(string modeKey) : this( modeKey, string.Empty)
        {
        }

        // constructor
        public SetPrepareMode(string modeKey, string subKey) : base()
        {
            mModeKey = modeKey;
            mSubKey = subKey;
            mCanBeInterrupted = true;
            mCancelOnInterrupt = false;
        }

        static public bool CanBeExecuted(CommandContext cc)
        {
            if (cc == null)
            {
                return false;
            }
            // Requires exactly one free nested part or info entity, either selected or focused.
            return cc.IsExactlyOneFreeObjectSelected<NestedPart>() || cc.IsExactlyOneFreeObjectFocused<NestedPart>() || cc.IsExactlyOneFreeObjectSelected<PartInfoEntity>() || cc.IsExactlyOneFreeObjectFocused<PartInfoEntity>();
        }

        static public bool CanAlwaysBeExecuted()
        {
            return true;
        }

        public override bool PreExecute(CommandContext cc)
        {
            // Stores the context in the inherited field before the base pre-execution runs.
            mCc = cc;
            return base.PreExecute(cc);
        }


        public override void PostExecute(CommandContext cc)
        {
            base.PostExecute(cc);
        }

        public override bool Execute(CommandContext cc)
        {
            try
            {
                var wsm = WizardStepManager.Instance;
                var stepInstance = wsm?.WizardStep_Current;
                bool isInPrepareStep = false;
                if (stepInstance != null)
                {
                    isInPrepareStep = (stepInstance == WizardStep_Prepare.Instance ||
                        stepInstance == WizardStep_PrepareInqueue.Instance ||
                        stepInstance == WizardStep_PreparePartNested.Instance);
                }
                bool result;
                if (isInPrepareStep)
                {
                    // With several subscribers, the multicast Invoke returns the result of the
                    // last handler.
                    result = SetToPrepareMode?.Invoke(mModeKey) ?? false;
                }
                else
                {
                    // Overwrites the step's feature data with [mode key, sub key], for example
                    // ["featureCurve", "archcurve"], and passes that same list to SetToWizardStep.
                    WizardStep_PreparePartNested.Instance.FeatureDataObjects = new List<object>() { mModeKey, mSubKey };
                    wsm.SetToWizardStep(WizardStep_PreparePartNested.ID, WizardStep_PreparePartNested.Instance.FeatureDataObjects);
                    result = true;
                }
                FireCommandEnded();
                return result;
            }

            catch (Exception ex)
            {
                CustomMessageBox.ShowMessageBox(ex.Message, fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Msg_Title_Error", "Error"), InformationBoxButtons.OK, InformationBoxIcon.Error);
                FireCommandEnded();
                return false;
            }
        }

    }
}
