/*
 * Hosts the welcome page of a wizard step: a WelcomeControl loaded by name from the user interface
 * builder gets the chosen activity flags and is placed in the base panel, under a caption that
 * depends on whether opening a model is offered. User action recordings of the hosted control
 * start on the first Loaded event and are released by Destroy.
 */
using Sylenix.Dental;
using Sylenix.Utils;
using meltaNor.Companion;
using fmWPFApp;
using fmHyperDentWPF.AppLogic;
using fmInterfaceBase;
using System.Windows;
using System.Windows.Controls;
using fmWPFBase.Utilities;
using fmInterfaceBase.Commands;
using fmWPFBase.Interfaces;
using fmWPFApp.UserInterface;

namespace meltaNor.Controls
{
  public partial class WelcomeStepControl : UserControl, IDestroyable
  {
    protected WelcomeControl mWelcomeControl = null;

    private WelcomeActivities mActivities;

    /// <summary>
    /// Default flags: loading a part, opening a model and closing the app are offered; help and
    /// closing the welcome page are not.
    /// </summary>
    public WelcomeStepControl()
      : this(new WelcomeActivities
    {
      LoadPart = true,
      OpenModel = true,
      ShowHelp = false,
      CloseWelcome = false,
      CloseApp = true
    })
    {
    }
    public WelcomeStepControl(WelcomeActivities activities)
    {
      mActivities = activities;

      InitializeComponent();

      InitPageContent();

      // Recordings start on the first Loaded event only, because the handler removes itself.
      this.Loaded += OnLoadedFirst;
    }

    private void OnLoadedFirst(object sender, RoutedEventArgs e)
    {
      this.Loaded -= OnLoadedFirst;

      InitUserActionRecordings();
    }

    private void InitPageContent()
    {
      var ctrl = UserInterfaceBuilder.GetInstance().LoadControl("WelcomeControl.xaml");
      // If loading fails or yields another control type, mWelcomeControl stays null, nothing is
      // shown, and the recording methods do nothing.
      if (ctrl != null)
      {
        mWelcomeControl = ctrl as WelcomeControl;
        if (mWelcomeControl != null)
        {
          mWelcomeControl.Activities = mActivities;

          LocString caption;
          if (!mActivities.OpenModel)
          {
            caption = new LocString("Renritro_Workflow_LoadPart", "Begin the workflow by loading a part.");
          }
          else
          {
            caption = new LocString("Renritro_Workflow_LoadPartOrProject", "To begin, load a part or choose an existing clamping situation.");
          }
          fmWPFBase.Converter.LanguageConverter.SetLanguageBinding(captionTextBlock, TextBlock.TextProperty, caption);

          if (basePanel != null)
            basePanel.Children.Add(mWelcomeControl);
        }
      }
    }

    private void OnWelcomePageToolbarButtonClick(string identifier)
    {
      // Unknown identifiers are ignored; "cancel" closes nothing and instead opens a model through
      // the hosted control.
      if (identifier == "info")
      {
        CommandHandler.GetInstance().CommandExe(new fmHyperDentWPF.Commands.ShowAboutInfo());
      }
      else if (identifier == "settings")
      {
        CommandHandler.GetInstance().CommandExe(new fmHyperDentWPF.Commands.SettingsDialog());
      }
      else if (identifier == "cancel")
      {
        if (mWelcomeControl != null)
        {
          mWelcomeControl.OpenModel();
        }
      }
      else if (identifier == "close")
      {
        CommandHandler.GetInstance().CommandExe(new fmHyperDentWPF.Commands.CloseApp());
      }
    }

    protected virtual void InitUserActionRecordings()
    {
      if (mWelcomeControl != null)
      {
        mWelcomeControl.InitUserActionRecordings();
      }
    }
    protected virtual void ReleaseUserActionRecordings()
    {
      if (mWelcomeControl != null)
      {
        mWelcomeControl.ReleaseUserActionRecordings();
      }
    }

    public void Destroy()
    {
      ReleaseUserActionRecordings();

      // Removing the handler covers a control destroyed before it was ever loaded, so recordings
      // are not started after release; removing a handler that is not attached does nothing.
      this.Loaded -= OnLoadedFirst;
    }
  }
}
