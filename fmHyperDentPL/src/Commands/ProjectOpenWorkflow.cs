/*
 * Runs the open-project command. Execute first guards unsaved work: a modified model with blanks
 * gets a Yes/No/Cancel save prompt, and one without blanks gets a Yes/No continue prompt; a
 * declined or cancelled prompt ends the command. It then shows a ProjectManagerStepControl over
 * the main window and returns true while it stays open. The command finishes later, when the
 * control's close event reaches OnProjectManagerCloseStep, which picks an existing file path,
 * opens it and calls FireCommandEnded. PostExecute closes, releases and hides the same control,
 * held in mProjectManagerControl between these calls.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using meltaNor.Commands;
using fmHyperDentWPF.Commands;
using fmInterfaceBase.Commands;
using fmInterfaceBase.Windows.Dialogs;

using Sylenix.Utils;

using fmHyperDent;
using fmHyperDentWPF.Controls;
using fmHyperDentWPF.DataBinding;

using fmWPFApp;

using fmWPFBase.Interfaces;

using InfoBox;

using CustomControls.Controls;

using fmHyperDentWPF;

namespace meltaNor.Commands
{
    public class ProjectOpenWorkflow : ProjectBase
    {
        /// <summary>
        /// Load step
        /// </summary>
        public enum ProjectOpenStep
        {
            None,
            ProjectOpenStepComplete
        }

        public ProjectOpenStep LoadStep => mProjectOpenStep;

        protected ProjectManagerStepControl mProjectManagerControl;

        /// <summary>
        /// Defaults to None; set to ProjectOpenStepComplete only in OnProjectManagerCloseStep after
        /// OpenModel succeeds.
        /// </summary>
        protected ProjectOpenStep mProjectOpenStep;

        /// <summary>
        /// Shared by all instances and built on the first GetLabel call; the context argument plays
        /// no part in it.
        /// </summary>
        private static LocString mLabel;

        public ProjectOpenWorkflow()
        {
        }

        public static LocString GetLabel(CommandContext cc)
        {
            if (mLabel == null)
            {
                mLabel = new LocString("Menu_File_Open", "Open project");
            }

            return mLabel;
        }

        //-------------------------------------------------------------------------
        public override void PostExecute(CommandContext cc)
        {
            meltaNorWindow appHDLWindow = fmWPFBase.Globals.GetInstance().GetMainAppWindow() as meltaNorWindow;
            // Teardown runs only when a control was shown and the meltaNor window is present;
            // base.PostExecute runs either way.
            if (appHDLWindow != null && mProjectManagerControl != null)
            {
                mProjectManagerControl.OnClosing();
                mProjectManagerControl.OnRelease();
                appHDLWindow.ShowTopControl(mProjectManagerControl, false);
            }

            base.PostExecute(cc);
        }

        //-------------------------------------------------------------------------
        public override bool Execute(CommandContext cc)
        {
            // Without a context the command ends at once with false.
            if (cc == null)
            {
                FireCommandEnded();
                return false;
            }

            try
            {
                // A missing or unmodified model gets no prompt.
                if (cc.Model != null && cc.Model.IsModified)
                {
                    // are there any blanks 
                    if (fmWPFApp.Globals.GetInstance().GetCommandContext().GetAllBlanks().Count > 0)
                    {
                        // With blanks present, saving is offered; the blank count comes from the
                        // global command context, not from cc.
                        InformationBoxResult res = InfoBox.CustomMessageBox.ShowMessageBox(fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Form_HyperDent_Project_NotSaved", "Current project has been modified. Save changes?"),
                                                                                           Sylenix.Dental.AppGlobals.Instance().AppName(),
                                                                                           InformationBoxButtons.YesNoCancel,
                                                                                           InformationBoxIcon.Question);

                        if (res == InformationBoxResult.Yes)
                        {
                            meltaNorWindow appHDLWindow = fmWPFBase.Globals.GetInstance().GetMainAppWindow() as meltaNorWindow;
                            // Yes saves first; a false from DoSaveModel means the save was
                            // cancelled, so the open is abandoned.
                            if (appHDLWindow.DoSaveModel() == false)
                            {
                                FireCommandEnded();
                                return false; // save was canceled
                            }
                        }
                        else if (res != InformationBoxResult.No)
                        {
                            // Cancel, or any result other than Yes and No, ends the command; No
                            // falls through and opens without saving.
                            FireCommandEnded();
                            return false;
                        }
                    }
                    else
                    {
                        // Without blanks the user can only continue and lose the changes, or stop.
                        InformationBoxResult res = InfoBox.CustomMessageBox.ShowMessageBox(fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Form_HyperDent_Project_NotSavedCont", "Current project has been modified. Continue?"),
                                                                                           Sylenix.Dental.AppGlobals.Instance().AppName(),
                                                                                           InformationBoxButtons.YesNo,
                                                                                           InformationBoxIcon.Question);
                        if (res != InformationBoxResult.Yes)
                        {
                            FireCommandEnded();
                            return false;
                        }
                    }
                }

                // False here comes from a failed or cancelled file picker; the manager path
                // returns true and the command stays running.
                if (!OpenProjectManagerDialog(cc, UseProjectManager))
                {
                    FireCommandEnded();
                    return false;
                }
            }
            catch (Exception e)
            {
                // Any exception in the prompts or in showing the dialog is reported by its
                // message, and the command ends with false.
                LocString title = new LocString("Msg_Title_Error", "Error");
                InfoBox.CustomMessageBox.ShowMessageBox(e.Message, title.GetString(), InformationBoxButtons.OK, InformationBoxIcon.Error);
                FireCommandEnded();
                return false;
            }

            return true;
        }

        //-------------------------------------------------------------------------
        // use new project manager?
        public static bool UseProjectManager
        {
            get
            {
                try
                {
                    // Returns true, so Execute always takes the project manager path.
                    return true;
                }
                catch (Exception e)
                {
                    LocString title = new LocString("Msg_Title_Error", "Error");
                    InfoBox.CustomMessageBox.ShowMessageBox(e.Message, title.GetString(), InformationBoxButtons.OK, InformationBoxIcon.Error);
                }
                return false;
            }
        }

        //-------------------------------------------------------------------------
        // use new project manager?
        private bool OpenProjectManagerDialog(CommandContext cc, bool useProjectManager)
        {
            // Standard open dialog from OpenFile
            if (!useProjectManager)
            {
                // The file-picker path opens the model at once and returns its result directly.
                return OpenFilePickerDialog();
            }

            // The manager starts on the project type with no preselected page, no page filter and
            // no context model, and stays shown even when empty.
            mProjectManagerControl = new ProjectManagerStepControl(new ProjectManagerStepControl.ProjectManagerParams
                                                                   {
                                                                       UseProjectManager = useProjectManager,
                                                                       HideManagerIfEmpty = false,
                                                                       TypeDefault = BlankTypeDefault.Project,
                                                                       PreSelectedPageID = string.Empty,
                                                                       AllowedPageIDs = null,
                                                                       ContextModel = null
                                                                   });

            // Subscribe to close event
            mProjectManagerControl.CloseStepEvent += OnProjectManagerCloseStep;

            // Display control
            meltaNorWindow appHDLWindow = fmWPFBase.Globals.GetInstance().GetMainAppWindow() as meltaNorWindow;
            if (appHDLWindow != null)
            {
                appHDLWindow.ShowDeactivationMask(false);
                appHDLWindow.ShowTopControl(mProjectManagerControl, true);
            }

            // True means only that the control is showing; the outcome of the open arrives through
            // the close event.
            return true;
        }

        //-------------------------------------------------------------------------
        private void OnProjectManagerCloseStep(bool success, ProjectItem projectItem, ProjectManagerViewModel viewModel)
        {
            // A failed close, or one without a control or view model, skips opening and only
            // detaches and ends.
            if (success && mProjectManagerControl != null && viewModel != null)
            {
                string partFilePath = string.Empty;

                // project manager helps set a path
                if (!string.IsNullOrEmpty(viewModel.FilePath) && File.Exists(viewModel.FilePath))
                {
                    // The explicit file path wins when it names an existing file; otherwise the
                    // selected item's database file is used if it exists, and with neither the
                    // path stays empty and nothing opens.
                    partFilePath = viewModel.FilePath;
                }
                else
                {
                    ProjectItem item = viewModel.SelectedItem;
                    if (item != null && File.Exists(item.DatabaseFile))
                    {
                        partFilePath = item.DatabaseFile;
                    }
                }

                meltaNorWindow appHDLWindow = fmWPFBase.Globals.GetInstance().GetMainAppWindow() as meltaNorWindow;
                if (!string.IsNullOrEmpty(partFilePath) && appHDLWindow != null)
                {

                    // The progress panel covers the control while the model loads and is removed
                    // when the using block ends.
                    using (new fmWPFBase.Process.ProcessPanel(mProjectManagerControl))
                    {
                        if (appHDLWindow.OpenModel(partFilePath))
                        {
                            mProjectOpenStep = ProjectOpenStep.ProjectOpenStepComplete;
                        }
                        else
                        {
                            // On a failed open the method returns here, before the handler is
                            // detached and before FireCommandEnded.
                            return;
                        }
                    }
                }
            }

            if (mProjectManagerControl != null)
            {
                // Detached so a later close of this control does not reach the handler again.
                mProjectManagerControl.CloseStepEvent -= OnProjectManagerCloseStep;
            }
            FireCommandEnded();
        }

        //-------------------------------------------------------------------------
        // use shell dialog to open project
        private bool OpenFilePickerDialog()
        {
            // The using block disposes the dialog once the path is read or the dialog is
            // dismissed.
            using (fmHyperDent.OpenProjectPreviewDialog dlg = new fmHyperDent.OpenProjectPreviewDialog(fmHyperDent.OpenBlankDialog.LoadMode.Open))
            {
                DialogUtil.ShowModalDialog(dlg, null);

                if (dlg.FileOK)
                {
                    string filepath = dlg.OpenDialog.FileName;

                    meltaNorWindow appHDLWindow = fmWPFBase.Globals.GetInstance().GetMainAppWindow() as meltaNorWindow;
                    // A missing window or an empty name gives false without opening anything.
                    if (appHDLWindow == null || string.IsNullOrEmpty(filepath))
                        return false;

                    return appHDLWindow.OpenModel(filepath);
                }
            }
            // Dismissing the dialog without choosing a file gives false.
            return false;
        }
    }
}
