// Stand-in for the hyperDENT host framework (Sylenix libraries), not this project's code.
using System.Collections.Generic;

namespace Sylenix.Utils
{
    public class LocString
    {
        private readonly string mStringId;
        private readonly string mText;
        private readonly Dictionary<string, string> mParameters = new Dictionary<string, string>();

        public LocString(string stringId, string text)
        {
            mStringId = stringId;
            mText = text;
        }

        public static string OverlayId { get; private set; }

        public static void SetOverlayId(string overlayId)
        {
            OverlayId = overlayId;
        }

        public void InsertParameter(string name, string value)
        {
            mParameters[name] = value;
        }

        public string GetStringId()
        {
            return mStringId;
        }

        public string GetString()
        {
            string text = fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID(mStringId, mText) ?? string.Empty;
            foreach (KeyValuePair<string, string> parameter in mParameters)
                text = text.Replace("[" + parameter.Key + "]", parameter.Value);
            return text;
        }

        public override string ToString()
        {
            return GetString();
        }
    }


    /// <summary>Writes debug lines to System.Diagnostics.Trace under the logger's name.</summary>
    public class Logger
    {
        private readonly string mName;

        public Logger(string name)
        {
            mName = name;
        }

        public void Log_Debug(string message, string absFileName = null)
        {
            System.Diagnostics.Trace.WriteLine(message, mName);
        }

        public void Log_Trace(string message, string fileName, int line, string member)
        {
            System.Diagnostics.Trace.WriteLine(message + " (" + member + ")", mName);
        }
    }

    public static class SylenixLogger
    {
        public static void PrintTrace(string message)
        {
            System.Diagnostics.Trace.WriteLine(message, "Sylenix");
        }
    }

    public static class ExitCode
    {
        public static int LastErrorCode { get; set; }

        public static int EXC_OK() { return 0; }
        public static int EXC_SOFTWARE() { return 1; }
        public static int EXC_LICENSE() { return 2; }
        public static int EXC_PCONTEXT() { return 3; }
        public static int EXC_VERSION() { return 4; }
        public static int EXC_GSETTINGS() { return 5; }
        public static int EXC_CONFIGDIR() { return 6; }
    }
}

namespace Sylenix.AppBase
{
    public enum MissingDirectoryBehavior { NONE, SET_DEFAULTPATH, SET_OWNPATH, CREATE_NEW }

    public class MissingDirectoryData
    {
        public string PropName { get; set; } = string.Empty;
        public string CurrentPath { get; set; }
        public string DefaultPath { get; set; }
        public string SelectedPath { get; set; }
        public MissingDirectoryBehavior Behavior { get; set; }
    }

    public class PropertyInfo
    {
        public PropertyInfo(string name)
        {
            Label = new Sylenix.Utils.LocString(name, name);
        }

        public Sylenix.Utils.LocString Label { get; }
    }

    /// <summary>The host application: it owns the settings, read from settings.ini beside the program.</summary>
    public class Application
    {
        private readonly string mAppName;

        public Application(string appName)
        {
            mAppName = appName;
            Instance = this;
        }

        public static Application Instance { get; private set; }

        public Sylenix.Dental.AppGlobals AppSettings { get; private set; }

        public MissingDirectoryData LastMissDirectory { get; set; }

        /// <summary>Reads settings.ini, one "name=value" a line ("#" starts a comment); a whole number is kept as int, true/false as bool.</summary>
        public void LoadAppSettings()
        {
            AppSettings = new Sylenix.Dental.AppGlobals(mAppName);
            string file = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "settings.ini");
            if (!System.IO.File.Exists(file))
                return;
            foreach (string line in System.IO.File.ReadAllLines(file))
            {
                string text = line.Trim();
                if (text.Length == 0 || text.StartsWith("#"))
                    continue;
                int equals = text.IndexOf('=');
                if (equals < 0)
                    throw new System.FormatException(file + ": no '=' in \"" + text + "\"");
                string value = text.Substring(equals + 1).Trim();
                int number;
                bool flag;
                AppSettings.SetValue(text.Substring(0, equals).Trim(), int.TryParse(value, out number) ? number : bool.TryParse(value, out flag) ? (object)flag : value);
            }
        }

        /// <summary>The stand-in registers no configuration directories, so none is missing.</summary>
        public void CheckConfigDirectories()
        {
        }
    }
}

namespace Sylenix.Dental
{
    public delegate void FieldChangedHandler(object sender, string propname);

    /// <summary>A set of values by name, kept in memory.</summary>
    public class Properties
    {
        private readonly Dictionary<string, object> mValues = new Dictionary<string, object>();

        public event FieldChangedHandler FieldChanged;

        public object GetValue(string name)
        {
            object value;
            return mValues.TryGetValue(name, out value) ? value : null;
        }

        public void SetValue(string name, object value)
        {
            mValues[name] = value;
            FieldChanged?.Invoke(this, name);
        }
    }

    /// <summary>The host's settings.</summary>
    public class AppGlobals : Properties
    {
        private readonly string mAppName;

        public AppGlobals(string appName)
        {
            mAppName = appName;
        }

        public static AppGlobals Instance()
        {
            return Sylenix.AppBase.Application.Instance?.AppSettings;
        }

        public string AppName()
        {
            return mAppName;
        }

        public string AppVersion()
        {
            return typeof(AppGlobals).Assembly.GetName().Version.ToString();
        }

        public string OverlayId()
        {
            return GetValue("overlayId") as string;
        }

        public string InternalOverlayId()
        {
            return GetValue("internalOverlayId") as string;
        }

        public Sylenix.AppBase.PropertyInfo GetInfo(string name)
        {
            return new Sylenix.AppBase.PropertyInfo(name);
        }
    }

    public class hyperDENTApp : Sylenix.AppBase.Application
    {
        public hyperDENTApp(string appName) : base(appName)
        {
        }

        public bool AppSettingsLoadedFromBackup => false;

        public uint LicenseExpirationWarningPeriod { get; private set; }

        public uint MaintenanceExpirationWarningPeriod { get; private set; }

        public List<string> CommandlineParameters { get; } = new List<string>();

        public void AddCommandlineParameter(string parameter) { CommandlineParameters.Add(parameter); }

        /// <summary>The licence stand-in has no licence server: it always refuses.</summary>
        public void InitLicensing(int checkLicenseOptionsFlags, bool softwareLicensing, string defaultLicenseLocation)
        {
            Sylenix.Utils.ExitCode.LastErrorCode = Sylenix.Utils.ExitCode.EXC_LICENSE();
            throw new System.UnauthorizedAccessException("No license found");
        }

        public void InitOverlay(string overlayId) { Sylenix.Utils.LocString.SetOverlayId(overlayId); }

        public void InitClassModel() { }

        /// <summary>The stand-in installs nothing beside the program, so the installed version is this one.</summary>
        public bool CheckInstalledVersion() { return true; }

        public void SetLicenseExpirationWarningPeriod(uint days) { LicenseExpirationWarningPeriod = days; }

        public void SetMaintenanceExpirationWarningPeriod(uint days) { MaintenanceExpirationWarningPeriod = days; }

        public void Exit() { }
    }
}
