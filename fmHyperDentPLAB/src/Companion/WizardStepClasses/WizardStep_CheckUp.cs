/*
 * Wizard step that shows the check-up view and ends all running commands when it ends.
 * SelectPartsForCalculation rebuilds the current scene's selection from the domain model's blank
 * models. For each blank it picks the first part that has no tool paths, is not system-locked and
 * is not finished, and it returns how many parts it picked. The selection's change flags are
 * switched during the rebuild and restored in finally.
 */
using Sylenix.Dental;
using fmHyperDentWPF.AppLogic;
using fmInterfaceBase.Commands;


namespace dorvaVia.Companion
{
    public class WizardStep_CheckUp : WizardStep
    {
        static WizardStep_CheckUp mInstance;
        public override string StepID { get { return ID; } }
        public static string ID { get { return "checkup"; } }

        public static WizardStep_CheckUp Instance
        {
            get
            {
                if (mInstance == null)
                    mInstance = new WizardStep_CheckUp();
                return mInstance;
            }
        }

        private WizardStep_CheckUp() { }

        private int SelectPartsForCalculation()
        {
            // Because this is true, the inner loop breaks after the first eligible part, so each
            // blank adds at most one part. With three blank models the result is between 0 and 3.
            bool selectOnlyOnePartFromModel = true;

            SceneView eSceneView = ModelViewHandler.Instance.CurrentSceneView;
            if (eSceneView == null)
                return 0;

            ObjectSelection eSelObj = eSceneView.CommandContext.Selection;
            if (eSelObj == null)
                return 0;
            // Saves both flags so finally can put them back, even after an early return or an
            // exception.
            bool disableChanges = eSelObj.DisableChanges;
            bool enableSelectionChangedEvent = eSelObj.EnableSelectionChangedEvent;
            try
            {
                // Allows changes and suppresses selection-changed events while Clear and the Add
                // calls run.
                eSelObj.DisableChanges = false;
                eSelObj.EnableSelectionChangedEvent = false;
                eSelObj.Clear();

                int addedParts = 0;
                DomainModel eModel = eSceneView.CommandContext.Model;
                // Returning 0 here leaves the selection cleared. The finally block still restores
                // the flags.
                if (eModel == null)
                    return 0;

                uint blankModelCount = eModel.CountBlankmodels();
                for (uint i = 0; i < blankModelCount; i++)
                {
                    BlankModel eBlankModel = eModel.GetBlankmodelAt(i);
                    NestedPart[] loadedParts = eBlankModel.GetParts();

                    foreach (NestedPart aPart in loadedParts)
                    {
                        if (aPart == null)
                            continue;

                        if (aPart.GetToolPathsExist())
                            continue;
                        if (aPart.GetSystemLocked())
                            continue;
                        if (aPart.ProcessStatus == ProcessStatus.finished)
                            continue;

                        eSelObj.Add(aPart);
                        addedParts++;
                        if (selectOnlyOnePartFromModel)
                            break;
                    }
                }

                return addedParts;
            }
            finally
            {
                eSelObj.EnableSelectionChangedEvent = true;
                eSelObj.DisableChanges = disableChanges;
                eSelObj.EnableSelectionChangedEvent = enableSelectionChangedEvent;
            }
        }

        public override bool StepEndOnPrevious { get { return false; } }

        public override void StepBegin()
        {
            HasEnded = false;
            ModelViewHandler.Instance.UseCheckUpView();
        }

        public override void StepEnd()
        {
            if (HasEnded)
                return;
            HasEnded = true;
         
            CommandHandler.GetInstance().EndAllCommands();            
        }

        
    }
}
