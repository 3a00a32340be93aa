/*
 * Builds and runs the main application window: the constructor sets up the view model, a
 * model-view listener, the registered project assemblies and the menus and overlay controls, and
 * OnLoad then restores saved user settings, lays out the grid columns and hands the window to the
 * wizard. Command start and end events drive a stack of graphical info panels, so the panel for
 * the innermost running command is shown and the previous one comes back when it ends. Grid
 * columns are captured once by name and re-added on each alignment or control-bar change, so the
 * operation panel can sit left or right of the 3D view. CloseAllContents and Dispose undo the
 * event subscriptions and save the user settings.
 */
using System;
using System.Windows;
using Point = System.Windows.Point;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using Microsoft.Win32;

using Sylenix.AppBase;
using Sylenix.Dental;
using Sylenix.Graphics;
using Sylenix.Geo;
using Sylenix.Utils;

using fmWPFBase;
using fmWPFBase.Utilities;
using fmWPFBase.Controls;
using fmWPFBase.Controls.UserControls;
using fmWPFBase.Settings;
using fmWPFBase.Process;

using fmWPFApp;
using fmWPFApp.AppLogic;
using fmWPFApp.Commands;
using fmWPFApp.Interaction;
using fmWPFApp.Interaction.WPF;
using fmWPFApp.Controls;
using fmWPFApp.UserInterface;

using fmInterfaceBase;
using fmInterfaceBase.Commands;
using fmInterfaceBase.Interaction;

using fmHyperDent.AppLogic;

using fmHyperDentWPF;
using fmHyperDentWPF.AppLogic;
using fmHyperDentWPF.Controls;
using fmHyperDentWPF.Operation;

using dorvaVia.AppLogic;
using dorvaVia.Controls;
using dorvaVia.Controls.Workflow;
using dorvaVia.Commands;
using dorvaVia.Companion;

using InfoBox;

namespace dorvaVia {
	/// <summary>
	/// Interaction logic for dorvaViaWindow.xaml
	/// </summary>
	public partial class dorvaViaWindow : fmHyperDentWPFWindow {
		#region Fields

		/// <summary>
		/// Makes the teardown in Dispose(bool) run only once; base.Dispose is called before this
		/// flag is checked, so the base class runs on every call.
		/// </summary>
		private bool mHasBeenDisposed = false;
		/// <summary>
		/// Created in the constructor, subscribed to NavigationChanged in OnLoad, and unsubscribed
		/// and destroyed in CloseAllContents.
		/// </summary>
		protected ModelViewListener mModelViewListener;
		private FrameworkElement mViewMenu = null;
		private PreparePartMessagesControl mPrepPartMessagesControl = null;
		private EnvironmentControl mEnvControl = null;
		private MovePartInfoControl mMovePartInfoControl = null;
		private TiltPartInfoControl mTiltPartInfoControl = null;
		/// <summary>
		/// Graphical info IDs in show order: the bottom entry is "EnvironmentInfo", pushed lazily,
		/// and the top entry is the one currently visible.
		/// </summary>
		private System.Collections.Generic.Stack<string> mGraphicalInfoIDs = new System.Collections.Generic.Stack<string>();
		private NavTouchControl mNavTouchControl = null;
		private NavSingleTouchControl mNavSingleTouchControl = null;
		private ViewVectorInfoControl mViewVecControl = null;
		/// <summary>
		/// Cache built on the first OnTopElements call; children added to appWindowGrid after that
		/// call, such as touch controls created later, are not in it.
		/// </summary>
		private List<UIElement> mTopElements = null;

		#endregion

		#region Constructor and OnLoad

		/// <summary>
		/// InitializeComponent must come first, because the later steps use the named XAML elements
		/// (navViewControl, mainMenuBarGrid, viewGraphical panels).
		/// </summary>
		public dorvaViaWindow() {
			InitializeComponent();

			// The ViewModel property reads DataContext, so from here on ViewModel is non-null
			// unless DataContext is replaced.
			DataContext = new DorvaViaViewModel();

			mModelViewListener = new ModelViewListener();

			InitializeUIComponent();

			// Fills Globals.ProjectAssemblies before the user interface is built.
			SetAssemblies();

			LoadUserInterface();

			// If Globals, its command context or its model is null, the controls are initialized
			// with a null model; if there is no SelectionOperationManager, nothing runs.
			SelectionOperationManager.Instance?.InitializeControls(Globals.GetInstance()?.GetCommandContext()?.Model);

			// Removed again in CloseAllContents.
			ModelViewHandler.Instance.ModelViewChangedEvent += OnModelViewChanged;
		}

		/// <summary>
		/// The fixture toggle is offered only for the load-part, check-up and calculation views,
		/// and the drag-part info closes whenever any view other than load-part becomes active; a
		/// null view changes nothing.
		/// </summary>
		private void OnModelViewChanged(SceneView sceneView, bool isFirstUse) {
			if (sceneView == null) {
				return;
			}
			NavViewControl navViewControl = fmWPFBase.Utilities.VisualUtil.FindLogicalChild<NavViewControl>(this, string.Empty);
			if (navViewControl != null) {
				navViewControl.ViewModel.IsShowHideFixtureVisible = sceneView is LoadPartSceneView || sceneView is CheckUpSceneView || sceneView is CalculationSceneView;
			}
			if (!(sceneView is LoadPartSceneView)) {
				dragPartInfoControl?.Close();
			}
		}

		/// <summary>
		/// Returns null when DataContext is null or is not a DorvaViaViewModel, which is why
		/// callers use the null-conditional form.
		/// </summary>
		public DorvaViaViewModel ViewModel {
			get {
				if (DataContext != null) {
					return DataContext as DorvaViaViewModel;
				}
				return null;
			}
		}

		/// <summary>
		/// The base class runs first, then the command info text hook and the view model load step
		/// are set up; the try block covers the settings and wizard steps, and the environment
		/// check is queued to run afterwards.
		/// </summary>
		public override void OnLoad() {
			base.OnLoad();

			if (CommandContext.CommandInfoText != null) {
				CommandContext.CommandInfoText.UpdateTextFromType += OnCommandUpdateTextFromType;
			}

			ViewModel?.OnLoaded();

			// An exception here shows an error box and skips every remaining step inside the try,
			// for example the listener subscription and the wizard load when restoring the
			// recordings throws.
			try {
				InitUserActionRecordings();

				if (mModelViewListener != null) {
					mModelViewListener.NavigationChanged += OnNavigationChanged;
					mModelViewListener.OnLoad();
				}
				WizardStepManager.Instance?.OnMainWindowLoad(this);

				InitFinalUserActionRecordings();
			} catch (Exception ex) {
				LocString locStr = new LocString("Msg_Title_Error", "Error");
				CustomMessageBox.ShowMessageBox(ex.Message, locStr.GetString(), InformationBoxButtons.OK, InformationBoxIcon.Error);
			}

			// CheckEnvironment einmal nach dem gesamten Aufbau des Hauptfensters ausführen
			Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(delegate {
				CheckEnvironment();
			}), null);
		}

		/// <summary>
		/// Subscribing here rather than in the constructor ties the first-render handler to the
		/// window once its native handle exists.
		/// </summary>
		protected override void OnSourceInitialized(EventArgs e) {
			base.OnSourceInitialized(e);
			ContentRendered += OnContentRendered;
		}

		/// <summary>
		/// Runs once on the first render: it fits the whole scene into the view and calls
		/// WindowUtil.WaitForRendering before telling the wizard that the window is ready.
		/// </summary>
		private void OnContentRendered(object sender, EventArgs e) {
			// Unsubscribing first keeps later ContentRendered events from zooming the scene or
			// restarting the wizard.
			ContentRendered -= OnContentRendered;
			// ModelView zentrieren
			if (ModelView != null && ModelView.Controller != null) {
				Scene scene = ModelView.Controller.Scene as Scene;
				if (scene != null) {
					scene.ZoomAllImmediate();
					WindowUtil.WaitForRendering();
				}
			}
			// Starten Wizard pagewise
			WizardStepManager.Instance.OnMainWindowReady(this);
		}

		/// <summary>
		/// Check Environment, if installation not completed, show message box
		/// </summary>
		private void CheckEnvironment() {
			// PC1-3: Laufzeit des Lizenz File überprüfen
			CheckLicenseExpiration();
			// PC2-1: System-Pfade überprüfen
			CheckSystemPaths();
			// PC2-2: System-Settings überprüfen
			CheckSystemSettings();
		}

		#region Dispose

		/// <summary>
		/// Public entry point that runs the full teardown and suppresses finalization for this
		/// object.
		/// </summary>
		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The cleanup inside the disposing branch happens only on the first call with disposing
		/// true; later calls only reach base.Dispose.
		/// </summary>
		protected override void Dispose(bool disposing) {
			base.Dispose(disposing);
			if (mHasBeenDisposed) {
				return;
			}
			if (disposing) {
				// Also removed here in case the window is disposed before it ever rendered and the
				// one-time handler never ran.
				ContentRendered -= OnContentRendered;

				if (CommandContext.CommandInfoText != null) {
					CommandContext.CommandInfoText.UpdateTextFromType -= OnCommandUpdateTextFromType;
				}
				if (mEnvControl != null) {
					mEnvControl.Destroy();
				}
				if (mPrepPartMessagesControl != null) {
					mPrepPartMessagesControl.Destroy();
				}
				if (ViewModel != null) {
					ViewModel.OnClosing();
				}
			}
			mHasBeenDisposed = true;
		}

		#endregion

		#endregion

		#region Public Properties

		/// <summary>
		/// These overrides map the base window's container roles to the named grids from the XAML.
		/// </summary>
		public override System.Windows.Controls.UIElementCollection GetMainContainer() {
			return appWindowGrid.Children;
		}

		public override System.Windows.Controls.UIElementCollection GetTopBarContainer() {
			return mainMenuBarGrid.Children;
		}

		public override UIElement GetViewContainer() {
			return viewsGrid;
		}

		public override UIElement GetOperationContainer() {
			return operationBaseGrid;
		}

		public override UIElement GetTopControlContainer() {
			return topWindowGrid;
		}

		public override UIElement GetBaseControlContainer() {
			return baseWindowGrid;
		}

		/// <summary>
		/// Null commands and DirectExec commands are ignored completely, so they neither disable
		/// the environment control nor push an info panel.
		/// </summary>
		protected override void CommandStarted(Command cmd) {
			if (cmd == null || cmd.DirectExec) {
				return;
			}
			// PartInfo einblenden, wenn kein InstantCommand gestartet wird
			if (!(cmd is InstantCommand)) {
				object oShowPartInfo = Sylenix.AppBase.Application.Instance?.AppSettings?.GetValue("isPartInfoVisible");
				// A missing setting counts as true, so a value is written only when it is stored
				// as false: stored false leads to SetValue(true), while null or true leaves it
				// unchanged.
				if (!(oShowPartInfo != null ? (bool)oShowPartInfo : true)) {
					Sylenix.AppBase.Application.Instance?.AppSettings?.SetValue("isPartInfoVisible", true);
				}
			}
			// The environment control stays disabled while a command runs; CommandEnded enables it
			// again only when no command is current.
			if (mEnvControl != null) {
				mEnvControl.IsEnabled = false;
			}
			// Pushes the matching panel onto the graphical info stack; CommandEnded pops it with
			// the same type test.
			if (cmd is fmHyperDent.Commands.MovePart) {
				ShowGraphicalInfo(MovePartInfoViewModel.ID);
			} else if (cmd is fmHyperDentWPF.Commands.TiltPartInBlankMode) {
				ShowGraphicalInfo(TiltPartInfoViewModel.ID);
			}
		}

		/// <summary>
		/// CurrentCommand is read after the command ended, so a non-null value means another
		/// command is still active; in that case the model gets idle processing and the environment
		/// control stays disabled.
		/// </summary>
		protected override void CommandEnded(Command cmd) {
			Command currentCommand = CommandHandler.GetInstance()?.CurrentCommand;
			if (currentCommand != null) {
				Model.IdleProcessing();
			}
			// PartInfo einblenden, wenn kein InstantCommand beendet wird
			if (!(cmd is InstantCommand)) {
				object oShowPartInfo = Sylenix.AppBase.Application.Instance?.AppSettings?.GetValue("isPartInfoVisible");
				if (!(oShowPartInfo != null ? (bool)oShowPartInfo : true)) {
					Sylenix.AppBase.Application.Instance?.AppSettings?.SetValue("isPartInfoVisible", true);
				}
			}
			if (mEnvControl != null) {
				mEnvControl.IsEnabled = currentCommand == null;
			}
			// The DirectExec test matches CommandStarted, which never pushed a panel for such
			// commands; without it HideGraphicalInfo would pop entries while searching for an ID
			// that was never pushed.
			if (cmd is fmHyperDent.Commands.MovePart && !cmd.DirectExec) {
				HideGraphicalInfo(MovePartInfoViewModel.ID);
			} else if (cmd is fmHyperDentWPF.Commands.TiltPartInBlankMode && !cmd.DirectExec) {
				HideGraphicalInfo(TiltPartInfoViewModel.ID);
			}
		}

		/// <summary>
		/// Lädt eine Model-Datei und wechselt zum CheckUp-Schritt
		/// </summary>
		/// <param name="file">Model-Datei</param>
		protected override void MacroHandler_OpenModel(string file) {
			// The progress panel covers the base container until the using block ends, even when
			// OpenModel throws; the wizard moves to the check-up step only if OpenModel returns
			// true.
			using (new ProcessPanel(GetBaseControlContainer() as FrameworkElement)) {
				if (OpenModel(file)) {
					WizardStepManager.Instance.SetToWizardStep(WizardStep_CheckUp.ID);
				}
			}
		}

		/// <summary>
		/// Adds a PartFile to the partInqueue
		/// </summary>
		/// <param name="file">The partfile to add</param>
		/// <param name="name">The name of the part</param>
		protected override void MacroHandler_OpenObject(string file, string name) {
			// A missing "partstatinqueue" setting counts as true; when it is stored as false, the
			// file is ignored.
			object oPartStatInQueue = Sylenix.AppBase.Application.Instance?.AppSettings?.GetValue("partstatinqueue");
			if ((oPartStatInQueue != null ? (bool)oPartStatInQueue : true)) {
				// The wizard switches to the load-parts step first, and then the file is passed to
				// that view's part queue; if the operation view is not a LoadPartOperationControl,
				// the file is dropped without notice.
				WizardStepManager.Instance.SetToWizardStep(WizardStep_LoadParts.ID);
				var partInqueue = ModelViewHandler.Instance?.LoadPartSceneView?.OperationView as Controls.LoadPartOperationControl;
				partInqueue?.partInqueueControl?.AddPartsToInqueue(new List<string> { file });
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// The argument is not used; ReactOnOperationAlignment reads the alignment from Globals.
		/// </summary>
		public override void OnOperationAlignmentChanged(int operAlign) {
			ReactOnOperationAlignment();
		}

		#region Graphical Workflow

		/// <summary>
		/// Each Create_ method builds its control only once and returns early on later calls, so it
		/// is safe to call again before every use.
		/// </summary>
		private void Create_PrepPartMessages() {
			if (mPrepPartMessagesControl != null) {
				return;
			}
			mPrepPartMessagesControl = new Controls.PreparePartMessagesControl() {
				Margin = new Thickness(5, 5, 5, 5),
				MinWidth = 75,
			};
			if (viewGraphicalTopPanel != null) {
				viewGraphicalTopPanel.Children.Add(mPrepPartMessagesControl);
			}
		}

		private void Create_Environment() {
			if (mEnvControl != null) {
				return;
			}
			// The environment control goes into the bottom panel at creation; HandleGraphicalInfo
			// later removes and re-adds it under the "EnvironmentInfo" ID.
			mEnvControl = new Controls.EnvironmentControl() {
				Margin = new Thickness(5, 5, 5, 0),
				MinWidth = 250,
				HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
				VerticalAlignment = System.Windows.VerticalAlignment.Bottom
			};
			Grid.SetColumn(mEnvControl, 0);
			Grid.SetRow(mEnvControl, 0);
			if (viewGraphicalBottomPanel != null) {
				viewGraphicalBottomPanel.Children.Add(mEnvControl);
			}
		}

		private void Create_MovePartInfo() {
			if (mMovePartInfoControl != null) {
				return;
			}
			// The move and tilt info controls are not added to a panel here; HandleGraphicalInfo
			// adds them when shown. Both use the same margin and alignment, so they take the same
			// spot, and the stack keeps only the top one visible.
			mMovePartInfoControl = new Controls.MovePartInfoControl() {
				Margin = new Thickness(76, 5, 5, 59),
				HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
				VerticalAlignment = System.Windows.VerticalAlignment.Bottom
			};
			Grid.SetColumn(mMovePartInfoControl, 0);
			Grid.SetRow(mMovePartInfoControl, 0);
		}

		private void Create_TiltPartInfo() {
			if (mTiltPartInfoControl != null) {
				return;
			}
			mTiltPartInfoControl = new Controls.TiltPartInfoControl() {
				Margin = new Thickness(76, 5, 5, 59),
				HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
				VerticalAlignment = System.Windows.VerticalAlignment.Bottom
			};
			Grid.SetColumn(mTiltPartInfoControl, 0);
			Grid.SetRow(mTiltPartInfoControl, 0);
		}

		/// <summary>
		/// Zeigt Graphical Workflow Info an: Bsp: MovePartInfo, TiltPartInfo. Führt zu Änderung in den mGraphicalInfoIDs.
		/// </summary>
		/// <param name="id">Die ID der Info</param>
		public void ShowGraphicalInfo(string id) {
			// Seeds the stack, hides the current top, then pushes and shows the new ID. Example:
			// with the stack [Env], Show("MovePartInfo") hides Env and shows Move, giving [Env,
			// Move]. The same ID can be pushed more than once.
			if (mGraphicalInfoIDs.Count == 0) {
				mGraphicalInfoIDs.Push("EnvironmentInfo");
			}
			HandleGraphicalInfo(mGraphicalInfoIDs.Peek(), false);
			mGraphicalInfoIDs.Push(id);
			HandleGraphicalInfo(id, true);
		}

		/// <summary>
		/// Versteckt die Graphical Workflow Info: Bsp: MovePartInfo und TiltPartInfo. Führt zu Änderung in den mGraphicalInfoIDs.
		/// </summary>
		/// <param name="id">Die ID der Info</param>
		public void HideGraphicalInfo(string id) {
			// Pops and hides entries until the requested ID has been popped, then shows the new
			// top. Example: with [Env, Move, Tilt], Hide(Move) pops Tilt and Move and shows Env.
			// An ID that is not on the stack, or "EnvironmentInfo" itself, empties the stack, and
			// the next Pop or Peek throws InvalidOperationException.
			if (mGraphicalInfoIDs.Count == 0) {
				mGraphicalInfoIDs.Push("EnvironmentInfo");
			}
			string lastID;
			do {
				lastID = mGraphicalInfoIDs.Pop();
				HandleGraphicalInfo(lastID, false);
			} while (id != lastID);
			HandleGraphicalInfo(mGraphicalInfoIDs.Peek(), true);
		}

        /// <summary>
        /// Generally Shows or hides Graphical Workflow Info
        /// </summary>
		private void HandleGraphicalInfo(string id, bool show) {
			// Each ID branch works on its own and an unknown ID does nothing; the Contains checks
			// make show and hide repeatable, because adding an element that already has a parent
			// panel throws.
			if (id == "EnvironmentInfo" && viewGraphicalBottomPanel != null) {
				if (show) {
					if (!viewGraphicalBottomPanel.Children.Contains(mEnvControl)) {
						viewGraphicalBottomPanel.Children.Add(mEnvControl);
					}
				} else if (viewGraphicalBottomPanel.Children.Contains(mEnvControl)) {
					viewGraphicalBottomPanel.Children.Remove(mEnvControl);
				}
			}
			// Matched by a string literal, while ShowGraphicalInfo is called with
			// MovePartInfoViewModel.ID, so this branch runs only when that constant has this
			// value.
			if (id == "MovePartInfo") {
				Create_MovePartInfo();
				if (viewGraphicalBottomPanel != null) {
					if (show) {
						if (!viewGraphicalBottomPanel.Children.Contains(mMovePartInfoControl)) {
							viewGraphicalBottomPanel.Children.Add(mMovePartInfoControl);
						}
					} else if (viewGraphicalBottomPanel.Children.Contains(mMovePartInfoControl)) {
						viewGraphicalBottomPanel.Children.Remove(mMovePartInfoControl);
					}
				}

				// Attach and Detach follow show and hide even when the bottom panel is missing;
				// Create_MovePartInfo guarantees the control exists.
				if (show) {
					mMovePartInfoControl.Attach();
				} else {
					mMovePartInfoControl.Detach();
				}
			}
			if (id == TiltPartInfoViewModel.ID) {
				Create_TiltPartInfo();
				if (viewGraphicalBottomPanel != null) {
					if (show) {
						if (!viewGraphicalBottomPanel.Children.Contains(mTiltPartInfoControl)) {
							viewGraphicalBottomPanel.Children.Add(mTiltPartInfoControl);
						}
					} else if (viewGraphicalBottomPanel.Children.Contains(mTiltPartInfoControl)) {
						viewGraphicalBottomPanel.Children.Remove(mTiltPartInfoControl);
					}
				}
				if (show) {
					mTiltPartInfoControl.Attach();
				} else {
					mTiltPartInfoControl.Detach();
				}
			}
		}
		#endregion
		#region Navigation Touch Control

		/// <summary>
		/// The touch navigation controls are created on first need and placed over the view area in
		/// appWindowGrid; ReactOnOperationAlignment moves them to the side away from the operation
		/// panel.
		/// </summary>
		private void Create_NavTouch() {
			if (mNavTouchControl != null) {
				return;
			}
			mNavTouchControl = new fmWPFApp.Controls.NavTouchControl {
				Margin = new Thickness(20),
				HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
				VerticalAlignment = System.Windows.VerticalAlignment.Center
			};
			if (appWindowGrid != null) {
				appWindowGrid.Children.Add(mNavTouchControl);
			}
		}

		private void Create_NavSingleTouch() {
			if (mNavSingleTouchControl != null) {
				return;
			}
			mNavSingleTouchControl = new fmWPFApp.Controls.NavSingleTouchControl {
				Margin = new Thickness(20),
				HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
				VerticalAlignment = System.Windows.VerticalAlignment.Center
			};
			if (appWindowGrid != null) {
				appWindowGrid.Children.Add(mNavSingleTouchControl);
			}
		}

		#endregion
		#region User Interface

		/// <summary>
		/// Lädt (erst mit Initialisierung) die Benutzer Oberfläche
		/// </summary>
		private void LoadUserInterface() {
			// Builds the menus and overlays in order; Create_Environment must run before
			// SetModelRefs, which initializes the environment control it creates.
			UserInterfaceBuilder uiBuilder = UserInterfaceBuilder.GetInstance();
			uiBuilder?.LoadUserInterface();

			if (navViewControl != null) {
				navViewControl.LoadUserInterface();

				// Control einfügen, das in der Hauptansicht eingeblendet wird
				mViewVecControl = new ViewVectorInfoControl();
				navViewControl.AddMainViewControl(mViewVecControl);
			}
			Controls.Workflow.MainMenuBar mainMenuBar = new Controls.Workflow.MainMenuBar();
			mainMenuBarGrid.Children.Add(mainMenuBar);
			// The first MenuButton found in the main menu bar gets the "MainMenu" context menu,
			// and that menu's key bindings are activated.
			if (fmWPFBase.Utilities.VisualUtil.FindLogicalChild<MenuButton>(mainMenuBar, string.Empty) is MenuButton viewsMenuButton) {
				if (viewsMenuButton != null) {
					viewsMenuButton.CustomContextMenu = ContextMenuHandler.Instance?.GetContextMenuFromID("MainMenu");
					ContextMenuHandler.Instance.ActivateMenuKeyBindings(viewsMenuButton.CustomContextMenu);
				}
			}
			Controls.Workflow.CloseMenuBar closeMenuBar = new Controls.Workflow.CloseMenuBar();
			closeMenuBarGrid.Children.Add(closeMenuBar);
			HandleMainUIProperties();
			Create_PrepPartMessages();
			Create_Environment();

			SetModelRefs();
		}

		/// <summary>
		/// behandelt Eigenschaften des Hauptfensts
		/// </summary>
		private void HandleMainUIProperties() {
			// enableTouchManipulation is unboxed directly, so that global must hold a bool; a
			// missing navigation mode counts as 0. MOVE_AND_ROTATE creates and shows NavTouch,
			// ROTATE_ARROWS creates and shows NavSingleTouch, and any other mode or disabled touch
			// collapses whichever controls already exist.
			AppGlobals globals = AppGlobals.Instance();
			if (globals != null) {
				bool enableTouchManipulation = (bool)globals.GetValue("enableTouchManipulation");
				object oNavigationMode = globals.GetValue("navigationModeTouchControl");
				int navMode = oNavigationMode != null ? (int)oNavigationMode : 0;
                if (enableTouchManipulation) {
					if (navMode == (int)NavigationTouchMode.MOVE_AND_ROTATE) {
						Create_NavTouch();
						mNavTouchControl.Visibility = Visibility.Visible;
					} else if (mNavTouchControl != null) {
						mNavTouchControl.Visibility = Visibility.Collapsed;
					}
				} else {
					if (mNavTouchControl != null) {
						mNavTouchControl.Visibility = Visibility.Collapsed;
					}
				}

				if (enableTouchManipulation) {
					if (navMode == (int)NavigationTouchMode.ROTATE_ARROWS) {
						Create_NavSingleTouch();
						mNavSingleTouchControl.Visibility = Visibility.Visible;
					} else if (mNavSingleTouchControl != null) {
						mNavSingleTouchControl.Visibility = Visibility.Collapsed;
					}
				} else {
					if (mNavSingleTouchControl != null) {
						mNavSingleTouchControl.Visibility = Visibility.Collapsed;
					}
				}
			}
		}

		/// <summary>
		/// Null toolbars are ignored; adding and removing both go through navViewControl and do
		/// nothing when it is absent.
		/// </summary>
		public void AddVolatileToolbar(FrameworkElement toolbar) {
			if (toolbar == null) {
				return;
			}
			navViewControl?.AddVolatileToolbar(toolbar);
		}

		public void RemoveVolatileToolbar(FrameworkElement toolbar) {
			if (toolbar == null) {
				return;
			}
			navViewControl?.RemoveVolatileToolbar(toolbar);
		}

		#endregion

		/// <summary>
		/// appWindowGrid children except viewsGrid, collected on the first call and returned from
		/// the cache afterwards.
		/// </summary>
		protected override List<UIElement> OnTopElements() {
			if (mTopElements == null) {
				mTopElements = new List<UIElement>();
				if (appWindowGrid != null) {
					foreach (UIElement ele in appWindowGrid.Children) {
						if (ele != null && ele != viewsGrid) {
							mTopElements.Add(ele);
						}
					}
				}
			}
			return mTopElements;
		}

		/// <summary>
		/// There is no Contains check here, so a control must be hidden before it is shown again;
		/// adding an element that already has a parent throws.
		/// </summary>
		public override void ShowTopControl(System.Windows.Controls.UserControl control, bool show) {
			if (topFullscreenWindowGrid != null) {
				if (show) {
					topFullscreenWindowGrid.Children.Add(control);
				} else {
					topFullscreenWindowGrid.Children.Remove(control);
				}
			}
		}

		/// <summary>
		/// Toolbars ein- bzw. ausblenden
		/// </summary>
		/// <param name="enableTouchManipulation">Einblenden bzw. ausblenden der Toolbars</param>
		public override void HandleTouchManipulation(bool enableTouchManipulation) {
			// Passes the flag to the view model, which decides how the toolbars react.
			ViewModel?.HandleTouchManipulation(enableTouchManipulation);
		}

		/// <summary>
		/// Falls keine Touch-Manipulation, Steuerelemente NavTouchControl ausblenden
		/// </summary>
		public override void HandleTouchControls(bool enableTouchManipulation) {
			// Same visibility rules as HandleMainUIProperties, but the mode is read from the
			// application settings instead of AppGlobals, and a missing value counts as 0.
			object oNavigationMode = Sylenix.AppBase.Application.Instance?.AppSettings?.GetValue("navigationModeTouchControl");
			int navMode = oNavigationMode != null ? (int)oNavigationMode : 0;
			if (enableTouchManipulation) {
				if (navMode == (int)NavigationTouchMode.ROTATE_ARROWS) {
					Create_NavSingleTouch();
					mNavSingleTouchControl.Visibility = Visibility.Visible;
				} else if (mNavSingleTouchControl != null) {
					mNavSingleTouchControl.Visibility = Visibility.Collapsed;
				}
			} else {
				if (mNavSingleTouchControl != null) {
					mNavSingleTouchControl.Visibility = Visibility.Collapsed;
				}
			}
			if (enableTouchManipulation) {
				if (navMode == (int)NavigationTouchMode.MOVE_AND_ROTATE) {
					Create_NavTouch();
					mNavTouchControl.Visibility = Visibility.Visible;
				} else if (mNavTouchControl != null) {
					mNavTouchControl.Visibility = Visibility.Collapsed;
				}
			} else {
				if (mNavTouchControl != null) {
					mNavTouchControl.Visibility = Visibility.Collapsed;
				}
			}
		}

		/// <summary>
		/// The text is first set at the big font size and measured; if it is wider than the block's
		/// current width, the size drops to normal. Example: text measuring 420 wide at 16 in a
		/// 380-wide block is shown at 14. The image is Hidden, not Collapsed, for empty text, so it
		/// keeps its layout space.
		/// </summary>
		private void OnCommandUpdateTextFromType(string infoText, CommandMessage.MessageTypeEnum messageType) {
			if (MessageTextBlock != null) {
				MessageTextBlock.Text = infoText;
				MessageTextBlock.FontSize = sMessageFontSizeBig;
				double textBlockLength = TextBlockUtils.MeasureString(MessageTextBlock).Width;
				double currentWidth = MessageTextBlock.ActualWidth;
				MessageTextBlock.FontSize = textBlockLength > currentWidth ? sMessageFontSizeNormal : sMessageFontSizeBig;
			}
			if (MessageTextImage != null) {
				MessageTextImage.Visibility = !string.IsNullOrEmpty(infoText) ? Visibility.Visible : Visibility.Hidden;
			}
			// Any stroke message is cleared and its top-centre panel hidden whenever a command
			// info text arrives.
			if (StrokeMessageTextBlock != null) {
				StrokeMessageTextBlock.Text = string.Empty;
			}
			if (viewTopCenterPanel != null) {
				viewTopCenterPanel.Visibility = Visibility.Hidden;
			}
		}

		private void OnShowAdditionalFunctionsChanged(object sender, bool additionalFunctions) {
		}

		private const double sMessageFontSizeNormal = 14;
		private const double sMessageFontSizeBig = 16;

		/// <summary>
		/// Steuert UI wenn Operation gestartet wird
		/// </summary>
		/// <param name="editOperationStarted"></param>
		public void HandleEditOperation(bool editOperationStarted) {
			// Operation-Panel sperren bzw. freigeben
			if (operationGrid != null) {
				// The whole operation panel is disabled while an edit operation runs and enabled
				// again when it ends.
				operationGrid.IsEnabled = !editOperationStarted;
			}
		}

		/// <summary>
		/// Snapshot of the XAML column definitions by name. ReactOnOperationAlignment clears the
		/// grid's columns and rebuilds them from this map; without the snapshot, the cleared
		/// columns could not be found again.
		/// </summary>
		private Dictionary<string, ColumnDefinition> mOperationAlignmentColumns = null;

		/// <summary>
		/// Must run before ReactOnOperationAlignment, otherwise every lookup returns null; each
		/// call replaces the map with the grid's current columns, and two columns with the same
		/// Name make Dictionary.Add throw.
		/// </summary>
		private void InitOperationAlignment() {
			mOperationAlignmentColumns = new Dictionary<string, ColumnDefinition>();
			if (mainWindowGrid == null) {
				return;
			}
			foreach (ColumnDefinition ele in mainWindowGrid.ColumnDefinitions) {
				if (ele != null) {
					mOperationAlignmentColumns.Add(ele.Name, ele);
				}
			}
		}

		/// <summary>
		/// Returns null when the map was never built or has no column with that name.
		/// </summary>
		private ColumnDefinition GetOperationAlignmentColumn(string identifier) {
			if (mOperationAlignmentColumns == null) {
				return null;
			}
			if (false == mOperationAlignmentColumns.TryGetValue(identifier, out ColumnDefinition colDef)) {
				return null;
			}
			return colDef;
		}

		/// <summary>
		/// Rebuilds the three main columns for the current alignment. Left gives control bar,
		/// splitter, view as columns 0, 1, 2; Right mirrors this as view, splitter, control bar.
		/// Overlays in the view column are aligned to the side away from the panel. Any other
		/// alignment leaves the grid with no columns.
		/// </summary>
		private void ReactOnOperationAlignment() {
			if (mainWindowGrid == null) {
				return;
			}
			System.Windows.HorizontalAlignment operAlign = Globals.GetInstance().OperationAlignment;
			// Without a view model, the control bar counts as expanded.
			bool controlBarExpanded = ViewModel != null ? ViewModel.ControlBarExpanded : true;

			// Clearing is needed before re-adding, because a ColumnDefinition can belong to only
			// one collection and adding it again while it is still attached throws.
			mainWindowGrid.ColumnDefinitions.Clear();
			ColumnDefinition viewColDef = GetOperationAlignmentColumn("modelView");
			ColumnDefinition expandedControlBarColDef = GetOperationAlignmentColumn("operationExpanded");
			ColumnDefinition collapsedControlBarColDef = GetOperationAlignmentColumn("operationCollapsed");
			ColumnDefinition expandedGridSplitterColDef = GetOperationAlignmentColumn("gridSplitterExpanded");
			ColumnDefinition collapsedGridSplitterColDef = GetOperationAlignmentColumn("gridSplitterCollapsed");
			if (operAlign == System.Windows.HorizontalAlignment.Left) {
				// Each named column must exist in the XAML, since a null definition cannot be
				// added to the collection.
				mainWindowGrid.ColumnDefinitions.Add(controlBarExpanded ? expandedControlBarColDef : collapsedControlBarColDef);
				mainWindowGrid.ColumnDefinitions.Add(controlBarExpanded ? expandedGridSplitterColDef : collapsedGridSplitterColDef);
				mainWindowGrid.ColumnDefinitions.Add(viewColDef);
				Grid.SetColumn(operationBaseGrid, 0);
				Grid.SetColumn(dragPartInfoControl, 0);
				Grid.SetColumn(viewsSplitter, 1);
				Grid.SetColumn(appWindowGrid, 2);
				Grid.SetColumn(topWindowGrid, 2);
				Grid.SetColumn(operationExpanderThumb, 2);
				operationBaseGrid.Margin = new Thickness(20, 20, 0, 20);
				if (operationExpanderThumb != null) {
					operationExpanderThumb.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
				}
				if (mNavTouchControl != null) {
					mNavTouchControl.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
				}
				if (mNavSingleTouchControl != null) {
					mNavSingleTouchControl.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
				}
				if (dragPartInfoControl != null) {
					dragPartInfoControl.SetHorizontalAlignment(System.Windows.HorizontalAlignment.Right);
				}
				if (viewGraphicalTopPanel != null) {
					Grid.SetColumn(viewGraphicalTopPanel, 0);
				}
				if (mViewMenu != null) {
					Grid.SetColumn(mViewMenu, 2);
				}
				if (navViewControl != null) {
					navViewControl.Margin = new Thickness(20);
					navViewControl.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
					Grid.SetColumn(navViewControl, 2);
				}
			} else if (operAlign == System.Windows.HorizontalAlignment.Right) {
				mainWindowGrid.ColumnDefinitions.Add(viewColDef);
				mainWindowGrid.ColumnDefinitions.Add(controlBarExpanded ? expandedGridSplitterColDef : collapsedGridSplitterColDef);
				mainWindowGrid.ColumnDefinitions.Add(controlBarExpanded ? expandedControlBarColDef : collapsedControlBarColDef);
				Grid.SetColumn(appWindowGrid, 0);
				Grid.SetColumn(topWindowGrid, 0);
				Grid.SetColumn(operationExpanderThumb, 0);
				Grid.SetColumn(viewsSplitter, 1);
				Grid.SetColumn(operationBaseGrid, 2);
				Grid.SetColumn(dragPartInfoControl, 2);
				operationBaseGrid.Margin = new Thickness(0, 20, 20, 20);
				if (operationExpanderThumb != null) {
					operationExpanderThumb.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
				}
				if (mNavTouchControl != null) {
					mNavTouchControl.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
				}
				if (mNavSingleTouchControl != null) {
					mNavSingleTouchControl.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
				}
				if (dragPartInfoControl != null) {
					dragPartInfoControl.SetHorizontalAlignment(System.Windows.HorizontalAlignment.Left);
				}
				if (viewGraphicalTopPanel != null) {
					Grid.SetColumn(viewGraphicalTopPanel, 2);
				}
				if (mViewMenu != null) {
					Grid.SetColumn(mViewMenu, 0);
				}
				if (navViewControl != null) {
					navViewControl.Margin = new Thickness(20);
					navViewControl.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
					Grid.SetColumn(navViewControl, 0);
				}
			}

			// The arrow is rotated 180 degrees when it should point toward the panel's edge.
			// Example: expanded with Left alignment rotates it, collapsed with Left does not, and
			// Right alignment reverses both cases.
			if (operationExpanderThumb != null && operationExpanderButton != null) {
				operationExpanderButton.ToolTip = controlBarExpanded ? MultiLanguageUtil.TranslateStringID("Renritro_OperPanel_Collapse", "Collapse operational panel") : MultiLanguageUtil.TranslateStringID("Renritro_OperPanel_Expand", "Expand operational panel");
				if ((controlBarExpanded && operAlign == System.Windows.HorizontalAlignment.Left) || (!controlBarExpanded && operAlign == System.Windows.HorizontalAlignment.Right)) {
					operationExpanderButton.LayoutTransform = new RotateTransform(180);
				} else {
					operationExpanderButton.LayoutTransform = Transform.Identity;
				}
			}
			ViewModel?.ReactOnOperationAlignment();
		}

		/// <summary>
		/// Toggles the stored expanded state first, so that the relayout picks the matching
		/// control-bar and splitter columns.
		/// </summary>
		private void OnControlBarExpanderClick(object sender, RoutedEventArgs e) {
			if (ViewModel != null) {
				ViewModel.ToggleControlBarExpander();
			}
			ReactOnOperationAlignment();
		}

		/// <summary>
		/// Sets the Location of an OpenDialog depending to the OperationAlignment
		/// </summary>
		/// <param name="control">The OpenDialog to set.</param>
		public void SetOpenDialogPosition(System.Windows.Forms.Control control) {
			// Only Left alignment moves the dialog, to the operation panel's top-left corner
			// converted from screen to window coordinates and truncated to int; with any other
			// alignment the dialog keeps its position.
			if (control == null) {
				return;
			}
			if (Globals.GetInstance().OperationAlignment == System.Windows.HorizontalAlignment.Left) {
				Point pos = operationBaseGrid.PointToScreen(new Point(0, 0));
				Point pos2 = PointFromScreen(pos);
				control.Left = (int)pos2.X;
				control.Top = (int)pos2.Y;
			}
		}

		#endregion

		#region Private Methods

		#region Load application

		/// <summary>
		/// Registriert die Projekt-Assemblies einschließlich der Kommando-Bibliotheken (hdCmd*.dll)
		/// </summary>
		private void SetAssemblies() {
			// A fixed set of framework assemblies plus every hdCmd*.dll in the application base
			// directory. An exception shows an error box and stops the scan, but the assemblies
			// added so far are still assigned below.
			List<System.Reflection.Assembly> mProjectAssemblies = new List<System.Reflection.Assembly>{
				System.Reflection.Assembly.GetExecutingAssembly(),
				System.Reflection.Assembly.GetAssembly(typeof(fmHyperDentWPFWindow)),
				System.Reflection.Assembly.GetAssembly(typeof(fmAppWindow)),
				System.Reflection.Assembly.GetAssembly(typeof(fmHyperDent.fmHyperDentForm)),
				System.Reflection.Assembly.GetAssembly(typeof(fmInterfaceBaseForm)),
			};
			try {
				string[] files = System.IO.Directory.GetFiles(System.IO.Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory), "hdCmd*.dll");
				if (files != null) {
					foreach (string file in files) {
						if (!string.IsNullOrEmpty(file)) {
							System.Reflection.Assembly assembly = System.Reflection.Assembly.LoadFile(file);
							if (assembly != null) {
								mProjectAssemblies.Add(assembly);
							}
						}
					}
				}
			} catch (Exception ex) {
				LocString locStr = new LocString("Msg_Title_Error", "Error");
				CustomMessageBox.ShowMessageBox(ex.Message, locStr.GetString(), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
			}
			Globals.GetInstance().ProjectAssemblies = mProjectAssemblies;
		}

		#endregion

		#region Modelview handling

		/// <summary>
		/// Initialisiert das Environment-Control.
		/// </summary>
		private void SetModelRefs() {
			// Needs Create_Environment to have run; before that mEnvControl is null and the call
			// does nothing.
			mEnvControl?.Initialize();
		}

		#endregion

		/// <summary>
		/// A single part goes to ObjectDropped with changeTypeRequired false. With several parts,
		/// each is selected, positioned from the model and auto-adjusted, then all are nested into
		/// the first blank found for them (null when there is none), reselected and zoomed out.
		/// </summary>
		public override void ObjectsDropped(List<NestedPart> nparts) {
			if (nparts == null || nparts.Count == 0 || ModelView == null || ModelView.Controller == null) {
				return;
			}
			if (nparts.Count == 1) {
				ObjectDropped(nparts[0], false);
			} else {
				List<object> selParts = new List<object>();
				foreach (NestedPart npart in nparts) {
					if (npart != null) {
						selParts.Add(npart);
						ModelView.Controller.SelectObject(npart);
						npart.SetPositionFromModel(Model);
						hyperDENT.AutoAdjust(npart, Model);
					}
				}
				if (CommandHandler.GetInstance() != null) {
					ModelView.Controller.SelectObjects(selParts);
					// Nesting runs only when a command handler exists; selection and zoom happen
					// either way.
					List<BlankModel> blanks = Globals.GetInstance().GetCommandContext().GetBlankModelsFromParts(nparts);
					AutoNester.NestPartsInBlank(blanks != null && blanks.Count > 0 ? blanks[0] : null, nparts, NestingLocation.LOCATION_AUTO, true, true);
				}
				ModelView.Controller.SelectObjects(selParts);
				ModelView.Controller.Scene.ZoomOut();
			}
		}

		/// <summary>
		/// Selects and auto-adjusts the part, nests it into its own model when a command handler
		/// exists, and zooms out only once the current wizard step has loaded its content;
		/// changeTypeRequired is not used.
		/// </summary>
		public override void ObjectDropped(NestedPart npart, bool changeTypeRequired) {
			if (npart == null || ModelView == null || ModelView.Controller == null) {
				return;
			}

			ModelView.Controller.SelectObject(npart);
			hyperDENT.AutoAdjust(npart, Model);
			if (CommandHandler.GetInstance() != null) {
				AutoNester.NestPartsInBlank(npart.Model, new List<NestedPart> { npart }, NestingLocation.LOCATION_AUTO, true, true);
			}
            WizardStep currentStep = WizardStepManager.Instance?.WizardStep_Current;
            if (currentStep != null && currentStep.ContentWasLoaded) {
				ModelView.Controller.Scene.ZoomOut();
			}
		}

		#endregion

		#region User settings

		/// <summary>
		/// The full-screen state is restored only for the LastSession startup mode and defaults to
		/// true. The control-bar values fall back to the view model's current values, and they are
		/// loaded before the column snapshot and layout so that ReactOnOperationAlignment uses the
		/// restored expanded state.
		/// </summary>
		private void InitUserActionRecordings() {
			if (StartupBehavior == StartupMode.LastSession) {
				//Load full screen mode.
				bool fullscreen = UserActionRecordings.GetAsBool("IsInFullscreenMode", true);
				SwitchFullScreen(fullscreen);
			}
			if (ViewModel != null) {
				// Load size of the control bar as user setting
				ViewModel.ControlBarSize = UserActionRecordings.GetAsFloating("ControlBarSize", ViewModel.ControlBarSize);
				// Load if the control bar is extended as user setting
				ViewModel.ControlBarExpanded = UserActionRecordings.GetAsBool("ControlBarExpanded", ViewModel.ControlBarExpanded);
			}
			InitOperationAlignment();
			ReactOnOperationAlignment();
		}

		/// <summary>
		/// Window placement is restored only for LastSession when the window is not full screen,
		/// after the wizard load; mLastWindowState records the resulting state.
		/// </summary>
		private void InitFinalUserActionRecordings() {
			if (StartupBehavior == StartupMode.LastSession && !UserActionRecordings.GetAsBool("IsInFullscreenMode", true)) {
				// Windows position
				UserActionRecordings.InitWindowPlacement("HyperDentRenritroWindow", this);
 				mLastWindowState = WindowState;
			}
		}

		/// <summary>
		/// Placement is saved only when not full screen, matching the restore condition; the
		/// full-screen flag and control-bar values are always saved, the control-bar values only
		/// when a view model exists.
		/// </summary>
		private void ReleaseUserActionRecordings() {
			// Windows position
			if (!IsInFullscreenMode) {
				UserActionRecordings.ReleaseWindowPlacement("HyperDentRenritroWindow", this);
			}
			// Save full screen mode.
			UserActionRecordings.SetFromBool("IsInFullscreenMode", IsInFullscreenMode);
			if (ViewModel != null) {
				// Save size of the control bar as user setting
				UserActionRecordings.SetFromFloating("ControlBarSize", ViewModel.GetUserControlBarSize(), 2);
				// Save if the control bar is extended as user setting
				UserActionRecordings.SetFromBool("ControlBarExpanded", ViewModel.ControlBarExpanded);
			}
		}

		#endregion

		#region Releasing

		/// <summary>
		/// The base cleanup runs first, then this window drops its model-view and navigation
		/// subscriptions, destroys the listener and saves the user settings.
		/// </summary>
		protected override void CloseAllContents() {
			base.CloseAllContents();

			ModelViewHandler.Instance.ModelViewChangedEvent -= OnModelViewChanged;

			if (mModelViewListener != null) {
				mModelViewListener.NavigationChanged -= OnNavigationChanged;
				mModelViewListener.Destroy();
			}

			ReleaseUserActionRecordings();
		}

		#endregion

	}
}
