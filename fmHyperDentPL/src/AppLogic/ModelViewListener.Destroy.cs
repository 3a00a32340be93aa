/*
 * Tears down the listener's links to scene views, buttons and the main window.
 * UpdateNavigationBindings keeps at most one navigation binding, tied to the current scene view's
 * model view, and replaces it when the view changes. Destroy detaches every event handler the
 * listener holds, drops the navigation binding, and clears its button and key-binding lists, so
 * nothing keeps calling into a destroyed listener.
 */
using System;
using System.Windows.Input;
using fmHyperDentWPF.AppLogic;
using fmWPFApp;
using fmWPFApp.Interaction.WPF;
using fmWPFBase;

namespace meltaNor.AppLogic
{
    public partial class ModelViewListener
    {
        #region Fields

        private WPFNavigationBinding mNavigationBinding;

        #endregion

        #region Private

        private void UpdateNavigationBindings (SceneView sceneView, SceneView lastSceneView)
        {
            // The same view with a live binding needs no rebuild.
            if (sceneView == lastSceneView && mNavigationBinding != null)
            {
                return;
            }

            // Unsubscribe before destroying, so the old binding cannot raise into this listener.
            if (mNavigationBinding != null)
            {
                mNavigationBinding.NavigationChanged -= OnNavigationChanged;
                mNavigationBinding.Destroy();
                mNavigationBinding = null;
            }

            // No binding is created for a missing view or model view, which leaves the field null.
            if (sceneView != null && sceneView.ModelView != null)
            {
                mNavigationBinding = new WPFNavigationBinding(sceneView.ModelView);
                mNavigationBinding.NavigationChanged += OnNavigationChanged;
            }
        }

        #endregion

        #region IDestroyable

        public void Destroy ()
        {
            // These are singleton events; leaving the handlers attached would keep the listener
            // reachable and invoked.
            ModelViewHandler.Instance.ModelViewIntializeEvent -= OnModelViewIntialize;
            ModelViewHandler.Instance.ModelViewChangedEvent -= OnModelViewChanged;

            if (mFirstSceneView != null && mFirstSceneView.ModelView != null)
            {
                mFirstSceneView.ModelView.OpenContextMenu -= OnOpenContextMenu;
                mFirstSceneView.ModelView.IsContextMenuOpened -= OnIsContextMenuOpened;
                mFirstSceneView = null;
            }

            // With a non-null last view, passing null releases its binding and creates none.
            UpdateNavigationBindings(null, mLastSceneView);
            mLastSceneView = null;

            if (mButtonsToBind != null)
            {
                // Only entries that are CommandButtons carry the visibility handler; other entries
                // are skipped.
                foreach (Object obj in mButtonsToBind)
                {
                    CommandButton button = obj as CommandButton;
                    if (button != null)
                    {
                        button.IsVisibleChanged -= OnIsVisibleChanged;
                    }
                }
                mButtonsToBind.Clear();
            }

            // If the main window is missing or not a meltaNorWindow, no key binding is removed,
            // but the list is still cleared.
            meltaNorWindow appWindow = Globals.GetInstance().GetMainAppWindow() as meltaNorWindow;
            if (mMainContainerBindings != null)
            {
                foreach (KeyBinding keyBinding in mMainContainerBindings)
                {
                    if (keyBinding != null && appWindow != null)
                    {
                        appWindow.InputBindings.Remove(keyBinding);
                    }
                }
                mMainContainerBindings.Clear();
            }
        }

        #endregion
    }
}
