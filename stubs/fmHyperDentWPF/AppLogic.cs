// Stand-in for the hyperDENT host framework (fmHyperDentWPF.AppLogic), not this project's code.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Sylenix.Dental;
using fmInterfaceBase.Commands;
using fmWPFBase.BaseClasses;

namespace fmHyperDentWPF.AppLogic
{
    /// <summary>One view of the program: its ID, its model view, its command context and its operation panel.</summary>
    public class SceneView
    {
        public delegate object CallToOperationControlHandler(string sceneID, string callID, params object[] parameters);

        /// <summary>The program makes ("create") and releases ("unload") the operation panel of a scene.</summary>
        public static event CallToOperationControlHandler CallToOperationControlEvent;

        // kept as object: the scene views load in tests, where the WPF assemblies are missing
        private object mOperationView;

        public SceneView(string id, DomainModel model)
        {
            ID = id;
            CommandContext = new CommandContext { Model = model };
        }

        public string ID { get; }

        public Sylenix.Utils.LocString Label => new Sylenix.Utils.LocString("SceneView_" + ID, ID);

        public fmWPFApp.ModelView.ModelView ModelView => CommandContext.ModelView;

        public CommandContext CommandContext { get; }

        public ObjectSelection ObjectSelection => CommandContext.Selection;

        public DomainModel Model => CommandContext.Model;

        public UIElement OperationView => (UIElement)(mOperationView ?? (mOperationView = CallToOperationControlEvent?.Invoke(ID, "create") as UIElement));
    }

    /// <summary>A scene that shows one blank model.</summary>
    public class BlankModelSceneView : SceneView
    {
        public BlankModelSceneView(string id) : base(id, new DomainModel())
        {
            Model = base.Model.AddBlankmodel();
        }

        public new BlankModel Model { get; }

        public void ClearParts()
        {
            foreach (NestedPart part in Model.GetParts())
                Model.DeleteNestedPart(part);
        }
    }

    public class TraySceneView : BlankModelSceneView { public TraySceneView() : base("tray") { } }

    public class LoadPartSceneView : SceneView { public LoadPartSceneView(DomainModel model) : base("loadpart", model) { } }

    public class CheckUpSceneView : NestingSceneView { public CheckUpSceneView(DomainModel model) : base(model, "checkup") { } }

    public class CalculationSceneView : SceneView { public CalculationSceneView(DomainModel model) : base("calculation", model) { } }

    public class NestingSceneView : SceneView { public NestingSceneView(DomainModel model, string id = "nesting") : base(id, model) { } }

    /// <summary>The blank view of the project, beside the tray of the parts not yet in a blank.</summary>
    public class BlankSceneView : SceneView
    {
        private readonly CommandContext mTrayContext = new CommandContext { Model = new DomainModel() };

        public BlankSceneView(DomainModel model) : base("blank", model)
        {
            ModelTray = mTrayContext.Model.AddBlankmodel();
        }

        public fmWPFApp.ModelView.ModelView ModelViewTray => mTrayContext.ModelView;

        public BlankModel ModelTray { get; }

        public ObjectSelection ObjectSelectionTray => mTrayContext.Selection;

        public bool UseSplitScreen { get; set; } = true;
    }

    public class PrepareNestedSceneView : BlankModelSceneView
    {
        public PrepareNestedSceneView(string id = "prepareNested") : base(id) { }

        public List<object> FeatureDataObjects { get; set; } = new List<object>();
    }

    public class PrepareInqueueSceneView : BlankModelSceneView { public PrepareInqueueSceneView() : base("prepareInqueue") { } }

    /// <summary>Holds the program's scene views and switches between them; the first switch initializes the views.</summary>
    public class ModelViewHandler
    {
        public delegate void ModelViewChangedHandler(SceneView sceneView, bool isFirstUse);
        public delegate void ModelViewIntializeHandler();

        private static ModelViewHandler sInstance;
        private readonly List<SceneView> mUsed = new List<SceneView>();

        public static ModelViewHandler Instance => sInstance ?? (sInstance = new ModelViewHandler());

        public event ModelViewChangedHandler ModelViewChangedEvent;
        public event ModelViewIntializeHandler ModelViewIntializeEvent;

        public bool IsInitialized { get; private set; }

        public SceneView CurrentSceneView { get; private set; }

        public ModelViewHandler()
        {
            LoadPartSceneView = new LoadPartSceneView(ProjectModel);
            CheckUpSceneView = new CheckUpSceneView(ProjectModel);
            CalculationSceneView = new CalculationSceneView(ProjectModel);
            NestingSceneView = new NestingSceneView(ProjectModel);
            BlankSceneView = new BlankSceneView(ProjectModel);
        }

        /// <summary>The project: the views of the project show this model; the tray and prepare views have their own blank model.</summary>
        public DomainModel ProjectModel { get; } = new DomainModel();

        public TraySceneView TraySceneView { get; } = new TraySceneView();
        public LoadPartSceneView LoadPartSceneView { get; }
        public CheckUpSceneView CheckUpSceneView { get; }
        public CalculationSceneView CalculationSceneView { get; }
        public NestingSceneView NestingSceneView { get; }
        public BlankSceneView BlankSceneView { get; }
        public PrepareNestedSceneView PrepareSceneView { get; } = new PrepareNestedSceneView("prepare");
        public PrepareNestedSceneView PrepareCollectionSceneView { get; } = new PrepareNestedSceneView();
        public PrepareInqueueSceneView PreparePartSceneView { get; } = new PrepareInqueueSceneView();

        public void Intialize()
        {
            if (IsInitialized)
                return;
            ModelViewIntializeEvent?.Invoke();
            IsInitialized = true;
        }

        private void Use(SceneView sceneView)
        {
            bool isFirstUse = !mUsed.Contains(sceneView);
            if (isFirstUse)
                mUsed.Add(sceneView);
            CurrentSceneView = sceneView;
            ModelViewChangedEvent?.Invoke(sceneView, isFirstUse);
        }

        public void UseLoadPartView() { Use(LoadPartSceneView); }
        public void UseCheckUpView() { Use(CheckUpSceneView); }
        public void UseCalculationView() { Use(CalculationSceneView); }
        public void UseNestingView() { Use(NestingSceneView); }
        public void UseBlankView() { Use(BlankSceneView); }
        public void UsePrepareView() { Use(PrepareSceneView); }

        public void UsePrepareCollectionView(List<object> featureDataObjects)
        {
            PrepareCollectionSceneView.FeatureDataObjects = featureDataObjects ?? new List<object>();
            Use(PrepareCollectionSceneView);
        }
        public void UsePreparePartView() { Use(PreparePartSceneView); }
    }

    /// <summary>The toolpath calculation of the project: its state and the events of its progress.</summary>
    public class CalculationHandler
    {
        public delegate void CalculationStatusChanged(CalculationStatus calcStatus);
        public delegate void CalculationStarted();
        public delegate void CalculationProgressChanged(string message, int percentCompleted);
        public delegate void CalculationsEnded(ModelCalculator calculator);
        public delegate void CalculationMessageOut(string msg, bool overwriteLast, bool serious);
        public delegate void SimpleHandler();
        public delegate void AdministrationClosable(bool closable);
        public delegate void MachineConnectRequiredHandler(fmHyperDentWPF.Calculation.CalculationConnect calcConnect);
        public delegate void MachineStatusChangedHandler(MachineConnect machStatus);

        private static CalculationHandler sInstance;

        public static CalculationHandler Instance => sInstance ?? (sInstance = new CalculationHandler());

        public event CalculationStatusChanged CalculationStatusChangedEvent;
        public event CalculationStarted CalculationStartedEvent;
        public event CalculationProgressChanged CalculationProgressChangedEvent;
        public event CalculationsEnded CalculationsEndedEvent;
        public event CalculationMessageOut CalculationMessageOutEvent;
        public event SimpleHandler CloseAdministrationEvent;
        public event SimpleHandler ResetCalculationInformationEvent;
        public event AdministrationClosable SetAdministrationClosableEvent;
        public event MachineConnectRequiredHandler MachineConnectRequired;
        public event MachineStatusChangedHandler MachineStatusChanged;

        public ModelCalculator Calculator { get; } = new ModelCalculator();

        public MachineConnect MachineConnect { get; } = new MachineConnect();

        public CalculationStatus CalcStatus { get; private set; } = CalculationStatus.None;

        public bool IsUserCancelled { get; private set; }

        public bool HasCalculation => !string.IsNullOrEmpty(Calculator.CalculationPath);

        public bool IsCalculating() { return CalcStatus == CalculationStatus.Starting || CalcStatus == CalculationStatus.Running; }

        public bool? MachineSetupConfirmed { get; private set; }

        public void MachineConnectSetupFinished(bool setupConfirmed) { MachineSetupConfirmed = setupConfirmed; }
    }

    /// <summary>How the slots of a fixture type are laid out: rows of slot indices.</summary>
    public class FixtureTypeViewInfo
    {
        public List<List<int>> Rows { get; set; }

        public static FixtureTypeViewInfo GetFromFixtureType(Sylenix.Dental.FixtureType fixtureType)
        {
            if (fixtureType == null)
                return null;
            List<int> row = new List<int>();
            for (int i = 0; i < fixtureType.NrOfSlots; i++)
                row.Add(i);
            return new FixtureTypeViewInfo { Rows = new List<List<int>> { row } };
        }
    }

    /// <summary>The operation mode that runs; the program ends it on request.</summary>
    public class OperationInfo
    {
        public delegate void EndCurrentModeHandler();

        public static OperationInfo Instance { get; } = new OperationInfo();

        public event EndCurrentModeHandler EndCurrentModeEvent;
    }

    /// <summary>The connection to the milling machine and its states; the stand-in has no machine, so it never runs.</summary>
    public class MachineConnect
    {
        public static readonly MachineConnect CONNECT_ERROR = new MachineConnect();
        public static readonly MachineConnect CONNECT_WARNING = new MachineConnect();

        public bool IsRunning => false;
    }

    public enum PartFileStatus { NOT_NESTED_NOT_MACHINED, NESTED, MACHINED }

    /// <summary>The part status management: where part files were nested and machined. The stand-in tracks no parts.</summary>
    public class PartStatusManager
    {
        public bool PartTrackingEnabled => false;

        public PartFileStatus GetPartFileStatus(string file) { return PartFileStatus.NOT_NESTED_NOT_MACHINED; }

        public string[] GetPartNestingBlankNames(string file) { return new string[0]; }
    }

    /// <summary>The part or parts that the prepare steps work on.</summary>
    public class PrepareObjectGlobals
    {
        public delegate void PartToPrepareChangedHandler(object sender, List<NestedPart> partsToPrepare);

        private static PrepareObjectGlobals sInstance;
        private List<NestedPart> mPartsToPrepare;

        public static PrepareObjectGlobals Instance => sInstance ?? (sInstance = new PrepareObjectGlobals());

        public event PartToPrepareChangedHandler PartToPrepareChanged;

        public List<NestedPart> LastPartsToPrepare { get; private set; }

        public List<NestedPart> PartsToPrepare
        {
            get { return mPartsToPrepare; }
            set
            {
                if (mPartsToPrepare != null)
                    LastPartsToPrepare = mPartsToPrepare;
                mPartsToPrepare = value;
                PartToPrepareChanged?.Invoke(this, value);
            }
        }

        public NestedPart PartToPrepare => mPartsToPrepare != null && mPartsToPrepare.Count > 0 ? mPartsToPrepare[0] : null;
    }

    /// <summary>The program's command line, without the program's own path.</summary>
    public static class CommandLineHandler
    {
        public static List<string> CommandLineArgs { get; } = new List<string>(System.Linq.Enumerable.Skip(Environment.GetCommandLineArgs(), 1));

        public static bool IsCommandLineParamExisting(List<string> names)
        {
            return CommandLineArgs.Exists(a => names.Contains(a.ToLowerInvariant()));
        }

        public static bool GetCommandLineValue(string prefix, ref string value)
        {
            string arg = CommandLineArgs.Find(a => a.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
            if (arg == null)
                return false;
            value = arg.Substring(prefix.Length);
            return true;
        }

        /// <summary>Takes "-name:value" arguments into the settings.</summary>
        public static void EvaluateCommandLineParameters(Sylenix.Dental.AppGlobals settings)
        {
            foreach (string arg in CommandLineArgs)
            {
                int colon = arg.IndexOf(':');
                if (arg.StartsWith("-") && colon > 1)
                    settings?.SetValue(arg.Substring(1, colon - 1), arg.Substring(colon + 1));
            }
        }
    }

    public static class ThemeHandler
    {
        public static string ThemeID { get; private set; }

        public static void InitAppThemeStyles(string overlayId) { ThemeID = overlayId; }
    }

    /// <summary>Releases the program's singletons on the way out.</summary>
    public static class AppCleaner
    {
        public static void CleanUp()
        {
            fmWPFBase.Globals.GetInstance()?.Destroy();
        }
    }

}
