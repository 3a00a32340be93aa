/*
 * Starts the 3SConnect process. It installs a one-shot factory for the shared globals, creates the
 * hyperDENT application object and loads its settings. It then turns the command-line paths into
 * part items, writes their infos, and runs a WPF application whose main window lists those parts.
 * A failed settings load ends the process only when the configuration-directory check also fails;
 * otherwise startup goes on.
 */
using System;
using System.Collections.Generic;
using Sylenix.Utils;
using ThreeSConnect.Controls;
using ThreeSConnect.DataHandling;

namespace ThreeSConnect {
    /// <summary>
    /// Reads the 3Shape order files given on the command line into hyperDENT's part-status in-queue and shows the parts.
    /// </summary>
    public class App : System.Windows.Application {

        /// <summary>
        /// WPF windows need a single-threaded apartment on the entry thread.
        /// </summary>
        [STAThread]
        public static void Main (string[] args) {
            // Register CreateGlobalsInstance() event handler
            fmWPFBase.Globals.CreateGlobalsInstance += Globals_CreateGlobalsInstance;

            // Create app
            Sylenix.Dental.hyperDENTApp app = new Sylenix.Dental.hyperDENTApp ("3SConnect");

            try {
                app.LoadAppSettings ();
            } catch (Exception) {
                if (!ThreeSConnect.AppLogic.AppChecks.CheckConfigDirs ()) {
                    InfoBox.CustomMessageBox.ShowMessageBox ("Global settings are corrupt, missing or inaccessible. 3SConnect will close.",
                        new object[] { "3SConnect", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand });
                    Environment.Exit (ExitCode.EXC_GSETTINGS ());
                }
            }

            List<PartItem> parts = PartItemWriter.ReadPartItems (new List<string> (args));
            PartItemWriter.WritePartItemInfos (parts);

            new App ().Run (new PartSelectionWindow (parts));
        }

        private static fmWPFBase.Globals Globals_CreateGlobalsInstance () {
            // Detaches itself first, so this handler answers at most one request for a globals
            // instance.
            fmWPFBase.Globals.CreateGlobalsInstance -= Globals_CreateGlobalsInstance;

            return Globals.Create ();
        }
    }
}
