/*
 * Replaces each selected nested part in the selection with the info entity of its scene
 * presentation. Execute switches off selection-changed events for the whole swap and restores the
 * earlier setting in a finally block, even when the loop throws. The command ends itself on
 * success and on failure.
 */
using Sylenix.Dental;
using fmHyperDent.Commands;
using fmWPFBase;

using InfoBox;
using System;
using System.Collections.Generic;

namespace dorvaVia.Commands
{
    public class SelectPartInfo : fmInterfaceBase.Commands.Command
    {
        // constructor
        public SelectPartInfo() : base()
        {
            mCanBeInterrupted = true;
            mCancelOnInterrupt = false;
        }

        /// <summary>
        /// Enabled while at least one NestedPart is selected.
        /// </summary>
        static public bool CanBeExecuted(fmInterfaceBase.Commands.CommandContext cc)
        {
            return cc.IsAtLeastOneObjectSelected<NestedPart>();
        }

        public override bool Execute(fmInterfaceBase.Commands.CommandContext cc)
        {
            try
            {
                // Taken before the selection is edited; the loop below removes these parts from
                // it.
                var associatedNestedparts = cc.AtLeastOneObjectSelected<NestedPart>();
                var sh = cc?.Selection;
                var sc = cc?.Scene;
                if (sh != null)
                {
                    // Remembers the caller's setting, so the finally block puts back that value
                    // instead of forcing events on.
                    var oldSelHandlerState = sh.EnableSelectionChangedEvent;
                    try
                    {
                        sh.EnableSelectionChangedEvent = false;
                        if (associatedNestedparts != null)
                        {
                            foreach (var nestedPart in associatedNestedparts)
                            {
                                if (nestedPart != null)
                                {
                                    // The part is removed even when no info entity is found, in
                                    // which case nothing takes its place in the selection.
                                    sh.Remove(nestedPart);
                                    if (sc != null)
                                    {
                                        var pres = sc.GetPresentation(nestedPart);
                                        // Only a NestedPartPresentation carries an InfoEntity; any
                                        // other presentation adds nothing.
                                        if (pres is NestedPartPresentation nestedPartPres)
                                        {
                                            var partInfoEntity = nestedPartPres.InfoEntity;
                                            if (partInfoEntity != null)
                                            {
                                                sh.Add(partInfoEntity);
                                            }
                                        }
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
