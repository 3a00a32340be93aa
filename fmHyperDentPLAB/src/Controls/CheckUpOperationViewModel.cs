/*
 * Keeps a grouped list of part and blank items in step with the domain model and the shared object
 * selection, and builds the list of check messages shown before a toolpath calculation. The
 * constructor takes the selection and model from the current command context and hooks the model's
 * add, remove and field-change events. OnLoadedFirst builds the item list, OnLoaded hooks command
 * requery, selection and app-settings events, OnUnloaded removes those, and OnClosing also unhooks
 * the model. Selection flows both ways, object selection to PartBlankSelectedItems and back
 * through SynchronizeObjectSelection, with one guard flag per direction so neither feeds back into
 * the other. Several getters cache their result in nullable fields that event handlers reset to
 * force a new read.
 */
using Sylenix.AppBase;
using Sylenix.Dental;
using Sylenix.Utils;
using dorvaVia.Companion;
using dorvaVia.Commands;
using fmHyperDentWPF;
using fmHyperDentWPF.AppLogic;
using fmHyperDentWPF.Commands;
using fmHyperDentWPF.DataBinding;
using fmInterfaceBase.Commands;
using fmInterfaceBase.Components;
using fmWPFApp;
using fmWPFApp.Commands;
using fmWPFApp.LinkItem;
using fmWPFBase.Utilities;
using InfoBox;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace dorvaVia.Controls
{
  public class CheckUpOperationViewModel : INotifyPropertyChanged
  {
    #region constructor
    /// <summary>
    /// Keeps the selection and model found at construction so that exactly these instances are
    /// unsubscribed later, even if the command context hands out other ones by then. With no
    /// command context nothing is hooked, and OnClosing then has nothing to detach.
    /// </summary>
    public CheckUpOperationViewModel()
    {
      ObjectSelection sel = Selection;
      if (sel != null)
        mInitialSelection = sel;
      var domainModel = Model;
      if (domainModel != null)
      {
        domainModel.ObjectAdded += DomainModel_OnObjectAdded;
        domainModel.ObjectRemoved += DomainModel_OnObjectRemoved;
        domainModel.FieldChanged += DomainModel_FieldChanged;
        mInitialModel = domainModel;
      }
    }
    #endregion //constructor

    #region public operations
    /// <summary>
    /// Only builds the item list. OnLoaded does not rebuild it, so the list comes from here or from
    /// the model event handlers.
    /// </summary>
    public void OnLoadedFirst()
    {
      UpdatePartBlankCollection();
    }

    /// <summary>
    /// Order matters: OnSelectionChanged fills PartBlankSelectedItems from the current selection
    /// before UpdatePartBlankItemProperties walks those items. When Selection is null,
    /// OnSelectionChanged returns at once and the selected items stay as they were. HasCalculation
    /// is raised only here.
    /// </summary>
    public void OnLoaded()
    {
      CommandManager.RequerySuggested += OnCommandManagerRequerySuggested;
      if (mInitialSelection != null)
        mInitialSelection.Changed += OnSelectionChanged;
      OnSelectionChanged(Selection);
      UpdatePartBlankItemProperties();
      AppGlobals appSettings = Sylenix.AppBase.Application.Instance?.AppSettings;
      if (appSettings != null)
        appSettings.FieldChanged += OnFieldChanged;
      NotifyPropertyChanged("HasCalculation");
    }
    /// <summary>
    /// Removes exactly the handlers OnLoaded added. The model handlers from the constructor stay
    /// attached until OnClosing.
    /// </summary>
    public void OnUnloaded()
    {
      CommandManager.RequerySuggested -= OnCommandManagerRequerySuggested;
      if (mInitialSelection != null)
        mInitialSelection.Changed -= OnSelectionChanged;
      AppGlobals appSettings = Sylenix.AppBase.Application.Instance?.AppSettings;
      if (appSettings != null)
        appSettings.FieldChanged -= OnFieldChanged;
    }

    /// <summary>
    /// OnUnloaded must run while mInitialSelection is still set, otherwise its Changed handler
    /// could not be removed. Only after that are the references dropped.
    /// </summary>
    public void OnClosing()
    {
      OnUnloaded();
      mInitialSelection = null;
      if (mInitialModel != null)
      {
        mInitialModel.ObjectAdded -= DomainModel_OnObjectAdded;
        mInitialModel.ObjectRemoved -= DomainModel_OnObjectRemoved;
        mInitialModel.FieldChanged -= DomainModel_FieldChanged;
      }
      mInitialModel = null;
    }
    #endregion //public operations

    #region private operations
    /// <summary>
    /// Each requery re-raises the command availability properties. It also clears the
    /// IsCalcAvailable cache so the next read recomputes it; this is the only place that cache is
    /// cleared.
    /// </summary>
    private void OnCommandManagerRequerySuggested(object sender, EventArgs e)
    {
      NotifyPropertyChanged("IsEditPartAvailable");
      NotifyPropertyChanged("IsNewPartAvailable");
      NotifyPropertyChanged("IsExistingProjectAvailable");
      mIsCalcAvailable = null;
      NotifyPropertyChanged("IsCalcAvailable");
    }


    #endregion //private operations

    #region public properties
    /// <summary>
    /// Read through the command context on every access, and null when there is no context; Model
    /// below works the same way.
    /// </summary>
    public ObjectSelection Selection
    {
      get
      {
        CommandContext ctx = Globals.GetInstance().GetCommandContext();
        if (ctx != null)
          return ctx.Selection;
        return null;
      }
    }

    public DomainModel Model
    {
      get
      {
        CommandContext ctx = Globals.GetInstance().GetCommandContext();
        if (ctx != null)
          return ctx.Model;
        return null;
      }
    }

    /// <summary>
    /// The setter snapshots the old items, installs grouping by "GroupKey" on the new collection's
    /// default view, then destroys old items that the new collection no longer holds. Example: old
    /// {A, B}, new {A, C} leaves A alive and calls B.Destroy(). Setting null destroys every old
    /// item.
    /// </summary>
    public ObservableCollection<PartBlankItem> PartBlankCollection
    {
      get
      {
        return mPartBlankCollection;
      }
      set
      {
        // The snapshot is needed because the field is overwritten on the next line.
        List<PartBlankItem> tempPartBlankItems = mPartBlankCollection != null ? mPartBlankCollection.ToList() : null;
        mPartBlankCollection = value;
        if (mPartBlankCollection != null)
        {
          //combine in groups
          CollectionView view = (CollectionView)CollectionViewSource.GetDefaultView(mPartBlankCollection);
          PropertyGroupDescription groupDescription = new PropertyGroupDescription("GroupKey");
          view.GroupDescriptions.Clear();
          view.GroupDescriptions.Add(groupDescription);
        }
        //unregister events, unselect
        if (tempPartBlankItems != null)
        {
          foreach (var tempItem in tempPartBlankItems)
          {
            if (tempItem != null && (mPartBlankCollection == null || !mPartBlankCollection.Contains(tempItem)))
              tempItem.Destroy();
          }
        }
        NotifyPropertyChanged("PartBlankCollection");
      }
    }

    /// <summary>
    /// Builds a fresh collection, for each blank model index i in turn. Each nested part that has a
    /// Part, is not deleted and is shown in the browser gets one item. An existing item for the
    /// same NestedPart is reused via Reupdate, which also keeps the setter from destroying it.
    /// partIndex counts only included parts: with parts p0 (deleted), p1 and p2, p1 gets index 0
    /// and p2 gets 1. A blank model with no qualifying part gets a single item built from the blank
    /// model itself.
    /// </summary>
    private void UpdatePartBlankCollection()
    {
      ObservableCollection<PartBlankItem> pbCollection = new ObservableCollection<PartBlankItem>();
      var domainModel = Model;
      if (domainModel != null)
      {
        for (uint i = 0; i < domainModel.CountBlankmodels(); ++i)
        {
          BlankModel blankModel = domainModel.GetBlankmodelAt(i);
          if (blankModel != null)
          {
            bool created = false;
            NestedPart[] parts = blankModel.GetParts();
            if (parts != null && parts.Length > 0)
            {
              uint partIndex = 0;
              foreach (NestedPart nPart in parts)
              {
                if (nPart != null && nPart.Part != null && !nPart.IsDeleted() && nPart.ShowInBrowser)
                {
                  bool existing = false;
                  if (mPartBlankCollection != null && mPartBlankCollection.Count > 0)
                  {
                    foreach (PartBlankItem partBlankItem in mPartBlankCollection)
                    {
                      if (partBlankItem != null && partBlankItem.Part == nPart)
                      {
                        var prepareObjects = PrepareObjectGlobals.Instance.LastPartsToPrepare;
                        if (prepareObjects != null)
                        {
                          foreach (NestedPart safePart in prepareObjects)
                          {
                            if (safePart != null && !safePart.IsDeleted() && safePart.Part != null && !safePart.Part.IsDeleted() && safePart.Part == nPart.Part)
                            {
                              break;
                            }
                          }
                        }
                        // Reused items get the new blank index and position, since both can shift
                        // after parts are added or removed.
                        partBlankItem.Reupdate(i, partIndex);
                        pbCollection.Add(partBlankItem);
                        partIndex++;
                        created = true;
                        existing = true;
                        break;
                      }
                    }
                  }
                  if (!existing)
                  {
                    pbCollection.Add(new PartBlankItem(nPart, partIndex, i));
                    partIndex++;
                    created = true;
                  }
                }
              }
            }
            // created stays false when no part qualified, so the blank model still appears in the
            // list. The selection code matches blank models only against items whose IsEmpty is
            // true.
            if (!created)
              pbCollection.Add(new PartBlankItem(blankModel, i));
          }
        }
      }
      // Assigning through the property runs grouping and the destroy pass. Any exception there is
      // shown in an error message box, so it does not propagate out of this method, including into
      // the model event handlers that call it.
      try
      {
        PartBlankCollection = pbCollection;
      }
      catch (Exception error)
      {
        LocString title = new LocString("Msg_Title_Error", "Error");
        CustomMessageBox.ShowMessageBox(error.Message, title.GetString(), InformationBoxButtons.OK, InformationBoxIcon.Error);
      }
    }

    /// <summary>
    /// Only the selected items are refreshed; does nothing when there is no selection list.
    /// </summary>
    private void UpdatePartBlankItemProperties()
    {
      if (PartBlankSelectedItems == null)
        return;
      foreach (PartBlankItem item in PartBlankSelectedItems)
        item?.UpdateDependentProperties();
    }

    /// <summary>
    /// The setter has no equality check and raises PropertyChanged on every assignment.
    /// </summary>
    public ObservableCollection<PartBlankItem> PartBlankSelectedItems
    {
      get
      {
        return mPartBlankSelectedItems;
      }
      set
      {
        mPartBlankSelectedItems = value;
        NotifyPropertyChanged("PartBlankSelectedItems");
      }
    }

    /// <summary>
    /// True only while OnSelectionChanged rebuilds PartBlankSelectedItems, which includes the
    /// PropertyChanged raised by that assignment.
    /// </summary>
    public bool PBObjectSelectionToSelectedItemsActive { get; private set; }
    /// <summary>
    /// Maps the current object selection onto list items: a NestedPart matches the first item whose
    /// Part has the same ID, a BlankModel matches the first empty item holding that same model
    /// instance. Other object types are ignored. The method reads Selection again rather than
    /// pSender, which is only checked for null. It returns at once while SynchronizeObjectSelection
    /// is writing the selection, which breaks the feedback loop.
    /// </summary>
    private void OnSelectionChanged(object pSender)
    {
      if (mPBSelectedItemsToObjectSelectionActive)
        return;
      if( pSender == null)
        return;
      // The selection's objects are copied into a local list before matching against the items.
      List<object> selectedObjects = new List<object>();
      var selection = Selection;
      if (selection != null)
      {
        var selObjects = selection.GetObjects();
        if (selObjects != null)
          selectedObjects.AddRange(selObjects);
      }
      try
      {
        PBObjectSelectionToSelectedItemsActive = true;
        ObservableCollection<PartBlankItem> newPartBlankSelectedItems = new ObservableCollection<PartBlankItem>();
        if (PartBlankCollection != null && selectedObjects != null)
        {
          foreach (var obj in selectedObjects)
          {
            if (obj != null)
            {
              NestedPart partToFind = obj as NestedPart;
              if (partToFind != null)
              {
                foreach (PartBlankItem pbItem in PartBlankCollection)
                {
                  if (pbItem != null && pbItem.Part != null && pbItem.Part.ID == partToFind.ID)
                  {
                    newPartBlankSelectedItems.Add(pbItem);
                    break;
                  }
                }
              }
              BlankModel blankMdlToFind = obj as BlankModel;
              if (blankMdlToFind != null)
              {
                foreach (PartBlankItem pbItem in PartBlankCollection)
                {
                  if (pbItem != null && pbItem.IsEmpty && pbItem.Model == blankMdlToFind)
                  {
                    newPartBlankSelectedItems.Add(pbItem);
                    break;
                  }
                }
              }
            }
          }
        }
        PartBlankSelectedItems = newPartBlankSelectedItems;
      }
      finally
      {
        PBObjectSelectionToSelectedItemsActive = false;
      }
    }

    /// <summary>
    /// Replaces the object selection with the model objects behind the given list items. Empty
    /// items contribute their blank model, and part items contribute their Part only if a part with
    /// the same ID is still in the domain model. The guard flag makes OnSelectionChanged ignore the
    /// resulting change events, and finally resets it even on early return. A null list leaves the
    /// selection untouched.
    /// </summary>
    public void SynchronizeObjectSelection(IList selectedItems)
    {
      try
      {
        mPBSelectedItemsToObjectSelectionActive = true;
        if (selectedItems != null)
        {
          ObjectSelection selection = Selection;
          DomainModel domainModel = Model;
          if (selection != null)
          {
            // Clear runs before change events are switched off, so an event can still fire here;
            // the guard flag already covers it.
            selection.Clear();
            bool selChg = selection.EnableSelectionChangedEvent;
            selection.EnableSelectionChangedEvent = false;
            foreach (object item in selectedItems)
            {
              if (item != null)
              {
                PartBlankItem partBlankItem = item as PartBlankItem;
                // A non-null element that is not a PartBlankItem ends the whole method; objects
                // added before it stay selected.
                if (partBlankItem == null)
                  return;
                if (partBlankItem.IsEmpty)
                {
                  if (partBlankItem.Model != null)
                    selection.Add(partBlankItem.Model);
                }
                else
                {
                  bool itemFound = false;
                  if (domainModel != null)
                  {
                    NestedPart[] dmParts = domainModel.GetParts();
                    if (dmParts != null && dmParts.Length > 0)
                    {
                      foreach (NestedPart part in dmParts)
                      {
                        if (part != null && part.ID == partBlankItem.Part.ID)
                        {
                          itemFound = true;
                          break;
                        }
                      }
                    }
                  }
                  if (itemFound)
                    selection.Add(partBlankItem.Part);
                }

              }
            }
            selection.EnableSelectionChangedEvent = true;
            selection.EnableSelectionChangedEvent = selChg;
          }
        }
      }
      finally
      {
        mPBSelectedItemsToObjectSelectionActive = false;
      }
    }

    /// <summary>
    /// Adding a part, blank model, blank or fixture triggers a full rebuild of the list; any other
    /// type is ignored. Removal below follows the same rule.
    /// </summary>
    private void DomainModel_OnObjectAdded(object sender, object obj)
    {
      if( obj is NestedPart)
      {
        UpdatePartBlankCollection();
        return;
      }
      if (obj is BlankModel)
      {
        UpdatePartBlankCollection();
        return;
      }
      if (obj is Blank)
      {
        UpdatePartBlankCollection();
        return;
      }
      if (obj is Fixture)
      {
        UpdatePartBlankCollection();
        return;
      }
    }

    private void DomainModel_OnObjectRemoved(object sender, object obj)
    {
      if (obj is NestedPart)
      {
        UpdatePartBlankCollection();
        return;
      }
      if (obj is BlankModel)
      {
        UpdatePartBlankCollection();
        return;
      }
      if (obj is Blank)
      {
        UpdatePartBlankCollection();
        return;
      }
      if (obj is Fixture)
      {
        UpdatePartBlankCollection();
        return;
      }
    }
    /// <summary>
    /// Only the exact, case-sensitive field name "fixtureslot" triggers a rebuild.
    /// </summary>
    private void DomainModel_FieldChanged(object sender, string fieldName)
    {
      if (fieldName == "fixtureslot")
        UpdatePartBlankCollection();
    }



    /// <summary>
    /// Built lazily and cached until OnMessagesUpdate clears the cache. With no command context it
    /// returns null and caches nothing. Messages come in this order: environment errors (forced
    /// single part, calculation running, machine, fixture, blank), then the info messages about no
    /// part or no uncalculated part, then per-part messages ordered errors, infos, successes.
    /// Per-part messages of any other severity are not included.
    /// </summary>
    public ObservableCollection<MessageItemGroupedByParts> RunCalculateMessages
    {
      get
      {
        if (mRunCalculateMessages != null)
          return mRunCalculateMessages;
        Globals global = Globals.GetInstance();
        CommandContext cmdCtx = global?.GetCommandContext();
        if (cmdCtx == null)
          return null;
        ObservableCollection<MessageItemGroupedByParts> newMessages = new ObservableCollection<MessageItemGroupedByParts>();
        var app = Sylenix.AppBase.Application.Instance;
        // The setting is read as a boxed bool, and a missing value means single-part calculation
        // is not forced.
        object forceSinglePartCalculation = app?.AppSettings.GetValue("forceSinglePartCalculation");
        if (forceSinglePartCalculation != null && (bool)forceSinglePartCalculation)
        {
          List<NestedPart> safeParts = null;
          List<NestedPart> sameFixParts = RunCalculateToolpaths.GetCalcParts(cmdCtx, out safeParts);
          // The error appears only when more than one part shares the fixture while single-part
          // calculation is forced.
          if (sameFixParts != null && sameFixParts.Count > 1)
          {
            var messageItem = new MessageItemGroupedByParts(MessageSeverity.MESSAGE_SEVERITY_ERROR, MultiLanguageUtil.TranslateStringID("Msg_ForcedSinglePartCalc", "Single part calculation is forced."),
              MultiLanguageUtil.TranslateStringID("Menu_Settings_General", "General"),
              Color.Black, LinkItemManager.Instance?.GetLinkItems(MessageTypes.Environment_SinglePartCalculationForced));
            newMessages.Add(messageItem);
          }
        }
        // global cannot be null here, because a null global gives a null cmdCtx and the getter has
        // already returned.
        if (!global.allowMultipleCalculations && RunCalculateToolpaths.IsCalculating())
        {
          var messageItem = new MessageItemGroupedByParts(MessageSeverity.MESSAGE_SEVERITY_ERROR, MultiLanguageUtil.TranslateStringID("Msg_AlreadyRunningCalc", "A calculation is already running."),
            MultiLanguageUtil.TranslateStringID("Menu_Settings_General", "General"),
            Color.Black, LinkItemManager.Instance?.GetLinkItems(MessageTypes.Environment_CalculationAlreadyRunning));
          newMessages.Add(messageItem);
        }
        if (!cmdCtx.Machine_IsSelected())
        {
          var messageItem = new MessageItemGroupedByParts(MessageSeverity.MESSAGE_SEVERITY_ERROR, MultiLanguageUtil.TranslateStringID("Msg_NotAvailableMachine", "Machine is not available."),
              MultiLanguageUtil.TranslateStringID("General_Environment", "Environment"),
              Color.Black, LinkItemManager.Instance?.GetLinkItems(MessageTypes.Environment_MachineNotSet));
          newMessages.Add(messageItem);
        }
        if (!cmdCtx.Fixture_IsSelected())
        {
          var messageItem = new MessageItemGroupedByParts(MessageSeverity.MESSAGE_SEVERITY_ERROR, MultiLanguageUtil.TranslateStringID("Msg_NotAvailableFixture", "Fixture is not available."),
              MultiLanguageUtil.TranslateStringID("General_Environment", "Environment"),
              Color.Black, LinkItemManager.Instance?.GetLinkItems(MessageTypes.Environment_FixtureNotSet));
          newMessages.Add(messageItem);
        }
        if (!cmdCtx.Blank_IsSelected())
        {
          var messageItem = new MessageItemGroupedByParts(MessageSeverity.MESSAGE_SEVERITY_ERROR, MultiLanguageUtil.TranslateStringID("Msg_NotAvailableBlank", "Blank is not available."),
              MultiLanguageUtil.TranslateStringID("General_Environment", "Environment"),
              Color.Black, LinkItemManager.Instance?.GetLinkItems(MessageTypes.Environment_BlankNotSet));
          newMessages.Add(messageItem);
        }
        List<NestedPart> checkParts = null;
        // In PartsSameFix mode the parts to check are the same-fixture parts plus the safe parts,
        // with the list sized to their combined count. In every other mode they are the selected
        // nested parts.
        RunCalculateToolpaths.PartsToCalcMode calcPartsMode = RunCalculateToolpaths.PartsToCalc(cmdCtx);
        if (calcPartsMode == RunCalculateToolpaths.PartsToCalcMode.PartsSameFix)
        {
          List<NestedPart> sameFixParts, safeParts;
          sameFixParts = RunCalculateToolpaths.GetCalcParts(cmdCtx, out safeParts);
          int capacity = 0;
          if (sameFixParts != null)
            capacity += sameFixParts.Count;
          if (safeParts != null)
            capacity += safeParts.Count;
          checkParts = new List<NestedPart>(capacity);
          if (sameFixParts != null)
            checkParts.AddRange(sameFixParts);
          if (safeParts != null)
            checkParts.AddRange(safeParts);
        }
        else
          checkParts = cmdCtx.AtLeastOneObjectSelected<NestedPart>();
        if (checkParts != null)
        {
          // The "no part selected" info is added only in SelectedParts mode with an empty list.
          if(calcPartsMode == RunCalculateToolpaths.PartsToCalcMode.SelectedParts && checkParts.Count == 0)
          {
            var messageItem = new MessageItemGroupedByParts(MessageSeverity.MESSAGE_SEVERITY_INFO, MultiLanguageUtil.TranslateStringID("ModelView_Info_NoPart", "No part selected"),
                                         MultiLanguageUtil.TranslateStringID("General_Environment", "Environment"),
                                         Color.Black, LinkItemManager.Instance?.GetLinkItems(MessageTypes.Environment_NoPartSelected));
            newMessages.Add(messageItem);
          }
          int uncalculatedPartsCount = 0;
          List<MessageItem> partsMessages = new List<MessageItem>();
          foreach (NestedPart part in checkParts)
          {
            // A part counts as uncalculated only if it is not deleted, has no toolpaths and is not
            // system-locked. Only such parts contribute their messages and the user-locked notice.
            // Example: three checked parts that all have toolpaths give a count of 0, which adds
            // the "at least one uncalculated part" info below.
            if (part != null && !part.IsDeleted() && !part.GetToolPathsExist() && !part.GetSystemLocked())
            {
              uncalculatedPartsCount++;
              if (part.Messages != null)
              {
                foreach (ObjectMessageItem mg in part.Messages)
                {
                  if (mg != null)
                  {
                    MessageItem messageItem = new MessageItemGroupedByParts(mg.Severity, mg.Message.GetString(),
                      part.Part.Name,
                      Color.Black, LinkItemManager.Instance?.GetLinkItems(mg.ID, mg.Message), cmdCtx,
                      calcPartsMode == RunCalculateToolpaths.PartsToCalcMode.PartsSameFix ? part : null);
                    partsMessages.Add(messageItem);
                  }
                }
              }
              if (part.GetUserLocked())
              {
                var messageItem = new MessageItemGroupedByParts(MessageSeverity.MESSAGE_SEVERITY_INFO, MultiLanguageUtil.TranslateStringID("Command_General_Locked", "Part is locked - please unlock."),
                    part.Part.Name,
                     Color.Black, LinkItemManager.Instance?.GetLinkItems(MessageTypes.Environment_PartLocked), cmdCtx,
                     calcPartsMode == RunCalculateToolpaths.PartsToCalcMode.PartsSameFix ? part : null);
                partsMessages.Add(messageItem);
              }
            }
          }
          if (checkParts.Count > 0 && uncalculatedPartsCount == 0)
          {
            var messageItem = new MessageItemGroupedByParts(MessageSeverity.MESSAGE_SEVERITY_INFO, MultiLanguageUtil.TranslateStringID("ModelView_Info_NoPartUncalculated", "At least one uncalculated part should be selected"),
              MultiLanguageUtil.TranslateStringID("General_Environment", "Environment"),
              Color.Black, LinkItemManager.Instance?.GetLinkItems(MessageTypes.Environment_NoUncalculatedPartSelected));
            newMessages.Add(messageItem);
          }

          // Each element is cast to MessageItemGroupedByParts by the foreach, which holds because
          // every element added to partsMessages is created as that type.
          foreach (MessageItemGroupedByParts mg in partsMessages)
          {
            if (mg != null && mg.ItemSeverity == MessageSeverity.MESSAGE_SEVERITY_ERROR)
              newMessages.Add(mg);
          }
          foreach (MessageItemGroupedByParts mg in partsMessages)
          {
            if (mg != null && mg.ItemSeverity == MessageSeverity.MESSAGE_SEVERITY_INFO)
              newMessages.Add(mg);
          }
          foreach (MessageItemGroupedByParts mg in partsMessages)
          {
            if (mg != null && mg.ItemSeverity == MessageSeverity.MESSAGE_SEVERITY_SUCCESS)
              newMessages.Add(mg);
          }
        }
        // Grouping by "MessageGroup" is set on the default view before the collection is cached
        // and returned.
        CollectionView colView = (CollectionView)CollectionViewSource.GetDefaultView(newMessages);
        colView.GroupDescriptions.Clear();
        colView.GroupDescriptions.Add(new PropertyGroupDescription("MessageGroup"));
        mRunCalculateMessages = newMessages;
        return mRunCalculateMessages;
      }
    }

    /// <summary>
    /// Dropping the cache makes the next read of RunCalculateMessages, prompted by this
    /// notification, build the messages again.
    /// </summary>
    public void OnMessagesUpdate()
    {
      mRunCalculateMessages = null;
      NotifyPropertyChanged("RunCalculateMessages");
    }

    /// <summary>
    /// Reading RunCalculateMessages may build the list first. Messages are grouped by ItemID, and
    /// each group is written as its ID line followed by one bulleted line per message text. Groups
    /// with an empty ID are left out, and the clipboard receives whatever text results.
    /// </summary>
    public void OnCopyToClipboard()
    {
      StringBuilder sb = new StringBuilder();
      if (RunCalculateMessages != null)
      {
        Dictionary<string, List<MessageItemGroupedByParts>> messagesGroupedByID = new Dictionary<string, List<MessageItemGroupedByParts>>();
        foreach (var message in RunCalculateMessages)
        {
          if (message != null)
          {
            if (messagesGroupedByID.TryGetValue(message.ItemID, out List<MessageItemGroupedByParts> grMessages))
              grMessages.Add(message);
            else
            {
              grMessages = new List<MessageItemGroupedByParts>();
              grMessages.Add(message);
              messagesGroupedByID.Add(message.ItemID, grMessages);
            }
          }
        }
        foreach (string messageID in messagesGroupedByID.Keys)
        {
          if (!String.IsNullOrEmpty(messageID) && messagesGroupedByID.TryGetValue(messageID, out List<MessageItemGroupedByParts> messages))
          {
            sb.AppendLine(messageID);
            if (messages != null)
            {
              foreach (MessageItemGroupedByParts message in messages)
              {
                if (message != null)
                {
                  sb.Append("\u25CF ");
                  sb.AppendLine(message.ItemText);
                }
              }
            }
          }
        }
      }
      Clipboard.SetText(sb.ToString());
    }

    /// <summary>
    /// Asks each non-null item to recheck its enabled state.
    /// </summary>
    public void CheckItemsEnabled()
    {
      if (PartBlankCollection != null)
      {
        foreach (PartBlankItem pb in PartBlankCollection)
        {
          if (pb != null)
            pb.CheckEnabled();
        }
      }
    }

    #region commands properties
    public bool IsEditPartAvailable
    {
      get
      {
        return WizardStep_PreparePartNested.Instance.CanBeExecuted;
      }
    }

    /// <summary>
    /// All three checks must pass. The &amp;&amp; short-circuits, so the StepCmd_PartLoad instance
    /// is only created once the first two succeed. IsExistingProjectAvailable below follows the
    /// same pattern for loading a blank.
    /// </summary>
    public bool IsNewPartAvailable
    {
      get
      {
        bool result = false;
        CommandHandler cmdHandle = CommandHandler.GetInstance();
        if (cmdHandle != null)
        {
          CommandContext ctx = Globals.GetInstance().GetCommandContext();
          result = WizardStep_LoadParts.Instance.CanBeExecuted && StepCmd_PartLoad.CanBeExecuted(ctx) &&
          cmdHandle.CommandCanBeExecutedInContext(new StepCmd_PartLoad(), ctx);
        }
        return result;
      }
    }

    public bool IsExistingProjectAvailable
    {
      get
      {
        bool result = false;
        CommandHandler cmdHandle = CommandHandler.GetInstance();
        if (cmdHandle != null)
        {
          CommandContext ctx = Globals.GetInstance().GetCommandContext();
          result = WizardStep_OpenBlank.Instance.CanBeExecuted && StepCmd_BlankLoad.CanBeExecuted(ctx) &&
          cmdHandle.CommandCanBeExecutedInContext(new StepCmd_BlankLoad(null), ctx);
        }
        return result;
      }
    }

    /// <summary>
    /// The result is cached in mIsCalcAvailable and recomputed only after
    /// OnCommandManagerRequerySuggested clears it. It is false when there is no command handler.
    /// </summary>
    public bool IsCalcAvailable
    {
      get
      {
        if (mIsCalcAvailable == null)
        {
          bool result = false;
          CommandHandler cmdHandle = CommandHandler.GetInstance();
          if (cmdHandle != null)
          {
            CommandContext ctx = Globals.GetInstance()?.GetCommandContext();
            result = RunCalculateToolpaths.CanBeExecuted(ctx) &&
            cmdHandle.CommandCanBeExecutedInContext(new RunCalculateToolpaths(), ctx);
          }
          mIsCalcAvailable = result;
        }
        return mIsCalcAvailable.Value;
      }
    }

    /// <summary>
    /// Cached from app settings and reset by OnFieldChanged; it defaults to true when the setting
    /// is absent.
    /// </summary>
    public bool UseMessageHighlighting
    {
      get
      {
        if( mUseMessageHighlighting == null)
        {
          object val = Sylenix.AppBase.Application.Instance?.AppSettings.GetValue("useMessageHighlighting");
          mUseMessageHighlighting = val != null ? (bool)val : true;
        }
        return mUseMessageHighlighting.Value;
      }
    }

    public bool AdditionalFunctions
    {
      get { return mAdditionalFunctions; }
      // PropertyChanged and the change hook run only when the value actually changes.
      set
      {
        if (mAdditionalFunctions != value)
        {
          mAdditionalFunctions = value;
          NotifyPropertyChanged("AdditionalFunctions");
          OnAdditionalFunctionsChanged(mAdditionalFunctions);
        }
      }
    }

    private void OnAdditionalFunctionsChanged(bool additionalFunctions)
    {

    }

    /// <summary>
    /// Cached from the "partBrowserShown" setting, defaulting to true, and reset by OnFieldChanged.
    /// </summary>
    public bool IsPartBrowserShown
    {
      get
      {
        if (mIsPartBrowserShown == null)
        {
          object val = Sylenix.AppBase.Application.Instance?.AppSettings.GetValue("partBrowserShown");
          mIsPartBrowserShown = val != null ? (bool)val : true;
        }
        return mIsPartBrowserShown.Value;
      }
    }

    public bool IsPartBrowserExpanded
    {
      get
      {
        // Reports false whenever the browser is hidden, but keeps the stored flag, so showing the
        // browser again restores the earlier expanded state.
        return IsPartBrowserShown && mIsPartBrowserExpanded;
      }
      set
      {
        mIsPartBrowserExpanded = value;
        NotifyPropertyChanged("IsPartBrowserExpanded");
      }
    }

    public double PartBrowserHeight
    {
      get { return mPartBrowserHeight; }
      set
      {
        // Starts at -1.0 and raises PropertyChanged only on a real change.
        if (mPartBrowserHeight != value)
        {
          mPartBrowserHeight = value;
          NotifyPropertyChanged("PartBrowserHeight");
        }
      }
    }

    public double BrowserContentSplitterSize
    {
      // Reads the touch setting on every access without caching: 20.0 when touch manipulation is
      // enabled, otherwise 5.0.
      get
      {
        if (AppGlobals.Instance() != null)
        {
          object result = AppGlobals.Instance().GetValue("enableTouchManipulation");
          if (result != null && (bool)result)
            return 20.0;
        }
        return 5.0;
      }
    }
    #endregion //commands properties

    public void OnLoadPart()
    {
      WizardStepManager.Instance.SetToWizardStep(WizardStep_LoadParts.ID);
    }

    /// <summary>
    /// OnCalculate jumps to the CheckUp_OK step, while OnCalculateInfo below jumps to the Calculate
    /// step.
    /// </summary>
    public void OnCalculate()
    {
      WizardStepManager.Instance.SetToWizardStep(WizardStep_CheckUp_OK.ID);
    }

    public void OnCalculateInfo()
    {
      WizardStepManager.Instance.SetToWizardStep(WizardStep_Calculate.ID);
    }

    public void OnEnvMachineFixture()
    {
      WizardStepManager.Instance.SetToWizardStep(WizardStep_EnvMachineFixture.ID);
    }

    public bool HasCalculation
    {
      // False when there is no calculation handler.
      get { return CalculationHandler.Instance?.HasCalculation ?? false; }
    }

    #endregion //public properties
    #region public events
    public event PropertyChangedEventHandler PropertyChanged;
    #endregion //public events

    #region private events
    /// <summary>
    /// Both sides are lower-cased, so the setting names match case-insensitively, and a null or
    /// empty name matches nothing. Each branch resets its cache before notifying so bindings read a
    /// fresh value. IsCalcAvailable is re-raised, but its cache is not reset here.
    /// </summary>
    private void OnFieldChanged(object sender, string name)
    {
      name = (!string.IsNullOrEmpty(name)) ? name.ToLower() : string.Empty;
      if(name == "useMessageHighlighting".ToLower())
      {
        mUseMessageHighlighting = null;
        NotifyPropertyChanged("UseMessageHighlighting");
        NotifyPropertyChanged("IsCalcAvailable");
        return;
      }
      if (name == "partBrowserShown".ToLower())
      {
        mIsPartBrowserShown = null;
        NotifyPropertyChanged("IsPartBrowserShown");
        NotifyPropertyChanged("IsPartBrowserExpanded");
        return;
      }
    }

    private void NotifyPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }
    #endregion //private events

    #region private fields
    /// <summary>
    /// These are the instances hooked in the constructor and OnLoaded, kept so they can be unhooked
    /// later.
    /// </summary>
    private ObjectSelection mInitialSelection = null;
    private DomainModel mInitialModel = null;
    private ObservableCollection<PartBlankItem> mPartBlankCollection = null;
    private ObservableCollection<PartBlankItem> mPartBlankSelectedItems = null;
    /// <summary>
    /// True only while SynchronizeObjectSelection writes the object selection.
    /// </summary>
    private bool mPBSelectedItemsToObjectSelectionActive = false;
    private ObservableCollection<MessageItemGroupedByParts> mRunCalculateMessages = null;
    /// <summary>
    /// The nullable caches use null to mean "not yet read"; their getters fill them.
    /// </summary>
    private bool? mIsCalcAvailable = null;
    private bool? mUseMessageHighlighting = null;
    private bool mAdditionalFunctions = false;
    private bool? mIsPartBrowserShown = null;
    private bool mIsPartBrowserExpanded = false;
    private double mPartBrowserHeight = -1.0;
    #endregion //private fields
  }
}
