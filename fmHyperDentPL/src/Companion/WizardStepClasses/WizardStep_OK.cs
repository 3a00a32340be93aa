/*
 * Defines the OK step of the companion wizard as a singleton whose begin only clears HasEnded and
 * whose end stops all running commands once. CanBeExecuted comes from the static
 * IsOkStepPermitted, which can also be queried without the instance. It refuses OK only while the
 * current wizard step is the prepare-part step and the last part in the prepare scene carries an
 * error message.
 */
using meltaNor.Companion;
using fmHyperDentWPF.AppLogic;
using fmInterfaceBase.Commands;
using Sylenix.Dental;

namespace meltaNor.Companion
{
  /// <summary>
  /// Enthält alle Schritte für den Workflow im Companion Mode.
  /// 
  /// </summary>
  public class WizardStep_OK : WizardStep
  {
    static WizardStep_OK mInstance;

    /// <summary>
    /// 
    /// </summary>
    public override string StepID => ID;


    /// <summary>
    /// 
    /// </summary>
    public static string ID => "ok";


    /// <summary>
    /// 
    /// </summary>
    public static new WizardStep_OK Instance
    {
      get
      {
        if (mInstance == null)
        {
          mInstance = new WizardStep_OK();
        }

        return mInstance;
      }
    }


    /// <summary>
    /// Protect constructor for singleton pattern
    /// </summary>
    WizardStep_OK() : base()
    {


    }

    public override bool CanBeExecuted => IsOkStepPermitted;

    /// <summary>
    /// Follows WizardStepManager, the prepare scene view, its model and its parts through null
    /// checks, and any missing link yields true. Example: if the last part has one warning and one
    /// message with Error severity, err becomes true and the result is false.
    /// </summary>
    public static bool IsOkStepPermitted
    {
      get
      {
        // 13591 Ok nur bei nicht Messagestes Preppart zulässig
        WizardStep curStep = null;
        if (meltaNor.Companion.WizardStepManager.Instance != null)
        {
          curStep = meltaNor.Companion.WizardStepManager.Instance.WizardStep_Current;
        }
        if (curStep != null && curStep is WizardStep_PreparePart)
        {
          ModelViewHandler modelViewHandler = ModelViewHandler.Instance;
          PrepareInqueueSceneView sceneView = modelViewHandler?.PreparePartSceneView;
          BlankModel model = sceneView?.Model;
          NestedPart[] parts = model?.GetParts();
          NestedPart part = null;
          if (parts != null && parts.Length > 0)
          {
            // Only the last element of the parts array is examined, and earlier parts do not
            // affect the result.
            part = parts[parts.Length - 1];
          }

          if (part != null && part.Part != null)
          {
            bool err = false;
            ObjectMessages messages = part.Part.Messages;
            if (messages != null)
            {
              foreach (ObjectMessageItem msg in messages)
              {
                if (msg != null
                  && msg.Severity == MessageSeverity.Error)
                {
                  err = true;
                  break;
                }
              }
            }
            return !err; // Ok nur wenn kein Fehler vorhanden ist
          }
        }
        return true;
      }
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
    }


    /// <summary>
    /// 
    /// </summary>
    /// <returns></returns>
    public override void StepEnd()
    {
      // Stops all commands on the first call after StepBegin only.
      if (HasEnded)
        return;

      HasEnded = true;

      fmInterfaceBase.Commands.CommandHandler.GetInstance().EndAllCommands();
    }
  } //public class WizardStep_OK : WizardStep
}
