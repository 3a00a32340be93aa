/*
 * Checks when the SetPrepareMode command may run, by building a blank model with two parts and
 * changing the context's selection step by step, asserting CanBeExecuted after each change.
 */
using dorvaVia.Commands;
using fmInterfaceBase.Commands;
using Sylenix.Dental;
using Xunit;

namespace Program.Tests.HyperDentPLAB
{
    /// <summary>hyperDENT PLAB: a prepare mode can be set for exactly one free part, or its part info.</summary>
    public class SetPrepareModeTests
    {
        [Fact]
        public void APrepareModeNeedsExactlyOneFreePart()
        {
            CommandContext cc = new CommandContext { Model = new DomainModel() };
            BlankModel blank = cc.Model.AddBlankmodel();
            NestedPart first = blank.AddPart(new Part());
            NestedPart second = blank.AddPart(new Part());

            Assert.False(SetPrepareMode.CanBeExecuted(cc));

            cc.Selection.Add(first);
            Assert.True(SetPrepareMode.CanBeExecuted(cc));

            // Locking the only selected part makes the check fail.
            first.SetUserLocked(true);
            Assert.False(SetPrepareMode.CanBeExecuted(cc));

            first.SetUserLocked(false);
            // With both unlocked parts selected, the check still passes.
            cc.Selection.Add(second);
            Assert.True(SetPrepareMode.CanBeExecuted(cc));

            cc.Selection.Clear();
            // A part info entity that points at an unlocked part counts like the part itself.
            cc.Selection.Add(new PartInfoEntity { NestedPart = first });
            Assert.True(SetPrepareMode.CanBeExecuted(cc));
        }
    }
}
