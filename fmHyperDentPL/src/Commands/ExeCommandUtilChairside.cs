/*
 * Decides whether a command type may run in the wizard step that is current when the question is
 * asked. CommandCanBeExecuted starts from "allowed", reads the current step from
 * WizardStepManager, and passes one shared ref flag through seven checks in a fixed order. Each
 * check returns at once unless the command type matches its base type or types. Otherwise it looks
 * the step ID up in its own table and overwrites the flag. Step IDs that a table does not list
 * leave the flag as it was, so such steps keep the starting value or an earlier check's verdict.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using fmUtilities;

using fmHyperDent;
using fmHyperDentWPF;
using fmWPFApp;
using meltaNor.Companion;
using meltaNor.Commands;


using fmWPFApp.Commands;
using meltaNor;

namespace meltaNor.Commands
{
    /// <summary>
    /// The class has no fields, so every answer depends only on the command type passed in and on
    /// the wizard step read at call time.
    /// </summary>
    public class ExeCommandUtilChairside : ExeCommandUtil
    {
        public ExeCommandUtilChairside()
        {
        }

        /// <summary>
        /// Nothing is held on the instance, so there is nothing for this override to release.
        /// </summary>
        public override void Destroy()
        {
        }

        /// <summary>
        /// Worked example: for a type derived from fmHyperDentWPF.Commands.CloseApp while the
        /// Prepare step is current, CanBeExe_CloseApp sets the flag to false. The other six checks
        /// return early unless the type also matches their bases, so the method returns false. The
        /// same type during Nesting returns true.
        /// </summary>
        public override bool CommandCanBeExecuted(Type cmdType)
        {
            // A null type is allowed rather than rejected, so a caller with no concrete command
            // gets no restriction.
            if (cmdType == null) return true;

            // The default is "allowed". A type that matches none of the seven checks, or a step
            // that no table lists, returns true.
            bool bResult = true;

            // The null-conditional access means that a missing manager instance and a missing
            // current step both skip every check and yield true.
            var step = WizardStepManager.Instance?.WizardStep_CurrentInclusive;

            if (step != null)
            {
                // Order matters because all seven checks write the same flag. When a type matches
                // the bases of several checks, the last matching check decides, so moving a call
                // can change the result for such types.
                CanBeExe_CloseApp(cmdType, step, ref bResult);
                CanBeExe_SettingsDialog(cmdType, step, ref bResult);
                CanBeExe_PrintProjectSettings(cmdType, step, ref bResult);
                CanBeExe_ProjectBase(cmdType, step, ref bResult);
                CanBeExe_ProjectSave(cmdType, step, ref bResult);
                CanBeExe_PrintBase(cmdType, step, ref bResult);
                CanBeExe_ProjectOpen(cmdType, step, ref bResult);
            }

            return bResult;
        }

        /// <summary>
        /// Blocks commands of the CloseApp family only in Prepare, PreparePart and
        /// PrepareCollection, and allows them in the nine other listed steps.
        /// </summary>
        private void CanBeExe_CloseApp(Type cmdType, WizardStep wizardStep, ref bool allowedInStep)
        {
            // Returning without touching the flag is what lets a verdict written by an earlier
            // check survive into the final result.
            if (CommonUtil.IsFromBaseType(typeof(fmHyperDentWPF.Commands.CloseApp), cmdType) == false) return;
                    
            if (wizardStep.StepID == WizardStep_Welcome.ID)
            {
                allowedInStep = true;
            }
            else if (wizardStep.StepID == WizardStep_Prepare.ID)
            {
                // Prepare and the two Prepare sub-steps after it are the only steps where this
                // table writes false.
                allowedInStep = false;
            }
            else if (wizardStep.StepID == WizardStep_PreparePart.ID)
            {
                allowedInStep = false;
            }
            else if (wizardStep.StepID == WizardStep_PrepareCollection.ID)
            {
                allowedInStep = false;
            }
            else if (wizardStep.StepID == WizardStep_LoadBlank.ID)
            {
                allowedInStep = true;
            }
            else if (wizardStep.StepID == WizardStep_OpenBlank.ID)
            {
                allowedInStep = true;
            }
            else if (wizardStep.StepID == WizardStep_OpenModel.ID)
            {
                allowedInStep = true;
            }
            else if (wizardStep.StepID == WizardStep_Blanks.ID)
            {
                allowedInStep = true;
            }
            else if (wizardStep.StepID == WizardStep_Nesting.ID)
            {
                allowedInStep = true;
            }
            else if (wizardStep.StepID == WizardStep_Connectors.ID)
            {
                allowedInStep = true;
            }
            else if (wizardStep.StepID == WizardStep_CheckUp.ID)
            {
                allowedInStep = true;
            }
            else if (wizardStep.StepID == WizardStep_Calculate.ID)
            {
                allowedInStep = true;
            }
        }

        /// <summary>
        /// Uses the same table as CanBeExe_CloseApp: blocked only in the three Prepare steps. Each
        /// method keeps its own copy of the table, so editing one does not change the others.
        /// </summary>
        private void CanBeExe_SettingsDialog(Type cmdType, WizardStep wizardStep, ref bool allowedInStep)
        {
            // Only types for which CommonUtil.IsFromBaseType returns true against SettingsDialog
            // reach the table below.
            if (CommonUtil.IsFromBaseType(typeof(fmHyperDentWPF.Commands.SettingsDialog), cmdType) == false) return;
                    
            if (wizardStep.StepID == WizardStep_Welcome.ID)
            {
                allowedInStep = true;
            }
            else if (wizardStep.StepID == WizardStep_Prepare.ID)
            {
                allowedInStep = false;
            }
            else if (wizardStep.StepID == WizardStep_PreparePart.ID)
            {
                allowedInStep = false;
            }
            else if (wizardStep.StepID == WizardStep_PrepareCollection.ID)
            {
                allowedInStep = false;
            }
            else if (wizardStep.StepID == WizardStep_LoadBlank.ID)
            {
                allowedInStep = true;
            }
            else if (wizardStep.StepID == WizardStep_OpenBlank.ID)
            {
                allowedInStep = true;
            }
            else if (wizardStep.StepID == WizardStep_OpenModel.ID)
            {
                allowedInStep = true;
            }
            else if (wizardStep.StepID == WizardStep_Blanks.ID)
            {
                allowedInStep = true;
            }
            else if (wizardStep.StepID == WizardStep_Nesting.ID)
            {
                allowedInStep = true;
            }
            else if (wizardStep.StepID == WizardStep_Connectors.ID)
            {
                allowedInStep = true;
            }
            else if (wizardStep.StepID == WizardStep_CheckUp.ID)
            {
                allowedInStep = true;
            }
            else if (wizardStep.StepID == WizardStep_Calculate.ID)
            {
                allowedInStep = true;
            }
        }

        /// <summary>
        /// PrintProjectSettings commands follow the same allow/block pattern as the CloseApp and
        /// SettingsDialog checks.
        /// </summary>
        private void CanBeExe_PrintProjectSettings(Type cmdType, WizardStep wizardStep, ref bool allowedInStep)
        {
            if (CommonUtil.IsFromBaseType(typeof(fmHyperDentWPF.Commands.PrintProjectSettings), cmdType) == false) return;
                    
            if (wizardStep.StepID == WizardStep_Welcome.ID)
            {
                allowedInStep = true;
            }
            else if (wizardStep.StepID == WizardStep_Prepare.ID)
            {
                // As in the two checks above, Prepare and its sub-steps are the only steps that
                // refuse this command.
                allowedInStep = false;
            }
            else if (wizardStep.StepID == WizardStep_PreparePart.ID)
            {
                allowedInStep = false;
            }
            else if (wizardStep.StepID == WizardStep_PrepareCollection.ID)
            {
                allowedInStep = false;
            }
            else if (wizardStep.StepID == WizardStep_LoadBlank.ID)
            {
                allowedInStep = true;
            }
            else if (wizardStep.StepID == WizardStep_OpenBlank.ID)
            {
                allowedInStep = true;
            }
            else if (wizardStep.StepID == WizardStep_OpenModel.ID)
            {
                allowedInStep = true;
            }
            else if (wizardStep.StepID == WizardStep_Blanks.ID)
            {
                allowedInStep = true;
            }
            else if (wizardStep.StepID == WizardStep_Nesting.ID)
            {
                allowedInStep = true;
            }
            else if (wizardStep.StepID == WizardStep_Connectors.ID)
            {
                allowedInStep = true;
            }
            else if (wizardStep.StepID == WizardStep_CheckUp.ID)
            {
                allowedInStep = true;
            }
            else if (wizardStep.StepID == WizardStep_Calculate.ID)
            {
                allowedInStep = true;
            }
        }

        /// <summary>
        /// Allows the ProjectBase family only in CheckUp and Calculate. Every other listed step,
        /// Welcome included, writes false. This check runs after the first three, so a type that
        /// also matched one of them ends with this table's verdict.
        /// </summary>
        private void CanBeExe_ProjectBase(Type cmdType, WizardStep wizardStep, ref bool allowedInStep)
        {
            if (CommonUtil.IsFromBaseType(typeof(fmHyperDentWPF.Commands.ProjectBase), cmdType) == false) return;
                    
            if (wizardStep.StepID == WizardStep_Welcome.ID)
            {
                // Unlike the first three tables, Welcome refuses this family.
                allowedInStep = false;
            }
            else if (wizardStep.StepID == WizardStep_Prepare.ID)
            {
                allowedInStep = false;
            }
            else if (wizardStep.StepID == WizardStep_PreparePart.ID)
            {
                allowedInStep = false;
            }
            else if (wizardStep.StepID == WizardStep_PrepareCollection.ID)
            {
                allowedInStep = false;
            }
            else if (wizardStep.StepID == WizardStep_LoadBlank.ID)
            {
                allowedInStep = false;
            }
            else if (wizardStep.StepID == WizardStep_OpenBlank.ID)
            {
                allowedInStep = false;
            }
            else if (wizardStep.StepID == WizardStep_OpenModel.ID)
            {
                allowedInStep = false;
            }
            else if (wizardStep.StepID == WizardStep_Blanks.ID)
            {
                allowedInStep = false;
            }
            else if (wizardStep.StepID == WizardStep_Nesting.ID)
            {
                allowedInStep = false;
            }
            else if (wizardStep.StepID == WizardStep_Connectors.ID)
            {
                allowedInStep = false;
            }
            else if (wizardStep.StepID == WizardStep_CheckUp.ID)
            {
                // CheckUp and Calculate are the only two steps this table allows.
                allowedInStep = true;
            }
            else if (wizardStep.StepID == WizardStep_Calculate.ID)
            {
                allowedInStep = true;
            }
        }

        /// <summary>
        /// Uses the same table as CanBeExe_ProjectBase. For a type that matches both bases, the two
        /// checks agree on every listed step, so the result is the same whichever one runs last.
        /// </summary>
        private void CanBeExe_ProjectSave(Type cmdType, WizardStep wizardStep, ref bool allowedInStep)
        {
            if (CommonUtil.IsFromBaseType(typeof(fmHyperDentWPF.Commands.ProjectSave), cmdType) == false) return;
                    
            if (wizardStep.StepID == WizardStep_Welcome.ID)
            {
                // Every step before CheckUp refuses saving, including Welcome and the model and
                // blank loading steps.
                allowedInStep = false;
            }
            else if (wizardStep.StepID == WizardStep_Prepare.ID)
            {
                allowedInStep = false;
            }
            else if (wizardStep.StepID == WizardStep_PreparePart.ID)
            {
                allowedInStep = false;
            }
            else if (wizardStep.StepID == WizardStep_PrepareCollection.ID)
            {
                allowedInStep = false;
            }
            else if (wizardStep.StepID == WizardStep_LoadBlank.ID)
            {
                allowedInStep = false;
            }
            else if (wizardStep.StepID == WizardStep_OpenBlank.ID)
            {
                allowedInStep = false;
            }
            else if (wizardStep.StepID == WizardStep_OpenModel.ID)
            {
                allowedInStep = false;
            }
            else if (wizardStep.StepID == WizardStep_Blanks.ID)
            {
                allowedInStep = false;
            }
            else if (wizardStep.StepID == WizardStep_Nesting.ID)
            {
                allowedInStep = false;
            }
            else if (wizardStep.StepID == WizardStep_Connectors.ID)
            {
                allowedInStep = false;
            }
            else if (wizardStep.StepID == WizardStep_CheckUp.ID)
            {
                // Saving becomes allowed from CheckUp onward.
                allowedInStep = true;
            }
            else if (wizardStep.StepID == WizardStep_Calculate.ID)
            {
                allowedInStep = true;
            }
        }

        /// <summary>
        /// The base type here comes from fmHyperDent.Commands, not fmHyperDentWPF.Commands like the
        /// other checks. The table matches ProjectBase and ProjectSave: allowed only in CheckUp and
        /// Calculate.
        /// </summary>
        private void CanBeExe_PrintBase(Type cmdType, WizardStep wizardStep, ref bool allowedInStep)
        {
            if (CommonUtil.IsFromBaseType(typeof(fmHyperDent.Commands.PrintBase), cmdType) == false) return;
                    
            if (wizardStep.StepID == WizardStep_Welcome.ID)
            {
                allowedInStep = false;
            }
            else if (wizardStep.StepID == WizardStep_Prepare.ID)
            {
                allowedInStep = false;
            }
            else if (wizardStep.StepID == WizardStep_PreparePart.ID)
            {
                allowedInStep = false;
            }
            else if (wizardStep.StepID == WizardStep_PrepareCollection.ID)
            {
                allowedInStep = false;
            }
            else if (wizardStep.StepID == WizardStep_LoadBlank.ID)
            {
                allowedInStep = false;
            }
            else if (wizardStep.StepID == WizardStep_OpenBlank.ID)
            {
                allowedInStep = false;
            }
            else if (wizardStep.StepID == WizardStep_OpenModel.ID)
            {
                allowedInStep = false;
            }
            else if (wizardStep.StepID == WizardStep_Blanks.ID)
            {
                allowedInStep = false;
            }
            else if (wizardStep.StepID == WizardStep_Nesting.ID)
            {
                allowedInStep = false;
            }
            else if (wizardStep.StepID == WizardStep_Connectors.ID)
            {
                allowedInStep = false;
            }
            else if (wizardStep.StepID == WizardStep_CheckUp.ID)
            {
                // For PrintBase-derived commands, CheckUp and Calculate are the only listed steps
                // that allow them.
                allowedInStep = true;
            }
            else if (wizardStep.StepID == WizardStep_Calculate.ID)
            {
                allowedInStep = true;
            }
        }

        /// <summary>
        /// Runs last, so its verdict wins for any type that also matches an earlier check. It
        /// covers two unrelated bases at once, and one shared table decides for both.
        /// </summary>
        private void CanBeExe_ProjectOpen(Type cmdType, WizardStep wizardStep, ref bool allowedInStep)
        {
            // Either match is enough, because the early return needs both base tests to fail.
            if (CommonUtil.IsFromBaseType(typeof(ProjectOpenWorkflow), cmdType) == false
                && CommonUtil.IsFromBaseType(typeof(SetStep_OpenModel), cmdType) == false) return;

            if (wizardStep.StepID == WizardStep_Welcome.ID)
            {
                // Welcome allows opening here, unlike the ProjectBase-style tables. Together with
                // CheckUp and Calculate, it is one of the three steps this table allows.
                allowedInStep = true;
            }
            else if (wizardStep.StepID == WizardStep_Prepare.ID)
            {
                allowedInStep = false;
            }
            else if (wizardStep.StepID == WizardStep_PreparePart.ID)
            {
                allowedInStep = false;
            }
            else if (wizardStep.StepID == WizardStep_PrepareCollection.ID)
            {
                allowedInStep = false;
            }
            else if (wizardStep.StepID == WizardStep_LoadBlank.ID)
            {
                allowedInStep = false;
            }
            else if (wizardStep.StepID == WizardStep_OpenBlank.ID)
            {
                allowedInStep = false;
            }
            else if (wizardStep.StepID == WizardStep_OpenModel.ID)
            {
                // The OpenModel step itself writes false, so a command derived from
                // SetStep_OpenModel is refused while that step is already current.
                allowedInStep = false;
            }
            else if (wizardStep.StepID == WizardStep_Blanks.ID)
            {
                allowedInStep = false;
            }
            else if (wizardStep.StepID == WizardStep_Nesting.ID)
            {
                allowedInStep = false;
            }
            else if (wizardStep.StepID == WizardStep_Connectors.ID)
            {
                allowedInStep = false;
            }
            else if (wizardStep.StepID == WizardStep_CheckUp.ID)
            {
                // Opening is allowed again in CheckUp and Calculate, matching the steps where
                // saving and printing are allowed.
                allowedInStep = true;
            }
            else if (wizardStep.StepID == WizardStep_Calculate.ID)
            {
                allowedInStep = true;
            }
        }
    }
}
