/*
 * Moves the selection from nested parts, or from their part info entities, to the sinter frames of
 * those parts. CanBeExecuted enables the command when any selected part, either directly or
 * through a selected info entity, has a sinter frame. Execute edits the selection with
 * selection-changed events switched off and restores the earlier setting in a finally block. The
 * command ends itself on success and on failure.
 */
using Sylenix.Dental;
using fmHyperDent.Commands;
using fmHyperDentWPF.Projectlab;
using fmInterfaceBase.AppLogic;
using fmInterfaceBase.Commands;
using InfoBox;
using System;
using System.Collections.Generic;

namespace dorvaVia.Commands
{
    public class SelectSinterframe : Command
    {
        /// <summary>
        /// Label cache shared by all instances, built on the first GetLabel call.
        /// </summary>
        static Sylenix.Utils.LocString mLabel;

        // constructor
        public SelectSinterframe() : base()
        {
            mCanBeInterrupted = true;
            mCancelOnInterrupt = false;
        }


        static public Sylenix.Utils.LocString GetLabel(CommandContext cc)
        {
            if (mLabel == null)
            {
                mLabel = new Sylenix.Utils.LocString("Menu_Part_SelectSinterframes", "Select sinter frames");
            }
            return mLabel;
        }

        static public string GetIconName(CommandContext cc)
        {
            return "Select";
        }

        /// <summary>
        /// Returns at the first part, or info entity, whose nested part has a sinter frame; false
        /// when nothing is selected or none has one.
        /// </summary>
        static public bool CanBeExecuted(CommandContext cc)
        {
            var associatedNestedParts = cc.AtLeastOneObjectSelected<NestedPart>();
            if (associatedNestedParts != null)
            {
                foreach (var nestedPart in associatedNestedParts)
                {
                    if ((nestedPart != null) && (nestedPart.Sinterframe != null))
                    {
                        return true;
                    }
                }
            }
            // Info entities are checked only when no selected nested part qualified.
            var associatedInfos = cc.AtLeastOneObjectSelected<PartInfoEntity>();
            if (associatedInfos != null)
            {
                foreach (var info in associatedInfos)
                {
                    if (info != null)
                    {
                        if (info.NestedPart?.Sinterframe != null)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;

        }

        public override bool Execute(CommandContext cc)
        {
            try
            {
                // Both lists are taken before the selection is edited.
                var associatedNestedParts = cc.AtLeastOneObjectSelected<NestedPart>();
                var associatedInfos = cc.AtLeastOneObjectSelected<PartInfoEntity>();
                var sh = cc?.Selection;
                if (sh != null)
                {
                    var oldSelHandlerState = sh.EnableSelectionChangedEvent;
                    try
                    {
                        sh.EnableSelectionChangedEvent = false;
                        if( associatedNestedParts != null )
                        {
                            foreach (var nestedPart in associatedNestedParts)
                            {
                                if (nestedPart != null)
                                {
                                    // Every selected part is removed, including parts without a
                                    // sinter frame, which leave nothing behind. Example: part A
                                    // with frame F and part B without one are selected; the
                                    // selection ends as F only.
                                    sh.Remove(nestedPart);
                                    if (nestedPart.Sinterframe != null)
                                    {
                                        sh.Add(nestedPart.Sinterframe);
                                    }
                                }
                            }
                        }
                        if(associatedInfos != null )
                        {
                            foreach (var info in associatedInfos)
                            {
                                if (info != null)
                                {
                                    // When a part and its own info entity are both selected, both
                                    // loops add the same sinter frame.
                                    sh.Remove(info);
                                    if (info.NestedPart?.Sinterframe != null)
                                    {
                                        sh.Add(info.NestedPart?.Sinterframe);
                                    }
                                }
                            }
                        }
                    }
                    finally
                    {
                        sh.EnableSelectionChangedEvent = oldSelHandlerState;
                    }
                }
                FireCommandEnded();
                return true;
            }

            catch (Exception ex)
            {
                CustomMessageBox.ShowMessageBox(ex.Message, fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Msg_Title_Error", "Error"), InformationBoxButtons.OK, InformationBoxIcon.Error);
                FireCommandEnded();
                return false;
            }
        }

    }
}
