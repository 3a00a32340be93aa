/*
 * Dialog that lists parts in a PartCollectionView and lets the user either close it or pass the
 * checked parts on through CallHyperDent. The constructor builds three toolbar buttons and a
 * static page hosting the view. It then subscribes to the view's check-count event, so the load
 * button is enabled only while something is checked. Window placement and the view's recordings
 * are set up once the native window source exists, and they are released in the Closing handler
 * under the same key.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using fmWPFBase.Controls.UserControls;
using fmWPFBase.Converter;
using Sylenix.Dental;
using Sylenix.Utils;
using fmWPFBase.Window;
using ThreeSConnect.DataHandling;

namespace ThreeSConnect.Controls
{
    /// <summary>
    /// Interaktionslogik für PartSelectionWindow.xaml
    /// </summary>
    public partial class PartSelectionWindow : ExtendedWindow {
        #region PRIVATE ATTRIBUTES

        /// <summary>
        /// Created in InitPageContent and hosted by the toolbar's static page; its check-count
        /// event drives the openhd button.
        /// </summary>
        private PartCollectionView mPartCollectionView;

        #endregion

        public PartSelectionWindow(List<PartItem> parts)
        {
            InitializeComponent ();

            InitPageContent (parts);

            Closing += OnClosing;

            PartSelectionToolbarContentPanel.ToolbarPosition = AlignmentY.Bottom;
            PartSelectionToolbarContentPanel.ToolbarButtonClickEvent += OnToolbarButtonClickEvent;

            // Starts from zero checked items, so the openhd button begins disabled until the view
            // reports a check.
            OnChecksChangedHandler (0);

            Title = Globals.GetInstance ().TranslatedAppName;
            Icon = Globals.GetInstance ().AppIcon;
        }

        /// <summary>
        /// Detaches from the view's check-count event when the window object is finalized.
        /// </summary>
        ~PartSelectionWindow () {
            if (mPartCollectionView != null) {
                mPartCollectionView.OnChecksChangedHandler -= OnChecksChangedHandler;
            }
        }
        #region OVERRIDES

        /// <summary>
        /// Recordings are initialized after the base call, at the point when the window's native
        /// source exists, rather than in the constructor.
        /// </summary>
        protected override void OnSourceInitialized (EventArgs e) {
            base.OnSourceInitialized (e);

            InitUserActionRecordings ();
        }

        #endregion

        #region INIT GUI

        private void InitCommonAppEnvironment() {
            if (Sylenix.AppBase.Application.Instance.AppSettings != null) {
                Sylenix.AppBase.Application.Instance.AppSettings.FieldChanged += OnFieldChanged;
            }
        }

        private void OnFieldChanged (object sender, string propname) {
            string appName = string.Empty;
            if (Sylenix.AppBase.Application.Instance.AppSettings != null) {
                object appNameObj = Sylenix.AppBase.Application.Instance.AppSettings.GetValue (propname);
                if (appNameObj is string)
                    appName = (string)appNameObj;
            }
        }

        #endregion

        #region HANDLE GUI

        private void InitPageContent (List<PartItem> parts) {
            // The identifiers ok, openhd and about are the keys later matched in
            // OnToolbarButtonClickEvent and looked up by GetToolbarButton.
            PartSelectionToolbarContentPanel.AddToolBarItem (ToolbarContentPanel.ToolbarSide.Left, "ok", new LocString ("General_OK", "OK"), new LocString ("General_OK", "OK"), new LocString ("Connect_OK_Description", "Handle parts later and close 3SConnect."), "accept_48", ToolbarContentPanel.InteractionType.Trigger);
            PartSelectionToolbarContentPanel.AddToolBarItem (ToolbarContentPanel.ToolbarSide.Left, "openhd", new LocString ("Connect_LoadInHD", "Load into hyperDENT"), new LocString ("Connect_LoadInHD", "Load into hyperDENT"), new LocString ("Connect_LoadInHD_Description", "Load checked parts in hyperDENT now for further processing."), "arrowRight_48", ToolbarContentPanel.InteractionType.Trigger);
            PartSelectionToolbarContentPanel.AddToolBarItem (ToolbarContentPanel.ToolbarSide.Right, "about", new LocString ("Form_Dialog_About", "About"), new LocString ("Form_Dialog_About", "About"), new LocString ("Connect_About_Description", "Informations for 3SConnect"), "info_48", ToolbarContentPanel.InteractionType.Trigger);

            mPartCollectionView = new PartCollectionView (parts);
            mPartCollectionView.OnChecksChangedHandler += OnChecksChangedHandler;

            string description = "The parts were included to the hyperDENT part management. In order to process them in hyperDENT now, select individual parts or material groups and click on 'Load into hyperDENT'.";
            PartSelectionToolbarContentPanel.AddStaticPage (new LocString ("Connect_Page_Title", "Part collection"), new LocString ("Connect_Page_Description", description), "connection_48", mPartCollectionView);
        }

        /// <summary>
        /// Receives the number of checked items: for example, 0 disables openhd and 3 enables it.
        /// IsEnabled is assigned only when the state actually changes.
        /// </summary>
        private void OnChecksChangedHandler (int numCheckedItems) {
            ModeChoiceButton button = PartSelectionToolbarContentPanel.GetToolbarButton ("openhd");
            if (button != null) {
                bool newButtonState = numCheckedItems > 0;
                if (button.IsEnabled != newButtonState)
                    button.IsEnabled = newButtonState;
            }
        }

        #endregion

        #region HANDLE EVENTS

        /// <summary>
        /// Dispatches on the toolbar identifier; null, empty or unknown identifiers do nothing.
        /// </summary>
        private void OnToolbarButtonClickEvent (object sender, string identifier) {
            if (string.IsNullOrEmpty (identifier))
                return;

            if (identifier.Equals ("about")) {
                AboutWindow aboutWindow = new AboutWindow (ImageConverter.ConvertImage ("corpLogo.png"), Globals.GetInstance ().Copyright);
                aboutWindow.ShowDialog (this);
            }else if (identifier.Equals ("ok")) {
                this.Close ();
            } else if (identifier.Equals ("openhd")) {
                try {
                    if (mPartCollectionView != null) {
                        mPartCollectionView.CallHyperDent ();
                    }
                } finally {
                    this.Close ();
                }
            }
        }

        /// <summary>
        /// Escape is marked handled and never reaches the base handler; every other key goes
        /// through the base implementation.
        /// </summary>
        protected override void ExtendedWindow_PreviewKeyDown (object sender, KeyEventArgs e) {
            if (e.Key == Key.Escape) {
                e.Handled = true;
                return;
            }

            base.ExtendedWindow_PreviewKeyDown (sender, e);
        }

        private void OnClosing (object sender, CancelEventArgs e) {
            // Unsubscribing first means this cleanup runs at most once, even if Closing is raised
            // again.
            Closing -= OnClosing;

            if (Sylenix.AppBase.Application.Instance?.AppSettings != null) {
                Sylenix.AppBase.Application.Instance.AppSettings.FieldChanged -= OnFieldChanged;
            }

            // Uses the same PartSelectionWindow key that InitUserActionRecordings registered with.
            ReleaseUserActionRecordings ();
        }

        #endregion

        #region USER ACTION RECORDINGS

        private void InitUserActionRecordings () {
            fmWPFBase.Settings.UserActionRecordings.InitWindowPlacement ("PartSelectionWindow", this);

            // The null-conditional call skips the view if InitPageContent has not created it.
            mPartCollectionView?.InitUserActionRecordings ();
        }

        private void ReleaseUserActionRecordings () {
            fmWPFBase.Settings.UserActionRecordings.ReleaseWindowPlacement ("PartSelectionWindow", this);

            mPartCollectionView?.ReleaseUserActionRecordings ();
        }

        #endregion
    }
}
