/*
 * Drives a step-by-step preparation view for a part: it exposes the part's icon, name and grouped
 * messages, and walks through the part's prepare modes with previous and next steps. The part is
 * the one given to SetFixedPart or, without one, the current command-context selection. The
 * constructor hooks selection, model and command-requery events, which OnClosing unhooks.
 * Navigation runs over the Basic-category modes only; after the last one the next step wraps to
 * the first or, with ContinueWorkflowAfterLastPrepareMode set, offers a completion item. Call
 * SetFixedPart, then OnLoaded, and OnClosing at the end.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;

using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

using System.ComponentModel;

using Sylenix.Dental;
using fmWPFBase.Utilities;
using fmHyperDentWPF.DataBinding;
using fmHyperDentWPF.AppLogic;
using fmWPFApp.UserInterface;
using fmInterfaceBase.Commands;
using fmInterfaceBase.Components;
using fmWPFApp.LinkItem;


using meltaNor.Companion;
using InfoBox;

namespace meltaNor.Controls
{
    public class PrepareOperationViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The model and selection subscribed to in the constructor are kept so that OnClosing
        /// unhooks from the same instances, even if the command context holds different ones by
        /// then.
        /// </summary>
        private BlankModel mInitialModel = null;
        private ObjectSelection mInitialSelection = null;
        /// <summary>
        /// Parts whose MessagesChanged and FieldChanged events this view currently handles; rebuilt
        /// on every read of PartMessages and pruned by OnObjectRemoved.
        /// </summary>
        private List<NestedPart> mSelectedParts = null;
        private ObservableCollection<PrepareModeItem> mPrepareModes = null;
        private PrepareModeItem mSelectedPrepareMode = null;
        /// <summary>
        /// Neighbours of SelectedPrepareMode in the Basic navigation ring, recomputed by
        /// UpdatePrevious and UpdateNext whenever the selection changes.
        /// </summary>
        private PrepareModeItem mPreviousPrepareModeItem = null;
        private PrepareModeItem mNextPrepareModeItem = null;
        /// <summary>
        /// The Basic-category subset of mPrepareModes in the same order; previous and next
        /// navigation moves only through this list.
        /// </summary>
        private ObservableCollection<PrepareModeItem> mPrepareModesBasic = null;
        /// <summary>
        /// Created lazily by CheckOKMode and then reused, so reference comparisons against it stay
        /// valid.
        /// </summary>
        private PrepareModeItem mCheckOKMode = null;
        /// <summary>
        /// When true, stepping past the last Basic mode leads to CheckOKMode instead of wrapping
        /// around to the first one.
        /// </summary>
        private bool mContinueWorkflowAfterLastPrepareMode = false;

        /// <summary>
        /// Subscribes to the objects the command context holds at construction time; either may be
        /// null, and then that subscription is skipped.
        /// </summary>
        public PrepareOperationViewModel()
        {
            // Hook up to context selection changed events
            ObjectSelection tInitialSelection = Globals.GetInstance().GetCommandContext().Selection;
            if (tInitialSelection != null)
            {
                tInitialSelection.Changed += OnSelectionChanged;
                mInitialSelection = tInitialSelection;
            }

            // Hook up to object events in current model
            BlankModel tInitialModel = Globals.GetInstance().GetCommandContext().BlankModel;
            if (tInitialModel != null)
            {
                tInitialModel.ObjectAdded += OnObjectAdded;
                tInitialModel.ObjectRemoved += OnObjectRemoved;
                mInitialModel = tInitialModel;
            }

            // RequerySuggested is raised on input and focus changes; the handler uses it to
            // refresh wizard button states that depend on state outside this class.
            CommandManager.RequerySuggested += OnCommandRequerySuggested;
        }

        /// <summary>
        /// Called when the view content is loaded
        /// </summary>
        public void OnLoaded()
        {
            // Derives the Basic list from PrepareModes, which inside this class is only filled by
            // SetFixedPart or a part-type change; without a prior SetFixedPart the list is empty
            // and no mode gets selected below.
            SetBasicPrepareModes();

            NotifyPropertyChanged("SelectedPrepareMode");

            // With a fixed part the selection handler ignores events, so the part-related bindings
            // are refreshed directly here; otherwise the selection handler is reused to do the
            // same for the selected part.
            if (FixedPart != null)
            {
                NotifyPropertyChanged("PartIcon");
                NotifyPropertyChanged("PartName");
                NotifyPropertyChanged("PartMessages");
                NotifyPropertyChanged("OperationsEnabled");
                NotifyPropertyChanged("OperationsPrepEnabled");
                NotifyPropertyChanged("WizardPrevEnabled");
                NotifyPropertyChanged("WizardNextEnabled");
                NotifyPropertyChanged("IsOKAvailable");
            }
            else
            {
                OnSelectionChanged(Globals.GetInstance().GetCommandContext().Selection);
            }

            // No mode is selected yet, so UpdateNext picks the first entry of the full
            // PrepareModes list, which may be a non-Basic mode, and selecting it then recomputes
            // previous and next around it.
            UpdateNext();
            ChangeToNextPrepareMode();
        }
        /// <summary>
        /// Called when the view is closing
        /// </summary>
        public void OnClosing()
        {
            // Unhooks everything the constructor and PartMessages hooked, so the model, selection
            // and parts no longer call into this view after it closes.
            CommandManager.RequerySuggested -= OnCommandRequerySuggested;

            if (mInitialSelection != null)
            {
                mInitialSelection.Changed -= OnSelectionChanged;
            }

            if (mInitialModel != null)
            {
                mInitialModel.ObjectAdded -= OnObjectAdded;
                mInitialModel.ObjectRemoved -= OnObjectRemoved;
            }

            // release parts messages changed
            if (mSelectedParts != null && mSelectedParts.Count > 0)
            {
                foreach(NestedPart nestedPart in mSelectedParts)
                {
                    if (nestedPart == null)
                        continue;

                    if (nestedPart.Part == null)
                        continue;

                    if (nestedPart.Part.Messages != null)
                        nestedPart.Part.Messages.MessagesChanged -= OnMessagesChanged;

                    nestedPart.Part.FieldChanged -= OnPartFieldChanged;
                }
            }


            // Clearing the collections also empties any view bound to them.
            if (PrepareModesBasic != null)
            {
                PrepareModesBasic.Clear();
            }
            if (PrepareModes != null)
            {
                PrepareModes.Clear();
            }

            // Resets the shared parts-to-prepare list that SetFixedPart filled.
            fmHyperDentWPF.AppLogic.PrepareObjectGlobals.Instance.PartsToPrepare = null;

            // Only the fixed part is autosaved; a null entry, as when no part was fixed, is
            // skipped.
            List<NestedPart> modelParts = new List<NestedPart> { FixedPart };
            if (modelParts != null)
            {
                foreach (NestedPart model in modelParts)
                {
                    if (model == null) { continue; }
                    new Sylenix.Dental.PartSaver(model).DoAutosave();
                }
            }
        }

        /// <summary>
        /// Called when an object was added to the current model
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="obj">The added object</param>
        private void OnObjectAdded(object sender, object obj)
        {
        }
        /// <summary>
        /// Called when an object was removed from the current model
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="obj">The removed object</param>
        private void OnObjectRemoved(object sender, object obj)
        {
            // Only NestedPart removals matter: if the removed part is one tracked for messages,
            // its handlers are detached and it is dropped from the list.
            NestedPart thePartToForget = obj as NestedPart;
            if (thePartToForget != null)
            {
                // release parts messages changed
                if (mSelectedParts != null && mSelectedParts.Count > 0)
                {
                    foreach (NestedPart nestedPart in mSelectedParts)
                    {
                        if (nestedPart == null)
                            continue;

                        if (nestedPart.Part == null)
                            continue;

                        if (nestedPart != thePartToForget)
                            continue;

                        if (nestedPart.Part.Messages != null)
                            nestedPart.Part.Messages.MessagesChanged -= OnMessagesChanged;

                        nestedPart.Part.FieldChanged -= OnPartFieldChanged;
                        mSelectedParts.Remove(nestedPart);
                        // Leaving the loop right after Remove is required; continuing a foreach
                        // over a list that was just modified would throw.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Called when the context selection changed
        /// </summary>
        /// <param name="pSender">The sender of the event</param>
        private void OnSelectionChanged(object pSender)
        {
            // A fixed part overrides the selection, so selection changes have nothing to refresh.
            if (FixedPart != null)
                return;

            if (pSender == null)
                return;

            // Each listed property reads the selection again in its getter, so raising the
            // notifications is enough to refresh the part display and enable states.
            if (pSender is ObjectSelection)
            {
                NotifyPropertyChanged("PartIcon");
                NotifyPropertyChanged("PartName");
                NotifyPropertyChanged("PartMessages");
                NotifyPropertyChanged("OperationsEnabled");
                NotifyPropertyChanged("OperationsPrepEnabled");
                NotifyPropertyChanged("WizardPrevEnabled");
                NotifyPropertyChanged("WizardNextEnabled");
                NotifyPropertyChanged("IsOKAvailable");
            }
        }

        /// <summary>
        /// Called when the command manager suggested a query to update commands
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">The event arguments</param>
        private void OnCommandRequerySuggested(object sender, EventArgs e)
        {
            // These three depend on external wizard state, the OK step's permission and
            // executability, which nothing in this class signals, so they are re-announced on
            // every requery.
            NotifyPropertyChanged("WizardPrevEnabled");
            NotifyPropertyChanged("WizardNextEnabled");
            NotifyPropertyChanged("IsOKAvailable");
        }


        #region part name/icon + messages

        /// <summary>
        /// Gets the displayed part icon
        /// </summary>
        public ImageSource PartIcon
        {
            get
            {
                // The fixed part wins over the selection; without it the icon comes from the part
                // returned by ExactlyOneObjectSelected, and null is returned when there is no part
                // or it has no Part object.
                NestedPart tPart = FixedPart != null ? FixedPart : Globals.GetInstance().GetCommandContext().ExactlyOneObjectSelected<NestedPart>();
                if (tPart != null && tPart.Part != null)
                {
                    return ObjectImages.GetTypeImage(tPart.Part.Type);
                }
                return null;
            }
        }
        /// <summary>
        /// Gets the displayed part name
        /// </summary>
        public string PartName
        {
            get
            {
                NestedPart tPart = FixedPart != null ? FixedPart : Globals.GetInstance().GetCommandContext().ExactlyOneObjectSelected<NestedPart>();
                if (tPart != null && tPart.Part != null)
                {
                    return tPart.Part.Name;
                }
                // Fallback text shown when neither a fixed part nor a usable selected part exists.
                return MultiLanguageUtil.TranslateStringID("ModelView_Info_NoPart", "No part selected");
            }
        }
        /// <summary>
        /// Gets the displayed part messages
        /// </summary>
        public ObservableCollection<MessageItemGrouped> PartMessages
        {
            // The getter has side effects: it detaches from every part tracked by the previous
            // read, then attaches to the parts it reads now. Detaching first keeps each part
            // subscribed once; otherwise every read would add another handler and one message
            // change would raise PartMessages several times. OnMessagesChanged raises
            // PartMessages, the binding reads it again, and the cycle repeats with the current
            // parts.
            get
            {
                if (mSelectedParts != null && mSelectedParts.Count > 0)
                {
                    foreach (NestedPart nestedPart in mSelectedParts)
                    {
                        if (nestedPart == null)
                            continue;

                        if (nestedPart.Part == null)
                            continue;

                        if (nestedPart.Part.Messages != null)
                            nestedPart.Part.Messages.MessagesChanged -= OnMessagesChanged;

                        nestedPart.Part.FieldChanged -= OnPartFieldChanged;
                    }
                    mSelectedParts.Clear();
                }

                ObservableCollection<MessageItemGrouped> retMessageList = new ObservableCollection<MessageItemGrouped>();
                // A fixed part is used alone; otherwise all parts from AtLeastOneObjectSelected
                // are collected. If that returns null, an empty grouped collection is returned.
                List<NestedPart> tPartList = FixedPart == null ? Globals.GetInstance().GetCommandContext().AtLeastOneObjectSelected<NestedPart>() : new List<NestedPart>() { FixedPart };
                if (tPartList != null)
                {
                    List<MessageItem> messageList = new List<MessageItem>();
                    foreach (NestedPart singlePart in tPartList)
                    {
                        if (singlePart == null) { continue; }
                        if (singlePart.Part == null) { continue; }
                        if (singlePart.Part.Messages == null) { continue; }
                        // Null, Part-less, message-less and deleted parts contribute no messages
                        // and are not tracked, so their later changes do not refresh this list.
                        if (singlePart.IsDeleted()) { continue; }

                        // assemble objects messages
                        foreach (ObjectMessageItem itemMsg in singlePart.Part.Messages)
                        {
                            if (itemMsg == null)
                                continue;

                            // Each message carries its severity, text, the owning part's name and,
                            // when a LinkItemManager instance exists, its link items; otherwise
                            // null is passed for the links.
                            messageList.Add(new MessageItemGrouped(itemMsg.Severity, itemMsg.Message.GetString(), singlePart.Part.Name, System.Drawing.Color.Black, LinkItemManager.Instance?.GetLinkItems(itemMsg.ID, itemMsg.Message)));
                        }

                        singlePart.Part.Messages.MessagesChanged += OnMessagesChanged;
                        singlePart.Part.FieldChanged += OnPartFieldChanged;

                        if (mSelectedParts == null)
                            mSelectedParts = new List<NestedPart>();

                        mSelectedParts.Add(singlePart);
                    }

                    // copy into result list
                    foreach (MessageItem msg in messageList)
                    {
                        if (msg == null) continue;
                        // The cast holds because only MessageItemGrouped instances were added
                        // above.
                        retMessageList.Add((MessageItemGrouped)msg);
                    }
                }


                // grouping by message group
                CollectionViewSource.GetDefaultView(retMessageList).GroupDescriptions.Add(new PropertyGroupDescription("MessageGroup"));


                // A new collection is built on every read, so the MessageGroup grouping added just
                // above is set up once on that collection's default view.
                return retMessageList;
            }
        }
        /// <summary>
        /// Called when a messages of a part changed
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        private void OnMessagesChanged(object sender)
        {
            // Re-raising PartMessages makes bindings re-read the getter, which rebuilds the list
            // and re-subscribes.
            NotifyPropertyChanged("PartMessages");
        }
        /// <summary>
        /// Only a change of the part type matters: it changes the icon and the available prepare
        /// modes, so the mode list is reloaded for FixedPart and its Basic subset rebuilt from it.
        /// </summary>
        private void OnPartFieldChanged(object sender, string field)
        {
            if (field == "parttype")
            {
                NotifyPropertyChanged("PartIcon");

                PrepareModes = new ObservableCollection<PrepareModeItem>(PrepareMode.GetPrepareModeItems(FixedPart));
                // Must follow the PrepareModes assignment, because the Basic list is derived from
                // it.
                SetBasicPrepareModes();
            }
        }
        #endregion

        /// <summary>
        /// Gets a value indicating whether the part operations can be enabled
        /// </summary>
        public bool OperationsEnabled
        {
            // True with a fixed part or when ExactlyOneObjectSelected finds a NestedPart.
            get
            {
                if (FixedPart != null)
                {
                    return true;
                }
                else if (Globals.GetInstance().GetCommandContext().ExactlyOneObjectSelected<NestedPart>() != null)
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Gets a value indicating whether the part preparation operations can be enabled
        /// </summary>
        public bool OperationsPrepEnabled
        {
            // Same as OperationsEnabled, except that a single selected PrepLine also qualifies.
            get
            {
                if (FixedPart != null)
                {
                    return true;
                }
                else if (Globals.GetInstance().GetCommandContext().ExactlyOneObjectSelected<NestedPart>() != null)
                {
                    return true;
                }
                else if (Globals.GetInstance().GetCommandContext().ExactlyOneObjectSelected<PrepLine>() != null)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the prev wizard button can be enabled
        /// </summary>
        public bool WizardPrevEnabled
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Gets a value indicating whether the next wizard button can be enabled
        /// </summary>
        public bool WizardNextEnabled
        {
            get
            {

                // Needs a next item. When that item is the completion item, which UpdateNext only
                // chooses with ContinueWorkflowAfterLastPrepareMode set, the OK step must also be
                // permitted. Example: Basic modes A, B, C with C selected and continuing enabled
                // give next = CheckOKMode, so the button is enabled only while IsOkStepPermitted
                // is true.
                return NextPrepareModeItem != null && 
                    (NextPrepareModeItem != CheckOKMode || (!ContinueWorkflowAfterLastPrepareMode || Companion.WizardStep_OK.IsOkStepPermitted));
            }
        }

        /// <summary>
        /// Gets the displayed item width
        /// </summary>
        public double ItemWidth
        {
            get
            {
                return 59;
            }
        }
        /// <summary>
        /// Gets the displayed item height
        /// </summary>
        public double ItemHeight
        {
            get
            {
                return 29;
            }
        }


        #region prepare mode

        /// <summary>
        /// Gets or sets the prepare modes
        /// </summary>
        public ObservableCollection<PrepareModeItem> PrepareModes
        {
            get
            {
                return mPrepareModes;
            }
            set
            {
                // Assigning the same collection does nothing; a new one also raises the icon
                // notifications, but previous and next are not recomputed here.
                if (mPrepareModes != value)
                {
                    mPrepareModes = value;
                    NotifyPropertyChanged("PrepareModes");
                    NotifyPropertyChanged("PreviousPrepareModeIcon");
                    NotifyPropertyChanged("NextPrepareModeIcon");
                    NotifyPropertyChanged("NextPrepareModeIconNeg");
                }
            }
        }
        /// <summary>
        /// Gets or sets the currently selected prepare mode
        /// </summary>
        public PrepareModeItem SelectedPrepareMode
        {
            get
            {
                return mSelectedPrepareMode;
            }
            set
            {
                // Only a real change notifies and recomputes the neighbours, so re-selecting the
                // current mode is a no-op.
                if (mSelectedPrepareMode != value)
                {
                    mSelectedPrepareMode = value;
                    NotifyPropertyChanged("SelectedPrepareMode");
                    NotifyPropertyChanged("IsPrepareModeSelected");

                    UpdateWorkflowRelatedItems();
                }
            }
        }
        /// <summary>
        /// Gets a value indicating whether a prepare mode is selected
        /// </summary>
        public bool IsPrepareModeSelected
        {
            get
            {
                return SelectedPrepareMode != null;
            }
        }
        private void UpdateWorkflowRelatedItems()
        {
            // The neighbours are updated first so the notifications that follow make bindings read
            // the new icons, labels and enable states.
            UpdatePrevious();
            UpdateNext();
            NotifyPropertyChanged("PreviousPrepareModeIcon");
            NotifyPropertyChanged("NextPrepareModeIcon");
            NotifyPropertyChanged("NextPrepareModeIconNeg");
            NotifyPropertyChanged("PreviousPrepareModeLabel");
            NotifyPropertyChanged("NextPrepareModeLabel");
            NotifyPropertyChanged("WizardPrevEnabled");
            NotifyPropertyChanged("WizardNextEnabled");
            NotifyPropertyChanged("IsOKAvailable");
        }
        /// <summary>
        /// Finds the Basic mode before the selected one, wrapping around. A Basic selection at
        /// index k gives k-1, and index 0 wraps to the last Basic mode. A non-Basic selection takes
        /// the nearest Basic mode before it in the full list. Example: PrepareModes A, x, B, C with
        /// x non-Basic give Basic A, B, C; selecting x gives A, selecting A gives C. No selection,
        /// or one in neither list such as CheckOKMode, also gives the last Basic mode.
        /// </summary>
        private void UpdatePrevious()
        {
            if(PrepareModesBasic == null || PrepareModesBasic.Count ==0 || PrepareModes == null || PrepareModes.Count == 0)
            {
                PreviousPrepareModeItem = null;
                return;
            }

            PrepareModeItem newPrevious = null;

            try
            { 
                if(SelectedPrepareMode == null)
                {
                    newPrevious = PrepareModesBasic[PrepareModesBasic.Count - 1];
                }
                else
                {
                    int indexOfPrevious = -1;
                    int indexOfCurrent = PrepareModesBasic.IndexOf(SelectedPrepareMode);
                    if (indexOfCurrent == -1)
                    {
                        indexOfCurrent = PrepareModes.IndexOf(SelectedPrepareMode);
                        if (indexOfCurrent != -1)
                        {
                            bool bBasicFound = false;
                            PrepareModeItem backupBasic = null;
                            for (int i = indexOfCurrent - 1; i >= 0; i--)
                            {
                                PrepareModeItem item = PrepareModes[i];
                                if(item != null)
                                {
                                    if(item.Category == PrepareModeCategory.Basic)
                                    {
                                        bBasicFound = true;
                                        backupBasic = item;
                                        break;
                                    }
                                }
                            }

                            if (bBasicFound && backupBasic != null)
                            {
                                indexOfPrevious = PrepareModesBasic.IndexOf(backupBasic);
                            }
                        }
                    }
                    else
                    {
                        indexOfPrevious = indexOfCurrent - 1;
                    }

                    if (indexOfPrevious < 0)
                    {
                        newPrevious = PrepareModesBasic[PrepareModesBasic.Count - 1];
                    }
                    else
                    {
                        newPrevious = PrepareModesBasic[indexOfPrevious];
                    }
                }
            }
            catch (System.Exception ex) { CustomMessageBox.ShowMessageBox(ex.Message, Globals.GetInstance().TranslatedAppName, InformationBoxButtons.OK, InformationBoxIcon.Error); }

            // If the lookup threw, the error was shown in a message box and the previous item
            // becomes null, since newPrevious is assigned only as the last step of each branch.
            PreviousPrepareModeItem = newPrevious;
        }
        /// <summary>
        /// Mirrors UpdatePrevious going forward: index k gives k+1, and a non-Basic selection takes
        /// the nearest Basic mode after it. Running past the end, or finding no Basic mode, leads
        /// to CheckOKMode when ContinueWorkflowAfterLastPrepareMode is set, else wraps to the first
        /// Basic mode. Example: Basic A, B, C with C selected give index 3, out of range, so next
        /// is CheckOKMode or A. With CheckOKMode itself selected it is in neither list, so next
        /// stays CheckOKMode or becomes A.
        /// </summary>
        private void UpdateNext()
        {
            if (PrepareModesBasic == null || PrepareModesBasic.Count == 0)
            {
                NextPrepareModeItem = null;
                return;
            }

            PrepareModeItem newNext = null;

            try
            {
                if (SelectedPrepareMode == null)
                {
                    // With nothing selected, the first entry of the full list is used, even if it
                    // is not a Basic mode.
                    newNext = PrepareModes[0];
                }
                else
                {
                    int indexOfNext = -1;
                    int indexOfCurrent = PrepareModesBasic.IndexOf(SelectedPrepareMode);
                    if (indexOfCurrent == -1)
                    {
                        indexOfCurrent = PrepareModes.IndexOf(SelectedPrepareMode);
                        if (indexOfCurrent != -1)
                        {
                            bool bBasicFound = false;
                            PrepareModeItem backupBasic = null;
                            for (int i = indexOfCurrent + 1; i < PrepareModes.Count; i++)
                            {
                                PrepareModeItem item = PrepareModes[i];
                                if (item != null)
                                {
                                    if (item.Category == PrepareModeCategory.Basic)
                                    {
                                        bBasicFound = true;
                                        backupBasic = item;
                                        break;
                                    }
                                }
                            }

                            if (bBasicFound && backupBasic != null)
                            {
                                indexOfNext = PrepareModesBasic.IndexOf(backupBasic);
                            }
                        }
                    }
                    else
                    {
                        indexOfNext = indexOfCurrent + 1;
                    }

                    if (indexOfNext < 0 || indexOfNext >= PrepareModesBasic.Count)
                    {
                        if (ContinueWorkflowAfterLastPrepareMode)
                        {
                            newNext = CheckOKMode;
                        }
                        else
                        {
                            newNext = PrepareModesBasic[0];
                        }

                    }
                    else
                    {
                        newNext = PrepareModesBasic[indexOfNext];
                    }
                }
            }
            catch (System.Exception ex) { CustomMessageBox.ShowMessageBox(ex.Message, Globals.GetInstance().TranslatedAppName, InformationBoxButtons.OK, InformationBoxIcon.Error); }

            // Null when the lookup threw, because newNext is only assigned as the last step of
            // each branch.
            NextPrepareModeItem = newNext;
        }

        /// <summary>
        /// Gets or sets the previous prepare mode item
        /// </summary>
        public PrepareModeItem PreviousPrepareModeItem
        {
            get
            {
                return mPreviousPrepareModeItem;
            }
            set
            {
                // Only this property is notified; the icon and label properties built on it are
                // announced by UpdateWorkflowRelatedItems.
                if (mPreviousPrepareModeItem != value)
                {
                    mPreviousPrepareModeItem = value;
                    NotifyPropertyChanged("PreviousPrepareModeItem");
                }
            }
        }
        /// <summary>
        /// Gets or sets the next prepare mode item
        /// </summary>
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
        /// Gets the icon of the previous prepare mode item
        /// </summary>
        public ImageSource PreviousPrepareModeIcon
        {
            get
            {
                if (PreviousPrepareModeItem != null)
                {
                    return PreviousPrepareModeItem.Icon;
                }
                return null;
            }
        }
        /// <summary>
        /// Gets the icon of the next prepare mode item
        /// </summary>
        public ImageSource NextPrepareModeIcon
        {
            get
            {
                if (NextPrepareModeItem != null)
                {
                    return NextPrepareModeItem.Icon;
                }
                return null;
            }
        }
        /// <summary>
        /// Gets the icon of the next prepare mode item
        /// </summary>
        public ImageSource NextPrepareModeIconNeg
        {
            get
            {
                if (NextPrepareModeItem != null)
                {
                    return NextPrepareModeItem.IconNeg;
                }
                return null;
            }
        }


        /// <summary>
        /// Gets the text of the previous prepare mode item
        /// </summary>
        public string PreviousPrepareModeLabel
        {
            get
            {
                // Returns an empty string rather than null so bound text shows nothing.
                if (PreviousPrepareModeItem == null)
                {
                    return string.Empty;
                }
                return PreviousPrepareModeItem.Label;
            }
        }
        /// <summary>
        /// Gets the text of the next prepare mode item
        /// </summary>
        public string NextPrepareModeLabel
        {
            get
            {
                if (NextPrepareModeItem == null)
                {
                    return string.Empty;
                }
                return NextPrepareModeItem.Label;
            }
        }

        /// <summary>
        /// Gets or sets the basic prepare modes
        /// </summary>
        public ObservableCollection<PrepareModeItem> PrepareModesBasic
        {
            get
            {
                return mPrepareModesBasic;
            }
            set
            {
                if (mPrepareModesBasic != value)
                {
                    mPrepareModesBasic = value;
                    NotifyPropertyChanged("PrepareModesBasic");
                    NotifyPropertyChanged("PreviousPrepareModeIcon");
                    NotifyPropertyChanged("NextPrepareModeIcon");
                    NotifyPropertyChanged("NextPrepareModeIconNeg");
                }
            }
        }

        /// <summary>
        /// Filters PrepareModes to its non-null Basic items in their original order. A new
        /// collection is assigned every time, so the setter's reference check always passes and
        /// notifications are raised even when the content is unchanged. Previous and next are not
        /// recomputed here.
        /// </summary>
        private void SetBasicPrepareModes()
        {
            List<PrepareModeItem> basicItemList = new List<PrepareModeItem>();

            if(PrepareModes != null)
            {
                foreach(PrepareModeItem item in PrepareModes)
                {
                    if(item != null)
                    {
                        if(item.Category == PrepareModeCategory.Basic)
                        {
                            basicItemList.Add(item);
                        }
                    }
                }
            }

            PrepareModesBasic = new ObservableCollection<PrepareModeItem>(basicItemList);
        }

        /// <summary>
        /// A Basic-category completion item that belongs to neither mode list; created on first
        /// access and cached, so the instance UpdateNext returns and the one WizardNextEnabled
        /// compares against are the same object.
        /// </summary>
        public PrepareModeItem CheckOKMode
        {
            get
            {
                if(mCheckOKMode == null)
                {
                    mCheckOKMode = new PrepareModeItem("checkOK", MultiLanguageUtil.TranslateStringID("Compact_Wizard_Complete", "Complete wizard"), "accept_neg_64", PrepareModeCategory.Basic, false);
                }
                return mCheckOKMode;
            }
        }

        /// <summary>
        /// Changes the prepare mode to the previous one
        /// </summary>
        public void ChangeToPreviousPrepareMode()
        {
            // Goes through the SelectedPrepareMode setter, so the new neighbours are computed at
            // once; a null item clears the selection.
            SelectedPrepareMode = PreviousPrepareModeItem;
        }
        /// <summary>
        /// Changes the prepare mode to the next one
        /// </summary>
        public void ChangeToNextPrepareMode()
        {
            // Example: with Basic A, B, C and B selected, this selects C, whose next then becomes
            // CheckOKMode or A.
            SelectedPrepareMode = NextPrepareModeItem;
        }

        /// <summary>
        /// Setting this raises no notification and recomputes nothing; it takes effect on the next
        /// UpdateNext call, so set it before OnLoaded to affect the first navigation.
        /// </summary>
        public bool ContinueWorkflowAfterLastPrepareMode
        {
            get
            {
                return mContinueWorkflowAfterLastPrepareMode;
            }
            set
            {
                mContinueWorkflowAfterLastPrepareMode = value;
            }
        }

        #endregion

        #region part


        /// <summary>
        /// Selects the next part in the parts to prepare sequence
        /// </summary>
        public void SelectNextPartInSequence()
        {

        }
        /// <summary>
        /// Selects the prev part in the parts to prepare sequence
        /// </summary>
        public void SelectPrevPartInSequence()
        {

        }


        /// <summary>
        /// Gets or sets the initial fixed NestedPart
        /// </summary>
        public NestedPart FixedPart
        {
            // Assigned only through SetFixedPart; while non-null it replaces the selection as the
            // source of every part-related property.
            get;
            private set;
        }
        /// <summary>
        /// Sets the initial fixed NestedPart
        /// </summary>
        /// <param name="nPart">The initial NestedPart</param>
        public void SetFixedPart(NestedPart nPart)
        {
            // A null argument is ignored and leaves any earlier fixed part in place.
            if(nPart == null) { return; }

            FixedPart = nPart;

            // Publishes the part as the sole entry of the shared parts-to-prepare list; OnClosing
            // sets it back to null.
            fmHyperDentWPF.AppLogic.PrepareObjectGlobals.Instance.PartsToPrepare = new List<NestedPart> { FixedPart };

            HandlePartVisibility();

            // Only the full mode list is set here; its Basic subset, the part notifications and
            // the first selection come from OnLoaded, so SetFixedPart has to run first.
            PrepareModes = new ObservableCollection<PrepareModeItem>(PrepareMode.GetPrepareModeItems(FixedPart));
        }

        /// <summary>
        /// Hide all parts but our fixed one
        /// </summary>
        public void HandlePartVisibility()
        {
            // Nothing changes when the handler, model view or controller is missing, or when the
            // scene is not a ModelScene3d.
            var modelViewHandler = fmHyperDentWPF.AppLogic.ModelViewHandler.Instance;
            var modelView = modelViewHandler?.CurrentSceneView.ModelView;
            var controller = modelView?.Controller;
            var scene = controller?.Scene as ModelScene3d;

            if (scene != null)
            {
                scene.HideAll();
                scene.Show(FixedPart, true);
                scene.ZoomAll();
            }
        }

        /// <summary>
        /// Gets a value indicating whether the welcome OK option is available
        /// </summary>
        public bool IsOKAvailable
        {
            get
            {
                // Re-announced on each command requery, since nothing else in this class signals a
                // change of the OK step's executability.
                return Companion.WizardStep_OK.Instance.CanBeExecuted;
            }
        }


        /// <summary>
        /// Called when the welcome OK option was chosen
        /// </summary>
        public void OnOK()
        {
            // Hands control to the wizard step manager by switching to the OK step's ID; OnCancel
            // does the same with the Cancel step.
            Companion.WizardStepManager.Instance.SetToWizardStep(Companion.WizardStep_OK.ID);
        }

        /// <summary>
        /// Called when the welcome Cancel option was chosen
        /// </summary>
        public void OnCancel()
        {
            Companion.WizardStepManager.Instance.SetToWizardStep(Companion.WizardStep_Cancel.ID);
        }
        #endregion


        /// <summary>
        /// Helper function for notifying views that a specific property has changed
        /// </summary>
        /// <param name="propertyName"></param>
        private void NotifyPropertyChanged(string propertyName)
        {
            // Skips raising when no view is listening; the name passed must match the bound
            // property's name exactly.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
