/*
 * Holds the state behind a part-preparation screen: which parts are being prepared, which
 * preparation modes apply to them, which mode is open, and the Previous/Next steps of a guided
 * wizard through the basic modes. The constructor subscribes to the command context's selection
 * and blank model, to WPF command requery and to the static SetToPrepareMode event. After that,
 * SetFixedParts, OnLoaded and OnLoadedPost set up the start state, and OnClosing undoes every
 * subscription exactly once. Selected parts flow one way: SelectedParts rebuilds PrepareModes,
 * PrepareModesBasic is filtered from it, and SelectedPrepareMode derives the previous and next
 * items from both lists. OnClose and OnCancel hand control back to the wizard step manager, and
 * OnClose can first move the fixed parts onto the tray after a height check against the check-up
 * blank.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Media;
using Sylenix.AppBase;
using Sylenix.Dental;
using Sylenix.Utils;
using InfoBox;
using fmHyperDent.AppLogic;
using dorvaVia.Commands;
using dorvaVia.Companion;
using dorvaVia.Controls;
using fmHyperDentWPF.AppLogic;
using fmHyperDentWPF.DataBinding;
using fmInterfaceBase.Commands;
using fmInterfaceBase.Interaction.Graphics;
using fmUtilities;
using fmWPFBase.Commands;
using fmWPFBase.Image;
using fmWPFBase.Utilities;
using fmWPFApp;

namespace dorvaVia.Controls
{
    /// <summary>
    /// Bindings learn of changes only through NotifyPropertyChanged calls that name properties as
    /// strings, so renaming a property here also means renaming every string that refers to it.
    /// </summary>
    public class PrepareOperationViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Keeps the selection and blank model it subscribes to in InitialSelection and
        /// InitialModel, so OnClosing unsubscribes from these same instances even if the command
        /// context holds other ones by then. The three commands are built without a CanExecute
        /// predicate.
        /// </summary>
        public PrepareOperationViewModel()
        {
            ObjectSelection selection = Globals.GetInstance().GetCommandContext().Selection;
            if (selection != null)
            {
                selection.Changed += OnSelectionChanged;
                InitialSelection = selection;
            }
            BlankModel blankmodel = Globals.GetInstance().GetCommandContext().BlankModel;
            if (blankmodel != null)
            {
                blankmodel.ObjectAdded += OnObjectAdded;
                blankmodel.ObjectRemoved += OnObjectRemoved;
                InitialModel = blankmodel;
            }
            OKCommand = new RelayCommand(Execute_OK, null);
            StartWizardCommand = new RelayCommand(Execute_StartWizard, null);
            CancelWizardCommand = new RelayCommand(Execute_CancelWizard, null);
            // Whenever WPF re-evaluates commands, the wizard button flags are raised again;
            // IsOKAvailable reads wizard step state that this class does not otherwise watch, so
            // this is how its binding refreshes.
            System.Windows.Input.CommandManager.RequerySuggested += OnCommandRequerySuggested;
            // Lets other code switch the open mode by its ModeKey; the handler reports through its
            // bool result whether a matching mode was found.
            SetPrepareMode.SetToPrepareMode += OnSetToPrepareMode;
        }

        /// <summary>
        /// Builds PrepareModesBasic from whatever PrepareModes already holds before raising the
        /// notifications, so the mode and navigation bindings read consistent lists. It then
        /// replays OnSelectionChanged with the current selection, so part-dependent bindings
        /// refresh without waiting for a Changed event. The Ctrl+A key handler registered here is
        /// removed again in OnClosing.
        /// </summary>
        public void OnLoaded()
        {
            SetBasicPrepareModes();
            NotifyPropertyChanged("SelectedPrepareMode");
            NotifyPropertyChanged("NextPrepareModeItem");
            NotifyPropertyChanged("IsPrepareModeSelected");
            NotifyPropertyChanged("IsModeOrSelectionActiveSelected");
            NotifyPropertyChanged("IsWizardShown");
            // SelectedPart is non-null only when exactly one part is selected, so the
            // part-specific bindings are refreshed only in that case.
            if (SelectedPart != null)
            {
                NotifyPropertyChanged("PartIcon");
                NotifyPropertyChanged("PartName");
                NotifyPropertyChanged("OperationsEnabled");
                NotifyPropertyChanged("OperationsPrepEnabled");
                NotifyPropertyChanged("WizardPrevEnabled");
                NotifyPropertyChanged("WizardNextEnabled");
                NotifyPropertyChanged("IsOKAvailable");
            }
            OnSelectionChanged(Globals.GetInstance().GetCommandContext().Selection);
            fmWPFApp.Interaction.WPF.AppNavigations.Instance.RegisterKeyDown(AppKeyDown);
        }
        /// <summary>
        /// Returns true when it has already taken the screen somewhere. Feature data objects from
        /// the prepare scene view take priority: if none of them maps to a mode,
        /// ChangeToNextPrepareMode opens NextPrepareModeItem, which with no mode selected is the
        /// first basic mode. Otherwise the wizard starts by itself only when
        /// StartWithAutomaticWizard is set and the single selected part carries an error message.
        /// </summary>
        public bool OnLoadedPost()
        {
            List<object> featureDataObjects = FeatureDataObjects;
            if (featureDataObjects != null && featureDataObjects.Count > 0)
            {
                if (!ChangeToFeatureDataObjectPrepareMode(featureDataObjects))
                {
                    ChangeToNextPrepareMode();
                }
                return true;
            }
            Part part = SelectedPart?.Part;
            if (part != null && StartWithAutomaticWizard && part.HasErrorMessage())
            {
                Execute_StartWizard();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Both are null when the command context had no blank model or selection at construction;
        /// every use checks for that.
        /// </summary>
        public BlankModel InitialModel { get; }
        public ObjectSelection InitialSelection { get; }

        /// <summary>
        /// The mClosingReceived flag turns every call after the first into a no-op, so the
        /// unsubscriptions and autosaves run at most once per instance. Parts are unsubscribed
        /// through mSelectedParts directly, not through the SelectedParts setter, so no modes are
        /// rebuilt while closing.
        /// </summary>
        public void OnClosing()
        {
            if (mClosingReceived)
                return;
            mClosingReceived = true;
            fmWPFApp.Interaction.WPF.AppNavigations.Instance.DeregisterKeyDown(AppKeyDown);
            System.Windows.Input.CommandManager.RequerySuggested -= OnCommandRequerySuggested;
            SetPrepareMode.SetToPrepareMode -= OnSetToPrepareMode;
            // The Changed handler is removed before Clear, so clearing the selection does not run
            // OnSelectionChanged on a screen that is closing.
            if (InitialSelection != null)
            {
                InitialSelection.Changed -= OnSelectionChanged;
                InitialSelection.Clear();
            }
            if (InitialModel != null)
            {
                InitialModel.ObjectAdded -= OnObjectAdded;
                InitialModel.ObjectRemoved -= OnObjectRemoved;
            }

            if (mSelectedParts != null && mSelectedParts.Count > 0)
            {
                foreach (NestedPart np in mSelectedParts)
                {
                    if ((np != null) && (np.Part != null))
                    {
                        np.Part.FieldChanged -= OnPartFieldChanged;
                    }
                }
            }
            // Clear empties the existing collections in place, so controls still bound to them
            // show empty lists.
            if (PrepareModesBasic != null)
            {
                PrepareModesBasic.Clear();
            }
            if (PrepareModes != null)
            {
                PrepareModes.Clear();
            }
            if (FixedParts != null)
            {
                foreach (NestedPart np in FixedParts)
                {
                    if (np != null)
                    {
                        if (np.Messages != null)
                        {
                            np.Part.Messages.MessagesChanged -= OnMessagesChanged;
                        }
                        // Each non-null fixed part gets its own PartSaver and autosave here,
                        // whether or not it carries messages.
                        new PartSaver(np).DoAutosave();
                    }
                }
            }
            // Undoes the publication made by the SelectedParts setter, so no part list outlives
            // this screen in the global.
            fmHyperDentWPF.AppLogic.PrepareObjectGlobals.Instance.PartsToPrepare = null;
        }

        
        #region Execute commands

        // OK

        public RelayCommand OKCommand { get; set; }
        /// <summary>
        /// Has three outcomes: while the wizard runs it cancels the wizard, which also clears the
        /// mode and shows all parts again; with a mode open outside the wizard it only leaves that
        /// mode; with no mode open it clears the selection.
        /// </summary>
        public void Execute_OK()
        {
            if (IsPrepareModeSelected)
            {
                if (IsWizardEnabled)
                {
                    Execute_CancelWizard();
                }
                else
                {
                    SelectedPrepareMode = null;
                }
            }
            else
            {
                InitialSelection?.Clear();
            }
        }

        // Events

        private void OnObjectAdded(object sender, object obj)
        {
        }

        /// <summary>
        /// Matches the removed object against the tracked parts by reference. It stops listening to
        /// that part's field changes and takes it out of mSelectedParts directly, without the
        /// SelectedParts setter, so no modes are rebuilt and no notifications are raised here. The
        /// return right after Remove keeps the foreach from advancing over a list that has just
        /// changed.
        /// </summary>
        private void OnObjectRemoved(object sender, object obj)
        {
            NestedPart np = obj as NestedPart;
            if (np != null)
            {
                if (mSelectedParts != null && mSelectedParts.Count > 0)
                {
                    foreach (NestedPart selectedPart in mSelectedParts)
                    {
                        if ((selectedPart != null) && (selectedPart.Part != null) && (selectedPart == np))
                        {
                            selectedPart.Part.FieldChanged -= OnPartFieldChanged;
                            mSelectedParts.Remove(selectedPart);
                            return;
                        }
                    }
                }
            }
        }

        // Load parts
        private void OnSelectionChanged(object pSender)
        {
            // The part list is rebuilt from the selection only when several fixed parts are in
            // play and no single-part mode is open. With one fixed part, SelectedParts keeps the
            // value set by SetFixedParts. The notifications are raised in every case once the
            // sender is an ObjectSelection.
            if (pSender == null)
                return;
            ObjectSelection sender = pSender as ObjectSelection;
            if (sender != null)
            {
                if (HasMultipleParts && !IsSinglePartPrepareModeSelected)
                {
                    SelectedParts = GetSelectedParts(sender);
                }
                NotifyPropertyChanged("PartIcon");
                NotifyPropertyChanged("PartName");
                NotifyPropertyChanged("OperationsEnabled");
                NotifyPropertyChanged("OperationsPrepEnabled");
                NotifyPropertyChanged("WizardPrevEnabled");
                NotifyPropertyChanged("WizardNextEnabled");
                NotifyPropertyChanged("IsOKAvailable");
            }
        }

        /// <summary>
        /// Maps each selected object to the NestedPart that owns it and keeps the parts in
        /// first-seen order without duplicates. For example, a selection of partA, a PrepLine of
        /// partA and a ScrewChannel of partB gives [partA, partB]. A null selection or a null
        /// object array gives an empty list rather than null.
        /// </summary>
        private List<NestedPart> GetSelectedParts(ObjectSelection selection)
        {
            if (selection == null)
                return new List<NestedPart>(0);
            object[] selectedObjects = selection.GetObjects();
            if (selectedObjects == null)
                return new List<NestedPart>(0);
            BlankModel blankmodel = Globals.GetInstance()?.GetCommandContext()?.BlankModel;
            List<NestedPart> parts = new List<NestedPart>(selectedObjects.Length);
            for (int i = 0; i < selectedObjects.Length; i++)
            {
                object selobj = selectedObjects[i];
                if (selobj == null)
                    continue;
                NestedPart np;
                // A NestedPart that is already listed falls through to the else branch, where none
                // of the other type tests match it, so it is skipped.
                if ((np = selobj as NestedPart) != null && !parts.Contains(np))
                {
                    parts.Add(np);
                }
                else
                {
                    PartInfoEntity pie;
                    if ((pie = selobj as PartInfoEntity) != null && !parts.Contains(pie.NestedPart))
                    {
                        parts.Add(pie.NestedPart);
                    }
                    else
                    {
                        // Feature objects are resolved through the blank model's FindPartOf; if
                        // there is no blank model or no owning part, the object adds nothing. Each
                        // continue ends the type checks for this object once its part has been
                        // added.
                        PrepLine pl;
                        if ((pl = selobj as PrepLine) != null)
                        {
                            NestedPart np2 = blankmodel?.FindPartOf(pl);
                            if (np2 != null && !parts.Contains(np2))
                            {
                                parts.Add(np2);
                                continue;
                            }
                        }
                        ScrewChannel sc;
                        if ((sc = selobj as ScrewChannel) != null)
                        {
                            NestedPart np3 = blankmodel?.FindPartOf(sc);
                            if (np3 != null && !parts.Contains(np3))
                            {
                                parts.Add(np3);
                                continue;
                            }
                        }
                        FeatureCurve fc;
                        if ((fc = selobj as FeatureCurve) != null)
                        {
                            NestedPart np4 = blankmodel?.FindPartOf(fc);
                            if (np4 != null && !parts.Contains(np4))
                            {
                                parts.Add(np4);
                                continue;
                            }
                        }
                        PonticPos pp;
                        if ((pp = selobj as PonticPos) != null)
                        {
                            NestedPart np5 = blankmodel?.FindPartOf(pp);
                            if (np5 != null && !parts.Contains(np5))
                            {
                                parts.Add(np5);
                                continue;
                            }
                        }
                        MillBoundary mb;
                        if ((mb = selobj as MillBoundary) != null)
                        {
                            NestedPart np6 = blankmodel?.FindPartOf(mb);
                            if (np6 != null && !parts.Contains(np6))
                            {
                                parts.Add(np6);
                                continue;
                            }
                        }
                        ImplantInterfaceCorner ic;
                        if ((ic = selobj as ImplantInterfaceCorner) != null)
                        {
                            NestedPart np7 = blankmodel?.FindPartOf(ic);
                            if (np7 != null && !parts.Contains(np7))
                            {
                                parts.Add(np7);
                                continue;
                            }
                        }
                    }
                }
            }
            return parts;
        }
        
        /// <summary>
        /// Re-reads only the three wizard button flags; the other flags are refreshed by the
        /// selection and mode handlers.
        /// </summary>
        private void OnCommandRequerySuggested(object sender, EventArgs e)
        {
            NotifyPropertyChanged("WizardPrevEnabled");
            NotifyPropertyChanged("WizardNextEnabled");
            NotifyPropertyChanged("IsOKAvailable");
        }

        /// <summary>
        /// Checks the given parameter value for an available mode and set it if available.
        /// <para>
        /// Parameter must correspond to <see cref="PrepareModeItem.ModeKey"/> for a mode which is included in <see cref="PrepareModes"/>.</para>
        /// </summary>
        /// <param name="modeKey">The unique mode key.</param>
        /// <returns><c>true</c> if the mode key could be used to set the mode, <c>false</c> otherwise.</returns>
        private bool OnSetToPrepareMode(string modeKey)
        {
            // Ignores null and empty keys; the first item in PrepareModes whose ModeKey matches is
            // opened through the SelectedPrepareMode setter, which also recomputes the previous
            // and next steps.
            if (string.IsNullOrEmpty(modeKey))
                return false;

            if (PrepareModes != null)
            {
                foreach (PrepareModeItem pmi in PrepareModes)
                {
                    if (pmi != null && pmi.ModeKey == modeKey)
                    {
                        SelectedPrepareMode = pmi;
                        return true;
                    }
                }
            }
            return false;
        }


        #endregion

        #region Properties

        /// <summary>
        /// Null unless the current scene view is a PrepareNestedSceneView; OnLoadedPost uses it to
        /// pick a starting mode.
        /// </summary>
        public List<object> FeatureDataObjects => ((ModelViewHandler.Instance?.CurrentSceneView as PrepareNestedSceneView)?.FeatureDataObjects);
        
        /// <summary>
        /// Checked in order: a single part shows the image for its part type, several parts show a
        /// list symbol, and an empty or null selection shows the select symbol.
        /// </summary>
        public ImageSource PartIcon 
        { 
            get { 
                NestedPart np = SelectedPart;
                if (np != null && np.Part != null)
                    return ObjectImages.GetTypeImage(np.Part.Type);
                else
                {
                    if (SelectedParts != null && SelectedParts.Count > 0)
                        return ImageHandler.GetImage("listMode_symbols_32");
                }
                return ImageHandler.GetImage("Select_32"); 
            } 
        }
        /// <summary>
        /// Uses the same order as PartIcon: the single part's name, a translated "Various" for
        /// several parts, or the no-part text.
        /// </summary>
        public string PartName
        {
            get
            {
                NestedPart np = SelectedPart;
                if (np != null && np.Part != null)
                    return np.Part.Name;
                else
                {
                    if (SelectedParts != null && SelectedParts.Count > 0)
                        return MultiLanguageUtil.TranslateStringID("General_Various", "Various");
                }
                return MultiLanguageUtil.TranslateStringID("ModelView_Info_NoPart", "No part selected");
            }
        }

        /// <summary>
        /// Only a change of the "parttype" field matters here, because the part type decides which
        /// modes are offered. PrepareModes is rebuilt before PrepareModesBasic because the basic
        /// list is filtered from it; the open mode itself is left as it is.
        /// </summary>
        private void OnPartFieldChanged(object sender, string field)
        {
            if (field == "parttype")
            {                
                NotifyPropertyChanged("PartIcon");
                EvaluatePrepareModes();
                SetBasicPrepareModes();
            }
        }

        /// <summary>
        /// Also true when the context's ExactlyOneObjectSelected&lt;NestedPart&gt; returns a part,
        /// so operations can be offered before SelectedParts has been updated.
        /// </summary>
        public bool OperationsEnabled
        {
            get
            {
                if (SelectedPart != null)
                    return true;
                if (Globals.GetInstance().GetCommandContext()?.ExactlyOneObjectSelected<NestedPart>() != null)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Same as OperationsEnabled, but a single selected PrepLine also enables the preparation
        /// operations.
        /// </summary>
        public bool OperationsPrepEnabled
        {
            get
            {
                if (SelectedPart != null)
                    return true;
                if (Globals.GetInstance().GetCommandContext().ExactlyOneObjectSelected<NestedPart>() != null)
                    return true;
                if (Globals.GetInstance().GetCommandContext().ExactlyOneObjectSelected<PrepLine>() != null)
                    return true;
                return false;
            }
        }
        /// <summary>
        /// False when UpdatePrevious found no basic mode before the current one, for example while
        /// the first basic mode is open.
        /// </summary>
        public bool WizardPrevEnabled
        {
            get
            {
                if (PreviousPrepareModeItem == null)
                    return false;
                return true;
            }
        }
        /// <summary>
        /// Gets whether the Next button is enabled.
        /// <para>The OK step is blocked when the next step is the first OK step
        /// and passing the OK step is not permitted.</para>
        /// </summary>
        public bool WizardNextEnabled
        {
            // Compares by reference against the one lazily created CheckOKMode instance, so only
            // the completion step can be blocked by WizardStep_OK.
            get
            {
                if (NextPrepareModeItem == null)
                    return false;
                if (NextPrepareModeItem == CheckOKMode && !WizardStep_OK.IsOkStepPermitted)
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Fixed sizes of one mode item, exposed for the view to bind to.
        /// </summary>
        public double ItemWidth => 59;
        public double ItemHeight => 29;

        public string InfoLabel => MultiLanguageUtil.TranslateStringID("...", "Continue with one of these steps:");
        public string InfoText => MultiLanguageUtil.TranslateStringID("...", "● Check part(s) and select features\n● Starting a preparation mode from the toolbar\n● Launch the wizard to guide through necessary steps");
        
        public string WizardQuestLabel => MultiLanguageUtil.TranslateStringID("...", "Free and Wizard - What's the difference?");
        public string WizardQuestText => MultiLanguageUtil.TranslateStringID("...", "In Free mode, you are able to select and modify part features for your models. All preparation modes can be accesses directly.\nThe wizard will guide you through all important steps by using 'Next'. You have the flexibility to move back and foreward, but also reach optional modes.");
        
        #endregion

        #region Modes & Workflow Steps

        // Prepare modes, that can be activated directly. Note: This are not all possible iterations through the workflow steps, as some can only be reached by several steps below.
        private ObservableCollection<PrepareModeItem> mPrepareModes;
        /// <summary>
        /// The setter compares references, so assigning a new collection always notifies. Only the
        /// icon properties are refreshed with it; PreviousPrepareModeItem and NextPrepareModeItem
        /// are recomputed only when SelectedPrepareMode changes.
        /// </summary>
        public ObservableCollection<PrepareModeItem> PrepareModes
        {
            get { return mPrepareModes; }
            set
            {
                if (mPrepareModes != value)
                {
                    mPrepareModes = value;
                    NotifyPropertyChanged("PrepareModes");
                    NotifyPropertyChanged("PreviousPrepareModeIcon");
                    NotifyPropertyChanged("PreviousPrepareModeIconNeg");
                    NotifyPropertyChanged("NextPrepareModeIcon");
                    NotifyPropertyChanged("NextPrepareModeIconNeg");
                }
            }
        }

        private PrepareModeItem mSelectedPrepareMode;
        /// <summary>
        /// Assigning the item that is already open does nothing; any other assignment, null
        /// included, recomputes the previous and next items and every dependent navigation binding.
        /// </summary>
        public PrepareModeItem SelectedPrepareMode
        {
            get
            {
                return mSelectedPrepareMode;
            }
            set
            {
                if (mSelectedPrepareMode != value)
                {
                    mSelectedPrepareMode = value;
                    NotifyPropertyChanged("SelectedPrepareMode");
                    NotifyPropertyChanged("IsPrepareModeSelected");
                    NotifyPropertyChanged("IsModeOrSelectionActiveSelected");
                    NotifyPropertyChanged("IsWizardShown");
                    NotifyPropertyChanged("ModeCanBeClosed");
                    UpdateWorkflowRelatedItems();
                }
            }
        }
        public bool IsPrepareModeSelected
        {
            get
            {
                return (mSelectedPrepareMode != null);
            }
        }
        /// <summary>
        /// Read by OnSelectionChanged to keep the part list fixed while a mode that handles only
        /// one part is open.
        /// </summary>
        public bool IsSinglePartPrepareModeSelected
        {
            get
            {
                return (mSelectedPrepareMode != null && !mSelectedPrepareMode.SupportMultipleParts);
            }
        }
        /// <summary>
        /// The start panel with the wizard choice shows only when no mode is open and exactly one
        /// part is selected.
        /// </summary>
        public bool IsWizardShown
        {
            get
            {
                return (!IsPrepareModeSelected && (SelectedPart != null));
            }
        }
        /// <summary>
        /// Nothing in this class sets this flag; it only feeds IsModeOrSelectionActiveSelected and
        /// ModeCanBeClosed and notifies both when changed.
        /// </summary>
        private bool mIsFreeModeSelected = false;
        public bool IsFreeModeSelected {
            get
            {
                return mIsFreeModeSelected;
            }
            set
            {
                if (mIsFreeModeSelected != value)
                {
                    mIsFreeModeSelected = value;
                    NotifyPropertyChanged("IsFreeModeSelected");
                    NotifyPropertyChanged("IsModeOrSelectionActiveSelected");
                    NotifyPropertyChanged("ModeCanBeClosed");
                }
            }
        }

        public bool IsModeOrSelectionActiveSelected
        {
            get
            {
                return (IsPrepareModeSelected || IsFreeModeSelected);
            }
        }
        /// <summary>
        /// While the wizard runs a single mode cannot be closed on its own; the wizard has to be
        /// cancelled or completed instead.
        /// </summary>
        public bool ModeCanBeClosed
        {
            get
            {
                return (IsModeOrSelectionActiveSelected && !IsWizardEnabled);
            }
        }

        /// <summary>
        /// Both items are recomputed before any notification is raised, so bindings that read
        /// icons, labels or the enabled flags already see the new previous and next items.
        /// </summary>
        private void UpdateWorkflowRelatedItems()
        {
            UpdatePrevious();
            UpdateNext();
            NotifyPropertyChanged("PreviousPrepareModeIcon");
            NotifyPropertyChanged("PreviousPrepareModeIconNeg");
            NotifyPropertyChanged("NextPrepareModeIcon");
            NotifyPropertyChanged("NextPrepareModeIconNeg");
            NotifyPropertyChanged("PreviousPrepareModeLabel");
            NotifyPropertyChanged("NextPrepareModeLabel");
            NotifyPropertyChanged("WizardPrevEnabled");
            NotifyPropertyChanged("WizardNextEnabled");
            NotifyPropertyChanged("IsOKAvailable");
    }
        /// <summary>
        /// Works on two lists: PrepareModes holds all modes and PrepareModesBasic holds only the
        /// Basic ones, in the same order. Example with all [A, X, B, C], basic [A, B, C], where X
        /// is not Basic: no open mode gives C (the last basic mode); B gives A; A gives null; X
        /// searches back from its position and finds A. An open mode found in neither list gives
        /// null.
        /// </summary>
        private void UpdatePrevious()
        {
            if (PrepareModesBasic == null || PrepareModesBasic.Count <= 0 || PrepareModes == null || PrepareModes.Count <= 0)
            {
                PreviousPrepareModeItem = null;
                return;
            }
            PrepareModeItem prev = null;
            try
            {
                if (SelectedPrepareMode == null)
                {
                    // With no mode open, the Previous button points at the last basic mode, so
                    // backing out from the start panel enters the workflow from its end.
                    prev = PrepareModesBasic[PrepareModesBasic.Count - 1];
                }
                else
                {
                    int prevModeIndex = -1;
                    int selBasicModeIndex = PrepareModesBasic.IndexOf(SelectedPrepareMode);
                    if (selBasicModeIndex < 0)
                    {
                        int selModeIndex = PrepareModes.IndexOf(SelectedPrepareMode);

                        if (selModeIndex >= 0)
                        {
                            bool last_exists = false;
                            PrepareModeItem last_elem = null;
                            // A non-basic mode has no position in the basic list, so the nearest
                            // Basic item before it in the full list stands in for its predecessor.
                            for (int i = selModeIndex - 1; i >= 0; i--)
                            {
                                PrepareModeItem pmi = PrepareModes[i];
                                if (pmi != null && pmi.Category == PrepareModeCategory.Basic)
                                {
                                    last_exists = true;
                                    last_elem = pmi;
                                    break;
                                }
                            }
                            if (last_exists && last_elem != null)
                            {
                                prevModeIndex = PrepareModesBasic.IndexOf(last_elem);
                            }
                        }
                    }
                    else
                    {
                        prevModeIndex = selBasicModeIndex - 1;
                    }
                    if (prevModeIndex < 0)
                    {
                        prev = null;
                    }
                    else
                    {
                        prev = PrepareModesBasic[prevModeIndex];
                    }
                }
            }
            catch (Exception exc)
            {
                // An exception is shown to the user in an error box instead of being passed up,
                // and prev is still assigned afterwards.
                CustomMessageBox.ShowMessageBox(exc.Message, new object[]
                {
                    Globals.GetInstance().TranslatedAppName,
                    InformationBoxButtons.OK,
                    InformationBoxIcon.Error
                });
            }
            PreviousPrepareModeItem = prev;
        }
        /// <summary>
        /// Mirrors UpdatePrevious; only PrepareModesBasic is checked up front. With all [A, X, B,
        /// C] and basic [A, B, C]: no open mode gives A; A gives B; X searches forward and finds B;
        /// C runs past the end and gives CheckOKMode. A non-basic mode with no later Basic item
        /// also gives CheckOKMode, because its index stays -1.
        /// </summary>
        private void UpdateNext()
        {
            if (PrepareModesBasic == null || PrepareModesBasic.Count <= 0)
            {
                NextPrepareModeItem = null;
                return;
            }
            PrepareModeItem next = null;
            try
            {
                if (SelectedPrepareMode == null)
                {
                    next = PrepareModesBasic[0];
                }
                else
                {
                    int nextModeIndex = -1;
                    int selBasicModeIndex = PrepareModesBasic.IndexOf(SelectedPrepareMode);
                    if (selBasicModeIndex < 0)
                    {
                        int selModeIndex = PrepareModes.IndexOf(SelectedPrepareMode);

                        if (selModeIndex >= 0)
                        {
                            bool next_exists = false;
                            PrepareModeItem next_elem = null;
                            for (int i = selModeIndex + 1; i < PrepareModes.Count; i++)
                            {
                                PrepareModeItem pmi = PrepareModes[i];
                                if (pmi != null && pmi.Category == PrepareModeCategory.Basic)
                                {
                                    next_exists = true;
                                    next_elem = pmi;
                                    break;
                                }
                            }
                            if (next_exists && next_elem != null)
                            {
                                nextModeIndex = PrepareModesBasic.IndexOf(next_elem);
                            }
                        }
                    }
                    else
                    {
                        nextModeIndex = selBasicModeIndex + 1;
                    }
                    if (nextModeIndex < 0 || nextModeIndex >= PrepareModesBasic.Count)
                    {
                        // Both settings of ContinueWorkflowAfterLastPrepareMode lead to
                        // CheckOKMode here.
                        if (ContinueWorkflowAfterLastPrepareMode)
                        {
                            next = CheckOKMode;
                        }
                        else
                        {
                            next = CheckOKMode;
                        }
                    }
                    else
                    {
                        next = PrepareModesBasic[nextModeIndex];
                    }
                }
            }
            catch (Exception exc)
            {
                // As in UpdatePrevious, the error is shown in a message box and next is still
                // assigned.
                CustomMessageBox.ShowMessageBox(exc.Message, new object[]
                {
                    Globals.GetInstance().TranslatedAppName,
                    InformationBoxButtons.OK,
                    InformationBoxIcon.Error
                });
            }
            NextPrepareModeItem = next;
        }
        private PrepareModeItem mPreviousPrepareModeItem;
        /// <summary>
        /// The setter notifies only this property; the icons, labels and enabled flags built from
        /// it are raised by UpdateWorkflowRelatedItems.
        /// </summary>
        public PrepareModeItem PreviousPrepareModeItem
        {
            get
            {
                return mPreviousPrepareModeItem;
            }
            set
            {
                if (mPreviousPrepareModeItem != value)
                {
                    mPreviousPrepareModeItem = value;
                    NotifyPropertyChanged("PreviousPrepareModeItem");
                }
            }
        }
        private PrepareModeItem mNextPrepareModeItem;
        public PrepareModeItem NextPrepareModeItem
        {
            get
            {
                return mNextPrepareModeItem;
            }
            set
            {
                if (mNextPrepareModeItem != value)
                {
                    mNextPrepareModeItem = value;
                    NotifyPropertyChanged("NextPrepareModeItem");
                }
            }
        }
        /// <summary>
        /// With no previous step a placeholder image is shown; NextPrepareModeIcon returns null
        /// instead.
        /// </summary>
        public ImageSource PreviousPrepareModeIcon
        {
            get
            {
                if (PreviousPrepareModeItem != null)
                    return PreviousPrepareModeItem.Icon;
                else
                    return ImageHandler.GetImage("acceptNo_32");
            }
        }
        /// <summary>
        /// Passes true to GetImage for the placeholder, next to the plain variant returned by
        /// PreviousPrepareModeIcon.
        /// </summary>
        public ImageSource PreviousPrepareModeIconNeg
        {
            get
            {
                if (PreviousPrepareModeItem != null)
                    return PreviousPrepareModeItem.IconNeg;
                else
                    return ImageHandler.GetImage("acceptNo_32", true);
            }
        }
        public ImageSource NextPrepareModeIcon
        {
            get
            {
                if (NextPrepareModeItem != null)
                    return NextPrepareModeItem.Icon;
                else
                    return null;
            }
        }
        public ImageSource NextPrepareModeIconNeg
        {
            get
            {
                if (NextPrepareModeItem != null)
                    return NextPrepareModeItem.IconNeg;
                else
                    return null;
            }
        }
        /// <summary>
        /// Both labels fall back to the same translated placeholder when there is no item.
        /// </summary>
        public string PreviousPrepareModeLabel
        {
            get
            {
                if (PreviousPrepareModeItem == null)
                    return MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");
                else
                    return PreviousPrepareModeItem.Label;
            }
        }
        public string NextPrepareModeLabel
        {
            get
            {
                if (NextPrepareModeItem == null)
                    return MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");
                else
                    return NextPrepareModeItem.Label;
            }
        }

        // Basic prepare modes are for navigation around in the work and prepare modes during one work step only, i.e. min distance, undercut analysis, path optimization, edit vsd curve
        // Basic modes are contained in PrepareModes as well.
        private ObservableCollection<PrepareModeItem> mPrepareModesBasic;
        /// <summary>
        /// Like PrepareModes, the setter compares references and refreshes only the icon bindings.
        /// </summary>
        public ObservableCollection<PrepareModeItem> PrepareModesBasic
        {
            get { return mPrepareModesBasic; }
            set
            {
                if (mPrepareModesBasic != value)
                {
                    mPrepareModesBasic = value;
                    NotifyPropertyChanged("PrepareModesBasic");
                    NotifyPropertyChanged("PreviousPrepareModeIcon");
                    NotifyPropertyChanged("PreviousPrepareModeIconNeg");
                    NotifyPropertyChanged("NextPrepareModeIcon");
                    NotifyPropertyChanged("NextPrepareModeIconNeg");
                }
            }
        }
        /// <summary>
        /// Filters PrepareModes down to its Basic items while keeping their order, and always
        /// assigns a new, possibly empty, collection, so the setter always notifies. It must run
        /// after PrepareModes has been rebuilt, or the basic list will reflect the previous modes.
        /// </summary>
        private void SetBasicPrepareModes()
        {
            List<PrepareModeItem> modes = new List<PrepareModeItem>();
            if (PrepareModes != null)
            {
                foreach (PrepareModeItem pmi in PrepareModes)
                {
                    if (pmi != null && pmi.Category == PrepareModeCategory.Basic)
                    {
                        modes.Add(pmi);
                    }
                }
            }
            PrepareModesBasic = new ObservableCollection<PrepareModeItem>(modes);
        }

        private PrepareModeItem mCheckOKMode;
        /// <summary>
        /// Created once on first read and then reused, so every reference comparison against it,
        /// such as in WizardNextEnabled, sees the same instance. It carries the key "checkOK" and
        /// the Basic category.
        /// </summary>
        public PrepareModeItem CheckOKMode
        {
            get {
                if (mCheckOKMode == null)
                {
                    mCheckOKMode = new PrepareModeItem("checkOK", MultiLanguageUtil.TranslateStringID("...", "Complete wizard"), "accept_neg_64", PrepareModeCategory.Basic, false);
                }
                return mCheckOKMode;
            }
        }

        /// <summary>
        /// With no previous item this assigns null, which leaves the open mode and returns to the
        /// start panel.
        /// </summary>
        public void ChangeToPreviousPrepareMode()
        {
            SelectedPrepareMode = PreviousPrepareModeItem;
        }
        /// <summary>
        /// After the last basic mode this opens CheckOKMode, because UpdateNext sets it as the next
        /// item there.
        /// </summary>
        public void ChangeToNextPrepareMode()
        {
            SelectedPrepareMode = NextPrepareModeItem;
        }
        /// <summary>
        /// Set by ChangeToFeatureDataObjectPrepareMode even when no mode matches, so the view can
        /// read the object that triggered the call.
        /// </summary>
        public object FeatureDataObject { get; private set; }
        /// <summary>
        /// Only the first object decides the target mode, from its type: NestedPart together with
        /// an IPartType maps to "partType", PrepLine to "prepLine", PonticPos to "pontic",
        /// FeatureCurve to "featureCurve", ScrewChannel to "implantInterface" or "hole", and a
        /// string is used as the mode key itself. Returns true only when a mode with that key
        /// exists in PrepareModes and has been opened.
        /// </summary>
        private bool ChangeToFeatureDataObjectPrepareMode(List<object> featureDataObjects)
        {
            if (featureDataObjects == null || featureDataObjects.Count == 0)
            {
                return false;
            }
            object featureDataObject0 = featureDataObjects[0];
            if (featureDataObject0 == null)
            {
                return false;
            }

            // Feature Data Object is always changing. During cross correlation process it is used in PrepareNestedSceneView.
            FeatureDataObject = featureDataObject0; // required to transfer the information into the view

	        // Called back from default init routine in prepare mode after having cross correlated
            if (CommonUtil.IsFromBaseType(typeof(NestedPart), featureDataObject0))
            {
                // For a NestedPart the second element must be an IPartType; if it is missing or of
                // another type, no mode is chosen and false is returned.
                object partType = featureDataObjects.Count > 1 ? featureDataObjects[1] : null;
                
                if (partType != null && CommonUtil.IsFromBaseType(typeof(IPartType), partType))
                {
                    if (PrepareModes != null)
                    {
                        foreach (PrepareModeItem pmi in PrepareModes)
                        {
                            if (pmi != null && pmi.ModeKey == "partType")
                            {
                                SelectedPrepareMode = pmi;
                                return true;
                            }
                        }
                    }
                }
            }

            // Called back during adddition of feature curve
            else if (CommonUtil.IsFromBaseType(typeof(PrepLine), featureDataObject0))
            {
                if (PrepareModes != null)
                {
                    foreach (PrepareModeItem pmi in PrepareModes)
                    {
                        if (pmi != null && pmi.ModeKey == "prepLine")
                        {
                            SelectedPrepareMode = pmi;
                            return true;
                        }
                    }
                }
            }

            // Called back during adddition of Pontic
            else if (CommonUtil.IsFromBaseType(typeof(PonticPos), featureDataObject0))
            {
                if (PrepareModes != null)
                {
                    foreach (PrepareModeItem pmi in PrepareModes)
                    {
                        if (pmi != null && pmi.ModeKey == "pontic")
                        {
                            SelectedPrepareMode = pmi;
                            return true;
                        }
                    }
                }
            }

            // Called back during adddition of Feature Curve
            else if (CommonUtil.IsFromBaseType(typeof(FeatureCurve), featureDataObject0))
            {
                if (PrepareModes != null)
                {
                    foreach (PrepareModeItem pmi in PrepareModes)
                    {
                        if (pmi != null)
                        {
                            if (pmi.ModeKey == "featureCurve")
                            {
                                SelectedPrepareMode = pmi;
                                return true;
                            }
                        }
                    }
                }
            }

            // Called back during adddition of Hole / Implant Interface
            else if (CommonUtil.IsFromBaseType(typeof(ScrewChannel), featureDataObject0))
            {
                if (PrepareModes != null)
                {
                    foreach (PrepareModeItem pmi in PrepareModes)
                    {
                        if (pmi != null)
                        {
                            // The channel type is the same for every item in the loop: a
                            // ScrewChannelBase channel looks for the "implantInterface" mode, and
                            // every other channel type looks for "hole".
                            if ((featureDataObject0 as ScrewChannel).Type == ScrewChannelType.ScrewChannelBase)
                            {
                                if (pmi.ModeKey == "implantInterface")
                                {
                                    SelectedPrepareMode = pmi;
                                    return true;
                                }
                            }
                            else
                            {
                                if (pmi.ModeKey == "hole")
                                {
                                    SelectedPrepareMode = pmi;
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            // Called back during Undercut analysis
            else if (featureDataObject0 is string)
            {
                if (PrepareModes != null)
                {
                    foreach (PrepareModeItem pmi in PrepareModes)
                    {
                        // A string object is compared with each ModeKey as it stands, so any mode
                        // can be opened by its key this way.
                        if (pmi != null && pmi.ModeKey == (featureDataObject0 as string))
                        {
                            SelectedPrepareMode = pmi;
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Read only by OnLoadedPost, to decide whether a single part with an error opens the
        /// wizard straight away.
        /// </summary>
        public bool StartWithAutomaticWizard { get; set; }

        public bool ContinueWorkflowAfterLastPrepareMode { get; set; }

        
        
        // Part handling
        public bool IsLoadPartWorkflow
        {
            get
            {
                // Reads the shared wizard step flag each time it is called; OnClose and OnCancel
                // reset it to false when they leave the screen.
                return WizardStep_PreparePartInqueue_OK.Instance.PartsLoadIntoBlank;
            }
        }

        /// <summary>
        /// Null until SetFixedParts runs; after that always a list of its own, possibly empty.
        /// </summary>
        public List<NestedPart> FixedParts { get; private set; }
        public bool HasMultipleParts
        {
            get
            {
                return (FixedParts != null && FixedParts.Count > 1);
            }
        }

        
        /// <summary>
        /// Copies the given list, so later changes to the caller's list do not reach this screen.
        /// With more than one part, the parts are nested into InitialModel and SelectedParts is
        /// left for the selection to fill. With zero or one part, SelectedParts is set directly,
        /// which builds the modes at once. In the load-part workflow every part's messages are
        /// watched, and OK starts disabled when any part already has an error; for example, [p1
        /// without errors, p2 with an error] gives IsOKAvailableExternal false.
        /// </summary>
        public void SetFixedParts(List<NestedPart> nParts)
        {
            FixedParts = (nParts != null ? new List<NestedPart>(nParts) : new List<NestedPart>(0));
            if (HasMultipleParts)
            {
                AutoNester.NestPartsInBlank(InitialModel, FixedParts, NestingLocation.Disc, true, true);
            }
            else
            {
                SelectedParts = (nParts != null ? new List<NestedPart>(nParts) : new List<NestedPart>(0));
            }

            if (IsLoadPartWorkflow)
            {
                bool foundError = false;
                if (FixedParts != null)
                {
                    foreach (NestedPart np in FixedParts)
                    {
                        if (np?.Part?.Messages != null)
                        {
                            np.Part.Messages.MessagesChanged += OnMessagesChanged;
                            // Once an error is found, the flag stops further error checks, but the
                            // loop goes on so that every part still gets the MessagesChanged
                            // handler.
                            if (!foundError && np.Part.HasErrorMessage())
                            {
                                foundError = true;
                            }
                        }
                    }
                }
                IsOKAvailableExternal = !foundError;
                NotifyPropertyChanged("IsOKAvailableExternal");
            }
            NotifyPropertyChanged("HasMultipleParts");
        }

        /// <summary>
        /// Invoked by <see cref="ObjectMessages.MessagesChanged"/> event of parts in prepare mode.
        /// <para><see cref="IsOKAvailableExternal"/> is set and its change is notified.</para>
        /// <seealso cref="ObjectMessages"/>
        /// </summary>
        /// <param name="sender"></param>
        private void OnMessagesChanged(object sender)
        {
            // Scans the sender's own messages first and, if it has no error, then asks every fixed
            // part through HasErrorMessage. For example, when p1 drops its last error while p2
            // still has one, IsOKAvailableExternal stays false.
            ObjectMessages ces = sender as ObjectMessages;
            if (ces == null)
                return;

            bool errorFound = false;
            foreach (ObjectMessageItem omi in ces)
            {
                if (omi != null && omi.Severity == MessageSeverity.Error)
                {
                    errorFound = true;
                    break;
                }
            }

            // another part in prepare mode may still carry an error
            if (!errorFound && FixedParts != null)
            {
                errorFound = FixedParts.Exists(np => np?.Part != null && np.Part.HasErrorMessage());
            }

            IsOKAvailableExternal = !errorFound;
            NotifyPropertyChanged("IsOKAvailableExternal");
        }
        /// <summary>
        /// Starts as true, so outside the load-part workflow, where SetFixedParts never updates it,
        /// the external OK condition does not block anything.
        /// </summary>
        public bool IsOKAvailableExternal { get; private set; } = true;

        
        /// <summary>
        /// Null for zero, two or more selected parts, so everything that needs one definite part is
        /// turned off when several are selected.
        /// </summary>
        public NestedPart SelectedPart
        {
            get
            {
                if (SelectedParts == null || SelectedParts.Count != 1)
                    return null;
                return SelectedParts[0];
            }
        }
        private List<NestedPart> mSelectedParts;
        /// <summary>
        /// The setter has no equality check: every assignment, even of the same list, unsubscribes
        /// from the old parts and subscribes to the new ones, rebuilds both mode lists and
        /// publishes the list to PrepareObjectGlobals. The list is stored without copying.
        /// </summary>
        public List<NestedPart> SelectedParts
        {
            get { return mSelectedParts; }
            set
            {
                // Unsubscribing from the old parts before the new list is stored keeps a part that
                // is no longer selected from reaching OnPartFieldChanged.
                if (mSelectedParts != null)
                {
                    foreach (NestedPart np in mSelectedParts)
                    {
                        if (np != null && np?.Part != null)
                        {
                            np.Part.FieldChanged -= OnPartFieldChanged;
                        }
                    }
                }
                mSelectedParts = value;
                NotifyPropertyChanged("SelectedParts");

                if (mSelectedParts != null)
                {
                    foreach (NestedPart np in mSelectedParts)
                    {
                        if (np != null && np?.Part != null)
                        {
                            np.Part.FieldChanged += OnPartFieldChanged;
                        }
                    }
                }

                // EvaluatePrepareModes reads mSelectedParts and SelectedPart, so it must run after
                // the assignment, and SetBasicPrepareModes must follow it.
                EvaluatePrepareModes();
                SetBasicPrepareModes();
                PrepareObjectGlobals.Instance.PartsToPrepare = mSelectedParts;
                NotifyPropertyChanged("SelectedPart");
                NotifyPropertyChanged("PartIcon");
                NotifyPropertyChanged("PartName");
                NotifyPropertyChanged("OperationsEnabled");
                NotifyPropertyChanged("OperationsPrepEnabled");
                NotifyPropertyChanged("WizardPrevEnabled");
                NotifyPropertyChanged("WizardNextEnabled");
                NotifyPropertyChanged("IsOKAvailable");
                NotifyPropertyChanged("IsWizardShown");
            }
        }

        /// <summary>
        /// With several fixed parts, the mode source follows the selection count. For example, with
        /// 3 fixed parts, 2 selected parts get the multiple-parts items for those two, 1 gets the
        /// single-part items, and 0 gets the multiple-parts items for an empty list. With one fixed
        /// part, GetPrepareModeItems receives SelectedPart, which is null whenever the count is not
        /// exactly 1.
        /// </summary>
        private void EvaluatePrepareModes()
        {
            if (HasMultipleParts)
            {
                int count = (mSelectedParts != null ? mSelectedParts.Count : 0);
                if (count == 0)
                {
                    PrepareModes = new ObservableCollection<PrepareModeItem>(PrepareMode.GetPrepareModeItemsMultipleParts(new List<NestedPart>(0)));
                }
                else if (count == 1)
                {
                    PrepareModes = new ObservableCollection<PrepareModeItem>(PrepareMode.GetPrepareModeItems(SelectedPart));
                }
                else
                {
                    PrepareModes = new ObservableCollection<PrepareModeItem>(PrepareMode.GetPrepareModeItemsMultipleParts(SelectedParts));
                }
            }
            else
            {
                PrepareModes = new ObservableCollection<PrepareModeItem>(PrepareMode.GetPrepareModeItems(SelectedPart));
            }
        }
        
        public void ZoomToParts(IModelView modelView)
        {
            // Each link of the chain may be null; in that case nothing is zoomed.
            modelView?.Controller?.Scene?.ZoomAllImmediate();
        }
        /// <summary>
        /// Hides everything and then shows only the selected parts. Execute_StartWizard calls it,
        /// and Execute_CancelWizard undoes it through ShowAll.
        /// </summary>
        public void ShowCurrentParts(IModelView modelView)
        {
            ModelScene3d scene = modelView?.Controller?.Scene;
            if (scene != null)
            {
                scene.HideAll();
                if (SelectedParts != null)
                {
                    foreach (NestedPart np in SelectedParts)
                        scene.Show(np, true);
                }
            }
        }
        public void ShowAll(IModelView modelView)
        {
            modelView?.Controller?.Scene?.ShowAll();
        }

        /// <summary>
        /// Ctrl+A selects all fixed parts, but only while no mode is open. DisableChanges and
        /// EnableSelectionChangedEvent are both forced to false while the selection is rebuilt and
        /// restored in finally, even if Clear or Add throws. Ctrl+A is marked handled even when no
        /// selection was made, for example while a mode is open.
        /// </summary>
        private void AppKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            bool ctrlPressed = System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl) ||
                System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl);

            if (e.Key == System.Windows.Input.Key.A && ctrlPressed)
            {
                if (SelectedPrepareMode == null && InitialSelection != null)
                {
                    bool disableChanges = InitialSelection.DisableChanges;
                    bool enableSelectionChangedEvent = InitialSelection.EnableSelectionChangedEvent;
                    try
                    {
                        InitialSelection.DisableChanges = false;
                        InitialSelection.EnableSelectionChangedEvent = false;
                        InitialSelection.Clear();
                        if (FixedParts != null)
                        {
                            foreach (NestedPart np in FixedParts)
                            {
                                if (np != null)
                                {
                                    InitialSelection.Add(np);
                                }
                            }
                        }
                    }
                    finally
                    {
                        InitialSelection.DisableChanges = disableChanges;
                        InitialSelection.EnableSelectionChangedEvent = enableSelectionChangedEvent;
                    }
                }
                e.Handled = true;
            }
        }
        
        public bool IsOKAvailable
        {
            get
            {
                // Reads the shared wizard step every time; bindings see a change only after an
                // explicit notification or a command requery.
                return WizardStep_OK.Instance.CanBeExecuted;
            }
        }

        /// <summary>
        /// Moves the wizard step manager to the OK step; no other state of this screen is changed
        /// here.
        /// </summary>
        public void OnOKClose()
        {
            // step 02: prepare uploaded part(s) - leaves load parts screen
            WizardStepManager.Instance.SetToWizardStep(WizardStep_OK.ID);
        }
        public void OnClose()
        {
            // step 02: prepare uploaded part(s) - leaves load parts screen            
            // step 04: upload/ create new part(s)
            bool partStatInQueue = (bool?)Application.Instance?.AppSettings?.GetValue("partstatinqueue") ?? true;

            // The setting "partstatinqueue" decides whether the screen returns to LoadParts or
            // CheckUp, and it counts as true when missing. In the load-into-blank workflow, the
            // fixed parts are checked against the usable height of the only check-up blank, unless
            // that blank is a single-element or prefab abutment blank. For example, with a usable
            // height of 20 and parts of 18 and 22, only the 22 part is oversized and the
            // single-part question is asked. After that, the step changes, the remaining parts are
            // put on the tray, the blank step follows if NextStepID asks for one, and the workflow
            // flag is reset.
            if (WizardStep_PreparePartInqueue_OK.Instance.PartsLoadIntoBlank)
            {
                // remember the parts from the queue before changing the workstep
                List<NestedPart> fixedParts = (FixedParts != null ? new List<NestedPart>(FixedParts) : new List<NestedPart>(0));

                // determine whether partheight > blankheight, and if the blank is not usable at all, it should be completely skipped
                DomainModel checkUpModel = ModelViewHandler.Instance?.CheckUpSceneView?.Model;
                // The height check runs only when the check-up model holds exactly one blank
                // model; with none or several, all parts go on without a check.
                if (checkUpModel != null && fixedParts != null && checkUpModel.CountBlankmodels() == 1)
                {
                    Blank checkupBlank = checkUpModel.GetBlankmodelAt(0)?.GetBlank();
                    BlankType checkupBlankType = checkupBlank?.Type;
                    BlankGeometry checkupBlankGeom = checkupBlankType?.Geom;
                    if (checkupBlankGeom != null && !checkupBlankGeom.IsSingleElementBlank && !checkupBlankGeom.IsPrefabAbutmentBlank)
                    {
                        // initialize list of parts larger than the blank
                        List<NestedPart> oversizedParts = new List<NestedPart>(fixedParts.Count);

                        foreach (NestedPart np in fixedParts)
                        {
                            // Parts are compared by RequiredHeight against the blank type's
                            // UsableHeight; a part of exactly the usable height is not oversized.
                            if (np != null && np.RequiredHeight > checkupBlankType.UsableHeight)
                            {
                                oversizedParts.Add(np);
                            }
                        }

                        if (oversizedParts.Count == 1)
                        {
                            NestedPart oversizedPart = oversizedParts[0];

                            LocString warningMessage = new LocString("...", "Part height '[pheight] mm' of '[name]' is larger than usable blank height '[bheight] mm'. Continue loading of part?");
                            warningMessage.InsertParameter("pheight", StringUtil.GetFormattedText((decimal)oversizedPart.RequiredHeight, 2));
                            warningMessage.InsertParameter("name", oversizedPart.Part.Name);
                            warningMessage.InsertParameter("bheight", StringUtil.GetFormattedText((decimal)checkupBlankType.UsableHeight, 2));
                            
                            // Declining the question for a single oversized part cancels the whole
                            // load through OnCancel, so no part at all reaches the tray.
                            if (CustomMessageBox.ShowMessageBox(warningMessage.GetString(), new object[]
                                {
                                    Globals.GetInstance().TranslatedAppName,
                                    InformationBoxButtons.YesNo,
                                    InformationBoxIcon.Question
                                }) != InformationBoxResult.Yes)
                            {
                                OnCancel();
                                return;
                            }
                        }
                        else if (oversizedParts.Count > 1)
                        {
                            StringBuilder warningMessage = new StringBuilder();
                            
                            LocString warningHead = new LocString("...", "Height of the following parts is larger than usable blank height '[bheight] mm'. Should these parts be considered for loading?");
                            warningHead.InsertParameter("bheight", StringUtil.GetFormattedText((decimal)checkupBlankType.UsableHeight, 2));
                            warningMessage.Append(warningHead.GetString());
                            
                            foreach (NestedPart np in oversizedParts)
                            {
                                warningMessage.AppendLine();
                                warningMessage.Append("● ");
                                LocString warningEntry = new LocString("...", "[name] - [pheight] mm");
                                warningEntry.InsertParameter("name", np.Part.Name);
                                warningEntry.InsertParameter("pheight", StringUtil.GetFormattedText((decimal)np.RequiredHeight, 2));
                                warningMessage.Append(warningEntry.GetString());
                            }

                            // Declining the question for several oversized parts drops only those
                            // parts from the local copy; the others still go to the tray, and
                            // FixedParts itself keeps them all.
                            if (CustomMessageBox.ShowMessageBox(warningMessage.ToString(), new object[]
                                {
                                    Globals.GetInstance().TranslatedAppName,
                                    InformationBoxButtons.YesNo,
                                    InformationBoxIcon.Question
                                }) != InformationBoxResult.Yes)
                            {
                                foreach (NestedPart np in oversizedParts)
                                {
                                    fixedParts.Remove(np);
                                }
                            }
                        }
                    }
                }
                // The wizard step is changed before the parts are added to the tray, and the blank
                // steps below can then move it on again.
                if (partStatInQueue)
                {
                    WizardStepManager.Instance.SetToWizardStep(WizardStep_LoadParts.ID);
                }
                else
                {
                    WizardStepManager.Instance.SetToWizardStep(WizardStep_CheckUp.ID);
                }
                BlankModel trayModel = ModelViewHandler.Instance?.TraySceneView?.Model;
                if (trayModel != null)
                {
                    // add the parts from the queue to the Tray
                    foreach (NestedPart np in fixedParts)
                    {
                        // Each part is added through its Part to the tray model; if the tray view
                        // has no model, no part is added and the steps still change.
                        if (np != null)
                            trayModel.AddPart(np.Part);
                    }
                }
                // Start blank loading                
                if (WizardStep_PreparePartInqueue_OK.Instance.NextStepID == WizardStep_LoadBlank.ID)
                {
                    WizardStepManager.Instance.SetToWizardStep(WizardStep_LoadBlank.ID);
                }
                // Start load parts into blank
                else if (WizardStep_PreparePartInqueue_OK.Instance.NextStepID == WizardStep_LoadPartsIntoBlank.ID)
                {
                    WizardStepManager.Instance.SetToWizardStep(WizardStep_LoadPartsIntoBlank.ID);
                }
                // Reset last, so IsLoadPartWorkflow and the checks above still saw the
                // load-into-blank workflow up to here.
                WizardStep_PreparePartInqueue_OK.Instance.SetPartsLoadIntoBlank(false);
            }
            else
            {
                if (partStatInQueue)
                {
                    WizardStepManager.Instance.SetToWizardStep(WizardStep_LoadParts.ID);
                }
                else
                {
                    WizardStepManager.Instance.SetToWizardStep(WizardStep_CheckUp.ID);
                }
            }
        }

        public void OnCancel()
        {
            // Chooses the same return step as OnClose, from the same setting and with the same
            // default of true, but adds nothing to the tray. The load-into-blank flag is cleared
            // after the step change, so the workflow does not carry over to the next visit of this
            // screen.
            bool partStatInQueue = (bool?)Application.Instance?.AppSettings?.GetValue("partstatinqueue") ?? true;

            if (partStatInQueue)
            {
                WizardStepManager.Instance.SetToWizardStep(WizardStep_LoadParts.ID);
            }
            else
            {
                WizardStepManager.Instance.SetToWizardStep(WizardStep_CheckUp.ID);
            }
            // step 03: prepare existing part(s)
            if (WizardStep_PreparePartInqueue_OK.Instance.PartsLoadIntoBlank)
            {
                WizardStep_PreparePartInqueue_OK.Instance.SetPartsLoadIntoBlank(false);
            }
        }
        
        // -- Wizard --

        private bool mIsWizardEnabled = false;
        /// <summary>
        /// Raises ModeCanBeClosed along with itself, because closing a single mode is blocked while
        /// the wizard runs.
        /// </summary>
        public bool IsWizardEnabled
        {
            get { return mIsWizardEnabled; }
            set
            {
                if (mIsWizardEnabled != value)
                {
                    mIsWizardEnabled = value;
                    NotifyPropertyChanged("IsWizardEnabled");
                    NotifyPropertyChanged("ModeCanBeClosed");
                }
            }
        }
        public RelayCommand StartWizardCommand { get; set; }
        /// <summary>
        /// The wizard flag is set before the first mode is opened, so the mode's notifications
        /// already report ModeCanBeClosed as false. With no basic modes, the mode stays null and
        /// only the wizard flag and the scene change.
        /// </summary>
        public void Execute_StartWizard()
        {
            IsWizardEnabled = true;
            SelectedPrepareMode = (PrepareModesBasic != null && PrepareModesBasic.Count > 0 ? PrepareModesBasic[0] : null);
            ShowCurrentParts(ModelViewHandler.Instance?.CurrentSceneView?.ModelView);
        }

        public RelayCommand CancelWizardCommand { get; set; }
        /// <summary>
        /// The reverse of Execute_StartWizard: clears the flag, leaves the open mode and shows all
        /// parts again.
        /// </summary>
        public void Execute_CancelWizard()
        {
            IsWizardEnabled = false;
            SelectedPrepareMode = null;
            ShowAll(ModelViewHandler.Instance?.CurrentSceneView?.ModelView);
        }

        /// <summary>
        /// Marks the info entity of the single selected part as wizard-completed, then cancels the
        /// wizard and clears the selection. With several or no parts selected, nothing is marked,
        /// but the wizard is still cancelled.
        /// </summary>
        public void CompleteWizard()
        {            
            CommandContext context = Globals.GetInstance()?.GetCommandContext();
            if (SelectedPart != null)
            {
                NestedPartPresentation npp = context?.Scene.GetPresentation(SelectedPart) as NestedPartPresentation;
                if (npp != null && npp.InfoEntity != null)
                {
                    npp.InfoEntity.WizardCompleted = true;
                }
            }
            Execute_CancelWizard();
            ObjectSelection sel = context?.Selection;
            if (sel != null)
            {
                sel.Clear();
            }
        }
        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Set once by OnClosing and never reset, so an instance cannot be closed a second time.
        /// </summary>
        private bool mClosingReceived = false;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name when no name is given. A null or
        /// empty name is dropped rather than raised, because WPF would read an empty name as a
        /// change of every property.
        /// </summary>
        void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (string.IsNullOrEmpty(propertyName))
                return;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
