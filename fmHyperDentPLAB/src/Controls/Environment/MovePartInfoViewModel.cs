/*
 * Supplies the move-part info panel with text for the blank height, the largest required part
 * height and the largest insertion angles of the parts held by the active MovePart command.
 * Nothing is cached: each getter reads the command from the CommandHandler singleton again and
 * recomputes. Attach subscribes to that command's MovePartModificationApplied event and Detach
 * removes the subscription. Each applied modification raises change notifications for PartHeight
 * and MaxInsertionDirection so bindings query them again; BlankHeight is never re-announced.
 */
using fmHyperDent.Commands;
using fmHyperDent.AppLogic;
using fmHyperDentWPF.Commands;
using fmHyperDentWPF;
using fmInterfaceBase.Commands;
using fmWPFApp;
using fmWPFBase.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Sylenix.Dental;
using System.Runtime.CompilerServices;
using Sylenix.Geo;

namespace dorvaVia.Controls
{
    public class MovePartInfoViewModel : INotifyPropertyChanged
    {
        public const string ID = "MovePartInfo";

        public MovePartInfoViewModel()
        {
        }

        public void OnLoaded()
        {
            // Do nothing
        }

        public void OnClosing()
        {
            // Do nothing
        }

        public void Attach()
        {
            // If no MovePart is current when Attach runs, nothing is subscribed and later
            // modifications raise no notifications.
            var cmd = this.Command;
            if (cmd != null)
            {
                cmd.MovePartModificationApplied += new MovePart.MovePartModificationHandler(this.OnMovePartModificationApplied);
            }
        }

        public void Detach()
        {
            var cmd = this.Command;
            if (cmd != null)
            {
                // A new delegate for the same method and target compares equal, so this removes
                // the one added in Attach, provided the same command is still current.
                cmd.MovePartModificationApplied -= new MovePart.MovePartModificationHandler(this.OnMovePartModificationApplied);
            }
        }

        private void OnMovePartModificationApplied(Command moveCmd)
        {
            this.NotifyPropertyChanged(nameof(this.PartHeight));
            this.NotifyPropertyChanged(nameof(this.MaxInsertionDirection));
        }

        public MovePart Command
        {
            get
            {
                // Read on every access, so the result follows whatever command the handler holds
                // now and is null whenever that command is not a MovePart.
                var commandHandler = CommandHandler.GetInstance();
                return commandHandler.CurrentCommand as MovePart;
            }
        }

        public List<NestedPart> Parts
        {
            get
            {
                // Null when no MovePart is current; the getters below treat that as no parts.
                return this.Command?.Parts;
            }
        }


        public String BlankHeight
        {
            get
            {
                // A missing context, blank model, blank, type or geometry ends the chain in null
                // and selects the translated none text.
                BlankGeometry geom = Globals.GetInstance()?.GetCommandContext()?.GetBlankModelFromContext(true)?.GetBlank()?.Type?.Geom;
                if (geom != null)
                    return MultiLanguageUtil.FormatDecimalNumber(geom.Height, fmHyperDent.Globals.NrDecimalDigits()) + " " + MultiLanguageUtil.TranslateStringID("Math_Millimeter_Short", "mm");
                else
                    return MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");
            }
        }

        public String PartHeight
        {
            get
            {
                // Holds the tallest RequiredHeight among non-null parts, formatted with the
                // application's decimal count and a translated millimetre unit; with no parts it
                // stays 0, so the text shows zero millimetres rather than the none text.
                double requiredHeight = 0;
                if (this.Parts != null)
                {
                    foreach (NestedPart part in this.Parts)
                    {
                        if (part != null) requiredHeight = Math.Max(requiredHeight, part.RequiredHeight);
                    }
                }
                return MultiLanguageUtil.FormatDecimalNumber(requiredHeight, fmHyperDent.Globals.NrDecimalDigits()) + " " + MultiLanguageUtil.TranslateStringID("Math_Millimeter_Short", "mm");
            }
        }

        public String MaxInsertionDirection
        {
            get
            {
                // Angles are folded in one component at a time, so the result can combine maxima
                // from different directions: folding in (5, 2, 0) and (3, 7, 1) gives at least (5,
                // 7, 1).
                Vector3d maxAngle = new Vector3d();

                if (this.Parts != null)
                {
                    foreach (NestedPart part in this.Parts)
                    {
                        if (part != null && part.Part != null)
                        {
                            Matrix3d partToBase = part.Part.BaseTransformation;
                            Matrix3d worldToBase = part.PartToWorldTransformation;

                            Vector3d dir = part.Part.OcclusalInsertionDirection;
                            // A zero-length direction falls back to the base Z axis, mapped back
                            // through the inverse of the part's base transformation.
                            if (dir.Length == 0)
                            {
                                dir = partToBase.Inverse() * new Vector3d(0, 0, 1);
                            }

                            // The direction is transformed by the part's PartToWorldTransformation
                            // before it is converted to angles.
                            Vector3d angle = GeometricUtilities.CalculateInsertDirAnglesAroundAxis(worldToBase * dir);
                            maxAngle.X = Math.Max(maxAngle.X, angle.X);
                            maxAngle.Y = Math.Max(maxAngle.Y, angle.Y);
                            maxAngle.Z = Math.Max(maxAngle.Z, angle.Z);

                            // Prep-line insertion directions and screw-channel main axes go
                            // through the same fallback, transform and per-component maximum as
                            // the occlusal direction.
                            PrepLine[] pls = part.Part.GetPrepLines();
                            ScrewChannel[] scs;

                            if (pls != null)
                            {
                                foreach (PrepLine pl in pls)
                                {
                                    if (pl != null)
                                    {
                                        dir = pl.InsertionDirection;
                                        if (dir.Length == 0)
                                        {
                                            dir = partToBase.Inverse() * new Vector3d(0, 0, 1);
                                        }

                                        angle = GeometricUtilities.CalculateInsertDirAnglesAroundAxis(worldToBase * dir);
                                        maxAngle.X = Math.Max(maxAngle.X, angle.X);
                                        maxAngle.Y = Math.Max(maxAngle.Y, angle.Y);
                                        maxAngle.Z = Math.Max(maxAngle.Z, angle.Z);
                                    }
                                }
                            }

                            scs = part.Part.GetAllScrewChannels();
                            if (scs != null)
                            {
                                foreach (ScrewChannel sc in scs)
                                {
                                    if (sc != null)
                                    {
                                        dir = sc.MainAxis;
                                        if (dir.Length == 0)
                                        {
                                            dir = partToBase.Inverse() * new Vector3d(0, 0, 1);
                                        }

                                        angle = GeometricUtilities.CalculateInsertDirAnglesAroundAxis(worldToBase * dir);
                                        maxAngle.X = Math.Max(maxAngle.X, angle.X);
                                        maxAngle.Y = Math.Max(maxAngle.Y, angle.Y);
                                        maxAngle.Z = Math.Max(maxAngle.Z, angle.Z);
                                    }
                                }
                            }

                        }
                    }
                }

                return GeometricUtilities.GetFormattedInsertDirAngleInfo(maxAngle);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([CallerMemberName] String propertyName = null)
        {
            // An empty name is dropped, so this never raises the all-properties refresh that WPF
            // associates with an empty property name.
            if (String.IsNullOrEmpty(propertyName))
                return;

            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
