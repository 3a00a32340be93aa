/*
 * Each test starts from a new command context whose model holds one blank with a selected part
 * named crown, and makes that context the command handler's context. The tests then check when the
 * two selection commands may run, and that running them through the handler leaves only the part's
 * info or frame selected.
 */
using dorvaVia.Commands;
using fmInterfaceBase.Commands;
using Sylenix.Dental;
using Xunit;

namespace Program.Tests.HyperDentPLAB
{
    /// <summary>hyperDENT PLAB: the commands that turn the selected parts into their part infos or sinter frames, run through the host's command handler.</summary>
    public class SelectionCommandTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own context, model and
        /// part.
        /// </summary>
        private readonly CommandContext mContext = new CommandContext { Model = new DomainModel() };
        private readonly NestedPart mPart;

        public SelectionCommandTests()
        {
            mPart = mContext.Model.AddBlankmodel().AddPart(new Part { Name = "crown" });
            // The commands run through the handler while the assertions read mContext, so the
            // handler must hold this same context.
            CommandHandler.GetInstance().Context = mContext;
            mContext.Selection.Add(mPart);
        }

        [Fact]
        public void SelectPartInfoSelectsThePartInfoInsteadOfThePart()
        {
            Assert.True(SelectPartInfo.CanBeExecuted(mContext));
            Assert.True(CommandHandler.GetInstance().CommandExe(new SelectPartInfo()));

            // Assert.Single holds only if the part itself left the selection, and the one object
            // left must be a part info tied to the same nested part.
            PartInfoEntity info = Assert.IsType<PartInfoEntity>(Assert.Single(mContext.Selection.GetObjects()));
            Assert.Same(mPart, info.NestedPart);
        }

        [Fact]
        public void SelectSinterframeNeedsAFrameAndSelectsItInsteadOfThePart()
        {
            // A newly added part has no sinter frame, so the command must report that it cannot
            // run.
            Assert.False(SelectSinterframe.CanBeExecuted(mContext));

            // Any DomainObject set as the frame is enough to make the command runnable.
            mPart.Sinterframe = new DomainObject();
            Assert.True(SelectSinterframe.CanBeExecuted(mContext));
            Assert.True(CommandHandler.GetInstance().CommandExe(new SelectSinterframe()));

            // The selected object must be the very frame instance that was set, not a copy.
            Assert.Same(mPart.Sinterframe, Assert.Single(mContext.Selection.GetObjects()));
        }
    }
}
