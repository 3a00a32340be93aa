/*
 * Builds an about panel: once the XAML is loaded, it swaps in the given image when one is passed,
 * sizes the grid's first column and row to the image element, and shows the label text.
 */
using System.CodeDom;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ThreeSConnect.Controls
{
  public partial class ContentPageAbout : UserControl
  {
    #region Constructors

    public ContentPageAbout(ImageSource imgSource, string label)
    {
      InitializeComponent();

      if (imgSource != null)
        imageAbout.Source = imgSource;

      gridAbout.ColumnDefinitions[0].Width = new GridLength(imageAbout != null ? imageAbout.Width : 400.0);
      gridAbout.RowDefinitions[0].Height = new GridLength(imageAbout != null ? imageAbout.Height : 200.0);

      labelAbout.Content = label;
    }

    #endregion // #region Constructors
  }
}
