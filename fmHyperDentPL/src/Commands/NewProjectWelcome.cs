/*
 * Runs the new-project command with its pre-model and post-model steps turned into no-ops, allows
 * part loading while it runs, and, once the base command reports it passed through, moves the
 * wizard to the part-loading step.
 */
using fmInterfaceBase.Commands;
using System;
using System.Collections.Generic;
using meltaNor.Companion;
using fmHyperDentWPF.Commands;
using Sylenix.Dental;
using Sylenix.Utils;

namespace meltaNor.Commands
{
	public class NewProjectWelcome : NewProject
	{
		public NewProjectWelcome()
		{
		}

		public override List<Type> GetValidCommandsInContext(CommandContext cc)
		{
			List<Type> list = base.GetValidCommandsInContext(cc);
			list.Add(typeof(StepCmd_PartLoad));
			return list;
		}

		protected override bool Step_PreModel()
		{
			return true;
		}

		protected override void Step_PostModel()
		{
		}

		public override void PostExecute(CommandContext cc)
		{
			base.PostExecute(cc);
			if (PassedThrough)      // everything ready -> we can start wizard
			{
				WizardStepManager.Instance.SetToWizardStep(WizardStep_LoadParts.ID);
			}
		}

	}
}
