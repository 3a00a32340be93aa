/*
 * Hosts the check-up step's part/blank list and swaps a selection-dependent operation control into
 * one of two panels. The constructor creates the view model. The first Loaded event sets up the
 * list once and restores the saved browser layout. Every Loaded event subscribes to the view
 * model's object selection and rebuilds the operation panel from it. Selection flows both ways
 * between the list box and the view model; the PBObjectSelectionToSelectedItemsActive flag decides
 * which direction is live. Layout and size events keep the scroll viewer and background heights
 * fitted to the operation panel. Destroy removes the handlers and saves the browser state.
 */
using Sylenix.Dental;
using dorvaVia.Companion;
using fmHyperDentWPF.Operation;
using fmWPFApp.AppLogic;
using fmWPFBase;
using fmWPFBase.Interfaces;
using fmWPFBase.Settings;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using fmHyperDentWPF.Controls;
using fmHyperDentWPF.DataBinding;
using dorvaViaWindow = dorvaVia.dorvaViaWindow;
using UserControl = System.Windows.Controls.UserControl;

namespace dorvaVia.Controls
{
    public partial class CheckUpOperationControl : UserControl, IDestroyable
    {
        /// <summary>
        /// Enum values give the row indices of operMainGrid: PartBrowser is 1 and Selection is 3,
        /// the indices the code uses directly on RowDefinitions.
        /// </summary>
        enum CheckUp_GridRow
        {
            StepsPrev,
            PartBrowser,
            Splitter,
            Selection,
            StepsNext
        }
        /// <summary>
        /// Minimum pixel height of the part browser row while expanded; collapsing resets it to 0
        /// so the Auto-sized row can shrink.
        /// </summary>
        const double PartBrowserMinHeight = 80;

        /// <summary>
        /// Model taken from the command context on first load, kept so Destroy can unsubscribe
        /// FieldChanged from the same instance.
        /// </summary>
        private Sylenix.Dental.DomainModel mModel = null;
        /// <summary>
        /// Operation control currently placed in selDepGrid or selSubObjectDepGrid; null when the
        /// manager returns no control for the selection. Its type decides the grid, through
        /// IsEnvironmentOperation.
        /// </summary>
        private FrameworkElement mCurrentSelectionOperation = null;

        /// <summary>
        /// Looked up lazily on the first LoadHighlighting; the running flag keeps Begin from being
        /// called again while the blink is active.
        /// </summary>
        private Storyboard mIsCalcAvailableBlinkStoryboard = null;
        private bool mIsCalcAvailableBlinkRunning          = false;

        /// <summary>
        /// DataContext is set before any wiring so the ViewModel property is non-null.
        /// OnLoadedFirst is added before OnLoaded, so on the first load it runs first. The main
        /// window SizeChanged subscription made here is removed in Destroy.
        /// </summary>
        public CheckUpOperationControl()
        {
            InitializeComponent();

            this.DataContext = new CheckUpOperationViewModel();
            ViewModel.PropertyChanged += OnPropertyChanged;
            partBlankLV.SelectionChanged += OnPartBlankSelectionChanged;

            this.Loaded += OnLoadedFirst;
            this.Loaded += OnLoaded;
            this.Unloaded += OnUnloaded;
            Globals.GetInstance().GetMainAppWindow().SizeChanged += OnMainWnd_SizeChanged;
        }

        /// <summary>
        /// Removes itself, so this runs on the first load only. It restores the saved browser state
        /// last. That sets IsPartBrowserExpanded, which OnPropertyChanged turns into a row height
        /// when the view model raises the change.
        /// </summary>
        void OnLoadedFirst(object sender, RoutedEventArgs e)
        {
            this.Loaded -= OnLoadedFirst;

            partBlankLV.Style        = Globals.GetInstance().GetResource("ListBoxListTemplate") as Style;
            partBlankLV.ItemTemplate = this.FindResource("CheckUpPartBlankViewGroup_Details") as DataTemplate;
            partBlankLV.ItemContainerStyle = this.FindResource("CheckUpListBoxItemStyle") as Style;
            partBlankLV.GroupStyle.Add( this.FindResource("ListBoxGroupStyle_Details") as GroupStyle );
            InitFixtureDependencies();
            partBlankLV.UpdateLayout();

            ViewModel?.OnLoadedFirst();

            mModel = (Globals.GetInstance())?.GetCommandContext()?.Model;
            if (mModel != null) {
                mModel.FieldChanged += OnModelFieldChanged;
            }

            InitUserActionRecordings();
        }

        /// <summary>
        /// Runs on every load. Removing the handler before adding it keeps a single subscription.
        /// The direct OnSelectionChanged call builds the operation panel for the selection that
        /// already exists. The toolbar is added again because OnUnloaded removed it.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            ViewModel?.OnLoaded();

            if (ViewModel != null && ViewModel.Selection != null)
            {
                ViewModel.Selection.Changed -= OnSelectionChanged;
                ViewModel.Selection.Changed += OnSelectionChanged;
                OnSelectionChanged(ViewModel.Selection);
            }

            AppEvents.GetInstance()?.RegisterBlankModelChanged(OnBlankModelChanged);

            var mw = Globals.GetInstance().GetMainAppWindow() as dorvaViaWindow;
            if (mw != null && mCurrentSelectionOperation is IToolbarProvider tp)
            {
                mw.AddVolatileToolbar(tp.Toolbar);
            }

            // Removes itself after the first layout pass, so the back grid is sized once with real
            // ActualHeight values.
            void layoutReadyMethod(object ds, EventArgs de)
            {
                LayoutUpdated -= layoutReadyMethod;
                UpdateSelBackGrid();
            }
            LayoutUpdated += layoutReadyMethod;
        }

        /// <summary>
        /// Undoes OnLoaded: the selection, blank model and toolbar subscriptions are dropped and
        /// any blinking is stopped.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            ViewModel?.OnUnloaded();

            if (ViewModel != null && ViewModel.Selection != null)
            {
                ViewModel.Selection.Changed -= OnSelectionChanged;
            }

            AppEvents.GetInstance()?.DeregisterBlankModelChanged(OnBlankModelChanged);

            var mw = Globals.GetInstance().GetMainAppWindow() as dorvaViaWindow;
            if (mw != null && mCurrentSelectionOperation is IToolbarProvider tp)
            {
                mw.RemoveVolatileToolbar(tp.Toolbar);
            }

            UnloadHighlighting();
        }

        /// <summary>
        /// Same teardown as Destroy.
        /// </summary>
        public void Unload()
        {
            Destroy();
        }

        public CheckUpOperationViewModel ViewModel { get { return DataContext as CheckUpOperationViewModel; } }

        /// <summary>
        /// Only the fixture field matters here, because the list's sort comparer is built from the
        /// fixture type.
        /// </summary>
        private void OnModelFieldChanged(object val, string id)
        {
            if ( id == "fixture" )
            {
                InitFixtureDependencies();
            }
        }

        /// <summary>
        /// Makes WPF re-query CanExecute on commands, since a new blank model can change which
        /// commands are available.
        /// </summary>
        private void OnBlankModelChanged( Sylenix.Dental.BlankModel newModel )
        {
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Expanding uses the saved pixel height, or a star height when none is saved (≤0, such as
        /// the -1 set by the splitter double-click). Collapsing first stores the current
        /// ActualHeight. Example: collapsed at 220 px, PartBrowserHeight becomes 220 and the next
        /// expand sets Height to 220 px.
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PartBlankSelectedItems")
            {
                SynchronizeSelectedItems();
            }
            else if (e.PropertyName == "PartBlankCollection")
            {
                InitFixtureDependencies();
            }
            else if (e.PropertyName == "IsPartBrowserExpanded")
            {
                if (operMainGrid != null && operMainGrid.RowDefinitions != null && operMainGrid.RowDefinitions.Count > 1)
                {
                    if (ViewModel.IsPartBrowserExpanded)
                    {
                        if (ViewModel.PartBrowserHeight <= 0)
                        {
                            operMainGrid.RowDefinitions[1].MinHeight = PartBrowserMinHeight;
                            operMainGrid.RowDefinitions[1].Height = new GridLength( 1, GridUnitType.Star );
                        }
                        else
                        {
                            operMainGrid.RowDefinitions[1].MinHeight = PartBrowserMinHeight;
                            operMainGrid.RowDefinitions[1].Height = new GridLength( ViewModel.PartBrowserHeight, GridUnitType.Pixel );
                        }
                    }
                    else
                    {
                        ViewModel.PartBrowserHeight = operMainGrid.RowDefinitions[1].ActualHeight;
                        operMainGrid.RowDefinitions[1].MinHeight = 0;
                        operMainGrid.RowDefinitions[1].Height = new GridLength( 1, GridUnitType.Auto );
                    }
                }
            }
            else if ( e.PropertyName == "IsCalcAvailable" )
            {
                // When calculation becomes available, the button gets the default DropDownButton
                // style and the blink stops. Otherwise it gets the cancel style and blinks only if
                // UseMessageHighlighting is set.
                if (messageButton != null)
                {
                    if (ViewModel.IsCalcAvailable)
                    {
                        UnloadHighlighting();
                        messageButton.Style = TryFindResource( typeof( Xceed.Wpf.Toolkit.DropDownButton ) ) as Style;
                    }
                    else
                    {
                        messageButton.Style = TryFindResource( "CancelDropDownStyle" ) as Style;
                        if( ViewModel.UseMessageHighlighting )
                            LoadHighlighting();
                        else
                            UnloadHighlighting();
                    }
                }
            }
        }

        /// <summary>
        /// Pushes the view model's selection into the list box, and only while the view model has
        /// the flag set. The list selection is cleared first, then rebuilt.
        /// </summary>
        public void SynchronizeSelectedItems()
        {
            if ( !ViewModel.PBObjectSelectionToSelectedItemsActive )
                return;

            if ( partBlankLV == null )
                return;

            if( MultiSelectionAllowed )
                partBlankLV.SelectedItems.Clear();
            else
                partBlankLV.SelectedItem = null;

            // For each selected item the first matching list item wins. Items without a Part match
            // by Model reference; others match by Part reference. Only Part matches are scrolled
            // into view.
            foreach ( PartBlankItem objectInVM in ViewModel.PartBlankSelectedItems )
            {
                if ( objectInVM == null )
                    continue;

                foreach ( var item in partBlankLV.Items )
                {
                    if ( item == null )
                        continue;

                    PartBlankItem pbi = item as PartBlankItem;
                    if ( pbi == null )
                        continue;

                    if ( objectInVM.Part == null && pbi.Part == null )
                    {
                        if ( objectInVM.Model != pbi.Model )
                            continue;

                        if( MultiSelectionAllowed )
                            partBlankLV.SelectedItems.Add( item );
                        else
                            partBlankLV.SelectedItem = item;

                        break;
                    }

                    if ( objectInVM.Part == pbi.Part )
                    {
                        if( MultiSelectionAllowed )
                            partBlankLV.SelectedItems.Add( item );
                        else
                            partBlankLV.SelectedItem = item;

                        partBlankLV.ScrollIntoView( item );
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Reverse direction: list changes go to the view model. It is skipped while the flag is
        /// set, so selections made by SynchronizeSelectedItems are not echoed back. In single mode
        /// SelectedItem is wrapped in a list, which can hold null.
        /// </summary>
        private void OnPartBlankSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ( ViewModel.PBObjectSelectionToSelectedItemsActive )
                return;

            if( MultiSelectionAllowed )
                ViewModel.SynchronizeObjectSelection( partBlankLV.SelectedItems );
            else
                ViewModel.SynchronizeObjectSelection( new List<object> { partBlankLV.SelectedItem } );
        }

        /// <summary>
        /// Keeps only non-null objects of the same runtime type as the first non-null object.
        /// Example: [A1, B, A2], where A1 and A2 share a type, gives [A1, A2]. Senders that are not
        /// ObjectSelection are ignored.
        /// </summary>
        private void OnSelectionChanged(object pSender)
        {
            if (pSender == null)
            {
                return;
            }

            var sel = pSender as ObjectSelection;
            if (sel == null)
            {
                return;
            }

            List<object> objects = new List<object>();
            var selObjects = sel.GetObjects();
            if (selObjects != null)
            {
                foreach (var item in selObjects)
                {
                    if (item != null)
                    {
                        object currentType = (objects.Count > 0) ? objects[0] : null;
                        if (currentType == null || currentType.GetType().Equals(item.GetType()))
                        {
                            objects.Add(item);
                        }
                    }
                }
            }

            UpdateOperationFromSelection( objects );
        }

        /// <summary>
        /// The old control is detached from the grid it was added to. IsEnvironmentOperation is
        /// therefore read before the field is replaced, because its value depends on the current
        /// control.
        /// </summary>
        private void UpdateOperationFromSelection( List<Object> selectedObjects )
        {
            var mw = Globals.GetInstance()?.GetMainAppWindow() as dorvaViaWindow;
            if (mCurrentSelectionOperation is IToolbarProvider tp)
                mw?.RemoveVolatileToolbar(tp.Toolbar);

            var tmpIsEnvironmentOperation = IsEnvironmentOperation;
            if ( mCurrentSelectionOperation != null )
            {
                mCurrentSelectionOperation.LayoutUpdated -= OnSelectionOperation_LayoutUpdated;
                if ( tmpIsEnvironmentOperation )
                {
                    selDepGrid.SizeChanged -= OnSelDepGrid_SizeChanged;
                    selDepGrid.Children.Remove( mCurrentSelectionOperation );
                }
                else
                {
                    selSubObjectDepGrid.SizeChanged -= OnSelDepGrid_SizeChanged;
                    selSubObjectDepGrid.Children.Remove( mCurrentSelectionOperation );
                }
            }

            mCurrentSelectionOperation = SelectionOperationManager.Instance?.GetSelectionOperationControl( ViewModel?.Model, selectedObjects );

            // Recomputed for the new control. A null control counts as non-environment, so
            // selSubObjectGrid is shown.
            tmpIsEnvironmentOperation = IsEnvironmentOperation;
            if ( mCurrentSelectionOperation != null )
            {
                mCurrentSelectionOperation.LayoutUpdated += OnSelectionOperation_LayoutUpdated;
                if ( tmpIsEnvironmentOperation )
                {
                    selDepGrid.SizeChanged += OnSelDepGrid_SizeChanged;
                    selDepGrid.Children.Add( mCurrentSelectionOperation );
                }
                else
                {
                    selSubObjectDepGrid.SizeChanged += OnSelDepGrid_SizeChanged;
                    selSubObjectDepGrid.Children.Add( mCurrentSelectionOperation );
                }
            }

            operMainGrid.Visibility       = tmpIsEnvironmentOperation ? Visibility.Visible : Visibility.Collapsed;
            selSubObjectGrid.Visibility   = tmpIsEnvironmentOperation ? Visibility.Collapsed : Visibility.Visible;

            // The toolbar is shown only while the check-up wizard step is current.
            if( WizardStepManager.Instance.WizardStep_Current == WizardStep_CheckUp.Instance && mCurrentSelectionOperation is IToolbarProvider tp2 )
                mw?.AddVolatileToolbar(tp2.Toolbar);

            UpdateSelBackGrid();
        }

        /// <summary>
        /// True only for part selection, part info and environment selection controls; these go
        /// into selDepGrid under operMainGrid.
        /// </summary>
        private bool IsEnvironmentOperation
        {
            get
            {
                if ( mCurrentSelectionOperation == null )
                    return false;

                return ( mCurrentSelectionOperation is PartSelectionControl ) ||
                       ( mCurrentSelectionOperation is PartInfoControl ) ||
                       ( mCurrentSelectionOperation is EnvironmentSelectionControl ) ;
            }
        }

        private void OnSelectionOperation_LayoutUpdated(object sender, EventArgs e)
        {
            UpdateSelBackGrid();
        }

        private void OnSelDepGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateSelBackGrid();
        }

        private void OnMainWnd_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateSelBackGrid();
        }

        /// <summary>
        /// Handlers are detached while heights are computed and set, then attached again. The
        /// remove-then-add pattern also leaves exactly one subscription of each.
        /// </summary>
        private void UpdateSelBackGrid()
        {
            Boolean tmpIsEnvironmentOperation = IsEnvironmentOperation;

            Grid depGrid      = tmpIsEnvironmentOperation ? selDepGrid : selSubObjectDepGrid;

            if ( mCurrentSelectionOperation != null )
                mCurrentSelectionOperation.LayoutUpdated -= OnSelectionOperation_LayoutUpdated;

            depGrid.SizeChanged -= OnSelDepGrid_SizeChanged;
            Globals.GetInstance().GetMainAppWindow().SizeChanged -= OnMainWnd_SizeChanged;

            double depMaxHeight = 0.0;

            // Content height is the sum of the margins and the non-star row heights of each
            // UserControl whose Content is a Grid. Star rows are skipped because they take
            // leftover space rather than needing it.
            foreach ( var child in depGrid.Children )
            {
                UserControl wc = child as UserControl;
                if ( wc == null )
                    continue;

                Grid grid = wc.Content as Grid;
                if ( grid == null )
                    continue;

                depMaxHeight += grid.Margin.Top;
                depMaxHeight += grid.Margin.Bottom;

                foreach ( RowDefinition row in grid.RowDefinitions )
                {
                    if ( row.Height.IsStar )
                        continue;

                    depMaxHeight += row.ActualHeight;
                }
            }

            // Small paddings: 5 px for the scroll viewer and 12 px for the background.
            double height1 = depMaxHeight + 5;
            double height2 = depMaxHeight + 12;

            ScrollViewer scrollViewer = tmpIsEnvironmentOperation ? selScrollViewer : selSubObjectScrollViewer;
            Grid         backGrid     = tmpIsEnvironmentOperation ? selBackGrid     : selSubObjectBackGrid;
            RowDefinition depRow      = tmpIsEnvironmentOperation ? selDepRow       : selSubObjectDepRow;

            selBackTopGrid.Visibility = Visibility.Hidden;
            selSubObjectBackTopGrid.Visibility = Visibility.Hidden;
            // Example: rows of 30 and 50 with margins 5 and 5 give 90. With depRow at 200, the
            // scroll viewer is 95 and the back grid 102, both top-aligned. With depRow at 80, the
            // top grid is shown, the scroll viewer is 85 and the back grid 90, both stretched.
            if ( depMaxHeight < depRow.ActualHeight )
            {
                scrollViewer.Height = height1;
                scrollViewer.VerticalAlignment = VerticalAlignment.Top;

                backGrid.Height = height2;
                backGrid.VerticalAlignment = VerticalAlignment.Top;
            }
            else
            {
                if (tmpIsEnvironmentOperation) selBackTopGrid.Visibility = Visibility.Visible;
                else selSubObjectBackTopGrid.Visibility = Visibility.Visible;

                scrollViewer.Height = depRow.ActualHeight + 5;
                scrollViewer.VerticalAlignment = VerticalAlignment.Stretch;

                backGrid.Height = depRow.ActualHeight + 10;
                backGrid.VerticalAlignment = VerticalAlignment.Stretch;
            }

            if ( mCurrentSelectionOperation != null )
                mCurrentSelectionOperation.LayoutUpdated += OnSelectionOperation_LayoutUpdated;

            depGrid.SizeChanged += OnSelDepGrid_SizeChanged;
            Globals.GetInstance().GetMainAppWindow().SizeChanged += OnMainWnd_SizeChanged;
        }

        /// <summary>
        /// Needs at least four rows and an expanded browser. It resets the browser and selection
        /// rows to an equal star split. PartBrowserHeight -1 makes later expands use a star height.
        /// </summary>
        private void OnBrowserContentSplitterMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (operMainGrid != null && operMainGrid.RowDefinitions != null && operMainGrid.RowDefinitions.Count > 3 )
            {
                if( ViewModel.IsPartBrowserExpanded == true )
                {
                    operMainGrid.RowDefinitions[1].MinHeight = PartBrowserMinHeight;
                    operMainGrid.RowDefinitions[1].Height    = new GridLength(1, GridUnitType.Star);
                    operMainGrid.RowDefinitions[3].Height    = new GridLength(1, GridUnitType.Star);
                    ViewModel.PartBrowserHeight              = -1;
                }
            }
        }

        private void OnLoadPartClick(object sender, RoutedEventArgs e)
        {
            ViewModel?.OnLoadPart();
        }

        private void OnCalculateClick(object sender, RoutedEventArgs e)
        {
            ViewModel?.OnCalculate();
        }

        private void OnCalculateInfoClick(object sender, RoutedEventArgs e)
        {
            ViewModel?.OnCalculateInfo();
        }

        private void OnEnvironmentClick(object sender, RoutedEventArgs e)
        {
            ViewModel?.OnEnvMachineFixture();
        }

        private void OnMessagesOpened(object sender, RoutedEventArgs e)
        {
            ViewModel?.OnMessagesUpdate();
        }

        private void OnCopyToClipboardClick(object sender, RoutedEventArgs e)
        {
            ViewModel?.OnCopyToClipboard();
        }

        /// <summary>
        /// Always true, so both synchronization paths use SelectedItems.
        /// </summary>
        public bool MultiSelectionAllowed
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// If no default view exists yet, the method retries after the next layout pass through a
        /// self-removing handler. The comparer gets the fixture type, or null when there is no
        /// model or fixture. Refresh applies the new sort.
        /// </summary>
        private void InitFixtureDependencies()
        {
            if (ViewModel == null)
            {
                return;
            }

            ListCollectionView lcView = (ListCollectionView)CollectionViewSource.GetDefaultView(ViewModel.PartBlankCollection);
            if (lcView == null)
            {
                EventHandler doWhenReadyMethod = null;
                doWhenReadyMethod = (ds, de) =>
                    {
                        this.LayoutUpdated -= doWhenReadyMethod;
                        InitFixtureDependencies();
                    };
                this.LayoutUpdated += doWhenReadyMethod;
            }
            else
            {
                FixtureType fixType = ViewModel?.Model?.GetFixture()?.Type;
                lcView.CustomSort = new PartItemSortComparer( fixType );
                lcView.Refresh();
            }
        }

        /// <summary>
        /// Begin is called with isControllable true, which Stop(messageButton) in
        /// UnloadHighlighting needs in order to stop the storyboard.
        /// </summary>
        private void LoadHighlighting()
        {
            if (mIsCalcAvailableBlinkStoryboard == null)
            {
                mIsCalcAvailableBlinkStoryboard = this.TryFindResource("blinkStoryboard") as Storyboard;
            }

            if (mIsCalcAvailableBlinkStoryboard != null && !mIsCalcAvailableBlinkRunning)
            {
                mIsCalcAvailableBlinkStoryboard.Begin(messageButton, HandoffBehavior.Compose, true);
                mIsCalcAvailableBlinkRunning = true;
            }
        }

        /// <summary>
        /// Resets the flag so the next LoadHighlighting restarts the blink.
        /// </summary>
        private void UnloadHighlighting()
        {
            if (mIsCalcAvailableBlinkStoryboard != null)
            {
                mIsCalcAvailableBlinkStoryboard.Stop(messageButton);
                mIsCalcAvailableBlinkRunning = false;
            }
        }

        /// <summary>
        /// A saved height ≤0 is kept as is and means a star height. A positive height is raised to
        /// at least 24: 10 becomes 24, -1 stays -1. The height is set before the expanded flag, so
        /// the expand handler sees it.
        /// </summary>
        private void InitUserActionRecordings()
        {
            if (ViewModel != null)
            {
                double height = UserActionRecordings.GetAsFloating("checkup_browserHeight", -1);
                ViewModel.PartBrowserHeight = height > 0 ? Math.Max(height , 24) : height;

                bool expanded = UserActionRecordings.GetAsBool("checkup_browserExpanded", false);
                ViewModel.IsPartBrowserExpanded = expanded;
            }
        }

        /// <summary>
        /// When expanded, the live row height is saved, since the splitter may have changed it.
        /// When collapsed, the height stored at collapse is saved.
        /// </summary>
        private void ReleaseUserActionRecordings()
        {
            if (ViewModel != null)
            {
                bool expanded = ViewModel.IsPartBrowserExpanded;
                UserActionRecordings.SetFromBool("checkup_browserExpanded", expanded);

                double height = ViewModel.PartBrowserHeight;
                if (expanded)
                {
                    height = (operMainGrid != null && operMainGrid.RowDefinitions.Count > 1) ? operMainGrid.RowDefinitions[1].ActualHeight : -1;
                }
                
                UserActionRecordings.SetFromFloating("checkup_browserHeight", height, 1);
            }
        }

        /// <summary>
        /// Recordings are saved before OnClosing, while the view model and grid rows can still be
        /// read. Unlike OnUnloaded, it also removes the model, main window and list subscriptions.
        /// </summary>
        public void Destroy()
        {
            this.Loaded -= OnLoadedFirst;
            this.Loaded -= OnLoaded;
            this.Unloaded -= OnUnloaded;
            if ( mCurrentSelectionOperation != null )
            {
                mCurrentSelectionOperation.LayoutUpdated -= OnSelectionOperation_LayoutUpdated;
            }

            this.selDepGrid.SizeChanged -= this.OnSelDepGrid_SizeChanged;
            this.selSubObjectDepGrid.SizeChanged -= this.OnSelDepGrid_SizeChanged;
            var mainWnd = Globals.GetInstance().GetMainAppWindow();
            if ( mainWnd != null )
            {
                mainWnd.SizeChanged -= OnMainWnd_SizeChanged;
            }
            if ( mModel != null )
            {
                mModel.FieldChanged -= OnModelFieldChanged;
            }

            ReleaseUserActionRecordings();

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

    }
}
