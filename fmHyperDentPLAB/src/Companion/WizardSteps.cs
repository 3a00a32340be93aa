/*
 * Defines the wizard steps for loading parts and for preparing them, either nested in a blank or
 * in the queue. Each step is a WizardStep subclass with one lazily created instance and a fixed
 * string ID, which both the static ID and StepID return. StepBegin clears HasEnded and switches
 * ModelViewHandler to the step's view. StepEnd returns at once if HasEnded is already set;
 * otherwise it sets the flag and ends running commands, so teardown happens once per run. The load
 * step either only switches to the load-part view or, when the partstatinqueue setting is false,
 * opens a part file dialog, loads the chosen files into the tray and lets LoadObjectHandler place
 * them into blanks. The nested prepare step records per-blank comparables of its parts when it
 * begins and compares them with a fresh set in EndComparable to renest blanks whose tilt must
 * change.
 */
using Sylenix.AppBase;
using Sylenix.Dental;
using Sylenix.Graphics;
using fmHyperDent.AppLogic;
using dorvaVia.Controls;
using fmHyperDentWPF;
using fmHyperDentWPF.AppLogic;
using fmHyperDentWPF.Controls;
using fmInterfaceBase.Commands;
using fmInterfaceBase.Interaction.Graphics;
using fmInterfaceBase.Windows.Dialogs;
using fmUtilities;
using fmWPFBase.Process;
using fmWPFBase.Utilities;
using InfoBox;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Application = Sylenix.AppBase.Application;

namespace dorvaVia.Companion
{
    /// <summary>
    /// loadParts step
    /// </summary>
    public class WizardStep_LoadParts : WizardStep
    {
        #region Explicit singleton implementation
        /// <summary>
        /// Holds the one instance of this step; it stays null until Instance is first read.
        /// </summary>
        private static WizardStep_LoadParts mInstance;

        /// <summary>
        /// Private, so the only way to get this step is through Instance.
        /// </summary>
        private WizardStep_LoadParts()
        {
        }
        #endregion

        #region Public members
        /// <summary>
        /// Returns the same string as the static ID. Code that holds only the type, such as the
        /// SetToWizardStep(WizardStep_CheckUp.ID) call below, and code that holds an instance
        /// therefore use the same key.
        /// </summary>
        public override string StepID
        {
            get { return ID; }
        }
        public static string ID
        {
            get { return "loadParts"; }
        }
        public override bool ShowOperations
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Creates the step on first read and returns that same object on every later read. Per-run
        /// state such as HasEnded therefore carries over from one run of the step to the next.
        /// </summary>
        public static WizardStep_LoadParts Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new WizardStep_LoadParts();
                }
                return mInstance;
            }
        }
        /// <summary>
        /// step can always start
        /// </summary>
        public override bool CanBeExecuted
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// should the current step (this) end or not when info text buttons are used ?
        /// </summary>
        public override bool StepEndOnPrevious
        {
            get { return false; }
        }

        /// <summary>
        /// A new step is going to start. The previous one was released
        /// </summary>
        public override void StepBegin()
        {
            // Cleared here so that the next StepEnd passes its guard and runs its teardown once
            // for this run.
            HasEnded = false;

            // get ready, when content was loaded
            HandleContentWasLoaded();

            // retrieve view from state
            bool partStatInQueue = (Application.Instance?.AppSettings?.GetValue("partstatinqueue") as bool?) ?? true;

            // The setting defaults to true when AppSettings is missing or the value is absent or
            // not a bool. True means queue mode: the load-part view is shown and no file dialog is
            // opened. False means the check-up view is used and the dialog branch further down
            // runs.
            if (partStatInQueue)
            {
                // sets view and current focus and scene selection - without load (view will be destroyed and recreated after Load)
                ModelViewHandler.Instance.UseLoadPartView();
            }

            // The chosen view's command context and selection supply the blank that the new parts
            // are loaded into.
            SceneView sceneView = null;

            if (partStatInQueue)
            {
                sceneView = ModelViewHandler.Instance?.LoadPartSceneView;
            }
            else
            {
                sceneView = ModelViewHandler.Instance?.CheckUpSceneView;
            }

            // get current blank in model
            CommandContext ctx = sceneView?.CommandContext;
            // curBlank may be null. The selection is then left as it is, and the null blank is
            // still handed to LoadObjectHandler for the count-limit and capacity checks.
            BlankModel curBlank = ctx?.GetBlankModelFromContext(true);

            // adjust current focus and selection
            ObjectSelection sel = sceneView?.ObjectSelection;
            // Nothing happens unless both the blank and the view's selection exist; otherwise the
            // previous selection is kept.
            if (curBlank != null && sel != null)
            {
                // Selection-changed events are switched off while the selection is cleared and
                // refilled, so listeners never see the short-lived empty selection. The finally
                // block switches them back on even if Add throws.
                try
                {
                    sel.EnableSelectionChangedEvent = false;

                    sel.Clear();
                    sel.Add(curBlank);
                }
                finally
                {
                    sel.EnableSelectionChangedEvent = true;
                }
            }

            // choose new parts
            if (!partStatInQueue)
            {

                // The handler stays subscribed while the dialog is open and the files load, so the
                // step manager's focused-parts queries are answered from the tray during that
                // time. The finally block below removes it on success, cancel or exception.
                try
                {
                    WizardStepManager.Instance.GetFocusedPartsInStep += OnGetFocusedPartsInStep;

                    // The dialog and its icon are both disposed when their using blocks end, which
                    // is after the modal dialog has closed and the parts have loaded.
                    using (PartFileDialog dlg = new PartFileDialog())
                    {
                        using (System.Drawing.Icon icon = fmUtilities.GraphicsUtil.ImageToIcon(fmInterfaceBase.Globals.GetOverlayBitmap("folder_24", true)))
                        {
                            dlg.Icon = icon;

                            dlg.StartLocation = CustomControls.Controls.AddonWindowLocation.Right;

                            dlg.DefaultViewMode = CustomControls.OS.FolderViewMode.Icon;

                            // Lets the user pick several files; FileNames below then holds all of
                            // them.
                            dlg.OpenDialog.Multiselect = true;

                            string lastUserDir = Application.Instance?.AppSettings?.GetValue("lastUsedPartFolder") as string;
                            // Picks the start folder in this order: the last used folder if it
                            // still exists, then the testData\Objects folder two levels up from
                            // the application's base directory if it exists, then the base
                            // directory itself.
                            if (!string.IsNullOrEmpty(lastUserDir) && Directory.Exists(lastUserDir))
                            {
                                dlg.OpenDialog.InitialDirectory = lastUserDir;
                            }
                            else
                            {
                                // use default part data folder from source code repository, if available
                                string appDir = AppDomain.CurrentDomain.BaseDirectory;
                                string partDataDir = PathUtil.GetCombinedPath(appDir, @"..\..\testData\Objects");
                                // The combined path is checked for null as well as for existence
                                // before it is used.
                                if (partDataDir != null && Directory.Exists(partDataDir))
                                {
                                    dlg.OpenDialog.InitialDirectory = partDataDir;
                                }
                                else
                                {
                                    dlg.OpenDialog.InitialDirectory = appDir;
                                }
                            }

                            dlg.OpenDialog.AddExtension = true;

                            // get part file filter from settings
                            dlg.OpenDialog.Filter = Globals.GetInstance().PartFileFilter(true);

                            // check if last method was used before
                            if (Application.Instance?.AppSettings?.GetValue("lastUsedPartFilter") != null)
                            {
                                // Uses the stored index only if it is an int, and falls back to 1
                                // otherwise. As with the standard file dialogs, FilterIndex counts
                                // from one, so 1 selects the first filter entry.
                                dlg.OpenDialog.FilterIndex = (Application.Instance?.AppSettings?.GetValue("lastUsedPartFilter") as int?) ?? 1;
                            }
                            else
                            {
                                // normal part file open
                                dlg.OpenDialog.FilterIndex = 1;
                            }

                            // set sub window position of dialog
                            (Globals.GetInstance().GetMainAppWindow() as dorvaViaWindow)?.SetOpenDialogPosition(dlg);

                            // show open dialog box
                            DialogUtil.ShowModalDialog(dlg, null);

                            // FileOK is true only when the user confirmed a selection; cancelling
                            // takes the else branch, which returns to the check-up step.
                            if (dlg.FileOK) // ok pressed
                            {
                                // store last user dir and filter
                                Application.Instance?.AppSettings?.SetValue("lastUsedPartFolder", System.IO.Path.GetDirectoryName(dlg.OpenDialog.FileName));
                                // The folder and filter are stored before any file loads, so they
                                // are remembered even if loading throws. The folder is taken from
                                // FileName, the first chosen file.
                                Application.Instance?.AppSettings?.SetValue("lastUsedPartFilter", dlg.OpenDialog.FilterIndex);

                                // load parts from display name
                                string[] fileNames = dlg.OpenDialog.FileNames ?? new string[] { dlg.OpenDialog.FileName };

                                // Falls back to a one-element array with FileName when FileNames
                                // is null.
                                if (fileNames != null)
                                {
                                    // load part
                                    Part p = dlg.Part;
                                    // Type, material and colour chosen in the dialog are copied
                                    // onto the dialog's part only when they are set. The part is
                                    // then autosaved, so the stored part already carries these
                                    // values.
                                    if (p != null)
                                    {
                                        if (dlg.PartType != null)
                                        {
                                            p.Type = dlg.PartType;
                                        }
                                        if (dlg.Material != null)
                                        {
                                            p.IntendedMaterial = dlg.Material;
                                        }
                                        if (dlg.ColorDef != null)
                                        {
                                            p.IntendedColor = dlg.ColorDef.Name;
                                        }

                                        // autosave the changed PartType & Material in current part saves cpu time on future mode changes
                                        using (Sylenix.Dental.PartSaver sv = new Sylenix.Dental.PartSaver(p))
                                        {
                                            // The saver is disposed as soon as the autosave
                                            // returns.
                                            sv.DoAutosave();
                                        }
                                    }

                                    // assume, all files load just fine
                                    bool partLoadedWithoutErrorsWhenSinglePart = true;

                                    // get current tray scene view and tray model
                                    TraySceneView trayView = ModelViewHandler.Instance?.TraySceneView;
                                    // The tray is emptied first, so after the loop it holds only
                                    // the parts from this selection. The success flag set just
                                    // above turns false as soon as any loaded part reports an
                                    // error message. It is then passed unchanged to LoadIntoBlank
                                    // or SuggestBlank.
                                    trayView?.ClearParts(); // clear old parts, each part of every tray

                                    // create a list of loaded nested parts
                                    List<NestedPart> loadedItems = new List<NestedPart>(fileNames.Length);

                                    // load object files and store parts displayname and part path
                                    foreach (string partFileName in fileNames)
                                    {
                                        // Empty names are skipped, as are files for which
                                        // LoadObject gives null or for which no tray view exists.
                                        // loadedItems.Count can therefore be lower than the number
                                        // of chosen files, and it is this count that the limit and
                                        // capacity checks use.
                                        if (!string.IsNullOrEmpty(partFileName))
                                        {
                                            // load object file
                                            NestedPart objectPart = trayView?.ModelView?.LoadObject(partFileName);
                                            if (objectPart != null)
                                            {
                                                // remember
                                                loadedItems.Add(objectPart);

                                                // Example: with three files where only the second
                                                // reports an error, loadedItems.Count is 3 and the
                                                // flag ends up false.
                                                if (objectPart.Part.HasErrorMessage())
                                                {
                                                    partLoadedWithoutErrorsWhenSinglePart = false;
                                                }
                                            }
                                        }
                                    }

                                    // Filled by the out parameter of the limit check and shown as
                                    // is when that check fails.
                                    string limitMessage = string.Empty;

                                    // ok so far - can we load the parts into the blank
                                    LoadObjectHandler loadHandler = LoadObjectHandler.Instance;
                                    if (loadHandler != null)
                                    {
                                        // Placement is decided in this order. If the count limit
                                        // would be exceeded, limitMessage is shown. Otherwise
                                        // curBlank gets the focus; if it fits, the parts load
                                        // there. If not, they load into other existing blanks when
                                        // those fit and no more blanks may be added; a new blank
                                        // is suggested when more blanks may be added; failing
                                        // both, a no-space message is shown.
                                        if (loadHandler.CanLoad_CheckForPartCountLimit(curBlank, loadedItems.Count, out limitMessage))
                                        {
                                            // curBlank is focused before the capacity checks
                                            // below, and it is focused even when the parts end up
                                            // elsewhere.
                                            loadHandler.SetModel_BlankModelUserFocused(curBlank);
                                            if (loadHandler.CanLoadIntoExistingBlank(curBlank))
                                            {
                                                loadHandler.LoadIntoBlank(loadedItems.Count, partLoadedWithoutErrorsWhenSinglePart, false);
                                            }
                                            else
                                            {
                                                // there is unsufficient space in the current blank

                                                if (loadHandler.CanLoadIntoExistingBlanks(loadedItems.Count) && !loadHandler.CanLoadMoreBlanks)
                                                {
                                                    // Same call as for the current blank; it is reached
                                                    // when the current blank is too small, other
                                                    // existing blanks fit, and no new blank may be
                                                    // added.
                                                    loadHandler.LoadIntoBlank(loadedItems.Count, partLoadedWithoutErrorsWhenSinglePart, false);
                                                }
                                                else if (loadHandler.CanLoadMoreBlanks)
                                                {
                                                    // Reached whenever the current blank is too small
                                                    // and more blanks may be added, even if other
                                                    // existing blanks would also fit.
                                                    loadHandler.SuggestBlank(loadedItems.Count, partLoadedWithoutErrorsWhenSinglePart, false);
                                                }
                                                else
                                                {
                                                    // no blankmodel available - show the user the message about unloadable parts
                                                    CustomMessageBox.ShowMessageBox(
                                                      MultiLanguageUtil.TranslateStringID("Compact_NoSpaceLeft",
                                                                 "No space left to load part(s) into blank"),
                                                      Globals.GetInstance().TranslatedAppName,
                                                      InformationBoxButtons.OKCancel,
                                                      InformationBoxIcon.Error);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // limit would be reached, show message, similar to other messages
                                            CustomMessageBox.ShowMessageBox(
                                              limitMessage,
                                              Globals.GetInstance().TranslatedAppName,
                                              InformationBoxButtons.OKCancel,
                                              InformationBoxIcon.Error);
                                        }
                                    }
                                }
                            }
                            else // cancel - go back to check up
                            {
                                // Cancel leaves the load step by switching to the check-up step.
                                WizardStepManager.Instance.SetToWizardStep(WizardStep_CheckUp.ID);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from the dialog, the settings or the loading is shown as an
                    // error box. The step then stays active with whatever parts were already
                    // loaded.
                    CustomMessageBox.ShowMessageBox(ex.Message, Globals.GetInstance().TranslatedAppName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }
                finally
                {
                    // Always unsubscribes, so later focused-parts queries no longer reach this
                    // step.
                    WizardStepManager.Instance.GetFocusedPartsInStep -= OnGetFocusedPartsInStep;
                }
            }
        }

        /// <summary>
        /// Answers the step manager's focused-parts query with every part of the tray model, copied
        /// into a new list so callers can change the list without touching the model's array. It
        /// returns an empty list when the tray view or model is missing or GetParts does not give a
        /// NestedPart array.
        /// </summary>
        private List<NestedPart> OnGetFocusedPartsInStep(bool onlyValidParts)
        {
            TraySceneView trayView = ModelViewHandler.Instance?.TraySceneView;

            if (trayView?.Model?.GetParts() is NestedPart[] parts)
            {
                return new List<NestedPart>(parts);
            }
            else
            {
                return new List<NestedPart>(0);
            }
        }

        /// <summary>
        /// A new step is going to start. The previous was released
        /// </summary>
        public override void StepEnd()
        {
            // A second call in the same run returns here, so commands are ended only once per run.
            if (HasEnded)
                return;
            HasEnded = true;

            // finish all running commands, which require exit commands (especially pan and zoom)
            CommandHandler.GetInstance().EndAllCommands();
        }

        #endregion
    }

    /// <summary>
    /// loadParts OK step
    /// </summary>
    public class WizardStep_LoadParts_OK : WizardStep
    {
        #region Explicit singleton implementation
        /// <summary>
        /// Holds the one instance of this step, created on the first read of Instance.
        /// </summary>
        private static WizardStep_LoadParts_OK mInstance;

        /// <summary>
        /// Private, so Instance is the only source of this step.
        /// </summary>
        private WizardStep_LoadParts_OK()
        {
        }
        #endregion

        #region Public members
        /// <summary>
        /// Returns the static ID "loadPartsOK", so the type and its instance report the same key.
        /// </summary>
        public override string StepID
        {
            get { return ID; }
        }
        public static string ID
        {
            get { return "loadPartsOK"; }
        }
        public override bool ShowOperations
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Created on first read; every later read returns the same object.
        /// </summary>
        public static WizardStep_LoadParts_OK Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new WizardStep_LoadParts_OK();
                }
                return mInstance;
            }
        }
        /// <summary>
        /// step can always start
        /// </summary>
        public override bool CanBeExecuted
        {
            // Always true, so no condition ever blocks this step from starting.
            get
            {
                return true;
            }
        }

        /// <summary>
        /// should the current step (this) end or not when info text buttons are used ?
        /// </summary>
        public override bool StepEndOnPrevious
        {
            get { return false; }
        }
        #endregion
    }

    /// <summary>
    /// prepare step
    /// </summary>
    public class WizardStep_Prepare : WizardStep
    {
        #region Explicit singleton implementation
        /// <summary>
        /// Holds the one instance of this step, created on the first read of Instance.
        /// </summary>
        private static WizardStep_Prepare mInstance;

        private WizardStep_Prepare()
        {
        }
        #endregion

        #region Public members
        /// <summary>
        /// Returns the static ID "prepare", so the type and its instance report the same key.
        /// </summary>
        public override string StepID
        {
            get { return ID; }
        }
        public static string ID
        {
            get { return "prepare"; }
        }

        /// <summary>
        /// Created on first read; every later read returns the same object.
        /// </summary>
        public static WizardStep_Prepare Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new WizardStep_Prepare();
                }
                return mInstance;
            }
        }

        /// <summary>
        /// should the current step (this) end or not when info text buttons are used ?
        /// </summary>
        public override bool StepEndOnPrevious
        {
            get { return false; }
        }

        /// <summary>
        /// A new step is going to start. The previous one was released
        /// </summary>
        public override void StepBegin()
        {
            // Cleared so that the next StepEnd runs its teardown once for this run.
            HasEnded = false;

            // Switches to the prepare view; this step keeps no other state of its own.
            ModelViewHandler.Instance.UsePrepareView();
        }

        /// <summary>
        /// A new step is going to start. The previous was released
        /// </summary>
        public override void StepEnd()
        {
            // Repeated calls in one run return here after the first.
            if (HasEnded)
                return;
            HasEnded = true;

            // finish all running commands, which require exit commands (especially pan and zoom)
            CommandHandler.GetInstance().EndAllCommands();
        }

        #endregion
    }

    /// <summary>
    /// prepare Part in Collection step
    /// </summary>
    public class WizardStep_PreparePartNested : WizardStep
    {
        #region Explicit singleton implementation
        private static WizardStep_PreparePartNested mInstance;
        /// <summary>
        /// The parts this step works on. BeginComparable fills the list from FeatureDataObjects or
        /// from a single selected part, and EndComparable clears it.
        /// </summary>
        private List<NestedPart> mPartsInMode;              // parts in collection mode
        /// <summary>
        /// One entry per blank model, in blank order. An entry is null where the blank holds none
        /// of the parts in mPartsInMode. EndComparable pairs these entries by index with a fresh
        /// set and disposes them.
        /// </summary>
        private List<BlankModelComparable> mComparablesBefore;     // comparables of the blank models before the mode, compared at the end to detect tilt changes

        /// <summary>
        /// Private, so Instance is the only source of this step.
        /// </summary>
        private WizardStep_PreparePartNested()
        {
        }
        #endregion

        #region Public members
        /// <summary>
        /// Returns the static ID "preparePartNested", so the type and its instance report the same
        /// key.
        /// </summary>
        public override string StepID
        {
            get { return ID; }
        }
        public static string ID
        {
            get { return "preparePartNested"; }
        }

        /// <summary>
        /// Created on first read; every later read returns the same object, together with its part
        /// list and comparables.
        /// </summary>
        public static WizardStep_PreparePartNested Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new WizardStep_PreparePartNested();
                }
                return mInstance;
            }
        }

        /// <summary>
        /// CanBeExecuted
        /// </summary>
        public override bool CanBeExecuted
        {
            // Returns false while a calculation runs or the machine connection is running.
            // Otherwise it returns true as soon as the collection view already has feature data
            // objects. Failing that, it needs a command context in which at least one free
            // NestedPart is selected.
            get
            {
                CalculationHandler calcHandler = CalculationHandler.Instance;

                if (calcHandler != null)
                {
                    if (calcHandler.IsCalculating())
                    {
                        return false;
                    }
                    if (calcHandler.MachineConnect != null)
                    {
                        if (calcHandler.MachineConnect.IsRunning)
                        {
                            return false;
                        }
                    }
                }

                PrepareNestedSceneView view = ModelViewHandler.Instance?.PrepareCollectionSceneView;
                if (view != null)
                {
                    if (view.FeatureDataObjects != null)
                    {
                        return true;
                    }
                }
                CommandContext ctx = Globals.GetInstance()?.GetCommandContext();
                if (ctx == null)
                {
                    return false;
                }
                return ctx.IsAtLeastOneFreeObjectSelected<NestedPart>();
            }
        }

        /// <summary>
        /// should the current step (this) end or not when info text buttons are used ?
        /// </summary>
        public override bool StepEndOnPrevious
        {
            get { return false; }
        }

        /// <summary>
        /// A new step is going to start. The previous one was released
        /// </summary>
        public override void StepBegin()
        {
            // Runs before the view switch, so it reads the model of the scene view that is current
            // at that moment. It also uses FeatureDataObjects as set by the caller before
            // StepBegin.
            this.BeginComparable();

            HasEnded = false;

            // The same feature data objects are handed to the collection view.
            ModelViewHandler.Instance.UsePrepareCollectionView(FeatureDataObjects);
        }

        /// <summary>
        /// A new step is going to start. The previous was released
        /// </summary>
        public override void StepEnd()
        {
            // Repeated calls in one run return here. On the first call, commands are ended, part
            // messages are refreshed and FeatureDataObjects is reset to null.
            if (HasEnded)
                return;
            HasEnded = true;

            // finish all running commands, which require exit commands (especially pan and zoom)
            CommandHandler.GetInstance().EndAllCommands();

            // update message display
            PartMessagesViewModel.InvalidatePartMessagesSuggested();

            // clear set data objects
            this.FeatureDataObjects = null;
        }

        /// <summary>
        /// A null list is ignored, as is a missing collection view or operation control. The parts
        /// are fixed on the control's view model straight away, but zooming waits for the control's
        /// next layout pass.
        /// </summary>
        public void SetParts(List<NestedPart> nParts)
        {
            if (nParts == null)
                return;

            PrepareNestedSceneView view = ModelViewHandler.Instance.PrepareCollectionSceneView;
            PrepareNestedOperationControl control = view?.OperationView as PrepareNestedOperationControl;
            if (control != null)
            {
                control.ViewModel?.SetFixedParts(nParts);

                // Declared as null first so that the lambda can refer to itself and unsubscribe.
                EventHandler onLayoutUpdated = null;
                onLayoutUpdated = (s, e) =>
                {
                    // Removed as its first action, so the zoom and command refresh run after one
                    // layout pass only, not on every later one.
                    control.LayoutUpdated -= onLayoutUpdated;

                    // zoom to part
                    control.ViewModel?.ZoomToParts(ModelViewHandler.Instance?.PrepareCollectionSceneView?.ModelView);

                    // update command states
                    CommandManager.InvalidateRequerySuggested();
                    // Requeries command states and refreshes the command info text once the parts
                    // are fixed and in view.
                    CommandContext.CommandInfoText?.Update();
                };
                control.LayoutUpdated += onLayoutUpdated;
            }
        }

        /// <summary>
        /// Objects handed in by the caller before StepBegin. BeginComparable maps each DomainObject
        /// among them to its NestedPart. StepEnd sets this back to null, so a later run without it
        /// falls back to the single selected part.
        /// </summary>
        public List<object> FeatureDataObjects { get; set; }

        #endregion

        #region helper functions

        /// <summary>
        /// Collects the parts to work on, then builds one comparable per blank model of the current
        /// scene view's model. EndComparable later compares its own fresh set against this list.
        /// </summary>
        private void BeginComparable()
        {
            // Read from the scene view that is current when the step begins, before the collection
            // view takes over.
            DomainModel model = ModelViewHandler.Instance?.CurrentSceneView?.ModelView?.Model;

            // Parts come from FeatureDataObjects when it is set, and otherwise from the command
            // context's selection.
            if (FeatureDataObjects != null)
            {
                // The list is created once and reused, being cleared on each later run.
                if (this.mPartsInMode == null)
                {
                    this.mPartsInMode = new List<NestedPart>();
                }
                else
                {
                    this.mPartsInMode.Clear();
                }

                foreach (object data in FeatureDataObjects)
                {
                    if (data != null)
                    {
                        // Entries that are not DomainObjects, or that belong to no part of the
                        // model, are skipped.
                        DomainObject domainObject = data as DomainObject;
                        if (domainObject != null)
                        {
                            NestedPart part = model?.FindPartOf(domainObject);
                            if (part != null)
                            {
                                this.mPartsInMode.Add(part);
                            }
                        }
                    }
                }
            }
            else
            {
                CommandContext ctx = Globals.GetInstance()?.GetCommandContext();

                if (ctx != null)
                {
                    if (this.mPartsInMode == null)
                    {
                        this.mPartsInMode = new List<NestedPart>();
                    }
                    else
                    {
                        this.mPartsInMode.Clear();
                    }

                    // Adds a part only when exactly one free NestedPart is selected; with no
                    // selected part, or with several, the list stays empty.
                    NestedPart p = ctx.ExactlyOneFreeObjectSelected<NestedPart>();
                    if (p != null)
                    {
                        this.mPartsInMode.Add(p);
                    }
                }
            }

            // create comparables from selected parts
            if (mComparablesBefore == null)
            {
                mComparablesBefore = new List<BlankModelComparable>();
            }

            // Comparables left from an earlier run are disposed before the list is emptied.
            foreach (BlankModelComparable fe in mComparablesBefore)
            {
                if (fe != null)
                {
                    fe.Dispose();
                }
            }
            mComparablesBefore.Clear();

            // add comparable for all half trays
            if (model != null)
            {
                // Loops over the blank models of the model captured above. Each non-null blank
                // adds exactly one entry, either a comparable or null.
                for (uint i = 0; i < model.CountBlankmodels(); ++i)
                {
                    BlankModel blankmodel = model.GetBlankmodelAt(i);
                    if (blankmodel != null)
                    {
                        // Two passes over the same pairs: the first counts matches so that the
                        // array gets exactly c slots, and the second fills it in mPartsInMode
                        // order. The break counts each mode part at most once per blank. Example:
                        // with mode parts A, B and C, a blank holding B and D gives c = 1 and
                        // parts [B].
                        int c = 0;
                        NestedPart[] halfTrayParts = blankmodel.GetParts();
                        foreach (NestedPart pTest in this.mPartsInMode)
                        {
                            foreach (NestedPart p in halfTrayParts)
                            {
                                if (pTest == p)
                                {
                                    c++;
                                    break;
                                }
                            }
                        }

                        if (c > 0)
                        {
                            int j = 0;
                            NestedPart[] parts = new NestedPart[c];
                            foreach (NestedPart pTest in this.mPartsInMode)
                            {
                                foreach (NestedPart p in halfTrayParts)
                                {
                                    if (pTest == p)
                                    {
                                        parts[j] = p;
                                        j++;
                                        break;
                                    }
                                }
                            }
                            mComparablesBefore.Add(BlankModelComparable.CreateComparableFromBlankModel(blankmodel, parts));
                        }
                        else
                        {
                            // The null placeholder keeps entries aligned with blank indices, so
                            // EndComparable can pair them by index.
                            mComparablesBefore.Add(null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// do no call directly. Use end step
        /// </summary>
        public void EndComparable()
        {
            // Builds a fresh per-blank comparable list for the current scene view's model in the
            // same way as BeginComparable. Each blank whose before and after comparables call for
            // a tilt change is then renested, and afterwards all comparables are disposed and the
            // part list is cleared.
            bool mustMove = false;
            List<NestedPart> partsToZoom = null;
            // create comparables from selected parts
            if (mComparablesBefore == null)
            {
                mComparablesBefore = new List<BlankModelComparable>();
            }

            // Local to this call; it is disposed below along with the stored list.
            List<BlankModelComparable> mComparablesAfter = new List<BlankModelComparable>();
            IModelView mView = ModelViewHandler.Instance?.CurrentSceneView?.ModelView;
            DomainModel model = mView?.Model;

            if (model != null)
            {
                // add comparable for all half trays
                for (uint i = 0; i < model.CountBlankmodels(); ++i)
                {
                    BlankModel blankmodel = model.GetBlankmodelAt(i);
                    if (blankmodel != null)
                    {
                        int c = 0;
                        NestedPart[] halfTrayParts = blankmodel.GetParts();
                        foreach (NestedPart pTest in this.mPartsInMode)
                        {
                            foreach (NestedPart p in halfTrayParts)
                            {
                                if (pTest == p)
                                {
                                    c++;
                                    break;
                                }
                            }
                        }

                        if (c > 0)
                        {
                            int j = 0;
                            NestedPart[] parts = new NestedPart[c];
                            foreach (NestedPart pTest in this.mPartsInMode)
                            {
                                foreach (NestedPart p in halfTrayParts)
                                {
                                    if (pTest == p)
                                    {
                                        parts[j] = p;
                                        j++;
                                        break;
                                    }
                                }
                            }
                            mComparablesAfter.Add(BlankModelComparable.CreateComparableFromBlankModel(blankmodel, parts));
                        }
                        else
                        {
                            mComparablesAfter.Add(null);
                        }
                    }
                }

                // check if positions have to be relocated
                for (uint i = 0; i < model.CountBlankmodels(); ++i)
                {
                    // Pairs entries by blank index; an index missing from either list counts as
                    // null, and a null entry on either side means the blank is left alone.
                    BlankModelComparable before = (i < this.mComparablesBefore.Count) ? this.mComparablesBefore[(int)i] : null;
                    BlankModelComparable after = (i < mComparablesAfter.Count) ? mComparablesAfter[(int)i] : null;

                    // Example: a blank that held part B at StepBegin and still holds it now is
                    // renested only if TiltChangeRequired reports a change for its two
                    // comparables.
                    if (before != null && after != null && BlankModelComparable.TiltChangeRequired(before, after))
                    {
                        mustMove = true;
                        BlankModel blankmodel = model.GetBlankmodelAt(i);

                        if (blankmodel != null)
                        {
                            // focused parts, otherwise all parts of the blank
                            partsToZoom = (this.mPartsInMode != null && this.mPartsInMode.Count > 0) ? this.mPartsInMode : new List<NestedPart>(blankmodel.GetParts());

                            // The main window's operation container hosts the process panel while
                            // nesting runs. The panel is disposed as soon as NestPartsInBlank
                            // returns.
                            Window mainWindow = Globals.GetInstance().GetMainAppWindow();
                            fmHyperDentWPFWindow appWindow = mainWindow as fmHyperDentWPFWindow;
                            UIElement operationContainer = appWindow?.GetOperationContainer();

                            using (ProcessPanel wd = new ProcessPanel(operationContainer as FrameworkElement))
                            {
                                // Nests the parts at the blank's centre: the mode parts if there
                                // are any, otherwise all parts of that blank. With several blanks
                                // renested, partsToZoom ends up holding the last blank's parts.
                                fmHyperDent.AppLogic.AutoNester.NestPartsInBlank(blankmodel, partsToZoom, NestingLocation.Center, true, false);
                            }
                        }
                    }
                }
            }

            // Cleanup runs whether or not anything moved; the stored before list is emptied after
            // its comparables are disposed.
            if (this.mPartsInMode != null)
            {
                this.mPartsInMode.Clear();
            }

            foreach (BlankModelComparable fe in this.mComparablesBefore)
            {
                if (fe != null)
                {
                    fe.Dispose();
                }
            }

            foreach (BlankModelComparable fe in mComparablesAfter)
            {
                if (fe != null)
                {
                    fe.Dispose();
                }
            }
            this.mComparablesBefore.Clear();

            // zoom to got tilt changes
            if (mustMove && partsToZoom != null)
            {
                // Zooms out only when at least one blank was renested. Without a scene it returns
                // early, but by then all cleanup above has already been done.
                ModelScene3d g = mView?.Controller?.Scene;
                if (g == null)
                    return;

                g.ZoomOut();
            }
        }
        #endregion
    }

    /// <summary>
    /// preparePartNestedOK step
    /// </summary>
    public class WizardStep_PreparePartNested_OK : WizardStep
    {
        #region Explicit singleton implementation
        /// <summary>
        /// Holds the one instance of this step, created on the first read of Instance.
        /// </summary>
        private static WizardStep_PreparePartNested_OK mInstance;

        private WizardStep_PreparePartNested_OK()
        {
        }
        #endregion

        #region Public members
        /// <summary>
        /// Returns the static ID "preparePartNestedOK", so the type and its instance report the
        /// same key.
        /// </summary>
        public override string StepID
        {
            get { return ID; }
        }
        public static string ID
        {
            get { return "preparePartNestedOK"; }
        }
        public override bool ShowOperations
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Created on first read; every later read returns the same object.
        /// </summary>
        public static WizardStep_PreparePartNested_OK Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new WizardStep_PreparePartNested_OK();
                }
                return mInstance;
            }
        }
        /// <summary>
        /// step can always start
        /// </summary>
        public override bool CanBeExecuted
        {
            // Always true, so this step can start at any time.
            get
            {
                return true;
            }
        }

        /// <summary>
        /// should the current step (this) end or not when info text buttons are used ?
        /// </summary>
        public override bool StepEndOnPrevious
        {
            get { return false; }
        }
        #endregion
    }

    #region prepare Part in queue

    /// <summary>
    /// Prepares parts in the queue. SetParts copies the parts into the prepare-part model, and
    /// StepEnd deletes every part from both the tray model and that model.
    /// </summary>
    public class WizardStep_PrepareInqueue : WizardStep
    {
        #region Explicit singleton implementation
        private static WizardStep_PrepareInqueue mInstance;

        private WizardStep_PrepareInqueue()
        {
        }
        #endregion

        #region Public members
        /// <summary>
        /// Returns the static ID "preparePartInqueue", so the type and its instance report the same
        /// key.
        /// </summary>
        public override string StepID
        {
            get { return ID; }
        }
        public static string ID
        {
            get { return "preparePartInqueue"; }
        }

        /// <summary>
        /// Created on first read; every later read returns the same object.
        /// </summary>
        public static WizardStep_PrepareInqueue Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new WizardStep_PrepareInqueue();
                }
                return mInstance;
            }
        }

        /// <summary>
        /// should the current step (this) end or not when info text buttons are used ?
        /// </summary>
        public override bool StepEndOnPrevious
        {
            get { return false; }
        }

        /// <summary>
        /// A new step is going to start. The previous one was released
        /// </summary>
        public override void StepBegin()
        {
            // Cleared so that the next StepEnd runs its teardown once for this run.
            HasEnded = false;

            ModelViewHandler.Instance.UsePreparePartView();
        }

        /// <summary>
        /// A new step is going to start. The previous was released
        /// </summary>
        public override void StepEnd()
        {
            // Repeated calls in one run return here, so the parts are deleted only on the first
            // call.
            if (HasEnded)
                return;
            HasEnded = true;

            // finish all running commands, which require exit commands (especially pan and zoom)
            CommandHandler.GetInstance().EndAllCommands();

            // delete all parts in trays
            BlankModel traysModel = ModelViewHandler.Instance.TraySceneView.Model;
            // At the end of the step, every non-null part is deleted from both the tray model and
            // the prepare-part model; a model or part array that is null is skipped.
            BlankModel preparePartModel = ModelViewHandler.Instance.PreparePartSceneView.Model;

            if (traysModel != null)
            {
                NestedPart[] parts = traysModel.GetParts();

                if (parts != null)
                {
                    foreach (NestedPart p in parts)
                    {
                        if (p != null)
                        {
                            traysModel.DeleteNestedPart(p);
                        }
                    }
                }
            }

            if (preparePartModel != null)
            {
                NestedPart[] parts = preparePartModel.GetParts();

                if (parts != null)
                {
                    foreach (NestedPart p in parts)
                    {
                        if (p != null)
                        {
                            preparePartModel.DeleteNestedPart(p);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A null list is ignored, as is a missing view or model. Each input part's Part is added
        /// to the prepare model, and the new NestedPart instances that AddPart returns, not the
        /// inputs, are fixed on the view model. Zooming waits for the next layout pass.
        /// </summary>
        public void SetParts(List<NestedPart> nParts)
        {
            if (nParts == null)
                return;

            PrepareInqueueSceneView view = ModelViewHandler.Instance.PreparePartSceneView;
            if (view != null && view.Model != null)
            {
                List<NestedPart> nestedParts = new List<NestedPart>(nParts.Count);
                foreach (NestedPart p in nParts)
                {
                    if (p != null)
                    {
                        // Inputs that are null, or whose AddPart gives null, are left out, so
                        // nestedParts can be shorter than nParts.
                        NestedPart instancedPart = view.Model.AddPart(p.Part);
                        if (instancedPart != null)
                        {
                            nestedParts.Add(instancedPart);
                        }
                    }
                }

                PrepareInqueueOperationControl control = view.OperationView as PrepareInqueueOperationControl;

                if (control != null)
                {
                    control.ViewModel?.SetFixedParts(nestedParts);

                    // The handler removes itself first, so the zoom and command refresh run after
                    // one layout pass only.
                    EventHandler onLayoutUpdated = null;
                    onLayoutUpdated = (s, e) =>
                    {
                        control.LayoutUpdated -= onLayoutUpdated;

                        // zoom to part
                        control.ViewModel?.ZoomToParts(ModelViewHandler.Instance?.PreparePartSceneView?.ModelView);

                        // update command states
                        CommandManager.InvalidateRequerySuggested();
                        CommandContext.CommandInfoText?.Update();
                    };
                    control.LayoutUpdated += onLayoutUpdated;
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// preparePartInqueue step
    /// </summary>
    public class WizardStep_PreparePartInqueue_OK : WizardStep
    {
        #region Explicit singleton implementation
        /// <summary>
        /// Holds the one instance of this step, created on the first read of Instance.
        /// </summary>
        private static WizardStep_PreparePartInqueue_OK mInstance;

        private WizardStep_PreparePartInqueue_OK()
        {
        }
        #endregion

        #region Public members
        /// <summary>
        /// Returns the static ID "preparePartInqueueOK", so the type and its instance report the
        /// same key.
        /// </summary>
        public override string StepID
        {
            get { return ID; }
        }
        public static string ID
        {
            get { return "preparePartInqueueOK"; }
        }
        public override bool ShowOperations
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Created on first read; every later read returns the same object, together with its flag
        /// and next-step ID.
        /// </summary>
        public static WizardStep_PreparePartInqueue_OK Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new WizardStep_PreparePartInqueue_OK();
                }
                return mInstance;
            }
        }
        /// <summary>
        /// step can always start
        /// </summary>
        public override bool CanBeExecuted
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// should the current step (this) end or not when info text buttons are used ?
        /// </summary>
        public override bool StepEndOnPrevious
        {
            get { return false; }
        }

        /// <summary>
        /// Starts as empty and is reset to empty by the one-argument overload of
        /// SetPartsLoadIntoBlank.
        /// </summary>
        public string NextStepID { get; private set; } = string.Empty;

        #endregion

        /// <summary>
        /// Can be changed only through the SetPartsLoadIntoBlank overloads below.
        /// </summary>
        public bool PartsLoadIntoBlank { get; private set; }

        /// <summary>
        /// Sets the flag and clears any next step ID stored by the two-argument overload.
        /// </summary>
        public void SetPartsLoadIntoBlank(bool enable)
        {
            PartsLoadIntoBlank = enable;
            NextStepID = string.Empty;
        }

        /// <summary>
        /// Sets the flag and the next step ID together, in one call.
        /// </summary>
        public void SetPartsLoadIntoBlank(bool enable, string nextStepID)
        {
            PartsLoadIntoBlank = enable;
            NextStepID = nextStepID;
        }
    }

    #endregion
}
