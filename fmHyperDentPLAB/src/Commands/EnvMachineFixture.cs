/*
 * Shows a machining-selection panel as the top control of the main window and keeps the command
 * open until the panel reports that it is closed. Execute disables the operation container,
 * creates an EnvironmentMachineFixtureControl, subscribes to its CloseStepEvent and shows it.
 * OnEnvironmentCloseStep then unsubscribes, hides the same control, enables the container again
 * and ends the command. So a successful run ends in the close handler, while inside Execute the
 * command is ended only when an exception is caught.
 */
using Sylenix.Dental;
using fmHyperDent.Commands;
using dorvaVia;
using dorvaVia.Commands;
using fmHyperDentWPF.Controls;
using fmInterfaceBase.Commands;
using InfoBox;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using fmWPFApp;
using Sylenix.Utils;
using fmHyperDentWPF.Projectlab;
using fmInterfaceBase.AppLogic;
using fmWPFBase;

namespace dorvaVia.Commands
{
    public class EnvMachineFixture : Command
    {
        /// <summary>
        /// Label cache shared by all instances, built on the first GetLabel call and returned
        /// unchanged afterwards.
        /// </summary>
        static LocString mLabel;

        // constructor
        public EnvMachineFixture() :
            base()
        {
            // Flags read by the command base: the command may be interrupted and is not cancelled
            // by the interruption, so the shown panel stays open.
            mCanBeInterrupted = true;
            mCancelOnInterrupt = false;
        }

        static public LocString GetLabel(CommandContext cc)
        {
            if (mLabel == null)
            {
                mLabel = new LocString("Form_Dialog_Machining", "Select machining");
            }
            return mLabel;
        }

        static public bool CanBeExecuted(CommandContext cc)
        {
            return true;
        }

        public override List<Type> GetValidCommandsInContext(CommandContext cc)
        {
            return base.GetValidCommandsInContext(cc);
        }

        public override bool PreExecute(CommandContext cc)
        {
            return base.PreExecute(cc);
        }

        public override void PostExecute(CommandContext cc)
        {
            base.PostExecute(cc);
        }


        public override bool Execute(CommandContext cc)
        {
            try
            {
                // The as-cast yields null when the main window is not a dorvaViaWindow; then no
                // panel is shown and Execute still returns true.
                dorvaViaWindow mainApp = Globals.GetInstance().GetMainAppWindow() as dorvaViaWindow;
                if (mainApp != null)
                {
                    UIElement opContainer = mainApp.GetOperationContainer();
                    if (opContainer != null)
                    {
                        // Blocks the operation area while the panel is open;
                        // OnEnvironmentCloseStep enables it again.
                        opContainer.IsEnabled = false;
                    }
                    EnvironmentMachineFixtureControl control = new EnvironmentMachineFixtureControl();
                    // Subscribed before the panel is shown so that a close reported by the control
                    // reaches this command; the handler removes the subscription again.
                    control.CloseStepEvent += OnEnvironmentCloseStep;
                    mainApp.ShowTopControl(control, true);
                    // Invoke at ContextIdle priority waits until the dispatcher has worked off
                    // higher-priority items such as layout and rendering, so the panel is drawn
                    // before Execute returns.
                    Application.Current.Dispatcher.Invoke(() => { }, DispatcherPriority.ContextIdle);
                }
                return true;
            }
            catch (Exception ex)
            {
                LocString title = new LocString("Msg_Title_Error", "Error");
                CustomMessageBox.ShowMessageBox(ex.Message, title.GetString(), InformationBoxButtons.OK, InformationBoxIcon.Error);
                // After a failure the close handler may never run, so the command is ended here.
                FireCommandEnded();
                return false;
            }
        }

        /// <summary>
        /// Called by the control when it closes; success is not read, so both outcomes restore the
        /// window the same way.
        /// </summary>
        void OnEnvironmentCloseStep(Boolean success, EnvironmentMachineFixtureControl control)
        {
            if(control != null )
            {
                control.CloseStepEvent -= OnEnvironmentCloseStep;
            }
            // Each lookup is null-guarded, and FireCommandEnded runs even when no main window is
            // found.
            var mainApp = Globals.GetInstance() != null ? Globals.GetInstance().GetMainAppWindow() : null;
            dorvaViaWindow mainAppWindow = mainApp != null ? mainApp as dorvaViaWindow : null;
            if (mainAppWindow != null)
            {
                mainAppWindow.ShowTopControl(control, false);
                UIElement opContainer = mainAppWindow.GetOperationContainer();
                if (opContainer != null)
                {
                    opContainer.IsEnabled = true;
                }
            }
            FireCommandEnded();
        }
    }
}
