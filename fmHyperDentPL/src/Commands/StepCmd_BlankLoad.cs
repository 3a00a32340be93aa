/*
 * Lets the user pick or create a blank and moves the parts already on the tray into it. Execute
 * calls Step_BlankLoad, which switches to the nesting view, snapshots the tray parts and shows a
 * blank manager control. Closing that control runs OnBlankLoadCloseStep, which either creates or
 * loads the blank or first detours through Step_SlotSelection and OnSlotCloseStep. On success
 * these handlers mark mBlankLoadStep complete, and they end the command. PostExecute then relinks
 * the snapshot parts into the last loaded blank, but only when the step is complete. PostExecute
 * also tears down both step controls.
 */
using fmInterfaceBase.Commands;
using Sylenix.Dental;
using Sylenix.Utils;
using fmHyperDent.AppLogic;
using fmHyperDent.Commands;
using fmHyperDentWPF.AppLogic;
using fmHyperDentWPF.Controls;
using fmHyperDentWPF.DataBinding;
using fmWPFApp.AppLogic;
using fmWPFBase.Controls;
using fmWPFBase.Window;
using InfoBox;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;

namespace meltaNor.Commands
{
	/// <summary>
	/// Interactive command whose lifetime spans two step controls; it stays running after Execute
	/// until a close handler calls FireCommandEnded.
	/// </summary>
	public class StepCmd_BlankLoad : Command
	{
		/// <summary>
		/// Progress marker read by PostExecute; only BlankLoadComplete triggers the part transfer.
		/// </summary>
		public enum BlankLoadStep
		{
			None,
			BlankLoadComplete
		}

		protected BlankManagerStepControl mBlankStepControl;

		/// <summary>
		/// The slot step control which is shown after the blank selection.
		/// </summary>
		protected SlotStepControl mSlotStepControl;

		/// <summary>
		/// Starts at None and is set to BlankLoadComplete only by the close handlers.
		/// </summary>
		protected BlankLoadStep mBlankLoadStep;

		public BlankLoadStep LoadStep => mBlankLoadStep;

		private static LocString mLabel;

		/// <summary>
		/// Tray parts captured in Step_BlankLoad before the blank is loaded; PostExecute moves them
		/// into the new blank.
		/// </summary>
		private List<NestedPart> mPartsBefore;

		/// <summary>
		/// Null or empty means every page of the blank manager is allowed; see IsPageAllowed.
		/// </summary>
		protected List<string> mAllowedPageIDs;

		/// <summary>
		/// These fields copy the blank control's choices when slot selection starts, so
		/// OnSlotCloseStep can act on them after the blank control is disabled.
		/// </summary>
		private BlankManagerStepControl.CreationMode mCreationMode;

		private NewBlankViewModel mBlankViewModel;

		private BlankTypeItem mBlankTypeItem;

		private ProjectItem mProjectItem;

		private string mProjectFilePath;

		/// <summary>
		/// Clears the last-loaded blank so PostExecute cannot pick up a blank loaded by an earlier
		/// command.
		/// </summary>
		public StepCmd_BlankLoad()
		{
			mProjectFilePath = string.Empty;
			mCanBeInterrupted = true;
			mCancelOnInterrupt = false;
			SylenixLogger.PrintTrace("-- Called --");
			LoadObjectHandler.Instance?.Clear_LastBlankLoaded();
		}

		public static LocString GetLabel(CommandContext cc)
		{
			if (mLabel == null)
			{
				mLabel = new LocString("Form_Dialog_LoadBlank", "Load blank");
			}
			return mLabel;
		}

		/// <summary>
		/// No precondition is checked here; the command can always be started.
		/// </summary>
		public static bool CanBeExecuted(CommandContext cc)
		{
			return true;
		}

		/// <summary>
		/// Adds the blank-related commands that may run while this command is still active, such as
		/// the LoadBlank that CreateNewBlank issues.
		/// </summary>
		public override List<Type> GetValidCommandsInContext(CommandContext cc)
		{
			List<Type> list = base.GetValidCommandsInContext(cc);
			list.Add(typeof(MovePart));
			list.Add(typeof(NestPartsInBlank));
			list.Add(typeof(LoadBlank));
			return list;
		}

		/// <summary>
		/// Stores the context because the close handlers fire later from UI events and need it to
		/// start slot selection.
		/// </summary>
		public override bool PreExecute(CommandContext cc)
		{
			mCc = cc;
			return base.PreExecute(cc);
		}

		/// <summary>
		/// Finishes the command. When a blank was loaded, it transfers the snapshot parts into it,
		/// then hides and releases whichever step controls still exist.
		/// </summary>
		public override void PostExecute(CommandContext cc)
		{
			SylenixLogger.PrintTrace("-- Called --");
			fmWPFBase.Process.WaitCursor waitCursor = new fmWPFBase.Process.WaitCursor();
			meltaNorWindow mainWindow = Globals.GetInstance().GetMainAppWindow() as meltaNorWindow;
			// Set by CreateNewBlank, or presumably by the window's LoadBlank; the constructor
			// cleared it, so a non-null value stems from this run.
			BlankModel blankEdited = LoadObjectHandler.Instance.BlankModelLastBlankLoaded;
			// Nothing is moved if the user cancelled, the load failed, or no parts were captured.
			if (mBlankLoadStep == BlankLoadStep.BlankLoadComplete && blankEdited != null && mPartsBefore != null)
			{
				foreach (NestedPart item in mPartsBefore)
				{
					if (item != null && item.Part != null && item.Model != null)
					{
						// First pass detaches each old part: it is removed from the prepare view's
						// selection and unlinked from its previous model.
						ModelViewHandler instance = ModelViewHandler.Instance;
						if (instance != null)
						{
							ObjectSelection objectSelection = (instance.PreparePartSceneView as fmHyperDentWPF.AppLogic.SceneView)?.ObjectSelection;
							if (objectSelection != null)
							{
								objectSelection.Remove(item);
							}
						}
						// Parts already living in the edited blank are left linked.
						if (item.Model != blankEdited)
						{
							item.Model.UnlinkNestedPart(item);
						}
					}
				}
				// Second pass re-adds every part not already in the edited blank and collects the
				// new NestedPart wrappers, skipping any that AddPart returns as null.
				List<NestedPart> list = new List<NestedPart>();
				foreach (NestedPart partBefore in mPartsBefore)
				{
					if (partBefore != null && partBefore.Part != null && partBefore.Model != blankEdited)
					{
						NestedPart nestedPart = blankEdited.AddPart(partBefore.Part);
						if (nestedPart != null)
						{
							list.Add(nestedPart);
						}
					}
				}
				if (mainWindow != null)
				{
					mainWindow.ObjectsDropped(list);
				}
				// Connector suggestions are computed only for the newly added parts.
				ConnectorOperations.DoConnectorSuggestion(blankEdited, list);
				// Undo history is cleared after the move, so undo cannot step back across the
				// blank load.
				mainWindow?.Model?.GetUndoManager()?.ClearTransactions();
			}
			waitCursor?.Dispose();
			// Controls are hidden before OnClosing and OnRelease and then nulled, so a repeated
			// PostExecute does nothing to them.
			if (mBlankStepControl != null)
			{
				mainWindow?.ShowTopControl(mBlankStepControl, false);
				mBlankStepControl.OnClosing();
				mBlankStepControl.OnRelease();
				mBlankStepControl = null;
			}
			if (mSlotStepControl != null)
			{
				mainWindow?.ShowTopControl(mSlotStepControl, false);
				mSlotStepControl.OnClosing();
				mSlotStepControl.OnRelease();
				mSlotStepControl = null;
			}
			base.PostExecute(cc);
		}

		/// <summary>
		/// Returns true while the blank control stays open; a false return or any exception from
		/// Step_BlankLoad ends the command immediately, and an exception is also shown in an error
		/// box.
		/// </summary>
		public override bool Execute(CommandContext cc)
		{
			try
			{
				if (!Step_BlankLoad(cc))
				{
					FireCommandEnded();
					return false;
				}
			}
			catch (Exception ex)
			{
				LocString locString = new LocString("Msg_Title_Error", "Error");
				CustomMessageBox.ShowMessageBox(ex.Message, locString.GetString(), InformationBoxButtons.OK, InformationBoxIcon.Error);
				FireCommandEnded();
				return false;
			}
			return true;
		}

		/// <summary>
		/// Must be set before Execute, because Step_BlankLoad passes it into the manager parameters
		/// when the control is built.
		/// </summary>
		public List<string> AllowedPageIDs
		{
			get
			{
				return mAllowedPageIDs;
			}
			set
			{
				mAllowedPageIDs = value;
			}
		}

		/// <summary>
		/// Prepares the view, snapshots the tray parts and opens the blank manager. Returns false
		/// without showing anything when the context or its model view is missing.
		/// </summary>
		protected virtual bool Step_BlankLoad(CommandContext cc)
		{
			// activate the nesting view if no blank is selected or the nesting view is not the current one
			bool isNoBlankSelected = !Globals.GetInstance().GetCommandContext().Blank_IsAtLeastOneBlankSelected();
			// The view is switched when no blank is selected or the current scene view is not a
			// nesting view.
			bool isTraySceneViewCurrentSceneView = ModelViewHandler.Instance.CurrentSceneView != null && ModelViewHandler.Instance.CurrentSceneView is NestingSceneView;
			if (isNoBlankSelected || !isTraySceneViewCurrentSceneView)
			{
				ModelViewHandler.Instance.UseNestingView();
			}

			// remember the current parts to move them into the loaded blank
			mPartsBefore = new List<NestedPart>();
			TraySceneView traySceneView = ModelViewHandler.Instance.TraySceneView;
			if (traySceneView != null && traySceneView.Model != null)
			{
				// The snapshot holds the part objects themselves, not copies of the list, so later
				// changes to those parts show in mPartsBefore.
				NestedPart[] parts = traySceneView.Model.GetParts();
				if (parts != null)
				{
					mPartsBefore.AddRange(parts);
				}
			}
			if (cc != null && cc.ModelView != null)
			{
				if (((traySceneView != null && traySceneView.ModelView != null) ? traySceneView.ModelView : cc.ModelView) == null)
				{
					return false;
				}

				BlankModel blankModel = null;
				ModelViewHandler instance = ModelViewHandler.Instance;
				if (instance != null && instance.TraySceneView != null)
				{
					// The tray's current blank becomes the manager's context model; it stays null
					// if no tray view exists.
					blankModel = instance.TraySceneView.Model;
				}
				mBlankStepControl = new BlankManagerStepControl(new ProjectManagerStepControl.ProjectManagerParams
				{
					UseProjectManager = true,
					HideManagerIfEmpty = false,
					TypeDefault = BlankTypeDefault.All_and_Projects,
					PreSelectedPageID = PreSelectedBlankPageID,
					AllowedPageIDs = AllowedPageIDs,
					ContextModel = blankModel
				});
				// The handler stays subscribed until a blank load completes or slot selection
				// ends, so a failed create leaves it active for another attempt.
				mBlankStepControl.CloseStepEvent += new ProjectManagerStepControl.CloseStepHandler(OnBlankLoadCloseStep);

				meltaNorWindow mainWindow = Globals.GetInstance().GetMainAppWindow() as meltaNorWindow;
				if (mainWindow != null)
				{
					mainWindow.ShowDeactivationMask(false);
					mainWindow.ShowTopControl(mBlankStepControl, true);
				}
				// True here keeps the command running; completion comes from OnBlankLoadCloseStep.
				return true;
			}
			return false;
		}

		#region Steps

		/// <summary>
		/// Handles the blank manager closing. A false success skips all loading but still ends the
		/// command, leaving mBlankLoadStep at None so PostExecute moves nothing.
		/// </summary>
		private void OnBlankLoadCloseStep(bool success, ProjectItem projectItem, ProjectManagerViewModel viewModel)
		{
			if (success && mBlankStepControl != null && viewModel != null)
			{
				int slotCount;
				// When a slot must be chosen, work continues in OnSlotCloseStep and this handler
				// returns without ending the command.
				if (mBlankStepControl.IsSlotSelectionNeeded(out slotCount))
				{
					Step_SlotSelection(mCc);
					return;
				}
				// A negative selection means no slot chosen and is clamped to slot 0; for example
				// −1 becomes 0 and 2 stays 2.
				int slotIdx = mBlankStepControl.SelectedSlotIdx < 0 ? 0 : mBlankStepControl.SelectedSlotIdx;

				switch (mBlankStepControl.Creation)
				{
					case BlankManagerStepControl.CreationMode.NewBlank:
						// create new blank
						BlankTypeItem typeItem = mBlankStepControl.SelectedBlankType;
						NewBlankViewModel blankViewModel = mBlankStepControl.BlankViewModel;
						if (typeItem != null && blankViewModel != null)
						{
							using (new fmWPFBase.Process.ProcessPanel(mBlankStepControl))
							{
								fmHyperDentWPF.AppLogic.SceneView curSceneView = ModelViewHandler.Instance.CurrentSceneView;
								// If no current model exists, CreateNewBlank returns false and the
								// handler returns early.
								DomainModel curModel = curSceneView != null && curSceneView.ModelView.Model != null ? curSceneView.ModelView.Model : null;

								// Unset scaling factors default to 1.0 on each axis.
								if (!CreateNewBlank(
									curModel,
									(uint)slotIdx,
									typeItem.BlankType,
									typeItem.ScalingX != null ? (double)typeItem.ScalingX : 1.0,
									typeItem.ScalingY != null ? (double)typeItem.ScalingY : 1.0,
									typeItem.ScalingZ != null ? (double)typeItem.ScalingZ : 1.0,
									blankViewModel.NameIdentification,
									blankViewModel.ExternalID,
									blankViewModel.Charge
								))
								{
									// On failure the command is not ended and mBlankLoadStep stays
									// None, so the manager remains open with its handler attached.
									return;
								}
							}
						}
						break;

					case BlankManagerStepControl.CreationMode.Blank_from_Project:

						// blank from proj
						string projFileFromLoading = mBlankStepControl.ViewModel?.FilePath ?? string.Empty;
						if (!string.IsNullOrEmpty(projFileFromLoading))
						{
							meltaNorWindow mainWindow = Globals.GetInstance().GetMainAppWindow() as meltaNorWindow;
							if (mainWindow != null)
							{
								using (new fmWPFBase.Process.ProcessPanel(mBlankStepControl))
								{
									if (!mainWindow.LoadBlank(projFileFromLoading, (uint)slotIdx))
									{
										return;
									}
								}
							}
						}
						else
						{
							// The selected project is used only if its database file exists on
							// disk; otherwise nothing is loaded, yet the step is still marked
							// complete below.
							ProjectItem projPreSelected = mBlankStepControl.SelectedProject;
							if (projPreSelected != null && System.IO.File.Exists(projPreSelected.DatabaseFile))
							{
								meltaNorWindow mainWindow = Globals.GetInstance().GetMainAppWindow() as meltaNorWindow;
								if (mainWindow != null)
								{
									using (new fmWPFBase.Process.ProcessPanel(mBlankStepControl))
									{
										if (!mainWindow.LoadBlank(projPreSelected.DatabaseFile, (uint)slotIdx))
										{
											return;
										}
									}
								}
							}
						}
						break;

					// Saved blanks need no action here; the step is still marked complete.
					case BlankManagerStepControl.CreationMode.SavedBlank:
						break;

					default:
						// none
						break;
				}
				// Reached for every creation mode unless a create or load call returned false.
				mBlankLoadStep = BlankLoadStep.BlankLoadComplete;
				mBlankStepControl.CloseStepEvent -= new ProjectManagerStepControl.CloseStepHandler(OnBlankLoadCloseStep);
			}
			FireCommandEnded();
		}

		/// <summary>
		/// Additional step for selecting a slot.
		/// </summary>
		protected virtual bool Step_SlotSelection(CommandContext cc)
		{
			// Returns false and shows nothing when the stored context or its model view is
			// missing.
			if (cc != null && cc.ModelView != null)
			{
				if (mBlankStepControl != null)
				{
					// The blank control is disabled rather than closed, so a cancelled slot choice
					// can return to it.
					mBlankStepControl.EnableInteraction(false);
				}

				mSlotStepControl = new SlotStepControl();
				mSlotStepControl.CloseStepEvent += new SlotStepControl.CloseStepHandler(OnSlotCloseStep);

				meltaNorWindow mainWindow = Globals.GetInstance().GetMainAppWindow() as meltaNorWindow;
				if (mainWindow != null)
				{
					mainWindow.ShowDeactivationMask(false);

					mainWindow.ShowTopControl(mSlotStepControl, true);
					// Waits until the dispatcher has processed queued work above ContextIdle
					// priority, so the slot control is laid out before the state copy and ZoomAll
					// run.
					System.Windows.Application.Current.Dispatcher.Invoke(delegate { }, System.Windows.Threading.DispatcherPriority.ContextIdle);

					// The choices are copied only here; if the main window is missing they keep
					// their earlier values.
					if (mBlankStepControl != null)
					{
						mCreationMode = mBlankStepControl.Creation;
						mBlankViewModel = mBlankStepControl.BlankViewModel;
						mBlankTypeItem = mBlankStepControl.SelectedBlankType;
						mProjectItem = mBlankStepControl.SelectedProject;
						mProjectFilePath = mBlankStepControl.ViewModel.FilePath;
					}


					// zoom all
					fmInterfaceBase.Commands.CommandHandler instance = fmInterfaceBase.Commands.CommandHandler.GetInstance();
					if (instance != null)
					{
						instance.CommandExe(new ZoomAll());
					}

				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Handles the slot control closing. Success performs the deferred create or load at the
		/// chosen slot; cancel returns the user to the blank manager.
		/// </summary>
		private void OnSlotCloseStep(bool success, SlotStepControl control)
		{
			if (control == null)
			{
				return;
			}
			meltaNorWindow mainWindow = Globals.GetInstance().GetMainAppWindow() as meltaNorWindow;
			if (mainWindow == null)
			{
				return;
			}
			// Unsubscribed on both paths; a later slot selection creates a fresh control with its
			// own subscription.
			if (mSlotStepControl != null)
			{
				mSlotStepControl.CloseStepEvent -= new SlotStepControl.CloseStepHandler(OnSlotCloseStep);
			}

			if (success)
			{
				// Negative slot indexes are clamped to 0, the same rule as in
				// OnBlankLoadCloseStep.
				int slotIdx = control.NewSlotIdx < 0 ? 0 : control.NewSlotIdx;

				bool isNewBlankCreated = false;
				// Uses the copied choices, not the blank control, because those were captured
				// before its interaction was disabled.
				switch (mCreationMode)
				{
					case BlankManagerStepControl.CreationMode.NewBlank:
						// create new blank
						BlankTypeItem typeItem = mBlankTypeItem;
						NewBlankViewModel blankViewModel = mBlankViewModel;
						if (typeItem != null && blankViewModel != null)
						{
							using (new fmWPFBase.Process.ProcessPanel(control))
							{
								fmHyperDentWPF.AppLogic.SceneView curSceneView = ModelViewHandler.Instance.CurrentSceneView;
								DomainModel curModel = curSceneView != null && curSceneView.ModelView.Model != null ? curSceneView.ModelView.Model : null;

								isNewBlankCreated = CreateNewBlank(
									curModel,
									(uint)slotIdx,
									typeItem.BlankType,
									typeItem.ScalingX != null ? (double)typeItem.ScalingX : 1.0,
									typeItem.ScalingY != null ? (double)typeItem.ScalingY : 1.0,
									typeItem.ScalingZ != null ? (double)typeItem.ScalingZ : 1.0,
									blankViewModel.NameIdentification,
									blankViewModel.ExternalID,
									blankViewModel.Charge
								);
							}
						}
						break;

					case BlankManagerStepControl.CreationMode.Blank_from_Project:
						// blank from proj
						string projFileFromLoading = mProjectFilePath;
						if (!string.IsNullOrEmpty(projFileFromLoading))
						{
							using (new fmWPFBase.Process.ProcessPanel(control))
							{
								isNewBlankCreated = mainWindow.LoadBlank(projFileFromLoading, (uint)slotIdx);
							}
						}
						else
						{
							ProjectItem projPreSelected = mProjectItem;
							if (projPreSelected != null && System.IO.File.Exists(projPreSelected.DatabaseFile))
							{
								using (new fmWPFBase.Process.ProcessPanel(control))
								{
									isNewBlankCreated = mainWindow.LoadBlank(projPreSelected.DatabaseFile, (uint)slotIdx);
								}
							}
						}
						break;

					case BlankManagerStepControl.CreationMode.SavedBlank:
						break;

					default:
						// none
						break;
				}
				// After a successful slot choice the command ends even if loading failed, so the
				// blank handler is no longer needed.
				mBlankStepControl.CloseStepEvent -= new ProjectManagerStepControl.CloseStepHandler(OnBlankLoadCloseStep);

				// Unlike OnBlankLoadCloseStep, completion is set only when creation or loading
				// returned true, so saved blanks and failures leave it at None.
				if (isNewBlankCreated)
				{
					mBlankLoadStep = BlankLoadStep.BlankLoadComplete;
				}
				FireCommandEnded();
				return;
			}

			// On cancel the slot control is disposed here, since PostExecute will not run for it
			// yet, and the blank manager is made usable again.
			if (mSlotStepControl != null)
			{
				mainWindow.ShowTopControl(mSlotStepControl, false);
				mSlotStepControl.OnClosing();
				mSlotStepControl.OnRelease();
				mSlotStepControl = null;
			}
			if (mBlankStepControl != null)
			{
				mBlankStepControl.EnableInteraction(true);
			}
		}
		#endregion // Steps


		/// <summary>
		/// Creates a blank by running a LoadBlank command through the command handler and records
		/// it as the last loaded blank. Returns false for a null model, a missing main window or a
		/// failed command.
		/// </summary>
		protected bool CreateNewBlank(DomainModel model, uint slotIdx, BlankType type, double scalingX, double scalingY, double scalingZ, string name, string extID, string charge)
		{
			if (model == null)
			{
				return false;
			}

			// Cleared first so a failed LoadBlank leaves no stale blank for PostExecute to use.
			LoadObjectHandler.Instance?.Clear_LastBlankLoaded();
			meltaNorWindow appWindow = Globals.GetInstance().GetMainAppWindow() as meltaNorWindow;
			if (appWindow != null)
			{
				// ZoomOut is off so the view is not changed while the blank is inserted.
				LoadBlank loadBlankCmd = new LoadBlank(scalingX, scalingY, scalingZ, type, name: name, extID: extID, charge: charge, slot: slotIdx)
				{
					ZoomOut = false
				};


				if (fmInterfaceBase.Commands.CommandHandler.GetInstance() != null && loadBlankCmd != null)
				{
					SylenixLogger.PrintTrace("CommandExe LoadBlank");
					if (!fmInterfaceBase.Commands.CommandHandler.GetInstance().CommandExe(loadBlankCmd))
					{
						return false;
					}

					// The slot the command reports replaces the requested one; that slot's blank
					// model is recorded and announced.
					slotIdx = loadBlankCmd.SlotPosition;
					LoadObjectHandler.Instance?.SetModel_LastBlankLoaded(model.GetBlankmodelAt(slotIdx));
					AppEvents.GetInstance()?.RaiseBlankModelChanged(model.GetBlankmodelAt(slotIdx));
				}
				// Reached even when no command handler exists, in which case only these settings
				// are updated and true is returned.
				AppGlobals.Instance().SetValue("lastUsedBlankTypeID", type.ID);

				// These settings are unboxed directly, so each must hold a value of the cast type.
				// With sequential indexing on, a stored index of 4 becomes 5.
				if ((bool)AppGlobals.Instance().GetValue("savedBlanks_AutoNamingParams_Indexing") && (bool)AppGlobals.Instance().GetValue("savedBlanks_AutoNamingParams_Indexing_Sequential"))
				{
					int lastIndex = (int)AppGlobals.Instance().GetValue("savedBlank_LastIndex");
					lastIndex += 1;
					AppGlobals.Instance().SetValue("savedBlank_LastIndex", lastIndex);
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// An empty or unset allow-list allows everything; otherwise an empty id is rejected and
		/// other ids must appear in the list.
		/// </summary>
		protected bool IsPageAllowed(string pageID)
		{
			if (mAllowedPageIDs == null || mAllowedPageIDs.Count == 0)
			{
				return true;
			}
			if (string.IsNullOrEmpty(pageID))
			{
				return false;
			}
			return mAllowedPageIDs.Contains(pageID);
		}

		/// <summary>
		/// Prefers the new-blank page and falls back to the project manager; for example, an
		/// allow-list of only "projectManager" yields "projectManager".
		/// </summary>
		protected string PreSelectedBlankPageID
		{
			get
			{
				if (IsPageAllowed("newBlank"))
				{
					return "newBlank";
				}
				return "projectManager";
			}
		}

	}
}
