// Stand-in for the hyperDENT host framework (Sylenix.Dental data model), not this project's code.
// Data classes: they hold no WPF types, so that the project's logic over them runs in tests.
using System;
using System.Collections.Generic;
using System.Linq;
using Sylenix.Geo;

namespace Sylenix.Dental
{
    public delegate void ObjectAddedHandler(object parent, object sender);
    public delegate void ObjectRemovedHandler(object parent, object sender);
    public delegate void ChangedHandler(object sender);

    public delegate void MessagesChangedHandler(object sender);

    public enum ProcessStatus { none, started, InProgress, finished, Completed = finished }
    public enum CalculationStatus { None, Starting, Running, Cancelling, RetryConvertToMesh, Finished, CALCULATES = Running }
    public enum CalculationSuccess { UNKNOWN, OK, FAILED, Success_Undefined = UNKNOWN }
    public enum MessageSeverity
    {
        MESSAGE_SEVERITY_SUCCESS, MESSAGE_SEVERITY_INFO, MESSAGE_SEVERITY_WARNING, MESSAGE_SEVERITY_ERROR,
        MessageError = MESSAGE_SEVERITY_ERROR, Error = MESSAGE_SEVERITY_ERROR, Warning = MESSAGE_SEVERITY_WARNING, Info = MESSAGE_SEVERITY_INFO
    }
    public enum NestingLocation { LOCATION_AUTO, Center, Disc, NestingTypeCollection, LocationMax }
    public enum BlankModelChooseMode { modeOpenClose, WithoutPartsAndHyperBondBlank }
    public enum ScrewChannelType { FM_TiInterface, AnyHole, ScrewChannelBase }

    /// <summary>Base of everything in the model; a field change raises FieldChanged with the field's name.</summary>
    public class DomainObject
    {
        private bool mDeleted;

        public event FieldChangedHandler FieldChanged;

        public string ID { get; set; } = Guid.NewGuid().ToString();

        public virtual bool IsFree => true;

        public bool IsDeleted() { return mDeleted; }

        public void SetDeleted() { mDeleted = true; }

        protected void OnFieldChanged(string name)
        {
            FieldChanged?.Invoke(this, name);
        }
    }

    public class ObjectMessageItem
    {
        public string ID { get; }
        public MessageSeverity Severity { get; }
        public Sylenix.Utils.LocString Message { get; }
    }

    public class ObjectMessages : List<ObjectMessageItem>
    {
        public event MessagesChangedHandler MessagesChanged;
    }

    public interface IPartType
    {
        string Name { get; }
    }

    public class Material
    {
        public string Name { get; set; }
    }

    public class ColorDefinition
    {
        public string Name { get; set; }
    }

    public class Part : DomainObject
    {
        private readonly List<PrepLine> mPrepLines = new List<PrepLine>();
        private readonly List<ScrewChannel> mScrewChannels = new List<ScrewChannel>();

        public string Name { get; set; }
        public IPartType Type { get; set; }
        public Material IntendedMaterial { get; set; }
        public string IntendedColor { get; set; }
        public ObjectMessages Messages { get; } = new ObjectMessages();
        public Matrix3d BaseTransformation { get; set; } = new Matrix3d();
        public Vector3d OcclusalInsertionDirection { get; set; } = new Vector3d();

        public bool HasErrorMessage()
        {
            return Messages.Any(m => m.Severity == MessageSeverity.MESSAGE_SEVERITY_ERROR);
        }

        public PrepLine[] GetPrepLines() { return mPrepLines.ToArray(); }
        public ScrewChannel[] GetAllScrewChannels() { return mScrewChannels.ToArray(); }
        public int CountPrepLines() { return mPrepLines.Count; }
        public int CountScrewChannels() { return mScrewChannels.Count; }
    }

    /// <summary>A part placed into a blank model.</summary>
    public class NestedPart : DomainObject, IDisposable
    {
        private bool mSystemLocked;
        private bool mUserLocked;
        private bool mToolPathsExist;
        private bool mPersistent;

        public NestedPart(Part part)
        {
            Part = part;
        }

        public Part Part { get; }
        public BlankModel Model { get; internal set; }
        public DomainObject Sinterframe { get; set; }
        public bool ShowInBrowser { get; set; } = true;
        public MillStrategy MillStrategy { get; set; } = new MillStrategy();
        public Blank Blank => Model?.GetBlank();
        public ProcessStatus ProcessStatus { get; set; }
        public double RequiredHeight { get; set; }
        public Matrix3d PartToWorldTransformation { get; set; } = new Matrix3d();
        public ObjectMessages Messages => Part?.Messages;

        public override bool IsFree => !mSystemLocked && !mUserLocked;

        public bool GetToolPathsExist() { return mToolPathsExist; }
        public bool GetSystemLocked() { return mSystemLocked; }
        public bool GetUserLocked() { return mUserLocked; }
        public void SetUserLocked(bool locked) { mUserLocked = locked; }
        public bool IsPersistent() { return mPersistent; }

        public bool Holds(DomainObject domainObject)
        {
            return this == domainObject || Part == domainObject || Sinterframe == domainObject
                || (Part != null && (Part.GetPrepLines().Contains(domainObject) || Part.GetAllScrewChannels().Contains(domainObject)));
        }

        public void SetPositionFromModel(DomainModel model)
        {
        }

        public void Dispose()
        {
            Model = null;
        }
    }

    public class PartInfoEntity : DomainObject
    {
        public NestedPart NestedPart { get; set; }
        public bool WizardCompleted { get; set; }
    }

    public class BlankGeometry
    {
        public double Height { get; set; }
        public bool IsSingleElementBlank { get; set; }
        public bool IsPrefabAbutmentBlank { get; set; }
    }

    public class BlankType
    {
        public string ID { get; set; }
        public string DisplayName => Name;
        public double UsableHeight { get; set; }
        public string Name { get; set; }
        public BlankGeometry Geom { get; set; }
    }

    public class Blank : DomainObject
    {
        public Blank(BlankType type)
        {
            Type = type;
        }

        public BlankType Type { get; }
        public double ScalingX { get; set; } = 1;
        public double ScalingY { get; set; } = 1;
        public double ScalingZ { get; set; } = 1;
        public string DisplayName => Type?.DisplayName;
        public BlankMaterial Mat { get; set; }
        public string MaterialName => Mat?.Name;
        public string ExternalID { get; set; }
        public string Charge { get; set; }
    }

    public class BlankMaterial
    {
        public string Name { get; set; }
        public bool ScalingRequired { get; set; }
    }

    /// <summary>The file a blank model was loaded from.</summary>
    public class ModelDatabaseEntry
    {
        public string Filename { get; set; }
    }

    public class FixtureSlotInfo
    {
        public string Name { get; set; }
    }

    /// <summary>One slot of the fixture: the blank in it and the parts nested into the blank.</summary>
    public class BlankModel : DomainObject
    {
        private readonly List<NestedPart> mParts = new List<NestedPart>();
        private Blank mBlank;

        public event ObjectAddedHandler ObjectAdded;
        public event ObjectRemovedHandler ObjectRemoved;

        public int FixtureSlotIdx { get; set; }

        public Blank GetBlank() { return mBlank; }

        public void SetBlank(Blank blank)
        {
            mBlank = blank;
            OnFieldChanged("blank");
        }

        public NestedPart[] GetParts() { return mParts.ToArray(); }

        /// <summary>The nested part of this blank model that is or holds the given object.</summary>
        public NestedPart FindPartOf(DomainObject domainObject)
        {
            return mParts.FirstOrDefault(part => part.Holds(domainObject));
        }

        public NestedPart[] GetNotPersistentParts() { return mParts.Where(p => !p.IsPersistent()).ToArray(); }

        public NestedPart AddPart(Part part)
        {
            if (part == null)
                return null;
            NestedPart nestedPart = new NestedPart(part) { Model = this };
            mParts.Add(nestedPart);
            ObjectAdded?.Invoke(this, nestedPart);
            return nestedPart;
        }

        public void LinkNestedPart(NestedPart part)
        {
            part.Model = this;
            mParts.Add(part);
            ObjectAdded?.Invoke(this, part);
        }

        public void UnlinkNestedPart(NestedPart part)
        {
            if (mParts.Remove(part))
            {
                part.Model = null;
                ObjectRemoved?.Invoke(this, part);
            }
        }

        public void DeleteNestedPart(NestedPart part)
        {
            UnlinkNestedPart(part);
            part.SetDeleted();
        }
    }

    public class FixtureType
    {
        public string Name { get; set; }
        public uint NrOfSlots { get; set; }
        public string[] AvailableInstances { get; set; } = new string[0];

        public string[] GetAvailableInstances() { return AvailableInstances; }

        public FixtureSlotInfo GetFixtureSlotInfo(uint slotIdx)
        {
            return slotIdx < NrOfSlots ? new FixtureSlotInfo { Name = (slotIdx + 1).ToString() } : null;
        }
    }

    public class Fixture : DomainObject
    {
        public Fixture(FixtureType type)
        {
            Type = type;
        }

        public FixtureType Type { get; }
        public string Name => Type?.Name;
        public string InstanceId { get; set; }
    }

    public class Machinetool
    {
        public string Name { get; set; }
        public List<MillStrategyProfile> MillStrategies { get; } = new List<MillStrategyProfile>();
    }

    /// <summary>Which parts a mill strategy serves: any, or those of one part type.</summary>
    public class MillTemplateType
    {
        public IPartType PartType { get; private set; }

        public static MillTemplateType PartTypeDependent(IPartType partType) { return new MillTemplateType { PartType = partType }; }
    }

    /// <summary>A mill strategy of the machine, for all part types or for some.</summary>
    public class MillStrategyProfile
    {
        public string Name { get; set; }
        public List<string> PartTypeNames { get; } = new List<string>();

        public bool IsAssignableTo(MillTemplateType type)
        {
            return PartTypeNames.Count == 0 || (type?.PartType != null && PartTypeNames.Contains(type.PartType.Name));
        }
    }

    /// <summary>The mill strategy of a part: the profile it is based on.</summary>
    public class MillStrategy
    {
        public MillStrategyProfile BaseProfile { get; private set; }

        public void Assign(MillStrategyProfile profile, object parameters) { BaseProfile = profile; }
    }

    /// <summary>The undo stack of a model.</summary>
    public class UndoManager
    {
        public int TransactionCount { get; private set; }

        public void ClearTransactions() { TransactionCount = 0; }
    }

    /// <summary>The project: a fixture with its blank models, on a machine.</summary>
    public class DomainModel : DomainObject
    {
        private readonly List<BlankModel> mBlankModels = new List<BlankModel>();
        private readonly UndoManager mUndoManager = new UndoManager();
        private Machinetool mMachinetool;
        private Fixture mFixture;

        public event ObjectAddedHandler ObjectAdded;
        public event ObjectRemovedHandler ObjectRemoved;

        public bool IsModified { get; set; }

        public uint CountBlankmodels() { return (uint)mBlankModels.Count; }

        public BlankModel GetBlankmodelAt(uint index) { return index < mBlankModels.Count ? mBlankModels[(int)index] : null; }

        public BlankModel AddBlankmodel()
        {
            BlankModel blankModel = new BlankModel { FixtureSlotIdx = mBlankModels.Count };
            mBlankModels.Add(blankModel);
            ObjectAdded?.Invoke(this, blankModel);
            return blankModel;
        }

        public Machinetool GetMachinetool() { return mMachinetool; }

        public void SetMachinetool(Machinetool machinetool)
        {
            mMachinetool = machinetool;
            OnFieldChanged("machinetool");
        }

        public Fixture GetFixture() { return mFixture; }

        public void SetFixture(Fixture fixture)
        {
            mFixture = fixture;
            OnFieldChanged("fixture");
        }

        public UndoManager GetUndoManager() { return mUndoManager; }

        private readonly Dictionary<BlankModel, ModelDatabaseEntry> mDatabases = new Dictionary<BlankModel, ModelDatabaseEntry>();

        public ModelDatabaseEntry GetModelDatabase(BlankModel blankModel)
        {
            ModelDatabaseEntry entry;
            return blankModel != null && mDatabases.TryGetValue(blankModel, out entry) ? entry : null;
        }

        public void IdleProcessing() { }

        /// <summary>The nested part that is or holds the given object.</summary>
        public NestedPart FindPartOf(DomainObject domainObject)
        {
            foreach (BlankModel blankModel in mBlankModels)
            {
                NestedPart part = blankModel.FindPartOf(domainObject);
                if (part != null)
                    return part;
            }
            return (domainObject as PartInfoEntity)?.NestedPart;
        }

        public NestedPart[] GetParts()
        {
            return mBlankModels.SelectMany(b => b.GetParts()).ToArray();
        }
    }

    /// <summary>The objects the user has selected, in the order they were added.</summary>
    public class ObjectSelection
    {
        private readonly List<object> mObjects = new List<object>();

        public event ChangedHandler Changed;

        public bool EnableSelectionChangedEvent { get; set; } = true;

        public bool DisableChanges { get; set; }

        public object[] GetObjects() { return mObjects.ToArray(); }

        public void Add(object obj)
        {
            if (DisableChanges || obj == null || mObjects.Contains(obj))
                return;
            mObjects.Add(obj);
            OnChanged();
        }

        public void Remove(object obj)
        {
            if (!DisableChanges && mObjects.Remove(obj))
                OnChanged();
        }

        public void Clear()
        {
            if (DisableChanges || mObjects.Count == 0)
                return;
            mObjects.Clear();
            OnChanged();
        }

        private void OnChanged()
        {
            if (EnableSelectionChangedEvent)
                Changed?.Invoke(this);
        }
    }

    public class PrepLine : DomainObject
    {
        public Vector3d InsertionDirection { get; set; } = new Vector3d();
    }

    public class PonticPos : DomainObject { }

    /// <summary>A connector between two parts of a blank.</summary>
    public class Connector : DomainObject { }

    public class FeatureCurve : DomainObject { }

    public class ScrewChannel : DomainObject
    {
        public ScrewChannelType Type { get; set; }
        public Vector3d MainAxis { get; set; } = new Vector3d();
    }

    /// <summary>Saves a part's changed properties with the part.</summary>
    public class PartSaver : IDisposable
    {
        public PartSaver(Part part)
        {
            Part = part;
        }

        public PartSaver(NestedPart part) : this(part?.Part)
        {
        }

        public Part Part { get; }

        public bool Saved { get; private set; }

        public void DoAutosave() { Saved = true; }

        public void Dispose() { }
    }

    public static class hyperDENT
    {
        /// <summary>Fits a dropped part to the model: it takes its place from the model.</summary>
        public static void AutoAdjust(NestedPart part, DomainModel model)
        {
            part?.SetPositionFromModel(model);
        }

        /// <summary>Whether the licence holds a feature. The licence stand-in holds none.</summary>
        public static bool cl(string feature)
        {
            return false;
        }
    }

    /// <summary>A mill boundary of a part, selectable in the prepare views.</summary>
    public class MillBoundary : DomainObject { }

    /// <summary>A corner of an implant interface, selectable in the prepare views.</summary>
    public class ImplantInterfaceCorner : DomainObject { }

    /// <summary>The catalogue of the host: the types the installation knows. The stand-in's catalogue is what the program adds.</summary>
    public class BlankTypeSet
    {
        public static List<BlankType> Types { get; } = new List<BlankType>();

        public BlankType[] GetAll() { return Types.ToArray(); }
    }

    public static class FixtureTypeSet
    {
        public static List<FixtureType> Types { get; } = new List<FixtureType>();

        public static FixtureType[] GetAll() { return Types.ToArray(); }
    }

    public static class MachinetoolSet
    {
        public static List<Machinetool> Machinetools { get; } = new List<Machinetool>();

        public static Machinetool[] GetMachinetools() { return Machinetools.ToArray(); }
    }

    /// <summary>Suggests a fixture type for a machine and a blank type: the available types whose slots can hold a blank.</summary>
    public class SuggestFixtureType
    {
        private FixtureType[] mAvailable = new FixtureType[0];

        public void SetSelectedMachinetool(Machinetool machinetool) { }

        public void SetSelectedBlankType(BlankType blankType) { }

        public void SetAvailableFixtureTypes(FixtureType[] fixtureTypes) { mAvailable = fixtureTypes ?? new FixtureType[0]; }

        public FixtureType[] GetPossibleFixtureTypes() { return mAvailable.Where(t => t.NrOfSlots > 0).ToArray(); }

        public FixtureType GetSuggestedFixtureType() { return GetPossibleFixtureTypes().FirstOrDefault(); }
    }

    /// <summary>Suggests how to tilt a part in its blank so that it fits; with no geometry the height stays as it is.</summary>
    public class SuggestPartTilt : IDisposable
    {
        public BlankType BlankType { get; private set; }
        public Fixture Fixture { get; private set; }
        public Machinetool Machinetool { get; private set; }
        public Part Part { get; private set; }

        public void SetSelectedBlankType(BlankType blankType) { BlankType = blankType; }
        public void SetSelectedScaleInfo(double scalingX, double scalingY, double scalingZ) { }
        public void SetSelectedFixture(Fixture fixture, int slotIdx) { Fixture = fixture; }
        public void SetSelectedMachinetool(Machinetool machinetool) { Machinetool = machinetool; }
        public void SetSelectedPart(Part part) { Part = part; }

        public Matrix3d GetSuggestedTiltTrafo(ref double partHeight) { return new Matrix3d(); }

        public void Dispose() { }
    }

    /// <summary>Scale factors of a blank as the codes printed on the blank's label.</summary>
    public static class ScaleCodeManager
    {
        public static int ScaleCodeDecimalPlaces() { return 4; }

        public static double ScaleFactorToScaleCode(double scaleFactor) { return System.Math.Round(scaleFactor, ScaleCodeDecimalPlaces()); }
    }
}
