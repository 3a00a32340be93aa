/*
 * A fixed-size dialog that shows the about page with the given image and label, titled with the
 * app's translated name.
 */
using System.Windows;
using System.Windows.Media;

using fmWPFBase.Window;

namespace ThreeSConnect.Controls
{
  public class AboutWindow : ExtendedWindow
  {
    #region Constructors

    public AboutWindow(ImageSource imgSource, string label)
    {
      Title = Globals.GetInstance().TranslatedAppName;
      Content = new ContentPageAbout(imgSource, label);
      SizeToContent = SizeToContent.WidthAndHeight;
      ResizeMode = ResizeMode.NoResize;
      WindowStartupLocation = WindowStartupLocation.CenterOwner;
    }

    #endregion // #region Constructors

    /// <summary>
    /// Setting Owner first lets CenterOwner place the dialog over that window; returns the modal
    /// result.
    /// </summary>
    public bool? ShowDialog(Window owner)
    {
      Owner = owner;
      return ShowDialog();
    }
  }
}
