/*
 * Builds a grouped list of part and blank entries from the domain model of the current command
 * context and keeps that list's selection in step with the model's object selection in both
 * directions. The view model exposes machine tool and fixture names and button availability, and
 * it moves the wizard between steps. The constructor subscribes to model add, remove and
 * field-change events, and only OnClosing removes them. OnLoadedFirst should run before OnLoaded,
 * because OnLoaded maps the current selection onto the collection. Two guard flags keep the two
 * selection directions from feeding back into each other. A separate comparer orders list items by
 * the fixture position of their slot.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections;
using System.Linq;
using System.Text;
using System.Windows.Data;
using System.Windows.Input;

using Sylenix.Dental;
using fmHyperDentWPF.DataBinding;
using fmInterfaceBase.Commands;
using meltaNor.Companion;
using InfoBox;

namespace meltaNor.Controls
{
    public class CheckUpOperationViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Selection and model are read from the global command context once and kept, so that
        /// OnUnloaded and OnClosing detach from these same instances even if the context later
        /// returns different ones. Model events are attached here rather than in OnLoaded, so model
        /// changes rebuild the list for the whole life of the view model until OnClosing.
        /// </summary>
        public CheckUpOperationViewModel()
        {
            ObjectSelection selection = Selection;
            if (selection != null)
            {
                mInitialSelection = selection;
            }
            DomainModel model = Model;
            if (model != null)
            {
                model.ObjectAdded += new Sylenix.Dental.ObjectAddedHandler(DomainModel_OnObjectAdded);
                model.ObjectRemoved += new Sylenix.Dental.ObjectRemovedHandler(DomainModel_OnObjectRemoved);
                model.FieldChanged += new Sylenix.Dental.FieldChangedHandler(DomainModel_FieldChanged);
                mInitialModel = model;
            }
        }

        #region init functions
        /// <summary>
        /// Builds the first list. OnSelectionChanged matches against PartBlankCollection, so while
        /// this has not run, a selection maps to an empty result.
        /// </summary>
        public void OnLoadedFirst()
        {
            UpdatePartBlankCollection();
        }
        /// <summary>
        /// Each call adds handlers again, so calls should be paired with OnUnloaded to avoid
        /// duplicate notifications.
        /// </summary>
        public void OnLoaded()
        {
            CommandManager.RequerySuggested += OnCommandManagerRequerySuggested;
            if (mInitialSelection != null)
            {
                mInitialSelection.Changed += new Sylenix.Dental.ChangedHandler(OnSelectionChanged);
            }
            // Pushes the selection that already exists into PartBlankSelectedItems. If Selection
            // is null, the handler returns at once and the previous selected items stay.
            OnSelectionChanged(Selection);
            // Runs after the selection sync so that only the freshly selected items refresh their
            // dependent properties.
            UpdatePartBlankItemProperties();
        }

        /// <summary>
        /// Removing a newly created delegate works because delegates compare equal when they have
        /// the same target and method.
        /// </summary>
        public void OnUnloaded()
        {
            CommandManager.RequerySuggested -= OnCommandManagerRequerySuggested;
            if (mInitialSelection != null)
            {
                mInitialSelection.Changed -= new Sylenix.Dental.ChangedHandler(OnSelectionChanged);
            }
        }
        /// <summary>
        /// OnUnloaded must run while mInitialSelection is still set, otherwise the selection
        /// handler could no longer be detached. After this, a later OnLoaded would not reattach the
        /// selection handler or the model handlers.
        /// </summary>
        public void OnClosing()
        {
            OnUnloaded();
            mInitialSelection = null;
            if (mInitialModel != null)
            {
                mInitialModel.ObjectAdded -= new Sylenix.Dental.ObjectAddedHandler(DomainModel_OnObjectAdded);
                mInitialModel.ObjectRemoved -= new Sylenix.Dental.ObjectRemovedHandler(DomainModel_OnObjectRemoved);
                mInitialModel.FieldChanged -= new Sylenix.Dental.FieldChangedHandler(DomainModel_FieldChanged);
            }
            mInitialModel = null;
        }

        /// <summary>
        /// When WPF's CommandManager asks for command state to be rechecked, the four availability
        /// properties are raised again so bound buttons read them fresh.
        /// </summary>
        void OnCommandManagerRequerySuggested(object sender, EventArgs e)
        {
            NotifyPropertyChanged("IsEditPartAvailable");
            NotifyPropertyChanged("IsNewPartAvailable");
            NotifyPropertyChanged("IsExistingProjectAvailable");
            NotifyPropertyChanged("IsCalcAvailable");
        }
        #endregion //init functions

        #region Data Interfaces
        /// <summary>
        /// Read fresh from the global context on each access, so it can differ from the instance
        /// captured in the constructor.
        /// </summary>
        public ObjectSelection Selection
        {
            get 
            {
                var context = Globals.GetInstance().GetCommandContext();
                if (context != null)
                    return context.Selection;
                else
                    return null;
            }
        }
        public DomainModel Model
        {
            get 
            {
                var context = Globals.GetInstance().GetCommandContext();
                if (context != null)
                    return context.Model;
                else
                    return null;
            }
        }

        /// <summary>
        /// Replacing the collection destroys every old item that the new collection does not
        /// contain by reference. For example, old {A,B,C} and new {A,C,D} destroys only B, and
        /// setting null destroys A, B and C. Items reused by UpdatePartBlankCollection therefore
        /// survive.
        /// </summary>
        public ObservableCollection<PartBlankItem> PartBlankCollection
        {
            get { return mPartBlankCollection; }
            set
            {
                // The snapshot is taken before the field is overwritten, because afterwards the
                // old items could no longer be reached.
                List<PartBlankItem> oldCollection = mPartBlankCollection != null ? mPartBlankCollection.ToList() : null;

                mPartBlankCollection = value;
                if (mPartBlankCollection != null)
                {
                    // Each newly assigned collection gets its own default view, and that view is
                    // grouped by the items' GroupKey property.
                    var view = (CollectionView)System.Windows.Data.CollectionViewSource.GetDefaultView(mPartBlankCollection);
                    PropertyGroupDescription groupDescription = new PropertyGroupDescription("GroupKey");
                    view.GroupDescriptions.Add(groupDescription);
                }

                if (oldCollection != null)
                {
                    foreach (PartBlankItem item in oldCollection)
                    {
                        if (item != null)
                        {
                            if (mPartBlankCollection == null || !mPartBlankCollection.Contains(item))
                            {
                                item.Destroy();
                            }
                        }
                    }
                }
                NotifyPropertyChanged("PartBlankCollection");
            }
        }
        /// <summary>
        /// Rebuilds the list blank by blank, using i0 as the blank index. Inside a blank, only
        /// parts that exist, are not deleted and are shown in the browser get an entry, and i1
        /// counts only those parts, so part indices have no gaps. An existing item with the same
        /// Part reference is reused and re-indexed, and other parts get new items. A blank with no
        /// listed parts gets one entry built from the blank model itself. Example: blank 0 holds P
        /// (shown), Q (deleted) and R (shown), giving P at 0,0 and R at 0,1, while blank 1 with no
        /// shown parts gives a single blank entry.
        /// </summary>
        void UpdatePartBlankCollection()
        {
            ObservableCollection<PartBlankItem> collection = new ObservableCollection<PartBlankItem>();
            if (Model != null)
            {
                //Parts in Blanks
                for (uint i0 = 0; i0 < Model.CountBlankmodels(); i0++)
                {
                    BlankModel model = Model.GetBlankmodelAt(i0);
                    if (model != null)
                    {
                        bool hasAddedItem = false;
                        NestedPart[] parts = model.GetParts();
                        if (parts != null && parts.Length > 0)
                        {
                            uint i1 = 0;
                            foreach (NestedPart part in parts)
                            {
                                if (part != null && part.Part != null && !part.IsDeleted() &&
                                    part.ShowInBrowser)
                                {
                                    bool hasMatchingItem = false;
                                    if (mPartBlankCollection != null && mPartBlankCollection.Count > 0)
                                    {
                                        //find matching item
                                        foreach (PartBlankItem item in mPartBlankCollection)
                                        {
                                            if (item != null && item.Part == part)
                                            {
                                                // Reusing the same item object keeps it out of the
                                                // Destroy pass in the PartBlankCollection setter.
                                                item.Reupdate(i0, i1);
                                                collection.Add(item);
                                                i1++;
                                                hasAddedItem = true;
                                                hasMatchingItem = true;
                                                break;
                                            }
                                        }
                                    }
                                    if (!hasMatchingItem)
                                    {
                                        PartBlankItem newItem = new PartBlankItem(part, i1, i0);
                                        collection.Add(newItem);
                                        i1++;
                                        hasAddedItem = true;
                                    }
                                }
                            }
                        }
                        // This entry is the one that OnSelectionChanged and
                        // SynchronizeObjectSelection treat as IsEmpty and map to the blank model.
                        if (!hasAddedItem)
                        {
                            collection.Add(new PartBlankItem(model, i0));
                        }
                    }
                }
            }
            // The setter groups the view and destroys old items, and any exception from that is
            // shown to the user in an error box instead of leaving the model event handler that
            // triggered the rebuild.
            try
            {
                PartBlankCollection = collection;
            }
            catch (Exception ex)
            {
                Sylenix.Utils.LocString title = new Sylenix.Utils.LocString("Msg_Title_Error", "Error");
                InfoBox.CustomMessageBox.ShowMessageBox(ex.Message, title.GetString(), InformationBoxButtons.OK, InformationBoxIcon.Error);
            }
        }

        /// <summary>
        /// Only the selected items are refreshed, and a null selection list is skipped.
        /// </summary>
        void UpdatePartBlankItemProperties()
        {
            if (PartBlankSelectedItems == null)
                return;
            foreach (PartBlankItem item in PartBlankSelectedItems)
            {
                if (item != null)
                {
                    item.UpdateDependentProperties();
                }
            }
        }

        /// <summary>
        /// The whole collection is replaced rather than changed in place, so a binding sees a new
        /// instance on each selection sync.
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

        #endregion //Data Interfaces

        #region Select Event
        /// <summary>
        /// True only while OnSelectionChanged is writing PartBlankSelectedItems, so callers can
        /// tell that the change came from the object selection and not from the list.
        /// </summary>
        public bool PBObjectSelectionToSelectedItemsActive
        {
            get
            {
                return mPBObjectSelectionToSelectedItemsActive;
            }
        }

        /// <summary>
        /// Returns at once while SynchronizeObjectSelection is writing the object selection, which
        /// breaks the loop between the two directions. Each selected NestedPart maps to the first
        /// item whose Part has the same ID. Each selected BlankModel maps to the empty entry for
        /// that same blank instance. Other object types are ignored, and the result follows the
        /// order of the selection.
        /// </summary>
        void OnSelectionChanged(Object pSender)
        {
            if (mPBSelectedItemsToObjectSelectionActive)
            {
                return;
            }
            if (pSender == null)
            {
                return;
            }
            List<Object> allSelectedItems = new List<Object>();
            ObjectSelection selection = Selection;
            if (selection != null)
            {
                Object[] selectedObjects = selection.GetObjects();
                if (selectedObjects != null)
                {
                    allSelectedItems.AddRange(selectedObjects);
                }
            }

            // The finally clears the flag even if setting PartBlankSelectedItems raises an
            // exception in a listener.
            try
            {
                mPBObjectSelectionToSelectedItemsActive = true;
                ObservableCollection<PartBlankItem> selectedItems = new ObservableCollection<PartBlankItem>();
                if (PartBlankCollection != null && allSelectedItems != null)
                {
                    foreach (Object item in allSelectedItems)
                    {
                        if (item != null)
                        {
                            NestedPart selectedPart = item as NestedPart;
                            if (selectedPart != null)
                            {
                                foreach (PartBlankItem innerItem in PartBlankCollection)
                                {
                                    if (innerItem != null && innerItem.Part != null &&
                                        innerItem.Part.ID == selectedPart.ID)
                                    {
                                        selectedItems.Add(innerItem);
                                        break;
                                    }
                                }
                            }

                            BlankModel selectedBlankModel = item as BlankModel;
                            if (selectedBlankModel != null)
                            {
                                foreach (PartBlankItem innerItem in PartBlankCollection)
                                {
                                    if (innerItem != null && innerItem.IsEmpty &&
                                        innerItem.Model == selectedBlankModel)
                                    {
                                        selectedItems.Add(innerItem);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                PartBlankSelectedItems = selectedItems;
            }
            finally
            {
                mPBObjectSelectionToSelectedItemsActive = false;
            }
        }

        /// <summary>
        /// Writes the list's selection back into the model's object selection. The guard flag is
        /// set first, so selection events raised by Clear or by the adds do not rebuild
        /// PartBlankSelectedItems. Empty entries add their blank model. Part entries are added only
        /// when a part with the same ID is still among the model's parts. A list entry that is not
        /// a PartBlankItem ends the method at that point.
        /// </summary>
        public void SynchronizeObjectSelection(IList selectedItems)
        {
            try
            {
                mPBSelectedItemsToObjectSelectionActive = true;
                if (selectedItems != null)
                {
                    ObjectSelection selection = Selection;
                    DomainModel model = Model;
                    if (selection != null)
                    {
                        selection.Clear();

                        // The caller's event setting is saved so the batch of adds can run with
                        // the event switched off.
                        bool enableSelChanged = selection.EnableSelectionChangedEvent;

                        selection.EnableSelectionChangedEvent = false;
                        foreach (Object item in selectedItems)
                        {
                            if (item != null)
                            {
                                PartBlankItem selectedItem = item as PartBlankItem;
                                if (selectedItem == null)
                                {
                                    return;
                                }

                                if (selectedItem.IsEmpty)
                                {
                                    if (selectedItem.Model != null)
                                    {
                                        selection.Add(selectedItem.Model);
                                    }
                                }
                                else
                                {
                                    // A selected entry whose part is no longer in the model is
                                    // left out of the selection.
                                    bool partInExistingBlank = false;
                                    if (model != null)
                                    {
                                        NestedPart[] modelParts = model.GetParts();
                                        if (modelParts != null && modelParts.Length > 0)
                                        {
                                            foreach (NestedPart modelPart in modelParts)
                                            {
                                                if (modelPart != null && modelPart.ID == selectedItem.Part.ID)
                                                {
                                                    partInExistingBlank = true;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    if (partInExistingBlank)
                                    {
                                        selection.Add(selectedItem.Part);
                                    }
                                }
                            }
                        }

                        // The event is switched on and then set back to the value saved before the
                        // adds.
                        selection.EnableSelectionChangedEvent = true;
                        selection.EnableSelectionChangedEvent = enableSelChanged;
                    }
                }
            }
            finally
            {
                mPBSelectedItemsToObjectSelectionActive = false;
            }
        }
        #endregion //Select Event

        #region Event
        /// <summary>
        /// Any of the four listed types rebuilds the list, and blank models and fixtures also
        /// refresh both names, since either can change what the name getters return. Other added
        /// types are ignored.
        /// </summary>
        void DomainModel_OnObjectAdded(object sender, object obj)
        {
            if (obj is NestedPart)
            {
                UpdatePartBlankCollection();
            }
            else if (obj is BlankModel)
            {
                UpdatePartBlankCollection();
                NotifyPropertyChanged("MachineToolName");
                NotifyPropertyChanged("FixtureName");
            }
            else if (obj is Blank)
            {
                UpdatePartBlankCollection();
            }
            else if (obj is Fixture)
            {
                UpdatePartBlankCollection();
                NotifyPropertyChanged("MachineToolName");
                NotifyPropertyChanged("FixtureName");
            }
        }
        /// <summary>
        /// Removals are handled the same way as additions.
        /// </summary>
        void DomainModel_OnObjectRemoved(object sender, object obj)
        {
            if (obj is NestedPart)
            {
                UpdatePartBlankCollection();
            }
            else if (obj is BlankModel)
            {
                UpdatePartBlankCollection();
                NotifyPropertyChanged("MachineToolName");
                NotifyPropertyChanged("FixtureName");
            }
            else if (obj is Blank)
            {
                UpdatePartBlankCollection();
            }
            else if (obj is Fixture)
            {
                UpdatePartBlankCollection();
                NotifyPropertyChanged("MachineToolName");
                NotifyPropertyChanged("FixtureName");
            }
        }
        /// <summary>
        /// The field names are compared exactly and with case. A machine tool change only refreshes
        /// the names, a fixture slot change also rebuilds the list, and other fields are ignored.
        /// </summary>
        void DomainModel_FieldChanged(object value, string fieldName)
        {
            if (fieldName == "machinetool")
            {
                NotifyPropertyChanged("MachineToolName");
                NotifyPropertyChanged("FixtureName");
            }
            else if (fieldName == "fixtureslot")
            {
                UpdatePartBlankCollection();
                NotifyPropertyChanged("MachineToolName");
                NotifyPropertyChanged("FixtureName");
            }
        }
        #endregion Event

        #region FrontEnd Connection
        /// <summary>
        /// The value is computed on each read. The change notifications from the model handlers
        /// make bindings read it again. With no model or no machine tool, the translated text for
        /// the ID "General_Filter_None" is returned, with "-" as the default.
        /// </summary>
        public string MachineToolName
        {
            get
            {
                DomainModel model = Model;
                if (model != null)
                {
                    Machinetool machineTool = model.GetMachinetool();
                    if (machineTool != null)
                    {
                        return machineTool.Name;
                    }
                }
                return fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("General_Filter_None", "-"); ;
            }
        }
        /// <summary>
        /// The fallback is the same as in MachineToolName when there is no model or no fixture.
        /// </summary>
        public string FixtureName
        {
            get
            {
                DomainModel model = Model;
                if (model != null)
                {
                    Fixture fixture = model.GetFixture();
                    if (fixture != null)
                    {
                        return fixture.Name;
                    }
                }
                return fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("General_Filter_None", "-"); ;
            }
        }
        /// <summary>
        /// Asks every non-null list item to re-evaluate its enabled state. Nothing in this class
        /// calls it.
        /// </summary>
        public void CheckItemsEnabled()
        {
            if (PartBlankCollection != null)
            {
                foreach (PartBlankItem item in PartBlankCollection)
                {
                    if (item != null)
                    {
                        item.CheckEnabled();
                    }
                }
            }
        }
        #endregion FrontEnd Connection

        #region Buttons
        /// <summary>
        /// Depends only on the wizard step's own state.
        /// </summary>
        public bool IsEditPartAvailable
        {
            get { return WizardStep_PrepareCollection.Instance.CanBeExecuted; }
        }
        /// <summary>
        /// Every check must pass, and it is false when there is no command handler. Because
        /// &amp;&amp; short-circuits, the command object is only created when the earlier checks
        /// succeed.
        /// </summary>
        public bool IsNewPartAvailable
        {
            get
            {
                bool isEnabled = false;
                var manager = CommandHandler.GetInstance();
                if (manager != null)
                {
                    CommandContext commandContext = Globals.GetInstance().GetCommandContext();
                    isEnabled = WizardStep_LoadParts.Instance.CanBeExecuted &&
                        meltaNor.Commands.StepCmd_PartLoad.CanBeExecuted(commandContext) &&
                        manager.CommandCanBeExecutedInContext(
                        new meltaNor.Commands.StepCmd_PartLoad(),
                        commandContext);
                }
                return isEnabled;
            }
        }
        /// <summary>
        /// Built the same way as IsNewPartAvailable, for the blank-loading step and command.
        /// </summary>
        public bool IsExistingProjectAvailable
        {
            get
            {
                bool isEnabled = false;
                var manager = CommandHandler.GetInstance();
                if (manager != null)
                {
                    CommandContext commandContext = Globals.GetInstance().GetCommandContext();
                    isEnabled = WizardStep_OpenBlank.Instance.CanBeExecuted &&
                        meltaNor.Commands.StepCmd_BlankLoad.CanBeExecuted(commandContext) &&
                        manager.CommandCanBeExecutedInContext(
                        new meltaNor.Commands.StepCmd_BlankLoad(),
                        commandContext);
                }
                return isEnabled;
            }
        }
        /// <summary>
        /// Unlike the other two command checks, no wizard step state takes part, only the command's
        /// static check and the handler's context check.
        /// </summary>
        public bool IsCalcAvailable
        {
            get
            {
                bool isEnabled = false;
                var manager = CommandHandler.GetInstance();
                if (manager != null)
                {
                    CommandContext commandContext = Globals.GetInstance().GetCommandContext();
                    isEnabled = fmHyperDentWPF.Commands.RunCalculateToolpaths.CanBeExecuted(commandContext) &&
                        manager.CommandCanBeExecutedInContext(
                        new fmHyperDentWPF.Commands.RunCalculateToolpaths(),
                        commandContext);
                }
                return isEnabled;
            }
        }
        /// <summary>
        /// The navigation methods switch the wizard step directly and do not check the matching
        /// availability property themselves.
        /// </summary>
        public void OnEditPart()
        {
            WizardStepManager.Instance.SetToWizardStep(WizardStep_PrepareCollection.ID);
        }
        public void OnNewPart()
        {
            WizardStepManager.Instance.SetToWizardStep(WizardStep_LoadParts.ID);
        }
        public void OnExistingProject()
        {
            WizardStepManager.Instance.SetToWizardStep(WizardStep_OpenBlank.ID);
        }
        /// <summary>
        /// Works only when the main window is a meltaNorWindow. The command's availability is
        /// checked again here. The window is then masked, the operation container is hidden behind
        /// a process panel, the wizard moves to the calculate step and the command runs. If the
        /// command returns false, the wizard goes back to the CheckUp step. The nested finally
        /// blocks make the container visible again and then remove the mask, even when an exception
        /// is thrown. With no command handler, the wizard stays on the calculate step.
        /// </summary>
        public void OnCalculate()
        {
            meltaNorWindow lwin = Globals.GetInstance().GetMainAppWindow() as meltaNorWindow;
            if (lwin != null)
            {
                try
                {
                    if (fmHyperDentWPF.Commands.RunCalculateToolpaths.CanBeExecuted(
                        Globals.GetInstance().GetCommandContext()))
                    {
                        lwin.ShowDeactivationMask(true);
                        System.Windows.FrameworkElement fwel = lwin.GetOperationContainer() as System.Windows.FrameworkElement;
                        fwel.Visibility = System.Windows.Visibility.Hidden;
                        try
                        {
                            // The using block disposes the process panel before the container is
                            // made visible again.
                            using (new fmWPFBase.Process.ProcessPanel(fwel))
                            {
                                WizardStepManager.Instance.SetToWizardStep(WizardStep_Calculate.ID);
                                if (CommandHandler.GetInstance() != null)
                                {
                                    //if command cannot be executed, switch back to CheckUp
                                    if(!CommandHandler.GetInstance().CommandExe(new fmHyperDentWPF.Commands.RunCalculateToolpaths()))
                                    {
                                        WizardStepManager.Instance.SetToWizardStep(WizardStep_CheckUp.ID);
                                    }
                                }
                            }
                        }
                        finally
                        {
                            fwel.Visibility = System.Windows.Visibility.Visible;
                        }
                    }
                }
                finally
                {
                    lwin.ShowDeactivationMask(false);
                }
            }
        }
        #endregion Buttons

        /// <summary>
        /// The handler is read twice, so a listener removed between the null check and the call
        /// would be called with null.
        /// </summary>
        void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #region fields
        /// <summary>
        /// This is the selection the Changed handler is attached to and detached from. It is null
        /// after OnClosing.
        /// </summary>
        private ObjectSelection mInitialSelection = null;
        /// <summary>
        /// This model carries the add, remove and field handlers from the constructor until
        /// OnClosing.
        /// </summary>
        private DomainModel mInitialModel = null;
        private ObservableCollection<PartBlankItem> mPartBlankCollection = null;
        private ObservableCollection<PartBlankItem> mPartBlankSelectedItems = null;
        /// <summary>
        /// This flag is set while selection flows from the object selection into
        /// PartBlankSelectedItems.
        /// </summary>
        private Boolean mPBObjectSelectionToSelectedItemsActive = false;
        /// <summary>
        /// This flag is set while selection flows from the list into the object selection.
        /// OnSelectionChanged ignores events while it is set.
        /// </summary>
        private Boolean mPBSelectedItemsToObjectSelectionActive = false;
        #endregion
    }
    /// <summary>
    /// Orders list items first by the fixture position of their slot and then by their index inside
    /// the blank. While comparing, it also marks items whose position is the highest one.
    /// </summary>
    public class PartItemSortComparer : IComparer
    {
        public PartItemSortComparer(FixtureType fixType)
        {
            InitFixtureDependencies(fixType);
        }

        /// <summary>
        /// Nulls sort first, and reference-equal arguments are equal. Arguments that are not
        /// PartBlankItem cause an InvalidCastException. A slot index past the position table gets
        /// position 0. Example: positions [3,1,2] give slot 0 position 3 and slot 1 position 1, so
        /// the slot 1 item comes first. With equal positions, a smaller PartInBlankIdx comes first.
        /// </summary>
        public int Compare(object x, object y)
        {
            if (x == null && y == null)
            {
                return 0;
            }
            else if (x == null && y != null)
            {
                return -1;
            }
            if (x != null && y == null)
            {
                return 1;
            }
            if (x == y)
            {
                return 0;
            }
            PartBlankItem item0 = (PartBlankItem)x;
            PartBlankItem item1 = (PartBlankItem)y;
            if (item0 == null && item1 == null)
            {
                return 0;
            }
            else if (item0 == null && item1 != null)
            {
                return -1;
            }
            if (item0 != null && item1 == null)
            {
                return 1;
            }
            int pos0 = item0.SlotIdx < mPosOrder.Count ? mPosOrder[(int)item0.SlotIdx] : 0;
            int pos1 = item1.SlotIdx < mPosOrder.Count ? mPosOrder[(int)item1.SlotIdx] : 0;

            // IsLastSlot is only ever set to true here and never cleared, so it reflects the items
            // seen during sorting.
            if (pos0 == mMaxPos)
                item0.IsLastSlot = true;
            if (pos1 == mMaxPos)
                item1.IsLastSlot = true;
            if (pos0 == pos1)
            {
                if (item0.PartInBlankIdx == item1.PartInBlankIdx)
                {
                    return 0; //same place
                }
                if (item0.PartInBlankIdx <= item1.PartInBlankIdx)
                {
                    return -1; //item0 should preceed item1
                }
                else
                {
                    return 1; //item0 should succeed item1
                }
            }
            else
            {
                if (pos0 <= pos1)
                {
                    return -1; //item0 should preceed item1
                }
                else
                {
                    return 1; //item0 should succeed item1
                }
            }
        }
        /// <summary>
        /// With view info, the rows are flattened in order into the position table. For example,
        /// rows [[2,1],[4,3]] give [2,1,4,3], so slot 2 has position 4, which is also the maximum.
        /// Without view info, slot i gets position i+1. A null fixture type leaves the table empty,
        /// so every item gets position 0, which equals mMaxPos, and every compared item is marked
        /// as the last slot.
        /// </summary>
        void InitFixtureDependencies(Sylenix.Dental.FixtureType fixtureType)
        {
            if (fixtureType == null)
            {
                return;
            }
            fmHyperDentWPF.AppLogic.FixtureTypeViewInfo vi = fmHyperDentWPF.AppLogic.FixtureTypeViewInfo.GetFromFixtureType(fixtureType);
            int nMaxCols = 0;
            if (vi != null)
            {
                nMaxCols = 0;
                if (vi.Rows != null)
                {
                    foreach (List<int> l in vi.Rows)
                    {
                        if (l != null)
                        {
                            nMaxCols = Math.Max(nMaxCols, l.Count);
                            foreach (int col in l)
                            {
                                mPosOrder.Add(col);
                            }
                        }
                    }
                }
            }
            else
            {
                for (uint ui1 = 0; ui1 < fixtureType.NrOfSlots; ui1++)
                {
                    mPosOrder.Add((int)ui1 + 1);
                }
            }
            foreach (int pos in mPosOrder)
            {
                mMaxPos = Math.Max(mMaxPos, pos);
            }
        }
        /// <summary>
        /// This is the highest value in mPosOrder, or 0 when the table is empty.
        /// </summary>
        private int mMaxPos = 0;
        /// <summary>
        /// This table maps a slot index to its position in the order, and the comparer looks up
        /// positions in it.
        /// </summary>
        private List<int> mPosOrder = new List<int>();
    }
}
