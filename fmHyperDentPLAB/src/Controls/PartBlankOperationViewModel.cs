/*
 * Keeps two list views in step with the blank scene view reached through
 * ModelViewHandler.Instance. The not-assigned list holds the live parts of the tray model, and the
 * part-blank list holds the live parts of every blank model in the domain model, grouped by
 * GroupKey. Selection is copied both ways: each scene selection's Changed event fills a
 * selected-items collection, and the Synchronize methods push a list selection back into the scene
 * selection. Paired flags keep each direction from echoing back into the other. The constructor
 * subscribes to model and selection events, OnLoaded copies the current selections in, and
 * OnClosing detaches from the same instances.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Sylenix.Dental;
using fmHyperDentWPF.AppLogic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using fmHyperDentWPF.DataBinding;

namespace dorvaVia.Controls
{
    public class PartBlankOperationViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The instances subscribed in the constructor are kept here so OnClosing detaches from
        /// exactly those objects, even if BlankSceneView later returns different ones.
        /// </summary>
        private ObjectSelection mInitialSelection = null;
        private ObjectSelection mInitialTraySelection = null;
        private DomainModel mInitialModel = null;
        private BlankModel mInitialTrayModel = null;
        private ObservableCollection<PartBlankItem> mNotAssignedCollection = null;
        private ObservableCollection<PartBlankItem> mNotAssignedSelectedItems = null;
        /// <summary>
        /// Guard flags for the tray selection: the first is set while the tray selection is being
        /// copied into NotAssignedSelectedItems, and the second while the list selection is being
        /// written back.
        /// </summary>
        private bool mNAObjectSelectionToSelectedItemsActive = false;
        private bool mNASelectedItemsToObjectSelectionActive = false;
        private ObservableCollection<PartBlankItem> mPartBlankCollection = null;
        private ObservableCollection<PartBlankItem> mPartBlankSelectedItems = null;
        /// <summary>
        /// Same pair of guards for the main Selection and PartBlankSelectedItems.
        /// </summary>
        private bool mPBObjectSelectionToSelectedItemsActive = false;
        private bool mPBSelectedItemsToObjectSelectionActive = false;

        /// <summary>
        /// The not-assigned list is filled before any subscription. If no BlankSceneView exists
        /// yet, nothing is subscribed, and OnClosing then has nothing to detach.
        /// </summary>
        public PartBlankOperationViewModel()
        {
            UpdateNotAssignedCollection();

            ObjectSelection lInitialSelection = Selection;
            if (lInitialSelection != null)
            {
                lInitialSelection.Changed += OnSelectionChanged;
                mInitialSelection = lInitialSelection;
            }
            DomainModel lInitialModel = Model;
            if (lInitialModel != null)
            {
                lInitialModel.ObjectAdded += new Sylenix.Dental.ObjectAddedHandler(this.DomainModel_OnObjectAdded);
                lInitialModel.ObjectRemoved += new Sylenix.Dental.ObjectRemovedHandler(this.DomainModel_OnObjectRemoved);
                lInitialModel.FieldChanged += new Sylenix.Dental.FieldChangedHandler(this.DomainModel_FieldChanged);
                mInitialModel = lInitialModel;
            }

            ObjectSelection lInitialTraySelection = SelectionTray;
            if (lInitialTraySelection != null)
            {
                lInitialTraySelection.Changed += OnSelectionTrayChanged;
                mInitialTraySelection = lInitialTraySelection;
            }
            BlankModel lInitialTrayModel = ModelTray;
            if (lInitialTrayModel != null)
            {
                lInitialTrayModel.ObjectAdded += new Sylenix.Dental.ObjectAddedHandler(this.BlankModel_OnObjectAdded);
                lInitialTrayModel.ObjectRemoved += new Sylenix.Dental.ObjectRemovedHandler(this.BlankModel_OnObjectRemoved);
                lInitialTrayModel.FieldChanged += new Sylenix.Dental.FieldChangedHandler(this.BlankModel_FieldChanged);
                mInitialTrayModel = lInitialTrayModel;
            }
        }

        /// <summary>
        /// Loads the current scene selections into the lists. The tray selection is handled before
        /// the main one. If either selection is null, its handler receives null and returns without
        /// changing anything.
        /// </summary>
        public void OnLoaded()
        {
            OnSelectionTrayChanged(SelectionTray);
            OnSelectionChanged(Selection);
        }

        /// <summary>
        /// Removing a newly created delegate works because delegate equality compares target and
        /// method, so these lines match the handlers added in the constructor.
        /// </summary>
        public void OnClosing()
        {
            if (mInitialSelection != null)
            {
                mInitialSelection.Changed -= OnSelectionChanged;
            }
            if (mInitialTraySelection != null)
            {
                mInitialTraySelection.Changed -= OnSelectionTrayChanged;
            }
            if (mInitialModel != null)
            {
                mInitialModel.ObjectAdded -= new Sylenix.Dental.ObjectAddedHandler(this.DomainModel_OnObjectAdded);
                mInitialModel.ObjectRemoved -= new Sylenix.Dental.ObjectRemovedHandler(this.DomainModel_OnObjectRemoved);
                mInitialModel.FieldChanged -= new Sylenix.Dental.FieldChangedHandler(this.DomainModel_FieldChanged);
            }
            if (mInitialTrayModel != null)
            {
                mInitialTrayModel.ObjectAdded -= new Sylenix.Dental.ObjectAddedHandler(this.BlankModel_OnObjectAdded);
                mInitialTrayModel.ObjectRemoved -= new Sylenix.Dental.ObjectRemovedHandler(this.BlankModel_OnObjectRemoved);
                mInitialTrayModel.FieldChanged -= new Sylenix.Dental.FieldChangedHandler(this.BlankModel_FieldChanged);
            }
        }

        /// <summary>
        /// Read again from the singleton on every access. The result is null while no blank scene
        /// view exists, and every caller checks for that.
        /// </summary>
        public ObjectSelection Selection
        {
            get
            {
                BlankSceneView blankSceneView = ModelViewHandler.Instance.BlankSceneView;
                if (blankSceneView != null)
                    return blankSceneView.ObjectSelection;
                else
                    return null;
            }
        }

        public ObjectSelection SelectionTray
        {
            get
            {
                BlankSceneView blankSceneView = ModelViewHandler.Instance.BlankSceneView;
                if (blankSceneView != null)
                    return blankSceneView.ObjectSelectionTray;
                else
                    return null;
            }
        }

        public DomainModel Model
        {
            get
            {
                BlankSceneView blankSceneView = ModelViewHandler.Instance.BlankSceneView;
                if (blankSceneView != null)
                    return blankSceneView.Model;
                else
                    return null;
            }
        }

        public BlankModel ModelTray
        {
            get
            {
                BlankSceneView blankSceneView = ModelViewHandler.Instance.BlankSceneView;
                if (blankSceneView != null)
                    return blankSceneView.ModelTray;
                else
                    return null;
            }
        }

        /// <summary>
        /// Only non-null, non-deleted parts that have a Part are kept, and the counter advances
        /// only for kept parts. For parts [A, deleted B, C], A gets 0 and C gets 1. The collection
        /// object is replaced rather than edited, so its setter raises PropertyChanged and bindings
        /// pick up the new instance.
        /// </summary>
        public void UpdateNotAssignedCollection()
        {
            List<PartBlankItem> collection = new List<PartBlankItem>();
            if (ModelTray != null)
            {
                NestedPart[] parts = ModelTray.GetParts();
                if (parts != null && parts.Length > 0)
                {
                    uint counter = 0;
                    foreach (NestedPart part in parts)
                    {
                        if (part != null && part.Part != null && !part.IsDeleted())
                        {
                            collection.Add(new PartBlankItem(part, counter));
                            ++counter;
                        }
                    }
                }
            }

            NotAssignedCollection = new ObservableCollection<PartBlankItem>(collection);
        }

        public ObservableCollection<PartBlankItem> NotAssignedCollection
        {
            get { return mNotAssignedCollection; }
            set
            {
                mNotAssignedCollection = value;
                NotifyPropertyChanged("NotAssignedCollection");
            }
        }

        public ObservableCollection<PartBlankItem> NotAssignedSelectedItems
        {
            get { return mNotAssignedSelectedItems; }
            set
            {
                mNotAssignedSelectedItems = value;
                NotifyPropertyChanged("NotAssignedSelectedItems");
            }
        }

        /// <summary>
        /// Lets a caller tell that NotAssignedSelectedItems is currently being set from the tray
        /// selection rather than by the user.
        /// </summary>
        public bool NAObjectSelectionToSelectedItemsActive
        {
            get { return mNAObjectSelectionToSelectedItemsActive; }
        }

        /// <summary>
        /// Maps each selected object to the first not-assigned item whose Part is that same
        /// reference. Objects that are not NestedPart, or that have no matching item, are skipped.
        /// A part selected twice yields two entries.
        /// </summary>
        void OnSelectionTrayChanged(object pSender)
        {
            // Avoid SelectedItems from change SelectionTray change
            if (mNASelectedItemsToObjectSelectionActive == true)
                return;

            // OnLoaded passes SelectionTray directly, so a missing scene view arrives here as
            // null.
            if (pSender == null)
                return;

            List<object> objects = new List<object>();
            ObjectSelection lObjectSelection = SelectionTray;
            if (lObjectSelection != null)
            {
                object[] localObjects = lObjectSelection.GetObjects();
                if (localObjects != null)
                {
                    objects.AddRange(localObjects);
                }
            }

            try
            {
                // The flag is raised before the setter below fires PropertyChanged, so listeners
                // can see it during that notification. The finally block clears it even if
                // something throws.
                mNAObjectSelectionToSelectedItemsActive = true;
                ObservableCollection<PartBlankItem> tmpNASelectedItems = new ObservableCollection<PartBlankItem>();
                if (NotAssignedCollection != null && objects != null)
                {
                    foreach (object obj in objects)
                    {
                        if (obj != null)
                        {
                            NestedPart part = obj as NestedPart;
                            if (part != null)
                            {
                                foreach (PartBlankItem item in NotAssignedCollection)
                                {
                                    if (item != null && item.Part != null && item.Part == part)
                                    {
                                        tmpNASelectedItems.Add(item);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                // A new collection replaces the old one rather than editing it.
                NotAssignedSelectedItems = tmpNASelectedItems;
            }
            finally
            {
                mNAObjectSelectionToSelectedItemsActive = false;
            }
        }

        /// <summary>
        /// Writes the list selection back into the tray selection. Only items whose Part is still
        /// among ModelTray.GetParts() are added, so items left over from a stale list are dropped.
        /// A null selectedItems leaves the tray selection untouched.
        /// </summary>
        public void SynchronizeObjectSelectionTray(System.Collections.IList selectedItems)
        {
            try
            {
                mNASelectedItemsToObjectSelectionActive = true;
                if (selectedItems != null)
                {
                    ObjectSelection lObjectSelection = SelectionTray;
                    BlankModel lBlankModel = ModelTray;
                    if (lObjectSelection != null)
                    {
                        // Clear runs before change events are switched off. The flag set above
                        // makes OnSelectionTrayChanged return if this raises Changed.
                        lObjectSelection.Clear();

                        // The caller's setting is saved so it can be restored once the parts are
                        // added.
                        bool lEventValue = lObjectSelection.EnableSelectionChangedEvent;
                        lObjectSelection.EnableSelectionChangedEvent = false;
                        foreach (object obj in selectedItems)
                        {
                            if (obj != null)
                            {
                                PartBlankItem item = obj as PartBlankItem;
                                if (item == null || item.Part == null)
                                    continue;

                                bool isInTray = false;
                                if (lBlankModel != null)
                                {
                                    NestedPart[] parts = lBlankModel.GetParts();
                                    if (parts != null && parts.Length > 0)
                                    {
                                        foreach (NestedPart part in parts)
                                        {
                                            if (part != null && part == item.Part)
                                            {
                                                isInTray = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                                if (isInTray == true)
                                {
                                    lObjectSelection.Add(item.Part);
                                }
                            }
                        }
                        lObjectSelection.EnableSelectionChangedEvent = true;
                        // The saved setting is applied last, so a selection whose events were
                        // disabled before the call stays disabled afterwards.
                        lObjectSelection.EnableSelectionChangedEvent = lEventValue;
                    }
                }
            }
            finally
            {
                mNASelectedItemsToObjectSelectionActive = false;
            }
        }

        /// <summary>
        /// Any added NestedPart, BlankModel, Blank or Fixture rebuilds the not-assigned list from
        /// scratch. Other object types are ignored.
        /// </summary>
        void BlankModel_OnObjectAdded(object sender, object obj)
        {
            if (obj is NestedPart)
            {
                UpdateNotAssignedCollection();
                return;
            }

            if (obj is BlankModel)
            {
                UpdateNotAssignedCollection();
                return;

            }

            if (obj is Blank)
            {
                UpdateNotAssignedCollection();
                return;
            }

            if (obj is Fixture)
            {
                UpdateNotAssignedCollection();
                return;
            }
        }

        /// <summary>
        /// Mirrors the add handler: removing any of the same four types rebuilds the list.
        /// </summary>
        void BlankModel_OnObjectRemoved(object sender, object obj)
        {
            if (obj is NestedPart)
            {
                UpdateNotAssignedCollection();
                return;
            }

            if (obj is BlankModel)
            {
                UpdateNotAssignedCollection();
                return;

            }

            if (obj is Blank)
            {
                UpdateNotAssignedCollection();
                return;
            }

            if (obj is Fixture)
            {
                UpdateNotAssignedCollection();
                return;
            }
        }

        /// <summary>
        /// Subscribed and detached like the other handlers, but field changes in the tray model do
        /// not refresh anything.
        /// </summary>
        void BlankModel_FieldChanged(object value, string fieldName)
        {
        }

        /// <summary>
        /// Rebuilt on every read, so raising PropertyChanged for this name makes bindings read it
        /// again and get a fresh list. The counter restarts at 0 for each blank model, and i
        /// records the blank model's index. For blank model 0 with parts P and Q and an empty blank
        /// model 1, the items are (P,0,0), (Q,1,0) and (blank model 1, index 1).
        /// </summary>
        public ObservableCollection<PartBlankItem> PartBlankCollection
        {
            get
            {
                mPartBlankCollection = new ObservableCollection<PartBlankItem>();
                if (Model != null)
                {
                    for (uint i = 0; i < Model.CountBlankmodels(); ++i)
                    {
                        BlankModel blm = Model.GetBlankmodelAt(i);
                        if (blm != null)
                        {
                            bool foundParts = false;
                            NestedPart[] parts = blm.GetParts();
                            if (parts != null && parts.Length > 0)
                            {
                                uint counter = 0;
                                foreach (NestedPart part in parts)
                                {
                                    if (part != null && part.Part != null && !part.IsDeleted())
                                    {
                                        mPartBlankCollection.Add(new PartBlankItem(part, counter, i));
                                        ++counter;
                                        foundParts = true;
                                    }
                                }
                            }
                            // Holds when the part array is null or empty, or when every entry is
                            // null, deleted or has no Part. In that case one item built from the
                            // blank model itself keeps it visible in the list.
                            if (foundParts == false)
                            {
                                mPartBlankCollection.Add(new PartBlankItem(blm, i));
                            }
                        }
                    }
                }
                // The default view belongs to the collection just created, so each rebuilt
                // collection receives its own GroupKey grouping.
                CollectionViewSource.GetDefaultView(mPartBlankCollection).GroupDescriptions.Add(new PropertyGroupDescription("GroupKey"));
                return mPartBlankCollection;
            }
        }

        public ObservableCollection<PartBlankItem> PartBlankSelectedItems
        {
            get { return mPartBlankSelectedItems; }
            set
            {
                mPartBlankSelectedItems = value;
                NotifyPropertyChanged("PartBlankSelectedItems");
            }
        }

        public bool PBObjectSelectionToSelectedItemsActive
        {
            get { return mPBObjectSelectionToSelectedItemsActive; }
        }

        /// <summary>
        /// Same mapping as the tray handler, but reads the main Selection and matches against
        /// PartBlankCollection.
        /// </summary>
        void OnSelectionChanged(object pSender)
        {
            // Avoid SelectedItems from change Selection change
            if (mPBSelectedItemsToObjectSelectionActive == true)
                return;

            // Reached with null from OnLoaded when no scene view exists.
            if (pSender == null)
                return;

            List<object> objects = new List<object>();
            ObjectSelection lObjectSelection = Selection;
            if (lObjectSelection != null)
            {
                object[] localObjects = lObjectSelection.GetObjects();
                if (localObjects != null)
                {
                    objects.AddRange(localObjects);
                }
            }

            try
            {
                // Set before PartBlankSelectedItems raises PropertyChanged and cleared in finally,
                // as in the tray handler.
                mPBObjectSelectionToSelectedItemsActive = true;
                ObservableCollection<PartBlankItem> tmpPBSelectedItems = new ObservableCollection<PartBlankItem>();
                if (PartBlankCollection != null && objects != null)
                {
                    foreach (object obj in objects)
                    {
                        if (obj != null)
                        {
                            NestedPart part = obj as NestedPart;
                            if (part != null)
                            {
                                foreach (PartBlankItem item in PartBlankCollection)
                                {
                                    if (item != null && item.Part != null && item.Part == part)
                                    {
                                        tmpPBSelectedItems.Add(item);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                PartBlankSelectedItems = tmpPBSelectedItems;
            }
            finally
            {
                mPBObjectSelectionToSelectedItemsActive = false;
            }
        }

        /// <summary>
        /// Writes the part-blank list selection back into the main Selection. Items are kept only
        /// if their Part is among the domain model's own GetParts(). Clearing, saving and restoring
        /// the event setting follow the same order as SynchronizeObjectSelectionTray.
        /// </summary>
        public void SynchronizeObjectSelection(System.Collections.IList selectedItems)
        {
            try
            {
                // While this is set, OnSelectionChanged returns at once, so the Clear and Add
                // calls below cannot overwrite PartBlankSelectedItems.
                mPBSelectedItemsToObjectSelectionActive = true;
                if (selectedItems != null)
                {
                    ObjectSelection lObjectSelection = Selection;
                    DomainModel lModel = Model;
                    if (lObjectSelection != null)
                    {
                        lObjectSelection.Clear();

                        bool lEventValue = lObjectSelection.EnableSelectionChangedEvent;
                        lObjectSelection.EnableSelectionChangedEvent = false;
                        foreach (object obj in selectedItems)
                        {
                            if (obj != null)
                            {
                                PartBlankItem item = obj as PartBlankItem;
                                if (item == null || item.Part == null)
                                    continue;

                                bool isInTray = false;
                                if (lModel != null)
                                {
                                    NestedPart[] parts = lModel.GetParts();
                                    if (parts != null && parts.Length > 0)
                                    {
                                        foreach (NestedPart part in parts)
                                        {
                                            if (part != null && part == item.Part)
                                            {
                                                isInTray = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                                if (isInTray == true)
                                {
                                    lObjectSelection.Add(item.Part);
                                }
                            }
                        }
                        lObjectSelection.EnableSelectionChangedEvent = true;
                        // Restores the caller's event setting last, as in the tray version.
                        lObjectSelection.EnableSelectionChangedEvent = lEventValue;
                    }
                }
            }
            finally
            {
                mPBSelectedItemsToObjectSelectionActive = false;
            }
        }

        /// <summary>
        /// Only raises PropertyChanged. The getter's rebuild does the actual work when bindings
        /// read the property again.
        /// </summary>
        void DomainModel_OnObjectAdded(object sender, object obj)
        {
            if (obj is NestedPart)
            {
                NotifyPropertyChanged("PartBlankCollection");
                return;
            }

            if (obj is BlankModel)
            {
                NotifyPropertyChanged("PartBlankCollection");
                return;

            }

            if (obj is Blank)
            {
                NotifyPropertyChanged("PartBlankCollection");
                return;
            }

            if (obj is Fixture)
            {
                NotifyPropertyChanged("PartBlankCollection");
                return;
            }
        }

        /// <summary>
        /// Removal of the same four types triggers the same re-read.
        /// </summary>
        void DomainModel_OnObjectRemoved(object sender, object obj)
        {
            if (obj is NestedPart)
            {
                NotifyPropertyChanged("PartBlankCollection");
                return;
            }

            if (obj is BlankModel)
            {
                NotifyPropertyChanged("PartBlankCollection");
                return;

            }

            if (obj is Blank)
            {
                NotifyPropertyChanged("PartBlankCollection");
                return;
            }

            if (obj is Fixture)
            {
                NotifyPropertyChanged("PartBlankCollection");
                return;
            }
        }

        /// <summary>
        /// Among field changes, only the one named fixtureslot refreshes the part-blank list. All
        /// other fields are ignored.
        /// </summary>
        void DomainModel_FieldChanged(object value, string fieldName)
        {
            if (fieldName == "fixtureslot")
            {
                NotifyPropertyChanged("PartBlankCollection");
                return;
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no subscribers the event is null and nothing is raised.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
