/*
 * A page control for the guided part-open dialog that raises PartOpenGuidedApplyEvent when its
 * apply button is clicked, so the owning window can react. Destroy detaches the Loaded handler and
 * removes every subscriber of that event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using fmWPFBase.Interfaces;

namespace meltaNor.Controls
{
    /// <summary>
    /// Interaktionslogik für PartOpenGuidedControl.xaml
    /// </summary>
    public partial class PartOpenGuidedControl : UserControl, IDestroyable
    {

        #region ctors

        public PartOpenGuidedControl()
        {
            InitializeComponent();
            this.DataContext = this;
            this.Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
        }

        #endregion


        /// <summary>
        /// The event is null when nobody has subscribed, so it is raised only after the null check.
        /// </summary>
        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            if (PartOpenGuidedApplyEvent != null)
            {
                PartOpenGuidedApplyEvent();
            }
        }

        //----------------------------------------------------

        #region public methods

        public void InitUserActionRecordings()
        {
        }

        public void ReleaseUserActionRecordings()
        {
        }

        //----------------------------------------------------

        #region events

        public delegate void PartOpenGuidedApplyHandler();
        /// <summary>
        /// PartOpenGuidedWindow subscribes to this event to close itself with a positive dialog
        /// result.
        /// </summary>
        public event PartOpenGuidedApplyHandler PartOpenGuidedApplyEvent;

        #endregion

        /// <summary>
        /// Each delegate in the invocation list is removed one by one, leaving the event with no
        /// subscribers. GetInvocationList returns a separate array, so removing handlers inside the
        /// loop does not disturb the iteration.
        /// </summary>
        public void Destroy()
        {
            this.Loaded -= OnLoaded;

            if (PartOpenGuidedApplyEvent != null)
            {
                Delegate[] routedEventHandlers = PartOpenGuidedApplyEvent.GetInvocationList();
                if (routedEventHandlers != null)
                {
                    foreach (Delegate rd in routedEventHandlers)
                    {
                        if (rd != null)
                        {
                            PartOpenGuidedApplyHandler handler = rd as PartOpenGuidedApplyHandler;
                            if (handler != null)
                            {
                                PartOpenGuidedApplyEvent -= handler;
                            }
                        }
                    }
                }
            }
        }

        #endregion
    }
}
