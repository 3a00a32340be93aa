/*
 * Lists the part blanks of the check-up operation, keeps the list's selection and the view model's
 * selection in step in both directions, and sorts the list by the current fixture type. The first
 * Loaded event applies styles, templates and grouping, sets up sorting and subscribes to the
 * command context model's field changes; later loads and unloads only forward to the view model.
 * Sorting is redone when the model's fixture field or the view model's part blank collection
 * changes. The view model's PBObjectSelectionToSelectedItemsActive flag chooses which direction a
 * selection change flows, so the two sync paths do not trigger each other.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using Sylenix.Dental;


using fmHyperDentWPF.AppLogic;
using fmHyperDentWPF.DataBinding;
using System.ComponentModel;


namespace meltaNor.Controls
{
  /// <summary>
  /// Interaction logic for CheckUPOperationControl.xaml
  /// </summary>
  public partial class CheckUpOperationControl : UserControl, fmWPFBase.Interfaces.IDestroyable
  {

    //
    //------------------------------ Construction
    //

    public CheckUpOperationControl()
    {
      InitializeComponent();

      DataContext = new CheckUpOperationViewModel();

      // View model property changes drive both selection sync and re-sorting; see
      // OnPropertyChanged.
      ViewModel.PropertyChanged += OnPropertyChanged;

      this.Loaded += OnLoadedFirst;
      this.Loaded += OnLoaded;
      this.Unloaded += OnUnloaded;
      partBlankLV.SelectionChanged += OnPartBlankSelectionChanged;

    }

    private void OnLoadedFirst(object sender, RoutedEventArgs e)
    {

      // Detaching itself makes the one-time setup below run only on the first load, while OnLoaded
      // keeps running on every load.
      this.Loaded -= OnLoadedFirst;

      partBlankLV.Style = Globals.GetInstance().GetResource("ListBoxListTemplate") as Style;
      partBlankLV.ItemTemplate = FindResource("CheckUpPartBlankViewGroup_Details") as DataTemplate;

      partBlankLV.ItemContainerStyle = FindResource("CheckUpListBoxItemStyle") as Style;

      //
      // Ensures correct partblank grouping and ordering    
      //
      partBlankLV.GroupStyle.Add(partBlankLV.FindResource("ListBoxGroupStyle_Details") as GroupStyle);
      // Sorting is set up once grouping is in place, then layout is updated so the list reflects
      // it before the view model's first-load hook runs.
      InitFixtureDependencies();
      partBlankLV.UpdateLayout();


      if (ViewModel != null)
      {
        ViewModel.OnLoadedFirst();
      }

      // The command context or its model may be absent; the fixture subscription is then skipped,
      // and Destroy checks mModel before detaching.
      mModel = Globals.GetInstance() != null && Globals.GetInstance().GetCommandContext() != null ? Globals.GetInstance().GetCommandContext().Model : null;
      if (mModel != null)
      {
        mModel.FieldChanged += OnModelFieldChanged;
      }
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      if (ViewModel != null)
      {
        ViewModel.OnLoaded();
      }
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
      if (ViewModel != null)
      {
        ViewModel.OnUnloaded();
      }
    }

    //
    //------------------------------ Overrides
    //

    public void Unload()
    {
      Destroy();
    }

    //
    //------------------------------ Attributes
    //

    public CheckUpOperationViewModel ViewModel
    {
      get => (DataContext as CheckUpOperationViewModel);
    }

    //
    //------------------------------ Handler
    //

    private void OnModelFieldChanged(Object val, string id)
    {
      // Only the fixture field matters here, because the sort comparer is built from the fixture
      // type.
      if (id == "fixture")
      {
        InitFixtureDependencies();
      }
    }

    private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "PartBlankSelectedItems")
      {
        SynchronizeSelectedItems();
      }
      else if (e.PropertyName == "PartBlankCollection")
      {
        InitFixtureDependencies();
      }
    }


    // Update Selection on List items in the list

    public void SynchronizeSelectedItems()
    {
      // Runs only while the view model flags a push from its selection to the list; otherwise the
      // list is the source and is left as it is.
      if (!ViewModel.PBObjectSelectionToSelectedItemsActive) return;

      if (partBlankLV == null) return;

      // Clearing first makes the list mirror the view model exactly instead of keeping earlier
      // selections.
      if (MultiSelectionAllowed)
      {
        partBlankLV.SelectedItems.Clear();
      }
      else
      {
        partBlankLV.SelectedItem = null;
      }

      // For each wanted item the first matching list entry is selected and the inner search stops.
      // Entries match by Part reference; when both Parts are null they match by Model instead, and
      // a Model mismatch moves on. Example: two items with null Part but different Model objects
      // are told apart, and a null-Part item never matches one that has a Part.
      foreach (PartBlankItem newItem in ViewModel.PartBlankSelectedItems)
      {
        if (newItem != null)
        {
          foreach (Object obj in partBlankLV.Items)
          {
            if (obj != null)
            {
              PartBlankItem item = obj as PartBlankItem;
              if (item != null)
              {
                if (newItem.Part == null && item.Part == null)
                {
                  // Distinguish between fixturePart and nestPart
                  // this case we habe already compared the parts and both parts are null
                  if (newItem.Model != item.Model) continue;

                  if (MultiSelectionAllowed)
                  {
                    partBlankLV.SelectedItems.Add(obj);
                    break;
                  }
                  else
                  {
                    partBlankLV.SelectedItem = obj;
                    break;
                  }
                } 
                
                if (newItem.Part == item.Part)
                {
                  if (MultiSelectionAllowed)
                  {
                    partBlankLV.SelectedItems.Add(obj);
                    break;
                  }
                  else
                  {
                    partBlankLV.SelectedItem = obj;
                    break;
                  }
                }
              }
            }
          } // foreach
        }
      } // foreach
    }

    // Called only by partBlankLV-selection event
    private void OnPartBlankSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // While the view model's push flag is set, list changes are not reported back, so a push
      // does not echo into the view model.
      if (ViewModel.PBObjectSelectionToSelectedItemsActive) return;

      if (MultiSelectionAllowed)
      {
        ViewModel.SynchronizeObjectSelection(partBlankLV.SelectedItems);
      }
      else
      {
        // A single selection is wrapped in a one-element list, which holds null when nothing is
        // selected.
        ViewModel.SynchronizeObjectSelection(new List<Object> { partBlankLV.SelectedItem });
      }
    }

    private void OnEditPartClick(object sender, RoutedEventArgs e)
    {
      if (ViewModel != null)
      {
        ViewModel.OnEditPart();
      }
    }

    private void OnNewPartClick(object sender, RoutedEventArgs e)
    {
      if (ViewModel != null)
      {
        ViewModel.OnNewPart();
      }
    }

    private void OnExistingProjectClick(object sender, RoutedEventArgs e)
    {
      if (ViewModel != null)
      {
        ViewModel.OnExistingProject();
      }
    }

    private void OnCalculateClick(object sender, RoutedEventArgs e)
    {
      if (ViewModel != null)
      {
        ViewModel.OnCalculate();
      }
    }

    public bool MultiSelectionAllowed
    {
      get => true;
    }

    private void InitFixtureDependencies()
    {
      if (ViewModel == null) return;

      // When no ListCollectionView is available yet, the method retries on the next LayoutUpdated,
      // with the handler removing itself first; this repeats until a view exists.
      ListCollectionView lcvLeft = CollectionViewSource.GetDefaultView(ViewModel.PartBlankCollection) as ListCollectionView;
      if (lcvLeft == null)
      {
        EventHandler doWhenReadyMethod = null;
        doWhenReadyMethod = (ds, de) =>
        {
          this.LayoutUpdated -= doWhenReadyMethod;
          this.InitFixtureDependencies();
        };
        this.LayoutUpdated += doWhenReadyMethod;
        return;
      }

      // Any missing link yields a null fixture type, which is still passed to the comparer;
      // Refresh then re-applies the sort.
      DomainModel model = ViewModel?.Model;
      Fixture fix = model?.GetFixture();
      FixtureType fixType = fix?.Type;
      lcvLeft.CustomSort = new PartItemSortComparer(fixType);
      lcvLeft.Refresh();
    }

    //
    //------------------------------ Destroy Interface
    //

    public void Destroy()
    {

      // Detaches from the model, the view model and the list so the control no longer reacts after
      // teardown, and lets the view model close.
      this.Loaded -= OnLoaded;

      if (mModel != null)
      {
        mModel.FieldChanged -= OnModelFieldChanged;
      }
      

      
      if (ViewModel != null)
      {
        ViewModel.PropertyChanged -= OnPropertyChanged;

        ViewModel.OnClosing();
      }

      if (partBlankLV != null)
      {
        partBlankLV.SelectionChanged -= OnPartBlankSelectionChanged;
      }
    }

    //
    //------------------------------ Members
    //

    DomainModel mModel = null;
  }
}
