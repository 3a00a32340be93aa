/*
 * Commands that drive the wizard through opening a project and loading parts. NewProjectWelcome
 * keeps the scene intact and then moves the wizard to the part-loading or check-up step, depending
 * on the "partstatinqueue" setting. SetStep_OpenModel only jumps the wizard to the open-model
 * step, from which ProjectOpenWorkflow is valid. ProjectOpenWorkflow asks whether to save a
 * modified model and then shows a project manager control over the main window; Execute returns
 * while the control is open, and the control's close event opens the chosen file and ends the
 * command. StepCmd_PartLoad follows the same pattern with a part manager control, loading the
 * chosen part and tagging it with the chosen type, material and color.
 */
using System;
using System.Collections.Generic;
using Sylenix.Utils;
using fmHyperDent;


using dorvaVia.Companion;


using fmInterfaceBase.Commands;
using fmWPFBase.Utilities;
using fmWPFBase.Window;
using fmHyperDentWPF.Commands;
using dorvaVia.Commands;

namespace dorvaVia.Commands
{

	public class NewProjectWelcome : NewProject
	{
		public NewProjectWelcome() { }

        /// <summary>
        /// Extends the base list of follow-up commands with StepCmd_PartLoad.
        /// </summary>
        public override List<Type> GetValidCommandsInContext(CommandContext cc)
        {
            var baseRet = base.GetValidCommandsInContext(cc);
            baseRet.Add (typeof(StepCmd_PartLoad));
            return baseRet;
        }


		protected override bool Step_PreModel()
		{
			// Do not delete any blanks, objects in the scene! User might resume project.
			return true;
		}

		/// <summary>
		/// Overrides the base post-model step with no action.
		/// </summary>
		protected override void Step_PostModel()
		{	
			
		}

		/// <summary>
		/// The next wizard step is chosen only when PassedThrough is set, after the base
		/// post-execution has run.
		/// </summary>
		public override void PostExecute(CommandContext cc)
		{
			base.PostExecute (cc);

			if (PassedThrough)
			{
				var tAppGlobal = Sylenix.AppBase.Application.Instance?.AppSettings as Sylenix.Dental.AppGlobals;
				// If AppSettings is not an AppGlobals, tAppGlobal and par are both null, and null
				// counts as true on the next line, so the part-loading step is the default.
				var par = (bool?)tAppGlobal?.GetValue ("partstatinqueue");
				if (par?? true) // open blank event is raised after part stat; otherwise stat list will be after preqeueu
					WizardStepManager.Instance.SetToWizardStep (WizardStep_LoadParts.ID);
				else
					WizardStepManager.Instance.SetToWizardStep (WizardStep_CheckUp.ID);
			}
		}

	}


	/// <summary>
	/// Does no project work itself; it only moves the wizard to the open-model step, and
	/// ProjectOpenWorkflow is listed as valid from there.
	/// </summary>
	public class SetStep_OpenModel : ProjectBase
	{
		private static LocString mLabel;

		/// <summary>
		/// Created on first call and cached in a static field shared by all instances;
		/// ProjectOpenWorkflow caches its own label separately.
		/// </summary>
		public static LocString GetLabel (CommandContext cc)
		{
			if (mLabel == null) 
				mLabel = new LocString ("Menu_File_Open", "Open project");
			return mLabel;
		}

		public override List<Type> GetValidCommandsInContext (CommandContext cc)
		{
			var baseRet = base.GetValidCommandsInContext (cc);
            baseRet.Add(typeof(ProjectOpenWorkflow));
			return baseRet;
		}

		public override bool Execute (CommandContext cc)
		{
			// With no wizard manager this does nothing and still reports success.
			WizardStepManager.Instance?.SetToWizardStep (WizardStep_OpenModel.ID);
			return true;
		}
	}

	public class ProjectOpenWorkflow : ProjectBase
	{
		/// <summary>
		/// Created in OpenProjectManagerDialog, unsubscribed in the close handler, and hidden in
		/// PostExecute; it stays null on the file-picker path.
		/// </summary>
		protected fmHyperDentWPF.Controls.ProjectManagerStepControl mProjectManagerControl;

		public enum ProjectOpenStep
		{
			None,
			ProjectOpenStepComplete
		}

		/// <summary>
		/// Becomes ProjectOpenStepComplete only after OpenModel succeeds in the close handler;
		/// otherwise it stays None.
		/// </summary>
		protected ProjectOpenStep mProjectOpenStep;
		public ProjectOpenStep LoadStep
		{
			get{return mProjectOpenStep;}
		}


		private static LocString mLabel;

		public ProjectOpenWorkflow() { }

		public static LocString GetLabel(CommandContext cc)
		{
			if (mLabel == null)
				mLabel = new LocString("Menu_File_Open", "Open project");
			return mLabel;
		}

		/// <summary>
		/// Closes, releases and hides the project manager control before the base cleanup; this is
		/// skipped when the control was never created or the main window is not a dorvaViaWindow.
		/// </summary>
		public override void PostExecute(CommandContext cc)
		{
			var mainAppWindow = fmWPFBase.Globals.GetInstance().GetMainAppWindow() as dorvaViaWindow;
			if (mainAppWindow != null && mProjectManagerControl != null)
			{
				mProjectManagerControl.OnClosing();
				mProjectManagerControl.OnRelease();
				mainAppWindow.ShowTopControl(mProjectManagerControl, false);
			}

			base.PostExecute(cc);
		}


		/// <summary>
		/// Every path that returns false fires the command end itself. A true result from the
		/// project manager path leaves ending the command to OnProjectManagerCloseStep.
		/// </summary>
		public override bool Execute(CommandContext cc)
		{
			if (cc == null)
			{
				this.FireCommandEnded();
				return false;
			}

			try
			{
				// The unsaved-changes prompt appears only when a model exists and is modified.
				if ((cc.Model != null) &&
					(cc.Model.IsModified))
				{
					// With blanks present, Yes saves first and a failed save aborts, No continues
					// without saving, and Cancel aborts. Without blanks, only Yes continues.
					if (cc.GetAllBlanks().Count > 0)
					{
						var result = InfoBox.CustomMessageBox.ShowMessageBox(MultiLanguageUtil.TranslateStringID("Form_HyperDent_Project_NotSaved", "Current project has been modified. Save changes?"),
							new object[] { Sylenix.Dental.AppGlobals.Instance().AppName(), InfoBox.InformationBoxButtons.YesNoCancel, InfoBox.InformationBoxIcon.Question });
						if (result == InfoBox.InformationBoxResult.Yes)
						{
							if ((fmWPFBase.Globals.GetInstance().GetMainAppWindow() as dorvaViaWindow).DoSaveModel() == false)
							{
								this.FireCommandEnded();

								return false;
							}
						}
						else if (result != InfoBox.InformationBoxResult.No)
						{
							this.FireCommandEnded();

							return false;
						}
					}
					else
					{
						if (InfoBox.CustomMessageBox.ShowMessageBox(MultiLanguageUtil.TranslateStringID("Form_HyperDent_Project_NotSavedCont", "Current project has been modified. Continue?"),
							new object[] { Sylenix.Dental.AppGlobals.Instance().AppName(), InfoBox.InformationBoxButtons.YesNo, InfoBox.InformationBoxIcon.Question }) != InfoBox.InformationBoxResult.Yes)
						{
							this.FireCommandEnded();

							return false;
						}
					}
				}

				if (!OpenProjectManagerDialog(cc, ProjectOpenWorkflow.UseProjectManager))
				{
					this.FireCommandEnded();

					return false;
				}

			}
			catch (Exception e)
			{
				// Any exception from the prompts, the save or the control setup is shown in an
				// error box and ends the command with false.
				LocString mtitle = new LocString("Msg_Title_Error", "Error");

				InfoBox.CustomMessageBox.ShowMessageBox(e.Message,
					new object[] { mtitle.GetString(), InfoBox.InformationBoxButtons.OK, InfoBox.InformationBoxIcon.Error });
				this.FireCommandEnded();

				return false;
			}

			return true;
		}
		
		/// <summary>
		/// Returns true, so Execute takes the project manager path instead of the file picker.
		/// </summary>
		public static bool UseProjectManager
		{
			get
			{
				try
				{
					return true; 
				}
				catch (Exception e)
				{
					LocString mtitle = new LocString("Msg_Title_Error", "Error");

					InfoBox.CustomMessageBox.ShowMessageBox(e.Message,
						new object[] { mtitle.GetString(), InfoBox.InformationBoxButtons.OK, InfoBox.InformationBoxIcon.Error });
				}

				return false;
			}
		}

		/// <summary>
		/// Returns true as soon as the control is shown, before any file is chosen; the actual open
		/// happens in OnProjectManagerCloseStep.
		/// </summary>
		private bool OpenProjectManagerDialog(CommandContext cc, bool useProjectManager)
		{
			if (!useProjectManager)
				return OpenFilePickerDialog();

			mProjectManagerControl = new fmHyperDentWPF.Controls.ProjectManagerStepControl(new fmHyperDentWPF.Controls.ProjectManagerStepControl.ProjectManagerParams()
			{
				UseProjectManager = useProjectManager,
				HideManagerIfEmpty = false,
                TypeDefault = fmHyperDentWPF.Controls.BlankTypeDefault.Permanent,
				PreSelectedPageID = string.Empty,
				AllowedPageIDs = null,
				ContextModel = null
			});

			// Subscribed before the control is shown so its close reaches this command; the
			// handler removes the subscription again.
			mProjectManagerControl.CloseStepEvent += OnProjectManagerCloseStep;

			var mainAppWindow = fmWPFBase.Globals.GetInstance().GetMainAppWindow() as dorvaViaWindow;
			if (mainAppWindow != null)
			{
				mainAppWindow.ShowDeactivationMask(false);
				mainAppWindow.ShowTopControl(mProjectManagerControl, true);
			}

			return true;
		}

		/// <summary>
		/// On success the path comes from viewModel.FilePath if it names an existing file, and
		/// otherwise from the selected item's DatabaseFile if that file exists. For example, with
		/// FilePath empty and an existing DatabaseFile, that database file is opened. Cancelling or
		/// finding no existing file opens nothing and still ends the command.
		/// </summary>
		private void OnProjectManagerCloseStep(bool success, fmHyperDentWPF.DataBinding.ProjectItem projectItem, fmHyperDentWPF.Controls.ProjectManagerViewModel viewModel)
		{
			if (success)
			{
				if (mProjectManagerControl != null &&
					viewModel != null)
				{
					string filepath = string.Empty;
					if (!string.IsNullOrEmpty(viewModel.FilePath) &&
						System.IO.File.Exists(viewModel.FilePath))
						filepath = viewModel.FilePath;
					else
					{
						var selectedItem = viewModel.SelectedItem;
						if (selectedItem != null &&
							System.IO.File.Exists(selectedItem.DatabaseFile))
							filepath = selectedItem.DatabaseFile;
					}


					var mainAppWindow = fmWPFBase.Globals.GetInstance().GetMainAppWindow() as dorvaViaWindow;
					if (!string.IsNullOrEmpty(filepath) &&
						mainAppWindow != null)
					{
						// The open runs inside a ProcessPanel tied to the project manager control,
						// and the panel is disposed when the open returns.
						using (var p = new fmWPFBase.Process.ProcessPanel(mProjectManagerControl))
						{
							// If OpenModel fails, the handler returns at once: it stays subscribed
							// and FireCommandEnded is not called.
							if (mainAppWindow.OpenModel(filepath))
								mProjectOpenStep = ProjectOpenStep.ProjectOpenStepComplete;
							else
								return;
						}
					}

				}
			}

			if (mProjectManagerControl != null)
			{
				mProjectManagerControl.CloseStepEvent -= OnProjectManagerCloseStep;
			}

			this.FireCommandEnded();
		}

		/// <summary>
		/// Shows the modal preview dialog. It returns true only when the user confirms, the main
		/// window is a dorvaViaWindow, the path is non-empty and OpenModel succeeds. The dialog is
		/// disposed on every return.
		/// </summary>
		private bool OpenFilePickerDialog()
		{
			using (var openFileDialog = new fmHyperDent.OpenProjectPreviewDialog(fmHyperDent.OpenBlankDialog.LoadMode.LoadProject))
			{
				fmInterfaceBase.Windows.Dialogs.DialogUtil.ShowModalDialog(openFileDialog, null);
				if (openFileDialog.FileOK)
				{
					string path = openFileDialog.OpenDialog.FileName;

					var mainAppWindow = fmWPFBase.Globals.GetInstance().GetMainAppWindow() as dorvaViaWindow;
					if (mainAppWindow == null ||
						string.IsNullOrEmpty(path))
					{
						return false;
					}
					return mainAppWindow.OpenModel(path);
				}
			}
			return false;
		}
	}

	/// <summary>
	/// Loads one part through a part manager control; the command ends in OnPartLoadCloseStep
	/// rather than in Execute.
	/// </summary>
	public class StepCmd_PartLoad : fmInterfaceBase.Commands.Command
	{
		protected fmHyperDentWPF.Controls.PartManagerStepControl mPartLoadControl;

		public enum PartLoadStep
		{
			None,
			PartLoadComplete
		}


		protected PartLoadStep mPartLoadStep;
		public PartLoadStep LoadStep
		{
			get{return mPartLoadStep;}
		}
		
		private static LocString mLabel;

		public StepCmd_PartLoad()
		{
			// Lets other commands interrupt this one without cancelling it.
			mCanBeInterrupted = true;
			mCancelOnInterrupt = false;
		}

		public static LocString GetLabel(CommandContext cc)
		{
			if (mLabel == null)
				mLabel = new LocString("Form_Dialog_LoadPart", "Add object");
			return mLabel;
		}

		/// <summary>
		/// No precondition is checked: the command can always be executed.
		/// </summary>
		public static bool CanBeExecuted(CommandContext cc)
		{			
			return true;
		}

		public override List<Type> GetValidCommandsInContext(CommandContext cc)
		{
			// MovePart, NestPartsInBlank and StepCmd_BlankLoad are added as valid follow-up
			// commands.
			var baseRet = base.GetValidCommandsInContext(cc);
			baseRet.Add(typeof(fmHyperDent.Commands.MovePart));
			baseRet.Add(typeof(fmHyperDent.Commands.NestPartsInBlank));
            baseRet.Add(typeof(StepCmd_BlankLoad));
			return baseRet;
		}

		public override bool PreExecute(CommandContext cc)
		{
			mCc = cc;

			return base.PreExecute(cc);
		}

		/// <summary>
		/// Closes, releases and hides the part manager control, as the close handler also closes
		/// and releases it; skipped when Step_PartLoad never created it.
		/// </summary>
		public override void PostExecute(CommandContext cc)
		{			
			if (mPartLoadControl != null)
			{
				mPartLoadControl.OnClosing();
				mPartLoadControl.OnRelease();
				var mainAppWindow = fmWPFBase.Globals.GetInstance().GetMainAppWindow() as dorvaViaWindow;
				if (mainAppWindow != null)
				{
					mainAppWindow.ShowTopControl(mPartLoadControl, false);
				}
			}

			base.PostExecute(cc);
		}

		/// <summary>
		/// A false result from Step_PartLoad or any exception ends the command immediately; a true
		/// result leaves ending it to OnPartLoadCloseStep.
		/// </summary>
		public override bool Execute(CommandContext cc)
		{			
			try
			{
				if (!Step_PartLoad(cc))
				{
					this.FireCommandEnded();

					return false;
				}
			}
			catch (Exception e)
			{
				LocString mtitle = new LocString("Msg_Title_Error", "Error");

				InfoBox.CustomMessageBox.ShowMessageBox(e.Message,
					new object[] { mtitle.GetString(), InfoBox.InformationBoxButtons.OK, InfoBox.InformationBoxIcon.Error });
				this.FireCommandEnded();

				return false;
			}

			return true;
		}

		/// <summary>
		/// Needs a context with a model view and returns false without showing anything otherwise.
		/// It prefers the tray scene view's model view when one exists.
		/// </summary>
		protected virtual bool Step_PartLoad(CommandContext cc)
		{			
			if (cc != null && cc.ModelView != null)
			{
				fmHyperDentWPF.AppLogic.TraySceneView traySceneView = (fmHyperDentWPF.AppLogic.ModelViewHandler.Instance.TraySceneView != null) ? fmHyperDentWPF.AppLogic.ModelViewHandler.Instance.TraySceneView : null;
				if (((traySceneView != null && traySceneView.ModelView != null) ? traySceneView.ModelView : cc.ModelView) == null)
					return (false);

				// A new control is created on each call, subscribed, and shown over the
				// deactivation mask.
				mPartLoadControl = new fmHyperDentWPF.Controls.PartManagerStepControl();
				mPartLoadControl.CloseStepEvent += OnPartLoadCloseStep;
				var mainAppWindow = fmWPFBase.Globals.GetInstance().GetMainAppWindow() as dorvaViaWindow;
				if (mainAppWindow != null)
				{
					mainAppWindow.ShowDeactivationMask(false);
					mainAppWindow.ShowTopControl(mPartLoadControl, true);
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Unsubscribes first, so unlike the project handler it reaches FireCommandEnded on every
		/// path.
		/// </summary>
		private void OnPartLoadCloseStep(bool success, fmHyperDentWPF.Controls.PartManagerViewModel viewModel)
		{
			if (mPartLoadControl != null)
			{
				mPartLoadControl.CloseStepEvent -= OnPartLoadCloseStep;
			}

			if (success)
			{
				// The path comes from PartFilePath, then from the selected item's PartFile, and is
				// otherwise empty. For example, an empty PartFilePath with a selected item uses
				// that item's PartFile. Unlike the project handler, this does not check that the
				// file exists.
				string filepath = string.Empty;
				if (viewModel != null)
				{
					filepath = viewModel.PartFilePath;
					if (string.IsNullOrEmpty(filepath))
						filepath = viewModel.SelectedItem != null ? viewModel.SelectedItem.PartFile : string.Empty;
				}

				// Each intended attribute is null when the view model or its wrapper is missing.
				Sylenix.Dental.IPartType parttype = (viewModel != null && viewModel.IntendedPartType != null) ? viewModel.IntendedPartType.PartType : null;
				Sylenix.Dental.Material material = (viewModel != null && viewModel.IntendedMaterial != null) ? viewModel.IntendedMaterial.Material : null;
				Sylenix.Dental.ColorDefinition colordefinition = (viewModel != null && viewModel.IntendedColor != null) ? viewModel.IntendedColor.ColorDef : null;

				fmHyperDentWPF.AppLogic.TraySceneView traySceneView = (fmHyperDentWPF.AppLogic.ModelViewHandler.Instance.TraySceneView != null) ? fmHyperDentWPF.AppLogic.ModelViewHandler.Instance.TraySceneView : null;
				// Only when no tray scene view exists is the loaded part passed to ObjectDropped.
				bool mbTraySceneViewValid = traySceneView != null;
				// Falls back to the model view of the global command context, not to the context
				// stored in PreExecute.
				fmInterfaceBase.Interaction.Graphics.IModelView modelView = (traySceneView != null && traySceneView.ModelView != null) ? traySceneView.ModelView : fmWPFApp.Globals.GetInstance().GetCommandContext().ModelView;

				if (!string.IsNullOrEmpty(filepath) &&
					modelView != null)
				{
					using (var p = new fmWPFBase.Process.ProcessPanel(mPartLoadControl))
					{
						var newNestedPart = modelView.LoadObject(filepath, null);
						if (newNestedPart != null &&
							newNestedPart.Part != null)
						{
							newNestedPart.Part.Type = parttype;
							newNestedPart.Part.IntendedMaterial = material;
							// The color is stored by name, and no color gives an empty string.
							newNestedPart.Part.IntendedColor = colordefinition?.Name ?? string.Empty;

							// Autosave runs only after type, material and color have been
							// assigned.
							var autoSaver = new Sylenix.Dental.PartSaver(newNestedPart);
							autoSaver.DoAutosave();

							if (!mbTraySceneViewValid)
							{
								var mainAppWindow = fmWPFBase.Globals.GetInstance().GetMainAppWindow() as dorvaViaWindow;
								mainAppWindow?.ObjectDropped(newNestedPart, false);
							}
							mPartLoadStep = PartLoadStep.PartLoadComplete;
						}
						else
							mPartLoadStep = PartLoadStep.None;
					}
				}
			}

			// The control is closed and released on every path before the command ends.
			if (mPartLoadControl != null)
			{
				mPartLoadControl.OnClosing();
				mPartLoadControl.OnRelease();
			}
			this.FireCommandEnded();
		}
	}
}
