using fmInterfaceBase.Commands;

namespace meltaNor.Companion
{
  /// <summary>
  /// Enthält alle Schritte für den Workflow im Companion Mode.
  /// 
  /// </summary>
  public class WizardStep_Cancel : WizardStep
  {
    static WizardStep_Cancel mInstance;

    /// <summary>
    /// 
    /// </summary>
    public override string StepID => ID;


    /// <summary>
    /// 
    /// </summary>
    public static string ID => "cancel";


    /// <summary>
    /// 
    /// </summary>
    public static new WizardStep_Cancel Instance
    {
      get
      {
        if (mInstance == null)
        {
          mInstance = new WizardStep_Cancel();
        }

        return mInstance;
      }
    }


    /// <summary>
    /// Protect constructor for singleton pattern
    /// </summary>
    WizardStep_Cancel() : base()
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
      // The single shared instance is reused, so clearing the flag lets the next StepEnd end all
      // commands again.
      HasEnded = false;
    }


    /// <summary>
    /// 
    /// </summary>
    /// <returns></returns>
    public override void StepEnd()
    {
      // Repeated StepEnd calls return here, so EndAllCommands runs only once until StepBegin
      // clears HasEnded again.
      if (HasEnded)
        return;

      HasEnded = true;

      fmInterfaceBase.Commands.CommandHandler.GetInstance().EndAllCommands();
    }
  } //public class WizardStep_Cancel : WizardStep
}
