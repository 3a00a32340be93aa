/*
 * Runs a prepare workflow as a toolbar of toggle buttons built from the view model's PrepareModes,
 * plus an operation area that hosts one control at a time. With a mode selected, the area shows a
 * control picked by the mode key. With no mode selected (free mode), it shows whatever
 * SelectionOperationManager returns for the current selection. View model change notifications
 * drive button sync and control swapping, and button clicks write back to SelectedPrepareMode.
 * UpdateSelBackGrid sizes a background grid around the hosted control. Loaded wires the handlers,
 * and Destroy (or Unload) removes them and ends with ViewModel.OnClosing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using fmWPFBase.Controls.UserControls;
using fmWPFBase.Interfaces;

namespace dorvaVia.Controls {
	/// <summary>
	/// Interaction logic for PrepareNestedOperationControl.xaml
	/// </summary>
	public partial class PrepareNestedOperationControl : UserControl, IDestroyable {
		/// <summary>
		/// Set while OnModeChoiceChecked or SynchronizeSelectedPrepareModeToCarousel changes button
		/// check states, so the Checked/Unchecked events raised by those changes are ignored
		/// instead of writing back to the view model.
		/// </summary>
		private bool _isPrepareModeElementSelected = false;
		/// <summary>
		/// Control currently placed in operationGrid, either a mode control or a free-mode
		/// selection control; null when nothing is hosted.
		/// </summary>
		private FrameworkElement _currentControl = null;
		/// <summary>
		/// True while no prepare mode is selected; while it is set, a replaced control is removed
		/// from the grid but not passed to DestroyElement.
		/// </summary>
		private bool _isFreeModeActive = false;

		/// <summary>
		/// Ctor
		/// </summary>
		public PrepareNestedOperationControl() {
			this.InitializeComponent();
			// ViewModel reads this DataContext back, so every later access depends on it staying a
			// PrepareOperationViewModel.
			this.DataContext = new PrepareOperationViewModel();


			// Setup runs on Loaded because it needs the toolbar, the grids and the main window.
			this.Loaded += new RoutedEventHandler(this.OnLoaded);
			Window w = fmWPFBase.Globals.GetInstance().GetMainAppWindow();
			if (w != null) {
				w.SizeChanged += new SizeChangedEventHandler(this.OnMainWnd_SizeChanged);
			}//if
		}//ctor


		private void OnLoaded(object sender, RoutedEventArgs e) {
			// Removing the handler first makes the setup run only once, even if the control is
			// loaded again.
			this.Loaded -= new RoutedEventHandler(this.OnLoaded);
			if (this.ViewModel != null) {
				// Subscribing before ViewModel.OnLoaded means change notifications raised inside
				// that call are already handled here.
				this.ViewModel.PropertyChanged += this.OnPropertyChanged;

				/// sync with selection
				/// sync with available tools
				this.ViewModel.OnLoaded();
			}//if

			// Buttons are built after ViewModel.OnLoaded, so they come from the mode list as it
			// stands after that call.
			this.InitializeModeToolbars();
			this.ViewModel?.OnLoadedPost();


			/// free mode active
			if (string.IsNullOrEmpty(this.ViewModel?.SelectedPrepareMode?.ModeKey))
				this.OnFreeModeActive();
			
			// Routes application key presses to AppKeyDown; Destroy deregisters it.
			fmWPFApp.Interaction.WPF.AppNavigations.Instance.RegisterKeyDown(this.AppKeyDown);

			/// activate wnd
			Window wnd = fmWPFBase.Globals.GetInstance().GetMainAppWindow();
			wnd?.Focus();
			wnd?.Activate();
		}//function


		public void Unload() {
			this.Destroy();
		}//function


		public PrepareOperationViewModel ViewModel {
			get { return this.DataContext as PrepareOperationViewModel; }
		}//prop

		/// <summary>
		/// Detaches handlers from the old buttons before clearing, so discarded buttons cannot call
		/// OnModeChoiceChecked. It then adds one button per non-null mode, and all new buttons
		/// start unchecked.
		/// </summary>
		private void InitializeModeToolbars() {
			// unbind old modes
			foreach (ModeChoiceButton btnItem in this.GetModeButtons()) {
				if (btnItem != null) {
					btnItem.Checked -= this.OnModeChoiceChecked;
					btnItem.Unchecked -= this.OnModeChoiceChecked;
				}
			}//foreach

			this.toolbarStackPanel.Children.Clear();
			var availableTools = this.ViewModel.PrepareModes;
			if (availableTools != null) {
				foreach (var item in availableTools) {
					if (item != null) {
						this.InsertModeButton(item);
					}
				}//foreach				
			}//if
		}//function


		private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
			// Buttons are synced first, then the operation area is swapped for the new mode.
			if (e.PropertyName == "SelectedPrepareMode") {
				this.SynchronizeSelectedPrepareModeToCarousel();
				this.OnSelectedPrepareModeChanged();
			} else if (e.PropertyName == "PrepareModes") {
				/// remember
				string curSelected = string.Empty;
				// Rebuilding the toolbar loses check states, so the checked button's ModeKey is
				// kept to reselect it afterwards.
				foreach (var btnItem in this.GetModeButtons()) {
					if (btnItem != null) {
						if (btnItem.IsChecked.HasValue) {
							if (btnItem.IsChecked.Value == true) {
								curSelected = btnItem.ModeKey;
								break;
							}
						}
					}
				}

				this.InitializeModeToolbars();

				/// restore
				if (!string.IsNullOrEmpty(curSelected)) {
					foreach (var btnItem in this.GetModeButtons()) {
						if (btnItem != null && (btnItem.ModeKey == curSelected)) {
							// Checking the button raises Checked, which runs OnModeChoiceChecked
							// and points SelectedPrepareMode at the matching item of the new list.
							// If the key is no longer offered, nothing is checked.
							btnItem.IsChecked = true;
							break;
						}
					}//foreach
				}//if
			} else if (e.PropertyName == "PreviousPrepareModeLabel") {
				this.prevModeButton.ToolTip = ViewModel.PreviousPrepareModeLabel;
			} else if (e.PropertyName == "NextPrepareModeLabel") {
				this.nextModeButton.ToolTip = ViewModel.NextPrepareModeLabel;
			} else if (e.PropertyName == "NextPrepareModeItem") {
				var nextKey = this.ViewModel?.NextPrepareModeItem?.ModeKey ?? string.Empty;
				// "checkOK" marks the final step: the next button shows the completion label and
				// cancel is hidden.
				if (!string.IsNullOrEmpty(nextKey) && (nextKey == "checkOK")) {
					// The translated fallback is used only when the item has no label.
					var label = this.ViewModel?.NextPrepareModeItem?.Label ?? fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("...", "Complete wizard");
					this.nextModeButtonTextBlock.Text = label;
					this.cancelWizardButton.Visibility = Visibility.Hidden;
				} else {
					this.nextModeButtonTextBlock.Text = fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Renritro_Prepare_Next", "Next");
					this.cancelWizardButton.Visibility = Visibility.Visible;
				}//if
			}//if
		}//function


		/// <summary>
		/// When the view model reports this change, OnSelectedPrepareModeChanged sees an empty key
		/// and switches to free mode.
		/// </summary>
		public void SetNoMode() {
			if (this.ViewModel != null) {
				this.ViewModel.SelectedPrepareMode = null;
			}//if
		}//function


		#region EventListeners
		private void OnPrevModeClick(object sender, RoutedEventArgs e) {
			ViewModel?.ChangeToPreviousPrepareMode();
		}//method
		private void OnNextModeClick(object sender, RoutedEventArgs e) {
			ViewModel?.ChangeToNextPrepareMode();
		}//method


		private void OnSizeChanged(object sender, SizeChangedEventArgs e) {

		}//event handler


		/// <summary>
		/// Layout changes of the hosted control can change its desired height, so the background is
		/// resized.
		/// </summary>
		private void OnControl_LayoutUpdated(object sender, EventArgs e) {
			this.UpdateSelBackGrid();
		}//method


		private void OnMainWnd_SizeChanged(object sender, SizeChangedEventArgs e) {
			this.UpdateSelBackGrid();
		}//method


		/// <summary>
		/// Detaching at the start and reattaching at the end keeps each handler subscribed exactly
		/// once.
		/// </summary>
		private void UpdateSelBackGrid() {
			if (this._currentControl != null) {
				this._currentControl.LayoutUpdated -= this.OnControl_LayoutUpdated;
			}//if

			fmWPFBase.Globals.GetInstance().GetMainAppWindow().SizeChanged -= this.OnMainWnd_SizeChanged;

			// Example: desired height 300 and a visible OKGrid of 40 give dOper 340 and dSelHeight
			// 350. With operRow at 500, operationGrid becomes 350 and selBackGrid 370. With
			// operRow at 320, they are capped at 320 and 340.
			double dOper = (this._currentControl != null) ? this._currentControl.DesiredSize.Height : 0;
			if (this.OKGrid.Visibility == Visibility.Visible) {
				dOper += this.OKGrid.DesiredSize.Height;
			}//if

			double dSelHeight = dOper + 10;

			// A zero desired height (for example, before the control is measured) hides the
			// background just as a missing control does.
			if ((this._currentControl == null) || (dOper == 0)) {
				this.selBackGrid.Visibility = Visibility.Hidden;
			} else {
				this.selBackGrid.Visibility = Visibility.Visible;
				if (dSelHeight < this.operRow.ActualHeight) {
					this.operationGrid.Height = dOper + 10;
					this.selBackGrid.Height = dSelHeight + 20;
				} else {
					this.operationGrid.Height = this.operRow.ActualHeight;
					this.selBackGrid.Height = this.operRow.ActualHeight + 20;
				}//if
			}//if

			/// register
			if (this._currentControl != null) {
				this._currentControl.LayoutUpdated += OnControl_LayoutUpdated;
			}//if

			fmWPFBase.Globals.GetInstance().GetMainAppWindow().SizeChanged += OnMainWnd_SizeChanged;
		}//method


		/// <summary>
		/// Handles both Checked and Unchecked. The flag drops events raised by this handler's own
		/// changes and by SynchronizeSelectedPrepareModeToCarousel.
		/// </summary>
		private void OnModeChoiceChecked(object sender, RoutedEventArgs e) {

			if (this._isPrepareModeElementSelected) {
				return;
			}//if

			if (sender == null) {
				return;
			}//if

			try {
				this._isPrepareModeElementSelected = true;
				
				
				if (sender is ModeChoiceButton btn) {
					if (btn.IsChecked.HasValue) {
						if (btn.IsChecked.Value == false) {
							// In wizard mode an uncheck is reverted. The Checked event this raises
							// is ignored because the flag is still set.
							if (this.ViewModel.IsWizardEnabled) {
								// not allowed to uncheck in wizard mode!
								btn.IsChecked = true;
								return;
							}//if
						}//if
					}//if


					// Keeps the toolbar exclusive; the Unchecked events raised here are ignored by
					// the flag.
					foreach (var btnItem in GetModeButtons()) {
						if ((btnItem != null) && (btnItem != btn)) {
							btnItem.IsChecked = false;
						}//if
					}//foreach

					if (this.ViewModel != null) {
						foreach (var item in this.ViewModel.PrepareModes) {
							if ((item != null) && (item.ModeKey == btn.ModeKey)) {
								// A checked button selects its item, and an uncheck outside the
								// wizard selects null, which leads to free mode. If the view model
								// notifies during this setter, only the button sync is skipped by
								// the flag; the operation area is still swapped.
								this.ViewModel.SelectedPrepareMode = (btn.IsChecked.HasValue && btn.IsChecked.Value) ? item : null;
								return;
							}//if
						}//foreach
					}//if
				}//if
			} finally {
				// Runs on every return path, including the early returns above.
				this._isPrepareModeElementSelected = false;
			}//try-finally
		}//event handler


		/// <summary>
		/// Checks only the button whose key matches the selection; a null selection unchecks every
		/// button.
		/// </summary>
		private void SynchronizeSelectedPrepareModeToCarousel() {
			if (this._isPrepareModeElementSelected) {
				return;
			}//if

			try {
				this._isPrepareModeElementSelected = true;
				foreach (var btn in this.GetModeButtons()) {
					if (btn != null) {						
						btn.IsChecked = this.ViewModel.SelectedPrepareMode != null && (btn.ModeKey == this.ViewModel.SelectedPrepareMode.ModeKey);
					}//if
				}//foreach
			} finally {
				this._isPrepareModeElementSelected = false;
			}//try-finally
		}


		/// <summary>
		/// Replaces the hosted control with the one for the selected mode. The window resize
		/// handler is removed now and added back at the end.
		/// </summary>
		private void OnSelectedPrepareModeChanged() {

			if (this.operationGrid == null) {
				return;
			}//if

			if (this._currentControl != null) {
				this._currentControl.LayoutUpdated -= this.OnControl_LayoutUpdated;
				this.operationGrid.Children.Remove(this._currentControl);
			}//if

			fmWPFBase.Globals.GetInstance().GetMainAppWindow().SizeChanged -= this.OnMainWnd_SizeChanged;


			/// destroy if not free mode
			if (!_isFreeModeActive) {
				if (this._currentControl != null) {
					fmWPFBase.Interfaces.Destroyable.DestroyElement(this._currentControl);
				}//if
			}//if

			

			var key = this.ViewModel?.SelectedPrepareMode?.ModeKey ?? string.Empty;
			// An empty key means no mode is selected, so free mode builds its own control.
			if (string.IsNullOrEmpty(key)) {
				this.OnFreeModeActive();
				return;
			}//if

			this._isFreeModeActive = false;
			// Selection changes must not rebuild the area while a mode is active.
			if (this.ViewModel.InitialSelection != null) {
				this.ViewModel.InitialSelection.Changed -= this.OnFreeModeSelectionChanged;
			}//if


			FrameworkElement control = null;
			// Each key maps to one control type. The feature-based controls also get the view
			// model's FeatureDataObjects.
			if (key == "partType") {
				control = new fmHyperDentWPF.Controls.PartTypeControl();
			} else if(key == "partProps") {
				control = new fmHyperDentWPF.Controls.PartPropertiesControl();
			} else if (key == "mainDir") {
				control = new fmHyperDentWPF.Controls.MillingDirectionControl();
			} else if (key == "occDir") {
				control = new fmHyperDentWPF.Controls.OcclusalDirectionControl();
			} else if (key == "prepLine") {
				control = new fmHyperDentWPF.Controls.PreparationLineControl();
				(control as fmHyperDentWPF.Controls.PreparationLineControl).ViewModel.FeatureDataObjects = this.ViewModel?.FeatureDataObjects;
			} else if (key == "pontic") {
				control = new fmHyperDentWPF.Controls.PonticControl();
				(control as fmHyperDentWPF.Controls.PonticControl).ViewModel.FeatureDataObjects = this.ViewModel?.FeatureDataObjects;
			} else if (key == "implantInterface") {
				control = new fmHyperDentWPF.Controls.ImplantInterface();
				(control as fmHyperDentWPF.Controls.ImplantInterface).ViewModel.FeatureDataObjects = this.ViewModel?.FeatureDataObjects;
			} else if (key == "hole") {
				control = new fmHyperDentWPF.Controls.HoleControl();
				(control as fmHyperDentWPF.Controls.HoleControl).ViewModel.FeatureDataObjects = this.ViewModel?.FeatureDataObjects;
			} else if (key == "featureCurve") {
				control = new fmHyperDentWPF.Controls.FeatureCurveControl();
				(control as fmHyperDentWPF.Controls.FeatureCurveControl).ViewModel.FeatureDataObjects = this.ViewModel?.FeatureDataObjects;
			} else if (key == "checkOK") {
				// "checkOK" creates no control, so _currentControl becomes null and the background
				// is hidden below.
				this.ViewModel?.CompleteWizard();
			}//if

			if (control != null) {
				control.HorizontalAlignment = HorizontalAlignment.Stretch;
				control.VerticalAlignment = VerticalAlignment.Stretch;
				this.operationGrid.Children.Add(control);
			}//if
			// Assigned even when null, so the removed control is not touched again.
			this._currentControl = control;

			/// register
			if (this._currentControl != null) {
				this._currentControl.LayoutUpdated += OnControl_LayoutUpdated;
			} else {
				this.selBackGrid.Visibility = Visibility.Hidden;
			}//if

			fmWPFBase.Globals.GetInstance().GetMainAppWindow().SizeChanged += this.OnMainWnd_SizeChanged;
		}//function


		/// <summary>
		/// Ends running commands, enables selection change events and subscribes once (removing
		/// first avoids a duplicate). It then builds the control for the current selection
		/// immediately.
		/// </summary>
		private void OnFreeModeActive() {
			fmInterfaceBase.Commands.CommandHandler.GetInstance()?.EndAllCommands();
			this._isFreeModeActive = true;

			/// fill in selection data
			if (this.ViewModel.InitialSelection != null) {
				this.ViewModel.InitialSelection.DisableChanges = false;
				this.ViewModel.InitialSelection.EnableSelectionChangedEvent = true;
				this.ViewModel.InitialSelection.Changed -= this.OnFreeModeSelectionChanged;
				this.ViewModel.InitialSelection.Changed += this.OnFreeModeSelectionChanged;
				OnFreeModeSelectionChanged(this.ViewModel.InitialSelection);
			}//if
		}//function


		/// <summary>
		/// Swaps the hosted control for the one SelectionOperationManager returns for the current
		/// selection. When called from free mode, the previous control is removed without being
		/// destroyed.
		/// </summary>
		private void OnFreeModeSelectionChanged(object pSender) {

			if (this.operationGrid == null) {
				return;
			}//if


			if (this._currentControl != null) {
				this._currentControl.LayoutUpdated -= this.OnControl_LayoutUpdated;
				this.operationGrid.Children.Remove(this._currentControl);
			}//if

			/// destroy if not free mode
			if (!this._isFreeModeActive) {
				if (this._currentControl != null) {
					fmWPFBase.Interfaces.Destroyable.DestroyElement(this._currentControl);
				}//if
			}//if

			var selectedObjects = this.ViewModel.InitialSelection.GetObjects();
			// The selection is copied into a new list, with an empty list when GetObjects returns
			// null. A missing manager gives no control.
			var control = (fmHyperDentWPF.Operation.SelectionOperationManager.Instance != null) ? fmHyperDentWPF.Operation.SelectionOperationManager.Instance.GetSelectionPrepareControl(this.ViewModel?.InitialModel, (selectedObjects != null) ? new List<object>(selectedObjects) : new List<object>(0)) : null;
			this._currentControl = control;

			if (control != null) {
				control.HorizontalAlignment = HorizontalAlignment.Stretch;
				control.VerticalAlignment = VerticalAlignment.Stretch;
				this.operationGrid.Children.Add(control);
				// IsFreeModeSelected tells the view model whether the selection produced a
				// control.
				this.ViewModel.IsFreeModeSelected = true;
				control.LayoutUpdated += OnControl_LayoutUpdated;
			} else {
				this.ViewModel.IsFreeModeSelected = false;
				this.selBackGrid.Visibility = Visibility.Hidden;
			}//if

		}//function


		/// <summary>
		/// Close Button Click!
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnCloseClick(object sender, RoutedEventArgs e) {
			// In free mode the grid is left undestroyed, matching how free-mode controls are
			// handled elsewhere.
			if ((this.operationGrid != null) && (!this._isFreeModeActive)) {
				fmWPFBase.Interfaces.Destroyable.DestroyElement(this.operationGrid);
			}//if


			this.ViewModel?.OnOKClose();
		}////event handler
		#endregion EventListeners



		/// <summary>
		/// Escape with a mode selected calls Execute_OK; with no mode selected it closes the same
		/// way as OnCloseClick. Events already handled elsewhere are ignored.
		/// </summary>
		private void AppKeyDown(System.Windows.Input.KeyEventArgs e) {
			if (e.Handled) {
				return;
			}//if

			if (e.Key == Key.Escape) {
				if (this.ViewModel?.SelectedPrepareMode != null) {
					/// Operation abbrechen und zurück zu Free!
					if (this.ViewModel != null) {
						this.ViewModel.Execute_OK();
						e.Handled = true;
					}//if
				} else {
					/// close
					if ((this.operationGrid != null) && (!this._isFreeModeActive)) {
						fmWPFBase.Interfaces.Destroyable.DestroyElement(this.operationGrid);
					}//if

					if (this.ViewModel != null) {
						this.ViewModel.OnOKClose();
						e.Handled = true;
					}//if
				}//if
			}//if
		}//method




		/// <summary>
		/// Each mode becomes a vertical StackPanel holding a toggle button and its label.
		/// GetModeButtons depends on this two-level layout.
		/// </summary>
		private void InsertModeButton(fmHyperDentWPF.DataBinding.PrepareModeItem item) {
			// root for button
			var stackPanel = new StackPanel() {
				Orientation = Orientation.Vertical,
				Width = 64,
				Margin = new Thickness(5, 5, 5, 8)
			};
			var modeBtn = new ModeChoiceButton() {
				ModeKey = item.ModeKey,
				IsToggable = true,
				ItemWidth = 60,
				ItemHeight = 60,
				VerticalAlignment = VerticalAlignment.Top,
				ImageVisible = true,
				LabelVisible = false,
				ImageSrc = item.ImageSrc,
				ToolTipLabel = item.Label,
				IsFrameColoredStyle = true,
				Margin = new Thickness(0)
			};
			modeBtn.Checked += this.OnModeChoiceChecked;
			modeBtn.Unchecked += this.OnModeChoiceChecked;
			stackPanel.Children.Add(modeBtn);

			var labelBlock = new TextBlock() {
				Style = this.FindResource("TextBlockLabelStyle") as System.Windows.Style,
				Margin = new Thickness(0),
				TextAlignment = System.Windows.TextAlignment.Center,
				TextWrapping = System.Windows.TextWrapping.Wrap,
				Text = item.Label,
				MaxHeight = 42
			};
			stackPanel.Children.Add(labelBlock);
			this.toolbarStackPanel.Children.Add(stackPanel);
		}//function
		/// <summary>
		/// Looks only one level inside each toolbar StackPanel, so a button placed anywhere else is
		/// not found.
		/// </summary>
		private List<ModeChoiceButton> GetModeButtons() {
			var rv = new List<ModeChoiceButton>(this.toolbarStackPanel.Children.Count);
			foreach (var x in this.toolbarStackPanel.Children) {
				if (x is StackPanel panel) {
					foreach (var y in panel.Children) {
						if (y is ModeChoiceButton mcb) {
							rv.Add(mcb);
						}//if
					}//foreach
				}
			}//foreach
			return rv;
		}//function
		#region IDestroyable
		/// <summary>
		/// Undoes every subscription made by this control and clears both panels.
		/// ViewModel.OnClosing is called last, after the handlers are gone.
		/// </summary>
		public void Destroy() {
			this.Loaded -= this.OnLoaded;
			this.SizeChanged -= this.OnSizeChanged;
			fmWPFApp.Interaction.WPF.AppNavigations.Instance.DeregisterKeyDown(this.AppKeyDown);
			
			
			if (this._currentControl != null) {
				this._currentControl.LayoutUpdated -= this.OnControl_LayoutUpdated;
			}//if


			Window wnd = fmWPFBase.Globals.GetInstance().GetMainAppWindow();
			if (wnd != null) {
				wnd.SizeChanged -= this.OnMainWnd_SizeChanged;
			}//if

			foreach (var btn in this.GetModeButtons()) {
				if (btn != null) {
					btn.Checked -= this.OnModeChoiceChecked;
					btn.Unchecked -= this.OnModeChoiceChecked;
				}//if
			}//foreach
			this.toolbarStackPanel?.Children?.Clear();
			this.operationGrid?.Children?.Clear();

			if (this.ViewModel.InitialSelection != null) {
				this.ViewModel.InitialSelection.Changed -= this.OnFreeModeSelectionChanged;
			}//if

			if (this.ViewModel != null) {
				this.ViewModel.PropertyChanged -= this.OnPropertyChanged;
				this.ViewModel.OnClosing();
			}//if
		}//function
		#endregion IDestroyable
	}//class



}//ns
