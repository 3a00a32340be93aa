// Stand-in for the InfoBox message box library used by the hyperDENT host, not this project's code.
// A message box shows nothing here: it writes its text to System.Diagnostics.Trace and answers with its default button.
using System;
using System.Diagnostics;

namespace InfoBox
{
    public enum InformationBoxButtons { OK, OKCancel, YesNo, YesNoCancel, AbortRetryIgnore, RetryCancel, Ok = OK }

    public enum InformationBoxIcon { None, Information, Question, Warning, Exclamation, Error, Hand, Stop, Asterisk }

    public enum InformationBoxResult { None, OK, Cancel, Yes, No, Abort, Retry, Ignore, User1, User2, User3 }

    public class InformationBoxForm
    {
        public delegate void HandleButtonDelegate(System.Windows.Forms.Form infoBoxForm, string buttonName);

        public static event HandleButtonDelegate HandleButtonEvent;
    }

    public static class CustomMessageBox
    {
        public delegate InformationBoxResult ExternalInformationBoxHandler(string message, params object[] parameters);
        public delegate InformationBoxResult ExternalInformationBoxCheckStateHandler(out System.Windows.Forms.CheckState checkBoxState, string message, params object[] parameters);

        public static event ExternalInformationBoxHandler ExternalInformationBox;
        public static event ExternalInformationBoxCheckStateHandler ExternalInformationBoxCheckState;

        public static InformationBoxResult ShowMessageBox(string text, params object[] parameters)
        {
            Trace.WriteLine(text, "InfoBox");
            foreach (object parameter in parameters ?? new object[0])
            {
                if (parameter is string[])
                    return InformationBoxResult.User1;
                if (parameter is Enum && parameter.GetType().Name.EndsWith("Buttons"))
                {
                    string buttons = parameter.ToString();
                    if (buttons.StartsWith("Yes"))
                        return InformationBoxResult.Yes;
                    if (buttons.StartsWith("Abort"))
                        return InformationBoxResult.Abort;
                    if (buttons.StartsWith("Retry"))
                        return InformationBoxResult.Retry;
                }
            }
            return InformationBoxResult.OK;
        }

        public static InformationBoxResult ShowMessageBox(out System.Windows.Forms.CheckState checkBoxState, string text, params object[] parameters)
        {
            checkBoxState = System.Windows.Forms.CheckState.Unchecked;
            return ShowMessageBox(text, parameters);
        }

        public static InformationBoxResult ShowMessageBox(string text, string caption, InformationBoxButtons buttons, InformationBoxIcon icon)
        {
            return ShowMessageBox(text, new object[] { caption, buttons, icon });
        }
    }
}
