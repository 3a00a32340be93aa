/*
 * Keeps the main window in step with the active scene view of ModelViewHandler. The constructor
 * subscribes to the handler's initialize and changed events. On initialize it hands over to
 * WizardStepManager once. On each view change, OnModelViewChanged swaps the view into the window's
 * views grid, sets up the optional split-screen tray, the operation header and toolbar, the
 * context menu and the command toolbar, then rebuilds key and navigation bindings. Key bindings
 * come from walking the window's main and top-bar containers for command buttons; the KeyBindings
 * created are kept in mMainContainerBindings so the next pass can remove them, and each button
 * seen is kept in mButtonsToBind with a visibility handler so a button that appears later gets
 * bound then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Ink;
using System.Windows.Media.TextFormatting;
using fmHyperDent;
using meltaNor.Companion;
using fmHyperDentWPF.AppLogic;
using fmInterfaceBase.Interaction.Events;
using fmInterfaceBase.Interaction.Graphics;

using fmWPFApp;
using fmWPFApp.AppLogic;

using fmWPFBase.Controls.UserControls;
using fmWPFBase.Interfaces;
using fmWPFBase.Utilities;
using Xceed.Wpf.Toolkit;
using fmWPFApp.Interaction.WPF;

namespace meltaNor.AppLogic
{
    public partial class ModelViewListener : IDestroyable
    {
        /// <summary>
        /// Raised through OnNavigationChanged with the flag that method receives.
        /// </summary>
        public event WPFNavigationBinding.NavigationChangedHandler NavigationChanged;

        /// <summary>
        /// Scene view from the OnModelViewChanged call made with isFirstUse set; its model view
        /// carries the context-menu open and query handlers.
        /// </summary>
        private SceneView mFirstSceneView;
        /// <summary>
        /// Scene view from the previous OnModelViewChanged call; passed to UpdateNavigationBindings
        /// as the prior view before being replaced.
        /// </summary>
        private SceneView mLastSceneView;

        /// <summary>
        /// KeyBindings created by the last binding pass, held so UpdateMainContainerButtonBindings
        /// can remove them from the window before binding again; created on first use.
        /// </summary>
        private List<KeyBinding> mMainContainerBindings;
        /// <summary>
        /// Every CommandButton seen during binding passes, visible or not, each listed once so its
        /// IsVisibleChanged handler is attached a single time.
        /// </summary>
        private List<object> mButtonsToBind;

        //-------------------------------------------------------------------------

        public ModelViewListener()
        {
            ModelViewHandler mvHandler = fmHyperDentWPF.AppLogic.ModelViewHandler.Instance;
            mvHandler.ModelViewIntializeEvent += OnModelViewIntialize;
            mvHandler.ModelViewChangedEvent += OnModelViewChanged;
            // Handlers are attached before Intialize is called so an event raised during that call
            // is not missed.
            mvHandler.Intialize();
        }

        //-------------------------------------------------------------------------
        public void OnLoad()
        {
            // Bind MainWindow bindings
            UpdateMainContainerButtonBindings();

            // Bind Back and Forward buttons (Mouse, Touchscreen)
            UpdateNavigationBindings(ModelViewHandler.Instance.CurrentSceneView, mLastSceneView);
        }

        //-------------------------------------------------------------------------
        protected void OnModelViewIntialize()
        {
            ModelViewHandler mvHandler = fmHyperDentWPF.AppLogic.ModelViewHandler.Instance;
            // Detaches itself so the wizard is told to initialize its model views only once, even
            // if the event is raised again.
            mvHandler.ModelViewIntializeEvent -= OnModelViewIntialize;

            WizardStepManager wsManager = WizardStepManager.Instance;
            wsManager.OnInitializeModelViews();
        }

        //-------------------------------------------------------------------------
        protected void OnOpenContextMenu(fmInterfaceBase.Interaction.Events.MouseEventArgs e)
        {
            // for some reason, windows is loosing it's sense the original positioning of this contextmenu was decided off a mouse click.
            fmAppWindow appWindow = fmWPFBase.Globals.GetInstance().GetMainAppWindow() as fmAppWindow;
            // The menu is opened directly; if the window is not an fmAppWindow or has no context
            // menu, the request is ignored.
            if (appWindow != null && appWindow.AppContextMenu != null)
            {
                appWindow.AppContextMenu.IsOpen = true;
            }
        }

        //-------------------------------------------------------------------------
        private bool OnIsContextMenuOpened()
        {
            fmAppWindow appWindow = fmWPFBase.Globals.GetInstance().GetMainAppWindow() as fmAppWindow;
            // Reports open only when the window and its context menu exist and the menu is
            // visible; any missing piece gives false.
            return (appWindow != null && appWindow.AppContextMenu != null && appWindow.AppContextMenu.IsVisible);
        }

        //-------------------------------------------------------------------------
        protected void OnModelViewChanged(SceneView sceneView, bool isFirstUse)
        {
            // A scene without a model view has nothing to place in the grid, so the whole update,
            // including context menu and bindings, is skipped and mLastSceneView is left
            // unchanged.
            if (sceneView == null || sceneView.ModelView == null)
            {
                return;
            }

            meltaNorWindow appHDLWindow = fmWPFBase.Globals.GetInstance().GetMainAppWindow() as meltaNorWindow;
            // All layout below depends on the meltaNor window; with another window type nothing is
            // changed.
            if (appHDLWindow == null)
            {
                return;
            }

            // Context-menu handlers go only on the first scene view's model view; later views get
            // no such subscription here.
            if (isFirstUse)
            {
                mFirstSceneView = sceneView;

                // Line order priority
                mFirstSceneView.ModelView.OpenContextMenu += OnOpenContextMenu;
                mFirstSceneView.ModelView.IsContextMenuOpened += OnIsContextMenuOpened;
            }

            if (appHDLWindow.viewsGrid != null)
            {
                // Find all modelview's
                List<UIElement> removeElements = new List<UIElement>();

                // Candidates are collected first because removing from Children while enumerating
                // it would change the collection under the loop.
                foreach (UIElement childUI in appHDLWindow.viewsGrid.Children)
                {
                    // Only IModelView children are taken out; other grid children stay.
                    if (childUI != null && childUI is IModelView)
                    {
                        removeElements.Add(childUI);
                    }
                }

                // Remove all modelview's
                foreach (UIElement removeUI in removeElements)
                {
                    if (removeUI != null)
                    {
                        appHDLWindow.viewsGrid.Children.Remove(removeUI);
                    }
                }

                // Default layout: column 0 (tray) and column 1 (splitter) shrink to zero and
                // column 2 takes all the width, so the single model view fills the grid.
                appHDLWindow.viewsGrid.ColumnDefinitions[0].Width = new GridLength(0, GridUnitType.Star);
                appHDLWindow.viewsGrid.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Pixel);
                appHDLWindow.viewsGrid.ColumnDefinitions[2].Width = new GridLength(1, GridUnitType.Star);

                // Add the new one
                Grid.SetColumn(sceneView.ModelView as UIElement, 2);
                // The model view is given column 2 before it is added, so it lands in the
                // right-hand area whether or not the split layout follows.
                appHDLWindow.viewsGrid.Children.Add(sceneView.ModelView as UIElement);


                // Split screen to operation
                BlankSceneView blankSceneView = sceneView as BlankSceneView;

                // Split screen needs a blank scene view that has a tray and asks for it; any other
                // view keeps the single-column layout.
                if (blankSceneView != null && blankSceneView.ModelViewTray != null && blankSceneView.UseSplitScreen)
                {
                    // Split layout: star widths 1 and 2 share what is left after the 5 pixel
                    // splitter, so a 905 pixel grid gives the tray 300 pixels and the model view
                    // 600.
                    appHDLWindow.viewsGrid.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
                    appHDLWindow.viewsGrid.ColumnDefinitions[1].Width = new GridLength(5, GridUnitType.Pixel);
                    appHDLWindow.viewsGrid.ColumnDefinitions[2].Width = new GridLength(2, GridUnitType.Star);

                    Grid.SetColumn(blankSceneView.ModelViewTray as UIElement, 0);
                    appHDLWindow.viewsGrid.Children.Add(blankSceneView.ModelViewTray as UIElement);

                   
                    // The splitter is only made visible here; this method does not hide it for
                    // views without split screen.
                    if (appHDLWindow.viewsSplitter != null)
                    {
                        appHDLWindow.viewsSplitter.Visibility = Visibility.Visible;
                    }

                }
            }

            // Connector steps doesn't show operations
            WizardStep currentStep = WizardStepManager.Instance?.WizardStep_Current;
            // With no current wizard step, the operation area is treated as hidden.
            bool showOperations = currentStep != null && currentStep.ShowOperations;

            if (appHDLWindow.operationHeaderGrid != null)
            {
                // The header shows only once ModelViewHandler is initialized and the step allows
                // operations.
                appHDLWindow.operationHeaderGrid.Visibility = ModelViewHandler.Instance.IsInitialized && showOperations ? Visibility.Visible : Visibility.Collapsed;
            }

            // Label and operation view are refreshed only after initialization; before that, the
            // text block and grid keep their content.
            if (ModelViewHandler.Instance.IsInitialized)
            {
                if (appHDLWindow.operationTextBlock != null)
                {
                    fmWPFBase.Converter.LanguageConverter.SetLanguageBinding(appHDLWindow.operationTextBlock, System.Windows.Controls.TextBlock.TextProperty, showOperations ? sceneView.Label : null);
                }

                if (appHDLWindow.operationGrid != null)
                {
                    // clear whole grid
                    appHDLWindow.operationGrid.Children.Clear();

                    // The grid is cleared first, so hiding operations or a view without an
                    // OperationView leaves it empty.
                    if (showOperations && sceneView.OperationView != null)
                    {
                        // Update Operation toolbar
                        appHDLWindow.operationGrid.Children.Add(sceneView.OperationView as UIElement);
                    }
                }
            }

            // Update ContextMenu
            System.Windows.Controls.ContextMenu newContextMenu = null;
            bool showCommands = true;

            // The three prepare IDs share one menu and also hide the command toolbar; the other
            // listed IDs get their own menu and keep the toolbar shown; any other ID falls to the
            // main menu below.
            switch (sceneView.ID)
            {
                case "prepare":
                case "prepareNested":
                case "prepareInqueue":
                    newContextMenu = ContextMenuHandler.Instance.GetContextMenuFromID("prepareContextMenu");
                    showCommands = false;
                    break;
                case "nesting":
                    newContextMenu = ContextMenuHandler.Instance.GetContextMenuFromID("nestingContextMenu");
                    break;
                case "blank":
                    newContextMenu = ContextMenuHandler.Instance.GetContextMenuFromID("blankContextMenu");
                    break;
                case "connector":
                    newContextMenu = ContextMenuHandler.Instance.GetContextMenuFromID("connectorContextMenu");
                    break;
                case "checkup":
                    newContextMenu = ContextMenuHandler.Instance.GetContextMenuFromID("checkupContextMenu");
                    break;
                case "calculation":
                    newContextMenu = ContextMenuHandler.Instance.GetContextMenuFromID("calculationContextMenu");
                    break;
            }

            // Show main context menu when no other defined
            if (newContextMenu == null)
            {
                newContextMenu = ContextMenuHandler.Instance.GetMainMenu();
            }

            // Assign context menu
            if (newContextMenu != null)
            {
                // If neither lookup gives a menu, the window keeps the context menu it already
                // had.
                appHDLWindow.AppContextMenu = newContextMenu;
            }

            // Show / hide commands toolbar (right column)
            fmWPFApp.Controls.CommandButtonToolbar commandToolbar = VisualUtil.FindChild<fmWPFApp.Controls.CommandButtonToolbar>(appHDLWindow, "operationToolbar");
            if (commandToolbar != null)
            {
                commandToolbar.Visibility = showCommands ? Visibility.Visible : Visibility.Collapsed;
            }
            // The binding pass runs on every view change, after the new view's controls have been
            // placed.
            UpdateMainContainerButtonBindings();

            // Update Back and Forward buttons (Mouse, Touchscreen)
            UpdateNavigationBindings(sceneView, mLastSceneView);
            // Stored only after the navigation update so that call receives the previous view as
            // its second argument.
            mLastSceneView = sceneView;
        }

        //-------------------------------------------------------------------------
        private void UpdateMainContainerButtonBindings()
        {
            // Without the meltaNor window nothing is removed or rebuilt, and the old bindings stay
            // tracked.
            meltaNorWindow appHDLWindow = fmWPFBase.Globals.GetInstance().GetMainAppWindow() as meltaNorWindow;
            if (appHDLWindow == null)
            {
                return;
            }

            // Delete previous bindings
            if (mMainContainerBindings != null)
            {
                // Each binding from the previous pass is removed from the window and the list is
                // emptied, so the passes below start with no tracked bindings.
                foreach (KeyBinding binding in mMainContainerBindings)
                {
                    if (binding != null)
                    {
                        appHDLWindow.InputBindings.Remove(binding);
                    }
                }
                mMainContainerBindings.Clear();
            }

            // The main container is walked before the top bar; both add to the same binding list.
            UpdateCollectionButtonBindings(appHDLWindow.GetMainContainer());
            UpdateCollectionButtonBindings(appHDLWindow.GetTopBarContainer());   //System ribbon menu
        }

        //-------------------------------------------------------------------------
        private void UpdateCollectionButtonBindings(UIElementCollection collection)
        {
            // A null container is skipped, so a window lacking either area still gets the other
            // one bound.
            if (collection == null)
            {
                return;
            }

            foreach (UIElement containerArea in collection)
            {
                if (containerArea == null)
                {
                    continue;
                }

                List<object> visualNodeList = new List<object>();
                // Collects the child visuals of each area into the list; every non-null node is
                // kept, and HandleCommandButton later ignores those that are not CommandButtons.
                VisualUtil.GetChildVisuals(containerArea, visualNodeList, true);

                if (visualNodeList != null)
                {
                    List<object> buttonList = new List<object>();

                    foreach (object visualNode in visualNodeList)
                    {
                        if (visualNode == null)
                        {
                            continue;
                        }

                        // Add Button
                        buttonList.Add(visualNode);

                        // Check for dropdown content
                        DropDownButton dropDownButton = visualNode as DropDownButton;
                        // Drop-down content is walked separately from its DropDownContent object
                        // so buttons inside a drop-down are bound as well.
                        if (dropDownButton != null)
                        {
                            List<object> dropVisualNodeList = new List<object>();

                            DependencyObject content = dropDownButton.DropDownContent as DependencyObject;
                            if (content != null)
                            {
                                VisualUtil.GetChildVisuals(content, dropVisualNodeList, true);
                                if (dropVisualNodeList != null)
                                {
                                    // Add dropdown buttons
                                    buttonList.AddRange(dropVisualNodeList);
                                }
                            }
                        }
                    }

                    foreach (object btn in buttonList)
                    {
                        if (btn != null)
                        {
                            CommandButton commandButton = btn as CommandButton;
                            HandleCommandButton(commandButton);
                        }
                    }
                }
            }
            return;
        }

        //-------------------------------------------------------------------------
        private void HandleCommandButton(CommandButton button)
        {
            // Buttons without a command have nothing to bind and are not tracked.
            if (button == null || button.Command == null)
            {
                return;
            }

            // Keeps track of buttons that must be visible according to main state
            AddButton(button);

            // Only handle visible buttons
            if (!button.IsVisible)
            {
                // Hidden buttons are tracked but not bound; when one becomes visible,
                // OnIsVisibleChanged runs this method again and binds it then.
                return;
            }

            // A command that is not an AppCommand gives null, which HandleButtonBinding ignores;
            // the shortcut text is still requested with that null.
            fmWPFApp.Commands.AppCommand appCmd = button.Command as fmWPFApp.Commands.AppCommand;

            // Avoid duplicated calls when using SideBar (Buttons must be binded in all lists)
            HandleButtonBinding(appCmd);

            // Shortcut shown in tooltip
            if (string.IsNullOrEmpty(button.InputGestureText))
            {
                // Only an empty gesture text is filled, so text set on the button itself is kept.
                button.InputGestureText = fmWPFApp.UserInterface.UserInterfaceBuilder.GetInstance().GetShortcutText(appCmd);
            }
        }

        //-------------------------------------------------------------------------
        private void HandleButtonBinding(fmWPFApp.Commands.AppCommand appCmd)
        {
            if (appCmd == null)
            {
                return;
            }

            // A null result adds nothing to the tracked list, so there is nothing to remove for
            // that command on the next pass.
            KeyBinding newBinding = fmWPFApp.Commands.WPFCommandUtil.AddInputBinding(appCmd.CmdEntry);
            if (newBinding != null)
            {
                if (mMainContainerBindings == null)
                {
                    mMainContainerBindings = new List<KeyBinding>();
                }
                mMainContainerBindings.Add(newBinding);
            }
        }

        //-------------------------------------------------------------------------
        private void AddButton(object obj)
        {
            if (obj == null)
            {
                return;
            }

            if (mButtonsToBind == null)
            {
                mButtonsToBind = new List<object>();
            }

            CommandButton button = obj as CommandButton;
            // The Contains check keeps each button listed once, so repeated passes do not stack
            // IsVisibleChanged handlers.
            if (button != null && !mButtonsToBind.Contains(obj))
            {
                // Keep track of button
                mButtonsToBind.Add(obj);
    
                // Capture events when button is shown or hidden
                button.IsVisibleChanged += OnIsVisibleChanged;
            }
        }

        //-------------------------------------------------------------------------
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender == null)
            {
                // Fires on both show and hide; on hide, HandleCommandButton returns at its
                // visibility check.
                return;
            }
            CommandButton button = sender as CommandButton;
            HandleCommandButton(button);
        }

        //-------------------------------------------------------------------------
        private void OnNavigationChanged(bool started)
        {
            // The null check skips the call when nothing is subscribed.
            if (NavigationChanged != null)
            {
                NavigationChanged(started);
            }
        }
    }
}
