// Stand-in for the hyperDENT host framework (fmInterfaceBase), not this project's code.
// Commands and their context hold no WPF types, so that the project's commands run in tests.
using System;
using System.Collections.Generic;
using System.Linq;
using Sylenix.Dental;
using Sylenix.Graphics;
using Sylenix.Utils;

namespace fmInterfaceBase.Commands
{
    public delegate void CommandEndedHandler(Command which);

    /// <summary>A user action. The handler runs PreExecute and Execute; the command ends with FireCommandEnded, which runs PostExecute.</summary>
    public class Command
    {
        protected bool mCanBeInterrupted = true;
        protected bool mCancelOnInterrupt = true;
        protected CommandContext mCc;

        public event CommandEndedHandler CommandEnded;

        public bool DirectExec { get; set; }

        public bool CommandHasEnded { get; private set; }

        public bool CanBeInterrupted => mCanBeInterrupted;

        public virtual List<Type> GetValidCommandsInContext(CommandContext cc)
        {
            return new List<Type>();
        }

        public virtual bool PreExecute(CommandContext cc)
        {
            mCc = cc;
            return true;
        }

        public virtual bool Execute(CommandContext cc)
        {
            FireCommandEnded();
            return true;
        }

        public virtual void PostExecute(CommandContext cc)
        {
        }

        public virtual void CancelCommand()
        {
            FireCommandEnded();
        }

        public void FireCommandEnded()
        {
            if (CommandHasEnded)
                return;
            CommandHasEnded = true;
            CommandHandler.GetInstance().OnCommandEnded(this);
            CommandEnded?.Invoke(this);
        }
    }

    /// <summary>A command that runs at once, without taking over from the current one.</summary>
    public class InstantCommand : Command
    {
    }

    public class ZoomAll : InstantCommand
    {
        public override bool Execute(CommandContext cc)
        {
            cc?.Scene?.ZoomAll();
            FireCommandEnded();
            return true;
        }
    }

    /// <summary>Opens the program's help file.</summary>
    public class ShowHelpFile : InstantCommand { }

    public class Delete : Command
    {
        public delegate bool CanBeExeExternalHandler(CommandContext cc);

        public static event CanBeExeExternalHandler CanBeExeExternal;
    }

    public class CommandEntry
    {
        public CommandEntry(Type cmdType)
        {
            CmdType = cmdType;
        }

        public Type CmdType { get; }
    }

    public class CommandMessage
    {
        public enum MessageTypeEnum { Info, Warning, Error }
    }

    /// <summary>The text that tells the user what the current command expects.</summary>
    public class CommandInfoText
    {
        public delegate void UpdateTextFromTypeHandler(string infoText, CommandMessage.MessageTypeEnum messageType);

        public event UpdateTextFromTypeHandler UpdateTextFromType;

        public string Text { get; set; } = string.Empty;

        public CommandMessage.MessageTypeEnum MessageType { get; set; }

        public void Update()
        {
            UpdateTextFromType?.Invoke(Text, MessageType);
        }
    }

    /// <summary>What a command works on: the model, the selection and the view.</summary>
    public class CommandContext
    {
        public static CommandInfoText CommandInfoText { get; set; } = new CommandInfoText();

        public DomainModel Model { get; set; }

        public BlankModel BlankModel { get; set; }

        public ObjectSelection Selection { get; set; } = new ObjectSelection();

        // kept as object, and made on first use: the command context loads in tests, where the WPF assemblies are missing
        private object mModelView;

        /// <summary>The 3D view of the context's model.</summary>
        public fmWPFApp.ModelView.ModelView ModelView
        {
            get { return (fmWPFApp.ModelView.ModelView)(mModelView ?? (mModelView = new fmWPFApp.ModelView.ModelView(this))); }
            set { mModelView = value; }
        }

        /// <summary>The scene of the context's view; it belongs to the context, so that it is there without a view.</summary>
        public ModelScene3d Scene { get; } = new ModelScene3d();

        private List<T> Selected<T>(bool onlyFree)
        {
            return Selection?.GetObjects().OfType<T>().Where(o => !onlyFree || !(o is DomainObject d) || d.IsFree).ToList() ?? new List<T>();
        }

        public List<T> AtLeastOneObjectSelected<T>() { List<T> s = Selected<T>(false); return s.Count > 0 ? s : null; }
        public List<T> AtLeastOneFreeObjectSelected<T>() { List<T> s = Selected<T>(true); return s.Count > 0 ? s : null; }
        public T ExactlyOneObjectSelected<T>() where T : class { List<T> s = Selected<T>(false); return s.Count == 1 ? s[0] : null; }
        public T ExactlyOneFreeObjectSelected<T>() where T : class { List<T> s = Selected<T>(true); return s.Count == 1 ? s[0] : null; }
        public bool IsAtLeastOneObjectSelected<T>() { return Selected<T>(false).Count > 0; }
        public bool IsAtLeastOneFreeObjectSelected<T>() { return Selected<T>(true).Count > 0; }
        public bool IsExactlyOneFreeObjectSelected<T>() { return Selected<T>(true).Count == 1; }

        /// <summary>The focused object is the one that was selected last.</summary>
        public bool IsExactlyOneFreeObjectFocused<T>()
        {
            object focused = Selection?.GetObjects().LastOrDefault();
            return focused is T && (!(focused is DomainObject d) || d.IsFree);
        }

        public List<Blank> GetAllBlanks()
        {
            List<Blank> blanks = new List<Blank>();
            for (uint i = 0; Model != null && i < Model.CountBlankmodels(); i++)
            {
                Blank blank = Model.GetBlankmodelAt(i)?.GetBlank();
                if (blank != null)
                    blanks.Add(blank);
            }
            return blanks;
        }

        /// <summary>The blank model of the selected blank or part, else the context's own; with useFirst, else the first of the model.</summary>
        public BlankModel GetBlankModelFromContext(bool useFirst)
        {
            foreach (object obj in Selection?.GetObjects() ?? new object[0])
            {
                if (obj is BlankModel blankModel)
                    return blankModel;
                if (obj is NestedPart part && part.Model != null)
                    return part.Model;
            }
            if (BlankModel != null)
                return BlankModel;
            return useFirst ? Model?.GetBlankmodelAt(0) : null;
        }

        public Blank GetBlankFromContext(bool useFirst = false)
        {
            return GetBlankModelFromContext(useFirst)?.GetBlank();
        }

        public List<BlankModel> GetBlankModelsFromParts(List<NestedPart> parts)
        {
            return parts?.Where(p => p?.Model != null).Select(p => p.Model).Distinct().ToList() ?? new List<BlankModel>();
        }

        public bool IsSystemLockPresent(BlankModel blankModel)
        {
            return blankModel != null && blankModel.GetParts().Any(p => p.GetSystemLocked());
        }

        public Machinetool Machine_Selected() { return Model?.GetMachinetool(); }
        public bool Machine_IsSelected() { return Machine_Selected() != null; }
        public Fixture Fixture_Selected() { return Model?.GetFixture(); }
        public bool Fixture_IsSelected() { return Fixture_Selected() != null; }
        public bool Fixture_IsMultiSlot() { return (Fixture_Selected()?.Type?.NrOfSlots ?? 0) > 1; }
        public bool Blank_IsSelected() { return GetBlankFromContext(false) != null; }
        public bool Blank_IsAtLeastOneBlankSelected() { return GetAllBlanks().Count > 0; }
    }

    /// <summary>Runs commands: one current command at a time.</summary>
    public class CommandHandler
    {
        public delegate bool CommandCanExeInContextHandler(CommandEntry cmdEntry, CommandContext cc);
        public delegate void CommandChangedHandler(Command cmd);

        private static CommandHandler sInstance;

        public static CommandHandler GetInstance()
        {
            return sInstance ?? (sInstance = new CommandHandler());
        }

        public event CommandCanExeInContextHandler CommandCanExeInContextEvent;

        /// <summary>Raised when a command other than an instant one becomes the current command, and when it ends.</summary>
        public event CommandChangedHandler CommandStartedEvent;
        public event CommandChangedHandler CommandEndedEvent;

        public string CmdExeModule { get; set; }

        public CommandContext Context { get; set; } = new CommandContext();

        public Command CurrentCommand { get; private set; }

        /// <summary>False when a registered rule refuses the command, or when the current command neither allows it nor can be interrupted.</summary>
        public bool CommandCanBeExecutedInContext(Command cmd, CommandContext cc)
        {
            if (cmd == null)
                return false;
            if (CommandCanExeInContextEvent != null)
                foreach (CommandCanExeInContextHandler handler in CommandCanExeInContextEvent.GetInvocationList())
                    if (!handler(new CommandEntry(cmd.GetType()), cc))
                        return false;
            Command current = CurrentCommand;
            return current == null || cmd is InstantCommand || current.CanBeInterrupted || current.GetValidCommandsInContext(cc).Any(t => t.IsInstanceOfType(cmd));
        }

        public bool CommandExe(Command cmd)
        {
            CommandContext cc = Context;
            if (!CommandCanBeExecutedInContext(cmd, cc))
                return false;
            Command current = CurrentCommand;
            if (current != null && !(cmd is InstantCommand) && !current.GetValidCommandsInContext(cc).Any(t => t.IsInstanceOfType(cmd)))
                current.CancelCommand();
            if (!cmd.PreExecute(cc))
                return false;
            if (!(cmd is InstantCommand) && !cmd.CommandHasEnded)
            {
                CurrentCommand = cmd;
                CommandStartedEvent?.Invoke(cmd);
            }
            return cmd.Execute(cc);
        }

        public void EndCurrentCommand()
        {
            CurrentCommand?.CancelCommand();
        }

        public void EndAllCommands()
        {
            while (CurrentCommand != null)
            {
                Command current = CurrentCommand;
                current.CancelCommand();
                if (CurrentCommand == current)
                    CurrentCommand = null;
            }
        }

        internal void OnCommandEnded(Command cmd)
        {
            bool wasCurrent = CurrentCommand == cmd;
            if (wasCurrent)
                CurrentCommand = null;
            cmd.PostExecute(Context);
            if (wasCurrent)
                CommandEndedEvent?.Invoke(cmd);
        }
    }
}

namespace fmInterfaceBase.Interaction
{
    public struct Point
    {
        public double X { get; set; }
        public double Y { get; set; }
    }

    public struct Size
    {
        public Size(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; set; }
        public double Height { get; set; }
    }
}

namespace fmInterfaceBase.Interaction.Events
{
    public class DragEventArgs : EventArgs
    {
        public List<object> Data { get; set; } = new List<object>();
        public fmInterfaceBase.Interaction.Point Position { get; set; }
    }

    public class MouseEventArgs : EventArgs
    {
    }
}

namespace fmInterfaceBase.Interaction.Graphics
{
    public delegate void SceneReadyHandler();
    public delegate void SceneDrawHandler(IController sender, bool smoothViewActive);
    public delegate bool DropFileProjectHandler(object sender, List<string> files, out bool isProjectExtension);
    public delegate bool DropFileObjectHandler(object sender, List<string> files);
    public delegate void ObjectSelectedHandler(object sender, List<object> selObjs);
    public delegate void OpenContextMenuHandler(fmInterfaceBase.Interaction.Events.MouseEventArgs e);
    public delegate bool IsContextMenuOpenedHandler();

    /// <summary>Drives a model view: its scene and the user's picks.</summary>
    public interface IController
    {
        ModelScene3d Scene { get; }
        event SceneReadyHandler SceneReady;
        event SceneDrawHandler SceneDraw;
        event DropFileProjectHandler DropFileProject;
        event DropFileObjectHandler DropFileObject;
        event ObjectSelectedHandler ObjectSelected;
        void SelectObject(object obj);
        void SelectObjects(List<object> objs);
        void SceneInvalid();
    }

    /// <summary>A 3D view of a model.</summary>
    public interface IModelView
    {
        DomainModel Model { get; }
        IController Controller { get; }
        NestedPart LoadObject(string file, object parameters = null);
    }
}

namespace fmInterfaceBase.AppLogic
{
    /// <summary>A message gathered while the program starts, shown before the main window.</summary>
    public class InitMessage
    {
        public InitMessage(LocString caption, LocString message, string messageSuffix, System.Windows.Forms.MessageBoxButtons buttons, System.Windows.Forms.MessageBoxIcon icon)
        {
            Caption = caption;
            Message = message;
            MessageSuffix = messageSuffix;
            Buttons = buttons;
            Icon = icon;
        }

        public InitMessage(LocString caption, LocString message, System.Windows.Forms.MessageBoxButtons buttons, System.Windows.Forms.MessageBoxIcon icon)
            : this(caption, message, string.Empty, buttons, icon)
        {
        }

        public LocString Caption { get; }
        public LocString Message { get; }
        public string MessageSuffix { get; }
        public Dictionary<string, string> MessageParameters { get; } = new Dictionary<string, string>();
        public System.Windows.Forms.MessageBoxButtons Buttons { get; }
        public System.Windows.Forms.MessageBoxIcon Icon { get; }
    }

    /// <summary>The licence check. The stand-in has no licence server: it finds no product, ever.</summary>
    public static class LicenseCheckup
    {
        public static void GetLicenseOptions(int overlay, out int nSelectedProduct, out int checkLicenseOptionsFlags, out bool bSoftwareLicensing, out string strDefaultLicenseLocation, ref List<InitMessage> initMessages)
        {
            nSelectedProduct = 0;
            checkLicenseOptionsFlags = 0;
            bSoftwareLicensing = false;
            strDefaultLicenseLocation = string.Empty;
        }
    }

}

namespace fmInterfaceBase
{
    /// <summary>Marks the assembly of the host's interface base.</summary>
    public class fmInterfaceBaseForm
    {
    }

    public static class Globals
    {
        /// <summary>The overlay's image of that name where one lies in the image folders, else the plain one.</summary>
        public static string GetOverlayImageName(List<string> imagesPath, string imageName, string[] alternatives = null)
        {
            string overlay = Sylenix.Utils.LocString.OverlayId;
            foreach (string dir in imagesPath ?? new List<string>())
            {
                string path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dir.Replace('\\', System.IO.Path.DirectorySeparatorChar));
                if (!string.IsNullOrEmpty(overlay) && System.IO.File.Exists(System.IO.Path.Combine(path, overlay + "_" + imageName)))
                    return System.IO.Path.Combine(path, overlay + "_" + imageName);
                if (System.IO.File.Exists(System.IO.Path.Combine(path, imageName)))
                    return System.IO.Path.Combine(path, imageName);
            }
            return imageName;
        }

        public static System.Drawing.Bitmap GetOverlayBitmap(string imageName, bool small)
        {
            string path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, imageName + ".png");
            return System.IO.File.Exists(path) ? new System.Drawing.Bitmap(path) : null;
        }

        public static fmInterfaceBase.Commands.CommandContext GetCommandContext()
        {
            return fmInterfaceBase.Commands.CommandHandler.GetInstance().Context;
        }
    }
}

namespace fmInterfaceBase.Components
{
    /// <summary>A message line: severity, ID, text, group, and the links that lead to its cause.</summary>
    public class MessageItem
    {
        public MessageItem(MessageSeverity severity, string text, string group, System.Drawing.Color color, System.Collections.IList linkItems)
        {
            ItemID = text;
            ItemSeverity = severity;
            ItemText = text;
            MessageGroup = group;
            ItemColor = color;
            LinkItems = linkItems;
        }

        /// <summary>What groups equal messages; the text unless the program sets it.</summary>
        public string ItemID { get; set; }
        public MessageSeverity ItemSeverity { get; }
        public string ItemText { get; }
        public string MessageGroup { get; }
        public System.Drawing.Color ItemColor { get; }
        public System.Collections.IList LinkItems { get; }
    }
}

namespace fmInterfaceBase.Windows.Dialogs
{
    public static class DialogUtil
    {
        /// <summary>Dialogs show nothing here: the dialog answers with no file.</summary>
        private static readonly Dictionary<string, System.Drawing.Point> sPositions = new Dictionary<string, System.Drawing.Point>();

        /// <summary>Places a dialog where it stood the last time, else at the given offset.</summary>
        public static void InitDialogPosition(string name, System.Windows.Forms.Form dialog, int left, int top)
        {
            System.Drawing.Point position;
            dialog.Location = sPositions.TryGetValue(name, out position) ? position : new System.Drawing.Point(left, top);
            dialog.FormClosed += (sender, e) => sPositions[name] = dialog.Location;
        }

        public static System.Windows.Forms.DialogResult ShowModalDialog(object dialog, object owner)
        {
            System.Diagnostics.Trace.WriteLine(dialog?.GetType().Name, "Dialog");
            return System.Windows.Forms.DialogResult.Cancel;
        }
    }

}

namespace fmInterfaceBase
{
    /// <summary>The panel of an operation, shown in the operation window; it tells which of its buttons was clicked.</summary>
    public class OperationBasePanel : System.Windows.Forms.UserControl
    {
        public delegate void OperationPanelButtonClickedHandler(string id);

        public event OperationPanelButtonClickedHandler OnOperationPanelButtonClicked;

        public string WindowText { get; set; }
    }

    /// <summary>The window of an operation: it holds the operation's panel and tells when it has closed.</summary>
    public class OperationWindow : WeifenLuo.WinFormsUI.Docking.DockContent
    {
        public delegate void WindowHasClosedHandler(string panelName, string panelNameParent);

        public event WindowHasClosedHandler WindowHasClosedEvent;

        public OperationWindow()
        {
            FormClosed += (sender, e) => WindowHasClosedEvent?.Invoke(Panel?.Name, Panel?.Parent?.Name);
        }

        public bool IsClosed { get; set; }

        public OperationBasePanel Panel { get; private set; }

        public bool InsertOperationPanel(OperationBasePanel panel, WeifenLuo.WinFormsUI.Docking.DockPanel dockPanel, fmInterfaceBase.Interaction.Graphics.IModelView modelView, ObjectSelection selection, bool docked)
        {
            if (panel == null)
                return false;
            Panel = panel;
            Controls.Add(panel);
            return true;
        }

        public void RefreshPanelSize()
        {
            if (Panel != null)
                ClientSize = Panel.Size;
        }

        public bool ExternalProcessCmdKey(ref System.Windows.Forms.Message msg, System.Windows.Forms.Keys keys)
        {
            return ProcessCmdKey(ref msg, keys);
        }
    }
}

namespace fmInterfaceBase.Interaction.WinForms
{
    public static class WinFormsConverters
    {
        /// <summary>A virtual key code to the WinForms key.</summary>
        public static System.Windows.Forms.Keys ConvertKeyValue(int virtualKey)
        {
            return (System.Windows.Forms.Keys)virtualKey;
        }
    }
}
