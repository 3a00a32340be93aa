// Stand-in for the hyperDENT host framework (fmHyperDentWPF), not this project's code.
using System.Windows.Controls;

namespace fmHyperDentWPF
{
    /// <summary>The main window of a hyperDENT program: the project model and its view.</summary>
    public class fmHyperDentWPFWindow : fmWPFApp.fmAppWindow
    {
        /// <summary>With macros allowed, the command line's files are opened once the window has loaded: a part file into the in-queue, any other as the model to load.</summary>
        public fmHyperDentWPFWindow()
        {
            Sylenix.Dental.hyperDENTApp app = Sylenix.AppBase.Application.Instance as Sylenix.Dental.hyperDENTApp;
            if (app == null || Globals.GetInstance()?.AllowMacros != true)
                return;
            System.Predicate<string> isPartFile = file => System.Array.IndexOf(new[] { ".stl", ".ply", ".obj" }, System.IO.Path.GetExtension(file).ToLowerInvariant()) >= 0;
            System.Collections.Generic.List<string> files = app.CommandlineParameters.FindAll(System.IO.File.Exists);
            // the workflow's start reads the model file to load
            files.FindAll(file => !isPartFile(file)).ForEach(file => fmWPFApp.Commands.MacroHandler.GetInstance().LoadFile = file);
            Loaded += (sender, e) => files.ForEach(file =>
            {
                if (isPartFile(file))
                    MacroHandler_OpenObject(file, System.IO.Path.GetFileNameWithoutExtension(file));
                else
                    MacroHandler_OpenModel(file);
            });
        }

        public Sylenix.Dental.DomainModel Model => (fmWPFBase.Globals.GetInstance() as fmWPFApp.Globals)?.GetCommandContext()?.Model;

        public fmWPFApp.ModelView.ModelView ModelView => (fmWPFBase.Globals.GetInstance() as fmWPFApp.Globals)?.GetCommandContext()?.ModelView;

        /// <summary>Opens a project file; the stand-in has no project reader, so it opens nothing.</summary>
        public bool OpenModel(string file) { return false; }

        /// <summary>Loads a blank file into a fixture slot; the stand-in has no blank reader, so it loads nothing.</summary>
        public bool LoadBlank(string file, uint slotIdx) { return false; }

        /// <summary>Saves the project; the stand-in has no project writer, so nothing is saved.</summary>
        public bool DoSaveModel() { return false; }

        public virtual void ObjectsDropped(System.Collections.Generic.List<Sylenix.Dental.NestedPart> nparts) { }

        public virtual void ObjectDropped(Sylenix.Dental.NestedPart npart, bool changeTypeRequired) { }
    }
}

namespace fmHyperDentWPF.AppLogic
{
    using System.Collections.Generic;
    using Sylenix.Dental;

    /// <summary>Leads parts from the in-queue into blanks: it decides the next step; the program's subclass sets it.</summary>
    public class LoadObjectHandler
    {
        public delegate LoadObjectHandler CreateLoadObjectHandler();

        public static event CreateLoadObjectHandler CreateLoadObject;

        private static LoadObjectHandler sInstance;

        public static LoadObjectHandler Instance => sInstance ?? (sInstance = CreateLoadObject?.Invoke());

        private static DomainModel Project => ModelViewHandler.Instance.ProjectModel;

        public BlankModel BlankModelUserFocused { get; private set; }

        public BlankModel BlankModelLastBlankLoaded { get; private set; }

        public void SetModel_BlankModelUserFocused(BlankModel model) { BlankModelUserFocused = model; }

        public void Clear_BlankModelUserFocused() { BlankModelUserFocused = null; }

        public void SetModel_LastBlankLoaded(BlankModel model) { BlankModelLastBlankLoaded = model; }

        public void Clear_LastBlankLoaded() { BlankModelLastBlankLoaded = null; }

        /// <summary>The stand-in's licence knows no part count limit.</summary>
        public bool CanLoad_CheckForPartCountLimit(BlankModel model, int partCount, out string message)
        {
            message = string.Empty;
            return true;
        }

        /// <summary>Parts are valid when they bring their meta data; others are prepared first.</summary>
        public bool AllPartsValid(List<DataBinding.PartItem> items)
        {
            return items != null && items.TrueForAll(i => i.HasMetaData);
        }

        public bool CanLoadIntoExistingBlank(BlankModel model)
        {
            return model?.GetBlank() != null;
        }

        /// <summary>How many blank models of the project hold a blank.</summary>
        private uint LoadedBlankCount
        {
            get
            {
                uint loaded = 0;
                for (uint i = 0; i < Project.CountBlankmodels(); i++)
                    if (CanLoadIntoExistingBlank(Project.GetBlankmodelAt(i)))
                        loaded++;
                return loaded;
            }
        }

        public bool CanLoadIntoExistingBlanks(int partCount)
        {
            return LoadedBlankCount > 0;
        }

        /// <summary>More blanks fit while the fixture has a slot without a blank.</summary>
        public bool CanLoadMoreBlanks => LoadedBlankCount < (Project.GetFixture()?.Type?.NrOfSlots ?? 1);

        public void LoadIntoBlank(int partCount, bool allValid, bool cancelCurrentStep = true)
        {
            if (cancelCurrentStep)
                CancelCurrentStep();
            if (allValid)
                SetStep_LoadPartsIntoBlank();
            else
                SetStep_Prepare_LoadPartsIntoBlank();
        }

        public void SuggestBlank(int partCount, bool allValid, bool cancelCurrentStep = true)
        {
            if (cancelCurrentStep)
                CancelCurrentStep();
            if (allValid)
                SetStep_LoadBlank();
            else
                SetStep_Prepare_LoadBlank();
        }

        protected virtual void CancelCurrentStep() { }

        protected virtual void SetStep_Prepare_LoadBlank() { }

        protected virtual void SetStep_Prepare_LoadPartsIntoBlank() { }

        protected virtual void SetStep_LoadBlank() { }

        protected virtual void SetStep_LoadPartsIntoBlank() { }
    }
}

namespace fmHyperDentWPF.Operation
{
    using System.Collections.Generic;
    using System.Windows;
    using Sylenix.Dental;

    /// <summary>Hands out the panel that belongs to the selected objects; the program's subclass makes the panels.</summary>
    public class SelectionOperationManager
    {
        public delegate SelectionOperationManager CreateManagerHandler();

        public static event CreateManagerHandler CreateSelectionOperationManager;

        private static SelectionOperationManager sInstance;

        public static SelectionOperationManager Instance => sInstance ?? (sInstance = CreateSelectionOperationManager?.Invoke());

        protected Dictionary<string, FrameworkElement> mControlMap = new Dictionary<string, FrameworkElement>();

        public virtual void InitializeControls(DomainModel model) { }

        /// <summary>The panel of the selected objects of the project: by the kind of the first selected object.</summary>
        public FrameworkElement GetSelectionOperationControl(DomainModel model, List<object> selectedObjects)
        {
            object first = selectedObjects != null && selectedObjects.Count > 0 ? selectedObjects[0] : null;
            if (first == null)
                return GetEnvironmentControl(model);
            if (first is NestedPart)
                return GetNestedPartControl(model, selectedObjects);
            if (first is PartInfoEntity)
                return GetPartInfoControl(model, selectedObjects);
            if (first is PrepLine)
                return GetPreparationLineControl(model, selectedObjects);
            if (first is FeatureCurve)
                return GetFeatureCurveControl(model, selectedObjects);
            if (first is ScrewChannel)
                return GetImplantInterfaceControl(model, selectedObjects);
            if (first is PonticPos)
                return GetPonticControl(model, selectedObjects);
            return GetPartTagControl(model, selectedObjects);
        }

        /// <summary>The panel of the selected objects of a part being prepared.</summary>
        public FrameworkElement GetSelectionPrepareControl(BlankModel model, List<object> selectedObjects)
        {
            object first = selectedObjects != null && selectedObjects.Count > 0 ? selectedObjects[0] : null;
            if (first is PrepLine)
                return GetPrepare_PreparationLineControl(model, selectedObjects);
            if (first is FeatureCurve)
                return GetPrepare_FeatureCurveControl(model, selectedObjects);
            if (first is ScrewChannel)
                return GetPrepare_ImplantInterfaceControl(model, selectedObjects);
            if (first is PonticPos)
                return GetPrepare_PonticControl(model, selectedObjects);
            return null;
        }

        protected virtual FrameworkElement GetEnvironmentControl(DomainModel model) { return null; }

        protected virtual FrameworkElement GetNestedPartControl(DomainModel model, List<object> selectedObjects) { return null; }

        protected virtual FrameworkElement GetPartInfoControl(DomainModel model, List<object> selectedObjects) { return null; }

        protected virtual FrameworkElement GetConnectorControl(DomainModel model, List<object> selectedObjects) { return null; }

        protected virtual FrameworkElement GetSinterPinControl(DomainModel model, List<object> selectedObjects) { return null; }

        protected virtual FrameworkElement GetSinterFrameControl(DomainModel model, List<object> selectedObjects) { return null; }

        protected virtual FrameworkElement GetPartTagControl(DomainModel model, List<object> selectedObjects) { return null; }

        protected virtual FrameworkElement GetPreparationLineControl(DomainModel model, List<object> selectedObjects) { return null; }

        protected virtual FrameworkElement GetFeatureCurveControl(DomainModel model, List<object> selectedObjects) { return null; }

        protected virtual FrameworkElement GetImplantInterfaceControl(DomainModel model, List<object> selectedObjects) { return null; }

        protected virtual FrameworkElement GetPonticControl(DomainModel model, List<object> selectedObjects) { return null; }

        protected virtual FrameworkElement GetPrepare_PreparationLineControl(BlankModel model, List<object> selectedObjects) { return null; }

        protected virtual FrameworkElement GetPrepare_FeatureCurveControl(BlankModel model, List<object> selectedObjects) { return null; }

        protected virtual FrameworkElement GetPrepare_ImplantInterfaceControl(BlankModel model, List<object> selectedObjects) { return null; }

        protected virtual FrameworkElement GetPrepare_PonticControl(BlankModel model, List<object> selectedObjects) { return null; }
    }
}

namespace fmHyperDentWPF.Operation
{
    /// <summary>Places the panel of a set mode into the workflow, and removes it.</summary>
    public class SetModeOperationManager
    {
        public delegate void InsertControlHandler(System.Windows.FrameworkElement elementToInsert, Sylenix.Utils.LocString label, string imageName);
        public delegate void RemoveControlHandler(System.Windows.FrameworkElement elementToRemove, bool isParentOperation);

        public static SetModeOperationManager Instance { get; } = new SetModeOperationManager();

        public event InsertControlHandler InsertControl;
        public event RemoveControlHandler RemoveControl;
    }
}

namespace fmHyperDentWPF.Commands
{
    using System.Collections.Generic;
    using Sylenix.Dental;

    /// <summary>Tilts the selected parts in their blank; tells its listeners of each applied change.</summary>
    public class TiltPartInBlankMode : fmInterfaceBase.Commands.Command
    {
        public delegate void TiltPartModificationHandler(fmInterfaceBase.Commands.Command cmd);

        public event TiltPartModificationHandler TiltPartModificationApplied;
    }

    public class ProjectBase : fmInterfaceBase.Commands.Command
    {
    }

    /// <summary>Starts a new project: the steps before and after the model is made; PassedThrough tells that all ran.</summary>
    public class NewProject : ProjectBase
    {
        public bool PassedThrough { get; private set; }

        protected virtual bool Step_PreModel() { return true; }

        protected virtual void Step_PostModel() { }

        public override bool Execute(fmInterfaceBase.Commands.CommandContext cc)
        {
            if (Step_PreModel())
            {
                cc?.Model?.GetUndoManager()?.ClearTransactions();
                Step_PostModel();
                PassedThrough = true;
            }
            return base.Execute(cc);
        }
    }

    public class CloseApp : fmInterfaceBase.Commands.InstantCommand
    {
        public override bool Execute(fmInterfaceBase.Commands.CommandContext cc)
        {
            System.Windows.Application.Current?.MainWindow?.Close();
            return base.Execute(cc);
        }
    }

    public class ProjectSave : ProjectBase { }

    public class SettingsDialog : fmInterfaceBase.Commands.Command { }

    public class PrintProjectSettings : fmInterfaceBase.Commands.Command { }

    public class BlankModelSelect : fmInterfaceBase.Commands.InstantCommand { }

    /// <summary>Shows the program's about window.</summary>
    public class ShowAboutInfo : fmInterfaceBase.Commands.InstantCommand { }

    /// <summary>Calculates the toolpaths of the parts: which parts, by the program's mode.</summary>
    public class RunCalculateToolpaths : fmInterfaceBase.Commands.Command
    {
        public enum PartsToCalcMode { CalcAll, SelectedParts, PartsSameFix }

        public delegate PartsToCalcMode GetPartsToCalcModeHandler(fmInterfaceBase.Commands.CommandContext cc);

        public static event GetPartsToCalcModeHandler GetPartsToCalcMode;

        public static PartsToCalcMode PartsToCalc(fmInterfaceBase.Commands.CommandContext cc)
        {
            return GetPartsToCalcMode?.Invoke(cc) ?? PartsToCalcMode.SelectedParts;
        }

        public static bool IsCalculating()
        {
            return AppLogic.CalculationHandler.Instance.IsCalculating();
        }

        /// <summary>Free parts without toolpaths of the context: those of the fixture slots in use, and the rest as safe parts.</summary>
        public static List<NestedPart> GetCalcParts(fmInterfaceBase.Commands.CommandContext cc, out List<NestedPart> safeParts)
        {
            safeParts = new List<NestedPart>();
            List<NestedPart> parts = new List<NestedPart>();
            foreach (NestedPart part in cc?.Model?.GetParts() ?? new NestedPart[0])
            {
                if (part.IsDeleted() || part.GetToolPathsExist())
                    continue;
                (part.IsFree ? parts : safeParts).Add(part);
            }
            return parts;
        }

        public static bool CanBeExecuted(fmInterfaceBase.Commands.CommandContext cc)
        {
            return cc != null && cc.Machine_IsSelected() && cc.Fixture_IsSelected() && !IsCalculating()
                && GetCalcParts(cc, out List<NestedPart> safeParts).Count > 0;
        }
    }
}

namespace fmHyperDentWPF.Projectlab
{
    /// <summary>The machine and fixture step dialog.</summary>
    public class EnvironmentMachineFixtureControl : UserControl
    {
        public delegate void CloseStepHandler(bool success, EnvironmentMachineFixtureControl control);

        public event CloseStepHandler CloseStepEvent;
    }
}

namespace fmHyperDentWPF
{
    /// <summary>The globals of a hyperDENT program; the program's subclass names its images, files and UI collection.</summary>
    public class Globals : fmWPFApp.Globals
    {
        protected UICollection mUICollection;

        public static new Globals GetInstance() { return fmWPFBase.Globals.GetInstance() as Globals; }

        public override fmInterfaceBase.Commands.CommandContext GetCommandContext()
        {
            return AppLogic.ModelViewHandler.Instance.CurrentSceneView?.CommandContext ?? base.GetCommandContext();
        }

        public virtual string OverlayID => string.Empty;
        public virtual System.Collections.Generic.List<string> ImagesPath => new System.Collections.Generic.List<string>();
        public virtual string imageBackground => string.Empty;
        public virtual string imageBackgroundAlpha => string.Empty;
        public virtual string ImageAbout => string.Empty;
        public virtual bool allowMultipleCalculations => true;
        public virtual string ShortcutsFilePath => string.Empty;
        public virtual string ShortcutsFilePathOverlay => string.Empty;
        public virtual bool AllowMacros => false;
        public virtual System.Windows.Rect RelativeModelViewPos => System.Windows.Rect.Empty;
        public virtual Sylenix.Utils.LocString AboutDescription => new Sylenix.Utils.LocString(string.Empty, string.Empty);
        public virtual bool UseInternalMachineConnect => false;
        public virtual string PartFileFilter(bool allFiles) { return "Part files|*.stl;*.ply;*.obj" + (allFiles ? "|All files|*.*" : string.Empty); }
        public virtual bool IsLoadPartsValidForProjectType => true;
    }

    /// <summary>What a program adds to the host: its distributor; the program's subclass registers the rest.</summary>
    public class UICollection
    {
        protected ProductDistributor mDistributor;

        protected fmWPFApp.Commands.ExeCommandUtil mExeCommandUtil;

        public virtual void Destroy() { }

        /// <summary>Starts the move command that fits the selection; the program's collection knows its commands.</summary>
        protected virtual bool OnMoveObjectRequest(bool isPrepareMode) { return false; }
    }

    /// <summary>Names where the program's loose UI components lie.</summary>
    public class ProductDistributor
    {
        public ProductDistributor()
        {
            fmWPFApp.UserInterface.UserInterfaceBuilder.GetInstance().ComponentPath = OnGetUIComponentPath();
        }

        protected virtual string OnGetUIComponentPath() { return string.Empty; }

        public virtual void Destroy() { }
    }
}
