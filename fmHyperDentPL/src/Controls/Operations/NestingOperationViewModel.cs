/*
 * A view model for the nesting panel that takes all its part data from the command context's
 * current selection. Icon, name, property object and the enabled flag are computed on each read
 * and are raised together whenever the selection's Changed event fires. PartMessages builds a
 * grouped list of messages from the selected nested parts. As a side effect it moves message and
 * field listeners from the parts it tracked before to the current ones, so a message change on a
 * tracked part raises PartMessages again. UpdateTemplates lists the mill strategies valid for the
 * single selected part and picks the one that matches the part's current strategy;
 * AssignTemplateToPart writes a chosen profile back to the part.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Media;
using Sylenix.Dental;
using fmHyperDent.AppLogic;
using fmUtilities;
using fmWPFBase;
using fmWPFBase.Utilities;
using fmWPFBase.Interfaces;
using fmHyperDentWPF.AppLogic;
using fmHyperDentWPF.DataBinding;
using fmInterfaceBase;
using fmWPFApp;

using System.Collections.Generic;
using System.Windows.Data;

using InfoBox;
using fmHyperDentWPF.Controls;
using System.Windows;
using Sylenix.Utils;
using fmWPFApp.LinkItem;

namespace meltaNor.Controls
{
	public class NestingOperationViewModel : INotifyPropertyChanged
	{
		#region Fields
		/// <summary>
		/// Passed to every PartPropertyDictionary. Nothing in this class adds to it.
		/// </summary>
		private static readonly List<String> PartHiddenProps = new List<String>();
		
		/// <summary>
		/// The selection object subscribed in the constructor, kept so that OnClosing unsubscribes
		/// from that same object even if the context later holds another selection.
		/// </summary>
		private ObjectSelection mInitialSelection = null;
		
		/// <summary>
		/// The parts PartMessages attached listeners to on its last read. It is null until a read
		/// finds a part with messages, and emptied at the start of each read.
		/// </summary>
		private List<NestedPart> mSelectedParts = null;
		private MillTemplateItem mSelectedType = null;
		
		private ObservableCollection<MillTemplateItem> mTypeCollection = new ObservableCollection<MillTemplateItem>();
		
		#endregion

		#region Initialization
		/// <summary>
		/// Subscribes only if the context has a selection at construction; without one, this
		/// instance never reacts to selection changes.
		/// </summary>
		public NestingOperationViewModel()
		{
			ObjectSelection selection = Globals.GetInstance().GetCommandContext().Selection;
			if (selection != null)
			{
				selection.Changed += OnSelectionChanged;
				this.mInitialSelection = selection;	
			}
		}

		public void OnLoaded()
		{
			ObjectSelection selection = Globals.GetInstance().GetCommandContext().Selection;
			if (selection != null)
			{
				// Calling the handler directly raises every selection-dependent property and fills
				// the templates once, before any Changed event arrives.
				OnSelectionChanged(selection);
			}
		}

		public void OnClosing()
		{
			if (this.mInitialSelection != null)
			{
				this.mInitialSelection.Changed -= OnSelectionChanged;
			}
			// Mirrors the detach step at the top of PartMessages. The list itself is left as it
			// is.
			if (this.mSelectedParts != null && this.mSelectedParts.Count > 0)
			{
				foreach(NestedPart part in mSelectedParts)
				{
					if (part == null)
						continue;
					
					if (part.Messages != null)
						part.Messages.MessagesChanged -= OnMessagesChanged;
					part.FieldChanged -= OnPartFieldChanged;
					if (part.Part != null)
						part.Part.FieldChanged -= OnPartFieldChanged;
				}
			}
		}
		#endregion
		
		#region Event Handling
		
		/// <summary>
		/// Senders that are not an ObjectSelection are ignored.
		/// </summary>
		private void OnSelectionChanged(object pSender)
		{
			if (pSender == null)
				return;
			
			if (pSender is ObjectSelection)
			{
				NotifyPropertyChanged("PartIcon");
				NotifyPropertyChanged("PartName");
				NotifyPropertyChanged("SelectedPropObj");
				// Raising PartMessages makes a binding read the getter again, and that read moves
				// the part listeners to the new selection.
				NotifyPropertyChanged("PartMessages");
				NotifyPropertyChanged("OperationsEnabled");
				
				// UpdateTemplates comes last and raises CollectionMillTemplate and
				// SelectedMillTemplate.
				this.UpdateTemplates();
			}			
		}
		#endregion
		#region Properties
		public ImageSource PartIcon
		{
			get
			{
				// Gives no image when the call returns no nested part or the nested part has no
				// Part.
				NestedPart nestedPart = Globals.GetInstance().GetCommandContext().ExactlyOneObjectSelected<NestedPart>();
				if (nestedPart != null && nestedPart.Part != null)
				{
					return ObjectImages.GetTypeImage(nestedPart.Part.Type);
				}
				return null;
			}
		}
		
		public String PartName
		{
			get
			{
				NestedPart nestedPart = Globals.GetInstance().GetCommandContext().ExactlyOneObjectSelected<NestedPart>();
				if (nestedPart != null && nestedPart.Part != null)
				{
					return nestedPart.Part.Name;
				}
				
				// The translated text, with the given English fallback, is shown in place of a
				// name when no single part is available.
				return MultiLanguageUtil.TranslateStringID("ModelView_Info_NoPart", "No part selected");
			}
		}
		public Object SelectedPropObj
		{
			get
			{
				NestedPart nestedPart = Globals.GetInstance().GetCommandContext().ExactlyOneObjectSelected<NestedPart>();
				if (nestedPart != null)
				{
					// A new dictionary is built on every read.
					return new PartPropertyDictionary(nestedPart, PartHiddenProps);
				}
				return null;
			}
		}
		
		/// <summary>
		/// Anzeige sämtlicher Messages der selektierten Objekte
		/// </summary>
		public ObservableCollection<MessageItemGrouped> PartMessages
		{			
			// This getter has side effects. Each read detaches listeners from the previously
			// tracked parts and attaches them to the current ones, so repeated reads do not pile
			// up handlers on parts that stay selected.
			get
			{
				//Alten Messagelisteners entfernen
				if (this.mSelectedParts != null && this.mSelectedParts.Count > 0)
				{
					foreach(NestedPart part in mSelectedParts)
					{
						if (part == null)
							continue;
						
						if (part.Messages != null)
							part.Messages.MessagesChanged -= OnMessagesChanged;
						part.FieldChanged -= OnPartFieldChanged;
						if (part.Part != null)
							part.Part.FieldChanged -= OnPartFieldChanged;
					}
					// Cleared after detaching, so the list holds only parts that this read
					// subscribes to.
					this.mSelectedParts.Clear();
				}
				
				ObservableCollection<MessageItemGrouped> messages = new ObservableCollection<MessageItemGrouped>();
				List<NestedPart> nestedParts = Globals.GetInstance().GetCommandContext().AtLeastOneObjectSelected<NestedPart>();
				if (nestedParts != null)
				{
					List<fmInterfaceBase.Components.MessageItem> messageItems = new List<fmInterfaceBase.Components.MessageItem>();
					foreach(NestedPart part in nestedParts)
					{
						// Deleted parts and those without a Part add no messages and get no
						// listeners.
						if (part == null || part.Part == null || part.IsDeleted())
							continue;
						if (part.Messages != null && !part.IsDeleted())
						{
							foreach(ObjectMessageItem message in part.Messages)
							{
								if (message == null)
									continue;
								
								// Each message carries severity, text, the owning part's name as
								// its source, black as its colour, and link items when
								// LinkItemManager.Instance exists; otherwise the links are null.
								messageItems.Add(new MessageItemGrouped(message.Severity, message.Message.GetString(), part.Part.Name, System.Drawing.Color.Black, LinkItemManager.Instance?.GetLinkItems(message.ID, message.Message)));
							}
										
							// These listeners stay until the next read or OnClosing removes them.
							part.Messages.MessagesChanged += OnMessagesChanged;						
							part.FieldChanged += OnPartFieldChanged;
							part.Part.FieldChanged += OnPartFieldChanged;
							
							if (this.mSelectedParts == null)
								this.mSelectedParts = new List<NestedPart>();
							this.mSelectedParts.Add(part);
						}
					}
					
					// Copies the items into the returned collection, skipping nulls.
					foreach(MessageItemGrouped group in messageItems)
					{
						if (group == null)
							continue;
						
						messages.Add(group);
					}
				}
				
				// A group description on "MessageGroup" is added to the default view of this new
				// collection, so each collection gets it once and a bound list shows the messages
				// grouped.
				ICollectionView collectionView = CollectionViewSource.GetDefaultView(messages);
				collectionView.GroupDescriptions.Add(
							new PropertyGroupDescription("MessageGroup"));
								
				return messages;
			}
		}
		
		
		/// <summary>
		/// Raises only on a real change. The control reacts to the notification by selecting the
		/// same item in its row.
		/// </summary>
		public MillTemplateItem SelectedMillTemplate
		{
			get{
				return mSelectedType;
			}
			
			set{
				if ( mSelectedType != value)
				{
					mSelectedType = value;
					this.NotifyPropertyChanged("SelectedMillTemplate");
				}
			}
		}
		/// <summary>
		/// Raises on every set, even when the same instance is assigned.
		/// </summary>
		public ObservableCollection<MillTemplateItem> CollectionMillTemplate
		{
			get
			{
				return mTypeCollection;
			}
			set
			{
				mTypeCollection = value;
				this.NotifyPropertyChanged("CollectionMillTemplate");
			}
		}
		#endregion
		#region Interface
		#region I/O
		
		/// <summary>
		/// With no single part, the list ends up empty and nothing is selected. A normal fill
		/// raises each of the two properties twice: once when cleared and once when filled.
		/// </summary>
		public void UpdateTemplates()
		{
			NestedPart nestedPart = Globals.GetInstance().GetCommandContext().ExactlyOneObjectSelected<NestedPart>();
			// no templates of the previous part stay
			this.CollectionMillTemplate = new ObservableCollection<MillTemplateItem>();
			this.SelectedMillTemplate = null;
			if(nestedPart == null || nestedPart.Part == null)
			{
				return;
			}
			
			try
			{
				Machinetool machinetool = Globals.GetInstance().GetCommandContext().Model.GetMachinetool();
				Blank blank = nestedPart.Blank;
				if (blank != null)
				{
					// Strategies are narrowed by part type, blank material and machine tool. With
					// no blank the list stays empty.
					List<MillStrategyProfile> millStrategies = FilterOperations.GetValidMillStrategies(nestedPart.Part.Type, blank.Mat, machinetool);					
					if (millStrategies != null)
					{
						ObservableCollection<MillTemplateItem> collection = new ObservableCollection<MillTemplateItem>();
						MillTemplateItem selectedItem = null;
						foreach(MillStrategyProfile profile in millStrategies)
						{
							if (profile == null)
								continue;
							
							//PartType must be null of NestedPart does not know anything (ignore)
							if (nestedPart == null || nestedPart.Part == null || nestedPart.Part.Type == null || profile.IsAssignableTo(MillTemplateType.PartTypeDependent(nestedPart.Part.Type)))
							{
								// Each item wraps the profile together with the part's current
								// mill strategy.
								MillTemplateItem item = new MillTemplateItem(profile, nestedPart?.MillStrategy);
								collection.Add(item);
								
								// Matching is by base profile name. If several listed profiles
								// have that name, the last one becomes the selection.
								if (nestedPart != null && nestedPart.MillStrategy != null && nestedPart.MillStrategy.BaseProfile != null && nestedPart.MillStrategy.BaseProfile.Name == profile.Name)
									selectedItem = item;
							}
 						}
						// The collection is set before the selection so the control has already
						// copied the items into its row when SelectedItem arrives.
						this.CollectionMillTemplate = collection;
						//Neu setzten nach Kollektion
						this.SelectedMillTemplate = selectedItem;
					}
					
				}
			}
			catch (Exception e)
			{
				// Because the list was emptied at the start, an exception raised before the new
				// collection is set leaves the list empty, and the message is shown to the user.
				CustomMessageBox.ShowMessageBox(e.Message, Globals.GetInstance().TranslatedAppName, InformationBoxButtons.OK, InformationBoxIcon.Error);
			}
		}
		
		/// <summary>
		/// Does nothing when the item is null, there is no single part with a Part, the part has no
		/// mill strategy, or the item has no profile.
		/// </summary>
		public void AssignTemplateToPart(MillTemplateItem templateItem)
		{
			if (templateItem == null)
				return;
			
			NestedPart nestedPart = Globals.GetInstance().GetCommandContext().ExactlyOneObjectSelected<NestedPart>();
			if(nestedPart == null || nestedPart.Part == null)
				return;
			
			if (nestedPart.MillStrategy == null || templateItem.MillProfile == null)
				return;
						
			try
			{
				//needed, because mill strategy only propagates the base profile...
				nestedPart.MillStrategy.Assign(templateItem.MillProfile, null);
			}
			catch (Exception e)
			{
				// The error text is shown in a message box instead of being thrown to the caller.
				CustomMessageBox.ShowMessageBox(e.Message, Globals.GetInstance().TranslatedAppName, InformationBoxButtons.OK, InformationBoxIcon.Error);
			}
		}
		#endregion
		#region Events
		// Part changed: new Messages?
		private void OnMessagesChanged(object sender)
		{
			// Raising PartMessages makes the list rebuild and the listeners re-register.
			NotifyPropertyChanged("PartMessages");
		}
		
		private void OnPartFieldChanged(object sender, string field)
		{
		}
		
		
		#endregion		
		#region Public Interface
		
		/// <summary>
		/// True exactly when the single-selection call returns a nested part.
		/// </summary>
		public Boolean OperationsEnabled
		{
			get
			{
				if (Globals.GetInstance().GetCommandContext().ExactlyOneObjectSelected<NestedPart>() != null)
				{
					return true;
				}
				return false;
			}
		}
		#endregion
		#endregion
		#region INotifyPropertyChanged implementation
        public event PropertyChangedEventHandler PropertyChanged;
		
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
		
		// Create the OnPropertyChanged method to raise the event
        private void NotifyPropertyChanged(string propertyName)
        {
            // Nothing is raised when no handler is attached.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
		#endregion
	}
}
