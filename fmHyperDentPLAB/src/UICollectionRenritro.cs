/*
 * Installs the dorvaVia UI on top of the base UI collection. It sets the product distributor and
 * command utility, and registers its own factories and handlers on static and singleton events, so
 * shared code creates this product's load handler, selection manager and operation panels. Destroy
 * removes the same registrations after releasing the distributor and command utility.
 * OnCallToOperationControl is the dispatch point: a create call returns a new panel for a known
 * scene ID, and an unload call tells the given panel to unload. OnEndCurrentMode clears the mode
 * of the nested prepare panel when the current mode ends.
 */
using System;
using System.Windows;

using fmHyperDentWPF.AppLogic;
using fmHyperDentWPF.Operation;
using dorvaVia.Controls;
using dorvaVia.Operation;

namespace dorvaVia
{
    public class UICollectionRenritro : fmHyperDentWPF.UICollection
    {
        public UICollectionRenritro() : base()
        {
            mDistributor = new ProductDistributorRenritro();

            mExeCommandUtil = new Commands.ExeCommandUtilChairside();
            // Shared code asks this event for the command utility, and OnGetExeCommandUtilInstance
            // answers with the one created above.
            fmWPFApp.Commands.ExeCommandUtil.GetExeCommandUtilInstance += OnGetExeCommandUtilInstance;

            // Static events would keep calling these factories after this collection is gone, so
            // Destroy removes each one again.
            LoadObjectHandler.CreateLoadObject += RenritroLoadObjectHandler.CreateHandler;
            SelectionOperationManager.CreateSelectionOperationManager += SelectionOperationManagerRenritro.CreateManager;

            SceneView.CallToOperationControlEvent += this.OnCallToOperationControl;
            OperationInfo.Instance.EndCurrentModeEvent += OnEndCurrentMode;
        }

        public override void Destroy()
        {
            base.Destroy();

            if (mDistributor != null)
            {
                mDistributor.Destroy();
            }

            if (mExeCommandUtil != null)
            {
                // Removed together with destroying the utility, so no caller is handed a destroyed
                // instance.
                fmWPFApp.Commands.ExeCommandUtil.GetExeCommandUtilInstance -= OnGetExeCommandUtilInstance;
                mExeCommandUtil.Destroy();
            }

            LoadObjectHandler.CreateLoadObject -= RenritroLoadObjectHandler.CreateHandler;
            SelectionOperationManager.CreateSelectionOperationManager -= SelectionOperationManagerRenritro.CreateManager;

            SceneView.CallToOperationControlEvent -= this.OnCallToOperationControl;
            OperationInfo.Instance.EndCurrentModeEvent -= OnEndCurrentMode;
        }

        private fmWPFApp.Commands.ExeCommandUtil OnGetExeCommandUtilInstance()
        {
            return mExeCommandUtil;
        }

        private void OnEndCurrentMode()
        {
            // Searches the main window's visual tree; nothing happens when the panel or its view
            // model is absent.
            PrepareNestedOperationControl ctrl =
                fmWPFBase.Utilities.VisualUtil.FindChild<PrepareNestedOperationControl>(Globals.GetInstance().GetMainAppWindow(), string.Empty);
            if (ctrl != null && ctrl.ViewModel != null)
            {
                ctrl.SetNoMode();
            }
        }

        private object OnCallToOperationControl(string sceneID, string callID, params object[] parameters)
        {
            // Null or empty IDs produce no panel.
            if (String.IsNullOrEmpty(sceneID) || String.IsNullOrEmpty(callID))
            {
                return null;
            }

            switch (callID)
            {
                case "create":
                    switch (sceneID)
                    {
                        // Both IDs yield the same nested prepare panel.
                        case "prepare":
                        case "prepareNested":
                            return new PrepareNestedOperationControl();
                        case "prepareInqueue":
                            return new PrepareInqueueOperationControl();
                        case "loadpart":
                            return new LoadPartOperationControl();
                        case "blank":
                            return new PartBlankOperationControl();
                        case "connector":
                            return new ConnectorOperationControl();
                        case "checkup":
                            return new CheckUpOperationControl();
                        case "calculation":
                            return new CalculationOperationControl();
                    }
                    // An unknown scene ID falls through to the final null.
                    break;
                case "unload":
                    // unload child control
                    FrameworkElement frameworkElement = (parameters != null && parameters.Length != 0) ? parameters[0] as FrameworkElement : null;
                    if (frameworkElement != null)
                    {
                        (frameworkElement as PrepareNestedOperationControl)?.Unload();
                        (frameworkElement as PrepareInqueueOperationControl)?.Unload();
                        (frameworkElement as LoadPartOperationControl)?.Unload();
                        (frameworkElement as PartBlankOperationControl)?.Unload();
                        (frameworkElement as ConnectorOperationControl)?.Unload();
                        (frameworkElement as CheckUpOperationControl)?.Unload();
                        (frameworkElement as CalculationOperationControl)?.Unload();
                    }
                    break;
            }
            // Unload calls, unknown call IDs and unmatched scene IDs all return null.
            return null;
        }
    }
}
