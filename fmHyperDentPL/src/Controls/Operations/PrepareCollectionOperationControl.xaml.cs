/*
 * A WPF panel for preparing parts that fills a carousel with one tile per prepare mode from a
 * PrepareOperationViewModel and shows the editor for the selected mode in operationGrid. A tile
 * selection flows through OnPrepareModeElementSelected, which checks only that tile and sets the
 * view model's SelectedPrepareMode. The view model's change notification then drives
 * OnSelectedPrepareModeChanged, which destroys the old editor and builds the new one. When the
 * view model raises PrepareModes, the tiles are rebuilt and the tile with the old mode key is
 * selected again. Destroy clears the mode, tears down the carousel and lets the view model close.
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
	/// Interaction logic for PrepareCollectionOperationControl.xaml
	/// </summary>
	public partial class PrepareCollectionOperationControl : UserControl, IDestroyable
	{
		#region Fields
				
		#endregion
		
		#region Initialization
		public PrepareCollectionOperationControl()
		{			
			this.InitializeComponent();
						
			// The view model's PropertyChanged handler is attached only in OnLoaded, so mode
			// changes before loading do not touch the grid.
			this.DataContext = new PrepareOperationViewModel();			
			
			this.Loaded += OnLoaded;
		}
		
		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			// Removing the handler stops a later Loaded from adding the tiles and the group style
			// a second time or attaching the handlers twice.
			this.Loaded -= OnLoaded;			
					
			this.partMessagesLV.Style = Globals.GetInstance().GetResource("ListViewListTemplate") as Style;
			this.partMessagesLV.View = this.FindResource("ListViewGridView_Details") as GridView;			
          	this.partMessagesLV.ItemContainerStyle = this.FindResource("ListViewItemListContainerTemplatePartMessages") as Style;
	        this.partMessagesLV.GroupStyle.Add(this.partMessagesLV.FindResource("ListViewGroupStyle_Details") as GroupStyle);
         
			if (this.ViewModel != null)
			{
				this.ViewModel.PropertyChanged += OnPropertyChanged;
				
				this.ViewModel.OnLoaded();
			}
			
			// PrepareMode
			ObservableCollection<PrepareModeItem> prepareModeCollection = this.ViewModel.PrepareModes;
			if (prepareModeCollection != null)
			{
				foreach (PrepareModeItem item in prepareModeCollection)
				{
					if (item == null)
						continue;
					
					// One tile per non-null mode item, in collection order.
					this.prepareModeCarousel.Children.Add(new Prepare.PrepareModeTile(item));
				}
			}
			
			// The width follows the control through OnSizeChanged. ReInitialize applies the sizes
			// and the tiles just added.
			this.prepareModeCarousel.Width = this.ActualWidth;
			this.prepareModeCarousel.Height = 0.0d;
			this.prepareModeCarousel.ControlHeight = 74.0d;			
			this.prepareModeCarousel.ReInitialize();		
			
			this.SizeChanged += OnSizeChanged;
			
			// The current element is applied by calling the handler directly before the handler is
			// attached, so it reaches the view model once. Anything the carousel raises during
			// ReInitializeKeepSelected is not handled.
			this.prepareModeCarousel.ReInitializeKeepSelected(this.prepareModeCarousel.CurrentlySelected, true);			
			this.OnPrepareModeElementSelected(this.prepareModeCarousel.CurrentlySelected);			
			this.prepareModeCarousel.OnElementSelected += OnPrepareModeElementSelected;		
		}
		
		public void Unload()
		{
			this.Destroy();
		}
		#endregion
		
		#region Properties
		public PrepareOperationViewModel ViewModel
		{
			get
			{
				if (this.DataContext == null)
					return null;
				
				return this.DataContext as PrepareOperationViewModel;
			}
		}
		#endregion
		
		#region Event handling		
		private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// A new selected mode replaces the editor shown in the grid.
			if (e.PropertyName == "SelectedPrepareMode")
			{
				this.OnSelectedPrepareModeChanged();
			}
			else if (e.PropertyName == "PrepareModes")
			{
				try
				{
					// The handlers are detached while tiles are rebuilt, so selection and size
					// changes made by the carousel here do not reach the view model. The finally
					// block reattaches them even if the rebuild throws.
					this.prepareModeCarousel.OnElementSelected -= OnPrepareModeElementSelected;
					this.SizeChanged -= OnSizeChanged;
					
					ObservableCollection<PrepareModeItem> collection = this.ViewModel.PrepareModes;
					Prepare.PrepareModeTile selectedElement = null;
					if (collection != null)
					{
						// Tiles are new objects, so the old selection is matched by ModeKey: if
						// the old tile was "mainDir" and the new list has a "mainDir" item, that
						// new tile is reselected.
						Prepare.PrepareModeTile oldSelection = this.prepareModeCarousel.CurrentlySelected as Prepare.PrepareModeTile;
						// With a null collection the old tiles are kept, but selectedElement stays
						// null.
						this.prepareModeCarousel.Children.Clear();
						
						foreach (PrepareModeItem item in collection)
						{
							if(item == null)
								continue;
								
							Prepare.PrepareModeTile tile = new Prepare.PrepareModeTile(item);
							if (oldSelection != null && oldSelection.ViewModel != null && oldSelection.ViewModel.ModeKey == tile.ViewModel.ModeKey)
								selectedElement = tile;						
							
							this.prepareModeCarousel.Children.Add(tile);				
						}
					}	
					
					// OnPrepareModeElementSelected is not called here, so checked states and the
					// view model's selection are not changed by the rebuild.
					this.prepareModeCarousel.ReInitializeKeepSelected(selectedElement, true);
				}
				finally
				{					
					this.prepareModeCarousel.OnElementSelected += OnPrepareModeElementSelected;
					this.SizeChanged += OnSizeChanged;
				}
			}
		}
		
		/// <summary>
		/// Once the view model reports the change, OnSelectedPrepareModeChanged empties the grid,
		/// because the key is then empty.
		/// </summary>
		public void SetNoMode()
		{
			if (this.ViewModel != null)
			{
				this.ViewModel.SelectedPrepareMode = null;
			}
		}
		
		private void OnSizeChanged(object sender, SizeChangedEventArgs e)
		{
			if(this.prepareModeCarousel != null)
				this.prepareModeCarousel.Width = this.ActualWidth;
		}
		
		/// <summary>
		/// A null sender changes nothing. A sender that is not a tile unchecks every tile but
		/// leaves the view model's selection as it is.
		/// </summary>
		private void OnPrepareModeElementSelected(object sender)
		{
			if(sender == null)
				return;
			
			// All others unchecked		
			if (this.prepareModeCarousel != null)
			{
				foreach (UIElement element in this.prepareModeCarousel.Children)
				{
					if (element == null)
						continue;
					
					Prepare.PrepareModeTile tile = element as Prepare.PrepareModeTile;
					if(tile != null)
						tile.IsChecked = false;
				}
			}
			
			// Selected is checked
			Prepare.PrepareModeTile selectedTile = sender as Prepare.PrepareModeTile;
			if(selectedTile == null)
				return;
						
			selectedTile.IsChecked = true;
			
			if(this.ViewModel != null)
				this.ViewModel.SelectedPrepareMode = selectedTile.ViewModel;
		}
		
		private void OnSelectedPrepareModeChanged()
		{
			if(operationGrid == null)
				return;
			
			// The current editor is destroyed before it is removed, so it is torn down and not
			// just detached from the tree.
			Destroyable.DestroyElement(this.operationGrid);
			
			this.operationGrid.Children.Clear();
			string modeKey = this.ViewModel != null && this.ViewModel.SelectedPrepareMode != null ? this.ViewModel.SelectedPrepareMode.ModeKey : string.Empty;
			// An empty key, meaning no mode selected, leaves the grid empty.
			if(String.IsNullOrEmpty(modeKey))
				return;
			
			// Each known key builds a new editor control; an unknown key leaves the grid empty.
			FrameworkElement operationControl = null;
			if (modeKey == "partType")
				operationControl = new fmHyperDentWPF.Controls.PartTypeControl();			
			else if (modeKey == "partProps")
				operationControl = new fmHyperDentWPF.Controls.PartPropertiesControl();
			else if (modeKey == "mainDir")
				operationControl = new fmHyperDentWPF.Controls.MillingDirectionControl();
			else if (modeKey == "occDir")
				operationControl = new fmHyperDentWPF.Controls.OcclusalDirectionControl();
			else if (modeKey == "prepLine")
				operationControl = new fmHyperDentWPF.Controls.PreparationLineControl();
			else if (modeKey == "pontic")
				operationControl = new fmHyperDentWPF.Controls.PonticControl();
			else if (modeKey== "implantInterface")
				operationControl = new fmHyperDentWPF.Controls.ImplantInterface();
			else if (modeKey == "hole")
				operationControl = new fmHyperDentWPF.Controls.HoleControl();
			else if (modeKey == "featureCurve")
				operationControl = new fmHyperDentWPF.Controls.FeatureCurveControl();
			
			if (operationControl != null)
			{
				operationControl.HorizontalAlignment = HorizontalAlignment.Stretch;
				operationControl.VerticalAlignment = VerticalAlignment.Stretch;
				
				this.operationGrid.Children.Add(operationControl);
			}
		}
		
		/// <summary>
		/// Forwards the OK click to the view model.
		/// </summary>
		private void OnOKClick(object sender, RoutedEventArgs e)
		{
			if (this.ViewModel != null)
				this.ViewModel.OnOK();
		}
		
		#endregion
		
		#region IDestroyable implementation
		/// <summary>
		/// SetNoMode runs while the view model handler is still attached, so the current editor can
		/// be destroyed through OnSelectedPrepareModeChanged before the carousel and the view model
		/// are shut down.
		/// </summary>
		public void Destroy()
		{
			this.Loaded -= OnLoaded;
			this.SizeChanged -= OnSizeChanged;
					
			this.SetNoMode();			
			
			if (this.prepareModeCarousel != null)
			{
				this.prepareModeCarousel.OnElementSelected -= OnPrepareModeElementSelected;
				this.prepareModeCarousel.Destroy();				
			}
			
			if (this.ViewModel != null)
			{
				this.ViewModel.PropertyChanged -= OnPropertyChanged;
				
				this.ViewModel.OnClosing();
			}
		}
		#endregion
	}
}
