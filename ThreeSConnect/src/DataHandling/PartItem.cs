/*
 * Holds one part as its mesh file paths plus an ordered list of name/value attributes, and exposes
 * a Checked flag that notifies bound views when it changes. Named properties such as PartName and
 * Material are read from that attribute list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace ThreeSConnect.DataHandling
{
  public class PartItem : INotifyPropertyChanged
  {
    #region Members

    private bool _Checked = false;

    /// <summary>
    /// Duplicate names are allowed; lookups return the first entry whose name matches exactly, case
    /// included.
    /// </summary>
    private readonly List<Tuple<string, string>> _Attributes = new List<Tuple<string, string>>();

    #endregion // #region Members

    #region Properties

    public string MeshFilePath { get; set; }

    public string MeshFilePathRelToInqueue { get; set; }

    public List<Tuple<string, string>> Attributes
    {
      get
      {
        return _Attributes;
      }
    }

    public string PartName
    {
      get
      {
        return GetAttribute("partname");
      }
    }

    public string Material
    {
      get
      {
        // Prefers "materialname" and falls back to "material"; null when neither exists.
        return GetAttribute("materialname") ?? GetAttribute("material");
      }
    }

    public bool Checked
    {
      get
      {
        return _Checked;
      }
      set
      {
        // Raises PropertyChanged only on a real change, so setting the same value again is silent.
        if (_Checked != value)
        {
          _Checked = value;
          PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Checked"));
        }
      }
    }

    #endregion // #region Properties

    #region Implementation

    public void AddAttribute(string name, string value)
    {
      _Attributes.Add(new Tuple<string, string>(name, value));
    }

    public bool AttributeExists(string name)
    {
      return _Attributes.Exists(attribute => attribute.Item1 == name);
    }

    public string GetAttribute(string name)
    {
      Tuple<string, string> attribute = _Attributes.Find(a => a.Item1 == name);
      return attribute != null ? attribute.Item2 : null;
    }

    public override string ToString()
    {
      // Null when no "partname" attribute was added.
      return PartName;
    }

    #endregion // #region Implementation

    #region Events

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion // #region Events
  }
}
