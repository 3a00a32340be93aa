/*
 * Launches the hyperDENT executable from this program's own folder, passing the mesh files of the
 * chosen parts as arguments, or shows a localized error when that executable is absent.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

using Sylenix.Utils;

using InfoBox;

namespace ThreeSConnect.DataHandling
{
  public class HyperDentCaller
  {
    #region static

    public static readonly string HyperDentExe = "fmHyperDentPL.exe";

    /// <summary>
    /// Starts hyperDENT, installed beside 3SConnect, with the mesh files of the given parts.
    /// </summary>
    public static void CallHD(List<PartItem> parts)
    {
      // With nothing to open, no process is started.
      if (parts == null || parts.Count == 0)
        return;

      string pathHD = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, HyperDentExe);
      if (File.Exists(pathHD) == false)
      {
        var msg = new LocString("Msg_EFileNotFound", "File [File] not found!");
        msg.InsertParameter("File", pathHD);
        var title = new LocString("Msg_Title_Error", "Error");

        CustomMessageBox.ShowMessageBox(msg.GetString(),
                                        title.GetString(),
                                        InformationBoxButtons.OK,
                                        InformationBoxIcon.Error);
        return;
      }

      // Each path is wrapped in quotes so that spaces survive; parts at C:\a b.stl and C:\c.stl
      // give the argument line "C:\a b.stl" "C:\c.stl".
      Process.Start(pathHD, string.Join(" ", parts.Select(part => "\"" + part.MeshFilePath + "\"")));
    }

    #endregion // #region static
  }
}
