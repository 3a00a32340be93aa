// Stand-in for the WeifenLuo DockPanel Suite used by the hyperDENT host, not this project's code.
namespace WeifenLuo.WinFormsUI.Docking
{
    /// <summary>The panel that docked windows dock into.</summary>
    public class DockPanel : System.Windows.Forms.Panel
    {
    }

    /// <summary>A window that can dock; its tab shows TabText.</summary>
    public class DockContent : System.Windows.Forms.Form
    {
        public string TabText { get; set; }
    }
}
