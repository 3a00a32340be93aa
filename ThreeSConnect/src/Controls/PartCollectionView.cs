/*
 * Shows a list of parts in a checkable list view, grouped by their Material property, and lets the
 * user tick a part for hand-off to HyperDentCaller. The parts sit in an observable collection
 * whose change handler hooks each added part's property notifications. When a part's Checked value
 * turns true, every other checked part is cleared under a guard flag. Subscribers to
 * OnChecksChangedHandler then receive the current number of checked parts. InitializeComponent has
 * to run before InitPartCollection, because the latter binds the collection to the list view it
 * creates.
 */
using System.CodeDom;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

using Sylenix.Dental;
using Sylenix.AppBase;
using Sylenix.Utils;
using fmWPFBase.Controls.CustomControls;
using fmWPFBase.Settings;
using InfoBox;

using ThreeSConnect.DataHandling;

namespace ThreeSConnect.Controls
{
  public class PartCollectionView : UserControl
  {

    #region public methods

    #region Constructors

    /// <summary>
    /// Builds the list view first, then fills it, so the collection can be bound as the items
    /// source.
    /// </summary>
    public PartCollectionView(List<PartItem> parts)
    {
      this.InitializeComponent();
      this.InitPartCollection(parts);
    }

    #endregion // #region Constructors

    public void InitializeComponent()
    {
      this.listView = new CheckableListView();
      this.Content = this.listView;
    }

    /// <summary>
    /// With a null list, the collection already held in the field is kept, and only the handler
    /// subscription and binding are done.
    /// </summary>
    public void InitPartCollection(List<PartItem> parts)
    {
      if(parts != null)
        _PartCollection = new ObservableCollection<PartItem>();

      // Subscribing before the parts are added means every added part passes through
      // PartCollection_CollectionChanged and gets its Checked changes watched.
      PartCollection.CollectionChanged += PartCollection_CollectionChanged;
      if(parts != null)
      {
        foreach(PartItem part in parts)
        {
          PartCollection.Add(part);
        }
      }

      this.listView.ItemsSource = PartCollection;

      // Groups rows by each part's Material property value.
      this.listView.Items.GroupDescriptions.Add(new System.Windows.Data.PropertyGroupDescription("Material"));
    }

    /// <summary>
    /// Collects only non-null, checked parts; when nothing is checked, HyperDentCaller.CallHD still
    /// receives an empty list.
    /// </summary>
    public void CallHyperDent()
    {
      List<PartItem> parts = new List<PartItem>();

      if(PartCollection != null && PartCollection.Count > 0)
      {
        foreach(PartItem item in PartCollection)
        {
          if(item != null)
          {
            if(item.Checked)
              parts.Add(item);
          }
        }
      }

      HyperDentCaller.CallHD(parts);
    }

    public void InitUserActionRecordings()
    {
      // Sets a default sort by the name column before the saved list view state under the key
      // "partcollection" is applied.
      this.listView.SetSorting("col_name", System.ComponentModel.ListSortDirection.Ascending);

      UserActionRecordings.InitListViewState("partcollection", this.listView);
    }

    /// <summary>
    /// Uses the same key as InitUserActionRecordings, so the state stored here is the one restored
    /// there.
    /// </summary>
    public void ReleaseUserActionRecordings()
    {
      UserActionRecordings.ReleaseListViewState("partcollection", this.listView);
    }
    #endregion // #region public methods

    #region protected methods

    /// <summary>
    /// Keeps the PropertyChanged subscriptions in step with the collection, then reports the new
    /// checked count, so adding or removing parts also notifies listeners.
    /// </summary>
    protected void PartCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      if (e.NewItems != null)
      {
        foreach (var obj in e.NewItems)
        {
          ((PartItem)obj).PropertyChanged += PartItem_PropertyChanged;
        }
      }
      if (e.OldItems != null)
      {
        foreach (var obj in e.OldItems)
        {
          ((PartItem)obj).PropertyChanged -= PartItem_PropertyChanged;
        }
      }

      this.OnChecksChanged();
    }

    /// <summary>
    /// Enforces a single checked part. Example: A is checked and the user checks B, so A is set to
    /// false. A's own notification arrives while mSingleCheckExamineActive is true and is ignored,
    /// and listeners get one call with the count 1.
    /// </summary>
    protected void PartItem_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "Checked")
      {
        if (mSingleCheckExamineActive == false)
        {
          PartItem changedPart = sender as PartItem;
          if (changedPart != null && changedPart.Checked == true)
          {
            try
            {
              mSingleCheckExamineActive = true;

              if (PartCollection != null && PartCollection.Count > 0)
              {
                foreach (PartItem part in PartCollection)
                {
                  if (part != null &&
                    part != changedPart &&
                      part.Checked == true)
                  {
                    part.Checked = false;
                  }
                }
              }

              this.OnChecksChanged();
            }
            finally
            {
              // Reset in finally, so an exception while unchecking cannot leave the view ignoring
              // all later check changes.
              mSingleCheckExamineActive = false;
            }
          }
          else
            this.OnChecksChanged();
        }
      }
    }

    /// <summary>
    /// Counts checked parts only when someone is subscribed; the handler receives 0 for an empty
    /// collection.
    /// </summary>
    protected void OnChecksChanged()
    {
      if (OnChecksChangedHandler != null)
      {
        int checkedCounter = 0;
        if (PartCollection != null && PartCollection.Count > 0)
        {
          foreach (PartItem part in PartCollection)
          {
            if (part != null && part.Checked == true)
              ++checkedCounter;
          }
        }

        OnChecksChangedHandler(checkedCounter);
      }
    }
    #endregion // #region protected methods

    #region Events

    public delegate void OnChecksChangedEvent(int numCheckedItems);

    public event OnChecksChangedEvent OnChecksChangedHandler;

    #endregion // #region Events

    #region Members

    /// <summary>
    /// True while PartItem_PropertyChanged is clearing other parts, so the notifications it causes
    /// itself are not handled again.
    /// </summary>
    bool mSingleCheckExamineActive = false;

    internal CheckableListView listView;

    private ObservableCollection<PartItem> _PartCollection = new ObservableCollection<PartItem>();
    public ObservableCollection<PartItem> PartCollection
    {
      get
      {
        return _PartCollection;
      }
    }

    #endregion // #region Members    
  }
}
