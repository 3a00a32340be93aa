// Stand-in for the hyperDENT host framework (fmHyperDentWPF.DataBinding), not this project's code.
// The items hold no WPF types in their fields, so that the project's lists and comparers over them run in tests.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Sylenix.Dental;

namespace fmHyperDentWPF.DataBinding
{
    /// <summary>Base of the items: raises PropertyChanged.</summary>
    public class BindingItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public enum PrepareModeCategory { Basic, Advanced }

    /// <summary>A mode of the prepare step: its key, label, image and whether it serves several parts at once.</summary>
    public class PrepareModeItem : BindingItem
    {
        private bool mToggled;

        public PrepareModeItem(string modeKey, string label, string imageName, PrepareModeCategory category, bool supportMultipleParts)
        {
            ModeKey = modeKey;
            Label = label;
            ImageName = imageName;
            Category = category;
            SupportMultipleParts = supportMultipleParts;
        }

        public string ModeKey { get; }
        public string Label { get; }
        public string ImageName { get; }
        public PrepareModeCategory Category { get; }
        public bool SupportMultipleParts { get; }

        public System.Windows.Media.ImageSource Icon => fmWPFBase.Image.ImageHandler.GetImage(ImageName);
        public System.Windows.Media.ImageSource IconNeg => fmWPFBase.Image.ImageHandler.GetImage(ImageName + "_neg");
        public System.Windows.Media.ImageSource ImageSrc => mToggled ? IconNeg : Icon;

        public void UpdateToggledImage(bool toggled)
        {
            mToggled = toggled;
            NotifyPropertyChanged("ImageSrc");
        }
    }

    /// <summary>The prepare modes the host offers for a part.</summary>
    public static class PrepareMode
    {
        private static List<PrepareModeItem> AllModes()
        {
            return new List<PrepareModeItem>
            {
                new PrepareModeItem("partType", fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Prepare_PartType", "Part type"), "prepare_parttype_64", PrepareModeCategory.Basic, true),
                new PrepareModeItem("partProps", fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Prepare_PartProps", "Part properties"), "prepare_partprops_64", PrepareModeCategory.Basic, true),
                new PrepareModeItem("mainDir", fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Prepare_MainDir", "Main direction"), "prepare_maindir_64", PrepareModeCategory.Basic, false),
                new PrepareModeItem("occDir", fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Prepare_OccDir", "Occlusal direction"), "prepare_occdir_64", PrepareModeCategory.Basic, false),
                new PrepareModeItem("prepLine", fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Prepare_PrepLine", "Preparation line"), "prepare_prepline_64", PrepareModeCategory.Basic, false),
                new PrepareModeItem("featureCurve", fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Prepare_FeatureCurve", "Feature curve"), "prepare_featurecurve_64", PrepareModeCategory.Advanced, false),
                new PrepareModeItem("hole", fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Prepare_Hole", "Hole"), "prepare_hole_64", PrepareModeCategory.Advanced, false),
                new PrepareModeItem("implantInterface", fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Prepare_ImplantInterface", "Implant interface"), "prepare_implantinterface_64", PrepareModeCategory.Advanced, false),
                new PrepareModeItem("pontic", fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Prepare_Pontic", "Pontic"), "prepare_pontic_64", PrepareModeCategory.Advanced, false),
            };
        }

        public static List<PrepareModeItem> GetPrepareModeItems(NestedPart part)
        {
            return part != null ? AllModes() : new List<PrepareModeItem>();
        }

        public static List<PrepareModeItem> GetPrepareModeItemsMultipleParts(List<NestedPart> parts)
        {
            return AllModes().Where(m => m.SupportMultipleParts).ToList();
        }
    }

    /// <summary>A line of the part/blank list: a nested part in its slot, or an empty blank model.</summary>
    public class PartBlankItem : BindingItem
    {
        public PartBlankItem(NestedPart part, uint partInBlankIdx)
            : this(part, partInBlankIdx, (uint)(part?.Model?.FixtureSlotIdx ?? 0))
        {
        }

        public PartBlankItem(NestedPart part, uint partInBlankIdx, uint slotIdx)
        {
            Part = part;
            Model = part?.Model;
            PartInBlankIdx = partInBlankIdx;
            SlotIdx = slotIdx;
        }

        public PartBlankItem(BlankModel model, uint slotIdx)
        {
            Model = model;
            SlotIdx = slotIdx;
        }

        public NestedPart Part { get; }
        public BlankModel Model { get; }
        public bool IsEmpty => Part == null;
        public uint SlotIdx { get; private set; }
        public uint PartInBlankIdx { get; private set; }
        public bool IsLastSlot { get; set; }
        public bool IsEnabled { get; private set; } = true;

        public string Name => Part != null ? Part.Part?.Name ?? string.Empty : Model?.GetBlank()?.Type?.Name ?? string.Empty;

        public double HeightValue => Part != null ? Part.RequiredHeight : Model?.GetBlank()?.Type?.Geom?.Height ?? 0;

        public void Reupdate(uint slotIdx, uint partInBlankIdx)
        {
            SlotIdx = slotIdx;
            PartInBlankIdx = partInBlankIdx;
            UpdateDependentProperties();
        }

        public void UpdateDependentProperties()
        {
            NotifyPropertyChanged("Name");
            NotifyPropertyChanged("HeightValue");
        }

        /// <summary>A part is enabled while it is free and not deleted.</summary>
        public void CheckEnabled()
        {
            IsEnabled = Part == null || (Part.IsFree && !Part.IsDeleted());
            NotifyPropertyChanged("IsEnabled");
        }

        public void Destroy() { }
    }

    /// <summary>A part file in the in-queue.</summary>
    public class PartItem : BindingItem
    {
        public string PartFile { get; set; }
        public bool HasMetaData { get; set; }
    }

    /// <summary>A project of the project manager.</summary>
    public class ProjectItem : BindingItem
    {
        public string DatabaseFile { get; set; }
        public string OriginalBlankTypeName { get; set; }
        public List<string> PartCollection { get; } = new List<string>();
    }

    public class PartTypeItem : BindingItem
    {
        public IPartType PartType { get; set; }
    }

    public class MaterialItem : BindingItem
    {
        public Material Material { get; set; }
    }

    public class ColorItem : BindingItem
    {
        public ColorDefinition ColorDef { get; set; }
    }

    public class MachineItem : BindingItem
    {
        public Machinetool Machine { get; set; }
    }

    public class FixtureTypeItem : BindingItem
    {
        public FixtureType FixtureType { get; set; }
    }

    public class FixtureInstanceItem : BindingItem
    {
        public string FixtureInstance { get; set; }
    }

    /// <summary>The properties of a part by name, without the hidden ones.</summary>
    public class PartPropertyDictionary : Dictionary<string, object>
    {
        public PartPropertyDictionary(NestedPart part, List<string> hiddenProperties)
        {
            Part = part;
            if (part == null)
                return;
            Add("name", part.Part?.Name);
            Add("partheight", part.RequiredHeight);
            Add("material", part.Part?.IntendedMaterial?.Name);
            Add("color", part.Part?.IntendedColor);
            foreach (string hidden in hiddenProperties ?? new List<string>())
                Remove(hidden);
        }

        public NestedPart Part { get; }
    }

    /// <summary>A blank type of the blank manager, with the scaling of its batch.</summary>
    public class BlankTypeItem : BindingItem
    {
        public BlankType BlankType { get; set; }
        public double? ScalingX { get; set; }
        public double? ScalingY { get; set; }
        public double? ScalingZ { get; set; }
    }

    /// <summary>A message grouped under its group name.</summary>
    public class MessageItemGrouped : fmInterfaceBase.Components.MessageItem
    {
        public MessageItemGrouped(MessageSeverity severity, string text, string group, System.Drawing.Color color, System.Collections.IList linkItems)
            : base(severity, text, group, color, linkItems)
        {
        }
    }

    /// <summary>A message grouped by the part it belongs to.</summary>
    public class MessageItemGroupedByParts : MessageItemGrouped
    {
        public MessageItemGroupedByParts(MessageSeverity severity, string text, string group, System.Drawing.Color color, System.Collections.IList linkItems)
            : base(severity, text, group, color, linkItems)
        {
        }

        public MessageItemGroupedByParts(MessageSeverity severity, string text, string group, System.Drawing.Color color, System.Collections.IList linkItems, fmInterfaceBase.Commands.CommandContext cc, NestedPart part)
            : this(severity, text, group, color, linkItems)
        {
            Part = part;
        }

        public NestedPart Part { get; }
    }

    /// <summary>An observable collection.</summary>
    public class ObservableRangeCollection<T> : ObservableCollection<T>
    {
    }
}

namespace fmHyperDentWPF.DataBinding
{
    /// <summary>A mill template to choose for a part; IsAssigned when it is the part's current one.</summary>
    public class MillTemplateItem : BindingItem
    {
        public MillTemplateItem(MillStrategyProfile profile, MillStrategy strategy)
        {
            MillProfile = profile;
            IsAssigned = strategy?.BaseProfile != null && strategy.BaseProfile.Name == profile?.Name;
        }

        public MillStrategyProfile MillProfile { get; }
        public bool IsAssigned { get; }
    }
}
