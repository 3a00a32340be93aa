/*
 * Runs the application's configuration-directory check and, while it fails with a recorded missing
 * directory, asks the user how to resolve it and then retries. CheckConfigDirs loops around
 * Application.CheckConfigDirectories, and each failure shows a message box. While the box is open,
 * HandleInfoBoxButton can open a folder dialog. Both methods read and write the shared static
 * mMissDirData, and the chosen behavior is written back to LastMissDirectory before the next
 * attempt.
 */
using Sylenix.AppBase;
using Sylenix.Dental;
using Sylenix.Utils;
using fmWPFBase.Utilities;
using InfoBox;
using System;
using System.IO;
using System.Windows.Forms;
using origForm = System.Windows.Forms.Form;
using convAppl = System.Windows.Forms.Application;

namespace ThreeSConnect.AppLogic {
    public class AppChecks {

        #region ATTRIBUTES

        /// <summary>
        /// Shared state: the button handler records the user's choice on this object while the
        /// message box is still open.
        /// </summary>
        protected static MissingDirectoryData mMissDirData;

        #endregion

        #region CHECK

        /// <summary>
        /// Returns true when there is no application instance or the check eventually succeeds.
        /// Returns false when no missing-directory record exists. Cancel or an unmapped result ends
        /// the process.
        /// </summary>
        public static bool CheckConfigDirs () {
            Sylenix.AppBase.Application app = Sylenix.AppBase.Application.Instance;
            if (app == null)
                return true;

            mMissDirData = app.LastMissDirectory;
            // Without a recorded property name, the check is never attempted and false is returned
            // at once.
            if (mMissDirData == null || mMissDirData.PropName.Length <= 0)
                return false;

            AppGlobals globals = app.AppSettings;
            bool repeat = false;

            do {
                try {
                    repeat = false;
                    // Throws when a directory is missing; the catch then reads the newly recorded
                    // LastMissDirectory to decide what to ask.
                    app.CheckConfigDirectories ();
                } catch (Exception) {
                    mMissDirData = Sylenix.AppBase.Application.Instance.LastMissDirectory;
                    if (mMissDirData != null && mMissDirData.PropName.Length > 0) {
                        // Loads the language file first so the labels below are translated;
                        // ExecutablePath includes the file name, so the first .. leaves the file
                        // itself.
                        MultiLanguageUtil.SetLanguage (System.IO.Path.Combine (convAppl.ExecutablePath, @"..\..\config\Language\"), "language.loc", globals.GetValue ("language").ToString ());

                        #region DIR

                        string sDir = mMissDirData.PropName;
                        PropertyInfo pDir = globals.GetInfo (mMissDirData.PropName);

                        if (pDir != null) {
                            sDir = pDir.Label.GetString ();
                        }

                        LocString locBody = new LocString ("Msg_EDirNotFoundConfig", "[Label]:\nConfiguration path '[Dir]' not found.\n(Default path: '[Def]')");
                        locBody.InsertParameter ("Label", sDir);
                        locBody.InsertParameter ("Dir", mMissDirData.CurrentPath);
                        locBody.InsertParameter ("Def", mMissDirData.DefaultPath);

                        // Attached only while this box is shown; removing a new delegate instance
                        // works because delegates compare by target and method.
                        InformationBoxForm.HandleButtonEvent += new InformationBoxForm.HandleButtonDelegate (HandleInfoBoxButton);
                        InformationBoxResult res = CustomMessageBox.ShowMessageBox (locBody.GetString (), new object[] { "hyperDENT",
                            new string [] {
                            MultiLanguageUtil.TranslateStringID("General_ChoosePath", "Choose path"),
                            MultiLanguageUtil.TranslateStringID("General_Retry", "Retry"),
                            MultiLanguageUtil.TranslateStringID("Form_HyperDent_SetFromDefaultPath", "Set from default path"),
                            MultiLanguageUtil.TranslateStringID("Form_HyperDent_Close", "Close hyperDENT")
                            }, InformationBoxButtons.YesNoCancel, MessageBoxIcon.Exclamation });
                        InformationBoxForm.HandleButtonEvent -= new InformationBoxForm.HandleButtonDelegate (HandleInfoBoxButton);

                        // User1 needs no action here because HandleInfoBoxButton already set
                        // Behavior during the click.
                        switch (res) {
                            case InformationBoxResult.User2:
                                mMissDirData.Behavior = MissingDirectoryBehavior.SET_DEFAULTPATH;
                                break;
                            case InformationBoxResult.User3:
                                mMissDirData.Behavior = MissingDirectoryBehavior.CREATE_NEW;
                                break;
                            case InformationBoxResult.User1:
                                break;
                            case InformationBoxResult.Cancel:
                            default:
                                // Terminates the process with the config-directory exit code, so
                                // the loop never continues.
                                Environment.Exit (ExitCode.EXC_CONFIGDIR ());
                                break;
                        }

                        #endregion

                        app.LastMissDirectory = mMissDirData;

                        repeat = true;
                    } else {
                        return false;
                    }
                }
            } while (repeat);
            
            return true;
        }

        /// <summary>
        /// Reacts only to User1. A confirmed, existing folder gives SET_OWNPATH with that path; a
        /// cancelled dialog or missing folder gives SET_DEFAULTPATH.
        /// </summary>
        private static void HandleInfoBoxButton (origForm infoBoxForm, string buttonName) {
            if (buttonName.Equals ("User1")) {
                FolderBrowserDialog fbd = new FolderBrowserDialog ();
                if (fbd.ShowDialog () == DialogResult.OK) {
                    if (Directory.Exists (fbd.SelectedPath)) {
                        mMissDirData.Behavior = MissingDirectoryBehavior.SET_OWNPATH;
                        mMissDirData.SelectedPath = fbd.SelectedPath;
                    } else {
                        mMissDirData.Behavior = MissingDirectoryBehavior.SET_DEFAULTPATH;
                    }
                } else {
                    mMissDirData.Behavior = MissingDirectoryBehavior.SET_DEFAULTPATH;
                }
            }
        }

        #endregion
    }
}
