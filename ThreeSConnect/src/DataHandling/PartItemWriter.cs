/*
 * Turns parts described in XML files into PartItem objects, and writes each part back out as a
 * small XML status file in the "new" subfolder of the directory named by the partstatmanagerpath
 * setting. ReadPartItems gathers parts from several files through ReadPartItemInfo, which makes
 * one part for each ModelElement node that yields a mesh file name. It copies the model element's
 * text-only child elements as attributes, then fills gaps from OrderInfo. The static XML helpers
 * find nodes and attributes by name, test whether a node holds only text, and search for a path
 * with a given extension. Most failures on the read and write paths show an error message box and
 * end with null or false.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;

using fmUtilities;

using Sylenix.AppBase;
using Sylenix.Utils;
using Sylenix.Dental;

using InfoBox;

namespace ThreeSConnect.DataHandling
{
  public class PartItemWriter
  {
    #region Members

    #region static

    /// <summary>
    /// Element names never copied into part attributes, whether they come from a ModelElement or
    /// from OrderInfo; List.Contains matches them case-sensitively.
    /// </summary>
    private static readonly List<string> AttributeFilter = new List<string>()
    {
      "ModelElementIndex",
      "NoOfUnits",
      "ModelFileName",
      "SystemLanguage",
      "StatusCode",
    };

    #endregion // #region static

    #endregion // #region Members

    #region Implementation

    #region static

    /// <summary>
    /// Never returns null. Null paths are skipped, and files that fail to load add nothing, so the
    /// result can be empty even when paths were given.
    /// </summary>
    public static List<PartItem> ReadPartItems(List<string> paths3ox)
    {
      List<PartItem> outParts = new List<PartItem>();
      if(paths3ox != null && paths3ox.Count > 0)
      {
        foreach (string path3ox in paths3ox)
        {
          if(path3ox == null)
            continue;
          List<PartItem> parts = ReadPartItemInfo(path3ox);
          if(parts != null)
            outParts.AddRange(parts);
        }
      }
      return outParts;
    }

    /// <summary>
    /// Returns null, after a message where applicable, for an empty path, a missing file or
    /// unparsable XML. Otherwise it returns a list that may be empty.
    /// </summary>
    public static List<PartItem> ReadPartItemInfo(string path3ox)
    {
      if (path3ox == null || path3ox.Equals(string.Empty))
        return null;

      XmlDocument doc = new XmlDocument();
      // Without a resolver, XmlDocument does not fetch external DTDs or entities while loading.
      doc.XmlResolver = null;

      if (File.Exists(path3ox) == false)
      {
        var msg = new LocString("Msg_EFileNotFound", 
                                "File [File] not found!"); 
        msg.InsertParameter("File", path3ox);
        var title = new LocString("Msg_Title_Error", "Error");

        CustomMessageBox.ShowMessageBox(msg.GetString(), 
                                        title.GetString(), 
                                        InformationBoxButtons.OK,
                                        InformationBoxIcon.Error);

        return null;
      }

      try 
      {
        doc.Load(path3ox);
      }
      catch
      {
        var msg = new LocString("Msg_EInvalidXml", 
                                "File [File] is not a valid XML-file!"); 
        msg.InsertParameter("File", path3ox);
        var title = new LocString("Msg_Title_Error", "Error");

        CustomMessageBox.ShowMessageBox(msg.GetString(),
                                        title.GetString(),
                                        InformationBoxButtons.OK,
                                        InformationBoxIcon.Error);

        return null;
      }

      // FirstChild is often the XML declaration or a comment, which has no children, so the loop
      // walks the siblings to the first node that has content, usually the document element.
      XmlNode rootNode = doc.FirstChild;

      while(rootNode != null && !rootNode.HasChildNodes)
      {
        rootNode = rootNode.NextSibling;
      }

      List<PartItem> outParts = new List<PartItem>();

      if (rootNode != null && rootNode.HasChildNodes && rootNode.ChildNodes != null)
      {
        // GetFirstChildNodeWithName also looks below direct children, so OrderInfo and
        // ModelElements may be nested inside the root; the ModelElement entries themselves must be
        // direct children of ModelElements.
        XmlNode orderInfo = GetFirstChildNodeWithName(rootNode, "OrderInfo");
        XmlNode modelElements = GetFirstChildNodeWithName(rootNode, "ModelElements");
        if (modelElements != null)
        {
          List<XmlNode> modelElementNodeList = GetAllChildNodes(modelElements, "ModelElement");
          if (modelElementNodeList != null && modelElementNodeList.Count > 0)
          {
            foreach(XmlNode modelElementNode in modelElementNodeList)
            {
              if(modelElementNode == null)
                continue;

              PartItem part = new PartItem();

              XmlNode camFiles = GetFirstChildNodeWithName(modelElementNode, "CAMFiles");
              if (camFiles != null)
              {
                // Takes the first .stl path found anywhere beneath CAMFiles, from element text or
                // an attribute value, compared without regard to case.
                string cadPath = GetFirstPathValueWithExtension(camFiles, ".stl");
                if (cadPath != null && !cadPath.Equals(string.Empty))
                {
                  string relToInqueue = string.Empty;
                  var appSettings = Sylenix.AppBase.Application.Instance.AppSettings;
                  if(appSettings != null)
                  {
                    // Stores the mesh path relative to partstatmanagerpath\new\, the folder
                    // WritePartItemInfos writes to. It falls back to the absolute path when the
                    // settings are missing or the relative result is empty.
                    relToInqueue = PathUtil.RelativePathTo(Path.Combine(appSettings.GetValue("partstatmanagerpath") != null ? (string)appSettings.GetValue("partstatmanagerpath") : string.Empty, @"new\"), cadPath);
                  }
                  part.MeshFilePath = cadPath;
                  part.MeshFilePathRelToInqueue = !string.IsNullOrEmpty(relToInqueue) ? relToInqueue : cadPath;
                }
              }

              // The part name is the mesh file name without extension, e.g. C:\cam\tooth12.stl
              // gives tooth12. Elements whose name comes out null or empty are dropped.
              string partName = Path.GetFileNameWithoutExtension(part.MeshFilePath);

              if (partName != null && !partName.Equals(string.Empty))
              {
                // These three are added before any copied values. A later element of the same name
                // in OrderInfo is then not copied, because of the AttributeExists check below.
                part.AddAttribute("partheight", "0");
                part.AddAttribute("partname", partName);
                part.AddAttribute("projectname", "");

                if (modelElementNode.HasChildNodes && modelElementNode.ChildNodes != null)
                {
                  foreach (XmlNode attrNode in modelElementNode.ChildNodes)
                  {
                    // Only text-only elements are copied. Empty elements such as <Shade/> have no
                    // children, so IsValueNode rejects them, as it does elements that hold nested
                    // elements.
                    if (attrNode != null && 
                        attrNode.NodeType == XmlNodeType.Element &&
                        IsValueNode(attrNode) &&
                        !AttributeFilter.Contains(attrNode.Name))
                    {
                      // Material is renamed to the lowercase key "material". Its displayname
                      // attribute, matched in any case, becomes "materialname".
                      if(attrNode.Name.Equals("Material"))
                      {
                        part.AddAttribute("material", attrNode.InnerText);
                        if(attrNode.Attributes != null && attrNode.Attributes.Count > 0)
                        {
                          foreach(XmlAttribute attribute in attrNode.Attributes)
                          {
                            if(attribute != null && attribute.Name.ToLower().Equals("displayname"))
                            {
                              part.AddAttribute("materialname", attribute.Value);
                            }
                          }
                        }
                      }
                      else
                      {
                        part.AddAttribute(attrNode.Name, attrNode.InnerText);
                      }
                    }
                  }
                }

                // OrderInfo only fills gaps: an element is skipped when the part already has an
                // attribute of that name, so values from the model element win. Material is
                // excluded here altogether.
                if (orderInfo != null && orderInfo.HasChildNodes && orderInfo.ChildNodes != null)
                {
                  foreach (XmlNode attrNode in orderInfo.ChildNodes)
                  {
                    if (attrNode != null &&
                        attrNode.NodeType == XmlNodeType.Element &&
                        IsValueNode(attrNode) &&
                        !AttributeFilter.Contains(attrNode.Name) && 
                        !attrNode.Name.Equals("Material") &&
                        !part.AttributeExists(attrNode.Name))
                    {
                      part.AddAttribute(attrNode.Name, attrNode.InnerText);
                    }
                  }
                }

                outParts.Add(part);
              }
            }
          }
        }
      }

      return outParts;
    }
    
    /// <summary>
    /// Checks run in a fixed order: non-empty list, settings present, base directory exists, base
    /// directory writable, "new" subfolder present or created. The first failing check shows a
    /// message and returns false before any file is written.
    /// </summary>
    public static bool WritePartItemInfos(List<PartItem> partItems)
    {
      if (partItems == null || partItems.Count == 0)
        return false;

      var appSettings = Sylenix.AppBase.Application.Instance.AppSettings;

      if(appSettings == null)
      {
        var msg = new LocString("Connect_SettingsNotFound", "hyperDENT settings could not be found.");
        var title = new LocString("Msg_Title_Error", "Error");

        CustomMessageBox.ShowMessageBox(msg.GetString(),
                                         title.GetString(),
                                         InformationBoxButtons.OK,
                                         InformationBoxIcon.Error);

        return false;
      }

      // A missing setting becomes an empty string, which then fails the directory check and is
      // reported as a directory not found, with an empty name.
      string partstatmanagerpath = appSettings.GetValue("partstatmanagerpath") != null ? (string)appSettings.GetValue("partstatmanagerpath") : string.Empty;
      if (partstatmanagerpath == null || partstatmanagerpath.Equals(string.Empty) || Directory.Exists(partstatmanagerpath) == false)
      {
        var msg = new LocString("Msg_EDirNotFound", 
                                "Directory [Dir] not found!");
        msg.InsertParameter("Dir", partstatmanagerpath);
        var title = new LocString("Msg_Title_Error", "Error");

        CustomMessageBox.ShowMessageBox(msg.GetString(),
                                         title.GetString(),
                                         InformationBoxButtons.OK,
                                         InformationBoxIcon.Error);

        return false;
      }

      if (PathUtil.HasFolderWritePermission(partstatmanagerpath) == false)
      {
        var msg = new LocString("Msg_EDirNotWriteable", 
                                "Directory [Dir] not writeable!");
        msg.InsertParameter("Dir", partstatmanagerpath);
        var title = new LocString("Msg_Title_Error", "Error");

        CustomMessageBox.ShowMessageBox(msg.GetString(),
                                         title.GetString(),
                                         InformationBoxButtons.OK,
                                         InformationBoxIcon.Error);

        return false;
      }

      // The trailing separator makes the combined path end with a backslash, matching the folder
      // that ReadPartItemInfo computes relative mesh paths against.
      string newPath = Path.Combine(partstatmanagerpath, @"new\");
      
      if(Directory.Exists(newPath) == false)
      {
        Directory.CreateDirectory(newPath);

        // Checked again after creation, so a directory that still does not exist is reported
        // instead of failing later on every save.
        if(Directory.Exists(newPath) == false)
        {
          var msg = new LocString("Msg_ECreateDir", 
                                  "Error creating directory [Dir]!");
          msg.InsertParameter("Dir", newPath);
          var title = new LocString("Msg_Title_Error", "Error");

          CustomMessageBox.ShowMessageBox(msg.GetString(),
                                           title.GetString(),
                                           InformationBoxButtons.OK,
                                           InformationBoxIcon.Error);

          return false;
        }
      }

      // Turns false only when a save throws. Parts skipped for a null entry, an empty name or an
      // error while building the XML do not change it.
      bool allSaved = true;
      foreach(PartItem part in partItems)
      {
        if(part == null)
          continue;

        // PartName is used unchanged as the file name, with no extension added. A second part with
        // the same name saves over the first one's file.
        string itemName = part.PartName;
        if(itemName != null && !itemName.Equals(string.Empty))
        {
          XmlDocument doc = new XmlDocument();

          try
          {
            XmlDeclaration xmldecl = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
            doc.AppendChild(xmldecl);

            XmlNode psiNode = doc.CreateElement("partStatusItem");
            doc.AppendChild(psiNode);

            XmlNode fileNode = doc.CreateElement("file");
            fileNode.InnerText = part.MeshFilePathRelToInqueue;
            List<Tuple<string, string>> attributes = part.Attributes;
            if(attributes != null && attributes.Count > 0)
            {
              foreach(Tuple<string, string> tuple in attributes)
              {
                if(tuple == null)
                  continue;
                if(tuple.Item1 == null || tuple.Item1.Equals(string.Empty))
                  continue;

                // CreateAttribute throws for names that are not valid XML names, which lands in
                // the catch below and skips the part. When two tuples share a name, Append
                // replaces the earlier attribute, so the last value is written.
                XmlAttribute attr = doc.CreateAttribute(tuple.Item1);
                attr.InnerText = tuple.Item2 != null ? tuple.Item2 : string.Empty;
                fileNode.Attributes.Append(attr);
              }
            }
            psiNode.AppendChild(fileNode);
          }
          catch (Exception ex)
          {
            var title = new LocString("Msg_Title_Error", "Error");

            CustomMessageBox.ShowMessageBox(
              ex.Message,
              title.GetString(),
              InformationBoxButtons.OK,
              InformationBoxIcon.Error);

            continue;
          }

          string partStatusPath = Path.Combine(newPath, itemName);
          try
          {
            // Save replaces an existing file at this path.
            doc.Save(partStatusPath);
          }
          catch(Exception)
          {
            allSaved = false;
            var msg = new LocString("Msg_EWriteFile", 
                                    @"Error writing file [File]");
            msg.InsertParameter("File", partStatusPath);
            var title = new LocString("Msg_Title_Error", "Error");

            CustomMessageBox.ShowMessageBox(msg.GetString(),
                                             title.GetString(),
                                             InformationBoxButtons.OK,
                                             InformationBoxIcon.Error);
          }
        }
      }

      return allSaved;
    }

    /// <summary>
    /// Returns the first attribute whose name matches by EqualsNonCaseSensitive, and an empty
    /// string when the node, its attributes or a match are missing, so a missing attribute and an
    /// empty one look the same.
    /// </summary>
    public static string GetAttribute(XmlNode xmlNode, string identifier)
    {
      if (xmlNode == null || xmlNode.Attributes == null || identifier.Equals(string.Empty) == true)
        return string.Empty;

      foreach (XmlAttribute attr in xmlNode.Attributes)
        if (attr != null && attr.Name.EqualsNonCaseSensitive(identifier))
          return attr.InnerText;

      return string.Empty;
    }

    /// <summary>
    /// Parses with the invariant culture first and then with the current culture. Missing,
    /// unparsable and zero values all return 0.
    /// </summary>
    public static int GetAttributeAsInteger(XmlNode xmlNode, string identifier)
    {
      if (xmlNode == null || xmlNode.Attributes == null || identifier.Equals(string.Empty) == true)
        return 0;

      foreach (XmlAttribute attr in xmlNode.Attributes)
      {
        if(attr != null && attr.Name.EqualsNonCaseSensitive(identifier))
        {
          int outVal = 0;
          if(int.TryParse(attr.InnerText, NumberStyles.Integer, CultureInfo.InvariantCulture.NumberFormat, out outVal))
            return outVal;
          if(int.TryParse(attr.InnerText, out outVal))
            return outVal;
          return 0;
        }
      }

      return 0;
    }

    /// <summary>
    /// Trying the invariant culture first means "1.5" reads as 1.5 under any culture. "1,5" fails
    /// that attempt, since Float does not allow separators, and is then read with the current
    /// culture, giving 1.5 where the comma is the decimal mark.
    /// </summary>
    public static double GetAttributeAsDouble(XmlNode xmlNode, string identifier)
    {
      if (xmlNode == null || xmlNode.Attributes == null || identifier.Equals(string.Empty) == true)
        return 0;

      foreach (XmlAttribute attr in xmlNode.Attributes)
      {
        if (attr != null && attr.Name.EqualsNonCaseSensitive(identifier))
        {
          double outVal = 0;
          if (double.TryParse(attr.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture.NumberFormat, out outVal))
            return outVal;
          if (double.TryParse(attr.InnerText, out outVal))
            return outVal;
          return 0;
        }
      }

      return 0;
    }

    /// <summary>
    /// Reads an "hours:minutes" value split on ':', e.g. "2:30" gives 2 h 30 min and "7" gives 7 h.
    /// Anything after the second part is ignored. A part that fails both parses counts as 0,
    /// because TryParse sets its output to 0 on failure. Hours of 24 or more carry into days in the
    /// TimeSpan.
    /// </summary>
    public static TimeSpan GetAttributeAsTime(XmlNode xmlNode, string identifier)
    {
      if (xmlNode == null || xmlNode.Attributes == null || identifier.Equals(string.Empty) == true)
        return new TimeSpan();

      foreach (XmlAttribute attr in xmlNode.Attributes)
      {
        if (attr != null && attr.Name.EqualsNonCaseSensitive(identifier))
        {
          string[] times = attr.InnerText.SeperateString(':');

          int hours = 0, mins = 0;

          if(times != null)
          {
            int outVal = 0;

            if (times.Length > 0)
            {
              if(int.TryParse(times[0], NumberStyles.Integer, CultureInfo.InvariantCulture.NumberFormat, out outVal) == false)
                int.TryParse(times[0], out outVal);
              hours = outVal;
            }

            if (times.Length > 1)
            {
              if (int.TryParse(times[1], NumberStyles.Integer, CultureInfo.InvariantCulture.NumberFormat, out outVal) == false)
                int.TryParse(times[1], out outVal);
              mins = outVal;
            }
          }

          return new TimeSpan(0, hours, mins, 0);
        }
      }

      return new TimeSpan();
    }

    /// <summary>
    /// InnerText joins the text of all descendants, so for a node with nested elements this is
    /// their concatenated text.
    /// </summary>
    public static string GetValue(XmlNode xmlNode)
    {
      if (xmlNode == null)
          return string.Empty;

      return xmlNode.InnerText;
    }

    /// <summary>
    /// Looks only at direct children and compares names exactly, in case and prefix.
    /// </summary>
    public static XmlNode GetChildNode(XmlNode parentNode, string identifier)
    {
      if (parentNode == null || identifier == null || identifier.Equals(string.Empty) == true)
        return null;

      if (parentNode.HasChildNodes && parentNode.ChildNodes != null)
        foreach (XmlNode childNode in parentNode.ChildNodes)
          if (childNode != null && childNode.Name.Equals(identifier) == true)
            return childNode;

      return null;
    }

    /// <summary>
    /// Returns an empty list when nothing matches, and null only for a null node or an empty or
    /// null name.
    /// </summary>
    public static List<XmlNode> GetAllChildNodes(XmlNode parentNode, string identifier)
    {
      if (parentNode == null || identifier == null || identifier.Equals(string.Empty) == true)
        return null;

      List<XmlNode> outNodes = new List<XmlNode>();

      if(parentNode.HasChildNodes && parentNode.ChildNodes != null)
        foreach (XmlNode childNode in parentNode.ChildNodes)
          if (childNode != null && childNode.Name.Equals(identifier) == true)
            outNodes.Add(childNode);

      return outNodes;
    }

    /// <summary>
    /// Searches in three passes: direct children, then grandchildren, then a full recursive search
    /// of each child in order. Only the first two levels are breadth-first. With A/C/D/Target and
    /// B/C/Target, the recursion into A finds the deeper A/C/D/Target first.
    /// </summary>
    public static XmlNode GetFirstChildNodeWithName(XmlNode parentNode, string identifier)
    {
      if (parentNode == null || identifier == null || identifier.Equals(string.Empty) == true)
        return null;

      if (parentNode.HasChildNodes && parentNode.ChildNodes != null)
      {
        foreach (XmlNode childNode in parentNode.ChildNodes)
        {
          if (childNode != null && childNode.Name.Equals(identifier) == true)
            return childNode;
        }
      }

      if (parentNode.HasChildNodes && parentNode.ChildNodes != null)
      {
        foreach (XmlNode childNode in parentNode.ChildNodes)
        {
          if (childNode != null)
          {
            XmlNode outNode = GetChildNode(childNode, identifier);
            if (outNode != null)
              return outNode;
          }
        }
      }

      if (parentNode.HasChildNodes && parentNode.ChildNodes != null)
      {
        foreach (XmlNode childNode in parentNode.ChildNodes)
        {
          if(childNode != null)
          {
            XmlNode outNode = GetFirstChildNodeWithName(childNode, identifier);
            if(outNode != null)
              return outNode;
          }
        }
      }

      return null;
    }

    /// <summary>
    /// True only for a node that has children, none of them elements (text, CDATA or comments).
    /// Empty elements and text nodes themselves return false.
    /// </summary>
    public static bool IsValueNode(XmlNode parentNode)
    {
      if (parentNode != null && parentNode.HasChildNodes && parentNode.ChildNodes != null)
      {
        foreach (XmlNode childNode in parentNode.ChildNodes)
          if (childNode != null && childNode.NodeType == XmlNodeType.Element)
            return false;

        return true;
      }

      return false;
    }

    /// <summary>
    /// Checks, in order, the node's own text when it is a text-only element, then its attribute
    /// values, then each child recursively. For
    /// &lt;CAMFiles&gt;&lt;File&gt;a.STL&lt;/File&gt;&lt;/CAMFiles&gt; with ".stl", CAMFiles fails
    /// the text test, has no attributes, and the recursion into File returns "a.STL". Returns an
    /// empty string when nothing matches.
    /// </summary>
    public static string GetFirstPathValueWithExtension(XmlNode parentNode, string extension)
    {
      if (parentNode != null)
      {
        string retValue = parentNode.InnerText;

        if (retValue != null && !retValue.Equals(string.Empty) && IsValueNode(parentNode) && Path.GetExtension(retValue).EqualsNonCaseSensitive(extension))
          return retValue;

        if (parentNode.Attributes != null && parentNode.Attributes.Count > 0)
        {
          foreach (XmlAttribute attr in parentNode.Attributes)
          {
            if (attr != null && attr.Value != null && !attr.Value.Equals(string.Empty))
            {
              retValue = attr.Value;

              string curExt = Path.GetExtension(retValue);
              if (curExt != null && !curExt.Equals(string.Empty))
                if(curExt.EqualsNonCaseSensitive(extension))
                  return retValue;
            }
          }
        }

        if (parentNode.HasChildNodes && parentNode.ChildNodes != null)
        {
          foreach (XmlNode childNode in parentNode.ChildNodes)
          {
            if (childNode != null)
            {
              string childPath = GetFirstPathValueWithExtension(childNode, extension);
              if (childPath != null && !childPath.Equals(string.Empty))
                return childPath;
            }
          }
        }
      }

      return string.Empty;
    }

    #endregion // #region static

    #endregion // #region Implementation
  }
}
