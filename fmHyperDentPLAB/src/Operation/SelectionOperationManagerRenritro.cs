/*
 * Builds and caches the WPF controls shown for selected objects, keyed by string in the inherited
 * mControlMap. Each getter returns the cached control for its key after refreshing it from the
 * given model and selection, or constructs the control, stores it under that key and returns it.
 * InitializeControls runs the domain-model getters once with an empty selection so those controls
 * exist up front, and replaces the implant-interface and hole controls outright. The prepare
 * variants take a BlankModel, use keys prefixed with prepare_ and are created only when first
 * requested.
 */
using Sylenix.Dental;
using fmHyperDentWPF;
using fmHyperDentWPF.Controls;
using fmHyperDentWPF.Operation;
using fmWPFBase.Interfaces;
using System;
using System.Collections.Generic;
using System.Windows;

namespace dorvaVia.Operation
{
    public class SelectionOperationManagerRenritro : SelectionOperationManager
    {
        #region Construction and Destruction

        /// <summary>
        /// Protected so that instances come from CreateManager.
        /// </summary>
        protected SelectionOperationManagerRenritro()
            : base()
        {
        }

        #endregion

        #region Methods
        /// <summary>
        /// Each call returns a new instance, handed out as the base SelectionOperationManager type.
        /// </summary>
        public static SelectionOperationManager CreateManager()
        {
            return new SelectionOperationManagerRenritro();
        }

        public override void InitializeControls(DomainModel model)
        {
            // Every control is created or refreshed against this one empty list of capacity 0, so
            // none starts with a selection.
            List<object> pSelectedObjects = new List<object>(0);

            // The order only decides which keys are added first; each call fills or refreshes its
            // own key, and the returned controls are not used here.
            this.GetEnvironmentControl(model);

            this.GetNestedPartControl(model, pSelectedObjects);

            this.GetPartInfoControl(model, pSelectedObjects);

            this.GetConnectorControl(model, pSelectedObjects);

            this.GetSinterPinControl(model, pSelectedObjects);

            this.GetSinterFrameControl(model, pSelectedObjects);

            this.GetPartTagControl(model, pSelectedObjects);

            this.GetPreparationLineControl(model, pSelectedObjects);

            this.GetFeatureCurveControl(model, pSelectedObjects);

            this.GetPonticControl(model, pSelectedObjects);

            // These are built directly: GetImplantInterfaceControl would return null for this
            // empty selection, since it needs a ScrewChannel as the first object.
            this.InitImplantInterfaceControls(model, pSelectedObjects);
        }

        protected override FrameworkElement GetEnvironmentControl(DomainModel model)
        {
            FrameworkElement control;

            // The cached entry is cast with as, so each key must hold the control type its getter
            // creates; a different type would make the update call throw a NullReferenceException.
            if (this.mControlMap.TryGetValue("environment", out control))
            {
                (control as EnvironmentSelectionControl).UpdateFromModel(model);
                return control;
            }

            // Add is reached only when the key is absent, so it does not hit the duplicate-key
            // exception.
            control = new EnvironmentSelectionControl(model);
            this.mControlMap.Add("environment", control);
            return control;
        }

        protected override FrameworkElement GetNestedPartControl(DomainModel model, List<Object> selectedObjects)
        {
            FrameworkElement control;

            // A cached part-selection control is refreshed with both the model and the new
            // selection before reuse.
            if (this.mControlMap.TryGetValue("nestedpart", out control))
            {
                (control as PartSelectionControl).UpdateFromModel(model, selectedObjects);
                return control;
            }

            control = new PartSelectionControl(model, selectedObjects);
            this.mControlMap.Add("nestedpart", control);
            return control;
        }

        protected override FrameworkElement GetPartInfoControl(DomainModel model, List<Object> selectedObjects)
        {
            FrameworkElement control;

            if (this.mControlMap.TryGetValue("partinfo", out control))
            {
                (control as PartInfoControl).UpdateFromModel(model, selectedObjects);
                return control;
            }

            control = new PartInfoControl(model, selectedObjects);
            this.mControlMap.Add("partinfo", control);
            return control;
        }

        protected override FrameworkElement GetConnectorControl(DomainModel model, List<Object> selectedObjects)
        {
            FrameworkElement control;

            if (this.mControlMap.TryGetValue("connector", out control))
            {
                (control as ConnectorSelectionControl).UpdateFromModel(model, selectedObjects);
                return control;
            }

            control = new ConnectorSelectionControl(model, selectedObjects);
            this.mControlMap.Add("connector", control);
            return control;
        }

        protected override FrameworkElement GetSinterPinControl(DomainModel model, List<Object> selectedObjects)
        {
            FrameworkElement control;

            if (this.mControlMap.TryGetValue("sinterpin", out control))
            {
                (control as SinterpinSelectionControl).UpdateFromModel(model, selectedObjects);
                return control;
            }

            control = new SinterpinSelectionControl(model, selectedObjects);
            this.mControlMap.Add("sinterpin", control);
            return control;
        }

        protected override FrameworkElement GetSinterFrameControl(DomainModel model, List<Object> selectedObjects)
        {
            FrameworkElement control;

            // Unlike the other keys, this one comes from SinterframeSelectionControl.ID, and
            // refreshing goes through the control's view model, skipping the update when that view
            // model is null.
            if (this.mControlMap.TryGetValue(SinterframeSelectionControl.ID, out control))
            {
                (control as SinterframeSelectionControl).ViewModel?.UpdateFromModel(model, selectedObjects);
                return control;
            }

            control = new SinterframeSelectionControl(model, selectedObjects);
            this.mControlMap.Add(SinterframeSelectionControl.ID, control);
            return control;
        }

        protected override FrameworkElement GetPartTagControl(DomainModel model, List<Object> selectedObjects)
        {
            FrameworkElement control;

            if (this.mControlMap.TryGetValue("parttag", out control))
            {
                (control as PartTagSelectionControl).UpdateFromModel(model, selectedObjects);
                return control;
            }

            control = new PartTagSelectionControl(model, selectedObjects);
            this.mControlMap.Add("parttag", control);
            return control;
        }

        protected override FrameworkElement GetPreparationLineControl(DomainModel model, List<Object> selectedObjects)
        {
            FrameworkElement control;

            if (this.mControlMap.TryGetValue("prepline", out control))
            {
                (control as PreparationLineSelectionControl).UpdateFromModel(model, selectedObjects);
                return control;
            }

            control = new PreparationLineSelectionControl(model, selectedObjects);
            this.mControlMap.Add("prepline", control);
            return control;
        }

        protected override FrameworkElement GetFeatureCurveControl(DomainModel model, List<Object> selectedObjects)
        {
            FrameworkElement control;

            if (this.mControlMap.TryGetValue("featurecurve", out control))
            {
                (control as FeatureCurveSelectionControl).UpdateFromModel(model, selectedObjects);
                return control;
            }

            control = new FeatureCurveSelectionControl(model, selectedObjects);
            this.mControlMap.Add("featurecurve", control);
            return control;
        }

        protected override FrameworkElement GetImplantInterfaceControl(DomainModel model, List<Object> selectedObjects)
        {
            FrameworkElement control = null;

            // Only the first selected object decides the control; a null or empty list, or a first
            // object that is not a ScrewChannel, returns null without touching the map.
            object selectedObject = (selectedObjects != null && selectedObjects.Count > 0) ? selectedObjects[0] : null;
            ScrewChannel sc = selectedObject as ScrewChannel;
            if (sc == null) return null;

            // Screw channels of type FM_TiInterface get the implant-interface control, and every
            // other type shares the hole control.
            if (sc.Type == ScrewChannelType.FM_TiInterface)
            {
                if (this.mControlMap.TryGetValue("implantinterface", out control))
                {
                    (control as ImplantInterfaceSelectionControl).UpdateFromModel(model, selectedObjects);

                    return control;
                }

                // Unlike in the other getters, the new control is stored and then returned through
                // the common return below, not from inside the branch.
                control = new ImplantInterfaceSelectionControl(model, selectedObjects);
                this.mControlMap.Add("implantinterface", control);
            }
            else
            {
                if (this.mControlMap.TryGetValue("anyhole", out control))
                {
                    (control as HoleSelectionControl).UpdateFromModel(model, selectedObjects);

                    return control;
                }

                control = new HoleSelectionControl(model, selectedObjects);
                this.mControlMap.Add("anyhole", control);
            }

            return control;
        }

        protected void InitImplantInterfaceControls(DomainModel model, List<Object> selectedObjects)
        {
            FrameworkElement control;

            // Both controls are constructed regardless of what the selection holds, unlike
            // GetImplantInterfaceControl, which builds only the one matching the screw channel
            // type.
            control = new ImplantInterfaceSelectionControl(model, selectedObjects);
            // The indexer replaces any existing entry, so every InitializeControls call discards
            // the previous two controls and installs new ones built with the given selection,
            // whereas other keys keep their cached controls.
            this.mControlMap["implantinterface"] = control;

            control = new HoleSelectionControl(model, selectedObjects);
            this.mControlMap["anyhole"] = control;
        }

        protected override FrameworkElement GetPonticControl(DomainModel model, List<Object> selectedObjects)
        {
            FrameworkElement control;

            if (this.mControlMap.TryGetValue("pontic", out control))
            {
                (control as PonticSelectionControl).UpdateFromModel(model, selectedObjects);
                return control;
            }

            control = new PonticSelectionControl(model, selectedObjects);
            this.mControlMap.Add("pontic", control);
            return control;
        }


        /// <summary>
        /// Prepare variants work on a BlankModel and use their own prepare_ keys, so they never
        /// collide with the domain-model controls above.
        /// </summary>
        protected override FrameworkElement GetPrepare_PreparationLineControl(BlankModel model, List<Object> selectedObjects)
        {
            FrameworkElement control;

            if (this.mControlMap.TryGetValue("prepare_prepline", out control))
            {
                (control as PreparationLineSelectionPrepareControl).UpdateFromModel(model, selectedObjects);
                return control;
            }

            control = new PreparationLineSelectionPrepareControl(model, selectedObjects);
            this.mControlMap.Add("prepare_prepline", control);
            return control;
        }

        protected override FrameworkElement GetPrepare_FeatureCurveControl(BlankModel model, List<Object> selectedObjects)
        {
            FrameworkElement control;

            if (this.mControlMap.TryGetValue("prepare_featurecurve", out control))
            {
                (control as FeatureCurveSelectionPrepareControl).UpdateFromModel(model, selectedObjects);
                return control;
            }

            control = new FeatureCurveSelectionPrepareControl(model, selectedObjects);
            this.mControlMap.Add("prepare_featurecurve", control);
            return control;
        }

        protected override FrameworkElement GetPrepare_ImplantInterfaceControl(BlankModel model, List<Object> selectedObjects)
        {
            FrameworkElement control = null;

            // This makes the same choice as GetImplantInterfaceControl: the first selected object
            // must be a ScrewChannel, and its type selects the prepare implant-interface control
            // or the prepare hole control; otherwise null is returned.
            object selectedObject = (selectedObjects != null && selectedObjects.Count > 0) ? selectedObjects[0] : null;
            ScrewChannel sc = selectedObject as ScrewChannel;
            if (sc == null) return null;

            if (sc.Type == ScrewChannelType.FM_TiInterface)
            {
                if (this.mControlMap.TryGetValue("prepare_implantinterface", out control))
                {
                    (control as ImplantInterfaceSelectionPrepareControl).UpdateFromModel(model, selectedObjects);

                    return control;
                }

                control = new ImplantInterfaceSelectionPrepareControl(model, selectedObjects);
                // Stored under prepare_implantinterface, separate from the implantinterface key
                // that InitializeControls replaces.
                this.mControlMap.Add("prepare_implantinterface", control);
            }
            else
            {
                if (this.mControlMap.TryGetValue("prepare_anyhole", out control))
                {
                    (control as HoleSelectionPrepareControl).UpdateFromModel(model, selectedObjects);

                    return control;
                }

                control = new HoleSelectionPrepareControl(model, selectedObjects);
                this.mControlMap.Add("prepare_anyhole", control);
            }

            return control;
        }

        protected override FrameworkElement GetPrepare_PonticControl(BlankModel model, List<Object> selectedObjects)
        {
            FrameworkElement control;

            // Like the other prepare getters, this is not called by InitializeControls, so the
            // control is first built when this method is first called.
            if (this.mControlMap.TryGetValue("prepare_pontic", out control))
            {
                (control as PonticSelectionPrepareControl).UpdateFromModel(model, selectedObjects);
                return control;
            }

            control = new PonticSelectionPrepareControl(model, selectedObjects);
            this.mControlMap.Add("prepare_pontic", control);
            return control;
        }

        #endregion
    }

}
