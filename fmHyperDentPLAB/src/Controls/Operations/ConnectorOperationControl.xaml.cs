/*
 * Shows a connector-editing panel made of a connector control loaded at runtime and placed in the
 * operation grid, plus bound information about the selected dental parts. On first load the
 * control styles the part message list, opens the connector control with three modes visible and
 * starts its "StartSetConnector" mode, then clears the mode bar's active key. Its view model
 * listens to the global selection and raises change notifications. Bindings then re-run getters
 * that query the command context live. The PartMessages getter also re-subscribes to message and
 * field changes of the selected parts, and OnClosing detaches those and the selection
 * subscription.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using fmWPFBase.Utilities;
using fmHyperDentWPF.AppLogic;
using fmHyperDentWPF.DataBinding;
using fmInterfaceBase.Commands;
using Sylenix.Dental;
using fmWPFApp;
using fmWPFApp.LinkItem;
using fmWPFApp.Controls;
using fmWPFApp.UserInterface;

namespace dorvaVia.Controls
{
    public partial class ConnectorOperationControl : UserControl, fmWPFBase.Interfaces.IDestroyable
    {
        /// <summary>
        /// Loaded by file name at runtime rather than declared in XAML; it stays null if loading
        /// fails or operationGrid is missing, and later steps check for that.
        /// </summary>
        private UIElement mConnectorControl = null;
        public ConnectorOperationControl()
        {
            InitializeComponent();
            if (operationGrid != null)
            {
                mConnectorControl = UserInterfaceBuilder.GetInstance().LoadControl("ConnectorCompanionControl.xaml");
                if (mConnectorControl != null)
                {
                    operationGrid.Children.Add(mConnectorControl);
                }
            }

            DataContext = new ConnectorOperationViewModel();
            ViewModel.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnPropertyChanged);
            Loaded += new RoutedEventHandler(OnLoaded);
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing first makes the setup below run only once, even though WPF raises
            // Loaded each time the control re-enters the visual tree.
            Loaded -= new RoutedEventHandler(OnLoaded);
            //
            // Part message list
            //
            partMessagesLV.Style = Globals.GetInstance().GetResource("ListViewListTemplate") as Style;
            // The list style comes from the global resource store, while the view, item container
            // style and group style are looked up in this control's resources. The group style is
            // what presents the groups defined on PartMessages.
            partMessagesLV.View = this.FindResource("ListViewGridView_Details") as GridView;
            partMessagesLV.ItemContainerStyle = this.FindResource("ListViewItemListContainerTemplatePartMessages") as Style;
            partMessagesLV.GroupStyle.Add(partMessagesLV.FindResource("ListViewGroupStyle_Details") as GroupStyle);
            //
            // Initialise
            //
            if (mConnectorControl != null)
            {
                fmHyperDentWPF.Controls.ConnectorControl aConnectorControl = mConnectorControl as fmHyperDentWPF.Controls.ConnectorControl;
                if (aConnectorControl != null)
                {
                    aConnectorControl.ViewModel.AutomaticVisible = true;
                    aConnectorControl.ViewModel.ManualVisible = true;
                    aConnectorControl.ViewModel.TraverseVisible = true;
                    aConnectorControl.ViewModel.FirstActiveMode = string.Empty; // First start should be no active
                    SceneView sceneView = ModelViewHandler.Instance.CurrentSceneView;
                    // Prefers the command context of the current scene view and falls back to the
                    // global one when no scene view exists.
                    CommandContext aContext = (null != sceneView) ? sceneView.CommandContext : Globals.GetInstance().GetCommandContext();
                    aConnectorControl.OnStartMode(aContext, "StartSetConnector", null);
                }
            }
            // Runs after the mode start so the mode bar ends with an empty active key.
            SetNoMode();
        }

        public void Unload()
        {
            Destroy();
        }

        /// <summary>
        /// Returns null when DataContext is unset or holds another type, so callers guard against
        /// null.
        /// </summary>
        public ConnectorOperationViewModel ViewModel
        {
            get
            {
                if (DataContext == null)
                    return null;

                return DataContext as ConnectorOperationViewModel;
            }
        }

        void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }

        private void OnOperationModeChanged(string modeKey)
        {
            if (modeKey == null)
                modeKey = string.Empty;

            if (operationGrid == null)
                return;

            operationGrid.Children.Clear();

            if (modeKey == "...")
            {
            }
            else
            if (modeKey == "...")
            {
            }
        }
        public void SetNoMode()
        {
            // Looks up the mode bar by name inside the loaded connector control; if the named
            // child is not found, nothing changes.
            ModeChoiceBar choiceBar = VisualUtil.FindChild<ModeChoiceBar>(mConnectorControl, "ConnectorModeBar");
            if (choiceBar != null)
            {
                choiceBar.ActiveModeKey = "";
            }
        }
        public void Destroy()
        {
            Loaded -= new RoutedEventHandler(OnLoaded);

            // Detaches the property handler and lets the view model release its selection and part
            // subscriptions; without this the global selection would keep the view model reachable
            // and notifying.
            if (ViewModel != null)
            {
                ViewModel.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(OnPropertyChanged);
                ViewModel.OnClosing();
            }
        }
    }

    public class ConnectorOperationViewModel : INotifyPropertyChanged
    {
        // part properties to ignore
        static readonly System.Collections.Generic.List<string> PartHiddenProps =
            new System.Collections.Generic.List<string>(new string[] { "partheight" });
        /// <summary>
        /// Kept so OnClosing detaches from the same selection object it subscribed to, even if the
        /// command context later returns a different one.
        /// </summary>
        Sylenix.Dental.ObjectSelection mInitialSelection = null;
        /// <summary>
        /// Parts that the last PartMessages read subscribed to; the list is cleared and refilled on
        /// each read so handlers are not attached twice.
        /// </summary>
        private List<NestedPart> mSelectedParts = null;

        public ConnectorOperationViewModel()
        {
            // Subscribes at construction, so the view model tracks selection changes from its
            // creation until OnClosing.
            ObjectSelection aSelection = Globals.GetInstance().GetCommandContext().Selection;
            if (aSelection != null)
            {
                aSelection.Changed += new ChangedHandler(OnSelectionChanged);
                mInitialSelection = aSelection;
            }
        }

        public void OnClosing()
        {
            if (mInitialSelection != null)
            {
                mInitialSelection.Changed -= new ChangedHandler(OnSelectionChanged);
            }
            if (mSelectedParts != null && mSelectedParts.Count > 0)
            {
                foreach (NestedPart aPart in mSelectedParts)
                {
                    if (aPart != null)
                    {
                        if (aPart.Messages != null)
                        {
                            aPart.Messages.MessagesChanged -= new MessagesChangedHandler(OnMessagesChanged);
                        }
                        aPart.FieldChanged -= new FieldChangedHandler(OnPartFieldChanged);
                        aPart.Part.FieldChanged -= new FieldChangedHandler(OnPartFieldChanged);
                    }
                }
            }
        }

        private void OnSelectionChanged(object pSender)
        {
            if (pSender == null)
                return;

            // Every selection-dependent property is announced here. Bindings then call the
            // getters, and reading PartMessages rebuilds the message list and the part
            // subscriptions.
            if (pSender is Sylenix.Dental.ObjectSelection)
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
                // Only a single selected part yields an icon; for none or several, null is
                // returned and the image stays empty.
                NestedPart aSelectedPart = Globals.GetInstance().GetCommandContext().ExactlyOneObjectSelected<NestedPart>();
                if (aSelectedPart != null && aSelectedPart.Part != null)
                {
                    return ObjectImages.GetTypeImage(aSelectedPart.Part.Type);
                }
                return null;
            }
        }

        public string PartName
        {
            get
            {
                NestedPart aSelectedPart = Globals.GetInstance().GetCommandContext().ExactlyOneObjectSelected<NestedPart>();
                if (aSelectedPart != null && aSelectedPart.Part != null)
                {
                    return aSelectedPart.Part.Name;
                }
                // Fallback text when zero or several parts are selected, translated by string ID
                // with an English default.
                return MultiLanguageUtil.TranslateStringID("ModelView_Info_NoPart", "No part selected");
            }
        }

        public object SelectedPropObj
        {
            get
            {
                NestedPart aSelectedPart = Globals.GetInstance().GetCommandContext().ExactlyOneObjectSelected<NestedPart>();
                if (aSelectedPart != null)
                {
                    // A new dictionary is built on each read over the selected part, with the
                    // properties in PartHiddenProps left out.
                    return new fmHyperDentWPF.DataBinding.PartPropertyDictionary(aSelectedPart, PartHiddenProps);
                }
                return null;
            }
        }

        /// <summary>
        /// Each read has side effects. It first detaches from all parts tracked by the previous
        /// read. It then builds a fresh list from every selected part that has a Part, is not
        /// deleted and has a message collection, and subscribes to that part's message and field
        /// changes. A message change raises PartMessages again, so subscriptions move with the list
        /// instead of accumulating. For example, two selected parts with two messages and one
        /// message give three entries, each tagged with its part name.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<MessageItemGrouped> PartMessages
        {
            get
            {
                //
                // unregistrate old handler
                //
                if (mSelectedParts != null && mSelectedParts.Count > 0)
                {
                    foreach (NestedPart aPart in mSelectedParts)
                    {
                        if (aPart != null)
                        {
                            if (aPart.Messages != null)
                            {
                                aPart.Messages.MessagesChanged -= new MessagesChangedHandler(OnMessagesChanged);
                            }
                            aPart.FieldChanged -= new FieldChangedHandler(OnPartFieldChanged);
                            if (aPart.Part != null)
                            {
                                aPart.Part.FieldChanged -= new FieldChangedHandler(OnPartFieldChanged);
                            }
                        }
                    }
                    mSelectedParts.Clear();
                }

                System.Collections.ObjectModel.ObservableCollection<MessageItemGrouped> aMessageList = new System.Collections.ObjectModel.ObservableCollection<MessageItemGrouped>();
                List<NestedPart> aNestedPartList = Globals.GetInstance().GetCommandContext().AtLeastOneObjectSelected<NestedPart>();
                if (aNestedPartList != null)
                {
                    List<fmInterfaceBase.Components.MessageItem> aMessagesToShowNext = new List<fmInterfaceBase.Components.MessageItem>();

                    foreach (NestedPart aPart in aNestedPartList)
                    {
                        if (aPart != null && aPart.Part != null && false == aPart.IsDeleted() && aPart.Messages != null && false == aPart.IsDeleted())
                        {
                            // get key part information
                            foreach (ObjectMessageItem aMsgItem in aPart.Messages)
                            {
                                if (aMsgItem != null)
                                {
                                    // Severity and text come from the part message, and the part
                                    // name identifies the source. Link items are looked up by
                                    // message ID; with no LinkItemManager instance the links
                                    // argument is null.
                                    aMessagesToShowNext.Add(new MessageItemGrouped(aMsgItem.Severity, aMsgItem.Message.GetString(), aPart.Part.Name, System.Drawing.Color.Black, LinkItemManager.Instance?.GetLinkItems(aMsgItem.ID, aMsgItem.Message)));
                                }
                            }
                            aPart.Messages.MessagesChanged += new MessagesChangedHandler(OnMessagesChanged);
                            aPart.FieldChanged += new FieldChangedHandler(OnPartFieldChanged);
                            aPart.Part.FieldChanged += new FieldChangedHandler(OnPartFieldChanged);
                            if (mSelectedParts == null)
                            {
                                mSelectedParts = new List<NestedPart>();
                            }
                            mSelectedParts.Add(aPart);
                        }
                    }

                    //
                    // Add the message in show order
                    //
                    foreach (MessageItemGrouped msgItemG in aMessagesToShowNext)
                    {
                        if (msgItemG != null)
                        {
                            aMessageList.Add(msgItemG);
                        }
                    }
                }

                // Grouping by MessageGroup is set on the collection's default view, which the
                // bound list view displays, so the group style can show messages under group
                // headers.
                CollectionViewSource.GetDefaultView(aMessageList).GroupDescriptions.Add(new PropertyGroupDescription("MessageGroup"));
                return aMessageList;
            }
        }

        /// <summary>
        /// Raising PartMessages makes the binding re-read the getter, which rebuilds the list and
        /// re-subscribes.
        /// </summary>
        private void OnMessagesChanged(object sender)
        {
            NotifyPropertyChanged("PartMessages");
        }

        private void OnPartFieldChanged(object sender, string field)
        {
        }

        /// <summary>
        /// True only when exactly one part is selected, matching the single-part condition of
        /// PartIcon, PartName and SelectedPropObj.
        /// </summary>
        public bool OperationsEnabled
        {
            get
            {
                //
                // Only one part
                //
                if (Globals.GetInstance().GetCommandContext().ExactlyOneObjectSelected<NestedPart>() != null)
                    return true;
                return false;
            }
        }

        // Button with Icon and Text
        public double ItemWidth
        {
            get
            {
                return 82;
            }
        }

        public double ItemHeight
        {
            get
            {
                return 49;
            }
        }

        #region Event Handling
        // ViewModel changed events
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion Event Handling
    }
}
