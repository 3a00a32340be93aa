// Stand-in for the CustomOpenFileDialog library used by the hyperDENT host, not this project's code.
namespace CustomControls.Controls
{
    public enum AddonWindowLocation { Right, Bottom }
}

namespace CustomControls.OS
{
    public enum FolderViewMode { Default, Icon, SmallIcon, List, Details, Thumbnails }
}
