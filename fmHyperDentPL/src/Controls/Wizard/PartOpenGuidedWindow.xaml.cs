/*
 * A dialog that asks the user to load a part to start the workflow. It hosts PartOpenGuidedControl
 * as a static page, with a bottom toolbar holding a single Cancel button. Applying in the control
 * closes the window with DialogResult true. Cancel closes it without setting DialogResult, so
 * ShowDialog reports false. Window placement and control recordings start at source initialization
 * and are released on closing, where event handlers are removed and the panel is disposed.
 */
using System.ComponentModel;
using fmWPFApp.UserInterface;
using fmWPFBase.Controls;
using fmWPFBase.Controls.UserControls;
using fmWPFBase.Converter;
using fmWPFBase.Settings;
using Sylenix.Utils;

namespace meltaNor.Controls
{
    /// <summary>
    /// Interaction logic for PartOpenGuidedWindow.xaml
    /// </summary>
    public partial class PartOpenGuidedWindow :
        fmWPFBase.Window.ExtendedWindow
    {
        protected PartOpenGuidedControl mPartOpenGuidedControl;

        #region ctor methods

        public PartOpenGuidedWindow()
        {
            InitializeComponent();

            // The toolbar position is set before InitPageContent adds the toolbar item.
            PartOpenGuidedContentPanel.ToolbarPosition = System.Windows.Media.AlignmentY.Bottom;
            InitPageContent();
            PartOpenGuidedContentPanel.ToolbarButtonClickEvent += OnToolbarButtonClickEvent;

            // The title is bound through the language converter, so it follows later language
            // changes instead of being set once.
            LanguageConverter.SetLanguageBinding(this, TitleProperty, "Renritro_Workflow_StartProcess", "Start workflow process");
            Icon = ImageConverter.ConvertImage("appLite_icon.ico");
        }

        #endregion

        protected override void OnSourceInitialized(System.EventArgs e)
        {
            base.OnSourceInitialized(e);
            InitUserActionRecordings();
        }
        #region init pages        

        /// <summary>
        /// If the panel is missing, the method returns early and mPartOpenGuidedControl stays null.
        /// The later null-conditional calls allow for that case.
        /// </summary>
        private void InitPageContent()
        {
            if (PartOpenGuidedContentPanel == null)
            {
                return;
            }

            PartOpenGuidedContentPanel.AddToolBarItem(ToolbarContentPanel.ToolbarSide.Right, "cancel", new LocString("General_Cancel", "Cancel"), new LocString("General_Cancel", "Cancel"), new LocString("Renritro_Workflow_ContinueNoPart", "Continue to application without loading a part."), "exit.png", ToolbarContentPanel.InteractionType.Button, null);

            mPartOpenGuidedControl = new PartOpenGuidedControl();
            // This subscription is removed again in the Closing handler before the control is
            // destroyed.
            mPartOpenGuidedControl.PartOpenGuidedApplyEvent += OnPartOpenGuidedApply;
            PartOpenGuidedContentPanel.AddStaticPage(new LocString("Form_Dialog_LoadPart", "Load part"), new LocString("Renritro_Workflow_BeginWorkflow", "To begin the workflow process, press 'Load part'.\nIf you know, what you're doing, click on 'Cancel' without loading a part."), "PartOpenDialog.bmp", mPartOpenGuidedControl);
        }

        /// <summary>
        /// Virtual so a derived window can handle further identifiers. Null or empty identifiers
        /// are ignored, and only "cancel" acts here.
        /// </summary>
        protected virtual void OnToolbarButtonClickEvent(object sender, string identifier)
        {
            if (string.IsNullOrEmpty(identifier))
            {
                return;
            }

            if (identifier.Equals("cancel"))
            {
                this.Close();
            }
        }

        /// <summary>
        /// Setting DialogResult on a window shown with ShowDialog makes ShowDialog return true;
        /// Close then ends the dialog.
        /// </summary>
        private void OnPartOpenGuidedApply()
        {
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Forwards the language change to the panel so its toolbar and page texts are refreshed.
        /// </summary>
        protected override void OnLanguageChanged()
        {
            base.OnLanguageChanged();

            PartOpenGuidedContentPanel?.OnLanguageChanged();
        }

        /// <summary>
        /// Unhooks the window from the control and the panel before they are destroyed and
        /// disposed, so neither holds a reference back to the closing window.
        /// </summary>
        private void NewProjectWindow_Closing(object sender, CancelEventArgs e)
        {
            ReleaseUserActionRecordings();

            if (mPartOpenGuidedControl != null)
            {
                mPartOpenGuidedControl.PartOpenGuidedApplyEvent -= OnPartOpenGuidedApply;
                mPartOpenGuidedControl.Destroy();
            }

            if (PartOpenGuidedContentPanel != null)
            {
                PartOpenGuidedContentPanel.ToolbarButtonClickEvent -= OnToolbarButtonClickEvent;
                PartOpenGuidedContentPanel.Dispose();
            }
        }

        /// <summary>
        /// The "PartOpenGuidedWindow" key must match the one used in ReleaseUserActionRecordings so
        /// the stored placement is paired with this window.
        /// </summary>
        protected virtual void InitUserActionRecordings()
        {
            UserActionRecordings.InitWindowPlacement("PartOpenGuidedWindow", this);
            mPartOpenGuidedControl?.InitUserActionRecordings();
        }

        protected virtual void ReleaseUserActionRecordings()
        {
            UserActionRecordings.ReleaseWindowPlacement("PartOpenGuidedWindow", this);
            mPartOpenGuidedControl?.ReleaseUserActionRecordings();
        }

        //----------------------------------------------------
        #endregion
    }
}
