/*
 * Hosts a connector companion control, loaded from XAML by the user interface builder, inside the
 * operation grid and starts it in connector-setting mode on first load, next to a grouped list of
 * messages for the selected parts. The view model listens to the command context's selection and,
 * on each change, raises property changes for the selected part's icon, name, property dictionary,
 * messages and whether operations are enabled. Each of those getters reads the current selection
 * afresh. PartMessages also rebuilds its subscriptions to the parts it lists and keeps them in
 * mSelectedParts, so the next read or OnClosing can detach them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;

using Sylenix.Dental;


using fmHyperDentWPF.DataBinding;
using fmWPFBase;
using fmWPFBase.Utilities;
using fmHyperDentWPF.Controls;
using fmHyperDentWPF.AppLogic;
using fmWPFApp.Controls;

namespace meltaNor.Controls
{
  /// <summary>
  /// Interaction logic for ConnectorOperationControl.xaml
  /// </summary>
  public partial class ConnectorOperationControl : UserControl, fmWPFBase.Interfaces.IDestroyable
  {

    //
    //------------------------------ Construction
    //

    public ConnectorOperationControl()
    {
      InitializeComponent();

      // LoadControl may return null; the companion is then not added, and later steps check
      // mConnectorControl before using it.
      mConnectorControl = fmWPFApp.UserInterface.UserInterfaceBuilder.GetInstance().LoadControl("ConnectorCompanionControl.xaml");
      if (mConnectorControl != null)
      {
        operationGrid.Children.Add(mConnectorControl);
      }

      DataContext = new ConnectorOperationViewModel();
      this.ViewModel.PropertyChanged += OnPropertyChanged;
      this.Loaded += OnLoaded;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {

      // Detaching on the first run makes the styling and mode start below happen only once.
      this.Loaded -= OnLoaded;


      partMessagesLV.Style = Globals.GetInstance().GetResource("ListViewListTemplate") as Style;
      partMessagesLV.View = FindResource("ListViewGridView_Details") as GridView;
      partMessagesLV.ItemContainerStyle = FindResource("ListViewItemListContainerTemplatePartMessages") as Style;
      partMessagesLV.GroupStyle.Add(partMessagesLV.FindResource("ListViewGroupStyle_Details") as GroupStyle);


      if (mConnectorControl != null)
      {
        // Only a ConnectorControl gets its modes set: automatic, manual and traverse are made
        // visible, no mode is marked first active, and it is started in StartSetConnector mode.
        ConnectorControl connectorControl = mConnectorControl as ConnectorControl;
        if (connectorControl != null)
        {
          connectorControl.ViewModel.AutomaticVisible = true;
          connectorControl.ViewModel.ManualVisible = true;
          connectorControl.ViewModel.TraverseVisible = true;
          connectorControl.ViewModel.FirstActiveMode = string.Empty;

          SceneView currentSceneView = ModelViewHandler.Instance.CurrentSceneView;
          // The current scene view's command context is preferred; without a scene view the global
          // command context is used.
          fmInterfaceBase.Commands.CommandContext cmdContext = currentSceneView != null ? currentSceneView.CommandContext : Globals.GetInstance().GetCommandContext();
          connectorControl.OnStartMode(cmdContext, "StartSetConnector", null);
        }
      }

      // Runs after the start call, so the mode bar ends with an empty active key.
      SetNoMode();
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


    public ConnectorOperationViewModel ViewModel
    {
      get
      {
        if (DataContext == null) return null;

        return DataContext as ConnectorOperationViewModel;
      }
    }

    //
    //------------------------------ Handler
    //


    private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {

    }

    private void OnOperationModeChanged(string modeKey)
    {
      // A null key is treated as empty; the grid is then cleared of every child, including the
      // companion control added in the constructor, before the key is matched.
      if (modeKey == null)
        modeKey = string.Empty;

      if (operationGrid == null)
        return;

      // Clear all views
      operationGrid.Children.Clear();


      if (modeKey == InfoModeBarOper.MODE_PARTINFO_KEY)
      {
      }
      else if (modeKey == InfoModeBarOper.MODE_CONFIGVIEW_KEY)
      {
      }

    }

    public void SetNoMode()
    {
      // Searches the companion control's visual tree for the mode bar named ConnectorModeBar; if
      // none is found nothing changes.
      ModeChoiceBar connectorModeBar = VisualUtil.FindChild<ModeChoiceBar>(mConnectorControl, "ConnectorModeBar");
      if (connectorModeBar != null)
      {
        connectorModeBar.ActiveModeKey = "";
      }
    }

    //
    //------------------------------ Destroy Interface
    //

    public void Destroy()
    {
      this.Loaded -= OnLoaded;

      if (ViewModel != null)
      {
        ViewModel.PropertyChanged -= OnPropertyChanged;
        ViewModel.OnClosing();
      }
    }

    //
    //------------------------------ Members
    //

    private UIElement mConnectorControl;

  }

  public class ConnectorOperationViewModel : INotifyPropertyChanged
  {

    //
    //------------------------------ Construction
    //

    public ConnectorOperationViewModel()
    {
      // Subscribes to the global command context's selection and keeps that instance, so OnClosing
      // detaches from the same object even if the context later exposes another selection.
      ObjectSelection commandContextSelection = Globals.GetInstance().GetCommandContext().Selection;
      if (commandContextSelection != null)
      {
        commandContextSelection.Changed += OnSelectionChanged;
        mInitialSelection = commandContextSelection;
      }
    }

    public void OnClosing()
    {
      if (mInitialSelection != null)
      {
        mInitialSelection.Changed -= OnSelectionChanged;
      }

      // Detaches the handlers that PartMessages attached to each recorded part.
      if (mSelectedParts != null && mSelectedParts.Count > 0)
      {
        foreach (NestedPart selectedPart in mSelectedParts)
        {
          if (selectedPart != null)
          {
            if (selectedPart.Messages != null)
            {
              selectedPart.Messages.MessagesChanged -= OnMessagesChanged;
            }
            selectedPart.FieldChanged -= OnPartFieldChanged;
            selectedPart.Part.FieldChanged -= OnPartFieldChanged;

          }
        }
      }
    }

    //
    //------------------------------ Set/Get
    //

    private void OnSelectionChanged(object pSender)
    {
      // Only ObjectSelection senders trigger updates; each such change invalidates all five
      // selection-derived properties so bindings read them again.
      if (pSender == null) return;

      if (pSender is ObjectSelection)
      {
        NotifyPropertyChanged("PartIcon");
        NotifyPropertyChanged("PartName");
        NotifyPropertyChanged("SelectedPropObj");
        NotifyPropertyChanged("PartMessages");
        NotifyPropertyChanged("OperationsEnabled");
      }
    }

    public System.Windows.Media.ImageSource PartIcon
    {
      get
      {
        // An icon is returned only when ExactlyOneObjectSelected yields a nested part that has a
        // Part; otherwise null.
        NestedPart selectedPart = Globals.GetInstance().GetCommandContext().ExactlyOneObjectSelected<NestedPart>();
        if (selectedPart != null && selectedPart.Part != null)
        {
          return ObjectImages.GetTypeImage(selectedPart.Part.Type);
        }

        return null;
      }
    }

    public string PartName
    {
      get
      {
        NestedPart selectedPart = Globals.GetInstance().GetCommandContext().ExactlyOneObjectSelected<NestedPart>();
        if (selectedPart != null && selectedPart.Part != null)
        {
          return selectedPart.Part.Name;
        }
        // Falls back to a translated no-part text, with the given English string as its default.
        return MultiLanguageUtil.TranslateStringID("ModelView_Info_NoPart", "No part selected");
      }
    }

    public Object SelectedPropObj
    {
      get
      {
        NestedPart selectedPart = Globals.GetInstance().GetCommandContext().ExactlyOneObjectSelected<NestedPart>();
        if (selectedPart != null)
        {
          // PartHiddenProps, which lists partheight, is passed along with the selected part.
          return new PartPropertyDictionary(selectedPart, PartHiddenProps);
        }
        return null;
      }
    }

    public System.Collections.ObjectModel.ObservableCollection<MessageItemGrouped> PartMessages
    {
      get
      {
        // Unsubscribe all
        if (mSelectedParts != null && mSelectedParts.Count > 0)
        {
          foreach (NestedPart selectedPart in mSelectedParts)
          {
            if (selectedPart != null)
            {
              if (selectedPart.Messages != null)
              {
                selectedPart.Messages.MessagesChanged -= OnMessagesChanged;
              }
              selectedPart.FieldChanged -= OnPartFieldChanged;
              if (selectedPart.Part != null)
              {
                selectedPart.Part.FieldChanged -= OnPartFieldChanged;
              }
            }
          }
          mSelectedParts.Clear();
        }

        // Create new Observable collection
        System.Collections.ObjectModel.ObservableCollection<MessageItemGrouped> observableCollection = new System.Collections.ObjectModel.ObservableCollection<MessageItemGrouped>();

        // Add new messages
        List<NestedPart> newParts = Globals.GetInstance().GetCommandContext().AtLeastOneObjectSelected<NestedPart>();
        if (newParts != null)
        {
          System.Collections.Generic.List<fmInterfaceBase.Components.MessageItem> tempMessages = new List<fmInterfaceBase.Components.MessageItem>();
          foreach (NestedPart newPart in newParts)
          {
            if (newPart != null && newPart.Part != null && !newPart.IsDeleted() && newPart.Messages != null && !newPart.IsDeleted())
            {
              foreach (ObjectMessageItem newObjMessage in newPart.Messages)
              {
                if (newObjMessage != null)
                {
                  // Each message carries its part's name, black colour and link items; without a
                  // LinkItemManager instance the link list is null.
                  tempMessages.Add(new MessageItemGrouped(newObjMessage.Severity, newObjMessage.Message.GetString(), newPart.Part.Name, System.Drawing.Color.Black,
                    fmWPFApp.LinkItem.LinkItemManager.Instance?.GetLinkItems(newObjMessage.ID, newObjMessage.Message)
                    ));
                }
              }

              // register on message change for help hint change
              newPart.Messages.MessagesChanged += OnMessagesChanged;

              // Add handler to get part blank messages
              newPart.FieldChanged += OnPartFieldChanged;
              newPart.Part.FieldChanged += OnPartFieldChanged;

              if (mSelectedParts == null)
              {
                mSelectedParts = new List<NestedPart>();
              }
              // A part is recorded only after its handlers are attached, so every entry in
              // mSelectedParts has handlers for OnClosing or the next read to remove.
              mSelectedParts.Add(newPart);
            }
          }

          // Messages are collected in a temporary list and copied into the observable collection
          // after all parts are processed, skipping nulls.
          foreach (MessageItemGrouped tempMessage in tempMessages)
          {
            if (tempMessage != null)
            {
              observableCollection.Add(tempMessage);
            }
          }
        }

        // Add group style to the message list
        System.Windows.Data.CollectionView collv = (System.Windows.Data.CollectionView)System.Windows.Data.CollectionViewSource.GetDefaultView(observableCollection);
        // Grouping goes on the new collection's default view, the view a bound ItemsControl uses,
        // so messages show grouped by MessageGroup; each read builds a new collection, so the
        // description is added once per collection.
        collv.GroupDescriptions.Add(new System.Windows.Data.PropertyGroupDescription("MessageGroup"));

        return observableCollection;
      }
    }

    private void OnMessagesChanged(object sender)
    {
      // A change in any recorded part's messages makes bindings read PartMessages again, which
      // rebuilds the list and its subscriptions.
      NotifyPropertyChanged("PartMessages");
    }

    private void OnPartFieldChanged(object sender, string field)
    {
    }

    public bool OperationsEnabled
    {
      get
      {
        // Enabled only when ExactlyOneObjectSelected returns a nested part, so a selection that
        // yields messages can still leave operations disabled.
        NestedPart newPart = Globals.GetInstance().GetCommandContext().ExactlyOneObjectSelected<NestedPart>();
        if (newPart != null)
        {
          return true;
        }
        return false;
      }
    }
    //
    //------------------------------ INotifyPropertyChanged
    //

    private void NotifyPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
        PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
    }

    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    //
    //------------------------------ Members
    //

    private static readonly List<String> PartHiddenProps = new List<String> { "partheight" };

    /// <summary>
    /// The selection subscribed in the constructor, kept so OnClosing detaches from the same
    /// instance.
    /// </summary>
    private ObjectSelection mInitialSelection;
    /// <summary>
    /// Parts that PartMessages subscribed to; null until the first part is recorded.
    /// </summary>
    private List<NestedPart> mSelectedParts = null;

    /// <summary>
    /// Fixed item dimensions exposed for binding.
    /// </summary>
    public double ItemWidth { get { return 82d;  } }

    public double ItemHeight { get { return 49d; } }

  }
}
