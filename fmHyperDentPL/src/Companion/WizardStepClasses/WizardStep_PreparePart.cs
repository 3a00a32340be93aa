/*
 * Defines the prepare-part step of the companion wizard as a lazily created singleton. StepBegin
 * clears HasEnded, hides the deactivation mask of the main window when that window is a
 * meltaNorWindow, and switches to the prepare-part view. StepEnd ends all commands once. SetPart
 * adds a given part to the prepare scene's model and passes the new nested part to the prepare
 * operation control.
 */
using Sylenix.Dental;
using fmHyperDentWPF.AppLogic;
using meltaNor.Commands;
using fmInterfaceBase.Commands;
using fmWPFApp;
using fmWPFBase.Utilities;
using InfoBox;

namespace meltaNor.Companion
{
  /// <summary>
  /// Enthält alle Schritte für den Workflow im Companion Mode.
  /// 
  /// </summary>
  public class WizardStep_PreparePart : WizardStep
  {
    static WizardStep_PreparePart mInstance;

    /// <summary>
    /// 
    /// </summary>
    public override string StepID => ID;


    /// <summary>
    /// 
    /// </summary>
    public static string ID => "preparePart";


    /// <summary>
    /// 
    /// </summary>
    public static new WizardStep_PreparePart Instance
    {
      get
      {
        if (mInstance == null)
        {
          mInstance = new WizardStep_PreparePart();
        }

        return mInstance;
      }
    }


    /// <summary>
    /// Protect constructor for singleton pattern
    /// </summary>
    WizardStep_PreparePart() : base()
    {


    }


    /// <summary>
    /// 
    /// </summary>
    public override bool StepEndOnPrevious => false;


    /// <summary>
    /// 
    /// </summary>
    public override void StepBegin()
    {
      HasEnded = false;

      meltaNorWindow hyper = Globals.GetInstance().GetMainAppWindow() as meltaNorWindow;
      // The null-conditional call skips hiding the mask when the main window is not a
      // meltaNorWindow.
      hyper?.ShowDeactivationMask(false);

      fmHyperDentWPF.AppLogic.ModelViewHandler.Instance.UsePreparePartView();
    }


    /// <summary>
    /// 
    /// </summary>
    /// <returns></returns>
    public override void StepEnd()
    {
      if (HasEnded)
        return;

      HasEnded = true;

      fmInterfaceBase.Commands.CommandHandler.GetInstance().EndAllCommands();
    }


    /// <summary>
    /// Sets the part to prepare.
    /// </summary>
    /// <param name="nPart"></param>
    public void SetPart(NestedPart nPart)
    {
      // Does nothing for a null part, or when the prepare scene or its model is missing. AddPart
      // receives the inner Part rather than the NestedPart and returns the new nested part.
      if (nPart == null)
        return;

      var scene = fmHyperDentWPF.AppLogic.ModelViewHandler.Instance.PreparePartSceneView;
      if (scene != null && scene.Model != null)
      {

        NestedPart pNested = scene.Model.AddPart(nPart.Part);

        if (pNested != null)
        {
          if (scene.OperationView != null)
          {
            if (scene.OperationView is Controls.PrepareOperationControl up)
            {
              up.ViewModel.SetFixedPart(pNested);
            }
          }

          // SetFixedPart runs before this wait and HandlePartVisibility after it, so visibility is
          // handled once the added part has been rendered. Both calls are skipped when
          // OperationView is not a PrepareOperationControl.
          WindowUtil.WaitForRendering();

          if (scene.OperationView != null)
          {
            if (scene.OperationView is Controls.PrepareOperationControl up)
            {
              up.ViewModel.HandlePartVisibility();
            }
          }

          // Makes command states and the info text reflect the newly added part; both happen only
          // when AddPart returned a part.
          System.Windows.Input.CommandManager.InvalidateRequerySuggested();
          var command = CommandContext.CommandInfoText;
          if (command != null)
            command.Update();
        }
      }
    }
  } //public class WizardStep_PreparePart : WizardStep
}
