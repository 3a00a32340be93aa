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
    }
}

namespace fmWPFBase.Converter
{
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
    public class ModeChoiceButton : Button
    {
        public string Identifier { get; set; }
    }

    /// <summary>A toolbar of buttons beside a page area.</summary>
    public class ToolbarContentPanel : UserControl
    {
        public enum ToolbarSide { Left, Right }

        public enum InteractionType { Trigger, Toggle }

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

        public void AddToolBarItem(ToolbarSide side, string identifier, Sylenix.Utils.LocString label, Sylenix.Utils.LocString title, Sylenix.Utils.LocString description, string imageName, InteractionType interaction)
        {
            ModeChoiceButton button = new ModeChoiceButton { Identifier = identifier, Content = label.GetString(), ToolTip = description.GetString() };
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
