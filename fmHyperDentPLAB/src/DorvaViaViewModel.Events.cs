/*
 * Handles a model-view change by refreshing the control-bar focus. On closing, it detaches the
 * view model from the model-view handler and three control events, so they no longer call it.
 */
using fmHyperDentWPF.AppLogic;
using fmHyperDentWPF.Controls;

namespace dorvaVia
{
    public partial class DorvaViaViewModel
    {
        #region model view changed / closing
        void OnModelViewChanged(SceneView sceneView, bool isFirstUse)
        {
            OnControlBarFocusChanged();
        }

        public void OnClosing()
        {
            ModelViewHandler.Instance.ModelViewChangedEvent -= OnModelViewChanged;
            CalculationControl.CalcMessagesExpanded -= OnCalcMessagesExpanded;
            EnvironmentSelectionControl.EnvironmentSelectionLoaded -= OnToolbarSelectionLoaded;
            PartSelectionControl.PartSelectionLoaded -= OnToolbarSelectionLoaded;
        }
        #endregion
    }
}
