// Stand-in for the hyperDENT host framework (fmWPFApp), not this project's code.
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace fmWPFApp
{
    /// <summary>The main window: the program's window names its containers; loading and closing call its hooks.</summary>
    public class fmAppWindow : fmWPFBase.Window.ExtendedWindow
    {
        public fmAppWindow()
        {
            Loaded += (sender, e) => OnLoad();
            Closing += (sender, e) => CloseAllContents();
            fmInterfaceBase.Commands.CommandHandler.GetInstance().CommandStartedEvent += CommandStarted;
            fmInterfaceBase.Commands.CommandHandler.GetInstance().CommandEndedEvent += CommandEnded;
            Closed += (sender, e) =>
            {
                fmInterfaceBase.Commands.CommandHandler.GetInstance().CommandStartedEvent -= CommandStarted;
                fmInterfaceBase.Commands.CommandHandler.GetInstance().CommandEndedEvent -= CommandEnded;
                Dispose(true);
            };
        }

        public enum StartupMode { Normal, LastSession, Minimized, Hidden, ShowsNameWithSpecification }

        protected System.Windows.WindowState mLastWindowState;

        public StartupMode StartupBehavior { get; set; } = StartupMode.LastSession;

        public ContextMenu AppContextMenu { get; set; }

        public bool IsInFullscreenMode { get; private set; }

        public void SwitchFullScreen(bool fullscreen)
        {
            IsInFullscreenMode = fullscreen;
            WindowStyle = fullscreen ? System.Windows.WindowStyle.None : System.Windows.WindowStyle.SingleBorderWindow;
            WindowState = fullscreen ? System.Windows.WindowState.Maximized : mLastWindowState;
        }

        protected void InitializeUIComponent() { }

        public void ShowDeactivationMask(bool show) { IsEnabled = !show; }

        public bool IsNavigating { get; private set; }

        protected void OnNavigationChanged(bool started) { IsNavigating = started; }

        /// <summary>The licence stand-in has no licence server: the check always refuses and ends the program.</summary>
        protected void CheckLicenseExpiration()
        {
            InfoBox.CustomMessageBox.ShowMessageBox("No license found", Title, InfoBox.InformationBoxButtons.OK, InfoBox.InformationBoxIcon.Error);
            System.Windows.Application.Current?.Shutdown(Sylenix.Utils.ExitCode.EXC_LICENSE());
        }

        protected void CheckSystemPaths() { }

        protected void CheckSystemSettings() { }

        public void Destroy() { Close(); }

        public virtual void OnLoad() { }

        protected virtual void Dispose(bool disposing) { }

        protected virtual void CloseAllContents() { }

        public virtual UIElementCollection GetMainContainer() { return null; }

        public virtual UIElementCollection GetTopBarContainer() { return null; }

        public virtual System.Windows.UIElement GetViewContainer() { return null; }

        public virtual System.Windows.UIElement GetOperationContainer() { return null; }

        public virtual System.Windows.UIElement GetTopControlContainer() { return null; }

        public virtual System.Windows.UIElement GetBaseControlContainer() { return null; }

        protected virtual void CommandStarted(fmInterfaceBase.Commands.Command cmd) { }

        protected virtual void CommandEnded(fmInterfaceBase.Commands.Command cmd) { }

        protected virtual void MacroHandler_OpenModel(string file) { }

        protected virtual void MacroHandler_OpenObject(string file, string name) { }

        public virtual void OnOperationAlignmentChanged(int operAlign) { }

        protected virtual System.Collections.Generic.List<System.Windows.UIElement> OnTopElements() { return new System.Collections.Generic.List<System.Windows.UIElement>(); }

        public virtual void ShowTopControl(UserControl control, bool show) { }

        public virtual void HandleTouchManipulation(bool enableTouchManipulation) { }

        public virtual void HandleTouchControls(bool enableTouchManipulation) { }
    }
}

namespace fmWPFApp
{
    /// <summary>The program's globals of this layer: the command context the commands run in.</summary>
    public class Globals : fmWPFBase.Globals
    {
        public static new Globals GetInstance() { return fmWPFBase.Globals.GetInstance() as Globals; }

        public virtual fmInterfaceBase.Commands.CommandContext GetCommandContext()
        {
            return fmInterfaceBase.Commands.CommandHandler.GetInstance().Context;
        }
    }

    /// <summary>Where the operation panels lie.</summary>
    public static class ControlAlignment
    {
        public const System.Windows.HorizontalAlignment HORIZONTAL_LEFT = System.Windows.HorizontalAlignment.Left;
        public const System.Windows.HorizontalAlignment HORIZONTAL_RIGHT = System.Windows.HorizontalAlignment.Right;
    }
}

namespace fmWPFApp
{
    /// <summary>The context menus of the views, by ID.</summary>
    public class ContextMenuHandler
    {
        private static ContextMenuHandler sInstance;
        private readonly Dictionary<string, ContextMenu> mMenus = new Dictionary<string, ContextMenu>();

        public static ContextMenuHandler Instance => sInstance ?? (sInstance = new ContextMenuHandler());

        public ContextMenu GetContextMenuFromID(string id)
        {
            ContextMenu menu;
            return mMenus.TryGetValue(id, out menu) ? menu : null;
        }

        public ContextMenu GetMainMenu() { return GetContextMenuFromID("mainContextMenu"); }

        public void ActivateMenuKeyBindings(ContextMenu menu) { }
    }
}

namespace fmWPFApp.Controls
{
    /// <summary>Shows the properties of its selected object.</summary>
    public class DentalPropertyGrid : UserControl
    {
        public static readonly System.Windows.DependencyProperty SelectedObjectProperty =
            System.Windows.DependencyProperty.Register("SelectedObject", typeof(object), typeof(DentalPropertyGrid));

        public object SelectedObject
        {
            get { return GetValue(SelectedObjectProperty); }
            set { SetValue(SelectedObjectProperty, value); }
        }

        public static readonly System.Windows.DependencyProperty SelectedObjectHandleProperty =
            System.Windows.DependencyProperty.Register("SelectedObjectHandle", typeof(object), typeof(DentalPropertyGrid));

        /// <summary>The selected object given as a handle of the model.</summary>
        public object SelectedObjectHandle
        {
            get { return GetValue(SelectedObjectHandleProperty); }
            set { SetValue(SelectedObjectHandleProperty, value); }
        }
    }

    /// <summary>A row to choose one item of a collection.</summary>
    public class SingleChoiceControlRow : UserControl
    {
        public SingleChoiceViewModel ViewModel { get; } = new SingleChoiceViewModel();
    }

    public class SingleChoiceViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        private object mSelectedItem;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public System.Collections.ObjectModel.ObservableCollection<object> Collection { get; set; }

        public object SelectedItem
        {
            get { return mSelectedItem; }
            set { mSelectedItem = value; PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("SelectedItem")); }
        }
    }

    /// <summary>A step button of the workflow bar.</summary>
    public class WorkflowButton : System.Windows.Controls.Primitives.ToggleButton
    {
        public string ID { get; set; }
        public Sylenix.Utils.LocString Label { get; set; }
        public string Description { get; set; }
        public string ImageName { get; set; }
        public bool IsLastButton { get; set; }
        public bool IsHidden { get; set; }
        public bool IsConnection { get; set; }
        public bool IsParent { get; set; }
        public bool IsProgress { get; set; }
        public int PercentCompleted { get; private set; }

        public void UpdateProcess(Sylenix.Dental.CalculationStatus calcStatus, Sylenix.Dental.CalculationSuccess calcSuccess, int percentCompleted, bool isUserCancelled)
        {
            PercentCompleted = percentCompleted;
            Content = Label?.GetString() + (calcStatus == Sylenix.Dental.CalculationStatus.Running ? " " + percentCompleted + "%" : string.Empty);
        }
    }

    public enum NavigationTouchMode { NONE, MOVE_AND_ROTATE, ROTATE_ARROWS }

    /// <summary>A bar of mode choice buttons; ActiveModeKey is the checked one.</summary>
    public class CommandButtonToolbar : ToolBar
    {
    }

    public class ModeChoiceBar : ItemsControl
    {
        public delegate void ModeChangedHandler(string modeKey);

        public event ModeChangedHandler ModeChangedEvent;

        private string mActiveModeKey;

        public string ActiveModeKey
        {
            get { return mActiveModeKey; }
            set
            {
                if (mActiveModeKey == value)
                    return;
                mActiveModeKey = value;
                ModeChangedEvent?.Invoke(value);
            }
        }
    }

    public class NavTouchControl : UserControl
    {
    }

    public class NavSingleTouchControl : UserControl
    {
    }

    /// <summary>The wizard step buttons of the workflow ask the wizard, through these events, to go to a step and whether it may.</summary>
    public static class WizardStepButton
    {
        public delegate void WizardStepRequestHandler(fmWPFBase.Process.ProgressItem progressItem);
        public delegate bool WizardStepCanExeHandler(fmWPFBase.Process.ProgressItem progressItem);

        public static event WizardStepRequestHandler WizardStepRequestEvent;
        public static event WizardStepCanExeHandler WizardStepCanExeEvent;
    }

    /// <summary>The wizard step buttons that run a command ask the wizard through these events.</summary>
    public static class WizardStepCommandButton
    {
        public static event WizardStepButton.WizardStepRequestHandler WizardStepRequestEvent;
        public static event WizardStepButton.WizardStepCanExeHandler WizardStepCanExeEvent;
    }
}

namespace fmWPFApp.AppLogic
{
    public class UIOverlayHandler
    {
        public static UIOverlayHandler Instance { get; } = new UIOverlayHandler();

        public string OverlayID { get; private set; }

        public void InitUIOverlay(string overlayId) { OverlayID = overlayId; }
    }

    /// <summary>The splash screen shown while the program starts.</summary>
    public class Splasher
    {
        private static Splasher sInstance;
        private System.Windows.SplashScreen mSplash;

        public static Splasher GetInstance() { return sInstance ?? (sInstance = new Splasher()); }

        public void CleanUpSplash(System.Windows.Window mainWindow) { CloseSplash(); }

        public void Dispose() { CloseSplash(); }

        public void StartSplash(string imageFile, int seconds)
        {
            if (!System.IO.File.Exists(imageFile))
                return;
            mSplash = new System.Windows.SplashScreen(System.Reflection.Assembly.GetEntryAssembly(), imageFile);
            mSplash.Show(false);
        }

        public void CloseSplash()
        {
            mSplash?.Close(TimeSpan.Zero);
            mSplash = null;
        }
    }

    /// <summary>Tells the views that the user focused another blank model.</summary>
    public class AppEvents
    {
        public delegate void BlankModelChangedHandler(Sylenix.Dental.BlankModel newModel);

        private static AppEvents sInstance;
        private event BlankModelChangedHandler BlankModelChanged;

        public static AppEvents GetInstance() { return sInstance ?? (sInstance = new AppEvents()); }

        public void RegisterBlankModelChanged(BlankModelChangedHandler handler) { BlankModelChanged += handler; }

        public void DeregisterBlankModelChanged(BlankModelChangedHandler handler) { BlankModelChanged -= handler; }

        public void RaiseBlankModelChanged(Sylenix.Dental.BlankModel newModel) { BlankModelChanged?.Invoke(newModel); }

        public delegate fmInterfaceBase.OperationWindow GetOperationWindowHandler();

        /// <summary>The program hands out its open operation window.</summary>
        public event GetOperationWindowHandler GetOperationWindow;

        public bool MovePartCommandAttached { get; private set; }

        /// <summary>The move of a part runs in the operation window.</summary>
        public void AttachToMovePartCommand() { MovePartCommandAttached = true; }
    }
}

namespace fmWPFApp.Interaction.WPF
{
    public class RawKeyEventArgs : EventArgs
    {
        public RawKeyEventArgs(System.Windows.Input.Key key) { Key = key; }

        public System.Windows.Input.Key Key { get; }
    }

    /// <summary>Listens to the keys pressed in the program while it lives.</summary>
    public sealed class KeyboardListener : IDisposable
    {
        public event EventHandler<RawKeyEventArgs> KeyDown;
        public event EventHandler<RawKeyEventArgs> KeyUp;

        public KeyboardListener()
        {
            System.Windows.Input.InputManager.Current.PostProcessInput += OnPostProcessInput;
        }

        private void OnPostProcessInput(object sender, System.Windows.Input.ProcessInputEventArgs e)
        {
            System.Windows.Input.KeyEventArgs args = e.StagingItem.Input as System.Windows.Input.KeyEventArgs;
            if (args == null)
                return;
            (args.IsDown ? KeyDown : KeyUp)?.Invoke(this, new RawKeyEventArgs(args.Key));
        }

        public void Dispose()
        {
            System.Windows.Input.InputManager.Current.PostProcessInput -= OnPostProcessInput;
        }
    }

    public static class WPFConverters
    {
        /// <summary>A WPF key to its virtual key code.</summary>
        public static int ConvertKeyValue(System.Windows.Input.Key key)
        {
            return System.Windows.Input.KeyInterop.VirtualKeyFromKey(key);
        }
    }

    /// <summary>Hands the main window's key presses to whoever registered.</summary>
    public class AppNavigations
    {
        public delegate void KeyDownHandler(System.Windows.Input.KeyEventArgs e);

        public static AppNavigations Instance { get; } = new AppNavigations();

        private event KeyDownHandler KeyDown;

        public void RegisterKeyDown(KeyDownHandler handler) { KeyDown += handler; }

        public void DeregisterKeyDown(KeyDownHandler handler) { KeyDown -= handler; }
    }
}

namespace fmWPFApp.LinkItem
{
    public enum MessageTypes
    {
        Environment_BlankNotSet, Environment_CalculationAlreadyRunning, Environment_FixtureNotSet, Environment_MachineNotSet,
        Environment_NoPartSelected, Environment_NoUncalculatedPartSelected, Environment_PartLocked, Environment_SinglePartCalculationForced
    }

    /// <summary>A link in a message that leads to where the problem is fixed.</summary>
    public class LinkItem
    {
        public string ID { get; set; }
    }

    public class LinkItemManager
    {
        public static LinkItemManager Instance { get; } = new LinkItemManager();

        public List<LinkItem> GetLinkItems(MessageTypes type) { return new List<LinkItem> { new LinkItem { ID = type.ToString() } }; }

        public List<LinkItem> GetLinkItems(string id, Sylenix.Utils.LocString message) { return new List<LinkItem> { new LinkItem { ID = id } }; }
    }
}


namespace fmWPFApp
{
    public class CommandButton : System.Windows.Controls.Button
    {
        public bool UsedInToolbar { get; set; }

        public string InputGestureText { get; set; }
    }
}

namespace fmWPFApp.UserInterface
{

    /// <summary>Loads the program's loose XAML files from its UI component folder.</summary>
    public class UserInterfaceBuilder
    {
        private static UserInterfaceBuilder sInstance;

        public static UserInterfaceBuilder GetInstance() { return sInstance ?? (sInstance = new UserInterfaceBuilder()); }

        public string ComponentPath { get; set; } = string.Empty;

        public System.Windows.FrameworkElement LoadControl(string fileName)
        {
            string path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ComponentPath.Replace('\\', System.IO.Path.DirectorySeparatorChar), fileName);
            if (!System.IO.File.Exists(path))
                return null;
            using (System.IO.FileStream stream = System.IO.File.OpenRead(path))
                return System.Windows.Markup.XamlReader.Load(stream) as System.Windows.FrameworkElement;
        }

        public void LoadUserInterface(System.Windows.FrameworkElement navigationPanel = null) { }

        public string GetShortcutText(fmWPFApp.Commands.AppCommand appCmd) { return string.Empty; }
    }
}

namespace fmWPFApp.Commands
{
    public class AppCommand : System.Windows.Input.ICommand
    {
        public fmInterfaceBase.Commands.CommandEntry CmdEntry { get; }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) { return ExeCommandUtil.GetInstance()?.CommandCanBeExecuted(CmdEntry?.CmdType) ?? true; }

        public void Execute(object parameter) { }
    }

    public static class WPFCommandUtil
    {
        public static System.Windows.Input.KeyBinding AddInputBinding(fmInterfaceBase.Commands.CommandEntry cmdEntry) { return null; }
    }

    /// <summary>Decides which commands may run now; the program hands in its own through GetExeCommandUtilInstance.</summary>
    public class ExeCommandUtil
    {
        public delegate ExeCommandUtil GetExeCommandUtilInstanceHandler();

        public static event GetExeCommandUtilInstanceHandler GetExeCommandUtilInstance;

        public static ExeCommandUtil GetInstance() { return GetExeCommandUtilInstance?.Invoke(); }

        public virtual bool CommandCanBeExecuted(Type cmdType) { return true; }

        public virtual void Destroy() { }
    }
}

namespace fmWPFApp.Interaction.WPF
{
    /// <summary>Tells when the user starts and ends navigating (pressing and releasing the mouse) in a model view.</summary>
    public class WPFNavigationBinding
    {
        public delegate void NavigationChangedHandler(bool started);

        public event NavigationChangedHandler NavigationChanged;

        private readonly System.Windows.UIElement mView;

        public WPFNavigationBinding(fmInterfaceBase.Interaction.Graphics.IModelView modelView)
        {
            mView = modelView as System.Windows.UIElement;
            if (mView != null)
            {
                mView.MouseDown += OnMouseDown;
                mView.MouseUp += OnMouseUp;
            }
        }

        private void OnMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e) { NavigationChanged?.Invoke(true); }

        private void OnMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e) { NavigationChanged?.Invoke(false); }

        public void Destroy()
        {
            if (mView != null)
            {
                mView.MouseDown -= OnMouseDown;
                mView.MouseUp -= OnMouseUp;
            }
        }
    }
}

namespace fmWPFApp.Commands
{
    /// <summary>Runs macros given on the command line; LoadFile is the file a macro asked to load.</summary>
    public class MacroHandler
    {
        private static MacroHandler sInstance;

        public static MacroHandler GetInstance() { return sInstance ?? (sInstance = new MacroHandler()); }

        public string LoadFile { get; set; }

        public bool IsMacroPending { get; set; }
    }
}

namespace fmWPFApp.Window
{
    /// <summary>A WPF window as the owner of a WinForms window.</summary>
    public class Wpf32Window : System.Windows.Forms.IWin32Window
    {
        public Wpf32Window(System.Windows.Window window)
        {
            Handle = window != null ? new System.Windows.Interop.WindowInteropHelper(window).Handle : IntPtr.Zero;
        }

        public IntPtr Handle { get; }
    }
}
