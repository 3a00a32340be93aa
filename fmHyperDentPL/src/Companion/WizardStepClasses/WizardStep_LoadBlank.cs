/*
 * Defines the singleton wizard steps of the companion workflow for loading a blank, opening a
 * blank or a project, and switching among the blank, nesting, connector, check-up and calculation
 * views. Each step is reached through its static Instance, which creates it on first use.
 * StepBegin clears HasEnded and either switches the model view or starts a command, and StepEnd
 * sets HasEnded so that a second call returns at once. The loading steps subscribe OnCommandEnded
 * to the command they start; when that command ends, or when CommandExe rejects it, its result
 * goes to StepEnd. StepEnd then either returns to check-up or welcome, or sets the shared static
 * ContentWasLoaded flag, moves to check-up and zooms the scene.
 */
using fmWPFApp;

using meltaNor.Commands;
using fmHyperDentWPF.AppLogic;
using fmInterfaceBase.Commands;
using System.Collections.Generic;
using fmWPFBase.Utilities;
using Sylenix.Dental;
using InfoBox;

namespace meltaNor.Companion
{
  /// <summary>
  /// Enthält alle Schritte für den Workflow im Companion Mode.
  /// 
  /// </summary>
  public class WizardStep_LoadBlank : WizardStep
  {
    /// <summary>
    /// Holds the one instance of this step. Only the Instance getter assigns it, and only when it
    /// is still null.
    /// </summary>
    static WizardStep_LoadBlank mInstance;

    /// <summary>
    /// 
    /// </summary>
    public override string StepID => ID;


    /// <summary>
    /// 
    /// </summary>
    public static string ID => "loadBlank";


    /// <summary>
    /// Soll die Navigation "Operations" im Companion an- oder ausgeblendet werden?
    /// </summary>
    public override bool ShowOperations => false;


    /// <summary>
    /// 
    /// </summary>
    public static new WizardStep_LoadBlank Instance
    {
      get
      {
        // Lazy creation: the first read constructs the step, and every later read returns that
        // same object. Its HasEnded state therefore carries over between uses, and StepBegin
        // resets it.
        if (mInstance == null)
        {
          mInstance = new WizardStep_LoadBlank();
        }

        return mInstance;
      }
    }


    /// <summary>
    /// Protect constructor for singleton pattern
    /// </summary>
    protected WizardStep_LoadBlank() : base()
    {


    }

    /// <summary>
    /// Refuses to load while CalculationHandler reports a running calculation or a running machine
    /// connection, or while FreeBlankSlots is zero. If CalculationHandler.Instance is null, only
    /// the slot check applies. For example, with no calculation running and FreeBlankSlots at 0,
    /// the result is false.
    /// </summary>
    public override bool CanBeExecuted
    {
      get
      {
        CalculationHandler cal = CalculationHandler.Instance;
        if (cal != null)
        {
          if (cal.IsCalculating())
          {
            return false;
          }

          if (cal.MachineConnect != null && cal.MachineConnect.IsRunning == true)
          {
            return false;
          }
        }

        if (this.FreeBlankSlots == 0)
          return false;

        return true;
      }
    }


    /// <summary>
    /// 
    /// </summary>
    public override bool StepEndOnPrevious => false;


    /// <summary>
    /// Page IDs passed to StepCmd_BlankLoad when the step begins. They are null here, and
    /// WizardStep_OpenBlank overrides them with a list of two IDs.
    /// </summary>
    protected virtual List<string> AllowedPageIDs => null;

    /// <summary>
    /// 
    /// </summary>
    public override void StepBegin()
    {
      // Resetting HasEnded lets the next StepEnd run its body again on this reused singleton.
      HasEnded = false;

      // Sollte nicht auf Nesting auftauchen, auch wenn kein ProjectOpenWorkflow ausgeführt wird
      bool hasNoTrayModels = !Globals.GetInstance().GetCommandContext().Blank_IsAtLeastOneBlankSelected();
      // isNotBlankTray is true when the current view is a NestingSceneView. The check-up view is
      // therefore chosen when no blank is selected, when the current view is of another type, or
      // when there is no current view.
      bool isNotBlankTray =
        ModelViewHandler.Instance.CurrentSceneView != null
        && ModelViewHandler.Instance.CurrentSceneView is NestingSceneView;
      if (hasNoTrayModels
        || isNotBlankTray == false)
      {
        ModelViewHandler.Instance.UseCheckUpView();
      }

      // The command takes this step's AllowedPageIDs, so the same begin logic serves both
      // WizardStep_LoadBlank and WizardStep_OpenBlank.
      var step = new StepCmd_BlankLoad()
      {
        AllowedPageIDs = this.AllowedPageIDs,
      };
      // The handler is attached before CommandExe, so an end that happens while the command
      // executes still reaches this step.
      step.CommandEnded += OnCommandEnded;
      // If the handler rejects the command, OnCommandEnded runs directly with it. StepEnd still
      // runs, and the command's LoadStep picks the branch.
      if (!CommandHandler.GetInstance().CommandExe(step))
      {
        OnCommandEnded(step);
      }
    }



    /// <summary>
    /// Detaches itself first, so the finished command no longer references this step. It then
    /// forwards the LoadStep of a StepCmd_BlankLoad; commands of any other type end here without
    /// calling StepEnd.
    /// </summary>
    void OnCommandEnded(Command which)
    {
      if (which == null)
        return;
      which.CommandEnded -= OnCommandEnded;

      var cmd = which as StepCmd_BlankLoad;
      if (cmd == null) return;
      StepEnd(cmd.LoadStep);
    }


    /// <summary>
    /// 
    /// </summary>
    /// <returns></returns>
    public override void StepEnd()
    {
      // Ending without a command result takes the None branch. Parts in the tray scene are
      // removed, and the wizard moves to check-up or to welcome.
      StepEnd(StepCmd_BlankLoad.BlankLoadStep.None);
    }

    /// <summary>
    /// The HasEnded guard limits this to one run per StepBegin. A loadStep other than None or
    /// BlankLoadComplete matches no case and only marks the step ended.
    /// </summary>
    public void StepEnd(StepCmd_BlankLoad.BlankLoadStep loadStep)
    {
      if (HasEnded)
        return;
      HasEnded = true;

      switch (loadStep)
      {
        // Only the nested parts of the tray scene's model are deleted, one by one, skipping null
        // entries. The model is null when either the handler or its TraySceneView is missing.
        case StepCmd_BlankLoad.BlankLoadStep.None:
         // do NOT delete everything, import from nesting scene may be in-use
          var bModel = ModelViewHandler.Instance != null &&
                 ModelViewHandler.Instance.TraySceneView != null
            ? ModelViewHandler.Instance.TraySceneView.Model
            : null;
          if (bModel != null)
          {
            NestedPart[] parts = bModel.GetParts();
            if (parts != null && parts.Length > 0)
            {
              foreach (var p in parts)
              {
                if (p != null)
                  bModel.DeleteNestedPart(p);
              }
            }
          }

          // ContentWasLoaded is static and shared by all steps, so content from any earlier load
          // or open sends the wizard back to check-up. With nothing loaded, it switches to the
          // check-up view and goes to the welcome step.
          if (WizardStep.ContentWasLoaded)
            WizardStepManager.Instance.SetToWizardStep(WizardStep_CheckUp.ID);
          else
          {
            ModelViewHandler.Instance.UseCheckUpView();
            WizardStepManager.Instance.SetStep_Welcome();
          }
          break;

        case StepCmd_BlankLoad.BlankLoadStep.BlankLoadComplete:
          // The cast yields null when the main window is not a meltaNorWindow, and the null checks
          // below then skip the zoom.
          meltaNorWindow hyper = Globals.GetInstance().GetMainAppWindow() as meltaNorWindow;
          // The old value is read before the flag is set, so ZoomAll runs only on the first
          // completed load. Example: the first load sees false and zooms, while a second load sees
          // true and does not.
          bool wasLoadedBefore = ContentWasLoaded;

          ContentWasLoaded = true;
          WizardStepManager.Instance.SetToWizardStep(WizardStep_CheckUp.ID);

          // Called between the switch to check-up and ZoomAll, so the zoom follows the rendering
          // of the step change.
          WindowUtil.WaitForRendering();
          if (wasLoadedBefore == false
            && hyper != null
            && hyper.ModelView != null
            && hyper.ModelView.Controller != null
            && hyper.ModelView.Controller.Scene != null)
          {
            hyper.ModelView.Controller.Scene.ZoomAll();
          }

          // Asks WPF to re-evaluate command CanExecute states for the newly loaded content. It
          // then refreshes the command info text if one is set.
          System.Windows.Input.CommandManager.InvalidateRequerySuggested();
          var command = CommandContext.CommandInfoText;
          if (command != null)
            command.Update();
          break;
      }
    } //public override void StepEnd()
  } //public class WizardStep_LoadBlank : WizardStep


  /// <summary>
  /// 
  /// </summary>
  public class WizardStep_OpenBlank : WizardStep_LoadBlank
  {
    static WizardStep_OpenBlank mInstance;

    /// <summary>
    /// 
    /// </summary>
    public override string StepID => ID;


    /// <summary>
    /// 
    /// </summary>
    public static string ID => "openBlank";


    /// <summary>
    /// 
    /// </summary>
    public static new WizardStep_OpenBlank Instance
    {
      get
      {
        if (mInstance == null)
        {
          mInstance = new WizardStep_OpenBlank();
        }

        return mInstance;
      }
    }


    /// <summary>
    /// Protect constructor for singleton pattern
    /// </summary>
    protected WizardStep_OpenBlank() : base()
    {


    }

    /// <summary>
    /// A new list holding the two page IDs is built on every read and handed to StepCmd_BlankLoad.
    /// Everything else is inherited from WizardStep_LoadBlank.
    /// </summary>
    protected override List<string> AllowedPageIDs
    {
      get
      {
        return new List<string>() {
          "projectManager",
          "baseFilePicker",
        };
      }
    }
  } //public class WizardStep_OpenBlank : WizardStep_LoadBlank


  /// <summary>
  /// 
  /// </summary>
  public class WizardStep_OpenModel : WizardStep
  {
    static WizardStep_OpenModel mInstance;

    /// <summary>
    /// 
    /// </summary>
    public override string StepID => ID;


    /// <summary>
    /// 
    /// </summary>
    public static string ID => "openModel";


    /// <summary>
    /// Soll die Navigation "Operations" im Companion an- oder ausgeblendet werden?
    /// </summary>
    public override bool ShowOperations => false;


      /// <summary>
    /// 
    /// </summary>
    public static new WizardStep_OpenModel Instance
    {
      get
      {
        if (mInstance == null)
        {
          mInstance = new WizardStep_OpenModel();
        }

        return mInstance;
      }
    }



    /// <summary>
    /// Protect constructor for singleton pattern
    /// </summary>
    WizardStep_OpenModel() : base()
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

      // Uses the same subscribe-then-execute pattern as the blank load. A rejected
      // ProjectOpenWorkflow is ended directly, so StepEnd still runs with its LoadStep.
      var openProject = new ProjectOpenWorkflow();
      openProject.CommandEnded += OnCommandEnded;
      if (!CommandHandler.GetInstance().CommandExe(openProject))
      {
        OnCommandEnded(openProject);
      }
    }


    /// <summary>
    /// 
    /// </summary>
    /// <returns></returns>
    public override void StepEnd()
    {
      StepEnd(ProjectOpenWorkflow.ProjectOpenStep.None);
    }

    /// <summary>
    /// With None, the wizard goes to welcome only if nothing has been loaded before; otherwise it
    /// changes no step, and unlike the blank load it deletes no parts. Other values besides the two
    /// cases only set HasEnded.
    /// </summary>
    public void StepEnd(ProjectOpenWorkflow.ProjectOpenStep openStep)
    {
      if (HasEnded)
        return;
      HasEnded = true;

      switch (openStep)
      {
        case ProjectOpenWorkflow.ProjectOpenStep.None:
          if (!WizardStep.ContentWasLoaded)
            WizardStepManager.Instance.SetStep_Welcome();
          break;

        case ProjectOpenWorkflow.ProjectOpenStep.ProjectOpenStepComplete:
          // Unlike the blank load, ZoomAll runs after every completed open, not only after the
          // first.
          ContentWasLoaded = true;
          WizardStepManager.Instance.SetToWizardStep(WizardStep_CheckUp.ID);

          WindowUtil.WaitForRendering();
          meltaNorWindow hyper2 = Globals.GetInstance().GetMainAppWindow() as meltaNorWindow;
          if (hyper2 != null
            && hyper2.ModelView != null
            && hyper2.ModelView.Controller != null
            && hyper2.ModelView.Controller.Scene != null)
          {
            hyper2.ModelView.Controller.Scene.ZoomAll();
          }

          System.Windows.Input.CommandManager.InvalidateRequerySuggested();
          var command = CommandContext.CommandInfoText;
          if (command != null)
            command.Update();
          break;
      }
    }

    /// <summary>
    /// Detaches from the command, then forwards the LoadStep only for a ProjectOpenWorkflow.
    /// </summary>
    void OnCommandEnded(Command which)
    {
      if (which == null)
        return;
      which.CommandEnded -= OnCommandEnded;

      var cmd = which as ProjectOpenWorkflow;
      if (cmd == null) return;
      StepEnd(cmd.LoadStep);
    }
  }


  /// <summary>
  /// 
  /// </summary>
  public class WizardStep_Blanks : WizardStep
  {
    static WizardStep_Blanks mInstance;

    /// <summary>
    /// 
    /// </summary>
    public override string StepID => ID;


    /// <summary>
    /// 
    /// </summary>
    public static string ID => "blanks";


    /// <summary>
    /// 
    /// </summary>
    public static new WizardStep_Blanks Instance
    {
      get
      {
        if (mInstance == null)
        {
          mInstance = new WizardStep_Blanks();
        }

        return mInstance;
      }
    }


    /// <summary>
    /// Protect constructor for singleton pattern
    /// </summary>
    WizardStep_Blanks() : base()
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

      fmHyperDentWPF.AppLogic.ModelViewHandler.Instance.UseBlankView();
      // CurrentSceneView is dereferenced without a null check, so UseBlankView must leave a
      // current view set. Clearing the selection starts the blank view with nothing selected.
      fmHyperDentWPF.AppLogic.ModelViewHandler.Instance.CurrentSceneView.CommandContext.Selection.Clear();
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

      // Ends all running commands once per StepBegin; repeated calls return early through
      // HasEnded.
      fmInterfaceBase.Commands.CommandHandler.GetInstance().EndAllCommands();
    }
  } //public class WizardStep_Blanks : WizardStep


  /// <summary>
  /// 
  /// </summary>
  public class WizardStep_Nesting : WizardStep
  {
    static WizardStep_Nesting mInstance;

    /// <summary>
    /// 
    /// </summary>
    public override string StepID => ID;


    /// <summary>
    /// 
    /// </summary>
    public static string ID => "nesting";


    /// <summary>
    /// 
    /// </summary>
    public static new WizardStep_Nesting Instance
    {
      get
      {
        if (mInstance == null)
        {
          mInstance = new WizardStep_Nesting();
        }

        return mInstance;
      }
    }


    /// <summary>
    /// Protect constructor for singleton pattern
    /// </summary>
    WizardStep_Nesting() : base()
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

      // The only begin action is switching to the nesting view; the selection and commands are
      // left as they are.
      fmHyperDentWPF.AppLogic.ModelViewHandler.Instance.UseNestingView();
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
  } //public class WizardStep_Nesting : WizardStep


  /// <summary>
  /// 
  /// </summary>
  public class WizardStep_Connectors : WizardStep
  {
    static WizardStep_Connectors mInstance;

    /// <summary>
    /// 
    /// </summary>
    public override string StepID => ID;


    /// <summary>
    /// 
    /// </summary>
    public static string ID => "connectors";


    /// <summary>
    /// 
    /// </summary>
    public static new WizardStep_Connectors Instance
    {
      get
      {
        if (mInstance == null)
        {
          mInstance = new WizardStep_Connectors();
        }

        return mInstance;
      }
    }


    /// <summary>
    /// Protect constructor for singleton pattern
    /// </summary>
    WizardStep_Connectors() : base()
    {


    }


    /// <summary>
    /// 
    /// </summary>
    public override bool StepEndOnPrevious => false;


    /// <summary>
    /// 
    /// </summary>
    /// <returns></returns>
    public override void StepEnd()
    {
      // This step overrides only StepEnd, so beginning it runs the base StepBegin. Ending it stops
      // all commands once.
      if (HasEnded)
        return;

      HasEnded = true;

      fmInterfaceBase.Commands.CommandHandler.GetInstance().EndAllCommands();
    }
  } //public class WizardStep_Connectors : WizardStep


  /// <summary>
  /// 
  /// </summary>
  public class WizardStep_CheckUp : WizardStep
  {
    static WizardStep_CheckUp mInstance;

    /// <summary>
    /// 
    /// </summary>
    public override string StepID => ID;


    /// <summary>
    /// 
    /// </summary>
    public static string ID => "checkup";


    /// <summary>
    /// 
    /// </summary>
    public static new WizardStep_CheckUp Instance
    {
      get
      {
        if (mInstance == null)
        {
          mInstance = new WizardStep_CheckUp();
        }

        return mInstance;
      }
    }


    /// <summary>
    /// Protect constructor for singleton pattern
    /// </summary>
    WizardStep_CheckUp() : base()
    {


    }

    /// <summary>
    /// Clears the current selection, then selects parts that have no tool paths, are not system
    /// locked and are not in progress. Because onlyOnePart is true, the break leaves only the inner
    /// loop, so at most one part per blank model is chosen. Example: with three blank models
    /// holding two, zero and one eligible parts, the count is 2. It returns 0 when the view,
    /// selection or model is null.
    /// </summary>
    int SelectPartsForCalculation()
    {
      bool onlyOnePart = true;

      var view = ModelViewHandler.Instance.CurrentSceneView;
      if (view == null)
        return 0;
      ObjectSelection sel = view.CommandContext.Selection;
      if (sel == null)
        return 0;

      // Both selection flags are saved and restored in finally. Changes stay allowed and change
      // events stay suppressed only while parts are added, including when the method returns early
      // because the model is null.
      bool oldDC = sel.DisableChanges;
      bool oldEn = sel.EnableSelectionChangedEvent;
      int count = 0;
      try
      {
        sel.DisableChanges = false;
        sel.EnableSelectionChangedEvent = false;
        sel.Clear();
        // Nur Teile wählen, die noch nicht in der Queue waren
        var model = view.CommandContext.Model;
        if (model == null)
          return 0;
        var all = new List<NestedPart>();
        uint bModelCount = model.CountBlankmodels();
        for (uint i=0; i < bModelCount; i++)
        {
          var part = model.GetBlankmodelAt(i);
          foreach (var p in part.GetParts())
          {
            if (p != null
              && p.GetToolPathsExist() == false
              && p.GetSystemLocked() == false
              && p.ProcessStatus != ProcessStatus.InProgress)
            {
              sel.Add(p);
              ++count;

              if (onlyOnePart == true)
                break;
            }
          }
        }
      }
      finally
      {
        sel.EnableSelectionChangedEvent = true;
        sel.DisableChanges = oldDC;
        sel.EnableSelectionChangedEvent = oldEn;
      }

      return count;
    } // int SelectPartsForCalculation()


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

      fmHyperDentWPF.AppLogic.ModelViewHandler.Instance.UseCheckUpView();
      // Parts NICHT anwählen -> user möchte nur prüfen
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
  } //public class WizardStep_CheckUp : WizardStep


  /// <summary>
  /// 
  /// </summary>
  public class WizardStep_Calculate : WizardStep
  {
    static WizardStep_Calculate mInstance;

    /// <summary>
    /// 
    /// </summary>
    public override string StepID => ID;


    /// <summary>
    /// 
    /// </summary>
    public static string ID => "calculate";


    /// <summary>
    /// 
    /// </summary>
    public static new WizardStep_Calculate Instance
    {
      get
      {
        if (mInstance == null)
        {
          mInstance = new WizardStep_Calculate();
        }

        return mInstance;
      }
    }


    /// <summary>
    /// Protect constructor for singleton pattern
    /// </summary>
    WizardStep_Calculate() : base()
    {


    }

    /// <summary>
    /// Uses the same selection rule as the check-up step's method: it clears the selection and
    /// picks at most one eligible part per blank model. It returns the number of parts selected, or
    /// 0 when the view, selection or model is null.
    /// </summary>
    int SelectPartsForCalculation()
    {
      bool onlyOnePart = true;

      var view = ModelViewHandler.Instance.CurrentSceneView;
      if (view == null)
        return 0;
      ObjectSelection sel = view.CommandContext.Selection;
      if (sel == null)
        return 0;

      bool oldDC = sel.DisableChanges;
      bool oldEn = sel.EnableSelectionChangedEvent;
      int count = 0;
      try
      {
        sel.DisableChanges = false;
        sel.EnableSelectionChangedEvent = false;
        sel.Clear();
        // Nur Teile wählen, die noch nicht in der Queue waren
        var model = view.CommandContext.Model;
        if (model == null)
          return 0;
        var all = new List<NestedPart>();
        uint bModelCount = model.CountBlankmodels();
        for (uint i = 0; i < bModelCount; i++)
        {
          var part = model.GetBlankmodelAt(i);
          foreach (var p in part.GetParts())
          {
            if (p != null
              && p.GetToolPathsExist() == false
              && p.GetSystemLocked() == false
              && p.ProcessStatus != ProcessStatus.InProgress)
            {
              sel.Add(p);
              ++count;

              if (onlyOnePart == true)
                break;
            }
          }
        }
      }
      finally
      {
        sel.EnableSelectionChangedEvent = true;
        sel.DisableChanges = oldDC;
        sel.EnableSelectionChangedEvent = oldEn;
      }

      return count;
    } // int SelectPartsForCalculation()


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

      // Beginning only switches to the calculation view, and no parts are selected here.
      fmHyperDentWPF.AppLogic.ModelViewHandler.Instance.UseCalculationView();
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
  } //public class WizardStep_Calculate : WizardStep
}
