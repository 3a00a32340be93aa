/*
 * Sets up the blank-change flow and several commands that switch the preparation wizard to a step.
 * In StepCmd_BlankChange, PreExecute disables the main window's operation container and records
 * the user-focused blank model and its non-persistent parts. Execute then opens a
 * BlankManagerStepControl, whose CloseStepEvent calls OnBlankLoadCloseStep to create or load a
 * blank into a fixture slot and end the command. PostExecute refreshes connector parameters
 * against the recorded parts, removes the control and re-enables the container. The
 * SetWizardStep_* commands call WizardStepManager.SetToWizardStep with a step ID and end at once;
 * SetWizardStep_ChangeBlank first asks for confirmation when saved parts would be lost.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

using InfoBox;

using fmInterfaceBase.Commands;
using fmWPFBase.Utilities;

using fmWPFBase;
using fmWPFBase.Process;

using fmWPFApp.AppLogic;

using Sylenix.Dental;
using Sylenix.Utils;


using fmHyperDent;
using fmHyperDentWPF;
using fmHyperDentWPF.Controls;
using fmHyperDentWPF.DataBinding;
using fmHyperDentWPF.AppLogic;

using dorvaVia.Companion;

namespace dorvaVia.Commands
{
	// special command for step blak change within wizard
	public class StepCmd_BlankChange : Command
	{
		/// <summary>
		/// Outcome marker for the blank change, read through LoadStep.
		/// </summary>
		public enum BlankChangeStep
		{
			None,
			BlankChangeComplete
		};

		#region Properties

		/// <summary>
		/// Starts as None, the enum's default value. OnBlankLoadCloseStep sets it to
		/// BlankChangeComplete only when success is true and no create or load call in its switch
		/// has returned false.
		/// </summary>
		public BlankChangeStep LoadStep { get; set; }

		/// <summary>
		/// Resolved anew through the ModelViewHandler chain on each read, and null if any link is
		/// missing. A null model makes CreateNewBlank return false and leaves the slot search at
		/// index 0.
		/// </summary>
		private DomainModel Model
		{
			get
			{
				return fmHyperDentWPF.AppLogic.ModelViewHandler.Instance?.CurrentSceneView?.ModelView?.Model;
			}
		}

		/// <summary>
		/// Created in Step_BlankLoad. PostExecute hides it, closes and releases it, then sets it to
		/// null, so the close handler does nothing when it runs after that.
		/// </summary>
		protected BlankManagerStepControl mBlankStepControl;

		#endregion

		#region Command

		/// <summary>
		/// Lazily created label shared by all instances, since the field is static.
		/// </summary>
		private static LocString mLabel;
		/// <summary>
		/// Snapshot of the focused blank's non-persistent parts, taken in PreExecute before any
		/// change. It is never null after PreExecute, because a null result becomes an empty list.
		/// </summary>
		private List<NestedPart> mPartsBefore;

		public StepCmd_BlankChange()
		{
			// Allows interruption, but an interruption does not cancel this command.
			mCanBeInterrupted = true;
			mCancelOnInterrupt = false;

			// clear the last loaded blank model object
			LoadObjectHandler.Instance?.Clear_LastBlankLoaded();
		}

		/// <summary>
		/// Builds the localized label on first use and returns the cached instance after that.
		/// </summary>
		public static LocString GetLabel(CommandContext cc)
		{
			if (mLabel == null)
				mLabel = new LocString("Renritro_SetStep_ExchangeBlank_Label", "Exchange blank");

			return mLabel;
		}

		/// <summary>
		/// Unlike the SetWizardStep_* commands, this one has no check on the current wizard step.
		/// </summary>
		public static bool CanBeExecuted(CommandContext cc)
		{
			return true;
		}

		/// <summary>
		/// Adds the move, nest, load-blank and blank-select commands to the base list of commands
		/// that are valid while this one is active.
		/// </summary>
		public override List<System.Type> GetValidCommandsInContext(CommandContext cc)
		{
			List<System.Type> commands = base.GetValidCommandsInContext(cc);

			commands.Add(typeof(fmHyperDent.Commands.MovePart));
			commands.Add(typeof(fmHyperDent.Commands.NestPartsInBlank));
			commands.Add(typeof(fmHyperDent.Commands.LoadBlank));
			commands.Add(typeof(fmHyperDentWPF.Commands.BlankModelSelect));

			return commands;
		}

		public override void CancelCommand()
		{
			// Passing success false skips all loading; the handler only unsubscribes from the
			// control's event and fires command ended.
			OnBlankLoadCloseStep(false, null, null);
			FireCommandEnded();
		}

		public override bool PreExecute(CommandContext cc)
		{
			// Keeps the context for later use by the command.
			mCc = cc;

			// Disables the operation container so the rest of the UI is blocked while the blank
			// step is open; PostExecute re-enables it.
			dorvaViaWindow win = ((fmWPFBase.Globals)Globals.GetInstance()).GetMainAppWindow() as dorvaViaWindow;
			if (win != null)
			{
				UIElement operationContainer = win.GetOperationContainer();
				if (operationContainer != null)
					operationContainer.IsEnabled = false;
			}

			// Records the context's blank model as user-focused. The close handler's slot search
			// and PostExecute's slot lookup both read it.
			LoadObjectHandler.Instance?.SetModel_BlankModelUserFocused(mCc?.GetBlankModelFromContext(true));

			NestedPart[] notPersistentParts = LoadObjectHandler.Instance.BlankModelUserFocused?.GetNotPersistentParts();
			mPartsBefore = notPersistentParts != null ? new List<NestedPart>(notPersistentParts) : new List<NestedPart>();

			return base.PreExecute(cc);
		}

		/// <summary>
		/// Looks up whichever blank model now sits at the focused model's fixture slot (after a
		/// reload this can be a new object) and refreshes connectors against the parts recorded
		/// before the change.
		/// </summary>
		public override void PostExecute(CommandContext cc)
		{
			BlankModel blankmodel = null;
			// With no focused model, null is passed to the connector refresh.
			if (LoadObjectHandler.Instance.BlankModelUserFocused != null)
				blankmodel = cc.Model?.GetBlankmodelAt((uint)LoadObjectHandler.Instance.BlankModelUserFocused.FixtureSlotIdx);

			fmHyperDent.AppLogic.ConnectorOperations.DoConnectorRefreshParams(blankmodel, mPartsBefore);

			dorvaViaWindow win = ((fmWPFBase.Globals)Globals.GetInstance()).GetMainAppWindow() as dorvaViaWindow;

			// Teardown order: hide the top control, then OnClosing, then OnRelease, then drop the
			// reference.
			if (mBlankStepControl != null)
			{
				if (win != null)
					win.ShowTopControl(mBlankStepControl, false);
				mBlankStepControl.OnClosing();
				mBlankStepControl.OnRelease();
				mBlankStepControl = null;
			}

			var operationContainer = win?.GetOperationContainer();
			if (operationContainer != null)
				operationContainer.IsEnabled = true;

			// Cleared last, because the slot lookup above still reads it.
			LoadObjectHandler.Instance?.Clear_BlankModelUserFocused();

			base.PostExecute(cc);
		}

		/// <summary>
		/// A true result only means the step control is showing; the command actually ends later,
		/// when the close handler fires command ended.
		/// </summary>
		public override bool Execute(CommandContext cc)
		{
			try
			{
				// A false Step_BlankLoad (no context or no model view) ends the command at once.
				if (Step_Begin(cc) == false)
				{
					FireCommandEnded();
					return false;
				}
			}
			catch (Exception ex)
			{
				// Any exception from opening the step is shown as an error box, and the command
				// ends with false.
				LocString title = new LocString("Msg_Title_Error", "Error");
				CustomMessageBox.ShowMessageBox(ex.Message, new object[] { title.GetString(), InformationBoxButtons.OK, InformationBoxIcon.Error });

				FireCommandEnded();
				return false;
			}
			return true;
		}

		#endregion

		#region Steps

		/// <summary>
		/// Passed to the project manager parameters. A null or empty list means IsPageAllowed
		/// accepts every page.
		/// </summary>
		public List<string> AllowedPageIDs { get; set; }

		/// <summary>
		/// Overridable entry point; by default it opens the blank load step.
		/// </summary>
		protected virtual bool Step_Begin(CommandContext cc)
		{
			return Step_BlankLoad(cc);
		}

		/// <summary>
		/// Needs a context with a model view; otherwise nothing is shown and false is returned.
		/// </summary>
		protected virtual bool Step_BlankLoad(CommandContext cc)
		{
			if (cc != null && cc.ModelView != null)
			{
				ProjectManagerStepControl.ProjectManagerParams projectManagerParams = new ProjectManagerStepControl.ProjectManagerParams();
				projectManagerParams.UseProjectManager = true;
				projectManagerParams.HideManagerIfEmpty = false;
				projectManagerParams.TypeDefault = BlankTypeDefault.Step_Load;
				projectManagerParams.PreSelectedPageID = PreSelectedBlankPageID;
				projectManagerParams.AllowedPageIDs = AllowedPageIDs;
				projectManagerParams.ContextModel = null; // not in context

				mBlankStepControl = new BlankManagerStepControl(projectManagerParams);
				// The handler removes this subscription itself once the control exists.
				mBlankStepControl.CloseStepEvent += OnBlankLoadCloseStep;

				dorvaViaWindow win = ((fmWPFBase.Globals)Globals.GetInstance()).GetMainAppWindow() as dorvaViaWindow;
				if (win != null)
				{
					// Hides the deactivation mask before putting the step control on top.
					win.ShowDeactivationMask(false);
					win.ShowTopControl(mBlankStepControl, true);
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Runs when the step control closes, or from CancelCommand with success false.
		/// </summary>
		private void OnBlankLoadCloseStep(bool success, ProjectItem projectItem, ProjectManagerViewModel viewModel)
		{
			if (mBlankStepControl != null)
			{
				if (success == true)
				{
					int selectedSlotIdx = mBlankStepControl.SelectedSlotIdx;
					// The control gave no usable slot, so this falls back to the focused blank's
					// slot. Example: with three blank models and the focused one at index 2,
					// selectedSlotIdx becomes 2; if it is not found, slot 0 is used.
					if (selectedSlotIdx < 0 && !mBlankStepControl.UseSelectedSlotIdx)
					{
						// For existing fixture blank slots only: Replace existing blank model object (using the same fixture slot as before) 
						selectedSlotIdx = 0;
						{
							{
								if (LoadObjectHandler.Instance.BlankModelUserFocused != null)
								{
									DomainModel model = Model;
									if (model != null)
									{
										// The loop does not break, so the last matching index is
										// kept.
										for (uint i = 0; i < model.CountBlankmodels(); i++)
										{
											BlankModel bm = model.GetBlankmodelAt(i);
											if (bm != null && bm == LoadObjectHandler.Instance.BlankModelUserFocused)
												selectedSlotIdx = (int)i;
										}
									}
								}
							}
						}
					}

					// A creation mode other than these two loads nothing but still marks the step
					// complete.
					switch (mBlankStepControl.Creation)
                    {
						case BlankManagerStepControl.CreationMode.BlankByAttributes:
							{
								// Missing scaling factors default to 1.0, and a null external ID
								// or charge becomes an empty string.
								BlankTypeItem blankTypeItem = mBlankStepControl.SelectedBlankType;
								NewBlankViewModel blankViewModel = mBlankStepControl.BlankViewModel;
								if (blankTypeItem != null && blankViewModel != null)
								{
									// A process panel covers the step control while the blank is
									// being created and is disposed afterwards.
									using (new ProcessPanel(mBlankStepControl))
									{
										// On failure the handler returns here, so LoadStep, the
										// unsubscribe and the FireCommandEnded call below are all
										// skipped.
										if (CreateNewBlank(Model, (uint)selectedSlotIdx, blankTypeItem.BlankType,
											blankTypeItem.ScalingX != null ? (double)blankTypeItem.ScalingX : 1.0,
											blankTypeItem.ScalingY != null ? (double)blankTypeItem.ScalingY : 1.0,
											blankTypeItem.ScalingZ != null ? (double)blankTypeItem.ScalingZ : 1.0,
											blankViewModel.NameIdentification, blankViewModel.ExternalID ?? string.Empty, blankViewModel.Charge ?? string.Empty) == false)
											return;
									}
								}
								break;
							}
						// A file path from the manager's view model takes priority. Without one,
						// the selected project's database file is used, but only if it exists on
						// disk.
						case BlankManagerStepControl.CreationMode.BlankFromProject:
                            {
								// from manager selection, load model
								string filePath = mBlankStepControl.ViewModel != null ? mBlankStepControl.ViewModel.FilePath : string.Empty;
								if (string.IsNullOrEmpty(filePath) == false)
								{
									dorvaViaWindow win = ((fmWPFBase.Globals)Globals.GetInstance()).GetMainAppWindow() as dorvaViaWindow;
									if (win != null)
									{
										using (new ProcessPanel(mBlankStepControl))
										{
											// A failed load returns early, exactly as a failed
											// creation does.
											if (win.LoadBlank(filePath, (uint)selectedSlotIdx) == false)
												return;
										}
									}
								}
								else
								{
									ProjectItem projectItem1 = mBlankStepControl.SelectedProject;
									if (projectItem1 != null && File.Exists(projectItem1.DatabaseFile))
									{
										dorvaViaWindow win = ((fmWPFBase.Globals)Globals.GetInstance()).GetMainAppWindow() as dorvaViaWindow;
										if (win != null)
										{
											using (new ProcessPanel(mBlankStepControl))
											{
												if (win.LoadBlank(projectItem1.DatabaseFile, (uint)selectedSlotIdx) == false)
													return;
											}
										}
									}
								}
								break;
							}
					}

					// Reached only after a create or load that did not return false, or after a
					// mode that loads nothing.
					LoadStep = BlankChangeStep.BlankChangeComplete;
				}

				mBlankStepControl.CloseStepEvent -= OnBlankLoadCloseStep;
			}

			// Fires for both the success and the non-success paths that reach this point.
			FireCommandEnded();
		}

		#endregion

		#region Implementation

		/// <summary>
		/// Runs a LoadBlank command for the slot. On success it records the new blank model, raises
		/// the change event, stores the type ID and may advance the auto-naming index. It returns
		/// false if there is no model, no main window, or the command fails.
		/// </summary>
		protected bool CreateNewBlank(DomainModel model, uint slotIdx, BlankType type, double scalingX, double scalingY, double scalingZ, string name, string extID, string charge)
		{
			if (model == null)
				return false;

			// clear the last loaded blank model object
			LoadObjectHandler.Instance?.Clear_LastBlankLoaded();

			dorvaViaWindow win = ((fmWPFBase.Globals)Globals.GetInstance())?.GetMainAppWindow() as dorvaViaWindow;
			if (win != null)
			{
				// The command is built with the slot index, so it places the blank in the same
				// slot that is read back below.
				var loadBlank = new fmHyperDent.Commands.LoadBlank(scalingX, scalingY, scalingZ, type, name, extID, charge, slotIdx);

				// Do not zoom out when loading a blank
				loadBlank.ZoomOut = false;

				// A missing command handler counts as failure.
				bool ok = CommandHandler.GetInstance()?.CommandExe(loadBlank) ?? false;
				if (ok == false)
					return false;

				// Raise model changed event because model has changed (doesn't work via command event)
				LoadObjectHandler.Instance?.SetModel_LastBlankLoaded(model.GetBlankmodelAt(slotIdx));
				// The event is raised explicitly for the blank model now at that slot.
				AppEvents.GetInstance()?.RaiseBlankModelChanged(model.GetBlankmodelAt(slotIdx));

			  (Sylenix.Dental.AppGlobals.Instance() as Sylenix.Dental.Properties)?.SetValue("lastUsedBlankTypeID", type.ID);

			  Sylenix.Dental.Properties appSetting;

			  appSetting = Sylenix.Dental.AppGlobals.Instance() as Sylenix.Dental.Properties;
			  if (appSetting != null)
			  {

				Object indexing = appSetting.GetValue("savedBlanks_AutoNamingParams_Indexing");
				Object sequential = appSetting.GetValue("savedBlanks_AutoNamingParams_Indexing_Sequential");

				// The index is advanced only when both auto-naming settings are true; for example,
				// a stored last index of 7 becomes 8. The casts expect the settings to hold a bool
				// and an int.
				if ((bool)indexing == true && (bool)sequential == true)
				{
				  int idx = (int)appSetting.GetValue("savedBlank_LastIndex");
				  idx++;
				  appSetting.SetValue("savedBlank_LastIndex", idx);
				}
			  }

			  return true;
			}
			return false;
		}

		/// <summary>
		/// Example: with AllowedPageIDs {"a"}, "a" gives true, and "b" or an empty ID gives false.
		/// </summary>
		protected bool IsPageAllowed(string pageID)
		{
			if (AllowedPageIDs == null || AllowedPageIDs.Count == 0)
				return true;

			if (string.IsNullOrEmpty(pageID))
				return false;

			return AllowedPageIDs.Contains(pageID);
		}

		/// <summary>
		/// Fixed ID of the page the blank manager selects first.
		/// </summary>
		protected string PreSelectedBlankPageID
		{
			get
			{
				return "evaluateManagerOrNew";
			}
		}

		#endregion
	}

	// command for preparing part setting within preparation wizard steps
	public class SetWizardStep_LoadParts : Command
	{
		#region Command

		private static LocString mLabel;

		public SetWizardStep_LoadParts()
		{
			// This command cannot be interrupted.
			mCanBeInterrupted = false;
			mCancelOnInterrupt = false;
		}

		public static LocString GetLabel(CommandContext cc)
		{
			if (mLabel == null)
				mLabel = new LocString("Form_Dialog_LoadPart", "Load part");

			return mLabel;
		}

		public static bool CanBeExecuted(CommandContext cc)
		{
			return true;
		}

		public override List<System.Type> GetValidCommandsInContext(CommandContext cc)
		{
			return base.GetValidCommandsInContext(cc);
		}

		/// <summary>
		/// Switches the wizard to the load-parts step and ends at once, without the exception
		/// handling the other step commands have.
		/// </summary>
		public override bool Execute(CommandContext cc)
		{
			WizardStepManager.Instance.SetToWizardStep(WizardStep_LoadParts.ID);

			FireCommandEnded();
			return true;
		}

		#endregion
	}

	// command for preparing blank setting within preparation wizard steps
	public class SetWizardStep_LoadBlank : Command
	{
		#region Command

		private static LocString mLabel;

		public SetWizardStep_LoadBlank()
		{
			mCanBeInterrupted = true;
			mCancelOnInterrupt = false;
		}

		public static LocString GetLabel(CommandContext cc)
		{
			if (mLabel == null)
				mLabel = new LocString("Form_Dialog_LoadBlank", "Load blank");

			return mLabel;
		}

		/// <summary>
		/// Blocked while any wizard step other than the check-up step is active.
		/// </summary>
		public static bool CanBeExecuted(CommandContext cc)
		{
			// if currently not existing or currently in checkup step do additional evaluation, else block GUI
			if (WizardStepManager.Instance.WizardStep_Current != null && WizardStepManager.Instance.WizardStep_Current != WizardStep_CheckUp.Instance)
				return false;

			return true;
		}

		// valid command type list must become overridden with specific list so that only this command will triggered again when currently active.
		// (all commands activatable are executed including this) by cancel only this command is canceled affecting other not intendet commands. 
		//
		// usually the changing command is specialized with changin specific command data, allows command dispatching for this commandset type
		// base command then has no use because command set is defined by specialization, where changing commands are defined.
		public override List<System.Type> GetValidCommandsInContext(CommandContext cc)
		{
			return base.GetValidCommandsInContext(cc);
		}

		public override bool PreExecute(CommandContext cc)
		{
			// Stores the context in the command's field before the base pre-execution runs.
			mCc = cc;
			return base.PreExecute(cc);
		}

		public override void PostExecute(CommandContext cc)
		{
			base.PostExecute(cc);
		}

		/// <summary>
		/// Errors from the step switch are shown as a message box, and the command ends with false.
		/// </summary>
		public override bool Execute(CommandContext cc)
		{
			try
			{
				WizardStepManager.Instance.SetToWizardStep(WizardStep_LoadBlank.ID);
			}
			catch (Exception ex)
			{
				LocString title = new LocString("Msg_Title_Error", "Error");
				CustomMessageBox.ShowMessageBox(ex.Message, new object[] { title.GetString(), InformationBoxButtons.OK, InformationBoxIcon.Error });

				FireCommandEnded();
				return false;
			}

			FireCommandEnded();
			return true;
		}

		#endregion
	}



	// command for preparing blank setting within preparation wizard steps
	public class SetWizardStep_ChangeBlank : Command
	{
		#region Command

		private static LocString mLabel;

		public SetWizardStep_ChangeBlank()
		{
			mCanBeInterrupted = true;
			mCancelOnInterrupt = false;
		}

		public static LocString GetLabel(CommandContext cc)
		{
			if (mLabel == null)
				mLabel = new LocString("Renritro_SetStep_ExchangeBlank_Label", "Exchange blank");

			return mLabel;
		}

		public static string GetIconName(CommandContext cc)
		{
			return "ExchangeBlank";
		}

		/// <summary>
		/// Finds the blank model that owns the context's blank by comparing each model's blank with
		/// it. The context's own BlankModel is used only when the context has no Model; if no model
		/// matches, null is returned.
		/// </summary>
		private static BlankModel GetBlankModel(CommandContext cc)
		{
			if (cc == null)
				return null;

			Blank blank = cc.GetBlankFromContext(false);
			if (blank == null)
				return null;

			BlankModel blankModel = null;
			if (cc.Model != null)
			{
				for (uint i = 0; i < cc.Model.CountBlankmodels(); i++)
				{
					BlankModel bm = cc.Model.GetBlankmodelAt(i);
					Blank bl = bm?.GetBlank();
					if (bl != null && bl == blank)
					{
						blankModel = bm;
						break;
					}
				}
			}
			else if (cc.BlankModel != null)
				blankModel = cc.BlankModel;

			return blankModel;
		}

		/// <summary>
		/// Needs a blank model with no system lock. If the blank holds parts, at least one must be
		/// non-persistent; for example, two persistent parts give false, while a blank with no
		/// parts gives true.
		/// </summary>
		public static bool CanBeExecuted(CommandContext cc)
		{
			if (cc == null)
				return false;

			BlankModel blankModel = GetBlankModel(cc);
			if (blankModel == null)
				return false;

			if (cc.IsSystemLockPresent(blankModel))
				return false;

			NestedPart[] nestedParts = blankModel.GetParts();
			if (nestedParts != null && nestedParts.Length > 0)
			{
				foreach (NestedPart np in nestedParts)
				{
					if (np != null && !np.IsPersistent())
						return true;
				}
				return false;
			}

			return true;
		}

		// valid command type list must become overridden with specific list so that only this command will triggered again when currently active.
		// (all commands activatable are executed including this) by cancel only this command is canceled affecting other not intendet commands. 
		//
		// usually the changing command is specialized with changin specific command data, allows command dispatching for this commandset type
		// base command then has no use because command set is defined by specialization, where changing commands are defined.
		public override List<System.Type> GetValidCommandsInContext(CommandContext cc)
		{
			return base.GetValidCommandsInContext(cc);
		}

		public override bool PreExecute(CommandContext cc)
		{
			mCc = cc;
			return base.PreExecute(cc);
		}

		public override void PostExecute(CommandContext cc)
		{
			base.PostExecute(cc);
		}

		/// <summary>
		/// If any persistent part exists, the user must answer Yes before the wizard moves to the
		/// change-blank step. Any other answer ends the command with false.
		/// </summary>
		public override bool Execute(CommandContext cc)
		{
			try
			{
				bool nestedPartsInBlank = false;
				NestedPart[] nestedParts = GetBlankModel(cc)?.GetParts();
				if (nestedParts != null && nestedParts.Length > 0)
				{
					foreach (NestedPart np in nestedParts)
					{
						if (np != null && np.IsPersistent())
						{
							nestedPartsInBlank = true;		// identified
							break;
						}
					}
				}

				if (nestedPartsInBlank && 
					CustomMessageBox.ShowMessageBox(
						MultiLanguageUtil.TranslateStringID("Renritro_SetStep_ExchangeBlank_TakenOverQuestion", "Blank is changed, objects that have already been saved to current blank are not taken over. Continue?"), 
						new object[] { GetLabel(cc), InformationBoxButtons.YesNo, InformationBoxIcon.Question }) != InformationBoxResult.Yes)
				{
					FireCommandEnded();
					return false;
				}

				WizardStepManager.Instance.SetToWizardStep(WizardStep_ChangeBlank.ID);
			}
			catch (Exception ex)
			{
				LocString title = new LocString("Msg_Title_Error", "Error");
				CustomMessageBox.ShowMessageBox(ex.Message, new object[] { title.GetString(), InformationBoxButtons.OK, InformationBoxIcon.Error });

				FireCommandEnded();
				return false;
			}

			FireCommandEnded();
			return true;
		}

		#endregion
	}

	// command for preparing env machinening setting within preparation wizard steps
	public class SetWizardStep_EnvMachineFixture : Command
	{
		#region Command

		private static LocString mLabel;

		public SetWizardStep_EnvMachineFixture()
		{
			mCanBeInterrupted = true;
			mCancelOnInterrupt = false;
		}

		public static LocString GetLabel(CommandContext cc)
		{
			if (mLabel == null)
				mLabel = new LocString("Form_Dialog_Machining", "Select machining");

			return mLabel;
		}

		public static string GetIconName(CommandContext cc)
		{
			return "machine";
		}

		/// <summary>
		/// Blocked only while the machine-fixture step is already the current step.
		/// </summary>
		public static bool CanBeExecuted(CommandContext cc)
		{
			if (WizardStepManager.Instance.WizardStep_Current != null && WizardStepManager.Instance.WizardStep_Current == WizardStep_EnvMachineFixture.Instance)
			  return false;

			return true;
		}

		// valid command type list must become overridden with specific list so that only this command will triggered again when currently active.
		// (all commands activatable are executed including this) by cancel only this command is canceled affecting other not intendet commands. 
		//
		// usually the changing command is specialized with changin specific command data, allows command dispatching for this commandset type
		// base command then has no use because command set is defined by specialization, where changing commands are defined.
		public override List<System.Type> GetValidCommandsInContext(CommandContext cc)
		{
			return base.GetValidCommandsInContext(cc);
		}

		public override bool PreExecute(CommandContext cc)
		{
			mCc = cc;
			return base.PreExecute(cc);
		}

		public override void PostExecute(CommandContext cc)
		{
			base.PostExecute(cc);
		}

		public override bool Execute(CommandContext cc)
		{
			try
			{
				// Switches to the machine-fixture step. An exception is shown as an error box and
				// ends the command with false.
				WizardStepManager.Instance.SetToWizardStep(WizardStep_EnvMachineFixture.ID);
			}
			catch (Exception ex)
			{
				LocString title = new LocString("Msg_Title_Error", "Error");
				CustomMessageBox.ShowMessageBox(ex.Message, new object[] { title.GetString(), InformationBoxButtons.OK, InformationBoxIcon.Error });

				FireCommandEnded();
				return false;
			}

			FireCommandEnded();
			return true;
		}

		#endregion
	}
}
