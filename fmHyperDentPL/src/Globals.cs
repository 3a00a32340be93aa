/*
 * Supplies this edition's application-wide settings by overriding the shared WPF globals: branding
 * text, icon, image search folders, overlay image names, shortcut file locations, feature switches
 * and the placement of the model view. The constructor creates the UI collection that wires up
 * commands and operation windows, and Destroy tears that collection down after the base has been
 * destroyed. Instances come from Create, while GetInstance reads the base registry and casts the
 * result to this type. RelativeModelViewPos uses GetAbsolutePlacement to measure the main window's
 * views grid relative to the application's main window.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

using WeifenLuo.WinFormsUI.Docking;
using Sylenix.Utils;
using Sylenix.Dental;

using fmUtilities;
using fmWPFApp.Commands;

using System.Windows.Media.Animation;

namespace meltaNor
{
    public class Globals : fmHyperDentWPF.Globals
    {
        /// <summary>
        /// Factory for this type, needed because the constructor is protected.
        /// </summary>
        public static Globals Create()              
        {                                           
            return new Globals();                   
        }                        
        
        /// <summary>
        /// The `as` cast yields null when the instance held by the base is not of this type.
        /// </summary>
        public static Globals GetInstance()
        {
            return fmHyperDentWPF.Globals.GetInstance() as Globals;
        }

        protected Globals() : base()
        {
            // The collection's constructor subscribes handlers to many static events, so it stays
            // alive until Destroy detaches them.
            mUICollection = new UICollectionLite();

            // Sets a static flag, so the setting applies process-wide and not just to this
            // instance.
            fmHyperDent.OperationMovePartPanel.sShowPartInfoInPanel = true;
        }

        public override void Destroy()
        {
            // The base is destroyed first; the UI collection then detaches its event handlers and
            // releases its own objects.
            base.Destroy();
            if (mUICollection != null)
            {
                mUICollection.Destroy();
            }
        }

        /// <summary>
        /// The text's single line break comes from AppendLine; the Replace calls only turn literal
        /// backslash-n or backslash-r-backslash-n text into Environment.NewLine.
        /// </summary>
        public override string Copyright
        {
            get
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.Append("Copyright ");
                sb.Append("\u00A9");
                sb.Append("2015-2024 by");
                sb.AppendLine();
                sb.Append("FOLLOW-ME! Technology GmbH");
                return sb.ToString()
                         .Replace("\\r\\n", Environment.NewLine)
                         .Replace("\\n", Environment.NewLine);
            }
        }

        public override string TranslatedAppName
        {
            get
            {
                // Falls back to the fixed name whenever no AppGlobals instance exists, instead of
                // dereferencing null.
                if (AppGlobals.Instance() == null)
                {
                    return "hyperDENT Renritro";
                }
                return AppGlobals.Instance().AppName();
            }
        }

        public override System.Windows.Media.ImageSource AppIcon
        {
            get
            {
                return fmWPFBase.Converter.ImageConverter.ConvertImage("appLite_icon.ico");
            }
        }

        public override string OverlayID
        {
            get
            {
                // The returned ID selects both overlay images and overlay settings.
                return "override"; // used for overlay image and settings 
            }
        }

        public override List<string> ImagesPath
        {
            get
            {
                // The five edition-specific folders are appended after whatever folders the base
                // returns, in the order listed.
                List<string> path = base.ImagesPath;
                path.AddRange(new string[] { @"..\..\config\Images\HyperDentPL17\", @"..\..\config\Images\Base17\", @"..\..\config\Images\Dental17\", @"..\..\config\Images\Mill17\", @"..\..\config\Images\Operation17\" });
                return path;
            }
        }

        public string imageSplash
        {
            get
            {
                return fmInterfaceBase.Globals.GetOverlayImageName(ImagesPath, "splash_lite.png");
            }
        }

        public override string imageBackground
        {
            get
            {
                return fmInterfaceBase.Globals.GetOverlayImageName(ImagesPath, "background_lite.bmp");
            }
        }

        public override string imageBackgroundAlpha
        {
            get
            {
                // The extra array gives "background_lite.bmp" as an alternative name for the alpha
                // background lookup.
                return fmInterfaceBase.Globals.GetOverlayImageName(ImagesPath, "backgroundAlpha_lite.bmp", new string[] { "background_lite.bmp" });
            }
        }

        public override string ImageAbout
        {
            get
            {
                return "about_lite";
            }
        }

        public override bool allowMultipleCalculations
        {
            get
            {
                // Turns off concurrent calculations for this edition.
                return false;
            }
        }

        public string projectImageFormat
        {
            get
            {
                return ".png";
            }
        }

        public fmInterfaceBase.Interaction.Size ProjectImageSize
        {
            get
            {
                // Project images are 350 by 350; their format is given by projectImageFormat.
                return new fmInterfaceBase.Interaction.Size(350,350); 
            }
        }

        public override string ShortcutsFilePath
        {
            get
            {
                return PathUtil.GetAbsolutePath(@"..\..\config\", "fmShortcutSettingsPL.xml");
            }
        }

        public override string ShortcutsFilePathOverlay
        {
            get
            {
                // Without an overlay ID this returns an empty string; with ID "abc" the result is
                // the config folder path of "abc_fmShortcutSettingsPL.xml".
                if (AppGlobals.Instance().OverlayId() != null)
                {
                    return PathUtil.GetAbsolutePath(@"..\..\config\", AppGlobals.Instance().OverlayId() + "_fmShortcutSettingsPL.xml");
                }
                return string.Empty;
            }
        }

        public override bool AllowMacros
        {
            get
            {
                return true;
            }
        }

        public override Rect RelativeModelViewPos
        {
            get
            {
                // The views grid is used only when the main window is a meltaNorWindow; any other
                // window type falls back to the base placement.
                Window mainWindow = GetInstance().GetMainAppWindow();
                meltaNorWindow mainHDSWindow = mainWindow as meltaNorWindow;
                if (mainHDSWindow != null)
                {
                    return GetAbsolutePlacement(mainHDSWindow.viewsGrid, false);
                }
                return base.RelativeModelViewPos;
            }
        }

        /// <summary>
        /// Takes the element's top-left corner in screen coordinates and, unless relativeToScreen
        /// is set, subtracts the main window's screen origin. For example, an element at screen
        /// (500,300) inside a main window at (100,50) gives Rect(400,250,width,height). The element
        /// must be connected to a presentation source, otherwise PointToScreen throws.
        /// </summary>
        public static Rect GetAbsolutePlacement(FrameworkElement element, bool relativeToScreen = false)
        {
            var absolutePos = element.PointToScreen(new System.Windows.Point(0, 0));
            if (relativeToScreen)
            {
                return new Rect(absolutePos.X, absolutePos.Y, element.ActualWidth, element.ActualHeight);
            }
            // This uses Application.Current.MainWindow, not GetMainAppWindow, as the reference
            // origin.
            var posMW = System.Windows.Application.Current.MainWindow.PointToScreen(new System.Windows.Point(0, 0));
            absolutePos = new System.Windows.Point(absolutePos.X - posMW.X, absolutePos.Y - posMW.Y);
            return new Rect(absolutePos.X, absolutePos.Y, element.ActualWidth, element.ActualHeight);
        }

        public override LocString AboutDescription
        {
            get
            {
                // The first argument is the localization key and the second is the default text.
                return new LocString("Renritro_About_Description", "Informations for FOLLOW-ME! - hyperDENT Renritro");
            }
        }

        public override bool UseInternalMachineConnect
        {
            get
            {
                return true;
            }
        }
    }
}
