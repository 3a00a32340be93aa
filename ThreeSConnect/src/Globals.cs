using System;
using System.Windows.Media;

using Sylenix.Dental;

namespace ThreeSConnect
{
    public class Globals : fmWPFBase.Globals
    {
        public static Globals Create ()
        {
            return new Globals ();
        }

        public static Globals GetInstance ()
        {
            return fmWPFBase.Globals.GetInstance () as Globals;
        }

        protected Globals () : base ()
        {
        }

        public override string Copyright
        {
            get
            {
                // Builds a two-line string, with the holder on the second line.
                System.Text.StringBuilder sb = new System.Text.StringBuilder ();
                sb.Append ("Copyright ");
                sb.Append ("\u00A9");
                sb.Append ("2015-2024 by");
                sb.AppendLine ();
                sb.Append ("FOLLOW-ME! Technology GmbH");
                return sb.ToString ();
            }
        }

        public override string TranslatedAppName
        {
            get
            {
                // Before the dental app globals exist, a fixed name is used.
                if (AppGlobals.Instance () == null) {
                    return "3SConnect";
                }
                return AppGlobals.Instance ().AppName ();
            }
        }

        public override ImageSource AppIcon
        {
            get
            {
                return fmWPFBase.Converter.ImageConverter.ConvertImage ("3SConnect_icon.ico");
            }
        }
    }
}
