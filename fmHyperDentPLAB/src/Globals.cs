/*
 * Supplies the dorvaVia product's values to the shared hyperDENT globals: its UI collection, app
 * name, image folders, macro permission and splash image name. The constructor creates the UI
 * collection, and Destroy releases it after the base cleanup.
 */
using System.Collections.Generic;

using Sylenix.Dental;

namespace dorvaVia
{
    public class Globals : fmHyperDentWPF.Globals
    {
        public static Globals Create()
        {
            return new Globals();
        }

        /// <summary>
        /// Hides the base method to return this type; null if the shared instance is of another
        /// type.
        /// </summary>
        public static new Globals GetInstance()
        {
            return fmHyperDentWPF.Globals.GetInstance() as Globals;
        }

        protected Globals() : base()
        {
            mUICollection = new UICollectionRenritro();
        }

        public override void Destroy()
        {
            // Base cleanup runs first, then the product's UI collection is destroyed.
            base.Destroy();
            if (mUICollection != null)
            {
                mUICollection.Destroy();
            }
        }

        public override string TranslatedAppName
        {
            get
            {
                if (AppGlobals.Instance() == null)
                {
                    // A fixed name is used before the dental app globals exist.
                    return "hyperDENT Renritro";
                }
                return AppGlobals.Instance().AppName();
            }
        }

        public override List<string> ImagesPath
        {
            get
            {
                List<string> path = base.ImagesPath;
                // Appends three relative folders after the base folders, so the base entries come
                // first in the returned list.
                path.AddRange(new string[] { @"..\..\config\Images\HyperDentPLAB\", @"..\..\config\Images\Base17\", @"..\..\config\Images\Dental17\" });
                return path;
            }
        }

        public override bool AllowMacros
        {
            get
            {
                return true;
            }
        }

        public string imageSplash
        {
            get
            {
                // Looks up the splash file through the combined image folders above.
                return fmInterfaceBase.Globals.GetOverlayImageName(ImagesPath, "splash_plab.png");
            }
        }
    }
}
