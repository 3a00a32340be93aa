/*
 * A singleton wizard step with the ID "calculate". On begin it switches the model view to the
 * calculation view; on end it ends all running commands, and only once until it begins again. A
 * private helper rebuilds the current scene view's selection from parts that are still open for
 * calculation. While it does so it saves the selection's change and event flags and restores them
 * afterwards.
 */
using System.Collections.Generic;

using Sylenix.Dental;
using fmHyperDentWPF.AppLogic;

namespace dorvaVia.Companion
{
    public class WizardStep_Calculate : WizardStep
    {
        /// <summary>
        /// Backing field for the one shared instance; it stays null until Instance is first read.
        /// </summary>
        private static WizardStep_Calculate mInstance = null;
        public override string StepID
        {
            get { return ID; }
        }
        /// <summary>
        /// Static so other code can compare step identifiers without an instance; StepID returns
        /// this same value.
        /// </summary>
        public static string ID
        {
            get { return "calculate"; }
        }
        /// <summary>
        /// Creates the instance on first read and returns that same object afterwards; the private
        /// constructor makes this the only way to get one.
        /// </summary>
        public static WizardStep_Calculate Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new WizardStep_Calculate();
                }

                return mInstance;
            }
        }

        private WizardStep_Calculate()
        {
            
        }

        /// <summary>
        /// Clears the selection and adds each part that has no tool paths, is not system locked and
        /// is not Completed, then returns how many it added. It returns 0 when there is no scene
        /// view, selection or model.
        /// </summary>
        int SelectPartsForCalculation()
        {
            // Because this is true, the inner loop breaks after the first matching part, so each
            // blank model adds at most one part: three blank models with two eligible parts each
            // give 3.
            bool altIsHold = true;

            SceneView view = ModelViewHandler.Instance.CurrentSceneView;
            if (view == null)
            {
                return 0;
            }

            ObjectSelection selection = view.CommandContext.Selection;
            if (selection == null)
            {
                return 0;
            }

            // Both flags are saved so the finally block can restore them on every exit, including
            // the early return when the model is null.
            bool lastDisableChanges = selection.DisableChanges;
            bool lastEnableSelectionChangedEvent = selection.EnableSelectionChangedEvent;

            int countSelected = 0;
            try
            {
                // Events stay off while clearing and adding, so the individual changes do not each
                // raise a selection event.
                selection.DisableChanges = false;
                selection.EnableSelectionChangedEvent = false;
                selection.Clear();

                DomainModel model = view.CommandContext.Model;
                if (model == null)
                {
                    return 0;
                }

                List<NestedPart> parts = new List<NestedPart>();

                uint iblank = 0, countBlank = model.CountBlankmodels();
                for (; iblank < countBlank; iblank++)
                {
                    BlankModel blank = model.GetBlankmodelAt(iblank);
                    foreach (NestedPart part in blank.GetParts())
                    {
                        if (part != null && 
                            !part.GetToolPathsExist() && 
                            !part.GetSystemLocked() && 
                            part.ProcessStatus != Sylenix.Dental.ProcessStatus.Completed)
                        {
                            selection.Add(part);
                            countSelected++;
                            if (altIsHold)
                            {
                                break;
                            }
                        }
                    }
                }

            }
            finally
            {
                selection.EnableSelectionChangedEvent = true; // trigger a SelectionChanged event
                // After the forced event, the caller's original flag values are put back.
                selection.DisableChanges = lastDisableChanges;
                selection.EnableSelectionChangedEvent = lastEnableSelectionChangedEvent;
            }

            return countSelected;
        }

        public override bool StepEndOnPrevious
        {
            get { return false; }
        }
        public override void StepBegin()
        {
            // Resetting HasEnded lets the next StepEnd do its work again.
            HasEnded = false;

            ModelViewHandler.Instance.UseCalculationView();
        }
        public override void StepEnd()
        {
            // HasEnded makes repeated StepEnd calls harmless: only the first call after StepBegin
            // ends all commands.
            if (HasEnded)
            {
                return;
            }
            HasEnded = true;

            fmInterfaceBase.Commands.CommandHandler.GetInstance().EndAllCommands();
        }
    }
}
