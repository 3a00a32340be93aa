/*
 * Reacts to the model-view handler's scene switches by rearranging the main window. It swaps the
 * scene's model view into the views grid (plus a tray for split-screen blank scenes), shows or
 * hides the operation panel, picks the context menu and toolbar visibility from the scene ID, and
 * rebuilds key bindings. The constructor subscribes to the handler's initialize and changed events
 * before calling its Intialize, so those handlers can run during construction. Key bindings taken
 * from command buttons in the main and top-bar containers are kept so each rebuild can first
 * remove the previous set. mLastSceneView carries the previous scene into UpdateNavigationBindings
 * alongside the new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using fmWPFBase.Controls.UserControls;
using fmHyperDentWPF.AppLogic;
using fmInterfaceBase.Interaction.Graphics;
using fmWPFApp.AppLogic;
using dorvaVia.Companion;
using fmWPFBase.Utilities;
using System.Windows;
using System.Windows.Controls;
using fmWPFBase;
using fmInterfaceBase.Interaction.Events;
using fmWPFBase.Interfaces;
using fmUtilities;
using fmWPFApp.UserInterface;
using fmWPFApp.Controls;
using dorvaVia.Controls;
using System.Windows.Controls.Primitives;
using fmWPFApp;
using fmWPFApp.Commands;
using fmWPFApp.Interaction.WPF;
using Xceed.Wpf.Toolkit;
using MouseEventArgs = fmInterfaceBase.Interaction.Events.MouseEventArgs;

namespace dorvaVia.AppLogic
{
    public partial class ModelViewListener : IDestroyable
    {
        #region Fields

        /// <summary>
        /// Scene view received on first use; the context-menu open and query handlers are attached
        /// to its model view.
        /// </summary>
        private SceneView mFirstSceneView;
        /// <summary>
        /// Scene from the previous completed OnModelViewChanged call, passed as the old scene to
        /// UpdateNavigationBindings; null until the first change completes.
        /// </summary>
        private SceneView mLastSceneView;
        /// <summary>
        /// Key bindings this listener added to the main window in the last rebuild, so the next
        /// rebuild removes exactly those; created lazily by HandleButtonBinding.
        /// </summary>
        private List<KeyBinding> mMainContainerBindings;
        /// <summary>
        /// Command buttons already subscribed to IsVisibleChanged; the Contains check keeps a
        /// button from being subscribed twice.
        /// </summary>
        private List<Object> mButtonsToBind;

        #endregion

        #region Constructors

        public ModelViewListener ()
        {
            // Subscribing before Intialize is called lets events raised during initialization
            // reach this listener.
            ModelViewHandler.Instance.ModelViewIntializeEvent += OnModelViewIntialize;
            ModelViewHandler.Instance.ModelViewChangedEvent += OnModelViewChanged;

            ModelViewHandler.Instance.Intialize();
        }

        #endregion
        #region Internal

        /// <summary>
        /// Rebuilds button key bindings and navigation bindings for the handler's current scene,
        /// with mLastSceneView as the previous one.
        /// </summary>
        public void OnLoad ()
        {
            UpdateMainContainerButtonBindings();
            UpdateNavigationBindings(ModelViewHandler.Instance.CurrentSceneView, mLastSceneView);
        }

        protected void OnModelViewIntialize ()
        {
            // Unsubscribing here makes the wizard-step initialization run only for the first
            // initialize event.
            ModelViewHandler.Instance.ModelViewIntializeEvent -= OnModelViewIntialize;

            WizardStepManager.Instance.OnInitializeModelViews();
        }

        /// <summary>
        /// Opens the app context menu when the model view asks for it; does nothing if the main
        /// window is not an fmAppWindow or has no menu.
        /// </summary>
        protected void OnOpenContextMenu (MouseEventArgs e)
        {
            fmAppWindow appWindow = Globals.GetInstance().GetMainAppWindow() as fmAppWindow;
            if (appWindow != null && appWindow.AppContextMenu != null)
            {
                appWindow.AppContextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// Answers the model view's query of whether the app context menu is visible; false when
        /// the window or menu is missing.
        /// </summary>
        private Boolean OnIsContextMenuOpened ()
        {
            fmAppWindow appWindow = Globals.GetInstance().GetMainAppWindow() as fmAppWindow;
            return (appWindow != null && appWindow.AppContextMenu != null && appWindow.AppContextMenu.IsVisible);
        }

        protected void OnModelViewChanged (SceneView sceneView, Boolean isFirstUse)
        {
            // Early returns here and below leave the layout and mLastSceneView unchanged.
            if (sceneView == null || sceneView.ModelView == null)
            {
                return;
            }

            dorvaViaWindow appWindow = Globals.GetInstance().GetMainAppWindow() as dorvaViaWindow;
            if (appWindow == null)
            {
                return;
            }

            // Context-menu handlers are attached only on first use, to that scene's model view.
            if (isFirstUse)
            {
                mFirstSceneView = sceneView;

                mFirstSceneView.ModelView.OpenContextMenu += OnOpenContextMenu;
                mFirstSceneView.ModelView.IsContextMenuOpened += OnIsContextMenuOpened;
            }

            if (appWindow.viewsGrid != null)
            {
                // Model views are collected first and removed in a second loop, because removing
                // from Children while enumerating it would break the enumeration.
                List<UIElement> modelViewsInGrid = new List<UIElement>();

                foreach (UIElement element in appWindow.viewsGrid.Children)
                {
                    if (element != null && element is IModelView)
                    {
                        modelViewsInGrid.Add(element);
                    }
                }

                foreach (UIElement element in modelViewsInGrid)
                {
                    if (element != null)
                    {
                        appWindow.viewsGrid.Children.Remove(element);
                    }
                }

                // Default layout: column 0 and the splitter column shrink to zero and the model
                // view fills column 2.
                appWindow.viewsGrid.ColumnDefinitions[0].Width = new GridLength(0, GridUnitType.Star);
                appWindow.viewsGrid.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Pixel);
                appWindow.viewsGrid.ColumnDefinitions[2].Width = new GridLength(1, GridUnitType.Star);
                Grid.SetColumn(sceneView.ModelView as UIElement, 2);
                appWindow.viewsGrid.Children.Add(sceneView.ModelView as UIElement);

                BlankSceneView blankSceneView = sceneView as BlankSceneView;
                // Split screen for a blank scene with a tray: widths 1* and 2* give the tray one
                // third and the model view two thirds, with a 5-pixel splitter column between
                // them.
                if (blankSceneView != null && blankSceneView.ModelViewTray != null && blankSceneView.UseSplitScreen)
                {
                    appWindow.viewsGrid.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
                    appWindow.viewsGrid.ColumnDefinitions[1].Width = new GridLength(5, GridUnitType.Pixel);
                    appWindow.viewsGrid.ColumnDefinitions[2].Width = new GridLength(2, GridUnitType.Star);
                    Grid.SetColumn(blankSceneView.ModelViewTray as UIElement, 0);

                    appWindow.viewsGrid.Children.Add(blankSceneView.ModelViewTray as UIElement);

                    if (appWindow.viewsSplitter != null)
                    {
                        appWindow.viewsSplitter.Visibility = Visibility.Visible;
                    }
                }
            }

            // Operations show only when a current wizard step exists and its ShowOperations is
            // true.
            WizardStep wizardStep = WizardStepManager.Instance != null ? WizardStepManager.Instance.WizardStep_Current : null;
            Boolean showOperations = wizardStep != null ? wizardStep.ShowOperations : false;

            if (appWindow.operationHeaderGrid != null)
            {
                appWindow.operationHeaderGrid.Visibility = (ModelViewHandler.Instance.IsInitialized && showOperations) ? Visibility.Visible : Visibility.Collapsed;
            }

            if (ModelViewHandler.Instance.IsInitialized)
            {
                if (appWindow.operationTextBlock != null)
                {
                    appWindow.operationTextBlock.Text = String.Empty;
                    appWindow.operationHeaderGrid.Visibility = Visibility.Collapsed;
                }

                // The operation grid is emptied on every change and refilled with this scene's
                // operation view only when operations are shown.
                if (appWindow.operationGrid != null)
                {
                    appWindow.operationGrid.Children.Clear();
                    if(showOperations && sceneView.OperationView != null)
                    {
                        appWindow.operationGrid.Children.Add(sceneView.OperationView);
                    }
                }
            }

            ContextMenu contextMenu = null;
            Boolean showMainMenu = true;

            // The three prepare scenes share one menu and also hide the operation toolbar; an
            // unlisted ID leaves the menu null, so the main menu is used.
            switch (sceneView.ID)
            {
                case "prepare":
                case "prepareNested":
                case "prepareInqueue": 
                    contextMenu = ContextMenuHandler.Instance.GetContextMenuFromID("prepareContextMenu");
                    showMainMenu = false;
                    break;
                case "nesting":
                    contextMenu = ContextMenuHandler.Instance.GetContextMenuFromID("nestingContextMenu");
                    break;
                case "blank":
                    contextMenu = ContextMenuHandler.Instance.GetContextMenuFromID("blankContextMenu");
                    break;
                case "connector":
                    contextMenu = ContextMenuHandler.Instance.GetContextMenuFromID("connectorContextMenu");
                    break;
                case "checkup":
                    contextMenu = ContextMenuHandler.Instance.GetContextMenuFromID("checkupContextMenu");
                    break;
                case "loadpart":
                    contextMenu = ContextMenuHandler.Instance.GetContextMenuFromID("loadPartContextMenu");
                    break;
                case "calculation":
                    contextMenu = ContextMenuHandler.Instance.GetContextMenuFromID("calculationContextMenu");
                    break;
            }

            if (contextMenu == null)
            {
                contextMenu = ContextMenuHandler.Instance.GetMainMenu();
            }

            // If even the main menu is missing, the window keeps its previous context menu.
            if (contextMenu != null)
            {
                appWindow.AppContextMenu = contextMenu;
            }

            CommandButtonToolbar toolbar = VisualUtil.FindChild<CommandButtonToolbar>(appWindow, "operationToolbar");
            if (toolbar != null)
            {
                toolbar.Visibility = showMainMenu ? Visibility.Visible : Visibility.Collapsed;
            }

            // The environment control is visible only when CommonUtil.IsFromBaseType matches
            // NestingSceneView for this scene.
            EnvironmentControl environmentControl = VisualUtil.FindChild<EnvironmentControl>(appWindow, "");
            if (environmentControl != null)
            {
                environmentControl.Visibility = CommonUtil.IsFromBaseType(typeof(NestingSceneView), sceneView) ? Visibility.Visible : Visibility.Collapsed;
            }

            PreparePartMessagesControl preparePartMessagesControl = VisualUtil.FindChild<PreparePartMessagesControl>(appWindow, "");
            if (preparePartMessagesControl != null)
            {
                preparePartMessagesControl.Visibility = 
                    (CommonUtil.IsFromBaseType(typeof(PrepareNestedSceneView), sceneView) || CommonUtil.IsFromBaseType(typeof(PrepareInqueueSceneView), sceneView)) ? 
                    Visibility.Visible : Visibility.Collapsed;
            }

            // Bindings are rebuilt after the layout changes, since button visibility decides which
            // buttons get key bindings; the new scene then becomes the previous one for the next
            // change.
            UpdateMainContainerButtonBindings();
            UpdateNavigationBindings(sceneView, mLastSceneView);

            mLastSceneView = sceneView;
        }

        #endregion

        #region Private

        /// <summary>
        /// Removes every key binding recorded in the last rebuild from the window, then re-scans
        /// the main and top-bar containers; without the removal, bindings would pile up on each
        /// scene change.
        /// </summary>
        private void UpdateMainContainerButtonBindings()
        {
            dorvaViaWindow appWindow = Globals.GetInstance().GetMainAppWindow() as dorvaViaWindow;
            if (appWindow == null)
            {
                return;
            }

            if (mMainContainerBindings != null)
            {
                foreach (KeyBinding keyBinding in mMainContainerBindings)
                {
                    if (keyBinding != null)
                    {
                        appWindow.InputBindings.Remove(keyBinding);
                    }
                }
                mMainContainerBindings.Clear();
            }

            UpdateCollectionButtonBindings(appWindow.GetMainContainer());
            UpdateCollectionButtonBindings(appWindow.GetTopBarContainer());
        }

        /// <summary>
        /// Walks every visual under each element, also walking the content of drop-down buttons so
        /// buttons placed inside a drop-down are included; each candidate goes to
        /// HandleCommandButton, which ignores anything that is not a CommandButton with a command.
        /// </summary>
        private void UpdateCollectionButtonBindings(UIElementCollection collection)
        {
            if (collection == null)
            {
                return;
            }

            foreach (UIElement element in collection)
            {
                if (element != null)
                {
                    List<Object> visuals = new List<Object>();
                    VisualUtil.GetChildVisuals(element, visuals, true);

                    if (visuals != null)
                    {
                        List<Object> possibleButtons = new List<Object>();

                        foreach (Object visual in visuals)
                        {
                            if (visual != null)
                            {
                                possibleButtons.Add(visual);

                                DropDownButton ddButton = visual as DropDownButton;
                                if (ddButton != null)
                                {
                                    List<Object> ddContentVisuals = new List<Object>();
                                    DependencyObject depObject = (ddButton.DropDownContent != null) ? ddButton.DropDownContent as DependencyObject : null;
                                    if (depObject != null)
                                    {
                                        VisualUtil.GetChildVisuals(depObject, ddContentVisuals, true);

                                        if (ddContentVisuals != null)
                                        {
                                            possibleButtons.AddRange(ddContentVisuals);
                                        }
                                    }
                                }
                            }
                        }

                        foreach (Object visual in possibleButtons)
                        {
                            if (visual != null)
                            {
                                CommandButton button = visual as CommandButton;
                                HandleCommandButton(button);
                            }
                        }
                    }
                }
            }
        }

        private void HandleCommandButton(CommandButton button)
        {
            if (button == null || button.Command == null)
            {
                return;
            }

            // Hidden buttons are still registered, so they are handled again once their visibility
            // changes.
            AddButton(button);

            // A hidden button not used in a toolbar gets no key binding or shortcut text yet.
            if (!button.UsedInToolbar && !button.IsVisible)
            {
                return;
            }
            AppCommand appCmd = button.Command as AppCommand;

            HandleButtonBinding(appCmd);

            //We do this because AttachKeyBindings in the Toolbar forces everywhere ToolTips to be shown, 
            //Because AttachKeyBindings adds KeyBindings to all FE's, Also in containers that are not visible.
            if (String.IsNullOrEmpty(button.InputGestureText))
            {
                // Shortcut text is filled only when none is set, so text already present is kept.
                button.InputGestureText = UserInterfaceBuilder.GetInstance().GetShortcutText(appCmd);
            }
        }


        /// <summary>
        /// Adds a window input binding for the command's entry and records it for removal on the
        /// next rebuild; a null binding is not recorded.
        /// </summary>
        private void HandleButtonBinding(AppCommand appCmd)
        {
            if (appCmd == null)
            {
                return;
            }

            KeyBinding kb = WPFCommandUtil.AddInputBinding(appCmd.CmdEntry);
            if (kb != null)
            {
                if (mMainContainerBindings == null)
                {
                    mMainContainerBindings = new List<KeyBinding>();
                }
                mMainContainerBindings.Add(kb);
            }
        }

        private void AddButton(Object obj)
        {
            if (obj == null)
            {
                return;
            }

            if (mButtonsToBind == null)
            {
                mButtonsToBind = new List<Object>();
            }

            // Only CommandButtons are recorded and subscribed; other objects are ignored.
            CommandButton button = obj as CommandButton;
            if (button != null && !mButtonsToBind.Contains(obj))
            {
                mButtonsToBind.Add(obj);
                button.IsVisibleChanged += OnIsVisibleChanged;
            }
        }

        /// <summary>
        /// Re-runs button handling when a tracked button's visibility changes, so a button that
        /// becomes visible gets its key binding and shortcut text.
        /// </summary>
        private void OnIsVisibleChanged(Object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender == null)
            {
                return;
            }

            CommandButton button = sender as CommandButton;
            HandleCommandButton(button);
        }

        #endregion

        #region Events general

        /// <summary>
        /// Raised through OnNavigationChanged with whether navigation has started.
        /// </summary>
        public event WPFNavigationBinding.NavigationChangedHandler NavigationChanged;

        private void OnNavigationChanged(Boolean started)
        {
            // With no subscribers the call is skipped.
            if (NavigationChanged != null)
            {
                NavigationChanged(started);
            }
        }

        #endregion
    }
}
