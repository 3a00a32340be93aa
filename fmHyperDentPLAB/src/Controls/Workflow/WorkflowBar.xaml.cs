/*
 * Shows a stack of wizard step buttons, hidden connection buttons and one progress element, and
 * keeps their check, enable and visibility states in step with the WizardStepManager. A user check
 * asks the manager to switch steps, and the manager's step-change event leads into
 * ReactToWizardStepChange, which rewrites the button states. The mStepChangedActive flag keeps
 * those programmatic check changes from calling the manager again. Calculation handler events
 * drive the progress element, and CommandManager requery events refresh the enabled state of
 * connection steps. Destroy has to be called before the bar is discarded, because the singleton
 * events keep references to its handlers.
 */
using dorvaVia.Companion;
using Sylenix.Dental;
using Sylenix.Utils;
using fmWPFApp.Controls;
using fmWPFBase.BaseClasses;
using fmWPFBase.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace dorvaVia.Controls
{
    /// <summary>
    /// Interaction logic for WorkflowBar.xaml
    /// </summary>
    public partial class WorkflowBar : UserControl, IDestroyable
    {
        /// <summary>
        /// Raised at the end of ReactToWizardStepChange with the checked button, or with null when
        /// no button is checked.
        /// </summary>
        public delegate void WorkflowStepChangedHandler(object sender, WorkflowButton active);
        public event WorkflowStepChangedHandler WorkflowStepChanged;

        #region private variables

        /// <summary>
        /// True while ReactToWizardStepChange runs. OnItemChecked ignores Checked events while it
        /// is set, so setting IsChecked in code does not call SetToWizardStep again.
        /// </summary>
        private bool mStepChangedActive = false;
        /// <summary>
        /// Last reported percentage, reused for Cancelling and RetryConvertToMesh so the progress
        /// display keeps its value instead of resetting.
        /// </summary>
        private int mLastPercentComplete = 0;

        #endregion // private variables

        #region instance variables

        /// <summary>
        /// Every button in insertion order, which matches the order in itemsStack. The backward
        /// search for a parent button depends on this order.
        /// </summary>
        private List<WorkflowButton> mWorkflowButtons = new List<WorkflowButton>();
        /// <summary>
        /// Hidden step buttons and every connection button. These are collapsed unless checked, or
        /// unless one is the connection of the active button.
        /// </summary>
        private List<WorkflowButton> mHiddenButtons = new List<WorkflowButton>();
        private List<WorkflowButton> mProgressButtons = new List<WorkflowButton>();
        /// <summary>
        /// Connection steps keyed by StepID. Only buttons with an ID in this map get IsEnabled from
        /// CanBeExecuted on requery.
        /// </summary>
        private Dictionary<string, WizardStep> mWizardSteps = new Dictionary<string, WizardStep>();

        #endregion // instance variables

        #region constructor

        public WorkflowBar()
        {
            InitializeComponent();
            // Call order fixes the button order. Load part, Set and check and Calculate start
            // visible, while the rest start hidden and disabled. The SetOperation slot has no
            // label or image until InsertControl fills them in.
            AddStepButton(WizardStep_LoadParts.ID, new LocString("Form_Dialog_LoadPart", "Load part"), "", "wizard_loadPart_48", false, false);
            AddStepButton(WizardStep_PrepareInqueue.ID, new LocString("Renritro_Prepare_Label", "Prepare"), "", "wizard_prepare_48", true, false);
            AddStepButton(WizardStep_LoadBlank.ID, new LocString("Form_Dialog_LoadBlank", "Load blank"), "", "wizard_blank_48", true, false);
            AddStepButton(WizardStep_LoadPartsIntoBlank.ID, new LocString("Form_Dialog_LoadBlank", "Load blank"), "", "wizard_blank_48", true, false);
            AddStepButton(WizardStep_CheckUp.ID, new LocString("Renritro_CheckUp_Label", "Set and check"), "", "copyToClipboard_48", false, false);
            AddStepButton(WizardStep_SetOperation.ID, null, "", "", true, false);
            AddStepButton(WizardStep_PreparePartNested.ID, new LocString("Renritro_Prepare_Label", "Prepare"), "", "wizard_prepare_48", true, false);
            AddStepButton(WizardStep_ChangeBlank.ID, new LocString("Form_Dialog_LoadBlank", "Load blank"), "", "wizard_blank_48", true, false);
            AddStepButton(WizardStep_EnvMachineFixture.ID, new LocString("Form_Dialog_Machining", "Select machining"), "", "machine_48", true, false);
            AddStepButton(WizardStep_Calculate.ID, new LocString("TP_calculate", "Calculate"), "", "wizard_calculate_48", false, true);

            // The ID "progress" must match the literal that UpdateProcessOnItems looks for.
            AddProgressElement("progress", new LocString("MachineConnect_Progress", "Progress"), "");

            ConnectToEvents();
        }

        private void ConnectToEvents()
        {
            if (WizardStepManager.Instance != null)
            {
                WizardStepManager.Instance.WizardStepChangedEvent += OnWizardStepChanged;
            }

            var calcHandler = fmHyperDentWPF.AppLogic.CalculationHandler.Instance;
            if (calcHandler != null)
            {
                calcHandler.CalculationProgressChangedEvent += OnCalculationProgressChanged;
                calcHandler.CalculationsEndedEvent += OnCalculationsEnded;
                calcHandler.CalculationStatusChangedEvent += OnCalculationStatusChanged;
                calcHandler.CalculationMessageOutEvent += OnCalculationMessageOut;
                calcHandler.CloseAdministrationEvent += OnCloseAdministration;
                calcHandler.ResetCalculationInformationEvent += OnResetCalculationInformation;
                calcHandler.SetAdministrationClosableEvent += OnSetAdministrationClosable;
            }

            fmHyperDentWPF.Operation.SetModeOperationManager.Instance.InsertControl += OnSetModeOperation_InsertControl;
            fmHyperDentWPF.Operation.SetModeOperationManager.Instance.RemoveControl += OnSetModeOperation_RemoveControl;
            CommandManager.RequerySuggested += OnCommandManagerRequerySuggested;
        }

        private void DisconnectFromEvents()
        {
            if (WizardStepManager.Instance != null)
            {
                WizardStepManager.Instance.WizardStepChangedEvent -= OnWizardStepChanged;
            }

            var calcHandler = fmHyperDentWPF.AppLogic.CalculationHandler.Instance;
            if (calcHandler != null)
            {
                calcHandler.CalculationProgressChangedEvent -= OnCalculationProgressChanged;
                calcHandler.CalculationsEndedEvent -= OnCalculationsEnded;
                calcHandler.CalculationStatusChangedEvent -= OnCalculationStatusChanged;
                calcHandler.CalculationMessageOutEvent -= OnCalculationMessageOut;
                calcHandler.CloseAdministrationEvent -= OnCloseAdministration;
                calcHandler.ResetCalculationInformationEvent -= OnResetCalculationInformation;
                calcHandler.SetAdministrationClosableEvent -= OnSetAdministrationClosable;
            }

            fmHyperDentWPF.Operation.SetModeOperationManager.Instance.InsertControl -= OnSetModeOperation_InsertControl;
            fmHyperDentWPF.Operation.SetModeOperationManager.Instance.RemoveControl -= OnSetModeOperation_RemoveControl;
            CommandManager.RequerySuggested -= OnCommandManagerRequerySuggested;
        }

        private void OnWizardStepChanged(WizardStep currentStep, List<WizardStep> prevSteps, List<WizardStep> nextSteps)
        {
            // A null current step becomes an empty ID, which ReactToWizardStepChange ignores, so
            // every button keeps its state.
            ReactToWizardStepChange(currentStep != null ? currentStep.StepID : String.Empty);
        }

        private void ReactToWizardStepChange(string stepID)
        {
            // Re-entry guard, in case a handler of WorkflowStepChanged or a Checked event leads
            // back here.
            if (mStepChangedActive) { return; }

            if (String.IsNullOrEmpty(stepID)) { return; }

            try
            {
                mStepChangedActive = true;

                if (mWorkflowButtons != null)
                {
                    // ActiveLastElement still holds the previous step at this point, because the
                    // loop below replaces it. It is copied only if that button was visible.
                    if (ActiveLastElement != null && !ActiveLastElement.IsHidden)
                        LastNonHiddenElement = ActiveLastElement;

                    // When no button has this ID, the loop below leaves check states and
                    // visibility alone and disables every button.
                    bool foundTarget = false;
                    foreach (var it in mWorkflowButtons)
                    {
                        if (it != null && it.ID == stepID)
                        {
                            foundTarget = true;
                            break;
                        }
                    }
                    for (int i = 0; i < mWorkflowButtons.Count; i++) 
                    {
                        var it = mWorkflowButtons[i];
                        if (it != null)
                        {
                            it.IsParent = false;
                            bool isMatch = it.ID == stepID;

                            if (foundTarget)
                            {
                                // Only the matching button stays checked, and it becomes
                                // ActiveLastElement.
                                it.IsChecked = isMatch;
                                if (isMatch)
                                    ActiveLastElement = it;
                            }

                            // The active button is disabled so it cannot be clicked again.
                            // isHiddenMatch does not depend on the current button, so a hidden
                            // active step disables every button, while a visible active step
                            // enables all the others, the progress element included.
                            if (isMatch || !foundTarget)
                            {
                                it.IsEnabled = false;
                            }
                            else
                            {
                                bool isHiddenMatch = false;
                                foreach (var hi in mHiddenButtons)
                                {
                                    if (hi != null && hi.ID == stepID)
                                    {
                                        isHiddenMatch = true;
                                        break;
                                    }
                                }

                                it.IsEnabled = !isHiddenMatch;
                            }

                            // Hidden non-progress buttons are shown only while checked, which
                            // collapses whichever hidden step was active before.
                            if (foundTarget && mHiddenButtons.Contains(it) && !mProgressButtons.Contains(it))
                            {
                                bool show = it.IsChecked.HasValue && it.IsChecked.Value;
                                it.Visibility = show ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

                                // connection buttons use the direct parent for navigation back
                                if (show && i > 0)
                                {
                                    // Walks back to the nearest button that is neither hidden nor
                                    // a connection. For example, an active LoadPartsIntoBlank at
                                    // index 3 skips the hidden LoadBlank and PrepareInqueue and
                                    // marks LoadParts at index 0. The mark survives because that
                                    // earlier button's own IsParent reset has already run.
                                    WorkflowButton directPreviousButton = null;
                                    for (int j = i - 1; j >= 0; j--)
                                    {
                                        directPreviousButton = mWorkflowButtons[j];
                                        if (directPreviousButton != null && 
                                            !directPreviousButton.IsHidden &&
                                            !directPreviousButton.IsConnection)
                                        {
                                            break;
                                        }
                                    }
                                    if (directPreviousButton != null)
                                    {
                                        directPreviousButton.IsParent = true;
                                    }
                                }
                            }
                        }
                    }
                }

                // The active button's connection button, with ID plus "OK", is made visible. It
                // stays visible until a later step change with a known ID collapses it again for
                // not being checked.
                if (ActiveElement != null)
                {
                    var connectionButton = GetConnectionButton(ActiveElement.ID);
                    if (connectionButton != null)
                    {
                        connectionButton.Visibility = System.Windows.Visibility.Visible;
                    }
                }

                // Raised while mStepChangedActive is still true, so any buttons a listener checks
                // do not trigger SetToWizardStep.
                WorkflowStepChanged?.Invoke(this, ActiveElement);
            }
            finally
            {
                // The flag is cleared even if a listener throws, otherwise every later step change
                // would be ignored.
                mStepChangedActive = false;
            }
        }

        #endregion // constructor

        // Returns the last selected element.
        public WorkflowButton ActiveLastElement { get; private set; }

        // Returns the selected tab element.
        public WorkflowButton ActiveElement
        {
            get
            {
                // Returns the first checked button in list order, or null. An indeterminate
                // IsChecked counts as unchecked.
                if (mWorkflowButtons != null)
                {
                    foreach (var it in mWorkflowButtons)
                    {
                        if (it != null)
                        {
                            if (it.IsChecked != null)
                            {
                                if (it.IsChecked.Value)
                                {
                                    return it;
                                }
                            }
                        }
                    }
                }

                return null;
            }
        }
        
        public WorkflowButton ActiveParentElement
        {
            get
            {
                // A visible active button is its own parent. A hidden one resolves to the button
                // that ReactToWizardStepChange marked with IsParent, or to null if none was
                // marked.
                var active = this.ActiveElement;
                if (active == null) { return null; }
                if (!active.IsHidden)
                {
                    return active;
                }
                if (mWorkflowButtons != null)
                {
                    foreach (var it in mWorkflowButtons)
                    {
                        if (it != null && it.IsParent)
                        {
                            return it;
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Set only in ReactToWizardStepChange, from the active button before the change.
        /// </summary>
        public WorkflowButton LastNonHiddenElement { get; private set; }

        // Adds a new step with the specified ID, Label and ImageName to the
        // Workflow.
        public void AddStepButton(string id, LocString label, string descr, string imageName, bool isHidden, bool isLastButton)
        {
            // Hidden buttons start disabled and collapsed, and visible ones start enabled.
            var linkbutton = new WorkflowButton
            {
                IsEnabled = !isHidden,
                ID = id,
                Label = label,
                Description = descr,
                ImageName = imageName,
                IsLastButton = isLastButton,
                IsHidden = isHidden,
            };
            // Each button sends its Checked event to OnItemChecked, and Destroy removes that
            // handler again.
            linkbutton.Checked += OnItemChecked;
            this.itemsStack.Children.Add(linkbutton);
            mWorkflowButtons.Add(linkbutton);
            if (isHidden)
            {
                mHiddenButtons.Add(linkbutton);
                linkbutton.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        public void AddConnectionStepButton(WizardStep wizardStep, LocString label, string descr, string imageName)
        {
            // GetConnectionButton finds this button only when its StepID equals another button's
            // ID followed by "OK". A null step gives an empty ID and no entry in mWizardSteps.
            var linkbutton = new WorkflowButton
            {
                ID = wizardStep != null ? wizardStep.StepID : String.Empty,
                Label = label,
                Description = descr,
                ImageName = imageName,
                IsLastButton = false,
                IsConnection = true,
            };
            linkbutton.Checked += OnItemChecked;
            this.itemsStack.Children.Add(linkbutton);
            mWorkflowButtons.Add(linkbutton);
            mHiddenButtons.Add(linkbutton);
            if (wizardStep != null)
            {
                // Dictionary.Add throws on a duplicate StepID after the button is already in the
                // stack and the lists.
                mWizardSteps.Add(wizardStep.StepID, wizardStep);
            }
            linkbutton.Visibility = System.Windows.Visibility.Collapsed;
        }

        // Adds a new hidden progress element with the specified ID and Label to the Workflow.
        public void AddProgressElement(string id, LocString label, string descr)
        {
            // Progress elements are disabled and collapsed, and become visible only through
            // ShowProgressItems.
            var progressButton = new WorkflowButton
            {
                IsEnabled = false,
                ID = id,
                Label = label,
                Description = descr,
                IsProgress = true,
            };
            progressButton.Checked += OnItemChecked;
            this.itemsStack.Children.Add(progressButton);
            mWorkflowButtons.Add(progressButton);
            mProgressButtons.Add(progressButton);
            progressButton.Visibility = System.Windows.Visibility.Collapsed;
        }

        private string GetConnectionID(string id)
        {
            // For example, step ID "X" gives connection ID "XOK".
            return id + "OK";
        }

        private WorkflowButton GetConnectionButton(string id)
        {
            // Only the hidden list is searched, and the first match wins, or null if none is
            // found.
            var connID = GetConnectionID(id);
            if (mHiddenButtons != null)
            {
                foreach(var it in mHiddenButtons)
                {
                    if (it != null && it.ID == connID)
                    {
                        return it;
                    }
                }
            }
            return null;
        }

        private void OnItemChecked(object sender, RoutedEventArgs e)
        {
            // Checks made in code by ReactToWizardStepChange are not step requests.
            if (mStepChangedActive) { return; }

            var button = sender as WorkflowButton;
            if (button == null) { return; }

            var manager = WizardStepManager.Instance;
            if (manager != null)
            {
                // No button state changes here. Those follow from the manager's step-change event
                // through OnWizardStepChanged.
                manager.SetToWizardStep(button.ID);
            }
        }

        /// <summary>
        /// WPF raises RequerySuggested on input and focus changes. CanBeExecuted here can override
        /// the enabled state that ReactToWizardStepChange set for connection buttons.
        /// </summary>
        private void OnCommandManagerRequerySuggested(object sender, EventArgs e)
        {
            if (mWorkflowButtons != null && mWizardSteps != null)
            {
                WizardStep step = null;
                foreach (var it in mWorkflowButtons)
                {
                    if (it != null && mWizardSteps.TryGetValue(it.ID, out step) && step != null)
                    {
                        it.IsEnabled = step.CanBeExecuted;
                    }
                }
            }
        }

        private void OnSetModeOperation_InsertControl(FrameworkElement elementToInsert, 
                                                      LocString label, 
                                                      string imageName)
        {
            if (elementToInsert == null) { return; }

            foreach (var it in mWorkflowButtons)
            {
                if (it != null && it.ID == WizardStep_SetOperation.ID)
                {
                    // Only the first SetOperation button is relabelled. A non-empty image name
                    // gets the "_48" size suffix, so "x" becomes "x_48", while an empty name stays
                    // empty.
                    it.Label = label;
                    if (!String.IsNullOrEmpty(imageName))
                    {
                        imageName += "_48";
                    }
                    it.ImageName = imageName;
                    break;
                }
            }
        }

        private void OnSetModeOperation_RemoveControl(FrameworkElement elementToRemove, bool isParentOperation)
        {
            // nothing here
        }

        private void OnCalculationsEnded(ModelCalculator calculator)
        {
            // A null calculator is reported as Success_Undefined, and the display always goes to
            // 100 percent.
            var success = calculator != null ? calculator.Success : CalculationSuccess.Success_Undefined;
            UpdateProcessOnItems(CalculationStatus.Finished, success, 100);
        }

        private void OnCalculationStatusChanged(CalculationStatus calcStatus)
        {
            var calculator = fmHyperDentWPF.AppLogic.CalculationHandler.Instance?.Calculator;
            var success = calculator != null ? calculator.Success : CalculationSuccess.Success_Undefined;

            // None does nothing. Starting and Running show the progress element at 0, Cancelling
            // and RetryConvertToMesh keep the last percentage, Finished shows 100, and any other
            // value does nothing.
            switch (calcStatus)
            {
                case CalculationStatus.None:
                    return;
                case CalculationStatus.Starting:
                    ShowProgressItems(true);
                    UpdateProcessOnItems(calcStatus, success, 0);
                    break;
                case CalculationStatus.Running:
                    ShowProgressItems(true);
                    UpdateProcessOnItems(calcStatus, success, 0);
                    break;
                case CalculationStatus.Cancelling:
                    UpdateProcessOnItems(calcStatus, success, mLastPercentComplete);
                    break;
                case CalculationStatus.RetryConvertToMesh:
                    UpdateProcessOnItems(calcStatus, success, mLastPercentComplete);
                    break;
                case CalculationStatus.Finished:
                    UpdateProcessOnItems(calcStatus, success, 100);
                    break;
            }
        }

        private void OnCalculationProgressChanged(string message, int percentCompleted)
        {
            // Stored first so that a later Cancelling or RetryConvertToMesh status can reuse it.
            mLastPercentComplete = percentCompleted;

            var handler = fmHyperDentWPF.AppLogic.CalculationHandler.Instance;
            var calculator = handler?.Calculator;
            // With no handler the status counts as Finished.
            var calcStatus = handler != null ? handler.CalcStatus : CalculationStatus.Finished;
            var success = calculator != null ? calculator.Success : CalculationSuccess.Success_Undefined;

            UpdateProcessOnItems(calcStatus, success, percentCompleted);
        }

        private void OnCalculationMessageOut(string msg, bool overwriteLast, bool serious)
        {
            // nothing here
        }

        private void OnResetCalculationInformation()
        {
            // Resets the display to Finished, Undefined and 0 before hiding it, so the next
            // calculation starts from an empty state.
            UpdateProcessOnItems(CalculationStatus.Finished, CalculationSuccess.Success_Undefined, 0);
            ShowProgressItems(false);
        }

        private void OnSetAdministrationClosable(bool closable)
        {
            // nothing here
        }

        private void OnCloseAdministration()
        {
            // nothing here
        }

        private void UpdateProcessOnItems(CalculationStatus calcStatus, CalculationSuccess calcSuccess, int percentCompleted)
        {
            if (mWorkflowButtons != null)
            {
                foreach (var it in mWorkflowButtons)
                {
                    if (it != null && it.ID == "progress")
                    {
                        // The user-cancel flag is read on every update and is false when no
                        // handler exists.
                        var isUserCancelled = fmHyperDentWPF.AppLogic.CalculationHandler.Instance?.IsUserCancelled == true;
                        // Updates every button whose ID is "progress", which the constructor adds
                        // once.
                        it.UpdateProcess(calcStatus, calcSuccess, percentCompleted, isUserCancelled);
                    }
                }
            }
        }

        private void ShowProgressItems(bool show)
        {
            if (mProgressButtons != null)
            {
                foreach (var it in mProgressButtons)
                {
                    if (it != null)
                    {
                        // Only visibility changes here. Progress values come from
                        // UpdateProcessOnItems.
                        it.Visibility = show ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                    }
                }
            }
        }

        public void Destroy()
        {
            // Removes the handlers from the singletons and from each button. The buttons
            // themselves stay in itemsStack.
            DisconnectFromEvents();
            if (mWorkflowButtons != null)
            {
                foreach (var it in mWorkflowButtons)
                {
                    if (it != null)
                    {
                        it.Checked -= OnItemChecked;
                    }
                }
            }
        }
    }
}
