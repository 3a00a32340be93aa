/*
 * A tab strip that mirrors the wizard. On every wizard step change it rebuilds two tabs, "Set and
 * check" and "Calculate", and selects the one matching the current step. When the user picks a
 * tab, it asks the wizard step manager to switch to that step. A flag marks selection changes
 * caused by the rebuild, so they are not sent back to the manager as new step requests. The
 * selection handler also re-stacks the tab z-order so the selected tab is drawn on top. TabDock
 * sets the tab strip side and a rotate angle that child elements inherit.
 */
using meltaNor.Companion;
using fmHyperDentWPF.AppLogic;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace meltaNor.Controls
{
    /// <summary>
    /// Interaction logic for TabStepControl.xaml
    /// </summary>
    public partial class TabStepControl : UserControl
    {
        #region member

        private Dock mTabDock;
        /// <summary>
        /// Created once and reused across rebuilds. The reference comparisons in OnSelectionChanged
        /// depend on these being the very items held by the tab control.
        /// </summary>
        private TabItem mCheckUpItem;
        private TabItem mCalculationItem;

        /// <summary>
        /// True only while OnWizardStepChanged is changing the items or the selection.
        /// </summary>
        private bool mIsInternalSelectionChange = false;

        #endregion

        #region dependency objects

        /// <summary>
        /// Registered with Inherits, so descendant elements can read the same angle. Its default is
        /// 0.
        /// </summary>
        public static readonly DependencyProperty RotateAngleProperty =
                    DependencyProperty.Register("RotateAngle",
                    typeof(double),
                    typeof(TabStepControl),
                    new FrameworkPropertyMetadata(0.0,
                    FrameworkPropertyMetadataOptions.Inherits,
                    OnRotateAngleChanged));

        #endregion

        #region ctor

        /// <summary>
        /// Subscribes to step changes only when a step manager instance exists; otherwise the tabs
        /// are never filled.
        /// </summary>
        public TabStepControl()
        {
            InitializeComponent();
            this.DataContext = this;
            if (WizardStepManager.Instance != null)
            {
                WizardStepManager.Instance.WizardStepChangedEvent += OnWizardStepChanged;
            }
        }

        #endregion

        #region properties

        /// <summary>
        /// Left sets the angle to 270 and puts the strip on the left; Right sets 90 and puts it on
        /// the right. Top and Bottom are only stored, leaving the angle and strip placement
        /// unchanged.
        /// </summary>
        public Dock TabDock
        {
            get { return mTabDock; }
            set
            {
                mTabDock = value;

                if (TabDock == Dock.Left)
                {
                    RotateAngle = 270;
                    tabControl.TabStripPlacement = Dock.Left;
                }
                else if (TabDock == Dock.Right)
                {
                    RotateAngle = 90;
                    tabControl.TabStripPlacement = Dock.Right;
                }

            }
        }

        private double RotateAngle
        {
            get
            {
                return (double)GetValue(RotateAngleProperty);
            }
            set
            {
                SetValue(RotateAngleProperty, value);
            }
        }
        private static void OnRotateAngleChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs eventArgs)
        {
            TabStepControl instance = (TabStepControl)depObj;
        }

        #endregion

        #region private methods

        /// <summary>
        /// Each header is translated once, when its item is first created.
        /// </summary>
        private void InitTabItems()
        {
            if (mCheckUpItem == null)
            {
                mCheckUpItem = new TabItem();
                mCheckUpItem.Header = fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Renritro_CheckUp_Label", "Set and check");
            }

            if (mCalculationItem == null)
            {
                mCalculationItem = new TabItem();
                mCalculationItem.Header = fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("TP_calculate", "Calculate");
            }
        }

        #endregion

        #region event methods

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged is a bubbling routed event, so this check drops selection changes
            // that come from nested selectors such as list boxes inside the tab content.
            if (e.Source is TabControl)
            {
                TabControl tabControl = sender as TabControl;
                ItemContainerGenerator generator = tabControl.ItemContainerGenerator;
                // ContainerFromItem only returns containers once generation has finished, so
                // z-order is skipped before that point.
                if (generator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                {
                    foreach (object o in tabControl.Items)
                    {
                        UIElement item = generator.ContainerFromItem(o) as UIElement;
                        // The selected tab gets 100, and every other tab gets 90 minus its index.
                        // With two tabs and the second one selected, index 0 gets 90 and index 1
                        // gets 100; with the first selected, index 1 gets 89.
                        Panel.SetZIndex(item, o == tabControl.SelectedItem ? 100 : 90 - tabControl.Items.IndexOf(o));
                    }
                }

                // Z-order is still updated during internal changes; only the step request is
                // skipped.
                if (mIsInternalSelectionChange)
                {
                    return;
                }

                if (tabControl.SelectedItem != null)
                {
                    TabItem tabItem = tabControl.SelectedItem as TabItem;
                    // A selected tab that is neither of the two known items causes no step change.
                    if (tabItem == mCheckUpItem)
                    {
                        WizardStepManager.Instance.SetToWizardStep(WizardStep_CheckUp.ID);
                    }
                    else if (tabItem == mCalculationItem)
                    {
                        WizardStepManager.Instance.SetToWizardStep(WizardStep_Calculate.ID);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the tab items to match currentStep. The flag stays set throughout, so the
        /// SelectionChanged events fired by Clear, Add and the selection assignment do not trigger
        /// new step requests.
        /// </summary>
        private void OnWizardStepChanged(WizardStep currentStep, List<WizardStep> prevSteps, List<WizardStep> nextSteps)
        {
            if (tabControl == null)
            {
                return;
            }

            try
            {
                mIsInternalSelectionChange = true;

                tabControl.Items.Clear();

                // A null current step leaves the tab control empty.
                if (currentStep != null)
                {
                    InitTabItems();


                    tabControl.Items.Add(mCheckUpItem);
                    tabControl.Items.Add(mCalculationItem);

                    if (currentStep.StepID == WizardStep_CheckUp.ID)
                    {
                        // On the check-up step, the Calculate tab is enabled only when a
                        // calculator already exists. On the calculate step it is always enabled.
                        mCalculationItem.IsEnabled = CalculationHandler.Instance.Calculator != null;
                        tabControl.SelectedItem = mCheckUpItem;
                    }
                    else if (currentStep.StepID == WizardStep_Calculate.ID)
                    {
                        mCalculationItem.IsEnabled = true;
                        tabControl.SelectedItem = mCalculationItem;
                    }
                }
            }
            finally
            {
                // The flag is reset in finally, so an exception during the rebuild cannot leave
                // user selections permanently ignored.
                mIsInternalSelectionChange = false;
            }
        }

        #endregion
    }
}
