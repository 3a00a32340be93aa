// Stand-in for the hyperDENT host framework (fmWPFBase), not this project's code.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace fmWPFBase
{
    /// <summary>The program's globals: the program registers the factory of its own subclass.</summary>
    public class Globals
    {
        public delegate Globals CreateGlobalsInstanceHandler();

        public static event CreateGlobalsInstanceHandler CreateGlobalsInstance;

        private static Globals sInstance;

        public static Globals GetInstance()
        {
            if (sInstance == null && CreateGlobalsInstance != null)
                sInstance = CreateGlobalsInstance();
            return sInstance;
        }

        public virtual string TranslatedAppName => string.Empty;

        public virtual ImageSource AppIcon => null;

        public List<System.Reflection.Assembly> ProjectAssemblies { get; set; }

        // kept as a number: the globals load in tests, where the WPF assemblies are missing
        private int mOperationAlignment;

        public HorizontalAlignment OperationAlignment
        {
            get { return (HorizontalAlignment)mOperationAlignment; }
            set { mOperationAlignment = (int)value; }
        }

        public System.Windows.Window GetMainAppWindow()
        {
            return System.Windows.Application.Current?.MainWindow;
        }

        public object GetResource(object key)
        {
            return System.Windows.Application.Current?.TryFindResource(key);
        }

        public virtual string Copyright => string.Empty;

        public virtual void Destroy()
        {
            sInstance = null;
        }
    }
}

namespace fmWPFBase.Utilities
{
    /// <summary>Translations: with no language file loaded, a string keeps its default text.</summary>
    public static class MultiLanguageUtil
    {
        public static string Language { get; private set; }

        public static void SetLanguage(string languageFileDir, string languageFile, string language)
        {
            Language = language;
        }

        public static string TranslateStringID(string stringId, string defaultText)
        {
            return defaultText;
        }

        /// <summary>Translates the texts of a control; with no language file loaded they keep their default text.</summary>
        public static void TranslateCtrl(object control)
        {
        }

        public static string FormatDecimalNumber(double value, int decimals)
        {
            return value.ToString("F" + decimals, System.Globalization.CultureInfo.CurrentCulture);
        }
    }
}

namespace fmWPFBase.Converter
{
    /// <summary>Binds a property to a translated text.</summary>
    public static class LanguageConverter
    {
        public static void SetLanguageBinding(DependencyObject target, DependencyProperty property, Sylenix.Utils.LocString text)
        {
            target.SetValue(property, text?.GetString());
        }

        public static void SetLanguageBinding(DependencyObject target, DependencyProperty property, string stringId, string defaultText)
        {
            SetLanguageBinding(target, property, new Sylenix.Utils.LocString(stringId, defaultText));
        }
    }

    public static class ImageConverter
    {
        /// <summary>Loads an image file from the program's folder; null if there is none.</summary>
        public static ImageSource ConvertImage(string imageName)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, imageName);
            return File.Exists(path) ? BitmapFrame.Create(new Uri(path)) : null;
        }
    }
}

namespace fmWPFBase.Window
{
    public class ExtendedWindow : System.Windows.Window
    {
        public ExtendedWindow()
        {
            PreviewKeyDown += ExtendedWindow_PreviewKeyDown;
            PreviewKeyUp += ExtendedWindow_PreviewKeyUp;
        }

        protected virtual void ExtendedWindow_PreviewKeyUp(object sender, KeyEventArgs e)
        {
        }

        /// <summary>Called when the program's language changes.</summary>
        protected virtual void OnLanguageChanged()
        {
        }

        protected virtual void ExtendedWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                Close();
        }
    }
}

namespace fmWPFBase.Controls.UserControls
{
    /// <summary>A toggle button of a mode choice: a mode key, an image and a label.</summary>
    public class ModeChoiceButton : System.Windows.Controls.Primitives.ToggleButton
    {
        public string Identifier { get; set; }
        public string ModeKey { get; set; }
        public bool IsToggable { get; set; } = true;
        public double ItemWidth { get; set; }
        public double ItemHeight { get; set; }
        public bool ImageVisible { get; set; } = true;
        public bool LabelVisible { get; set; } = true;
        public ImageSource ImageSrc { get; set; }
        public string ToolTipLabel { get => ToolTip as string; set => ToolTip = value; }
        public bool IsFrameColoredStyle { get; set; }

        protected override void OnToggle()
        {
            if (IsToggable || IsChecked != true)
                base.OnToggle();
        }
    }

    /// <summary>A menu button of a menu bar: it opens its context menu.</summary>
    public class MenuButton : Button
    {
        public ContextMenu CustomContextMenu { get; set; }

        protected override void OnClick()
        {
            if (CustomContextMenu != null)
            {
                CustomContextMenu.PlacementTarget = this;
                CustomContextMenu.IsOpen = true;
            }
            base.OnClick();
        }
    }

    /// <summary>A toolbar of buttons beside a page area.</summary>
    public class ToolbarContentPanel : UserControl
    {
        public enum ToolbarSide { Left, Right }

        public enum InteractionType { Trigger, Toggle, Button = Trigger }

        public delegate void ToolbarButtonClickHandler(object sender, string identifier);

        public event ToolbarButtonClickHandler ToolbarButtonClickEvent;

        private readonly DockPanel mToolbar = new DockPanel { LastChildFill = false };
        private readonly StackPanel mPages = new StackPanel();
        private readonly DockPanel mRoot = new DockPanel();
        private readonly Dictionary<string, ModeChoiceButton> mButtons = new Dictionary<string, ModeChoiceButton>();

        public ToolbarContentPanel()
        {
            mRoot.Children.Add(mToolbar);
            mRoot.Children.Add(mPages);
            ToolbarPosition = AlignmentY.Top;
            Content = mRoot;
        }

        public AlignmentY ToolbarPosition
        {
            get { return DockPanel.GetDock(mToolbar) == Dock.Bottom ? AlignmentY.Bottom : AlignmentY.Top; }
            set { DockPanel.SetDock(mToolbar, value == AlignmentY.Bottom ? Dock.Bottom : Dock.Top); }
        }

        public void AddToolBarItem(ToolbarSide side, string identifier, Sylenix.Utils.LocString label, Sylenix.Utils.LocString title, Sylenix.Utils.LocString description, string imageName, InteractionType interaction, object tag = null)
        {
            ModeChoiceButton button = new ModeChoiceButton { Identifier = identifier, Content = label.GetString(), ToolTip = description.GetString(), Tag = tag };
            button.Click += (sender, e) => ToolbarButtonClickEvent?.Invoke(this, identifier);
            DockPanel.SetDock(button, side == ToolbarSide.Left ? Dock.Left : Dock.Right);
            mButtons[identifier] = button;
            mToolbar.Children.Add(button);
        }

        public ModeChoiceButton GetToolbarButton(string identifier)
        {
            ModeChoiceButton button;
            return mButtons.TryGetValue(identifier, out button) ? button : null;
        }

        /// <summary>Translates the texts again; with no language file loaded they keep their default text.</summary>
        public void OnLanguageChanged() { }

        public void Dispose()
        {
            mButtons.Clear();
            mToolbar.Children.Clear();
            mPages.Children.Clear();
        }

        public void AddStaticPage(Sylenix.Utils.LocString title, Sylenix.Utils.LocString description, string imageName, UIElement page)
        {
            mPages.Children.Add(new TextBlock { Text = title.GetString(), FontWeight = FontWeights.Bold });
            mPages.Children.Add(new TextBlock { Text = description.GetString(), TextWrapping = TextWrapping.Wrap });
            mPages.Children.Add(page);
        }
    }
}

namespace fmWPFBase.Controls.CustomControls
{
    /// <summary>A list of items, each shown with a check box bound to its Checked property.</summary>
    public class CheckableListView : ListView
    {
        public CheckableListView()
        {
            FrameworkElementFactory check = new FrameworkElementFactory(typeof(CheckBox));
            check.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, new Binding("Checked"));
            check.SetBinding(ContentControl.ContentProperty, new Binding());
            ItemTemplate = new DataTemplate { VisualTree = check };
        }

        public string SortColumn { get; private set; }

        public ListSortDirection SortDirection { get; private set; }

        public void SetSorting(string column, ListSortDirection direction)
        {
            SortColumn = column;
            SortDirection = direction;
        }
    }
}

namespace fmWPFBase.Controls.CustomControls
{
    public class CustomListView : ListView
    {
    }
}

namespace fmWPFBase.Settings
{
    /// <summary>Remembers window placements and list states for the time the program runs.</summary>
    public static class UserActionRecordings
    {
        private static readonly Dictionary<string, Rect> sPlacements = new Dictionary<string, Rect>();
        private static readonly Dictionary<string, KeyValuePair<string, ListSortDirection>> sListStates = new Dictionary<string, KeyValuePair<string, ListSortDirection>>();

        public static void InitWindowPlacement(string name, System.Windows.Window window)
        {
            Rect placement;
            if (sPlacements.TryGetValue(name, out placement))
            {
                window.Left = placement.Left;
                window.Top = placement.Top;
                window.Width = placement.Width;
                window.Height = placement.Height;
            }
        }

        public static void ReleaseWindowPlacement(string name, System.Windows.Window window)
        {
            sPlacements[name] = new Rect(window.Left, window.Top, window.ActualWidth, window.ActualHeight);
        }

        private static readonly Dictionary<string, string> sValues = new Dictionary<string, string>();

        public static bool GetAsBool(string name, bool defaultValue)
        {
            string value;
            bool result;
            return sValues.TryGetValue(name, out value) && bool.TryParse(value, out result) ? result : defaultValue;
        }

        public static void SetFromBool(string name, bool value)
        {
            sValues[name] = value.ToString();
        }

        public static double GetAsFloating(string name, double defaultValue)
        {
            string value;
            double result;
            return sValues.TryGetValue(name, out value) && double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }

        public static void SetFromFloating(string name, double value, int decimals)
        {
            sValues[name] = Math.Round(value, decimals).ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        public static void InitListViewState(string name, Controls.CustomControls.CheckableListView listView)
        {
            KeyValuePair<string, ListSortDirection> state;
            if (sListStates.TryGetValue(name, out state))
                listView.SetSorting(state.Key, state.Value);
        }

        public static void ReleaseListViewState(string name, Controls.CustomControls.CheckableListView listView)
        {
            sListStates[name] = new KeyValuePair<string, ListSortDirection>(listView.SortColumn, listView.SortDirection);
        }
    }
}

namespace fmWPFBase.Interfaces
{
    public interface IDestroyable
    {
        void Destroy();
    }

    /// <summary>A panel that brings its own toolbar.</summary>
    public interface IToolbarProvider
    {
        FrameworkElement Toolbar { get; }
    }

    public static class Destroyable
    {
        public static void DestroyElement(object element)
        {
            (element as IDestroyable)?.Destroy();
        }
    }
}

namespace fmWPFBase.Commands
{
    public class RelayCommand : ICommand
    {
        private readonly Action mExecute;

        private readonly Func<bool> mCanExecute;

        public RelayCommand(Action execute, Func<bool> canExecute = null)
        {
            mExecute = execute;
            mCanExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged { add { CommandManager.RequerySuggested += value; } remove { CommandManager.RequerySuggested -= value; } }

        public bool CanExecute(object parameter) { return mExecute != null && (mCanExecute == null || mCanExecute()); }

        public void Execute(object parameter) { mExecute?.Invoke(); }
    }
}

namespace fmWPFBase.Process
{
    public class ProgressItem
    {
        public string ModeKey { get; set; }
    }

    /// <summary>Shows a busy state over an element while a process runs.</summary>
    public sealed class ProcessPanel : IDisposable
    {
        private readonly FrameworkElement mElement;

        public ProcessPanel(FrameworkElement element)
        {
            mElement = element;
            if (mElement != null)
                mElement.Cursor = Cursors.Wait;
        }

        public void Dispose()
        {
            if (mElement != null)
                mElement.Cursor = null;
        }
    }

    /// <summary>Shows the wait cursor while a process runs.</summary>
    public sealed class WaitCursor : IDisposable
    {
        public WaitCursor()
        {
            Mouse.OverrideCursor = Cursors.Wait;
        }

        public void Dispose()
        {
            Mouse.OverrideCursor = null;
        }
    }
}

namespace fmWPFBase.BaseClasses
{
    /// <summary>A calculation of the model: where it writes and how it ended.</summary>
    public class ModelCalculator
    {
        public string CalculationPath { get; set; }

        public Sylenix.Dental.CalculationSuccess Success { get; set; } = Sylenix.Dental.CalculationSuccess.Success_Undefined;
    }
}

namespace fmWPFBase.Utilities
{
    public static class VisualUtil
    {
        public static T FindChild<T>(DependencyObject parent, string name) where T : FrameworkElement
        {
            if (parent == null)
                return null;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                T found = child as T;
                if (found != null && (string.IsNullOrEmpty(name) || found.Name == name))
                    return found;
                found = FindChild<T>(child, name);
                if (found != null)
                    return found;
            }
            return null;
        }

        public static T FindLogicalChild<T>(DependencyObject parent, string name = "") where T : FrameworkElement
        {
            if (parent == null)
                return null;
            foreach (object child in LogicalTreeHelper.GetChildren(parent))
            {
                T found = child as T;
                if (found != null && (string.IsNullOrEmpty(name) || found.Name == name))
                    return found;
                found = child is DependencyObject dependencyObject ? FindLogicalChild<T>(dependencyObject, name) : null;
                if (found != null)
                    return found;
            }
            return null;
        }

        public static void GetChildVisuals(DependencyObject parent, List<object> visuals, bool recursive)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                visuals.Add(child);
                if (recursive)
                    GetChildVisuals(child, visuals, true);
            }
        }
    }

    public static class ObjectImages
    {
        public static ImageSource GetTypeImage(Sylenix.Dental.IPartType type)
        {
            return type != null ? fmWPFBase.Image.ImageHandler.GetImage(type.Name) : null;
        }
    }

    public static class WindowUtil
    {
        /// <summary>Lets the dispatcher render what is pending.</summary>
        public static void WaitForRendering()
        {
            System.Windows.Application.Current?.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, new Action(() => { }));
        }
    }

    public static class TextBlockUtils
    {
        public static Size MeasureString(TextBlock textBlock)
        {
            FormattedText text = new FormattedText(textBlock.Text ?? string.Empty, System.Globalization.CultureInfo.CurrentCulture, textBlock.FlowDirection,
                new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch), textBlock.FontSize, Brushes.Black, 1.0);
            return new Size(text.Width, text.Height);
        }
    }
}

namespace fmWPFBase.Image
{
    /// <summary>Images of the program by name, from its image folder; the overlay's image first.</summary>
    public static class ImageHandler
    {
        private static string sOverlayId;

        public static void SetOverlayIDs(string overlayId, string internalOverlayId)
        {
            sOverlayId = overlayId ?? internalOverlayId;
        }

        public static ImageSource GetImage(string name, bool small = false)
        {
            return (string.IsNullOrEmpty(sOverlayId) ? null : Converter.ImageConverter.ConvertImage(sOverlayId + "_" + name + ".png"))
                ?? Converter.ImageConverter.ConvertImage(name + ".png");
        }
    }

}

namespace fmWPFBase.Controls
{
    /// <summary>A grid whose rows are declared as content rows; each row gets an automatic height.</summary>
    public class ContentElementsGrid : Grid
    {
        public List<ContentElementsGridRow> Rows { get; } = new List<ContentElementsGridRow>();

        public override void EndInit()
        {
            base.EndInit();
            foreach (ContentElementsGridRow row in Rows)
                RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        }
    }

    public class ContentElementsGridRow
    {
    }
}
