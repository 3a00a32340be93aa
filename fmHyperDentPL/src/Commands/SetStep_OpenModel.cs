/*
 * Leaves the welcome wizard step and switches the wizard to the open-model step; all work happens
 * in Execute, which ends the command at once, so no further user input is awaited by this command.
 */
using fmInterfaceBase.Commands;
using Sylenix.Dental;
using Sylenix.Utils;
using meltaNor.Companion;
using fmHyperDentWPF.AppLogic;
using fmHyperDentWPF.Controls;
using fmWPFBase.Controls;
using fmWPFBase.Window;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;

namespace meltaNor.Commands
{
	public class SetStep_OpenModel : fmHyperDentWPF.Commands.ProjectBase
	{
		private static LocString mLabel;

		/// <summary>
		/// Builds the localized label on first call and returns the same cached instance on later
		/// calls.
		/// </summary>
		public static LocString GetLabel(CommandContext cc)
		{
			if (mLabel == null)
			{
				mLabel = new LocString("Menu_File_Open", "Open project");
			}
			return mLabel;
		}

		public override List<Type> GetValidCommandsInContext(CommandContext cc)
		{
			List<Type> list = base.GetValidCommandsInContext(cc);
			list.Add(typeof(ProjectOpenWorkflow));
			return list;
		}

		public override bool Execute(CommandContext cc)
		{
			WizardStep_Welcome.Instance?.StepEnd();

			WizardStepManager.Instance?.SetToWizardStep(WizardStep_OpenModel.ID);

			FireCommandEnded();
			return true;
		}
	}
}
