// Stand-in for the hyperDENT host framework (fmHyperDent), not this project's code.
using System;
using System.Collections.Generic;
using Sylenix.Dental;
using Sylenix.Geo;

namespace fmHyperDent
{
    /// <summary>Marks the assembly of the hyperDENT host.</summary>
    public class fmHyperDentForm
    {
    }

    /// <summary>The panel of the move of a part; whether it shows the part's info.</summary>
    public static class OperationMovePartPanel
    {
        public static bool sShowPartInfoInPanel;
    }

    public static class Globals
    {
        public static int NrDecimalDigits() { return 2; }
    }

    /// <summary>The file dialog of the host. Dialogs show nothing here: the dialog answers with no file.</summary>
    public class OpenBlankDialog : System.Windows.Forms.UserControl
    {
        public enum LoadMode { LoadProject, LoadBlank, Open }

        public OpenBlankDialog(LoadMode mode)
        {
            Mode = mode;
        }

        public LoadMode Mode { get; }
        public System.Windows.Forms.OpenFileDialog OpenDialog { get; } = new System.Windows.Forms.OpenFileDialog();
        public bool FileOK { get; set; }
        public new System.Drawing.Icon Icon { get; set; }
        public CustomControls.Controls.AddonWindowLocation StartLocation { get; set; }
        public CustomControls.OS.FolderViewMode DefaultViewMode { get; set; }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                OpenDialog.Dispose();
            base.Dispose(disposing);
        }
    }

    public class OpenProjectPreviewDialog : OpenBlankDialog
    {
        public OpenProjectPreviewDialog(LoadMode mode) : base(mode) { }
    }
}

namespace fmHyperDent.Commands
{
    /// <summary>Moves the selected parts; tells its listeners of each applied move.</summary>
    public class MovePart : fmInterfaceBase.Commands.Command
    {
        public delegate void MovePartModificationHandler(fmInterfaceBase.Commands.Command cmd);

        public event MovePartModificationHandler MovePartModificationApplied;

        public List<NestedPart> Parts { get; } = new List<NestedPart>();

        public static bool CanBeExecuted(fmInterfaceBase.Commands.CommandContext cc) { return cc != null && cc.AtLeastOneObjectSelected<NestedPart>().Exists(p => p.IsFree); }

        public override bool PreExecute(fmInterfaceBase.Commands.CommandContext cc)
        {
            Parts.AddRange(cc?.AtLeastOneObjectSelected<NestedPart>() ?? new List<NestedPart>());
            return base.PreExecute(cc);
        }

        public override bool Execute(fmInterfaceBase.Commands.CommandContext cc) { return true; }
    }

    /// <summary>Nests the parts into their blank.</summary>
    public class NestPartsInBlank : fmInterfaceBase.Commands.Command { }

    public class PrintBase : fmInterfaceBase.Commands.Command { }

    /// <summary>Loads a blank of a type into a fixture slot of the model.</summary>
    public class LoadBlank : fmInterfaceBase.Commands.InstantCommand
    {
        public LoadBlank(double scalingX, double scalingY, double scalingZ, BlankType type, string name, string extID, string charge, uint slot)
        {
            Blank = new Blank(type) { ScalingX = scalingX, ScalingY = scalingY, ScalingZ = scalingZ, ExternalID = extID, Charge = charge };
            SlotPosition = slot;
        }

        public Blank Blank { get; }
        public uint SlotPosition { get; }
        public bool ZoomOut { get; set; } = true;

        public override bool Execute(fmInterfaceBase.Commands.CommandContext cc)
        {
            DomainModel model = cc?.Model;
            if (model == null)
                return false;
            while (model.CountBlankmodels() <= SlotPosition)
                model.AddBlankmodel();
            model.GetBlankmodelAt(SlotPosition).SetBlank(Blank);
            return base.Execute(cc);
        }
    }
}

namespace fmHyperDent.AppLogic
{
    /// <summary>Compares the placement of a blank model's parts before and after a mode.</summary>
    public sealed class BlankModelComparable : IDisposable
    {
        private readonly Dictionary<NestedPart, Matrix3d> mTransformations = new Dictionary<NestedPart, Matrix3d>();

        public static BlankModelComparable CreateComparableFromBlankModel(BlankModel blankModel, NestedPart[] parts)
        {
            BlankModelComparable comparable = new BlankModelComparable { BlankModel = blankModel };
            foreach (NestedPart part in parts ?? new NestedPart[0])
                comparable.mTransformations[part] = part.PartToWorldTransformation;
            return comparable;
        }

        public BlankModel BlankModel { get; private set; }

        /// <summary>A tilt change is needed when a part's placement changed between the two.</summary>
        public static bool TiltChangeRequired(BlankModelComparable before, BlankModelComparable after)
        {
            foreach (KeyValuePair<NestedPart, Matrix3d> entry in after.mTransformations)
            {
                Matrix3d old;
                if (!before.mTransformations.TryGetValue(entry.Key, out old) || !ReferenceEquals(old, entry.Value))
                    return true;
            }
            return false;
        }

        public void Dispose() { mTransformations.Clear(); }
    }

    public static class GeometricUtilities
    {
        /// <summary>The angles in degrees of a direction around the x and y axes.</summary>
        public static Vector3d CalculateInsertDirAnglesAroundAxis(Vector3d dir)
        {
            double toDeg = 180.0 / Math.PI;
            return new Vector3d(Math.Atan2(dir.Y, dir.Z) * toDeg, Math.Atan2(dir.X, dir.Z) * toDeg, 0);
        }

        public static string GetFormattedInsertDirAngleInfo(Vector3d angles)
        {
            return string.Format("X {0}\u00B0 Y {1}\u00B0", fmWPFBase.Utilities.MultiLanguageUtil.FormatDecimalNumber(angles.X, Globals.NrDecimalDigits()),
                fmWPFBase.Utilities.MultiLanguageUtil.FormatDecimalNumber(angles.Y, Globals.NrDecimalDigits()));
        }

        public static string GetShortFormattedInsertDirAngleInfo(Vector3d angles)
        {
            return string.Format("X {0:F1}\u00B0 Y {1:F1}\u00B0", angles.X, angles.Y);
        }
    }

    /// <summary>Nests parts into a blank model.</summary>
    public static class AutoNester
    {
        public static void NestPartsInBlank(BlankModel blankModel, List<NestedPart> parts, NestingLocation location, bool zoom, bool select)
        {
            if (blankModel == null || parts == null)
                return;
            foreach (NestedPart part in parts)
            {
                if (part.Model != blankModel)
                {
                    part.Model?.UnlinkNestedPart(part);
                    blankModel.LinkNestedPart(part);
                }
            }
        }
    }

    /// <summary>The connectors between the parts of a blank: the stand-in has no connector geometry.</summary>
    public static class ConnectorOperations
    {
        public static void DoConnectorRefreshParams(BlankModel blankModel, List<NestedPart> parts) { }

        public static void DoConnectorSuggestion(BlankModel blankModel, List<NestedPart> parts) { }
    }

}

namespace fmHyperDent.AppLogic
{
    public static class FilterOperations
    {
        /// <summary>The machine's mill strategies that serve the part type.</summary>
        public static List<MillStrategyProfile> GetValidMillStrategies(IPartType partType, BlankMaterial material, Machinetool machinetool)
        {
            MillTemplateType type = MillTemplateType.PartTypeDependent(partType);
            return machinetool?.MillStrategies.FindAll(p => p.IsAssignableTo(type)) ?? new List<MillStrategyProfile>();
        }
    }
}

namespace fmHyperDent
{
    /// <summary>Runs macros: asks the program for the blank model that parts are loaded into.</summary>
    public static class MacroInterpreter
    {
        public delegate BlankModel GetBlankModelHandler();

        public static event GetBlankModelHandler Macro_GetBlankModelLoadParts;
    }
}

namespace fmHyperDent.Commands
{
    /// <summary>Shows an operation's panel in the operation window the program opens.</summary>
    public static class ShowOperation
    {
        public delegate void ShowOperationWindowHandler(fmInterfaceBase.OperationBasePanel panel, bool saveRestoreView);

        public static event ShowOperationWindowHandler ShowOperationWindowEvent;
    }

    public class MoveScrewChannel : fmInterfaceBase.Commands.Command { }
    public class SetMarginLineInsertDirection : fmInterfaceBase.Commands.Command { }
    public class SetPreplineType : fmInterfaceBase.Commands.Command { }
    public class SetPreplineUndercut : fmInterfaceBase.Commands.Command { }
    public class SetViewToMarginLineInsertDirection : fmInterfaceBase.Commands.InstantCommand { }
    public class SetViewToOppositeMarginLineInsertDirection : fmInterfaceBase.Commands.InstantCommand { }

    /// <summary>Moves the selected preparation line.</summary>
    public class MovePrepLine : fmInterfaceBase.Commands.Command
    {
        public static bool CanBeExecuted(fmInterfaceBase.Commands.CommandContext cc) { return cc?.ExactlyOneFreeObjectSelected<PrepLine>() != null; }
    }

    /// <summary>Moves the selected connector.</summary>
    public class MoveConnector : fmInterfaceBase.Commands.Command
    {
        public static bool CanBeExecuted(fmInterfaceBase.Commands.CommandContext cc) { return cc?.ExactlyOneFreeObjectSelected<Connector>() != null; }
    }
}

namespace fmHyperDent.AppLogic
{
    /// <summary>Deletes what the delete command removes from the model.</summary>
    public static class DeleteObjectHandler
    {
        public static bool Attached { get; private set; }

        public static void AttachToEvents() { Attached = true; }

        public static void DetachFromEvents() { Attached = false; }
    }
}
