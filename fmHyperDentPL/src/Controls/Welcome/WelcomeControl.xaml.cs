/*
 * A welcome page that shows up to three buttons (load part, open model, show help) and hands
 * control on to the wizard when one is pressed. Each button's visibility comes from a
 * WelcomeActivities flag set. The buttons are found by name in the visual tree once the control
 * has loaded, and their click handlers are wired there. Destroy unwires those handlers again, so
 * it should be called before the control is dropped. Loading a part or opening a model ends the
 * welcome wizard step and switches the step manager to the matching next step. The control is its
 * own DataContext, so its view can bind to the version text and the fixed button sizes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using fmWPFBase;
using fmWPFBase.Interfaces;
using fmWPFBase.Utilities;
using fmWPFBase.Settings;
using fmWPFApp.UserInterface;
using fmInterfaceBase.Commands;
using fmInterfaceBase.AppLogic;
using System.Text;
using Sylenix.Dental;

namespace meltaNor.Controls
{
    /// <summary>
    /// Interaktionslogik für WelcomeControl.xaml
    /// </summary>
    public partial class WelcomeControl :
        UserControl,
        IDestroyable
    {
        //----------------------------------------------------

        private WelcomeActivities mActivities;
        /// <summary>
        /// Records which way the user left the welcome page. It is set by LoadPart and OpenModel
        /// and stays at the enum's default, None, until one of them runs.
        /// </summary>
        protected LoadMode mLoadMode;
        /// <summary>
        /// The flags are only read in the Loaded handler, so assigning new activities after the
        /// control has loaded does not change which buttons are visible. WelcomeWindow assigns them
        /// right after loading the control, before it is shown.
        /// </summary>
        public WelcomeActivities Activities
        {
            get
            {
                return mActivities;
            }
            set
            {
                mActivities = value;
            }
        }
        //----------------------------------------------------

        #region constructors

        public WelcomeControl() :
            this(new WelcomeActivities() { LoadPart = true, OpenModel = true, ShowHelp = false, CloseWelcome = false, CloseApp = true })
        { }

        /// <summary>
        /// The activities are stored before InitializeComponent. Setting DataContext to the control
        /// itself lets the XAML bind to VersionText, ButtonWidth and ButtonHeight.
        /// </summary>
        public WelcomeControl(WelcomeActivities activities)
        {
            //----------------------------------------------------------------

            mActivities = activities;

            InitializeComponent();
            this.DataContext = this;
            this.Loaded += WelcomeControl_Loaded;
        }
        private void WelcomeControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The handler unsubscribes itself first, so the buttons are wired only once even if
            // Loaded fires again when the control is re-added to a visual tree.
            this.Loaded -= WelcomeControl_Loaded;
            // FindChild yields null when no button has that name. That button is then neither
            // wired nor shown or hidden.
            Button partLoad = VisualUtil.FindChild<Button>(this, "loadPartButton");
            if (partLoad != null)
            {
                partLoad.Click += OnPartLoadClick;
                // Collapsed rather than Hidden, so a disabled activity takes no layout space.
                partLoad.Visibility = Activities.LoadPart ? Visibility.Visible : Visibility.Collapsed;
            }

            Button prjLoad = VisualUtil.FindChild<Button>(this, "openModelButton");
            if (prjLoad != null)
            {
                prjLoad.Click += OnOpenProjectClick;
                prjLoad.Visibility = Activities.OpenModel ? Visibility.Visible : Visibility.Collapsed;
            }

            Button showHelp = VisualUtil.FindChild<Button>(this, "showHelpButton");
            if (showHelp != null)
            {
                showHelp.Click += OnShowHelpClick;
                showHelp.Visibility = Activities.ShowHelp ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Built anew on each read. It holds an optional customization line, then the application
        /// name, then a localized "Version: " label followed by the version. If
        /// AppGlobals.Instance() returns null, the result is an empty string.
        /// </summary>
        public string VersionText
        {
            get
            {
                StringBuilder builder = new StringBuilder();
                AppGlobals globals = AppGlobals.Instance();
                if (globals != null)
                {
                    // The globals object is read as Sylenix.Dental.Properties to fetch the
                    // customization value. That value is used only when it is a non-empty string.
                    object customizationObj = ((Sylenix.Dental.Properties)globals).GetValue("aboutTextPredecessor");
                    if (customizationObj != null && customizationObj is string && !String.IsNullOrEmpty(customizationObj as string))
                    {
                        builder.AppendLine(customizationObj as string);
                    }

                    builder.AppendLine(globals.AppName());

                    builder.Append(fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Form_Dialog_About_Version", "Version"));
                    builder.Append(": ");
                    builder.Append(globals.AppVersion());
                }
                // Turns literal two-character escape sequences, as stored in text settings, into
                // real line breaks. The "\r\n" form is replaced first; otherwise its "\n" part
                // would be replaced alone and leave a stray "\r" in the text.
                return builder.ToString().Replace("\\r\\n", Environment.NewLine).Replace("\\n", Environment.NewLine);
            }
        }

        #endregion

        #region events

        private void OnPartLoadClick(object sender, RoutedEventArgs e)
        {
            LoadPart();
        }

        private void OnOpenProjectClick(object sender, RoutedEventArgs e)
        {
            OpenModel();
        }

        private void OnShowHelpClick(object sender, RoutedEventArgs e)
        {
            ShowHelp();
        }

        #endregion

        /// <summary>
        /// The welcome step is ended before the manager is sent to the load-parts step.
        /// </summary>
        public void LoadPart()
        {
            mLoadMode = LoadMode.Part;

            meltaNor.Companion.WizardStep_Welcome.Instance.StepEnd();
            meltaNor.Companion.WizardStepManager.Instance.SetToWizardStep(meltaNor.Companion.WizardStep_LoadParts.ID);

        }

        /// <summary>
        /// Also called by WelcomeWindow's "cancel" toolbar button. It ends the welcome step and
        /// moves the wizard to the open-model step.
        /// </summary>
        public void OpenModel()
        {
            mLoadMode = LoadMode.Project;

            meltaNor.Companion.WizardStep_Welcome.Instance.StepEnd();
            meltaNor.Companion.WizardStepManager.Instance.SetToWizardStep(meltaNor.Companion.WizardStep_OpenModel.ID);
        }

        #region toolbar events

        public void ShowHelp()
        {
            // Help is shown by sending a ShowHelpFile command through the shared command handler;
            // the control opens nothing itself.
            CommandHandler.GetInstance().CommandExe(new ShowHelpFile());
        }

        #endregion

        #region private methods

        private void HandleLoadProcessReactions()
        {

        }

        #endregion

        //----------------------------------------------------

        #region public methods

        public void InitUserActionRecordings()
        {
        }
        public void ReleaseUserActionRecordings()
        {
        }

        public enum LoadMode
        {
            None,
            Part,
            Project
        }
        //----------------------------------------------------
        public double ButtonWidth
        {
            // Fixed sizes in device-independent units, exposed for binding through the control's
            // DataContext.
            get
            {
                return 172;
            }
        }
        public double ButtonHeight
        {
            get
            {
                return 86;
            }
        }

        /// <summary>
        /// Mirrors the Loaded handler by detaching the same three click handlers from the same
        /// named buttons. The Loaded subscription is also removed in case Loaded never fired;
        /// removing a handler that was never added has no effect.
        /// </summary>
        public void Destroy()
        {
            this.Loaded -= WelcomeControl_Loaded;

            Button partLoad = VisualUtil.FindChild<Button>(this, "loadPartButton");
            if (partLoad != null)
            {
                partLoad.Click -= OnPartLoadClick;
            }

            Button prjLoad = VisualUtil.FindChild<Button>(this, "openModelButton");
            if (prjLoad != null)
            {
                prjLoad.Click -= OnOpenProjectClick;
            }

            Button showHelp = VisualUtil.FindChild<Button>(this, "showHelpButton");
            if (showHelp != null)
            {
                showHelp.Click -= OnShowHelpClick;
            }
        }

        #endregion
    }
}
