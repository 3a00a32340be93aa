/*
 * Shows the state of a calculation and offers follow-up actions in a WPF control whose bindings
 * read a small view model. On first load the control subscribes to the calculation handler
 * singleton's status and start events. CheckActivation reduces each status change to an "active"
 * flag plus a success value, and the view model turns these into its ended and ended-without-error
 * properties. Button clicks go to the view model, which switches the wizard step or executes
 * commands through the command handler. Destroy, called directly or via Unload, removes the Loaded
 * handler and both handler subscriptions so the singleton stops calling into a discarded control.
 */
using System.Windows;
using System.Windows.Controls;

namespace dorvaVia.Controls
{
    public partial class CalculationOperationControl : UserControl, fmWPFBase.Interfaces.IDestroyable
    {
        /// <summary>
        /// WPF raises Loaded again each time the control is re-added to the visual tree; this flag
        /// keeps the handler subscriptions from being added more than once.
        /// </summary>
        bool mInitialized = false;

        public CalculationOperationControl()
        {
            InitializeComponent();
            DataContext = new CalculationOperationViewModel();
            Loaded += new RoutedEventHandler(OnLoaded);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (false == mInitialized)
            {
                mInitialized = true;
                ConnectToProcessingEvents();
            }

            // Runs on every Loaded, not just the first, so the started state is re-announced to
            // bindings each time the control reappears.
            if (ViewModel != null)
                ViewModel.OnLoaded();
        }

        public void Unload()
        {
            Destroy();
        }

        /// <summary>
        /// Cast rather than a stored field: it returns null if DataContext holds anything other
        /// than a CalculationOperationViewModel, which is why callers check for null.
        /// </summary>
        public CalculationOperationViewModel ViewModel
        {
            get
            {
                return DataContext as CalculationOperationViewModel;
            }
        }

        #region Activation
        private void ConnectToProcessingEvents()
        {
            fmHyperDentWPF.AppLogic.CalculationHandler aCalcHandler = fmHyperDentWPF.AppLogic.CalculationHandler.Instance;
            
            if (aCalcHandler != null)
            {
                aCalcHandler.CalculationStatusChangedEvent += new fmHyperDentWPF.AppLogic.CalculationHandler.CalculationStatusChanged(OnCalculationStatusChanged);
                aCalcHandler.CalculationStartedEvent += new fmHyperDentWPF.AppLogic.CalculationHandler.CalculationStarted(OnCalculationStarted);

                if (aCalcHandler.Calculator != null)
                {
                    // Catches a calculation that began before this control subscribed: either one
                    // is running now or the calculator already has a path set, so the started
                    // event was missed and the state is set directly.
                    if (aCalcHandler.IsCalculating() || !string.IsNullOrEmpty(aCalcHandler.Calculator.CalculationPath))
                    {
                        ViewModel.SetCalculationStarted();
                    }
                }
            }
        }

        private void DisconnectFromProcessingEvents()
        {
            fmHyperDentWPF.AppLogic.CalculationHandler aCalcHandler = fmHyperDentWPF.AppLogic.CalculationHandler.Instance;

            if (aCalcHandler != null)
            {
                // Removing a newly created delegate works because delegate equality compares
                // target and method, so this detaches the exact handlers added in
                // ConnectToProcessingEvents.
                aCalcHandler.CalculationStatusChangedEvent -= new fmHyperDentWPF.AppLogic.CalculationHandler.CalculationStatusChanged(OnCalculationStatusChanged);
                aCalcHandler.CalculationStartedEvent -= new fmHyperDentWPF.AppLogic.CalculationHandler.CalculationStarted(OnCalculationStarted);
            }
        }

        /// <summary>
        /// The status argument is ignored; the current state is re-read from the handler instead.
        /// </summary>
        private void OnCalculationStatusChanged(Sylenix.Dental.CalculationStatus calcStatus)
        {
            CheckActivation();
        }

        private void OnCalculationStarted()
        {
            if (ViewModel != null)
                ViewModel.SetCalculationStarted();
        }

        /// <summary>
        /// The process counts as active if a calculation is running or the machine connection is
        /// running, and the success value stays UNKNOWN when no calculator exists. For example, a
        /// calculation that finished with OK while the machine is still running gives active true,
        /// so the view model does not yet report an error-free end.
        /// </summary>
        private void CheckActivation()
        {
            // check for activation/deactivation
            bool aProcessActive     = false;
            Sylenix.Dental.CalculationSuccess aCalcSuccess = Sylenix.Dental.CalculationSuccess.UNKNOWN;
            fmHyperDentWPF.AppLogic.CalculationHandler aCalcHandler = fmHyperDentWPF.AppLogic.CalculationHandler.Instance;

            if (aCalcHandler != null)
            {
                if (aCalcHandler.IsCalculating())
                {
                    aProcessActive = true;
                }

                if (aCalcHandler.Calculator != null)
                {
                    aCalcSuccess = aCalcHandler.Calculator.Success;
                }

                if (aCalcHandler.MachineConnect != null)
                {
                    if (aCalcHandler.MachineConnect.IsRunning)
                    {
                        aProcessActive = true;
                    }
                }
            }

            SetActivation(aProcessActive, aCalcSuccess);
        }

        private void SetActivation(bool isProcessActive, Sylenix.Dental.CalculationSuccess calcSuccess)
        {
            if (ViewModel != null)
                ViewModel.SetActivation(isProcessActive, calcSuccess);
        }
        #endregion Activation

        #region UI-Callbacks
        private void OnSetCheckClick(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
                ViewModel.OnSetCheck();
        }

        private void OnNewProjectClick(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
                ViewModel.OnNewProject();
        }

        private void OnExitClick(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
                ViewModel.OnExit();
        }
        #endregion UI-Callbacks

        #region IDestroyable interface
        public void Destroy()
        {
            // Detaches the load handler so no further Loaded events reach the view model, then
            // releases the singleton's events, without which the handler would keep referencing
            // and updating this control.
            Loaded -= new RoutedEventHandler(OnLoaded);

            if (ViewModel != null)
                ViewModel.OnClosing();

            DisconnectFromProcessingEvents();
        }
        #endregion IDestroyable interface
    }

    public class CalculationOperationViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        bool mIsCalculationStarted = false;
        bool mIsCalculationEnded = false;
        bool mIsCalculationEndedWithoutError = false;

        public CalculationOperationViewModel()
        {
        }

        /// <summary>
        /// The setter only notifies on a change, so this forces bindings to re-read
        /// IsCalculationStarted even when it was set before they attached.
        /// </summary>
        public void OnLoaded()
        {
            NotifyPropertyChanged("IsCalculationStarted");
        }

        public void OnClosing()
        {
        }

        /// <summary>
        /// Active gives ended false and without-error false; inactive with OK gives both true;
        /// inactive with any other success value gives ended true but without-error false.
        /// </summary>
        public void SetActivation(bool isProcessActive, Sylenix.Dental.CalculationSuccess calcSuccess)
        {
            IsCalculationEnded = !isProcessActive;
            IsCalculationEndedWithoutError = (false == isProcessActive && calcSuccess == Sylenix.Dental.CalculationSuccess.OK);
        }

        public void SetCalculationStarted()
        {
            IsCalculationStarted = true;
        }

        public void OnSetCheck()
        {
            Companion.WizardStepManager.Instance.SetToWizardStep(Companion.WizardStep_CheckUp.ID);
        }

        public void OnNewProject()
        {
            fmInterfaceBase.Commands.CommandHandler handler = fmInterfaceBase.Commands.CommandHandler.GetInstance();
            // Without a command handler instance the click does nothing.
            if (handler == null)
                return;

            handler.CommandExe(new Commands.NewProjectWelcome());
        }

        public void OnExit()
        {
            fmInterfaceBase.Commands.CommandHandler handler = fmInterfaceBase.Commands.CommandHandler.GetInstance();
            if (handler == null)
                return;

            handler.CommandExe(new fmHyperDentWPF.Commands.CloseApp());
        }

        // ViewModel changed events
        #region INotifyPropertyChanged Members
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Properties
        /// <summary>
        /// Each setter raises PropertyChanged only when the value changes, so repeated status
        /// events with the same state cause no binding updates.
        /// </summary>
        public bool IsCalculationStarted
        {
            get { return mIsCalculationStarted; }
            set
            {
                if (mIsCalculationStarted != value)
                {
                    mIsCalculationStarted = value;
                    NotifyPropertyChanged("IsCalculationStarted");
                }
            }
        }

        public bool IsCalculationEnded
        {
            get { return mIsCalculationEnded; }
            set
            {
                if (mIsCalculationEnded != value)
                {
                    mIsCalculationEnded = value;
                    NotifyPropertyChanged("IsCalculationEnded");
                }
            }
        }

        public bool IsCalculationEndedWithoutError
        {
            get { return mIsCalculationEndedWithoutError; }
            set
            {
                if (mIsCalculationEndedWithoutError != value)
                {
                    mIsCalculationEndedWithoutError = value;
                    NotifyPropertyChanged("IsCalculationEndedWithoutError");
                }
            }
        }
        #endregion Properties

        #region Event Handling
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion Event Handling
    }
}
