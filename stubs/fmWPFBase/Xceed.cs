// Stand-in for the Xceed WPF Toolkit (third-party library), not this project's code.
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>A button that opens its drop-down content in a popup: a click opens it and raises Opened, a second click closes it.</summary>
    public class DropDownButton : ToggleButton
    {
        public static readonly RoutedEvent OpenedEvent = EventManager.RegisterRoutedEvent("Opened", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DropDownButton));

        private readonly Popup mPopup = new Popup();

        public DropDownButton()
        {
            mPopup.PlacementTarget = this;
        }

        public object DropDownContent { get; set; }

        public event RoutedEventHandler Opened
        {
            add { AddHandler(OpenedEvent, value); }
            remove { RemoveHandler(OpenedEvent, value); }
        }

        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);
            mPopup.DataContext = DataContext;
            mPopup.Child = DropDownContent as UIElement;
            mPopup.IsOpen = true;
            RaiseEvent(new RoutedEventArgs(OpenedEvent, this));
        }

        protected override void OnUnchecked(RoutedEventArgs e)
        {
            base.OnUnchecked(e);
            mPopup.IsOpen = false;
        }
    }
}
