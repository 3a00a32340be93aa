// Stand-in for the hyperDENT host framework (fmHyperDentWPF.Controls), not this project's code.
// The host's panels and step dialogs show nothing here; they keep what they are given and raise their events.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Sylenix.Dental;

namespace fmHyperDentWPF.Controls
{
    public enum BlankTypeDefault { Permanent, Step_Load, InSelectedTypeCategory, All_and_Projects, Project }

    /// <summary>A panel for the selected objects of a model.</summary>
    public class SelectionControl : UserControl
    {
        public SelectionControl(object model, List<object> selectedObjects)
        {
            UpdateFromModel(model, selectedObjects);
        }

        public object Model { get; private set; }

        public List<object> SelectedObjects { get; private set; }

        public void UpdateFromModel(object model, List<object> selectedObjects = null)
        {
            Model = model;
            SelectedObjects = selectedObjects ?? new List<object>();
        }
    }

    public class EnvironmentSelectionControl : SelectionControl
    {
        public static event EventHandler<bool> EnvironmentSelectionLoaded;

        public EnvironmentSelectionControl(DomainModel model) : base(model, null)
        {
            Loaded += (sender, e) => EnvironmentSelectionLoaded?.Invoke(this, true);
            Unloaded += (sender, e) => EnvironmentSelectionLoaded?.Invoke(this, false);
        }
    }

    public class PartSelectionControl : SelectionControl
    {
        public static event EventHandler<bool> PartSelectionLoaded;

        public PartSelectionControl(DomainModel model, List<object> selectedObjects) : base(model, selectedObjects)
        {
            Loaded += (sender, e) => PartSelectionLoaded?.Invoke(this, true);
            Unloaded += (sender, e) => PartSelectionLoaded?.Invoke(this, false);
        }
    }

    public class PartInfoControl : SelectionControl { public PartInfoControl(DomainModel model, List<object> selectedObjects) : base(model, selectedObjects) { } }
    public class ConnectorSelectionControl : SelectionControl { public ConnectorSelectionControl(DomainModel model, List<object> selectedObjects) : base(model, selectedObjects) { } }
    public class SinterpinSelectionControl : SelectionControl { public SinterpinSelectionControl(DomainModel model, List<object> selectedObjects) : base(model, selectedObjects) { } }
    public class PartTagSelectionControl : SelectionControl { public PartTagSelectionControl(DomainModel model, List<object> selectedObjects) : base(model, selectedObjects) { } }
    public class PreparationLineSelectionControl : SelectionControl { public PreparationLineSelectionControl(DomainModel model, List<object> selectedObjects) : base(model, selectedObjects) { } }
    public class FeatureCurveSelectionControl : SelectionControl { public FeatureCurveSelectionControl(DomainModel model, List<object> selectedObjects) : base(model, selectedObjects) { } }
    public class ImplantInterfaceSelectionControl : SelectionControl { public ImplantInterfaceSelectionControl(DomainModel model, List<object> selectedObjects) : base(model, selectedObjects) { } }
    public class HoleSelectionControl : SelectionControl { public HoleSelectionControl(DomainModel model, List<object> selectedObjects) : base(model, selectedObjects) { } }
    public class PonticSelectionControl : SelectionControl { public PonticSelectionControl(DomainModel model, List<object> selectedObjects) : base(model, selectedObjects) { } }
    public class PreparationLineSelectionPrepareControl : SelectionControl { public PreparationLineSelectionPrepareControl(BlankModel model, List<object> selectedObjects) : base(model, selectedObjects) { } }
    public class FeatureCurveSelectionPrepareControl : SelectionControl { public FeatureCurveSelectionPrepareControl(BlankModel model, List<object> selectedObjects) : base(model, selectedObjects) { } }
    public class ImplantInterfaceSelectionPrepareControl : SelectionControl { public ImplantInterfaceSelectionPrepareControl(BlankModel model, List<object> selectedObjects) : base(model, selectedObjects) { } }
    public class HoleSelectionPrepareControl : SelectionControl { public HoleSelectionPrepareControl(BlankModel model, List<object> selectedObjects) : base(model, selectedObjects) { } }
    public class PonticSelectionPrepareControl : SelectionControl { public PonticSelectionPrepareControl(BlankModel model, List<object> selectedObjects) : base(model, selectedObjects) { } }

    /// <summary>The sinter frame panel: its view model follows the selection.</summary>
    public class SinterframeSelectionControl : UserControl
    {
        public const string ID = "sinterframe";

        public SinterframeSelectionControl(DomainModel model, List<object> selectedObjects)
        {
            ViewModel = new SelectionViewModel();
            ViewModel.UpdateFromModel(model, selectedObjects);
        }

        public SelectionViewModel ViewModel { get; }
    }

    public class SelectionViewModel
    {
        public object Model { get; private set; }

        public List<object> SelectedObjects { get; private set; }

        public void UpdateFromModel(object model, List<object> selectedObjects)
        {
            Model = model;
            SelectedObjects = selectedObjects ?? new List<object>();
        }
    }

    /// <summary>A prepare panel that edits the feature data of a part.</summary>
    public class FeatureDataControl : UserControl
    {
        public FeatureDataViewModel ViewModel { get; } = new FeatureDataViewModel();
    }

    public class FeatureDataViewModel
    {
        public List<object> FeatureDataObjects { get; set; }
    }

    public class FeatureCurveControl : FeatureDataControl { }
    public class HoleControl : FeatureDataControl { }
    public class ImplantInterface : FeatureDataControl { }
    public class PonticControl : FeatureDataControl { }
    public class PreparationLineControl : FeatureDataControl { }
    public class MillingDirectionControl : UserControl { }
    public class OcclusalDirectionControl : UserControl { }
    public class PartPropertiesControl : UserControl { }
    /// <summary>The part type panel: tells which part type the user decided on.</summary>
    public class PartTypeControl : UserControl
    {
        public delegate void PartTypeUserDecisionHandler(fmHyperDentWPF.DataBinding.PartTypeItem partType);

        public static event PartTypeUserDecisionHandler PartTypeUserDecisionEvent;

    }

    /// <summary>The connector panel: its modes and the one started.</summary>
    public class ConnectorControl : UserControl
    {
        public ConnectorViewModel ViewModel { get; } = new ConnectorViewModel();

        public void OnStartMode(fmInterfaceBase.Commands.CommandContext cc, string modeKey, object parameter) { ViewModel.ActiveMode = modeKey; }
    }

    public class ConnectorViewModel
    {
        public bool AutomaticVisible { get; set; }
        public bool ManualVisible { get; set; }
        public bool TraverseVisible { get; set; }
        public string FirstActiveMode { get; set; }
        public string ActiveMode { get; set; }
    }

    /// <summary>The calculation panel: tells when its messages are expanded.</summary>
    public class CalculationControl : UserControl
    {
        public static event EventHandler<bool> CalcMessagesExpanded;

    }
}

namespace fmHyperDentWPF.Controls
{
    /// <summary>The part file dialog: the file and the part type, material and colour the user gives it.</summary>
    public class PartFileDialog : fmHyperDent.OpenBlankDialog
    {
        public PartFileDialog() : base(LoadMode.LoadBlank) { }

        public Part Part { get; set; }
        public IPartType PartType { get; set; }
        public Material Material { get; set; }
        public ColorDefinition ColorDef { get; set; }
    }

    /// <summary>Asks the part message panels to refresh.</summary>
    public static class PartMessagesViewModel
    {
        public static event Action PartMessagesInvalidated;

        public static void InvalidatePartMessagesSuggested() { PartMessagesInvalidated?.Invoke(); }
    }
}

namespace fmHyperDentWPF.Controls
{
    using fmHyperDentWPF.DataBinding;

    /// <summary>The view navigation bar beside the model view.</summary>
    public class NavViewControl : UserControl
    {
        private readonly StackPanel mPanel = new StackPanel();

        public NavViewControl() { Content = mPanel; }

        public NavViewModel ViewModel { get; } = new NavViewModel();

        public void LoadUserInterface() { }

        public void AddMainViewControl(UIElement control) { mPanel.Children.Add(control); }

        public void AddVolatileToolbar(FrameworkElement toolbar) { if (!mPanel.Children.Contains(toolbar)) mPanel.Children.Add(toolbar); }

        public void RemoveVolatileToolbar(FrameworkElement toolbar) { mPanel.Children.Remove(toolbar); }
    }

    public class NavViewModel
    {
        public bool IsShowHideFixtureVisible { get; set; }
    }

    /// <summary>The info shown while a part is dragged.</summary>
    public class DragPartInfoControl : UserControl
    {
        public void Close() { Visibility = Visibility.Collapsed; }

        public void SetHorizontalAlignment(HorizontalAlignment alignment) { HorizontalAlignment = alignment; }
    }

    /// <summary>The part files of the in-queue.</summary>
    public class PartInqueueControl : UserControl
    {
        public delegate void BlankModelSelectedHandler(int blankModelIdx, fmInterfaceBase.Interaction.Point cursorPos);

        public event BlankModelSelectedHandler BlankModelSelected;

        public PartInqueueViewModel ViewModel { get; } = new PartInqueueViewModel();

        public void AddPartsToInqueue(List<string> files)
        {
            foreach (string file in files)
                ViewModel.Parts.Add(new PartItem { PartFile = file });
        }


        public void Reupdate() { }

        public void InitUserActionRecordings() { }

        public void ReleaseUserActionRecordings() { }
    }

    public class PartInqueueViewModel : BindingItem
    {
        public enum PartCmdType { LoadToPosition, SuggestOrLoadIntoBlank }

        public enum PartInBlankType { Single, Multi }

        public delegate void PartCmdTypeFiredHandler(PartCmdType cmdType, List<PartItem> items);

        public delegate PartInBlankType PartInBlankTypeFiredHandler(List<PartItem> items);

        public event PartCmdTypeFiredHandler PartCmdTypeFired;

        public event PartInBlankTypeFiredHandler PartInBlankTypeFired;

        private bool mIsLoadPartsActive;

        public ObservableRangeCollection<PartItem> Parts { get; } = new ObservableRangeCollection<PartItem>();

        public ObservableRangeCollection<PartItem> SelectedItems { get; } = new ObservableRangeCollection<PartItem>();

        public bool IsLoadPartsActive
        {
            get { return mIsLoadPartsActive; }
            set { mIsLoadPartsActive = value; NotifyPropertyChanged("IsLoadPartsActive"); }
        }


    }

    /// <summary>A step dialog: it closes with success or not.</summary>
    public class StepControl : UserControl
    {
        public bool IsClosing { get; private set; }

        public void EnableInteraction(bool enable) { IsEnabled = enable; }

        public void UpdateNeeded() { InvalidateVisual(); }

        public void OnClosing() { IsClosing = true; }

        public void OnRelease() { }
    }

    public class MachineStepControl : StepControl
    {
        public delegate void CloseStepHandler(bool success, MachineStepControl control);

        public event CloseStepHandler CloseStepEvent;

        public MachineStepControl()
        {
            ViewModel = new ListViewModel<MachineItem>(new List<Machinetool>(MachinetoolSet.GetMachinetools()).ConvertAll(m => new MachineItem { Machine = m }));
        }

        public ListViewModel<MachineItem> ViewModel { get; }
    }

    public class FixtureStepControl : StepControl
    {
        public delegate void CloseStepHandler(bool success, FixtureStepControl control);

        public event CloseStepHandler CloseStepEvent;

        public FixtureStepControl(List<FixtureType> fixtureTypes, FixtureType selected)
        {
            ViewModel = new FixtureViewModel(fixtureTypes.ConvertAll(t => new FixtureTypeItem { FixtureType = t }));
            ViewModel.SelectedItem = ViewModel.Items.Find(i => i.FixtureType == selected);
        }

        public FixtureViewModel ViewModel { get; }
    }

    /// <summary>A list to pick from.</summary>
    public class ListViewModel<T> : BindingItem
    {
        public ListViewModel(List<T> items) { Items = items; }

        public List<T> Items { get; }

        public T SelectedItem { get; set; }
    }

    public class FixtureViewModel : ListViewModel<FixtureTypeItem>
    {
        public FixtureViewModel(List<FixtureTypeItem> items) : base(items) { }

        public FixtureInstanceItem SelectedInstanceItem { get; set; }
    }

    /// <summary>Picks a fixture slot in 3D; tells the slot and blank model picked.</summary>
    public class SlotStep3DControl : StepControl
    {
        public delegate void CloseStepHandler(bool success, int blankModelIdx, BlankModel blankModel, fmInterfaceBase.Interaction.Point cursorPos);

        public event CloseStepHandler CloseStepEvent;

        public SlotStep3DControl(fmInterfaceBase.Commands.CommandContext cc, BlankModelChooseMode mode, List<Part> exceptions, uint exceptionCount)
        {
            Context = cc;
            Mode = mode;
        }

        public fmInterfaceBase.Commands.CommandContext Context { get; }

        public BlankModelChooseMode Mode { get; }
    }

    /// <summary>Picks a fixture slot.</summary>
    public class SlotStepControl : StepControl
    {
        public delegate void CloseStepHandler(bool success, SlotStepControl control);

        public event CloseStepHandler CloseStepEvent;

        public int NewSlotIdx { get; set; } = -1;
    }

    /// <summary>The project manager: a project picked from the list or from a file.</summary>
    public class ProjectManagerStepControl : StepControl
    {
        public delegate void CloseStepHandler(bool success, ProjectItem projectItem, ProjectManagerViewModel viewModel);

        public class ProjectManagerParams
        {
            public bool UseProjectManager { get; set; }
            public bool HideManagerIfEmpty { get; set; }
            public BlankTypeDefault TypeDefault { get; set; }
            public string PreSelectedPageID { get; set; }
            public List<string> AllowedPageIDs { get; set; }
            public BlankModel ContextModel { get; set; }
        }

        public event CloseStepHandler CloseStepEvent;

        public ProjectManagerStepControl(ProjectManagerParams parameters)
        {
            Parameters = parameters;
        }

        public ProjectManagerParams Parameters { get; }

        public ProjectManagerViewModel ViewModel { get; } = new ProjectManagerViewModel();

        public ProjectItem SelectedProject => ViewModel.SelectedItem;
    }

    public class ProjectManagerViewModel : BindingItem
    {
        public string FilePath { get; set; }

        public ProjectItem SelectedItem { get; set; }
    }

    /// <summary>The blank manager: a new blank by its attributes, or the blank of a project.</summary>
    public class BlankManagerStepControl : ProjectManagerStepControl
    {
        public enum CreationMode { createNew, opened, SavedBlank, NewBlank = createNew, BlankByAttributes = createNew, BlankFromProject = opened, Blank_from_Project = opened }

        public delegate List<NestedPart> UpdateFromPartsHandler();

        public event UpdateFromPartsHandler UpdateFromParts;

        public BlankManagerStepControl(ProjectManagerParams parameters) : base(parameters) { }

        public CreationMode Creation { get; set; } = CreationMode.createNew;

        public BlankTypeItem SelectedBlankType { get; set; }

        public NewBlankViewModel BlankViewModel { get; } = new NewBlankViewModel();

        public int SelectedSlotIdx { get; set; } = -1;

        public bool UseSelectedSlotIdx { get; set; }

        /// <summary>A slot must be picked when the fixture has more than one and none is picked yet.</summary>
        public bool IsSlotSelectionNeeded(out int slotCount)
        {
            slotCount = Parameters?.ContextModel != null ? 1 : 0;
            return SelectedSlotIdx < 0 && !UseSelectedSlotIdx && slotCount != 1;
        }
    }

    public class NewBlankViewModel : BindingItem
    {
        public string NameIdentification { get; set; }
        public string ExternalID { get; set; }
        public string Charge { get; set; }
    }

    /// <summary>The part manager: a part file with its intended type, material and colour.</summary>
    public class PartManagerStepControl : StepControl
    {
        public PartManagerControl PartManControl { get; } = new PartManagerControl();

        public delegate void CloseStepHandler(bool success, PartManagerViewModel viewModel);

        public event CloseStepHandler CloseStepEvent;
    }

    /// <summary>The part manager's list of part files in the in-queue.</summary>
    public class PartManagerControl : UserControl
    {
        public List<string> PartFiles { get; } = new List<string>();

        public void AddPartsToInqueue(List<string> files) { PartFiles.AddRange(files); }
    }

    /// <summary>The sinter frame panel of the nesting step.</summary>
    public class SinterframeControl : UserControl
    {
    }

    /// <summary>The modes of the info bar of an operation.</summary>
    public static class InfoModeBarOper
    {
        public const string MODE_PARTINFO_KEY = "partInfo";
        public const string MODE_CONFIGVIEW_KEY = "configView";
    }

    public class PartManagerViewModel : BindingItem
    {
        public string PartFilePath { get; set; }
        public PartItem SelectedItem { get; set; }
        public PartTypeItem IntendedPartType { get; set; }
        public MaterialItem IntendedMaterial { get; set; }
        public ColorItem IntendedColor { get; set; }
    }
}

namespace fmHyperDentWPF.Converters
{
    /// <summary>An image file path to the image; null where there is no file.</summary>
    public class FilePath2BMPImageSourceConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string path = value as string;
            return !string.IsNullOrEmpty(path) && System.IO.File.Exists(path) ? System.Windows.Media.Imaging.BitmapFrame.Create(new Uri(System.IO.Path.GetFullPath(path))) : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) { throw new NotSupportedException(); }
    }

    /// <summary>The first image among the bound ones.</summary>
    public class MultiFilePath2BMPImageSourceConverter : System.Windows.Data.IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            foreach (object value in values)
                if (value is System.Windows.Media.ImageSource)
                    return value;
            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) { throw new NotSupportedException(); }
    }
}

namespace fmHyperDentWPF.CustomControls
{
    /// <summary>A command reference of a button to its command ("COMMAND") or its text ("TEXT").</summary>
    public class CommandRefConverter : System.Windows.Data.IValueConverter
    {
        public static CommandRefConverter Instance { get; } = new CommandRefConverter();

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((parameter as string) == "COMMAND")
                return value as System.Windows.Input.ICommand;
            if ((parameter as string) == "TEXT")
                return value?.ToString();
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) { throw new NotSupportedException(); }
    }
}

namespace fmHyperDentWPF.Calculation
{
    /// <summary>The connection of a calculation to its machine.</summary>
    public class CalculationConnect
    {
    }

    /// <summary>The page that asks the user to set up the machine; it tells the decision.</summary>
    public class MachineConnectPage : UserControl
    {
        public event EventHandler<bool> ProcessDecisionEvent;

        public MachineConnectPage(CalculationConnect calcConnect)
        {
            CalcConnect = calcConnect;
        }

        public CalculationConnect CalcConnect { get; }

        public void Destroy() { ProcessDecisionEvent = null; }
    }
}
