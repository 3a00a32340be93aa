/*
 * A window that hosts the welcome page inside a toolbar content panel. Its toolbar always gets
 * About and Settings buttons, plus Cancel and Close buttons when the WelcomeActivities flags ask
 * for them. WelcomeControl is then loaded from XAML, given the same flags and added as a static
 * page. Toolbar clicks arrive as string identifiers and are turned into commands for the shared
 * command handler, except Cancel, which calls the control's OpenModel. User action recordings
 * start once the window's source is initialized; on closing they are released, the control is
 * destroyed and the panel is unhooked and disposed.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using meltaNor.Companion;
using fmHyperDentWPF.AppLogic;
using fmHyperDentWPF.Commands;
using fmInterfaceBase.Commands;
using fmWPFBase;
using fmWPFBase.Controls;
using fmWPFBase.Controls.UserControls;
using fmWPFBase.Utilities;
using Sylenix.Dental;
using Sylenix.Utils;
using fmWPFApp.UserInterface;

namespace meltaNor.Controls
{
    /// <summary>
    /// Interaction logic for WelcomeWindow.xaml
    /// </summary>
    public partial class WelcomeWindow
        : fmWPFBase.Window.ExtendedWindow
    {
        /// <summary>
        /// Stays null if the loaded XAML is not a WelcomeControl, which is why every use goes
        /// through a null-conditional call.
        /// </summary>
        protected WelcomeControl mWelcomeControl;

        /// <summary>
        /// The same flags drive both this window's toolbar and the control's buttons.
        /// </summary>
        private WelcomeActivities mActivities;

        public WelcomeWindow() :
            this(new WelcomeActivities() { LoadPart = true, OpenModel = true, ShowHelp = false, CloseWelcome = false, CloseApp = true })
        { }

        /// <summary>
        /// mActivities must be assigned before InitPageContent runs, because that method reads the
        /// flags.
        /// </summary>
        public WelcomeWindow(WelcomeActivities activities)
        {
            mActivities = activities;

            InitializeComponent();
            InitPageContent();
        }

        /// <summary>
        /// Recordings start here rather than in the constructor, after the window's native handle
        /// has been created.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            InitUserActionRecordings();
        }

        /// <summary>
        /// Runs the teardown in this order: recordings are released, the control unwires its
        /// buttons, then the toolbar subscription is removed before the panel is disposed.
        /// </summary>
        private void OnClosing(object sender, CancelEventArgs e)
        {
            ReleaseUserActionRecordings();

            mWelcomeControl?.Destroy();

            if (WelcomeContentPanel != null)
            {
                WelcomeContentPanel.ToolbarButtonClickEvent -= OnWelcomePageToolbarButtonClick;
                WelcomeContentPanel.Dispose();
            }
        }

        #region base class overrides

        /// <summary>
        /// Left empty, and base is not called, so the base window's key handling does not run for
        /// this window.
        /// </summary>
        protected override void ExtendedWindow_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
        }

        protected override void ExtendedWindow_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
        }

        #endregion
        #region init pages

        /// <summary>
        /// Toolbar items are added first and the welcome page after them. The toolbar click
        /// subscription comes last, once everything it can dispatch to exists.
        /// </summary>
        private void InitPageContent()
        {
            //----------------------------------

            WelcomeContentPanel.AddToolBarItem(ToolbarContentPanel.ToolbarSide.Left, "info", new LocString("Menu_Help_About", "About"), new LocString("Menu_Help_About", "About"), new LocString("Renritro_About_Description", "Informations for FOLLOW-ME! - hyperDENT Renritro"), "info_32", ToolbarContentPanel.InteractionType.Button, null);
            WelcomeContentPanel.AddToolBarItem(ToolbarContentPanel.ToolbarSide.Left, "settings", new LocString("Menu_Settings", "Settings"), new LocString("Menu_Settings", "Settings"), new LocString("Renritro_Settings_Label", "Edit application settings"), "settings_32", ToolbarContentPanel.InteractionType.Button, null);

            // With the default activities (CloseWelcome false, CloseApp true), only Close is added
            // on the right.
            if (mActivities.CloseWelcome)
            {
                WelcomeContentPanel.AddToolBarItem(ToolbarContentPanel.ToolbarSide.Right, "cancel", new LocString("General_Cancel", "Cancel"), new LocString("General_Cancel", "Cancel"), new LocString("Renritro_Workflow_CancelDescr", "Cancel workflow and open an existing model"), "exit", ToolbarContentPanel.InteractionType.Button, null);
            }

            if (mActivities.CloseApp)
            {
                WelcomeContentPanel.AddToolBarItem(ToolbarContentPanel.ToolbarSide.Right, "close", new LocString("General_Close", "Close"), new LocString("General_Close", "Close"), new LocString("Renritro_Close", "Close hyperDENT Renritro"), "delete", ToolbarContentPanel.InteractionType.Button, null);
            }


            // The control is created through the user interface builder from its XAML file name
            // rather than with new.
            UIElement child = UserInterfaceBuilder.GetInstance().LoadControl("WelcomeControl.xaml");
            if (child != null)
            {
                mWelcomeControl = child as WelcomeControl;
                if (mWelcomeControl != null)
                {
                    mWelcomeControl.Activities = mActivities;
                    // The page text depends on whether opening a model is offered. With the
                    // default activities OpenModel is true, so the text mentions both loading a
                    // part and choosing an existing clamping situation.
                    LocString description = mActivities.OpenModel ? new LocString("Renritro_Workflow_LoadPartOrProject", "To begin, load a part or choose an existing clamping situation.") : new LocString("Renritro_Workflow_LoadPart", "Begin the workflow by loading a part.");
                    WelcomeContentPanel.AddStaticPage(new LocString("Renritro_Welcome_Label", "Welcome to hyperDENT Renritro"), description, "app_icon", mWelcomeControl);
                }
            }

            WelcomeContentPanel.ToolbarButtonClickEvent += OnWelcomePageToolbarButtonClick;
        }

        /// <summary>
        /// The identifiers match those passed to AddToolBarItem. Any other identifier is ignored.
        /// </summary>
        private void OnWelcomePageToolbarButtonClick(object sender, string identifier)
        {
            if (string.Equals(identifier, "info"))
            {
                CommandHandler.GetInstance().CommandExe(new ShowAboutInfo());
            }
            else if (string.Equals(identifier, "settings"))
            {
                CommandHandler.GetInstance().CommandExe(new SettingsDialog());

            }
            else if (string.Equals(identifier, "cancel"))
            {
                // Cancel leaves the welcome page the same way the open-model button does. If the
                // control failed to load, nothing happens.
                mWelcomeControl?.OpenModel();
            }
            else if (string.Equals(identifier, "close"))
            {
                CommandHandler.GetInstance().CommandExe(new CloseApp());
            }
        }



        #endregion

        #region methods

        protected virtual void InitUserActionRecordings()
        {
            mWelcomeControl?.InitUserActionRecordings();
        }

        protected virtual void ReleaseUserActionRecordings()
        {
            mWelcomeControl?.ReleaseUserActionRecordings();
        }

        #endregion

    }
}
