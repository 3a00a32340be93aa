/*
 * Decides whether a command type may run in the current step of the wizard workflow.
 * CommandCanBeExecuted starts from allowed, reads the current step from the WizardStepManager
 * singleton and passes one ref flag through seven rule methods in a fixed order. A rule method
 * acts only when the command type matches its base command and the step ID is one it lists; it
 * then overwrites the flag, and in every other case it leaves the flag unchanged. Later rules
 * overwrite earlier ones, so a type matching several bases gets the verdict of the last rule that
 * lists the step.
 */
using Sylenix.Dental;
using fmHyperDent;
using fmHyperDent.Commands;
using dorvaVia;
using dorvaVia.Commands;
using dorvaVia.Companion;
using fmHyperDentWPF;
using fmHyperDentWPF.Commands;
using fmHyperDentWPF.Controls;
using fmUtilities;
using fmWPFApp;
using fmWPFBase;
using System;
using System.Windows;

namespace dorvaVia.Commands
{
    /// <summary>
    /// Replaces the generic execution check with the step table below; the class has no fields,
    /// which is why Destroy has nothing to release.
    /// </summary>
    public class ExeCommandUtilChairside : fmWPFApp.Commands.ExeCommandUtil
    {
        // constructor
        public ExeCommandUtilChairside()
        {
        }

        // destructor
        public override void Destroy()
        {
        }

        /// <summary>
        /// Controll the execution of commands in the specific workflow step
        /// </summary>
        /// <param name="cmdType"></param>
        public override bool CommandCanBeExecuted(Type cmdType)
        {
            if (cmdType == null)
            {
                // A null type is allowed and no step is looked up.
                return true;
            }

            // Default verdict: commands that match no rule, and steps that a matching rule does
            // not list, stay allowed.
            bool allowedInStep = true;

            WizardStepManager wsm = WizardStepManager.Instance;
            // With no manager instance or no current step, every rule is skipped and the result is
            // true.
            WizardStep wizardStep = wsm?.WizardStep_CurrentInclusive;
            // Prüfe Commands auf die Ausführbarkeit im aktuellen WizardStep
            if (wizardStep != null)
            {
                // Globale Befehle
                CanBeExe_CloseApp(cmdType, wizardStep, ref allowedInStep);
                // The three global rules share one table: refused in the three prepare steps and
                // allowed in the eight other listed steps.
                CanBeExe_SettingsDialog(cmdType, wizardStep, ref allowedInStep);
                CanBeExe_PrintProjectSettings(cmdType, wizardStep, ref allowedInStep);
                // Befehle, die auf das Projekt zugreifen.
                CanBeExe_ProjectBase(cmdType, wizardStep, ref allowedInStep);
                // The four project rules share a second table: among the listed steps they allow
                // only CheckUp and Calculate.
                CanBeExe_ProjectSave(cmdType, wizardStep, ref allowedInStep);
                CanBeExe_PrintBase(cmdType, wizardStep, ref allowedInStep);
                // Runs last, so for a type that also matches an earlier rule's base, this rule
                // decides whenever the step is one it lists.
                CanBeExe_ProjectOpen(cmdType, wizardStep, ref allowedInStep);
            }

            // Example: a CloseApp-derived command in step Prepare gets false from the first rule,
            // no later rule matches its type, and false is returned; the same command in OpenModel
            // gets true.
            return allowedInStep;
        }

        /// <summary>
        /// Rule for closing the application, matched by CommonUtil.IsFromBaseType against CloseApp:
        /// refused in the three prepare steps, allowed from LoadBlank through Calculate, unchanged
        /// in any other step.
        /// </summary>
        private void CanBeExe_CloseApp(Type cmdType, WizardStep wizardStep, ref bool allowedInStep)
        {
            if (CommonUtil.IsFromBaseType(typeof(CloseApp), cmdType))
            {
                // Each branch returns right after setting the flag, so at most one branch applies
                // per call.
                if (wizardStep.StepID == WizardStep_Prepare.ID)
                { 
                     allowedInStep = false;
                     return;
                }
                if (wizardStep.StepID == WizardStep_PrepareInqueue.ID)
                { 
                     allowedInStep = false;
                     return;
                }
                if (wizardStep.StepID == WizardStep_PreparePartNested.ID)
                { 
                     allowedInStep = false;
                     return;
                }
                // True is written explicitly, not just left as the default, so the verdict is the
                // same whatever an earlier rule set.
                if (wizardStep.StepID == WizardStep_LoadBlank.ID)
                { 
                     allowedInStep = true;
                     return;
                }
                if (wizardStep.StepID == WizardStep_OpenBlank.ID)
                { 
                     allowedInStep = true;
                     return;
                }
                if (wizardStep.StepID == WizardStep_OpenModel.ID)
                { 
                     allowedInStep = true;
                     return;
                }
                if (wizardStep.StepID == WizardStep_Blanks.ID)
                { 
                     allowedInStep = true;
                     return;
                }
                if (wizardStep.StepID == WizardStep_Nesting.ID)
                { 
                     allowedInStep = true;
                     return;
                }
                if (wizardStep.StepID == WizardStep_Connectors.ID)
                { 
                     allowedInStep = true;
                     return;
                }
                if (wizardStep.StepID == WizardStep_CheckUp.ID)
                { 
                     allowedInStep = true;
                     return;
                }
                if (wizardStep.StepID == WizardStep_Calculate.ID)
                { 
                     allowedInStep = true;
                     return;
                }
            }
        }

        /// <summary>
        /// Same table as CanBeExe_CloseApp, applied to commands matching SettingsDialog.
        /// </summary>
        private void CanBeExe_SettingsDialog(Type cmdType, WizardStep wizardStep, ref bool allowedInStep)
        {
            if (CommonUtil.IsFromBaseType(typeof(SettingsDialog), cmdType))
            {
                if (wizardStep.StepID == WizardStep_Prepare.ID)
                { 
                     allowedInStep = false;
                     return;
                }
                if (wizardStep.StepID == WizardStep_PrepareInqueue.ID)
                { 
                     allowedInStep = false;
                     return;
                }
                if (wizardStep.StepID == WizardStep_PreparePartNested.ID)
                { 
                     allowedInStep = false;
                     return;
                }
                // Writing true here overrides a false from CanBeExe_CloseApp when the type matches
                // both bases, because this rule runs later.
                if (wizardStep.StepID == WizardStep_LoadBlank.ID)
                { 
                     allowedInStep = true;
                     return;
                }
                if (wizardStep.StepID == WizardStep_OpenBlank.ID)
                { 
                     allowedInStep = true;
                     return;
                }
                if (wizardStep.StepID == WizardStep_OpenModel.ID)
                { 
                     allowedInStep = true;
                     return;
                }
                if (wizardStep.StepID == WizardStep_Blanks.ID)
                { 
                     allowedInStep = true;
                     return;
                }
                if (wizardStep.StepID == WizardStep_Nesting.ID)
                { 
                     allowedInStep = true;
                     return;
                }
                if (wizardStep.StepID == WizardStep_Connectors.ID)
                { 
                     allowedInStep = true;
                     return;
                }
                if (wizardStep.StepID == WizardStep_CheckUp.ID)
                { 
                     allowedInStep = true;
                     return;
                }
                if (wizardStep.StepID == WizardStep_Calculate.ID)
                { 
                     allowedInStep = true;
                     return;
                }
            }
        }

        /// <summary>
        /// Printing the project settings follows the same table as the other two global commands.
        /// </summary>
        private void CanBeExe_PrintProjectSettings(Type cmdType, WizardStep wizardStep, ref bool allowedInStep)
        {
            if (CommonUtil.IsFromBaseType(typeof(PrintProjectSettings), cmdType))
            {
                if (wizardStep.StepID == WizardStep_Prepare.ID)
                { 
                     allowedInStep = false;
                     return;
                }
                if (wizardStep.StepID == WizardStep_PrepareInqueue.ID)
                { 
                     allowedInStep = false;
                     return;
                }
                if (wizardStep.StepID == WizardStep_PreparePartNested.ID)
                { 
                     allowedInStep = false;
                     return;
                }
                // From this step on the flag is set to true, as in the other global rules.
                if (wizardStep.StepID == WizardStep_LoadBlank.ID)
                { 
                     allowedInStep = true;
                     return;
                }
                if (wizardStep.StepID == WizardStep_OpenBlank.ID)
                { 
                     allowedInStep = true;
                     return;
                }
                if (wizardStep.StepID == WizardStep_OpenModel.ID)
                { 
                     allowedInStep = true;
                     return;
                }
                if (wizardStep.StepID == WizardStep_Blanks.ID)
                { 
                     allowedInStep = true;
                     return;
                }
                if (wizardStep.StepID == WizardStep_Nesting.ID)
                { 
                     allowedInStep = true;
                     return;
                }
                if (wizardStep.StepID == WizardStep_Connectors.ID)
                { 
                     allowedInStep = true;
                     return;
                }
                if (wizardStep.StepID == WizardStep_CheckUp.ID)
                { 
                     allowedInStep = true;
                     return;
                }
                if (wizardStep.StepID == WizardStep_Calculate.ID)
                { 
                     allowedInStep = true;
                     return;
                }
            }
        }

        /// <summary>
        /// Project-access rule: refused in the nine listed steps from Prepare through Connectors,
        /// allowed only in CheckUp and Calculate.
        /// </summary>
        private void CanBeExe_ProjectBase(Type cmdType, WizardStep wizardStep, ref bool allowedInStep)
        {
            if (CommonUtil.IsFromBaseType(typeof(ProjectBase), cmdType))
            {
                if (wizardStep.StepID == WizardStep_Prepare.ID)
                { 
                     allowedInStep = false;
                     return;
                }
                if (wizardStep.StepID == WizardStep_PrepareInqueue.ID)
                { 
                     allowedInStep = false;
                     return;
                }
                if (wizardStep.StepID == WizardStep_PreparePartNested.ID)
                { 
                     allowedInStep = false;
                     return;
                }
                // Unlike the global rules, the blank and model steps also refuse project commands.
                if (wizardStep.StepID == WizardStep_LoadBlank.ID)
                { 
                     allowedInStep = false;
                     return;
                }
                if (wizardStep.StepID == WizardStep_OpenBlank.ID)
                { 
                     allowedInStep = false;
                     return;
                }
                if (wizardStep.StepID == WizardStep_OpenModel.ID)
                { 
                     allowedInStep = false;
                     return;
                }
                if (wizardStep.StepID == WizardStep_Blanks.ID)
                { 
                     allowedInStep = false;
                     return;
                }
                if (wizardStep.StepID == WizardStep_Nesting.ID)
                { 
                     allowedInStep = false;
                     return;
                }
                if (wizardStep.StepID == WizardStep_Connectors.ID)
                { 
                     allowedInStep = false;
                     return;
                }
                // CheckUp and Calculate are the only listed steps where this rule sets true.
                if (wizardStep.StepID == WizardStep_CheckUp.ID)
                { 
                     allowedInStep = true;
                     return;
                }
                if (wizardStep.StepID == WizardStep_Calculate.ID)
                { 
                     allowedInStep = true;
                     return;
                }
            }
        }

        /// <summary>
        /// Project saving uses the same table as CanBeExe_ProjectBase, so a type matching both
        /// bases gets the same verdict in every listed step.
        /// </summary>
        private void CanBeExe_ProjectSave(Type cmdType, WizardStep wizardStep, ref bool allowedInStep)
        {
            if (CommonUtil.IsFromBaseType(typeof(ProjectSave), cmdType))
            {
                if (wizardStep.StepID == WizardStep_Prepare.ID)
                { 
                     allowedInStep = false;
                     return;
                }
                if (wizardStep.StepID == WizardStep_PrepareInqueue.ID)
                { 
                     allowedInStep = false;
                     return;
                }
                if (wizardStep.StepID == WizardStep_PreparePartNested.ID)
                { 
                     allowedInStep = false;
                     return;
                }
                if (wizardStep.StepID == WizardStep_LoadBlank.ID)
                { 
                     allowedInStep = false;
                     return;
                }
                if (wizardStep.StepID == WizardStep_OpenBlank.ID)
                { 
                     allowedInStep = false;
                     return;
                }
                if (wizardStep.StepID == WizardStep_OpenModel.ID)
                { 
                     allowedInStep = false;
                     return;
                }
                if (wizardStep.StepID == WizardStep_Blanks.ID)
                { 
                     allowedInStep = false;
                     return;
                }
                if (wizardStep.StepID == WizardStep_Nesting.ID)
                { 
                     allowedInStep = false;
                     return;
                }
                if (wizardStep.StepID == WizardStep_Connectors.ID)
                { 
                     allowedInStep = false;
                     return;
                }
                if (wizardStep.StepID == WizardStep_CheckUp.ID)
                { 
                     allowedInStep = true;
                     return;
                }
                if (wizardStep.StepID == WizardStep_Calculate.ID)
                { 
                     allowedInStep = true;
                     return;
                }
            }
        }

        /// <summary>
        /// Printing is matched against PrintBase from fmHyperDent.Commands, named in full; the
        /// table is the same as for project access.
        /// </summary>
        private void CanBeExe_PrintBase(Type cmdType, WizardStep wizardStep, ref bool allowedInStep)
        {
            if (CommonUtil.IsFromBaseType(typeof(fmHyperDent.Commands.PrintBase), cmdType))
            {
                if (wizardStep.StepID == WizardStep_Prepare.ID)
                { 
                     allowedInStep = false;
                     return;
                }
                if (wizardStep.StepID == WizardStep_PrepareInqueue.ID)
                { 
                     allowedInStep = false;
                     return;
                }
                if (wizardStep.StepID == WizardStep_PreparePartNested.ID)
                { 
                     allowedInStep = false;
                     return;
                }
                if (wizardStep.StepID == WizardStep_LoadBlank.ID)
                { 
                     allowedInStep = false;
                     return;
                }
                if (wizardStep.StepID == WizardStep_OpenBlank.ID)
                { 
                     allowedInStep = false;
                     return;
                }
                if (wizardStep.StepID == WizardStep_OpenModel.ID)
                { 
                     allowedInStep = false;
                     return;
                }
                if (wizardStep.StepID == WizardStep_Blanks.ID)
                { 
                     allowedInStep = false;
                     return;
                }
                if (wizardStep.StepID == WizardStep_Nesting.ID)
                { 
                     allowedInStep = false;
                     return;
                }
                if (wizardStep.StepID == WizardStep_Connectors.ID)
                { 
                     allowedInStep = false;
                     return;
                }
                if (wizardStep.StepID == WizardStep_CheckUp.ID)
                { 
                     allowedInStep = true;
                     return;
                }
                if (wizardStep.StepID == WizardStep_Calculate.ID)
                { 
                     allowedInStep = true;
                     return;
                }
            }
        }

        /// <summary>
        /// Matches either ProjectOpenWorkflow or SetStep_OpenModel; both use the project-access
        /// table.
        /// </summary>
        private void CanBeExe_ProjectOpen(Type cmdType, WizardStep wizardStep, ref bool allowedInStep)
        {
            if (CommonUtil.IsFromBaseType(typeof(ProjectOpenWorkflow), cmdType) || CommonUtil.IsFromBaseType(typeof(SetStep_OpenModel), cmdType))
            {
                if (wizardStep.StepID == WizardStep_Prepare.ID)
                { 
                     allowedInStep = false;
                     return;
                }
                if (wizardStep.StepID == WizardStep_PrepareInqueue.ID)
                { 
                     allowedInStep = false;
                     return;
                }
                if (wizardStep.StepID == WizardStep_PreparePartNested.ID)
                { 
                     allowedInStep = false;
                     return;
                }
                if (wizardStep.StepID == WizardStep_LoadBlank.ID)
                { 
                     allowedInStep = false;
                     return;
                }
                if (wizardStep.StepID == WizardStep_OpenBlank.ID)
                { 
                     allowedInStep = false;
                     return;
                }
                // Refused even while OpenModel is the current step, so SetStep_OpenModel cannot be
                // run again from within that step.
                if (wizardStep.StepID == WizardStep_OpenModel.ID)
                { 
                     allowedInStep = false;
                     return;
                }
                if (wizardStep.StepID == WizardStep_Blanks.ID)
                { 
                     allowedInStep = false;
                     return;
                }
                if (wizardStep.StepID == WizardStep_Nesting.ID)
                { 
                     allowedInStep = false;
                     return;
                }
                if (wizardStep.StepID == WizardStep_Connectors.ID)
                { 
                     allowedInStep = false;
                     return;
                }
                // Opening is allowed again only once the workflow has reached CheckUp or
                // Calculate.
                if (wizardStep.StepID == WizardStep_CheckUp.ID)
                {
                    allowedInStep = true;
                    return;
                }
                // Example: ProjectOpenWorkflow in Calculate sets true here, and because this rule
                // runs last, that true is what CommandCanBeExecuted returns.
                if (wizardStep.StepID == WizardStep_Calculate.ID)
                { 
                     allowedInStep = true;
                     return;
                }
            }
        }


    }
}
