using System.Collections.Generic;

using fmInterfaceBase.Commands;

using fmHyperDent;
using fmHyperDent.Commands;
using fmHyperDentWPF.Controls;

using fmWPFApp.AppLogic;

using Sylenix.Dental;

using dorvaVia.Companion;

namespace dorvaVia.Commands
{
	// generic command for preparing feature data setting within preparation wizard steps. Always executed with type paramter
	public class SetWizardStep_PrepareCollection_FeatureData<T> : SetWizardStep_PrepareCollection
		where T : DomainObject
	{
		#region Command

		/// <summary>
		/// Same wizard step gate as the base class, but one or more free objects of type T are
		/// enough.
		/// </summary>
		public static bool CanBeExecuted(CommandContext cc)
		{
			// if currently not existing or currently in checkup step do additional evaluation, else block GUI
			if (WizardStepManager.Instance.WizardStep_Current != null && WizardStepManager.Instance.WizardStep_Current != WizardStep_CheckUp.Instance)
				return false;

			if (cc == null)
				return false;

			return cc.IsAtLeastOneFreeObjectSelected<T>();
		}

		public override bool Execute(CommandContext cc)
		{
			// Only the first selected object becomes feature data, and any further selected
			// objects are ignored.
			T firstObject = cc?.AtLeastOneFreeObjectSelected<T>()?[0];
			// This must be set before base.Execute, which passes exactly this list to the prepare
			// step.
			WizardStep_PreparePartNested.Instance.FeatureDataObjects = new List<object>() { firstObject };

			return base.Execute(cc);
		}

		#endregion
	}

	// command for preparing preparation line setting within preparation wizard steps
	public class SetWizardStep_PrepareCollection_PreparationLine : SetWizardStep_PrepareCollection_FeatureData<PrepLine>
	{
	}

	// command for preparing pontic setting within preparation wizard steps
	public class SetWizardStep_PrepareCollection_Pontic : SetWizardStep_PrepareCollection_FeatureData<PonticPos>
	{
	}

	// command for preparing feaute curve setting within preparation wizard steps
	public class SetWizardStep_PrepareCollection_FeatureCurve : SetWizardStep_PrepareCollection_FeatureData<FeatureCurve>
	{
	}

	// command for preparing implant interface setting within preparation wizard steps
	public class SetWizardStep_PrepareCollection_ImplantInterface : SetWizardStep_PrepareCollection_FeatureData<ScrewChannel>
	{
	}

	// command for preparing part type and view composed parts setting within preparation wizard steps
	public class SetWizardStep_PrepareCollection_PartType : SetWizardStep_PrepareCollection
	{
		#region Command

		/// <summary>
		/// Same wizard step gate, accepting any number of free part infos or nested parts.
		/// </summary>
		public static bool CanBeExecuted(CommandContext cc)
		{
			// if currently not existing or currently in checkup step do additional evaluation, else block GUI
			if (WizardStepManager.Instance.WizardStep_Current != null && WizardStepManager.Instance.WizardStep_Current != WizardStep_CheckUp.Instance)
				return false;

			if (cc == null)
				return false;

			return  cc.IsAtLeastOneFreeObjectSelected<PartInfoEntity>() || 
					cc.IsAtLeastOneFreeObjectSelected<NestedPart>();
		}

		public override bool Execute(CommandContext cc)
		{
			NestedPart nestedPart = null;

			// A selected part info wins: its nested part is used before any directly selected
			// nested part.
			List<PartInfoEntity> cSelection = cc?.AtLeastOneFreeObjectSelected<PartInfoEntity>();
			if (cSelection != null && cSelection.Count > 0)
				nestedPart = cSelection[0]?.NestedPart;

			if (nestedPart == null)
			{
				List<NestedPart> nSelection = cc?.AtLeastOneFreeObjectSelected<NestedPart>();
				if (nSelection != null && nSelection.Count > 0)
					nestedPart = nSelection[0];
			}

			// The feature data is the nested part plus its part type. If no nested part with a
			// part is found, the earlier stored feature data is passed on unchanged.
			if (nestedPart != null && nestedPart.Part != null)
				WizardStep_PreparePartNested.Instance.FeatureDataObjects = new List<object>() { nestedPart, nestedPart.Part.Type };

			return base.Execute(cc);
		}

		#endregion
	}
}
