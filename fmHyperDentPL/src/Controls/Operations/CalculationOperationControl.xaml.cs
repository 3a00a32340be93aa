/*
 * Hosts the calculation operation view and shows a machine-connect page in its overlay grid
 * whenever the calculation handler singleton asks for a machine connection. The constructor
 * subscribes to that request at once, while status subscriptions wait for the first Loaded event.
 * The page is created in OnMachineConnectRequired and reports the user's choice through
 * ProcessDecisionEvent. It is torn down either when that choice is negative or when the
 * calculation status turns to CALCULATES. Destroy, reached through Unload, detaches the handlers
 * attached here and tells the view model it is closing.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using Sylenix.Dental;

using fmHyperDentWPF.AppLogic;
using fmHyperDentWPF.Calculation;
using fmHyperDentWPF.Controls;

namespace meltaNor.Controls
{
  /// <summary>
  /// Interaction logic for CalculationOperationControl.xaml
  /// </summary>
  public partial class CalculationOperationControl : UserControl, fmWPFBase.Interfaces.IDestroyable
  {

    //
    //------------------------------ Construction
    //

    public CalculationOperationControl()
    {
      InitializeComponent();

      // ViewModel reads the view model back from DataContext, so replacing DataContext elsewhere
      // makes ViewModel null, which the null-conditional calls below tolerate.
      DataContext = new CalculationOperationViewModel();

      this.Loaded += OnLoaded;
      // Subscribed in the constructor rather than in OnLoaded, so a connect request can be shown
      // before the control has loaded; Unload and Destroy both detach it.
      fmHyperDentWPF.AppLogic.CalculationHandler.Instance.MachineConnectRequired += OnMachineConnectRequired;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {

      // Loaded can fire each time the control re-enters the visual tree; the flag keeps status
      // handlers from being attached more than once, while the view model is still told of every
      // load.
      if (!mInitialized)
      {
        mInitialized = true;

        ConnectToProcessingEvents();
      }

      ViewModel?.OnLoaded();
    }

    //
    //------------------------------ Overrides
    //


    public void Unload()
    {
      fmHyperDentWPF.AppLogic.CalculationHandler.Instance.MachineConnectRequired -= OnMachineConnectRequired;

      Destroy();
    }


    //
    //------------------------------ Attributes
    //

    public CalculationOperationViewModel ViewModel
    {
      get => (DataContext as CalculationOperationViewModel);
    }

    //
    //------------------------------ Handler
    //

    private void ConnectToProcessingEvents()
    {
      CalculationHandler calcHandler = CalculationHandler.Instance;
      if (calcHandler != null)
      {
        calcHandler.CalculationStatusChangedEvent += OnCalculationStatusChanged;
        calcHandler.MachineStatusChanged += OnMachineStatusChanged;
      }
    }

    private void DisconnectFromProcessingEvents()
    {
      CalculationHandler calcHandler = CalculationHandler.Instance;
      if (calcHandler != null)
      {
        calcHandler.CalculationStatusChangedEvent -= OnCalculationStatusChanged;
        calcHandler.MachineStatusChanged -= OnMachineStatusChanged;
      }

      if (mMachineConnectPage != null)
      {
        mMachineConnectPage.ProcessDecisionEvent -= OnProcessDecision;
      }
    }

    private void OnMachineConnectRequired(CalculationConnect calcConnect)
    {
      // Reveals the overlay grid and places the new page in its second row (row index 1).
      mcOperGrid.Visibility = System.Windows.Visibility.Visible;

      mMachineConnectPage = new MachineConnectPage(calcConnect);

      Grid.SetRow(mMachineConnectPage, 1);
      mcOperGrid.Children.Add(mMachineConnectPage);

      mMachineConnectPage.ProcessDecisionEvent += OnProcessDecision;
    }


    private void OnCalculationStatusChanged(CalculationStatus calcStatus)
    {
      // Check if Calculation is active and refresh GUI
      CheckActivation();

      // remove Machine communication
      if (calcStatus == CalculationStatus.CALCULATES)
      {
        if (mMachineConnectPage != null)
        {
          mcOperGrid.Children.Remove(mMachineConnectPage);
          mMachineConnectPage.Destroy();
          mMachineConnectPage.ProcessDecisionEvent -= OnProcessDecision;
          // Clearing the field lets DisconnectFromProcessingEvents and later status changes see
          // that no page is present.
          mMachineConnectPage = null;
        } 
        mcOperGrid.Visibility = System.Windows.Visibility.Hidden;
      }
    }

    private void OnMachineStatusChanged(MachineConnect machStatus)
    {
      // Check if Calculation is active and refresh GUI
      if (machStatus == MachineConnect.CONNECT_ERROR || machStatus == MachineConnect.CONNECT_WARNING)
      {
        SetActivation(false);
      }
      else
      {
        CheckActivation();
      }
    }

    private void OnProcessDecision(object sender, bool setupConfirmed)
    {
      // The handler learns the decision for both outcomes; only a declined setup removes the page
      // here, a confirmed one stays until OnCalculationStatusChanged sees CALCULATES.
      CalculationHandler.Instance?.MachineConnectSetupFinished(setupConfirmed);

      if (!setupConfirmed)
      {
        // No production is started so just remove machine control
        if (mMachineConnectPage != null)
        {
          mcOperGrid.Children.Remove(mMachineConnectPage);
          mMachineConnectPage.Destroy();
          mMachineConnectPage.ProcessDecisionEvent -= OnProcessDecision;
          mMachineConnectPage = null;
        }

        mcOperGrid.Visibility = System.Windows.Visibility.Hidden;

      }
    }

    private void CheckActivation()
    {
      // Active when the handler reports calculating or its machine connection exists and is
      // running; with no handler the result is false.
      bool isRunning = false;
      CalculationHandler calculationHandler = CalculationHandler.Instance;
      if (calculationHandler != null)
      {
        if (calculationHandler.IsCalculating())
        {
          isRunning = true;
        }

        if (calculationHandler.MachineConnect != null && calculationHandler.MachineConnect.IsRunning)
        {
          isRunning = true;
        }
      }

      SetActivation(isRunning);
    }

    private void SetActivation(bool isProcessActive)
    {

    }

    //
    //------------------------------ Destroy Interface
    //

    public void Destroy()
    {
      this.Loaded -= OnLoaded;
      fmHyperDentWPF.AppLogic.CalculationHandler.Instance.MachineConnectRequired -= OnMachineConnectRequired;

      ViewModel?.OnClosing();

      DisconnectFromProcessingEvents();
    }

    //
    //------------------------------ Members
    //
    private MachineConnectPage mMachineConnectPage;
    /// <summary>
    /// Set on the first Loaded event so ConnectToProcessingEvents runs only once.
    /// </summary>
    private bool mInitialized = false;
  }

  public class CalculationOperationViewModel : INotifyPropertyChanged
  {
    //
    //------------------------------ Construction
    //

    public CalculationOperationViewModel()
    {

    }

    public void OnLoaded()
    {

    }

    public void OnClosing()
    {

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
  }
}
