using System.Collections.Generic;
using System.Linq;
using dorvaVia.Controls;
using fmHyperDentWPF.AppLogic;
using fmHyperDentWPF.DataBinding;
using Sylenix.Dental;
using Xunit;

namespace Program.Tests.HyperDentPLAB
{
    /// <summary>hyperDENT PLAB: the blank panel lists the parts of the tray that no blank holds yet, and keeps its selection and the tray's in step.</summary>
    public class PartBlankOperationViewModelTests
    {
        [Fact]
        public void TheTrayPartsAreListedAndTheirSelectionFollowsBothWays()
        {
            // The view is a process-wide instance, so every part added here is deleted at the end
            // to leave the tray as other tests expect.
            BlankSceneView view = ModelViewHandler.Instance.BlankSceneView;
            NestedPart first = view.ModelTray.AddPart(new Part { Name = "first" });
            PartBlankOperationViewModel panel = new PartBlankOperationViewModel();

            // This part is added after the panel exists, so the list has to pick up later tray
            // changes, not only those present at construction.
            NestedPart second = view.ModelTray.AddPart(new Part { Name = "second" });
            Assert.Equal(new[] { first, second }, panel.NotAssignedCollection.Select(i => i.Part));

            view.ObjectSelectionTray.Add(second);
            // A selection made in the tray shows up in the panel.
            Assert.Same(second, Assert.Single(panel.NotAssignedSelectedItems).Part);

            // The panel's selection replaces the tray's, so only the first part stays selected.
            panel.SynchronizeObjectSelectionTray(new List<PartBlankItem> { panel.NotAssignedCollection[0] });
            Assert.Equal(new object[] { first }, view.ObjectSelectionTray.GetObjects());

            // an empty blank's row is passed over, and the selection reports its changes again
            panel.SynchronizeObjectSelectionTray(new List<PartBlankItem> { new PartBlankItem(view.ModelTray, 0), panel.NotAssignedCollection[1] });
            Assert.Equal(new object[] { second }, view.ObjectSelectionTray.GetObjects());
            Assert.True(view.ObjectSelectionTray.EnableSelectionChangedEvent);

            // The panel is closed and the parts are deleted so the shared tray is emptied for the
            // next test.
            panel.OnClosing();
            view.ModelTray.DeleteNestedPart(first);
            view.ModelTray.DeleteNestedPart(second);
        }
    }
}
