/*
 * Builds this edition's UI collection. The constructor installs a product distributor and a
 * command utility, then subscribes handlers to static events raised by scene views, operation
 * info, the show-operation, delete and calculation commands, the macro interpreter and object
 * loading; Destroy removes the same handlers. Scene views call OnCallToOperationControl to create
 * or unload the operation control for a scene ID, and the end of a mode resets the visible control
 * of the current wizard step. A show-operation request opens a floating operation window around a
 * panel, with a keyboard listener that forwards keys to it. The window-closed handler releases the
 * panel, window and listener, ends the current command and tells the main window that editing has
 * stopped.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;


using fmInterfaceBase;
using fmInterfaceBase.AppLogic;
using fmInterfaceBase.Commands;

using fmHyperDent.Commands;

using fmUtilities;

using fmWPFApp;
using fmWPFBase;

using fmHyperDentWPF.Commands;
using Sylenix.Dental;
using fmHyperDentWPF.AppLogic;
using Point = fmInterfaceBase.Interaction.Point;
using Matrix = System.Windows.Media.Matrix;
using meltaNor.Controls;
using meltaNor.Commands;
using meltaNor.Companion;

namespace meltaNor
{
    public class UICollectionLite : fmHyperDentWPF.UICollection
    {
        public UICollectionLite() : base()
        {
            mDistributor = new ProductDistributorLite();

            mExeCommandUtil = new Commands.ExeCommandUtilChairside();
            // From here on, requests for the shared command utility get the chairside utility
            // created above.
            fmWPFApp.Commands.ExeCommandUtil.GetExeCommandUtilInstance += OnGetExeCommandUtilInstance;

            SceneView.CallToOperationControlEvent += this.OnCallToOperationControl;
            OperationInfo.Instance.EndCurrentModeEvent += OnEndCurrentMode;
            fmHyperDent.Commands.ShowOperation.ShowOperationWindowEvent += this.ShowOperationWindow;

            fmHyperDent.MacroInterpreter.Macro_GetBlankModelLoadParts += OnMacro_GetBlankModelLoadParts;

            fmInterfaceBase.Commands.Delete.CanBeExeExternal += this.OnDeleteCanBeExeExternal;
            RunCalculateToolpaths.GetPartsToCalcMode += this.OnRunCalculateToolpaths_GetPartsToCalcMode;
            // This handler detaches itself the first time it runs; see OnCreateLoadObject.
            LoadObjectHandler.CreateLoadObject += OnCreateLoadObject;
            fmWPFApp.AppLogic.AppEvents appEvents = fmWPFApp.AppLogic.AppEvents.GetInstance();
            if (appEvents != null)
            {
                appEvents.GetOperationWindow += OnGetOperationWindow;
                // The operation-window hook and the move-part attachment are set up only when the
                // AppEvents singleton exists.
                appEvents.AttachToMovePartCommand();
            }
            fmHyperDent.AppLogic.DeleteObjectHandler.AttachToEvents();
        }

        public override void Destroy()
        {
            // The base is destroyed first; after that every handler subscribed in the constructor
            // is removed, using the same method references.
            base.Destroy();

            if (mDistributor != null)
            {
                mDistributor.Destroy();
            }

            if (mExeCommandUtil != null)
            {
                // Unsubscribed before the utility is destroyed, so no request can return a
                // destroyed instance.
                fmWPFApp.Commands.ExeCommandUtil.GetExeCommandUtilInstance -= OnGetExeCommandUtilInstance;
                mExeCommandUtil.Destroy();
            }

            SceneView.CallToOperationControlEvent -= this.OnCallToOperationControl;
            OperationInfo.Instance.EndCurrentModeEvent -= OnEndCurrentMode;
            fmHyperDent.Commands.ShowOperation.ShowOperationWindowEvent -= this.ShowOperationWindow;

            fmHyperDent.MacroInterpreter.Macro_GetBlankModelLoadParts -= OnMacro_GetBlankModelLoadParts;

            fmInterfaceBase.Commands.Delete.CanBeExeExternal -= this.OnDeleteCanBeExeExternal;
            RunCalculateToolpaths.GetPartsToCalcMode -= this.OnRunCalculateToolpaths_GetPartsToCalcMode;
            // OnCreateLoadObject may already have removed this handler itself.
            LoadObjectHandler.CreateLoadObject -= OnCreateLoadObject;
            fmWPFApp.AppLogic.AppEvents appEvents = fmWPFApp.AppLogic.AppEvents.GetInstance();
            if (appEvents != null)
            {
                appEvents.GetOperationWindow -= OnGetOperationWindow;
            }

            fmHyperDent.AppLogic.DeleteObjectHandler.DetachFromEvents();
        }

        private fmWPFApp.Commands.ExeCommandUtil OnGetExeCommandUtilInstance()
        {
            return mExeCommandUtil;
        }
        
        /// <summary>
        /// In prepare mode only MovePrepLine is tried. Otherwise MovePart is tried first and
        /// MoveConnector second, and the first one that can execute runs; its CommandExe result is
        /// returned. If no command can execute, or no command handler exists, the base decides.
        /// </summary>
        protected override bool OnMoveObjectRequest(bool isPrepareMode)
        {
            // which part?
            if (isPrepareMode)
            {
                if (fmHyperDent.Commands.MovePrepLine.CanBeExecuted(fmInterfaceBase.Globals.GetCommandContext())
                    && CommandHandler.GetInstance() != null)
                {
                    return CommandHandler.GetInstance().CommandExe(new fmHyperDent.Commands.MovePrepLine());
                }
            }
            else
            {
                if (fmHyperDent.Commands.MovePart.CanBeExecuted(fmInterfaceBase.Globals.GetCommandContext())
                    && CommandHandler.GetInstance() != null)
                {
                    return CommandHandler.GetInstance().CommandExe(new fmHyperDent.Commands.MovePart());
                }
                if (fmHyperDent.Commands.MoveConnector.CanBeExecuted(fmInterfaceBase.Globals.GetCommandContext())
                    && (CommandHandler.GetInstance() != null))
                {
                    return CommandHandler.GetInstance().CommandExe(new fmHyperDent.Commands.MoveConnector());
                }
            }
            return base.OnMoveObjectRequest(isPrepareMode);

        }

        /// <summary>
        /// Dispatches scene-view calls. "create" returns a new control for a known scene ID and
        /// null for any other. "unload" calls Unload on the control passed as the first parameter,
        /// but only when its type matches the scene, and always returns null. An empty scene ID or
        /// call ID, or any other call ID, also returns null.
        /// </summary>
        private object OnCallToOperationControl(string sceneID, string callID, params object[] parameters)
        {
            if (String.IsNullOrEmpty(sceneID) || String.IsNullOrEmpty(callID))
            {
                return null;
            }

            switch (callID)
            {
                case "create":
                    switch (sceneID)
                    {
                        // "prepare" and "prepareNested" share the same control type;
                        // "prepareInqueue" uses the single-part prepare control.
                        case "prepare":
                            return new PrepareCollectionOperationControl();
                        case "prepareNested":
                            return new PrepareCollectionOperationControl();
                        case "prepareInqueue":
                            return new PrepareOperationControl();
                        case "nesting":
                            return new NestingOperationControl();
                        case "blank":
                            return new dorvaVia.Controls.PartBlankOperationControl();
                        case "connector":
                            return new ConnectorOperationControl();
                        case "checkup":
                            return new CheckUpOperationControl();
                        case "calculation":
                            return new CalculationOperationControl();
                    }
                    break;
                case "unload":
                    // unload child control 
                    FrameworkElement frameworkElement = null;
                    // Only the first parameter is used; if it is missing or is not a
                    // FrameworkElement, nothing is unloaded.
                    if (parameters != null && parameters.Length != 0)
                    {
                        frameworkElement = parameters[0] as FrameworkElement;
                    }
                    if (frameworkElement != null)
                    {
                        switch (sceneID)
                        {
                            case "prepare":
                            case "prepareNested":
                                // A control whose type does not match the scene ID is skipped
                                // silently.
                                PrepareCollectionOperationControl prepareCollectionOperationControl = frameworkElement as PrepareCollectionOperationControl;
                                if (prepareCollectionOperationControl != null)
                                {
                                    prepareCollectionOperationControl.Unload();
                                }
                                break;
                            case "prepareInqueue":
                                PrepareOperationControl prepareOperationControl = frameworkElement as PrepareOperationControl;
                                if (prepareOperationControl != null)
                                {
                                    prepareOperationControl.Unload();
                                }
                                break;
                            case "nesting":
                                NestingOperationControl nestingOperationControl = frameworkElement as NestingOperationControl;
                                if (nestingOperationControl != null)
                                {
                                    nestingOperationControl.Unload();
                                }
                                break;
                            case "blank":
                                dorvaVia.Controls.PartBlankOperationControl partBlankOperationControl = frameworkElement as dorvaVia.Controls.PartBlankOperationControl;
                                if (partBlankOperationControl != null)
                                {
                                    partBlankOperationControl.Unload();
                                }
                                break;
                            case "connector":
                                ConnectorOperationControl connectorOperationControl = frameworkElement as ConnectorOperationControl;
                                if (connectorOperationControl != null)
                                {
                                    connectorOperationControl.Unload();
                                }
                                break;
                            case "checkup":
                                CheckUpOperationControl checkUpOperationControl = frameworkElement as CheckUpOperationControl;
                                if (checkUpOperationControl != null)
                                {
                                    checkUpOperationControl.Unload();
                                }
                                break;
                            case "calculation":
                                CalculationOperationControl calcOperationControl = frameworkElement as CalculationOperationControl;
                                if (calcOperationControl != null)
                                {
                                    calcOperationControl.Unload();
                                }
                                break;
                        }
                    }
                    break;
            }
            return null;
        }

        /// <summary>
        /// Resets the mode of the operation control for the current wizard step. Both Prepare and
        /// PrepareCollection map to the collection control, and PreparePart maps to the single-part
        /// control. Steps with no mapping, a missing step manager or a missing current step do
        /// nothing. A control is reset only when one is found in the main window's visual tree and
        /// it has a view model.
        /// </summary>
        private void OnEndCurrentMode()
        {
            WizardStepManager mgr = WizardStepManager.Instance;
            if (mgr == null || mgr.WizardStep_Current == null)
            {
                return;
            }
            if (mgr.WizardStep_Current.StepID == WizardStep_Prepare.ID
                || mgr.WizardStep_Current.StepID == WizardStep_PrepareCollection.ID)
            {
                PrepareCollectionOperationControl ctrl =
                    fmWPFBase.Utilities.VisualUtil.FindChild<PrepareCollectionOperationControl>(Globals.GetInstance().GetMainAppWindow(), string.Empty);
                if (ctrl != null && ctrl.ViewModel != null)
                {
                    ctrl.SetNoMode();
                }
            }
            else if (mgr.WizardStep_Current.StepID == WizardStep_PreparePart.ID)
            {
                PrepareOperationControl ctrl =
                    fmWPFBase.Utilities.VisualUtil.FindChild<PrepareOperationControl>(Globals.GetInstance().GetMainAppWindow(), string.Empty);
                if (ctrl != null && ctrl.ViewModel != null)
                {
                    ctrl.SetNoMode();
                }
            }
            else if (mgr.WizardStep_Current.StepID == WizardStep_Nesting.ID)
            {
                NestingOperationControl ctrl =
                    fmWPFBase.Utilities.VisualUtil.FindChild<NestingOperationControl>(Globals.GetInstance().GetMainAppWindow(), string.Empty);
                if (ctrl != null && ctrl.ViewModel != null)
                {
                    ctrl.SetNoMode();
                }
            }
            else if (mgr.WizardStep_Current.StepID == WizardStep_Connectors.ID)
            {
                ConnectorOperationControl ctrl =
                    fmWPFBase.Utilities.VisualUtil.FindChild<ConnectorOperationControl>(Globals.GetInstance().GetMainAppWindow(), string.Empty);
                if (ctrl != null && ctrl.ViewModel != null)
                {
                    ctrl.SetNoMode();
                }
            }
        }

        //--------------------- Operation Window ---------------------------//
        private OperationWindow OnGetOperationWindow()
        {
            // Returns null whenever no operation window is open, because the close handler clears
            // the field.
            return mOperWindow;
        }

        /// <summary>
        /// The current operation window; it is set in ShowOperationWindow and cleared when the
        /// window closes.
        /// </summary>
        private OperationWindow mOperWindow;
        /// <summary>
        /// The panel hosted in the current window; it is referenced but not owned, so it is never
        /// disposed here.
        /// </summary>
        private OperationBasePanel mOperPanel;

        /// <summary>
        /// Recreated for each shown window and disposed when that window closes.
        /// </summary>
        private fmWPFApp.Interaction.WPF.KeyboardListener mKeyboardListener;

        /// <summary>
        /// Cached on the first successful show and used for key dispatching and for reactivation
        /// after close.
        /// </summary>
        private System.Windows.Window mMainWindow;
        
        /// <summary>
        /// Created lazily once and reused for every operation window.
        /// </summary>
        private WeifenLuo.WinFormsUI.Docking.DockPanel mDockPanel;

        /// <summary>
        /// Wraps the panel in a new operation window. If the panel is inserted, the window gets the
        /// panel's string Tag as its tab and window text, falling back to the panel's WindowText
        /// when the tag is null or empty. The window is then positioned, shown as owned by the main
        /// window, and the main window is switched into edit-operation mode. If insertion fails,
        /// the panel's click handler is removed and all commands are ended. The keyboard listener
        /// and the close subscription are set up only after a successful show.
        /// </summary>
        protected void ShowOperationWindow(OperationBasePanel panel, bool saveRestoreView)
        {
            if (mDockPanel == null)
            {
                mDockPanel = new WeifenLuo.WinFormsUI.Docking.DockPanel();
            }

            mOperPanel = panel;

            mOperWindow = new OperationWindow();
            mOperWindow.ShowInTaskbar = false;
            mOperWindow.IsClosed = false;

            mOperPanel.OnOperationPanelButtonClicked += OnOperationPanelButtonClicked;

            if (mOperWindow.InsertOperationPanel(panel, mDockPanel,
                Globals.GetInstance().GetCommandContext().ModelView, Globals.GetInstance().GetCommandContext().Selection, false))
            {
                mOperWindow.Tag = panel.Tag;

                string tag = panel.Tag != null ? panel.Tag as string : null;
                mOperWindow.TabText = tag;

                // Translation runs before the WindowText fallback, so only tag-based text passes
                // through it here.
                fmWPFBase.Utilities.MultiLanguageUtil.TranslateCtrl(mOperWindow);

                if (mOperWindow.TabText == null || mOperWindow.TabText == string.Empty)
                {
                    mOperWindow.TabText = panel.WindowText;
                }

                mOperWindow.Text = mOperWindow.TabText;

                mOperWindow.RefreshPanelSize();

                mOperWindow.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
                fmInterfaceBase.Windows.Dialogs.DialogUtil.InitDialogPosition("operationDialog", mOperWindow, 120, 120);

                mOperWindow.Show(new fmWPFApp.Window.Wpf32Window(Globals.GetInstance().GetMainAppWindow()));
                (Globals.GetInstance().GetMainAppWindow() as meltaNorWindow).HandleEditOperation(true);
            }
            else
            {
                // the window is not shown, so it never closes: release the panel here
                mOperPanel.OnOperationPanelButtonClicked -= OnOperationPanelButtonClicked;
                if (CommandHandler.GetInstance() != null)
                {
                    // No window will close to end the running command, so all commands are ended
                    // here.
                    CommandHandler.GetInstance().EndAllCommands();
                }
                return;
            }

            if (mMainWindow == null)
            {
                mMainWindow = Globals.GetInstance().GetMainAppWindow();
            }

            if (mKeyboardListener != null)
            {
                // A listener left over from an earlier window is disposed before the new one
                // replaces it.
                mKeyboardListener.Dispose();
            }
            mKeyboardListener = new fmWPFApp.Interaction.WPF.KeyboardListener();
            mKeyboardListener.KeyDown += OnKeyboardListener_KeyDown;
            mKeyboardListener.KeyUp += OnKeyboardListener_KeyUp;

            // Subscribed last, so the close cleanup only applies to a window that was actually
            // shown.
            mOperWindow.WindowHasClosedEvent += OnOperationWindow_WindowHasClosedEvent;
        }

        /// <summary>
        /// Key handling is queued asynchronously on the main window's dispatcher. The queued code
        /// checks mOperWindow again because the window may have closed in the meantime. A key is
        /// forwarded only while the main window is active or the operation window has focus. The
        /// key is converted from WPF to the shared key value and then to WinForms Keys, and is
        /// passed with an empty Message.
        /// </summary>
        private void OnKeyboardListener_KeyDown(object sender, fmWPFApp.Interaction.WPF.RawKeyEventArgs args)
        {
            if (mMainWindow == null)
            {
                return;
            }
            mMainWindow.Dispatcher.BeginInvoke(
                new System.Threading.ThreadStart(() =>
                {
                    if (mOperWindow != null && (mMainWindow.IsActive || mOperWindow.ContainsFocus))
                    {
                        Message msg = new Message();
                        Keys keys = fmInterfaceBase.Interaction.WinForms.WinFormsConverters.ConvertKeyValue(fmWPFApp.Interaction.WPF.WPFConverters.ConvertKeyValue(args.Key));
                        mOperWindow.ExternalProcessCmdKey(ref msg, keys);
                    }
                }));
        }

        /// <summary>
        /// Key releases are not forwarded; the handler exists so it can be detached together with
        /// KeyDown.
        /// </summary>
        private void OnKeyboardListener_KeyUp(object sender, fmWPFApp.Interaction.WPF.RawKeyEventArgs args)
        {
        }

        /// <summary>
        /// The closed handler is removed before Close so that closing cannot call this handler
        /// again. After that the current command ends, the main window leaves edit-operation mode,
        /// the listener is disposed, and the main window is activated again.
        /// </summary>
        private void OnOperationWindow_WindowHasClosedEvent(string panelName, string panelNameParent)
        {
            if (mOperPanel != null)
            {
                mOperPanel.OnOperationPanelButtonClicked -= OnOperationPanelButtonClicked;
                mOperPanel = null; // not owned
            }

            if (mOperWindow != null)
            {
                mOperWindow.WindowHasClosedEvent -= OnOperationWindow_WindowHasClosedEvent;

                mOperWindow.Close();
                mOperWindow = null;
            }
            // end current command
            CommandHandler.GetInstance().EndCurrentCommand();
            (Globals.GetInstance().GetMainAppWindow() as meltaNorWindow).HandleEditOperation(false);

            if (mKeyboardListener != null)
            {
                mKeyboardListener.KeyDown -= OnKeyboardListener_KeyDown;
                mKeyboardListener.KeyUp -= OnKeyboardListener_KeyUp;
                mKeyboardListener.Dispose();
                mKeyboardListener = null;
            }
            if (mMainWindow != null)
            {
                mMainWindow.Activate();
            }
        }

        /// <summary>
        /// Subscribed per panel only so the show and close paths have a handler to attach and
        /// detach; clicks cause no action here.
        /// </summary>
        protected void OnOperationPanelButtonClicked(string id)
        {
        }

        /// <summary>
        /// Gives macros the tray scene's model, or null when there is no view handler or no tray
        /// scene view.
        /// </summary>
        protected Sylenix.Dental.BlankModel OnMacro_GetBlankModelLoadParts()
        {
            TraySceneView sceneview = ModelViewHandler.Instance?.TraySceneView;
            if (sceneview == null)
            {
                return null;
            }
            return sceneview.Model;
        }

        /// <summary>
        /// Allows external delete whenever a command context is given; a null context refuses it.
        /// </summary>
        private bool OnDeleteCanBeExeExternal(CommandContext cc)
        {
            if (cc == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Always asks for all parts to be calculated, whatever the context.
        /// </summary>
        private RunCalculateToolpaths.PartsToCalcMode OnRunCalculateToolpaths_GetPartsToCalcMode(CommandContext cc)
        {
            return RunCalculateToolpaths.PartsToCalcMode.CalcAll;
        }

        private LoadObjectHandler OnCreateLoadObject()
        {
            // Works as a one-shot handler: it detaches itself first, so later requests no longer
            // reach it, and then returns a new chairside handler.
            LoadObjectHandler.CreateLoadObject -= OnCreateLoadObject;

            return ChairsideLoadObjectHandler.CreateHandler();
        }
    }
}
