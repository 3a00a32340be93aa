/*
 * Bar of workflow buttons, one per wizard step, kept in step with the wizard in both directions.
 * When WizardStepManager reports a step change, the button with that step's ID is checked and the
 * others are unchecked. When the user checks a button, the manager is asked to switch to its step.
 * The mStepChangedActive flag stops checks made while syncing from being sent back to the manager.
 * Hidden buttons stay collapsed and appear only while their step is active, marking the nearest
 * earlier visible button as their parent.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Sylenix.Utils;
using fmWPFApp.Controls;
using fmWPFBase.Interfaces;

namespace meltaNor.Controls
{
    public partial class WorkflowBar : UserControl, IDestroyable
    {
        public delegate void WorkflowStepChangedHandler(object sender, WorkflowButton active);
        public event WorkflowStepChangedHandler WorkflowStepChanged;

        /// <summary>
        /// True while ReactToWizardStepChange runs. Both it and OnItemChecked return early when it
        /// is set, which breaks the loop between checking a button and switching the step.
        /// </summary>
        private       bool                  mStepChangedActive;
        /// <summary>
        /// Buttons in the order they were added, which is also their order on screen; the parent
        /// search walks this list backwards.
        /// </summary>
        private List<WorkflowButton> mWorkflowButtons = new List<WorkflowButton>();
        /// <summary>
        /// Buttons added as hidden, which are shown only while checked.
        /// </summary>
        private List<WorkflowButton> mHiddenButtons   = new List<WorkflowButton>();

        #region ctors

        public WorkflowBar()
        {
            InitializeComponent();
            // The two prepare buttons are added hidden, and the calculate button is marked as the
            // last button.
            AddStepButton(Companion.WizardStep_LoadParts.ID,       new LocString("Form_Dialog_LoadPart", "Load part"), string.Empty, "wizard_loadPart_48", false, false);
            AddStepButton(Companion.WizardStep_PreparePart.ID,     new LocString("Renritro_Prepare_Label", "Prepare"), string.Empty, "wizard_prepare_48", true, false);
            AddStepButton(Companion.WizardStep_LoadBlank.ID,     new LocString("Form_Dialog_LoadBlank", "Load blank"), string.Empty, "wizard_blank_48", false, false);
            AddStepButton(Companion.WizardStep_CheckUp.ID,         new LocString("Renritro_CheckUp_Label", "Set and check"), string.Empty, "copyToClipboard_48", false, false);
            AddStepButton(Companion.WizardStep_PrepareCollection.ID, new LocString("Renritro_Prepare_Label", "Prepare"), string.Empty, "wizard_prepare_48", true, false);
            AddStepButton(Companion.WizardStep_Calculate.ID, new LocString("TP_calculate", "Calculate"), string.Empty, "wizard_calculate_48", false, true);

            if (Companion.WizardStepManager.Instance != null)
            {
                Companion.WizardStepManager.Instance.WizardStepChangedEvent += OnWizardStepChanged;
            }
        }

        /// <summary>
        /// The first button whose IsChecked is true, or null when none is checked.
        /// </summary>
        public WorkflowButton ActiveElement
        {
	        get
	        {
		        if (
			        mWorkflowButtons != null
		                     )
		        {
			        foreach (
				        WorkflowButton currButton in mWorkflowButtons
			                      )
			        {
				        if (currButton != null)
				        {
					        if (currButton.IsChecked.HasValue)
						{
							if (currButton.IsChecked.Value)
							{
								return currButton;
							}
						}
				        }
			        }
		        }

		        return null;
	        }
        }

        #endregion

        #region methods

        private void OnWizardStepChanged(Companion.WizardStep currentStep, List<Companion.WizardStep> prevSteps, List<Companion.WizardStep> nextSteps)
        {
            ReactToWizardStepChange(currentStep != null ? currentStep.StepID : string.Empty);
        }

        /// <summary>
        /// An unknown ID leaves check states and hidden buttons unchanged, but IsParent is still
        /// cleared on every button and the event still fires. Example: when the prepare-collection
        /// step becomes active, its button at index 4 is shown. The backward walk stops at the
        /// visible check-up button at index 3, which becomes its parent.
        /// </summary>
        private void ReactToWizardStepChange(string stepID)
        {
            if (mStepChangedActive)
            {
                return;
            }
            if (string.IsNullOrEmpty(stepID))
            {
                return;
            }

            try
            {
            	mStepChangedActive = true;
                if (mWorkflowButtons != null)
                {
                    bool existsStep = false;
                    foreach (WorkflowButton button in mWorkflowButtons)
                    {
                        if (button != null)
                        {
                            if (button.ID == stepID)
                            {
                                existsStep = true;
                                break;
                            }
                        }
                    }
                    for (int i = 0; i < mWorkflowButtons.Count; i++)
                    {
                        WorkflowButton currButton = mWorkflowButtons[i];
                        if (currButton != null)
                        {
                            currButton.IsParent = false;
                            bool isMatch = currButton.ID == stepID;
                            if (existsStep)
                            {
                                currButton.IsChecked = isMatch;
                            }
                            if (existsStep && mHiddenButtons.Contains(currButton))
                            {
                                bool isActive = currButton.IsChecked.HasValue && currButton.IsChecked.Value;
                                currButton.Visibility = isActive ? Visibility.Visible : Visibility.Collapsed;
                                if (isActive && i > 0)
                                {
                                    WorkflowButton prevButton = null;
                                    // Stops at the first visible button; if every earlier button
                                    // is hidden, prevButton is left at index 0.
                                    for (int reverseIndex = i - 1; reverseIndex >= 0; reverseIndex--)
                                    {
                                        prevButton = mWorkflowButtons[reverseIndex];
                                        if (prevButton != null)
                                        {
                                            if (!prevButton.IsHidden)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    if (prevButton != null)
                                    {
                                        prevButton.IsParent = true;
                                    }
                                }
                            }
                        }
                    }
                }
                // Raised inside the try, so the flag is still set while handlers run and any
                // checks they cause do not reach the manager.
                WorkflowStepChangedHandler handler = WorkflowStepChanged;
                if (handler != null)
                {
                    handler(this, ActiveElement);
                }
            }
            finally
            {
                // Cleared in finally so that an exception does not leave the bar ignoring all
                // later step changes.
                mStepChangedActive = false;
            }
        }

        /// <summary>
        /// Each button starts disabled with its Checked event wired to OnItemChecked; hidden
        /// buttons also start collapsed.
        /// </summary>
        public void AddStepButton(string id, LocString label, string descr, string imageName, bool isHidden, bool isLastButton)
        {
            WorkflowButton button = new WorkflowButton
                                    {
                                        IsEnabled = false,
                                        ID = id,
                                        Label = label,
                                        Description = descr,
                                        ImageName = imageName,
                                        IsLastButton = isLastButton,
                                        IsHidden = isHidden
                                    };
            button.Checked += OnItemChecked;
            itemsStack.Children.Add(button);
            mWorkflowButtons.Add(button);

            if (isHidden)
            {
                mHiddenButtons.Add(button);
                button.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Only user-driven checks reach the manager, because checks made while syncing are
        /// filtered out by the flag. Unchecking is not handled here.
        /// </summary>
        private void OnItemChecked(object sender, RoutedEventArgs e)
        {
            if (mStepChangedActive)
            {
                return;
            }
            if (sender == null)
            {
                return;
            }
            WorkflowButton button = sender as WorkflowButton;
            if (button == null)
            {
                return;
            }

            if (Companion.WizardStepManager.Instance != null)
            {
                Companion.WizardStepManager.Instance.SetToWizardStep(button.ID);
            }
        }

        /// <summary>
        /// Detaches from the manager so that a destroyed bar no longer receives step changes.
        /// </summary>
        public void Destroy()
        {
            if (Companion.WizardStepManager.Instance != null)
            {
                Companion.WizardStepManager.Instance.WizardStepChangedEvent -= OnWizardStepChanged;
            }
            if (mWorkflowButtons != null)
            {
                foreach (WorkflowButton button in mWorkflowButtons)
                {
                    if (button != null)
                    {
                        button.Checked -= OnItemChecked;
                    }
                }
            }
        }

        #endregion
    }
}
