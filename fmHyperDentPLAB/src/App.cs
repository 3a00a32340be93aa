namespace dorvaVia {
    using System;
    using System.Collections.Generic;
    
    
    /// <summary>
    ///App class. Implements the public static void Main entry point of your program created by WPF
    ///		</summary>
    public class App : System.Windows.Application {

        private bool _contentLoaded;

        /// <summary>
        /// App
        /// </summary>
        public App() {
            // -----

            // enable passive mode for .net at openmp level (taking precedence over possibly
            // already set parameter in calling script)
            // delete existing previous settings
            System.Environment.SetEnvironmentVariable("OMP_WAIT_POLICY", "passive");

            // Set Application
            InitializeComponent();

            System.Windows.Application application = System.Windows.Application.Current;
            application.ShutdownMode = System.Windows.ShutdownMode.OnMainWindowClose;

            // fit culture settings
            System.Windows.FrameworkElement.LanguageProperty.OverrideMetadata(
                typeof(System.Windows.FrameworkElement),
                new System.Windows.FrameworkPropertyMetadata(
                    System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag)));

            // activate tooltip show on disabled controls
            System.Windows.Controls.ToolTipService.ShowOnDisabledProperty.OverrideMetadata(
                typeof(System.Windows.Controls.Control),
                new System.Windows.FrameworkPropertyMetadata(true));

            // make tootltip stay on screen forever
            System.Windows.Controls.ToolTipService.ShowDurationProperty.OverrideMetadata(typeof(System.Windows.DependencyObject), new System.Windows.FrameworkPropertyMetadata(Int32.MaxValue));
            // -----

            // Enable the usage of visual styles in every native Windows Forms control such as MessageBox controls, because otherwise even with type "MessageBoxType.MB_OK" the caption remains empty...
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);

            // catch main thread exception
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            // Initialize Logger
            Sylenix.Utils.Logger logger = new Sylenix.Utils.Logger($"{nameof(dorvaVia)}.{nameof(App)}");

            // Register CreateGlobalsInstance() event handler
            fmWPFBase.Globals.CreateGlobalsInstance += Globals_CreateGlobalsInstance;

            // Create app
            Sylenix.Dental.hyperDENTApp app = new Sylenix.Dental.hyperDENTApp("hyperDENTPL");

            // add command line arguments
            if (fmHyperDentWPF.AppLogic.CommandLineHandler.CommandLineArgs != null)
            {
                foreach (string commandLineArg in fmHyperDentWPF.AppLogic.CommandLineHandler.CommandLineArgs)
                {
                    if (!String.IsNullOrEmpty(commandLineArg))
                    {
                        logger.Log_Debug($"App(...) - Arg: {commandLineArg}", absFileName:"App.xaml.cs");
                        app.AddCommandlineParameter(commandLineArg);
                    }
                }
            }

            // register to use the CustomMessageBox from library
            InfoBox.CustomMessageBox.ExternalInformationBox += ExternalInformationBox;
            InfoBox.CustomMessageBox.ExternalInformationBoxCheckState += ExternalInformationBoxCheckState;

            // license related variables
            List<fmInterfaceBase.AppLogic.InitMessage> initMessages = new List<fmInterfaceBase.AppLogic.InitMessage>();

            // license related variables
            int nSelectedProduct = 0;
            int checkLicenseOptionsFlags = 0;
            bool bSoftwareLicensing = false;
            string strDefaultLicenseLocation = string.Empty;

            logger.Log_Debug("App(...) - starting GetLicenseOptions(...)", absFileName: "App.xaml.cs");
            try
            {
                // check license using given overlay and location
                fmInterfaceBase.AppLogic.LicenseCheckup.GetLicenseOptions(2, out nSelectedProduct, out checkLicenseOptionsFlags, out bSoftwareLicensing, out strDefaultLicenseLocation, ref initMessages);

                logger.Log_Debug($"App(...) - GetLicenseOptions(...) ended", absFileName: "App.xaml.cs");
            }
            catch (Exception ex)
            {
                logger.Log_Debug($"App(...) - GetLicenseOptions(...) ended with error {ex.Message}", absFileName: "App.xaml.cs");

                fmInterfaceBase.AppLogic.InitMessage initMessageLicenseError = new fmInterfaceBase.AppLogic.InitMessage(new Sylenix.Utils.LocString("Msg_Title_Error", "Error"),
                    new Sylenix.Utils.LocString("...", ex.Message), string.Empty,
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);

                // add init message for display in the code below
                initMessages.Add(initMessageLicenseError);
            }

            if (nSelectedProduct == 0)
            {
                // license check does not exit the application in that case, so we must! And not check for that in the code below!!!
                logger.Log_Debug($"App(...) - GetLicenseOptions(...) ended with error: No license found", absFileName: "App.xaml.cs");

                fmInterfaceBase.AppLogic.InitMessage initMessageNoLicenceError = new fmInterfaceBase.AppLogic.InitMessage(new Sylenix.Utils.LocString("Msg_Title_Error", "Error"),
                    new Sylenix.Utils.LocString("Msg_NoLicE", "No license found"), string.Empty,
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
               
                initMessages.Add(initMessageNoLicenceError);
            }
            else if (nSelectedProduct > 1)
            {
                // license check does not exit the application in that case, so we must! And not check for that in the code below!!!
                logger.Log_Debug($"App(...) - GetLicenseOptions(...) ended with error: Please select a product to launch in FM License Center.", absFileName: "Program.cs");

                fmInterfaceBase.AppLogic.InitMessage initMessageProductSelectError = new fmInterfaceBase.AppLogic.InitMessage(new Sylenix.Utils.LocString("Msg_Title_Error", "Error"),
                    new Sylenix.Utils.LocString("Msg_LicProdE", "Please select a product to launch in FM License Center."), string.Empty,
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
             
                initMessages.Add(initMessageProductSelectError);
            }

            // attritute module for global command dispatch
            fmInterfaceBase.Commands.CommandHandler.GetInstance().CmdExeModule = "hyperDENT_PL";

            try
            {
                logger.Log_Debug("App(...) - checking overlay(...)", absFileName: "App.xaml.cs");

                // set overlay id and upper case version of appname
                string overlayId = null;

                string strCmdlineParam = null;
                if (fmHyperDentWPF.AppLogic.CommandLineHandler.GetCommandLineValue("-overlay:", ref strCmdlineParam))
                {
                    overlayId = strCmdlineParam;
                }

                logger.Log_Debug($"App(...) - overlay found: {overlayId}", absFileName: "App.xaml.cs");

                // init the license
                app.InitLicensing(checkLicenseOptionsFlags, bSoftwareLicensing, strDefaultLicenseLocation);

                // init the overlay
                app.InitOverlay(overlayId);

                // init class model
                app.InitClassModel();
            }
            catch (Exception ex)
            {
                logger.Log_Debug($"App(...) - checking overlay(...) ended with error {ex.Message}", absFileName: "App.xaml.cs");

                if (Sylenix.Utils.ExitCode.LastErrorCode == Sylenix.Utils.ExitCode.EXC_GSETTINGS())
                {
                    InfoBox.CustomMessageBox.ShowMessageBox("Global settings are corrupt, missing or inaccessible. hyperDENT will close.",
                        new object[] { "hyperDENT", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand });

                    Shutdown(Sylenix.Utils.ExitCode.EXC_GSETTINGS());

                    return;
                }

                fmInterfaceBase.AppLogic.InitMessage initMessageOverlayNotFoundMessage = new fmInterfaceBase.AppLogic.InitMessage(new Sylenix.Utils.LocString("Msg_Title_Error", "Error"),
                    new Sylenix.Utils.LocString("...", ex.Message),
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);

                // add init message for display in the code below
                initMessages.Add(initMessageOverlayNotFoundMessage);
            }

            try
            {
                logger.Log_Debug("App(...) - reading globals(...)", absFileName: "App.xaml.cs");

                // settings access loaded indirectly the recent settings into the hyperDENTApp container, now AppGlobals will read from it ...
                app.LoadAppSettings();

                // evaluate command line parameters
                fmHyperDentWPF.AppLogic.CommandLineHandler.EvaluateCommandLineParameters(app.AppSettings);

                // check persistent configuration directories again (especially if cmdl parameters are used after installation)
                app.CheckConfigDirectories();

                // initialize model scene settings and notification services
                int nWarningPeriodInDays;

                try
                {
                    nWarningPeriodInDays = (int)Sylenix.Dental.AppGlobals.Instance().GetValue("licenseExpirationWarningDays");
                }
                catch
                {
                    nWarningPeriodInDays = 14;
                }

                // impacts Notification.License, we want license expiration warnings prior to expiration
                app.SetLicenseExpirationWarningPeriod((uint)nWarningPeriodInDays);

                try
                {
                    nWarningPeriodInDays = (int)Sylenix.Dental.AppGlobals.Instance().GetValue("maintenanceExpirationWarningDays");
                }
                catch
                {
                    nWarningPeriodInDays = 14;
                }

                app.SetMaintenanceExpirationWarningPeriod((uint)nWarningPeriodInDays);

                logger.Log_Debug("App(...) - reading globals(...) ended", absFileName: "App.xaml.cs");
            }
            catch (Exception ex)
            {
                logger.Log_Debug($"App(...) - reading globals(...) ended with error {ex.Message}", absFileName: "App.xaml.cs");

                // if the error was crucial, reset setting the appropriate error code
                if (!ThreeSConnect.AppLogic.AppChecks.CheckConfigDirs())
                {
                    InfoBox.CustomMessageBox.ShowMessageBox("Global settings are corrupt, missing or inaccessible. hyperDENT will close.",
                        new object[] { "hyperDENT", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand });

                    Shutdown(Sylenix.Utils.ExitCode.EXC_GSETTINGS());

                    return;
                }
            }
            finally
            {
                if (app.AppSettingsLoadedFromBackup)
                {
                    bool showWarning = false;
                    object value = app.AppSettings.GetValue("showBackupSettingsMessage");
                    if (value != null)
                    {
                        showWarning = (bool)value;
                    }
                    if (showWarning)
                    {
                        initMessages.Add(new fmInterfaceBase.AppLogic.InitMessage(
                            new Sylenix.Utils.LocString("Msg_Title_Warning", "Warning"),
                            new Sylenix.Utils.LocString("Msg_BackupSettingsUsed", "Backup settings file is used. Be aware, that these settings may be outdated."),
                            System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning));
                    }
                }
            }

            try
            {
                logger.Log_Debug("App(...) - Handle overlay(...)", absFileName: "App.xaml.cs");

                // reading settings from base or specfic overlay
                string strImageOverlayId = app.AppSettings.OverlayId();
                string strImageInternalOverlayId = app.AppSettings.InternalOverlayId();

                fmWPFBase.Image.ImageHandler.SetOverlayIDs(strImageOverlayId, strImageInternalOverlayId);

                // init the specific application theme
                fmHyperDentWPF.AppLogic.ThemeHandler.InitAppThemeStyles(strImageOverlayId);

                fmWPFApp.AppLogic.UIOverlayHandler.Instance.InitUIOverlay(strImageOverlayId);
                
                logger.Log_Debug("Main(...) - Handle overlay(...) ended", absFileName: "App.xaml.cs");
            }
            catch (Exception ex)
            {
                logger.Log_Debug($"App(...) - Handle overlay(...) ended with error{ex.Message}", absFileName: "App.xaml.cs");

                InfoBox.CustomMessageBox.ShowMessageBox(ex.Message, new object[] { "hyperDENT", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand });
            }


            // initialize the localization
            try
            {
                logger.Log_Debug("App(...) - initializing localization(...)", absFileName: "App.xaml.cs");

                if ((app.AppSettings != null) && (app.AppSettings.OverlayId() != null))
                {
                    Sylenix.Utils.LocString.SetOverlayId(app.AppSettings.OverlayId());
                }

                // use the english string if this is missing in the OverlayDefault file!!!
                string strLanguageFileDir = System.IO.Path.Combine(System.Reflection.Assembly.GetExecutingAssembly().Location, @"..\..\config\Language\");
                string strLanguage = app.AppSettings.GetValue("language").ToString();

                fmWPFBase.Utilities.MultiLanguageUtil.SetLanguage(strLanguageFileDir, "language.loc", strLanguage);
                fmWPFBase.Utilities.MultiLanguageUtil.SetLanguage(strLanguageFileDir, "language.loc", strLanguage);

                logger.Log_Debug("Main(...) - initializing localization(...) ended", absFileName: "App.xaml.cs");
            }
            catch (Exception ex)
            {
                logger.Log_Debug($"App(...) - initializing localization(...) ended with error{ex.Message}", absFileName: "App.xaml.cs");

                InfoBox.CustomMessageBox.ShowMessageBox(ex.Message, new object[] { "hyperDENT", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand });
            }

            try
            {
                logger.Log_Debug("App(...) - displaying any kind of messages(...)", absFileName: "App.xaml.cs");

                // now display all not handled messages from the initialization process
                if ((initMessages != null) && (initMessages.Count > 0))
                {
                    foreach (fmInterfaceBase.AppLogic.InitMessage initMessage in initMessages)
                    {
                        if (initMessage != null)
                        {
                            Sylenix.Utils.LocString messageCaption = new Sylenix.Utils.LocString(initMessage.Caption.GetStringId(), initMessage.Caption.GetString());

                            // first handle the message parameters...
                            Sylenix.Utils.LocString messageString = new Sylenix.Utils.LocString(initMessage.Message.GetStringId(), initMessage.Message.GetString());

                            if ((initMessage.MessageParameters != null) && (initMessage.MessageParameters.Count > 0))
                            {
                                foreach (string messageParamId in initMessage.MessageParameters.Keys)
                                {
                                    string messageParamValue = null;
                                    if ((!String.IsNullOrEmpty(messageParamId)) && (initMessage.MessageParameters.TryGetValue(messageParamId, out messageParamValue)))
                                    {
                                        messageString.InsertParameter(messageParamId, messageParamValue);
                                    }
                                }
                            }

                            InfoBox.CustomMessageBox.ShowMessageBox(
                                $"{messageString.GetString()}{initMessage.MessageSuffix}", 
                                new object[] { messageCaption.GetString(), initMessage.Buttons, initMessage.Icon });

                            // except OK button everything else is to interpret as close...
                            if ((initMessage.Icon == System.Windows.Forms.MessageBoxIcon.Hand) || (initMessage.Icon == System.Windows.Forms.MessageBoxIcon.Hand))
                            {
                                Shutdown(Sylenix.Utils.ExitCode.EXC_SOFTWARE());

                                return;
                            }
                        }
                    }
                }

                logger.Log_Debug("Main(...) - displaying any kind of messages(...) ended", absFileName: "App.xaml.cs");
            }
            catch (Exception ex)
            {
                logger.Log_Debug($"Main(...) - displaying any kind of messages(...) ended with error {ex.Message}", absFileName: "App.xaml.cs");

                Sylenix.Utils.LocString messageCaption = new Sylenix.Utils.LocString("Msg_Title_Error", "Error");
                InfoBox.CustomMessageBox.ShowMessageBox(ex.Message, new object[] { messageCaption.GetString(), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand });
            }

            if (nSelectedProduct == 0)
            {
                // no error is set, since we handle, that everywhere deeper, but we have to close here!!!
                logger.Log_Debug($"App(...) - leaving hyperDENT with error {Sylenix.Utils.ExitCode.EXC_LICENSE()}", absFileName: "App.xaml.cs");

                Shutdown(Sylenix.Utils.ExitCode.EXC_LICENSE());

                return;
            }
            if (nSelectedProduct > 1)
            {
                // no error is set, since we handle, that everywhere deeper, but we have to close here!!!
                logger.Log_Debug($"App(...) - leaving hyperDENT with error {Sylenix.Utils.ExitCode.EXC_PCONTEXT()}", absFileName: "App.xaml.cs");

                Shutdown(Sylenix.Utils.ExitCode.EXC_PCONTEXT());

                return;
            }

            logger.Log_Debug("App(...) - CheckCorrectVersion(...)", absFileName: "App.xaml.cs");

            //-- CHECK A CORRECT INSTALLED VERSION
            if (!app.CheckInstalledVersion())
            {
                logger.Log_Debug("App(...) - CheckCorrectVersion(...) ended with error", absFileName: "App.xaml.cs");

                InfoBox.CustomMessageBox.ShowMessageBox(fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Msg_InvalidProdVersion", "There seems to be an installation error with your version. Please contact your support team."),
                    new object[] { fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Msg_Title_Error", "Error"),
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Hand });

                logger.Log_Debug($"App(...) - leaving hyperDENT with error {Sylenix.Utils.ExitCode.EXC_VERSION()}", absFileName: "App.xaml.cs");

                Shutdown(Sylenix.Utils.ExitCode.EXC_VERSION());

                return;
            }

            // perform this in try/catch to intercept down below everything else!
            try
            {
                fmWPFApp.fmAppWindow appWindow;


                // check if hide/minimize window will be performed at start or not
                bool bHideMode = fmHyperDentWPF.AppLogic.CommandLineHandler.IsCommandLineParamExisting(new List<string>() { "-h", "-minimized" });
                bool bStealthMode = fmHyperDentWPF.AppLogic.CommandLineHandler.IsCommandLineParamExisting(new List<string>() { "-hidden" });
                bool bNoSplash = fmHyperDentWPF.AppLogic.CommandLineHandler.IsCommandLineParamExisting(new List<string>() { "-ns", "-nosplash" });

                if (bStealthMode)
                {
                    // internally splash screen must be disbaled to save performance (e.g. native team configuration tools who just want to save checklist...)
                    bNoSplash = true;
                }

                // show introductive splash screen for some instant
                if (!bNoSplash)
                {
                    // super slow cpu or other reasons may cause the splash be active much longer...time is in seconds...
                    fmWPFApp.AppLogic.Splasher.GetInstance().StartSplash(Globals.GetInstance().imageSplash, 15);
                }

                // Start main window
                logger.Log_Debug("App(...) - starting main window(...)", absFileName: "App.cs");

                appWindow = new dorvaViaWindow();
                application.MainWindow = appWindow;
                if (bStealthMode)
                {
                    appWindow.StartupBehavior = fmWPFApp.fmAppWindow.StartupMode.Hidden;
                }
                else if (bHideMode)
                {
                    appWindow.StartupBehavior = fmWPFApp.fmAppWindow.StartupMode.Minimized;
                }

                if (!bNoSplash)
                {
                    EventHandler contentRenderedHandler = null;
                    contentRenderedHandler = delegate (Object s, EventArgs cre)
                    {
                        appWindow.ContentRendered -= contentRenderedHandler;

                        // close splash screen only after mainwindow is fully rendered
                        fmWPFApp.AppLogic.Splasher.GetInstance().CleanUpSplash(appWindow);
                    };

                    // we must unregister first, since sometimes the event will be fired more than once due to a non-optimized application structure ...
                    appWindow.ContentRendered -= contentRenderedHandler;
                    appWindow.ContentRendered += contentRenderedHandler;
                }

                appWindow.ShowDialog();
                appWindow.Destroy();
            }
            catch (Exception e)
            {
                fmWPFApp.AppLogic.Splasher splasher = fmWPFApp.AppLogic.Splasher.GetInstance();
                if (splasher != null)
                {
                    splasher.Dispose();
                }

                logger.Log_Debug("App(...) - starting main window(...) ended with error: " + e.Message, absFileName: "App.cs");

                InfoBox.CustomMessageBox.ShowMessageBox(e.Message, Globals.GetInstance().TranslatedAppName, InfoBox.InformationBoxButtons.OK, InfoBox.InformationBoxIcon.Hand);

                if (Sylenix.Utils.ExitCode.LastErrorCode != 0)
                {
                    logger.Log_Debug($"App(...) - leaving hyperDENT with error {Sylenix.Utils.ExitCode.LastErrorCode}", absFileName: "App.cs");

                    // specify last exit code (and do not set a new error level)...
                    Shutdown(Sylenix.Utils.ExitCode.LastErrorCode);

                    return;
                }
            }
            finally
            {
                dorvaVia.AppLogic.AppCleaner.CleanUp();
            }

            app.Exit();

            // unregister "custom message box" dialog handling
            InfoBox.CustomMessageBox.ExternalInformationBox -= ExternalInformationBox;
            InfoBox.CustomMessageBox.ExternalInformationBoxCheckState -= ExternalInformationBoxCheckState;

            // unregister bizarre exception handling
            AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;

            // everything okay, close down with special code for hyperMILL Hook!
            Shutdown(Sylenix.Utils.ExitCode.EXC_OK());
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            InfoBox.CustomMessageBox.ShowMessageBox(e.ExceptionObject.ToString());
        }

        private fmWPFBase.Globals Globals_CreateGlobalsInstance()
        {
            // we must unregister, since the handler could be raised more than ones
            // e.g. in the lifetime of the current main window class inside other controls (e.g. MeasurementOverview) including it
            fmWPFBase.Globals.CreateGlobalsInstance -= Globals_CreateGlobalsInstance;

            return dorvaVia.Globals.Create();
        }
        /// <summary>
        /// handles message box using the CustomMessageBox from fmInterfaceBase
        /// </summary>
        /// <param name="message"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        private InfoBox.InformationBoxResult ExternalInformationBox(string message, params object[] parameters)
        {
            return InfoBox.CustomMessageBox.ShowMessageBox(message, parameters);
        }

        /// <summary>
        /// handles info/warning messages using the CustomInformationBox from fmInterfaceBase
        /// </summary>
        /// <param name="message"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        private InfoBox.InformationBoxResult ExternalInformationBoxCheckState(out System.Windows.Forms.CheckState checkBoxState, string message, params object[] parameters)
        {
            return InfoBox.CustomMessageBox.ShowMessageBox(out checkBoxState, message, parameters);
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/fmHyperDentPLAB;component/app.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [System.STAThreadAttribute()]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public static void Main() {
            dorvaVia.App app = new dorvaVia.App();
            app.InitializeComponent();
            app.Run();
        }
    }
}
