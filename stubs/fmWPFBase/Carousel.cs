// Stand-in for the Carousel control library used by the hyperDENT host, not this project's code.
// It lays its elements in a row and keeps the selected one; it does not animate.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Carousel
{
    public class CarouselControl : StackPanel
    {
        public delegate void ElementSelectedHandler(object sender);

        public event ElementSelectedHandler OnElementSelected;

        public CarouselControl()
        {
            Orientation = Orientation.Horizontal;
            PreviewMouseLeftButtonUp += (sender, e) => Select(e.Source as FrameworkElement);
        }

        public double ControlHeight { get; set; }

        public FrameworkElement CurrentlySelected { get; private set; }

        public void ReInitialize()
        {
            CurrentlySelected = Children.Count > 0 ? Children[0] as FrameworkElement : null;
        }

        public void ReInitializeKeepSelected(FrameworkElement selected, bool keep)
        {
            CurrentlySelected = keep && selected != null && Children.Contains(selected) ? selected : Children.Count > 0 ? Children[0] as FrameworkElement : null;
        }

        public void Destroy()
        {
            OnElementSelected = null;
            Children.Clear();
            CurrentlySelected = null;
        }

        private void Select(FrameworkElement element)
        {
            while (element != null && !Children.Contains(element))
                element = element.Parent as FrameworkElement;
            if (element == null)
                return;
            CurrentlySelected = element;
            OnElementSelected?.Invoke(element);
        }
    }
}
