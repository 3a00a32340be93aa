/*
 * Main application window: the constructor builds the view model and the model view listener,
 * registers resource assemblies (including any hdCmd*.dll beside the executable), loads the menu
 * and close bars from XAML, strips the main container and loads the application UI into it. OnLoad
 * restores stored UI settings, captures the main grid's columns by name, arranges the columns for
 * the current operation alignment, hands over to WizardStepManager and queues the environment
 * checks for when the dispatcher is idle. The first ContentRendered zooms the 3D scene to fit and
 * tells WizardStepManager that the window is ready. Dropped parts are selected, adjusted and
 * auto-nested into a blank. CloseAllContents unhooks the listeners and writes the UI settings back
 * to UserActionRecordings. mOperationAlignmentColumns must be filled by InitOperationAlignment
 * before ReactOnOperationAlignment clears and rebuilds the grid columns.
 */
using Sylenix.Dental;
using Sylenix.Graphics;
using Sylenix.Utils;
using fmHyperDent.AppLogic;
using meltaNor.AppLogic;
using meltaNor.Commands;
using meltaNor.Companion;
using meltaNor.Controls;
using meltaNor.Controls.Workflow;
using fmHyperDentWPF;
using fmHyperDentWPF.Controls;
using fmInterfaceBase.Commands;
using fmWPFApp;
using fmWPFApp.AppLogic;
using fmWPFApp.Controls;
using fmWPFApp.UserInterface;
using fmWPFBase;
using fmWPFBase.Controls.UserControls;
using fmWPFBase.Process;
using fmWPFBase.Settings;
using fmWPFBase.Utilities;
using InfoBox;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Dental = Sylenix.Dental;

namespace meltaNor
{
    /// <summary>
    /// Main Window of HyperDentLite
    /// </summary>
    public partial class meltaNorWindow : fmHyperDentWPFWindow
    {
        #region Members

        /// <summary>
        /// Flag to mark that this instance has been disposed
        /// </summary>
        private bool mHasBeenDisposed;

        /// <summary>
        /// Model View Listener object
        /// </summary>
        protected ModelViewListener mModelViewListener;

        /// <summary>
        /// UI loaded. Top elements
        /// </summary>
        private List<UIElement> mTopElements;

        /// <summary>
        /// Operation align vs columns
        /// </summary>
        private Dictionary<string, ColumnDefinition> mOperationAlignmentColumns;

        /// <summary>
        /// OnCommandUpdateTextFromType tries the big size first and falls back to the normal size
        /// when the text measured at the big size is wider than the text block.
        /// </summary>
        private const double sMessageFontSizeNormal = 14.0;
        private const double sMessageFontSizeBig    = 16.0;

        /// <summary>
        /// Command for changing the skin
        /// </summary>
        public static readonly RoutedCommand ChangeSkinCommand = new RoutedCommand("ChangeSkin", typeof(fmHyperDentWPFWindow));

        #endregion

        #region Creation

        /// <summary>
        /// the application window
        /// </summary>
        public meltaNorWindow() :
            base()
        {
            // Must run first, because the named XAML elements used below (workflowBar,
            // mainMenuBarGrid, closeMenuBarGrid) are null until it has run.
            InitializeComponent();

            // Create main viewmodel
            this.DataContext = new meltaNorViewModel();
            // Removed again in CloseAllContents; the handler shows or hides tabStepControl
            // depending on the current wizard step.
            this.workflowBar.WorkflowStepChanged += this.OnWorkflowStepChanged;

            // Create model view listener
            this.mModelViewListener = new ModelViewListener();

            InitializeUIComponent();

            // Publishes the resource assembly list to Globals before any XAML control is loaded
            // through UserInterfaceBuilder below.
            SetAssemblies();

            // The two trace entries pass fixed file, line and method text as arguments; nothing
            // runs between the begin and end entries.
            Logger logger = new Logger("fmHyperDent.fmHyperDentForm.InitializeUIComponent");

            logger.Log_Trace("Create UIToolBuilder object - begin", "fmHyperDentForm.cs", 477,
                "fmHyperDent.fmHyperDentForm.InitializeUIComponent()");

            logger.Log_Trace("Create UIToolBuilder object - end", "fmHyperDentForm.cs", 479,
                "fmHyperDent.fmHyperDentForm.InitializeUIComponent()");

            // Toolbar
            UIElement topMenubar = UserInterfaceBuilder.GetInstance().LoadControl("MainMenuBar.xaml");
            // LoadControl may return null; the menu bar grid then stays empty and no menu key
            // bindings are registered.
            if (topMenubar != null)
            {
                this.mainMenuBarGrid.Children.Add(topMenubar);

                // Register this ribbon for custom context menu key
                MenuButton menuButton = VisualUtil.FindLogicalChild<MenuButton>(topMenubar);
                // Searches the logical tree of the loaded bar for the first MenuButton; without
                // one no key bindings are set up.
                if (menuButton != null && menuButton != null)
                {
                    // Only a button that actually carries a custom context menu gets its menu key
                    // bindings activated.
                    if (menuButton.CustomContextMenu != null)
                    {
                        ContextMenuHandler.Instance.ActivateMenuKeyBindings(menuButton.CustomContextMenu);
                    }
                }
            }

            // CloseMenu
            UIElement topCloseMenubar = UserInterfaceBuilder.GetInstance().LoadControl("CloseMenuBar.xaml");
            // Same null handling as the main menu bar: a missing close bar leaves closeMenuBarGrid
            // empty without an error.
            if (topCloseMenubar != null)
            {
                this.closeMenuBarGrid.Children.Add(topCloseMenubar);
            }

            // Load app specific UI components
            LoadUserInterface();
        }

        /// <summary>
        /// Provide access to the view model control
        /// </summary>
        public meltaNorViewModel ViewModel
        {
            get
            {
                // The as-cast yields null when the DataContext has been replaced by another type,
                // so callers across this window check ViewModel for null before use.
                if (this.DataContext != null)
                {
                    return this.DataContext as meltaNorViewModel;
                }

                return null;
            }
        }

        /// <summary>
        /// the window is loaded and we can count on the window handle
        /// </summary>
        public override void OnLoad()
        {
            // Base implementation
            base.OnLoad();

            // Trace current command
            if (CommandContext.CommandInfoText != null)
            {
                // Unsubscribed in Dispose; the handler writes the active command's text into
                // MessageTextBlock and picks its font size.
                CommandContext.CommandInfoText.UpdateTextFromType += this.OnCommandUpdateTextFromType;
            }

            // Any exception from restoring recordings, loading the listener or preparing the first
            // wizard step ends up in one error message box. Loading then continues, and the idle
            // environment check below is still queued.
            try
            {
                // Init the user interface recordings. 
                InitUserActionRecordings();

                // Register handlers for model view
                if (mModelViewListener != null)
                {
                    // Attached before the listener's OnLoad, so navigation changes raised during
                    // that call already reach the base handler; CloseAllContents detaches it
                    // again.
                    mModelViewListener.NavigationChanged += base.OnNavigationChanged;

                    mModelViewListener.OnLoad();
                }

                // Prepare the first step
                WizardStepManager.Instance?.OnMainWindowLoad(this);

                // Init the final user interface recordings (Windowplacement and Content)
                InitFinalUserActionRecordings();
            }
            catch (System.Exception excpt)
            {
                // Localized title with "Error" as the fallback text; the body is the raw exception
                // message.
                LocString errorString = new LocString("Msg_Title_Error", "Error");

                CustomMessageBox.ShowMessageBox(excpt.Message, errorString.GetString(), InfoBox.InformationBoxButtons.OK,
                    InfoBox.InformationBoxIcon.Error);
            }

            // We are ready for starting the idle processing / light weight render
            this.Dispatcher.BeginInvoke(
                new System.Action(() => { CheckEnvironment(); }),
                System.Windows.Threading.DispatcherPriority.ContextIdle, null);
        }

        /// <summary>
        /// The window handle exists at this point; the ContentRendered handler attached here
        /// detaches itself after the first render.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // Handler only for hiding loading panel
            this.ContentRendered += this.OnContentRendered;
        }

        /// <summary>
        /// Unsubscribes first, so the zoom and the ready notification run only for the first
        /// rendered frame and not on later renders.
        /// </summary>
        private void OnContentRendered(object sender, EventArgs e)
        {
            this.ContentRendered -= this.OnContentRendered;

            if((this.ModelView != null) && (this.ModelView.Controller != null))
            {
                // The as-cast gives null for scenes that are not ModelScene3d; the zoom is then
                // skipped, but the ready notification below is still sent.
                ModelScene3d scene = this.ModelView.Controller.Scene as ModelScene3d;
                if (scene != null)
                {
                    scene.ZoomAllImmediate();

                    // Workaround --> Zoom has (sometimes) no impact on rendering!
                    WindowUtil.WaitForRendering();
                }
            }

            // Runs whether or not a model view or scene existed, so WizardStepManager is told the
            // window is ready in every case.
            WizardStepManager.Instance.OnMainWindowReady(this);
        }

        /// <summary>
        /// Check the environment (Trial, System Settings and Database and File paths)
        /// </summary>
        private void CheckEnvironment()
        {
            // Check the license
            base.CheckLicenseExpiration();

            // Check system paths
            base.CheckSystemPaths();

            // Check default system settings
            base.CheckSystemSettings();
        }

        /// <summary>
        /// Disposer method
        /// </summary>
        public void Dispose()
        {
            // Standard dispose pattern: managed cleanup through Dispose(true), then the finalizer
            // is suppressed because cleanup has already happened.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose the control
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The base class is disposed on every call, including repeated ones; only this class's
            // own cleanup below is guarded by the flag.
            base.Dispose(disposing);

            // Second and later calls stop here, so events are not unsubscribed twice and
            // ViewModel.OnClosing runs at most once.
            if (this.mHasBeenDisposed)
            {
                return;
            }

            // Managed cleanup runs only when called with true; the flag is set either way.
            if (disposing)
            {
                // The ContentRendered handler may still be attached if the window is disposed
                // before its first render.
                this.ContentRendered -= this.OnContentRendered;

                // Release trace current command
                if (CommandContext.CommandInfoText != null)
                {
                    CommandContext.CommandInfoText.UpdateTextFromType -= this.OnCommandUpdateTextFromType;
                }

                // Dispose view model
                if(this.ViewModel != null)
                {
                    // Lets the view model release its own resources; it is skipped when the
                    // DataContext is not a meltaNorViewModel.
                    this.ViewModel.OnClosing();
                }
            }

            // Flag for marking the object has been disposed
            this.mHasBeenDisposed = true;
        }

        /// <summary>
        /// Gets the main container of the application
        /// </summary>
        /// <returns></returns>
        public override UIElementCollection GetMainContainer()
        {
            // Returns the live children collection of appWindowGrid, so adding or removing through
            // it changes the layout directly; LoadUserInterface depends on this.
            return this.appWindowGrid.Children;
        }

        /// <summary>
        /// Get the top bar container
        /// </summary>
        /// <returns></returns>
        public override UIElementCollection GetTopBarContainer()
        {
            // The same grid that the constructor fills with the loaded main menu bar.
            return this.mainMenuBarGrid.Children;
        }

        /// <summary>
        /// Gt the view container
        /// </summary>
        /// <returns></returns>
        public override UIElement GetViewContainer()
        {
            // viewsGrid is kept whenever LoadUserInterface and OnTopElements filter the main
            // container.
            return this.viewsGrid;
        }

        /// <summary>
        /// Gt the operation container
        /// </summary>
        /// <returns></returns>
        public override UIElement GetOperationContainer()
        {
            // operationBaseGrid is moved between grid column 0 and column 2 by
            // ReactOnOperationAlignment.
            return this.operationBaseGrid;
        }

        /// <summary>
        /// Gt the top control container
        /// </summary>
        /// <returns></returns>
        public override UIElement GetTopControlContainer()
        {
            // ShowTopControl adds controls to and removes them from this grid.
            return this.topWindowGrid;
        }

        /// <summary>
        /// Gt the base control container
        /// </summary>
        /// <returns></returns>
        public override UIElement GetBaseControlContainer()
        {
            // MacroHandler_OpenModel casts this to FrameworkElement to host the ProcessPanel while
            // a file opens.
            return this.baseWindowGrid;
        }

        /// <summary>
        /// Command was started notification
        /// </summary>
        /// <param name="cmd">command</param>
        protected override void CommandStarted(Command cmd)
        {
            if (cmd != null)
            {
                // If DirectExec, no further action will be taken
                if (cmd.DirectExec)
                {
                }
            }
        }

        /// <summary>
        /// Command was ended notification
        /// </summary>
        /// <param name="cmd">command</param>
        protected override void CommandEnded(Command cmd)
        {
            // Idle processing is triggered only once no command remains active, so nested or
            // chained commands do not trigger it early.
            if (CommandHandler.GetInstance() != null && CommandHandler.GetInstance().CurrentCommand == null)
            {
                this.Model.IdleProcessing();
            }
        }

        /// <summary>
        /// A model file shall be opened
        /// </summary>
        /// <param name="file">file name</param>
        protected override void MacroHandler_OpenModel(string file)
        {
            // The using block disposes the process panel when the block ends, even if OpenModel
            // throws.
            using (new ProcessPanel(this.GetBaseControlContainer() as FrameworkElement))
            {
                // Uses base implementation, but changes to checkup step
                if (this.OpenModel(file))
                {
                    // Update the UI
                    WizardStepManager.Instance.SetToWizardStep(WizardStep_CheckUp.ID);
                }
            }
        }

        /// <summary>
        /// Opens an object file and add it to queue
        /// </summary>
        /// <param name="file">file name</param>
        protected override void MacroHandler_OpenObject(string file, string name)
        {
            // Update UI
            WizardStepManager.Instance.SetToWizardStep(WizardStep_LoadParts.ID);
            // After the switch to the part load step, the current command is expected to be
            // StepCmd_PartLoad; for any other command the as-cast gives null.
            StepCmd_PartLoad cmdStep = CommandHandler.GetInstance()?.CurrentCommand as StepCmd_PartLoad;

            // If there is no matching command or no part manager, the file is ignored without any
            // message.
            PartManagerControl partMan = cmdStep?.PartLoadControl.PartManControl;
            if (partMan == null)
            {
                return;
            }

            // The single file is wrapped in a list because AddPartsToInqueue takes a list of
            // files.
            List<string> parts = new List<string>() { file };
            partMan.AddPartsToInqueue(parts);
        }

        /// <summary>
        /// Operation align was changed -> React on the fly
        /// </summary>
        /// <param name="operAlign">index</param>
        public override void OnOperationAlignmentChanged(int operAlign)
        {
            // The new alignment is read from Globals inside ReactOnOperationAlignment, not from
            // operAlign.
            this.ReactOnOperationAlignment();
        }

        /// <summary>
        /// Clears the main container except for viewsGrid and tabStepControl, then lets
        /// UserInterfaceBuilder load the application UI and applies the touch control visibility.
        /// </summary>
        private void LoadUserInterface()
        {
            if(this.GetMainContainer() != null)
            {
                // Create list
                List<UIElement> addedElements = new List<UIElement>();

                // Collect necessary added elements
                foreach (UIElement element in this.GetMainContainer())
                {
                    // Elements are only collected in this loop; removing them while enumerating
                    // the same UIElementCollection would invalidate the enumerator.
                    if ((element != null) && (element != viewsGrid) && (element != this.tabStepControl))
                    {
                        addedElements.Add(element);
                    }
                }

                // Remove
                foreach (UIElement element in addedElements)
                {
                    if (element != null)
                    {
                        // Removes each element from the live appWindowGrid children through
                        // GetMainContainer.
                        this.GetMainContainer().Remove(element);
                    }
                }
            }

            // Load application specific UI elements
            UserInterfaceBuilder.GetInstance().LoadUserInterface(new NavigationPanel());

            // Handle main UI Properties
            this.HandleMainUIProperties();
        }

        /// <summary>
        /// Create and return the top elements to be placed before the appWindow, but after the window decorator
        /// </summary>
        /// <returns></returns>
        protected override List<UIElement> OnTopElements()
        {
            // Lazy cache: the first call takes a snapshot of appWindowGrid's children except
            // viewsGrid. Later calls return the same list even if the children have changed since.
            if (this.mTopElements == null)
            {
                this.mTopElements = new List<UIElement>();

                if (appWindowGrid != null)
                {
                    foreach (UIElement element in appWindowGrid.Children)
                    {
                        if ((element != null) && (element != viewsGrid))
                        {
                            this.mTopElements.Add(element);
                        }
                    }
                }
            }

            return this.mTopElements;
        }

        /// <summary>
        /// Init the operation alignment
        /// </summary>
        private void InitOperationAlignment()
        {
            // Recreated on every call and keyed by each column's Name. Two columns with the same
            // name make Dictionary.Add throw an ArgumentException.
            this.mOperationAlignmentColumns = new Dictionary<string, ColumnDefinition>();

            // Without the grid the dictionary stays empty, so every later lookup returns null.
            if (this.mainWindowGrid == null)
            {
                return;
            }

            // Create columns
            foreach (ColumnDefinition columnDefinition in this.mainWindowGrid.ColumnDefinitions)
            {
                if (columnDefinition != null)
                {
                    this.mOperationAlignmentColumns.Add(columnDefinition.Name, columnDefinition);
                }
            }
        }

        /// <summary>
        /// Get the operation alignment column with the given id
        /// </summary>
        /// <param name="identifier">id</param>
        /// <returns></returns>
        private ColumnDefinition GetOperationAlignmentColumn(string identifier)
        {
            // Null until InitOperationAlignment has run.
            if (this.mOperationAlignmentColumns == null)
            {
                return null;
            }

            ColumnDefinition columnDefinition;
            // An unknown identifier yields null instead of throwing.
            if (!this.mOperationAlignmentColumns.TryGetValue(identifier, out columnDefinition))
            {
                return null;
            }

            return columnDefinition;
        }

        /// <summary>
        /// React on the operation alignment change
        /// </summary>
        private void ReactOnOperationAlignment()
        {
            if (this.mainWindowGrid == null)
            {
                return;
            }

            // Only Left and Right rebuild the columns below; the ribbon tab docking and the
            // expander button are updated for every alignment.
            HorizontalAlignment operAlign = Globals.GetInstance().OperationAlignment;

            // Looked up by name in the grid's logical tree; each control that is not found is
            // skipped when alignments are set.
            Border viewMenuBar              = VisualUtil.FindLogicalChild<Border>(this.mainWindowGrid, "viewMenuBar");
            NavTouchControl navTouchControl = VisualUtil.FindLogicalChild<NavTouchControl>(this.mainWindowGrid, "navTouchControl");
            NavSingleTouchControl navSingleTouchControl = VisualUtil.FindLogicalChild<NavSingleTouchControl>(this.mainWindowGrid, "navSingleTouchControl");

            // Without a view model the expanded column variants are used.
            bool controlBarExpanded = this.ViewModel != null ? this.ViewModel.ControlBarExpanded : true;

            // Clearing frees the ColumnDefinition objects so they can be added again in a new
            // order. Because the grid no longer holds them after this, InitOperationAlignment must
            // have captured them before the first call.
            this.mainWindowGrid.ColumnDefinitions.Clear();

            // Recreate columns
            ColumnDefinition modelViewColumn    = this.GetOperationAlignmentColumn("modelView");
            // The names must match the column names in the XAML layout; a missing name gives null
            // here.
            ColumnDefinition operExpColumn      = this.GetOperationAlignmentColumn("operationExpanded");
            ColumnDefinition operCollColumn     = this.GetOperationAlignmentColumn("operationCollapsed");
            ColumnDefinition splitterExpColumn  = this.GetOperationAlignmentColumn("gridSplitterExpanded");
            ColumnDefinition splitterCollColumn = this.GetOperationAlignmentColumn("gridSplitterCollapsed");

            // Operation alignment left ?
            if (operAlign == HorizontalAlignment.Left)
            {
                // Example: Left and expanded gives the columns operationExpanded,
                // gridSplitterExpanded, modelView. The operation panel goes to column 0, the
                // splitter to 1 and the model view to 2.
                this.mainWindowGrid.ColumnDefinitions.Add(controlBarExpanded ? operExpColumn : operCollColumn);
                this.mainWindowGrid.ColumnDefinitions.Add(controlBarExpanded ? splitterExpColumn : splitterCollColumn);
                this.mainWindowGrid.ColumnDefinitions.Add(modelViewColumn);

                Grid.SetColumn(this.operationBaseGrid , 0);
                Grid.SetColumn(this.viewsSplitter     , 1);
                Grid.SetColumn(this.appWindowGrid     , 2);
                // The expander thumb shares the model view column and is aligned to the edge next
                // to the operation panel.
                Grid.SetColumn(this.operationExpanderThumb, 2);

                // The step tabs sit on the same side as the operation panel; the margin of -10
                // pulls them over the panel edge.
                this.tabStepControl.HorizontalAlignment = HorizontalAlignment.Left;
                this.tabStepControl.Margin = new Thickness(-10, 64, 0, 0);

                // The workflow bar, the view menu and the touch navigation controls move to the
                // side away from the operation panel.
                this.workflowBar.HorizontalAlignment = HorizontalAlignment.Right;

                if (this.operationExpanderThumb != null)
                {
                    this.operationExpanderThumb.HorizontalAlignment = HorizontalAlignment.Left;
                }

                if (viewMenuBar != null)
                {
                    viewMenuBar.HorizontalAlignment = HorizontalAlignment.Right;
                }

                if (navTouchControl != null)
                {
                    navTouchControl.HorizontalAlignment = HorizontalAlignment.Right;
                }

                if (navSingleTouchControl != null)
                {
                    navSingleTouchControl.HorizontalAlignment = HorizontalAlignment.Right;
                }
            }
            else
            if (operAlign == HorizontalAlignment.Right)
            {
                // Mirror of the Left case: model view in column 0, splitter in 1, operation panel
                // in 2.
                this.mainWindowGrid.ColumnDefinitions.Add(modelViewColumn);
                this.mainWindowGrid.ColumnDefinitions.Add(controlBarExpanded ? splitterExpColumn : splitterCollColumn);
                this.mainWindowGrid.ColumnDefinitions.Add(controlBarExpanded ? operExpColumn : operCollColumn);

                Grid.SetColumn(this.appWindowGrid     , 0);
                Grid.SetColumn(this.operationExpanderThumb, 0);
                Grid.SetColumn(this.viewsSplitter     , 1);
                Grid.SetColumn(this.operationBaseGrid , 2);

                this.tabStepControl.HorizontalAlignment = HorizontalAlignment.Right;
                this.tabStepControl.Margin = new Thickness(0, 64, -10, 0);

                this.workflowBar.HorizontalAlignment = HorizontalAlignment.Left;

                if (this.operationExpanderThumb != null)
                {
                    this.operationExpanderThumb.HorizontalAlignment = HorizontalAlignment.Right;
                }

                if (viewMenuBar != null)
                {
                    viewMenuBar.HorizontalAlignment = HorizontalAlignment.Left;
                }

                if (navTouchControl != null)
                {
                    navTouchControl.HorizontalAlignment = HorizontalAlignment.Left;
                }

                if (navSingleTouchControl != null)
                {
                    navSingleTouchControl.HorizontalAlignment = HorizontalAlignment.Left;
                }
            }

            // Translate ribbon tabs
            this.tabStepControl.TabDock = (operAlign == HorizontalAlignment.Left) ? Dock.Right : Dock.Left;

            // The tooltip and the arrow direction of the expander button follow the current
            // expanded state and alignment.
            if((this.operationExpanderThumb != null) && (this.operationExpanderButton != null))
            {
                this.operationExpanderButton.ToolTip = controlBarExpanded ? 
                    MultiLanguageUtil.TranslateStringID("Compact_OperPanel_Collapse", "Collapse operational panel") : 
                    MultiLanguageUtil.TranslateStringID("Compact_OperPanel_Expand", "Expand operational panel");

                // && binds tighter than ||, so the button is rotated 180 degrees when expanded
                // with Left alignment or collapsed with Right alignment. Example: collapsed with
                // Left keeps Transform.Identity.
                if((controlBarExpanded) && operAlign == HorizontalAlignment.Left || !controlBarExpanded && operAlign == HorizontalAlignment.Right)
                {
                    RotateTransform rotTransform = new RotateTransform(180);
                    this.operationExpanderButton.LayoutTransform = rotTransform;
                }
                else
                {
                    this.operationExpanderButton.LayoutTransform = Transform.Identity;
                }
            }
        }

        /// <summary>
        /// Handle the expander button is clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnControlBarExpanderClick(object sender, RoutedEventArgs e)
        {
            // The expanded flag decides which column variants are used, so the columns must be
            // rebuilt after the toggle.
            if(this.ViewModel != null)
            {
                this.ViewModel.ToggleControlBarExpander();
            }

            // React on the operational alignment change
            ReactOnOperationAlignment();
        }

        /// <summary>
        /// Sets the valid assemblies with resources
        /// </summary>
        private void SetAssemblies()
        {
            // Base set: this assembly plus the assemblies that define the window and form base
            // types.
            List<Assembly> assemblies = new List<Assembly>()
            {
                Assembly.GetExecutingAssembly(),
                Assembly.GetAssembly(typeof(fmHyperDentWPFWindow)),
                Assembly.GetAssembly(typeof(fmAppWindow)),
                Assembly.GetAssembly(typeof(fmHyperDent.fmHyperDentForm)),
                Assembly.GetAssembly(typeof(fmInterfaceBase.fmInterfaceBaseForm))
            };

            // An I/O or load failure stops the scan; assemblies found before it are kept, the
            // error is shown, and the list is still published below.
            try
            {
                // Only the top level of the application base directory is searched, for files
                // matching hdCmd*.dll; LoadFile loads each one by its full path.
                string[] fileArray = System.IO.Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "hdCmd*.dll");
                if (fileArray != null)
                {
                    foreach (string filename in fileArray)
                    {
                        if (!string.IsNullOrEmpty(filename))
                        {
                            Assembly assembly = Assembly.LoadFile(filename);
                            if (assembly != null)
                            {
                                assemblies.Add(assembly);
                            }
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                LocString errorString = new LocString("Msg_Title_Error", "Error");

                CustomMessageBox.ShowMessageBox(e.Message, errorString.GetString(), InfoBox.InformationBoxButtons.OK,
                    InfoBox.InformationBoxIcon.Error);
            }

            // Replaces the global list, including in the failure case.
            Globals.GetInstance().ProjectAssemblies = assemblies;
        }

        /// <summary>
        /// Objects were dropped
        /// </summary>
        /// <param name="nparts">multiple dropped objects</param>
        public override void ObjectsDropped(List<NestedPart> nparts)
        {
            // Nothing happens without parts or without a model view controller to select and
            // render them.
            if ((nparts == null) || (nparts.Count == 0) || (this.ModelView == null) || (this.ModelView.Controller == null))
            {
                return;
            }

            // Perform sub step
            if (nparts.Count == 1)
            {
                // A single part goes through ObjectDropped with changeTypeRequired false, which
                // nests it into its own model.
                ObjectDropped(nparts[0], false);
            }
            else
            {
                // Nest them into blank
                List<object> objectsToSelect = new List<object>();
                foreach (NestedPart npart in nparts)
                {
                    // Each part is selected, placed from the model's position and auto-adjusted
                    // before nesting; null entries are skipped and never selected.
                    if (npart != null)
                    {
                        objectsToSelect.Add(npart);
                        ModelView.Controller.SelectObject(npart);

                        // Set position from model
                        npart.SetPositionFromModel(this.Model);

                        // Auto adjust
                        Dental.hyperDENT.AutoAdjust(npart, this.Model);
                    }
                }

                // Do command
                if (CommandHandler.GetInstance() != null)
                {
                    // Select objects
                    ModelView.Controller.SelectObjects(objectsToSelect);

                    // Get blank
                    List<Dental.BlankModel> blanks = Globals.GetInstance().GetCommandContext().GetBlankModelsFromParts(nparts);
                    // All parts are nested into the first blank found for them; with no blank the
                    // nester gets null.
                    Dental.BlankModel blank = (blanks != null) && blanks.Count > 0 ? blanks[0] : null;

                    // Auto nest
                    AutoNester.NestPartsInBlank(blank, nparts, Dental.NestingLocation.LocationMax, true, true);
                }

                // Select all objects
                ModelView.Controller.SelectObjects(objectsToSelect);

                // Zoom out - Redraw
                this.ModelView.Controller.Scene.ZoomOut();
            }
        }

        /// <summary>
        /// A single object was dropped
        /// </summary>
        /// <param name="npart">object</param>
        /// <param name="changeTypeRequired">type required flag</param>
        public override void ObjectDropped(NestedPart npart, bool changeTypeRequired)
        {
            // Check parameter
            if ((npart == null) || (this.ModelView == null) || (this.ModelView.Controller == null))
            {
                return;
            }
            
            // Perform sub step
            this.ModelView.Controller.SelectObject(npart);

            // Perform nesting
            Dental.hyperDENT.AutoAdjust(npart, this.Model);

            // Do command
            if (CommandHandler.GetInstance() != null)
            {
                // Nests the part into its own Model rather than looking up a blank, as the
                // multi-part path does.
                AutoNester.NestPartsInBlank(npart.Model, new List<NestedPart>() { npart }, Dental.NestingLocation.LocationMax, true, true);
            }

            // Zoom out - Redraw
            if (WizardStep.ContentWasLoaded)
            {
                // The zoom is skipped until wizard content has been loaded.
                this.ModelView.Controller.Scene.ZoomOut();
            }
        }

        /// <summary>
        /// Closes all contents
        /// </summary>
        protected override void CloseAllContents()
        {
            // Base implementation
            base.CloseAllContents();

            // Cleanup Model View
            if (this.mModelViewListener != null)
            {
                // Detaches the handler attached in OnLoad, then destroys the listener.
                this.mModelViewListener.NavigationChanged -= this.OnNavigationChanged;

                this.mModelViewListener.Destroy();
            }
            // Pairs with the subscription in the constructor.
            this.workflowBar.WorkflowStepChanged -= this.OnWorkflowStepChanged;

            // Release user interface recorder
            this.ReleaseUserActionRecordings();
        }

        /// <summary>
        /// Initialize the user action recorder for storing some informations about the user interface
        /// </summary>
        private void InitUserActionRecordings()
        {

            // Only in this startup mode is the stored fullscreen flag applied; with no stored
            // value it defaults to fullscreen.
            if (StartupBehavior == StartupMode.ShowsNameWithSpecification)
            {
                bool isInFullscreenMode = UserActionRecordings.GetAsBool("IsInFullscreenMode", true);
                SwitchFullScreen(isInFullscreenMode);
            }

            if(this.ViewModel != null)
            {
                // Stored values fall back to the view model's current values when nothing has been
                // recorded.
                this.ViewModel.ControlBarSize = UserActionRecordings.GetAsFloating("ControlBarSize", this.ViewModel.ControlBarSize);
                this.ViewModel.ControlBarExpanded = UserActionRecordings.GetAsBool("ControlBarExpanded", this.ViewModel.ControlBarExpanded);
            }

            // The order matters: the columns are captured first, then arranged using the
            // ControlBarExpanded value restored above.
            this.InitOperationAlignment();
            this.ReactOnOperationAlignment();
        }

        /// <summary>
        /// Initializes the final user action recorder for storing some informations about the user interface
        /// </summary>
        private void InitFinalUserActionRecordings()
        {
            // The window placement is restored only for a non-fullscreen start in this startup
            // mode, and mLastWindowState keeps the resulting state.
            if (StartupBehavior == StartupMode.ShowsNameWithSpecification)
            {
                bool isInFullscreenMode = UserActionRecordings.GetAsBool("IsInFullscreenMode", true);
                if(!isInFullscreenMode)
                {
                    UserActionRecordings.InitWindowPlacement("HyperDentLiteWindow", this);
                    mLastWindowState = this.WindowState;
                }
            }
        }

        /// <summary>
        /// Releases the user action recorder for storing some informations about the user interface
        /// </summary>
        private void ReleaseUserActionRecordings()
        {
            // The placement is stored only when not in fullscreen, under the same key used by
            // InitFinalUserActionRecordings.
            if(!this.IsInFullscreenMode)
            {
                UserActionRecordings.ReleaseWindowPlacement("HyperDentLiteWindow", this);
            }

            UserActionRecordings.SetFromBool("IsInFullscreenMode", IsInFullscreenMode);

            if (this.ViewModel != null)
            {
                // Stores the size from GetUserControlBarSize rather than the ControlBarSize
                // property that InitUserActionRecordings restores into.
                UserActionRecordings.SetFromFloating("ControlBarSize", this.ViewModel.GetUserControlBarSize(), 2);
                UserActionRecordings.SetFromBool("ControlBarExpanded", this.ViewModel.ControlBarExpanded);
            }
        }

        /// <summary>
        /// Adds or removes a control element from the top
        /// </summary>
        /// <param name="control">user control</param>
        /// <param name="show">true, if control is shown / false otherwise</param>
        public override void ShowTopControl(UserControl control, bool show)
        {
            // Without topWindowGrid nothing is added or removed, but the tab visibility below is
            // still recomputed.
            if(this.topWindowGrid != null)
            {
                if (show)
                {
                    this.topWindowGrid.Children.Add(control);
                }
                else
                {
                    this.topWindowGrid.Children.Remove(control);
                }
            }

            // The handler ignores its arguments and reads the current wizard step, so calling it
            // here simply refreshes tabStepControl visibility.
            OnWorkflowStepChanged(this.workflowBar, this.workflowBar?.ActiveElement);
        }

        /// <summary>
        /// Set the handler for the manipulation validation for the ribbon application button menu
        /// </summary>
        /// <param name="enableTouchManipulation">true, if enabled / false otherwise</param>
        public override void HandleTouchManipulation(bool enableTouchManipulation)
        {
            // Forwarded to the view model; nothing happens when there is none.
            this.ViewModel?.HandleTouchManipulation(enableTouchManipulation);
        }

        /// <summary>
        /// Toggles the support for touch navigation control
        /// </summary>
        /// <param name="enableTouchManipulation">true, if enabled / false otherwise</param>
        public override void HandleTouchControls(bool enableTouchManipulation)
        {
            // A missing setting gives mode 0; the unboxing cast requires a stored int.
            object navType          = Sylenix.AppBase.Application.Instance?.AppSettings?.GetValue("navigationModeTouchControl");
            int navigationMode      = navType != null ? (int) navType : 0;

            // Searches from the whole window, whereas HandleMainUIProperties searches only
            // mainWindowGrid.
            NavSingleTouchControl singleTouchControl = VisualUtil.FindLogicalChild<NavSingleTouchControl>(this, "navSingleTouchControl");
            if(singleTouchControl != null)
            {
                if(enableTouchManipulation)
                {
                    // At most one of the two touch controls is visible, chosen by the navigation
                    // mode; turning manipulation off hides both.
                    singleTouchControl.Visibility = (navigationMode == (int)NavigationTouchMode.ROTATE_ARROWS) ? Visibility.Visible : Visibility.Collapsed;
                }
                else
                {
                    singleTouchControl.Visibility = Visibility.Collapsed;
                }
            }

            NavTouchControl touchControl = VisualUtil.FindLogicalChild<NavTouchControl>(this, "navTouchControl");
            if (touchControl != null)
            {
                if (enableTouchManipulation)
                {
                    touchControl.Visibility = (navigationMode == (int)NavigationTouchMode.MOVE_AND_ROTATE) ? Visibility.Visible : Visibility.Collapsed;
                }
                else
                {
                    touchControl.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// A workflow step has changed
        /// </summary>
        /// <param name="sender">sender - WorkflowBar</param>
        /// <param name="active">active workflow button</param>
        private void OnWorkflowStepChanged(object sender, WorkflowButton active)
        {
            if(this.tabStepControl != null)
            {
                bool notShownInSteps = false;

                // Without a manager or a current step the tabs stay visible.
                if (WizardStepManager.Instance != null && WizardStepManager.Instance.WizardStep_Current != null)
                {
                    string stepID = WizardStepManager.Instance.WizardStep_Current.StepID;
                    // The three prepare steps hide the step tabs; every other step shows them.
                    if (stepID == WizardStep_Prepare.ID || stepID == WizardStep_PreparePart.ID || stepID == WizardStep_PrepareCollection.ID)
                    {
                        notShownInSteps = true;
                    }
                }

                this.tabStepControl.Visibility = (notShownInSteps) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        /// <summary>
        /// Handle the command update text from type event (e.g. to show the active command)
        /// </summary>
        /// <param name="infoText"></param>
        /// <param name="messageType"></param>
        private void OnCommandUpdateTextFromType(string infoText, fmInterfaceBase.Commands.CommandMessage.MessageTypeEnum messageType)
        {
            // Example: text that measures 300 wide at size 16 in a block whose ActualWidth is 250
            // falls back to size 14; at 200 wide it stays 16. ActualWidth is the width from the
            // last layout pass.
            if(this.MessageTextBlock != null)
            {
                this.MessageTextBlock.Text = infoText;
                this.MessageTextBlock.FontSize = sMessageFontSizeBig;

                Size measureSize = TextBlockUtils.MeasureString(this.MessageTextBlock);

                double maxWidth = measureSize.Width;
                double actWidth = this.MessageTextBlock.ActualWidth;

                this.MessageTextBlock.FontSize = maxWidth > actWidth ? sMessageFontSizeNormal : sMessageFontSizeBig;
            }
        }

        /// <summary>
        /// Disables the whole operation grid while an edit operation runs and enables it again when
        /// called with false.
        /// </summary>
        public void HandleEditOperation(bool editOperationStarted)
        {
            if(this.operationGrid != null)
            {
                this.operationGrid.IsEnabled = !editOperationStarted;
            }
        }

        private void HandleMainUIProperties()
        {
            // Reads the settings from AppGlobals rather than the AppSettings used by
            // HandleTouchControls; the bool cast requires a stored bool value.
            Sylenix.Dental.AppGlobals appGlobals = Sylenix.Dental.AppGlobals.Instance();
            if(appGlobals != null)
            {
                bool enableTouchManipulation    = (bool) appGlobals.GetValue("enableTouchManipulation");
                object navType                  = appGlobals.GetValue("navigationModeTouchControl");
                int navigationMode              = navType != null ? (int) navType : 0;

                NavTouchControl touchControl    = VisualUtil.FindLogicalChild<NavTouchControl>(this.mainWindowGrid, "navTouchControl");
                NavSingleTouchControl singleTouchControl = VisualUtil.FindLogicalChild<NavSingleTouchControl>(this.mainWindowGrid, "navSingleTouchControl");

                // Same visibility rule as HandleTouchControls: a control is visible only when
                // manipulation is enabled and the mode matches.
                if (touchControl != null)
                {
                    if (enableTouchManipulation)
                    {
                        touchControl.Visibility = (navigationMode == (int)NavigationTouchMode.MOVE_AND_ROTATE) ? Visibility.Visible : Visibility.Collapsed;
                    }
                    else
                    {
                        touchControl.Visibility = Visibility.Collapsed;
                    }
                }

                if (singleTouchControl != null)
                {
                    if (enableTouchManipulation)
                    {
                        singleTouchControl.Visibility = (navigationMode == (int)NavigationTouchMode.ROTATE_ARROWS) ? Visibility.Visible : Visibility.Collapsed;
                    }
                    else
                    {
                        singleTouchControl.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }
        #endregion
    }
}
