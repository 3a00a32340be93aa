/*
 * A WPF panel for a nesting operation that creates its own NestingOperationViewModel as
 * DataContext and keeps the templateProfileRow's single-choice view model in step with it. The
 * view model's template list and selected template are copied into the row, and a template the
 * user picks in the row is sent back through AssignTemplateToPart. AssignTemplateEnabled stops a
 * selection the control pushes into the row from being sent back as a new assignment. On load the
 * control styles the message list and has the view model read the current selection. Destroy, also
 * reached through Unload, removes the handlers and lets the view model drop its own subscriptions.
 */
using System;
using Sylenix.Dental;
using Sylenix.Utils;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using fmHyperDentWPF.Controls;
using fmHyperDentWPF.DataBinding;
using fmWPFApp;
using fmWPFApp.UserInterface;
using fmWPFBase;
using fmWPFBase.Controls;
using fmWPFBase.Interfaces;
using fmWPFBase.Utilities;
using fmInterfaceBase;
using fmInterfaceBase.Components;
using InfoBox;
using fmWPFApp.Controls;
using System.ComponentModel;
using Carousel;
using fmHyperDent.AppLogic;
using System.Windows.Media;
using System.Windows.Markup;

namespace meltaNor.Controls
{	
	/// <summary>
	/// Interaction logic for NestingOperationControl.xaml
	/// </summary>
	public partial class NestingOperationControl : UserControl, IDestroyable
	{
		#region Fields
		/// <summary>
		/// False only while OnPropertyChanged writes SelectedMillTemplate into the row, so that
		/// this programmatic selection is not assigned to the part a second time.
		/// </summary>
		private Boolean AssignTemplateEnabled = true; //Falls of( processed internal)
		#endregion
		
		#region Initialization
		public NestingOperationControl()
		{			
			this.InitializeComponent();

			// The row's handler is attached only if the row already has a view model right after
			// InitializeComponent; otherwise picks in the row are never forwarded to the part.
			if (this.templateProfileRow != null && this.templateProfileRow.ViewModel != null)
                this.templateProfileRow.ViewModel.PropertyChanged += OnTemplateProfilePropertyChanged;
			
			// The view model constructor subscribes to the command context's selection, but it
			// shows nothing until OnLoaded asks it to read that selection.
			this.DataContext = new NestingOperationViewModel();
			this.ViewModel.PropertyChanged += OnPropertyChanged;
			this.Loaded += OnLoaded;
		}
		
		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			// Unsubscribing makes this setup run once, so a second Loaded does not add the group
			// style to GroupStyle again.
			this.Loaded -= OnLoaded;
			
			this.partMessagesLV.Style = Globals.GetInstance().GetResource("ListViewListTemplate") as Style;
			this.partMessagesLV.View = this.FindResource("ListViewGridView_Details") as GridView;			
          	this.partMessagesLV.ItemContainerStyle = this.FindResource("ListViewItemListContainerTemplatePartMessages") as Style;
	        this.partMessagesLV.GroupStyle.Add(this.partMessagesLV.FindResource("ListViewGroupStyle_Details") as GroupStyle);

			// This raises CollectionMillTemplate and SelectedMillTemplate in that order, which
			// fills the row before it selects an item.
			if (this.ViewModel != null)
				this.ViewModel.OnLoaded();
		}
		
		public void Unload()
		{
			this.Destroy();
		}
		#endregion
		#region Properties
		/// <summary>
		/// Null when there is no DataContext or when it is not a NestingOperationViewModel.
		/// </summary>
		public NestingOperationViewModel ViewModel
		{
			get
			{
				if (this.DataContext == null)
					return null;
				
				return this.DataContext as NestingOperationViewModel;
			}
		}
		#endregion
		#region Event handling
		private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "CollectionMillTemplate")
			{
				if (this.templateProfileRow != null && this.templateProfileRow.ViewModel != null)
					this.templateProfileRow.ViewModel.Collection = new ObservableCollection<Object>(this.ViewModel.CollectionMillTemplate);
			}
			else if (e.PropertyName == "SelectedMillTemplate")
			{
				if (this.templateProfileRow != null && this.templateProfileRow.ViewModel != null)
				{
					// The finally block turns the guard back on even if setting SelectedItem
					// throws, so later user picks are still forwarded.
					try
					{
					AssignTemplateEnabled = false;
					this.templateProfileRow.ViewModel.SelectedItem = this.ViewModel.SelectedMillTemplate;
					}
					finally
					{
					AssignTemplateEnabled = true; //wieder einschalten	
					}
				}
			}
		}
		
		private void OnTemplateProfilePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Only changes made while the guard is on are handled, which in practice means
			// selections the user makes in the row.
			if (e.PropertyName == "SelectedItem" && AssignTemplateEnabled)
			{
				object newSelection = sender != null ? (sender as SingleChoiceViewModel).SelectedItem : null;
				// newTemplate is null when nothing is selected or the item is not a
				// MillTemplateItem. AssignTemplateToPart ignores null.
				MillTemplateItem newTemplate = newSelection != null ? newSelection as MillTemplateItem : null;
				this.ViewModel.AssignTemplateToPart(newTemplate);
			}
		}

		/// <summary>
		/// Replaces the content of operationGrid for a mode key. "sinterPins" loads a control from
		/// a XAML file by name, "sinterFrame" builds a SinterframeControl, and any other key,
		/// including null or empty, leaves the grid empty.
		/// </summary>
		private void OnOperationModeChanged(string modeKey)
		{
			if (modeKey == null)
				modeKey = String.Empty;
			
			if(this.operationGrid == null)
				return;
			
			// Clearing first means at most one operation control is shown at a time.
			this.operationGrid.Children.Clear();
			
			if (modeKey == "sinterPins")
			{	
				// The windows definition
				UIElement operationControl = UserInterfaceBuilder.GetInstance().LoadControl("NestingSinterpinControl.xaml");
				// If loading fails and returns null, the grid stays empty.
				if (operationControl != null)
				{
					(operationControl as FrameworkElement).HorizontalAlignment = HorizontalAlignment.Stretch;
					(operationControl as FrameworkElement).VerticalAlignment = VerticalAlignment.Stretch;
					
					this.operationGrid.Children.Add(operationControl);
				}
			}
			
			else if (modeKey == "sinterFrame")
			{
				SinterframeControl operationControl = new SinterframeControl();
				
				operationControl.HorizontalAlignment = HorizontalAlignment.Stretch;
				operationControl.VerticalAlignment = VerticalAlignment.Stretch;
				
				this.operationGrid.Children.Add(operationControl);
			}
				
		}
		#endregion
		#region public Interface
		/// <summary>
		/// Deselects every mode in the choice bar by setting the active key to empty.
		/// </summary>
		public void SetNoMode()
		{
			if(this.operationModeChoiceBar != null)
				this.operationModeChoiceBar.ActiveModeKey = "";
		}
		#endregion
			
		#region IDestroyable implementation
		/// <summary>
		/// Undoes the subscriptions made in the constructor. OnClosing then makes the view model
		/// remove its selection and part listeners.
		/// </summary>
		public void Destroy()
		{
			this.Loaded -= OnLoaded;
			
			if (this.templateProfileRow != null && this.templateProfileRow.ViewModel != null)
                this.templateProfileRow.ViewModel.PropertyChanged -= OnTemplateProfilePropertyChanged;
			
			if (this.ViewModel != null)
			{
				this.ViewModel.PropertyChanged -= OnPropertyChanged;
				this.ViewModel.OnClosing();
			}
		}
		#endregion
	}
}
