// Stand-in for the Xceed WPF Toolkit (third-party library), not this project's code.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>A button that opens its drop-down content in a popup.</summary>
    public class DropDownButton : ContentControl
    {
        public static readonly RoutedEvent OpenedEvent = EventManager.RegisterRoutedEvent("Opened", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DropDownButton));

        private bool mIsOpen;

        public object DropDownContent { get; set; }

        public event RoutedEventHandler Opened
        {
            add { AddHandler(OpenedEvent, value); }
            remove { RemoveHandler(OpenedEvent, value); }
        }

        public bool IsOpen
        {
            get { return mIsOpen; }
            set
            {
                if (mIsOpen != value)
                {
                    mIsOpen = value;
                    if (value)
                        RaiseEvent(new RoutedEventArgs(OpenedEvent, this));
                }
            }
        }
    }
}
