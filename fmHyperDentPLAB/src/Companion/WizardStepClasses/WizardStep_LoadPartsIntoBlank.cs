/*
 * Wizard step that runs a StepCmd_LoadPartsIntoBlank command and picks the next wizard step from
 * its LoadIntoBlankStep result. StepBegin records the step that is current at that moment, then
 * runs the command. A refused command, or one that has already ended within CommandExe, goes
 * straight to the end handler. On None the tray model's parts are deleted and the wizard returns
 * to the recorded step, or without one goes to check-up or parts loading by loaded content and the
 * partstatinqueue setting. On LoadComplete that setting alone picks the next step, whose view is
 * then redrawn. EvaluatePartsNotLoaded reports parts that did not fit a blank.
 */
using System.Collections.Generic;
using System.Text;
using System.Windows.Input;
using Sylenix.Dental;
using Sylenix.Geo;
using Sylenix.Graphics;
using dorvaVia.Commands;
using dorvaVia.Controls;
using fmHyperDentWPF.AppLogic;
using fmHyperDentWPF.Commands;
using fmInterfaceBase.Commands;
using fmWPFBase.Controls;
using fmWPFBase.Utilities;
using InfoBox;

namespace dorvaVia.Companion
{
    public class WizardStep_LoadPartsIntoBlank : WizardStep
    {
        static WizardStep_LoadPartsIntoBlank mInstance;
        /// <summary>
        /// The step that was current when StepBegin ran. StepEnd returns to it on a None result,
        /// and it is not cleared afterwards.
        /// </summary>
        WizardStep mLastWizardStep;
        public override string StepID { get { return ID; } }
        public static string ID { get { return "loadIntoBlank"; } }
        public override bool ShowOperations { get { return false; } }

        public static WizardStep_LoadPartsIntoBlank Instance
        {
            get
            {
                if (mInstance == null)
                    mInstance = new WizardStep_LoadPartsIntoBlank();
                return mInstance;
            }
        }

        protected WizardStep_LoadPartsIntoBlank() { }
        public override bool CanBeExecuted { get { return true; } }
        public override bool StepEndOnPrevious { get { return false; } }

        public void CancelStep()
        {
            StepCmd_LoadPartsIntoBlank eStepLoad = CommandHandler.GetInstance()?.CurrentCommand as StepCmd_LoadPartsIntoBlank;
            eStepLoad?.CancelCommand();
        }

        public override void StepBegin()
        {
            HasEnded = false;
            HandleContentWasLoaded();

            mLastWizardStep = WizardStepManager.Instance.WizardStep_Current;

            StepCmd_LoadPartsIntoBlank eStepLoad = new StepCmd_LoadPartsIntoBlank();
            // CommandHasEnded catches a command that already finished inside CommandExe, because
            // the CommandEnded subscription below is added only afterwards.
            if (!CommandHandler.GetInstance().CommandExe(eStepLoad) || eStepLoad.CommandHasEnded)
            {
                OnCommandEnded(eStepLoad);
            }

            eStepLoad.CommandEnded += OnCommandEnded;
        }

        private void OnCommandEnded(Command which)
        {
            if (which == null)
                return;
            which.CommandEnded -= OnCommandEnded;

            StepCmd_LoadPartsIntoBlank eStepLoad = which as StepCmd_LoadPartsIntoBlank;
            if (eStepLoad == null)
                return;
            StepEnd(eStepLoad.LoadStep);
        }


        public override void StepEnd()
        {
            StepEnd(StepCmd_LoadPartsIntoBlank.LoadIntoBlankStep.None);
        }

        public void StepEnd(StepCmd_LoadPartsIntoBlank.LoadIntoBlankStep loadStep)
        {
            if (HasEnded)
                return;
            HasEnded = true;

            switch (loadStep)
            {
                case StepCmd_LoadPartsIntoBlank.LoadIntoBlankStep.None:
                    BlankModel eModel = (ModelViewHandler.Instance != null && ModelViewHandler.Instance.TraySceneView != null)
                        ? ModelViewHandler.Instance.TraySceneView.Model
                        : null;

                    if (eModel != null)
                    {
                        NestedPart[] loadedParts = eModel.GetParts();
                        // Deletes each non-null part, so nothing loaded during this step stays in
                        // the tray model.
                        if (loadedParts != null && loadedParts.Length > 0)
                        {
                            foreach (NestedPart aPart in loadedParts)
                            {
                                if (aPart != null)
                                    eModel.DeleteNestedPart(aPart);
                            }
                        }
                    }

                    if (mLastWizardStep != null)
                    {
                        WizardStepManager.Instance.SetToWizardStep(mLastWizardStep.StepID);
                    }
                    else
                    {
                        // Counts as true when the application, its settings or the value is null.
                        bool includePartsInQueue = (bool?)Sylenix.AppBase.Application.Instance?.AppSettings?.GetValue("partstatinqueue") ?? true;

                        // Example: with content loaded, or with the setting false, the wizard goes
                        // to check-up. With no content and the setting true, it goes to parts
                        // loading.
                        if (ContentWasLoaded || !includePartsInQueue)
                            WizardStepManager.Instance.SetToWizardStep(WizardStep_CheckUp.ID);
                        else
                            WizardStepManager.Instance.SetToWizardStep(WizardStep_LoadParts.ID);
                    }

                    break;

                case StepCmd_LoadPartsIntoBlank.LoadIntoBlankStep.LoadComplete:
                    {
                        dorvaViaWindow eMain = Globals.GetInstance().GetMainAppWindow() as dorvaViaWindow;
                        bool includePartsInQueue = (bool?)Sylenix.AppBase.Application.Instance?.AppSettings?.GetValue("partstatinqueue") ?? true;

                        if (includePartsInQueue)
                        {
                            WizardStepManager.Instance.SetToWizardStep(WizardStep_LoadParts.ID);

                            // Tells the parts-loading operation control to Reupdate, then
                            // invalidates its scene after rendering so the view redraws with the
                            // new state.
                            LoadPartSceneView eLoadPart = ModelViewHandler.Instance?.LoadPartSceneView;
                            if (eLoadPart != null && eLoadPart.OperationView != null)
                                (eLoadPart.OperationView as LoadPartOperationControl).Reupdate();

                            WindowUtil.WaitForRendering();
                            eLoadPart?.ModelView?.Controller?.SceneInvalid();
                        }
                        else
                        {
                            WizardStepManager.Instance.SetToWizardStep(WizardStep_CheckUp.ID);

                            CheckUpSceneView eCheckUp = ModelViewHandler.Instance != null ? ModelViewHandler.Instance.CheckUpSceneView : null;
                            WindowUtil.WaitForRendering();

                            if (eCheckUp != null)
                                eCheckUp.ModelView?.Controller?.SceneInvalid();
                        }


                        // ZoomOut applies to the main window's scene whichever branch ran.
                        eMain?.ModelView?.Controller?.Scene?.ZoomOut();

                        // Makes command buttons re-evaluate CanExecute after the step change.
                        CommandManager.InvalidateRequerySuggested();
                        CommandContext.CommandInfoText?.Update();

                        break;
                    }
            }
        }

        /// <summary>
        /// Builds one message from a translated heading, with each non-empty name on its own
        /// indented line, and shows it in an information box titled with the app name. An empty
        /// list shows nothing, and the list must not be null. Example: names "A", "" and "B" give
        /// the heading followed by the lines "   A" and "   B".
        /// </summary>
        public static void EvaluatePartsNotLoaded(List<string> partNamesNotLoaded)
        {
            if (partNamesNotLoaded.Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(MultiLanguageUtil.TranslateStringID("Form_Dialog_LoadPart_PartsNotLoaded", "The following parts could not be loaded because the blank does not allow more parts."));

                foreach (string name in partNamesNotLoaded)
                {
                    if (string.IsNullOrEmpty(name))
                        continue;

                    sb.AppendLine();
                    sb.Append("   " + name);
                }

                CustomMessageBox.ShowMessageBox(sb.ToString(),
                    new object[] {
                        Globals.GetInstance().TranslatedAppName,
                        InformationBoxButtons.Ok,
                        InformationBoxIcon.Information });
            }
        }
    }
}
