/*
 * A WPF control that shows one editing sub-control at a time for the currently selected prepare
 * mode, driven by a PrepareOperationViewModel that it creates as its own DataContext. On first
 * load it styles the message list, subscribes to the view model's property changes and to the
 * static part-type decision event, then calls the view model's OnLoaded. Each SelectedPrepareMode
 * change destroys the hosted sub-control and builds a new one from the mode key. Destroy undoes
 * the subscriptions, clears the mode and calls OnClosing; the static event keeps this control
 * referenced until that happens.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using fmWPFBase.Controls.CustomControls;
using fmHyperDentWPF.Controls;
using fmWPFBase.Interfaces;
using meltaNor.Companion;

namespace meltaNor.Controls
{
    public partial class PrepareOperationControl : UserControl, IDestroyable
    {
        public PrepareOperationControl ()
        {
            this.InitializeComponent();

            this.DataContext = new PrepareOperationViewModel();

            ViewModel.ContinueWorkflowAfterLastPrepareMode = true;

            this.Loaded += new RoutedEventHandler(OnLoaded);
        }

        private void OnLoaded (object sender, RoutedEventArgs e)
        {
            // Detaching here makes the setup run only once, because WPF raises Loaded again
            // whenever the control re-enters the visual tree, which would otherwise duplicate the
            // group style and both subscriptions.
            this.Loaded -= new RoutedEventHandler(OnLoaded);

            partMessagesLV.Style = Globals.GetInstance().GetResource("ListViewListTemplate") as Style;
            partMessagesLV.View = this.FindResource("ListViewGridView_Details") as GridView;
            partMessagesLV.ItemContainerStyle = this.FindResource("ListViewItemListContainerTemplatePartMessages") as Style;
            partMessagesLV.GroupStyle.Add(partMessagesLV.FindResource("ListViewGroupStyle_Details") as GroupStyle);

            if (ViewModel != null)
            {
                ViewModel.PropertyChanged += this.OnPropertyChanged;
                ViewModel.OnLoaded();
            }

            // The event is static, so its handler list holds this instance until Destroy removes
            // the handler.
            PartTypeControl.PartTypeUserDecisionEvent += this.OnPartTypeUserDecision;
        }

        public void Unload ()
        {
            // Unload and Destroy do the same teardown.
            Destroy();
        }

        public PrepareOperationViewModel ViewModel
        {
            get
            {
                // The cast below also yields null when DataContext holds some other type, so
                // callers only ever get a PrepareOperationViewModel or null.
                if (this.DataContext == null)
                {
                    return null;
                }

                return this.DataContext as PrepareOperationViewModel;
            }
        }

        private void OnPropertyChanged (object sender, PropertyChangedEventArgs e)
        {
            // Property names are matched as plain strings, so renaming a view-model property
            // silently stops the matching branch from running.
            if (e.PropertyName == "SelectedPrepareMode")
            {
                this.OnSelectedPrepareModeChanged();
            }
            else if (e.PropertyName == "PrepareModes")
            {
            }
            else if (e.PropertyName == "PartMessages")
            {
                bool partMessagesExist = (ViewModel != null && ViewModel.PartMessages != null) ? (ViewModel.PartMessages.Count > 0) : false;
                // Row 1 is only touched when the grid has at least three rows. With 3 messages it
                // gets 75 pixels; with none, or a null list, it collapses to 0.
                if ((mainGrid != null) && (mainGrid.RowDefinitions.Count > 2))
                {
                    mainGrid.RowDefinitions[1].Height = partMessagesExist ? new GridLength(75) : new GridLength(0);
                }
            }
            else if (e.PropertyName == "PreviousPrepareModeLabel")
            {
                prevModeButton.ToolTip = ViewModel.PreviousPrepareModeLabel;
            }
            else if (e.PropertyName == "NextPrepareModeLabel")
            {
                nextModeButton.ToolTip = ViewModel.NextPrepareModeLabel;
            }
        }

        public void SetNoMode ()
        {
            if (this.ViewModel != null)
            {
                ViewModel.SelectedPrepareMode = null;
            }
        }

        private void OnPrevModeClick (object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.ChangeToPreviousPrepareMode();
            }
        }

        private void OnNextModeClick (object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.ChangeToNextPrepareMode();
            }
        }

        private void OnSelectedPrepareModeChanged ()
        {
            if (operationGrid == null)
            {
                return;
            }

            // The old sub-control is destroyed before Clear, since Clear only removes it from the
            // tree.
            fmWPFBase.Interfaces.Destroyable.DestroyElement(operationGrid);
            operationGrid.Children.Clear();

            string modeKey = (ViewModel != null && ViewModel.SelectedPrepareMode != null) ? ViewModel.SelectedPrepareMode.ModeKey : string.Empty;
            // A null mode or an empty key leaves the grid empty, which is how SetNoMode clears the
            // hosted control.
            if (string.IsNullOrEmpty(modeKey))
            {
                return;
            }

            FrameworkElement controlToAdd = null;

            if (modeKey == "partType")
            {
                controlToAdd = new PartTypeControl();
            }
            else if (modeKey == "partProps")
            {
                controlToAdd = new PartPropertiesControl();
            }
            else if (modeKey == "mainDir")
            {
                controlToAdd = new MillingDirectionControl();
            }
            else if (modeKey == "occDir")
            {
                controlToAdd = new OcclusalDirectionControl();
            }
            else if (modeKey == "prepLine")
            {
                controlToAdd = new PreparationLineControl();
            }
            else if (modeKey == "pontic")
            {
                controlToAdd = new PonticControl();
            }
            else if (modeKey == "implantInterface")
            {
                controlToAdd = new ImplantInterface();
            }
            else if (modeKey == "hole")
            {
                controlToAdd = new HoleControl();
            }
            else if (modeKey == "featureCurve")
            {
                controlToAdd = new FeatureCurveControl();
            }
            else if (modeKey == "checkOK")
            {
                // This key adds no sub-control; it only moves the wizard to the OK step when that
                // step is permitted and a manager exists. Any unrecognised key also leaves the
                // grid empty.
                if (WizardStep_OK.IsOkStepPermitted && WizardStepManager.Instance != null)
                {
                    WizardStepManager.Instance.SetToWizardStep(WizardStep_OK.ID);
                }
            }

            if (controlToAdd != null)
            {
                // Stretching makes the new sub-control fill the grid cell.
                controlToAdd.HorizontalAlignment = HorizontalAlignment.Stretch;
                controlToAdd.VerticalAlignment = VerticalAlignment.Stretch;

                operationGrid.Children.Add(controlToAdd);
            }
        }

        private void OnPartTypeUserDecision (fmHyperDentWPF.DataBinding.PartTypeItem pType)
        {
            // Only a non-null decision advances to the next prepare mode, so picking a part type
            // moves the workflow on without a Next click.
            if (pType == null)
            {
                return;
            }

            if (ViewModel != null)
            {
                ViewModel.ChangeToNextPrepareMode();
            }
        }


        private void OnOKClick (object sender, RoutedEventArgs e)
        {
            if (operationGrid != null)
            {
                // The hosted sub-control is destroyed before the view model acts on OK, but it
                // stays in the grid's children.
                fmWPFBase.Interfaces.Destroyable.DestroyElement(operationGrid);
            }

            if (ViewModel != null)
            {
                ViewModel.OnOK();
            }
        }

        private void OnCancelClick (object sender, RoutedEventArgs e)
        {
            if (operationGrid != null)
            {
                fmWPFBase.Interfaces.Destroyable.DestroyElement(operationGrid);
            }

            if (ViewModel != null)
            {
                ViewModel.OnCancel();
            }
        }


        public void Destroy ()
        {
            // Detaching again covers Destroy running before the control was ever loaded; removing
            // a handler that is not attached does nothing.
            this.Loaded -= new RoutedEventHandler(OnLoaded);
            PartTypeControl.PartTypeUserDecisionEvent -= this.OnPartTypeUserDecision;

            // The mode is cleared while PropertyChanged is still attached, so any change notice
            // for it still reaches OnSelectedPrepareModeChanged and destroys the hosted
            // sub-control.
            SetNoMode();

            if (ViewModel != null)
            {
                ViewModel.PropertyChanged -= this.OnPropertyChanged;
                ViewModel.OnClosing();
            }
        }
    }
}
