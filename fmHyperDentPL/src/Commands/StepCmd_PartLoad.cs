/*
 * Runs the add-object command. Execute calls Step_PartLoad, which shows a PartManagerStepControl
 * over the main window and returns while it stays open. When the control closes,
 * OnPartLoadCloseStep resolves a part file from its view model and loads it into the tray scene's
 * model view if there is one, or else into the command context's view. It applies the chosen type,
 * material and color, autosaves the part and, without a tray, hands it to the window with
 * ObjectDropped. It then detaches, closes and releases the control and calls FireCommandEnded;
 * PostExecute closes, releases and hides the control held in mPartLoadControl.
 */
using System;
using System.Collections.Generic;

using fmHyperDentWPF.Commands;
using fmInterfaceBase.Commands;
using fmInterfaceBase.Interaction.Graphics;

using Sylenix.Utils;

using fmHyperDent;
using fmHyperDentWPF.Controls;
using fmHyperDentWPF.AppLogic;

using fmWPFApp;

using InfoBox;

using fmHyperDentWPF;

using Path = System.IO.Path;
using fmWPFBase.Controls.UserControls;

namespace meltaNor.Commands
{
    public class StepCmd_PartLoad : Command
    {
        /// <summary>
        /// Load step
        /// </summary>
        public enum PartLoadStep
        {
            None,
            PartLoadComplete
        }

        public PartManagerStepControl PartLoadControl => mPartLoadControl;
        public PartLoadStep LoadStep => mPartLoadStep;

        protected PartManagerStepControl mPartLoadControl;

        /// <summary>
        /// Defaults to None; becomes PartLoadComplete after a load yields a part, None when the
        /// load yields none, and is left unchanged when nothing is loaded.
        /// </summary>
        protected PartLoadStep mPartLoadStep;

        /// <summary>
        /// Built on the first GetLabel call and shared by all instances.
        /// </summary>
        private static LocString mLabel;

        public StepCmd_PartLoad()
        {
            mCanBeInterrupted = true;
            mCancelOnInterrupt = false;
        }

        public static LocString GetLabel(CommandContext cc)
        {
            if (mLabel == null)
            {
                mLabel = new LocString("Form_Dialog_LoadPart", "Add object");
            }

            return mLabel;
        }
    
        public static bool CanBeExecuted(CommandContext cc)
        {
            // No precondition: the command is always allowed.
            return true;
        }

        public override List<Type> GetValidCommandsInContext(CommandContext cc)
        {
            // Adds six command types to the list from the base call and returns that same list.
            List<Type> retArray = base.GetValidCommandsInContext(cc);
            retArray.Add(typeof(fmHyperDentWPF.Commands.SettingsDialog));
            retArray.Add(typeof(fmHyperDentWPF.Commands.PrintProjectSettings));
            retArray.Add(typeof(fmHyperDentWPF.Commands.CloseApp));
            retArray.Add(typeof(fmHyperDent.Commands.MovePart));
            retArray.Add(typeof(fmHyperDent.Commands.NestPartsInBlank));
            retArray.Add(typeof(StepCmd_BlankLoad));
            return retArray;
        }

        //-------------------------------------------------------------------------
        public override bool PreExecute(CommandContext cc)
        {
            mCc = cc;
            return base.PreExecute(cc);
        }

        //-------------------------------------------------------------------------
        public override void PostExecute(CommandContext cc)
        {
            // Teardown happens only if Step_PartLoad created a control; the close handler also
            // calls OnClosing and OnRelease on it.
            if (mPartLoadControl != null)
            {
                mPartLoadControl.OnClosing();
                mPartLoadControl.OnRelease();

                meltaNorWindow appHDLWindow = fmWPFBase.Globals.GetInstance().GetMainAppWindow() as meltaNorWindow;
                if (appHDLWindow != null)
                {
                    appHDLWindow.ShowTopControl(mPartLoadControl, false);
                }
            }

            base.PostExecute(cc);
        }

        //-------------------------------------------------------------------------
        public override bool Execute(CommandContext cc)
        {
            try
            {
                // A false from Step_PartLoad ends the command at once; true leaves it running
                // until the control's close event.
                if (!Step_PartLoad(cc))
                {
                    FireCommandEnded();
                    return false;
                }
            }
            catch (Exception e)
            {
                // Exceptions are reported by their message and end the command with false.
                LocString title = new LocString("Msg_Title_Error", "Error");
                InfoBox.CustomMessageBox.ShowMessageBox(e.Message, title.GetString(), InformationBoxButtons.OK, InformationBoxIcon.Error);
                FireCommandEnded();
                return false;
            }

            return true;
        }

        //-------------------------------------------------------------------------
        protected virtual bool Step_PartLoad(CommandContext cc)
        {
            // Requires a context view even when the tray's view would be used; without one nothing
            // is shown and false is returned.
            if (cc != null && cc.ModelView != null)
            {
                // the part goes to the tray view when there is one
                TraySceneView traySceneView = ModelViewHandler.Instance.TraySceneView;
                // The view chosen here is only checked for null; the close handler picks the
                // target view again.
                IModelView pModelView = traySceneView != null && traySceneView.ModelView != null ? traySceneView.ModelView : cc.ModelView;
                if (pModelView == null)
                {
                    return false;
                }

                // open the part load control
                // WPF browser load control
                mPartLoadControl = new PartManagerStepControl();
                // The close event drives the rest of the command through OnPartLoadCloseStep.
                mPartLoadControl.CloseStepEvent += OnPartLoadCloseStep;

                meltaNorWindow appHDLWindow = fmWPFBase.Globals.GetInstance().GetMainAppWindow() as meltaNorWindow;
                if (appHDLWindow != null)
                {
                    appHDLWindow.ShowDeactivationMask(false);
                    appHDLWindow.ShowTopControl(mPartLoadControl, true);
                }
                // True even when there is no meltaNor window to show the control on.
                return true;
            }

            return false;
        }

        //-------------------------------------------------------------------------
        private void OnPartLoadCloseStep(bool success, PartManagerViewModel viewModel)
        {
            if (success)
            {
                // The explicit path from the view model comes first; if it is empty, the selected
                // item's part file is used; a null view model leaves the path empty and nothing
                // loads.
                string partFilePath = viewModel?.PartFilePath ?? string.Empty;

                // project manager helps set a path
                if (string.IsNullOrEmpty(partFilePath))
                {
                    partFilePath = viewModel != null && viewModel.SelectedItem != null ? viewModel.SelectedItem.PartFile : string.Empty;
                }

                // these are mangaged by the part manager view model and bound to the tag database
               
                /// part type
                Sylenix.Dental.IPartType partTypeImplicit = viewModel?.IntendedPartType?.PartType;

                /// material
                Sylenix.Dental.Material partMaterial = viewModel?.IntendedMaterial?.Material;

                /// color
                Sylenix.Dental.ColorDefinition partColor = viewModel?.IntendedColor?.ColorDef;

                TraySceneView traySceneView = ModelViewHandler.Instance.TraySceneView != null ? ModelViewHandler.Instance.TraySceneView : null;

                // is there a tray view?
                bool useTray = traySceneView != null; 

                // useTray depends on the tray scene alone, so a tray whose ModelView is null sends
                // the part to the command context view yet still skips ObjectDropped.
                IModelView pModelView = traySceneView != null && traySceneView.ModelView != null ? traySceneView.ModelView : fmWPFApp.Globals.GetInstance().GetCommandContext().ModelView;

                if (!string.IsNullOrEmpty(partFilePath) && pModelView != null)
                {
                    // The progress panel covers the control during load and save.
                    using (new fmWPFBase.Process.ProcessPanel(mPartLoadControl))
                    {
                        // load the part file
                        Sylenix.Dental.NestedPart nPart = pModelView.LoadObject(partFilePath, null);
                        // Type, material and color may each be null; a null color stores an empty
                        // name.
                        if (nPart != null && nPart.Part != null)
                        {
                            nPart.Part.Type = partTypeImplicit;
                            nPart.Part.IntendedMaterial = partMaterial;
                            nPart.Part.IntendedColor = partColor != null ? partColor.Name : string.Empty;

                            // save part
                            Sylenix.Dental.PartSaver partSaver = new Sylenix.Dental.PartSaver(nPart);

                            // This will copy the model to the temp directory and save it's paths
                            partSaver.DoAutosave();

                            // With a tray the part stays in the tray view; only without one is it
                            // passed to the window as a dropped object.
                            if (!useTray)
                            {
                                meltaNorWindow appHDLWindow = fmWPFBase.Globals.GetInstance().GetMainAppWindow() as meltaNorWindow;
                                if (appHDLWindow != null)
                                {
                                    appHDLWindow.ObjectDropped(nPart, false);
                                }
                            }

                            mPartLoadStep = PartLoadStep.PartLoadComplete;
                        }
                        else
                        {
                            mPartLoadStep = PartLoadStep.None;
                        }
                    }
                }
            }

            if (mPartLoadControl != null)
            {
                // Runs whether or not a part was loaded, so a cancelled close also detaches the
                // handler and releases the control.
                mPartLoadControl.CloseStepEvent -= OnPartLoadCloseStep;

                // close then release
                mPartLoadControl.OnClosing();
                mPartLoadControl.OnRelease();
            }

            // The command ends here in every case, including a cancelled close or an empty path.
            FireCommandEnded();
        }
    }
}
