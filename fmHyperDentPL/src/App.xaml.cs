/*
 * Runs the whole hyperDENT PL session inside the App constructor. It hooks the globals factory,
 * creates the dental application object, feeds it the non-empty command-line arguments and checks
 * the license. It then initializes licensing and the class model, loads settings and applies the
 * command-line parameters. A license or settings failure shows an error box and shuts down with
 * the matching exit code. On success it shows the main window modally and destroys it, runs
 * cleanup even on exceptions, exits the application object and shuts down with the OK exit code.
 */
namespace meltaNor {
    using System;
    using System.Collections.Generic;

    /// <summary>
    ///App class. Its Main (generated from App.xaml) creates it and runs it.
    ///		</summary>
    public partial class App : System.Windows.Application {

        /// <summary>
        /// App
        /// </summary>
        public App() {
            // Set Application
            InitializeComponent();

            // The process ends when the main window, set below, closes.
            System.Windows.Application.Current.ShutdownMode = System.Windows.ShutdownMode.OnMainWindowClose;

            // Register CreateGlobalsInstance() event handler
            fmWPFBase.Globals.CreateGlobalsInstance += Globals_CreateGlobalsInstance;

            // Create app
            Sylenix.Dental.hyperDENTApp app = new Sylenix.Dental.hyperDENTApp("hyperDENTPL");

            // add command line arguments
            foreach (string commandLineArg in fmHyperDentWPF.AppLogic.CommandLineHandler.CommandLineArgs) {
                // Empty arguments are not passed on to the application object.
                if (!String.IsNullOrEmpty(commandLineArg)) {
                    app.AddCommandlineParameter(commandLineArg);
                }
            }

            // license related variables
            List<fmInterfaceBase.AppLogic.InitMessage> initMessages = new List<fmInterfaceBase.AppLogic.InitMessage>();
            // Initial values only; GetLicenseOptions overwrites them through its out parameters.
            int nSelectedProduct = 0;
            int checkLicenseOptionsFlags = 0;
            bool bSoftwareLicensing = false;
            string strDefaultLicenseLocation = string.Empty;

            // check license using given overlay and location
            fmInterfaceBase.AppLogic.LicenseCheckup.GetLicenseOptions(2, out nSelectedProduct, out checkLicenseOptionsFlags, out bSoftwareLicensing, out strDefaultLicenseLocation, ref initMessages);

            // A selected product of 0 means no license was found.
            if (nSelectedProduct == 0) {
                InfoBox.CustomMessageBox.ShowMessageBox(new Sylenix.Utils.LocString("Msg_NoLicE", "No license found").GetString(),
                    new object[] { new Sylenix.Utils.LocString("Msg_Title_Error", "Error").GetString(), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand });

                // The return after Shutdown stops the constructor, so nothing below runs without a
                // license.
                Shutdown(Sylenix.Utils.ExitCode.EXC_LICENSE());

                return;
            }

            // init the license and the class model
            app.InitLicensing(checkLicenseOptionsFlags, bSoftwareLicensing, strDefaultLicenseLocation);
            app.InitClassModel();

            try {
                // Settings must be loaded before the command-line parameters are applied to them;
                // an exception from either step ends the session.
                app.LoadAppSettings();

                // evaluate command line parameters
                fmHyperDentWPF.AppLogic.CommandLineHandler.EvaluateCommandLineParameters(app.AppSettings);
            } catch (Exception) {
                InfoBox.CustomMessageBox.ShowMessageBox("Global settings are corrupt, missing or inaccessible. hyperDENT will close.",
                    new object[] { "hyperDENT", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand });

                Shutdown(Sylenix.Utils.ExitCode.EXC_GSETTINGS());

                return;
            }

            try {
                meltaNorWindow appWindow = new meltaNorWindow();
                MainWindow = appWindow;
                // Blocks until the window closes; Destroy runs only after that.
                appWindow.ShowDialog();
                appWindow.Destroy();
            } finally {
                // Runs even if creating or showing the window throws.
                meltaNor.AppLogic.AppCleaner.CleanUp();
            }

            app.Exit();

            Shutdown(Sylenix.Utils.ExitCode.EXC_OK());
        }

        private fmWPFBase.Globals Globals_CreateGlobalsInstance() {
            // we must unregister, since the handler could be raised more than ones
            fmWPFBase.Globals.CreateGlobalsInstance -= Globals_CreateGlobalsInstance;

            // Supplies this product's Globals type as the shared instance.
            return meltaNor.Globals.Create();
        }
    }
}
