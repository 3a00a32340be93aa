using Sylenix.Dental;
using fmHyperDentWPF.AppLogic;
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;

namespace dorvaVia.Controls
{
	/// <summary>
	/// Implement a viewmodel for the Environment...
	/// </summary>
	public class EnvironmentViewModel : System.ComponentModel.INotifyPropertyChanged
	{
		public const string ID = "EnvironmentInfo";

		#region ctor

		/// <summary> standard ctor. we need it for xaml...
		/// </summary>
		public EnvironmentViewModel()
		{
			// always create commands...
			CopyBlankPathCommand = new fmWPFBase.Commands.RelayCommand(new System.Action(Execute_CopyBlankPath));
			// Commands are built in the constructor, so bindings have them even before Initialize
			// runs.
			OpenBlankPathCommand = new fmWPFBase.Commands.RelayCommand(new System.Action(Execute_OpenBlankPath));
		}
		//- 

		#endregion ctor

		#region public - API

		/// <summary> the plugin host has loaded the plugin and initializes it
		/// </summary>
		public void Initialize()
		{
			// global events from the appframework...
			var modelViewHandler = ModelViewHandler.Instance as ModelViewHandler;
			// Every handler added here is removed in OnClosing. Calling Initialize twice without
			// OnClosing subscribes each handler twice.
			if (null != modelViewHandler)
			{
				modelViewHandler.ModelViewChangedEvent += OnModelViewChanged;
			}

			// get the current model...
			var currentSceneView = modelViewHandler?.CheckUpSceneView;
			// Model stays null unless the checked-up scene view is a NestingSceneView, and then no
			// model events are received.
			Model = (currentSceneView as NestingSceneView)?.Model;
			// OnClosing unsubscribes from the instance stored here, so Model must not be
			// reassigned while subscribed.
			if (null != Model)
			{
				// listen to field changes...
				Model.ObjectAdded += OnObjectAdded;
				Model.ObjectRemoved += OnObjectRemoved;
				Model.FieldChanged += OnFieldChanged;
			}

			// special settings
			Selection = currentSceneView?.ObjectSelection;
			// Selection is read from the scene view even when Model is null.
			if (null != Selection )
			{
				Selection.Changed += OnSelectionChanged;
			}

			// listen to app setting changes
			ListenToAppGlobals();
		}

		/// <summary> the main window is visible (or at least the rendering is visible) and the user can see this plugin
		/// </summary>
		public void OnLoaded()
		{			
			// nothing to do...
		}

		/// <summary> shutdown of the plugin. release all resources...
		/// </summary>
		public void OnClosing()
		{
			// release all resources...
			if (null != Model)
			{
				// clear all event handlers and data
				Model.ObjectAdded -= OnObjectAdded;
				Model.ObjectRemoved -= OnObjectRemoved;
				Model.FieldChanged -= OnFieldChanged;
			}

			// clear event handlers
			if (null != Selection)
			{
				Selection.Changed -= OnSelectionChanged;
			}

			var modelViewHandler = ModelViewHandler.Instance as ModelViewHandler;
			if (null != modelViewHandler)
			{
				modelViewHandler.ModelViewChangedEvent -= OnModelViewChanged;
			}

			// clear appsetting handlers
			DetachFromAppGlobals();

			// release memory
			Model = null;
			// With both cleared, a repeated OnClosing skips the model and selection
			// unsubscription.
			Selection = null;
		}
		//-

		/// <summary> the current model...
		/// </summary>
		public Sylenix.Dental.DomainModel Model { get; private set; }

		/// <summary> the current selection...
		/// </summary>
		public Sylenix.Dental.ObjectSelection Selection { get; private set; } = null;

		#endregion public - API

		#region privates...

		/// <summary>
		/// Adding a blank model, blank or fixture can change every blank-derived value, so all of
		/// them are raised again.
		/// </summary>
		private void OnObjectAdded(object sender, object obj)
		{
			// refresh bindings
			if (obj is BlankModel)
			{
				NotifyPropertyChanged(nameof(MachineToolName));
				NotifyPropertyChanged(nameof(FixtureName));
				NotifyPropertyChanged(nameof(BlankName));
				NotifyPropertyChanged(nameof(BlankPath));
				NotifyPropertyChanged(nameof(HasBlank));
				NotifyPropertyChanged(nameof(BlankType));
				NotifyPropertyChanged(nameof(ExternalID));
				NotifyPropertyChanged(nameof(Charge));
				NotifyPropertyChanged(nameof(BlankMaterial));
				NotifyPropertyChanged(nameof(BlankHeight));
			}

			// refresh bindings
			if (obj is Sylenix.Dental.Blank)
			{
				NotifyPropertyChanged(nameof(MachineToolName));
				NotifyPropertyChanged(nameof(FixtureName));
				NotifyPropertyChanged(nameof(BlankName));
				NotifyPropertyChanged(nameof(BlankPath));
				NotifyPropertyChanged(nameof(HasBlank));
				NotifyPropertyChanged(nameof(BlankType));
				NotifyPropertyChanged(nameof(ExternalID));
				NotifyPropertyChanged(nameof(Charge));
				NotifyPropertyChanged(nameof(BlankMaterial));
				NotifyPropertyChanged(nameof(BlankHeight));
			}

			// refresh bindings
			if (obj is Sylenix.Dental.Fixture)
			{
				NotifyPropertyChanged(nameof(MachineToolName));
				NotifyPropertyChanged(nameof(FixtureName));
				NotifyPropertyChanged(nameof(BlankName));
				NotifyPropertyChanged(nameof(BlankPath));
				NotifyPropertyChanged(nameof(HasBlank));
				NotifyPropertyChanged(nameof(BlankType));
				NotifyPropertyChanged(nameof(ExternalID));
				NotifyPropertyChanged(nameof(Charge));
				NotifyPropertyChanged(nameof(BlankMaterial));
				NotifyPropertyChanged(nameof(BlankHeight));
				NotifyPropertyChanged(nameof(SlotPos));

				// The cache must be cleared before IsMultiFixture is raised, so the binding
				// rereads the slot count for the new fixture instead of the cached value.
				ReleaseIsMultiFixture();
				NotifyPropertyChanged(nameof(IsMultiFixture));
			}
		}

		/// <summary>
		/// Mirrors OnObjectAdded, because a removal invalidates the same values.
		/// </summary>
		private void OnObjectRemoved(object sender, object obj)
		{
			// refresh bindings
			if (obj is BlankModel)
			{
				NotifyPropertyChanged(nameof(MachineToolName));
				NotifyPropertyChanged(nameof(FixtureName));
				NotifyPropertyChanged(nameof(BlankName));
				NotifyPropertyChanged(nameof(BlankPath));
				NotifyPropertyChanged(nameof(HasBlank));
				NotifyPropertyChanged(nameof(BlankType));
				NotifyPropertyChanged(nameof(ExternalID));
				NotifyPropertyChanged(nameof(Charge));
				NotifyPropertyChanged(nameof(BlankMaterial));
				NotifyPropertyChanged(nameof(BlankHeight));
			}

			// refresh bindings
			if (obj is Sylenix.Dental.Blank)
			{
				NotifyPropertyChanged(nameof(MachineToolName));
				NotifyPropertyChanged(nameof(FixtureName));
				NotifyPropertyChanged(nameof(BlankName));
				NotifyPropertyChanged(nameof(BlankPath));
				NotifyPropertyChanged(nameof(HasBlank));
				NotifyPropertyChanged(nameof(BlankType));
				NotifyPropertyChanged(nameof(ExternalID));
				NotifyPropertyChanged(nameof(Charge));
				NotifyPropertyChanged(nameof(BlankMaterial));
				NotifyPropertyChanged(nameof(BlankHeight));
			}

			// refresh bindings
			if (obj is Sylenix.Dental.Fixture)
			{
				NotifyPropertyChanged(nameof(MachineToolName));
				NotifyPropertyChanged(nameof(FixtureName));
				NotifyPropertyChanged(nameof(BlankName));
				NotifyPropertyChanged(nameof(BlankPath));
				NotifyPropertyChanged(nameof(HasBlank));
				NotifyPropertyChanged(nameof(BlankType));
				NotifyPropertyChanged(nameof(ExternalID));
				NotifyPropertyChanged(nameof(Charge));
				NotifyPropertyChanged(nameof(BlankMaterial));
				NotifyPropertyChanged(nameof(BlankHeight));
				NotifyPropertyChanged(nameof(SlotPos));

				// Same order as on add: clear the cache first, then raise.
				ReleaseIsMultiFixture();
				NotifyPropertyChanged(nameof(IsMultiFixture));
			}
		}

		/// <summary>
		/// Field names are matched case-sensitively in lowercase, and any other field is ignored.
		/// </summary>
		private void OnFieldChanged(object value, string fieldName)
		{
			// refresh bindings
			if (fieldName == "machinetool"
				|| fieldName == "fixtureslot"
				|| fieldName == "fixtureinstance")
			{
				NotifyPropertyChanged(nameof(MachineToolName));
				NotifyPropertyChanged(nameof(FixtureName));
			}

			// update path and has blank (for fixtures)
			if (fieldName == "modified" )
			{
				NotifyPropertyChanged(nameof(BlankPath));
				NotifyPropertyChanged(nameof(HasBlank));
			}
		}

		/// <summary>
		/// IsEnvironmentUsed is true only when the new scene view has a model, and a null sceneView
		/// yields false. MachineToolName and FixtureName are not raised because they read Model,
		/// which this handler does not replace.
		/// </summary>
		private void OnModelViewChanged(SceneView sceneView, bool isFirstUse)
		{
			// is environment used...
			IsEnvironmentUsed = (null != sceneView?.ModelView?.Model);

			NotifyPropertyChanged(nameof(BlankName));
			NotifyPropertyChanged(nameof(BlankType));
			NotifyPropertyChanged(nameof(BlankPath));
			NotifyPropertyChanged(nameof(HasBlank));
			NotifyPropertyChanged(nameof(ExternalID));
			NotifyPropertyChanged(nameof(Charge));
			NotifyPropertyChanged(nameof(BlankMaterial));
			NotifyPropertyChanged(nameof(BlankHeight));
			NotifyPropertyChanged(nameof(SlotPos));
		}

		/// <summary>
		/// The shown blank follows the selected slot only on multi-slot fixtures, so selection
		/// changes elsewhere are ignored. IsMultiFixture stays cached until a fixture is added or
		/// removed.
		/// </summary>
		private void OnSelectionChanged(object pSender)
		{
			// not used?
			if (!IsMultiFixture)
				return;

			// selection of a fixture slot changed
			NotifyPropertyChanged(nameof(BlankName));
			NotifyPropertyChanged(nameof(BlankType));
			NotifyPropertyChanged(nameof(BlankPath));
			NotifyPropertyChanged(nameof(HasBlank));
			NotifyPropertyChanged(nameof(ExternalID));
			NotifyPropertyChanged(nameof(Charge));
			NotifyPropertyChanged(nameof(BlankMaterial));
			NotifyPropertyChanged(nameof(BlankHeight));
			NotifyPropertyChanged(nameof(SlotPos));
		}

		/// <summary>
		/// For binding
		/// </summary>
		public string MachineToolName
		{
			get 
			{
				// A local copy makes the null check and the use see the same reference.
				var model = Model;
				if (null != model)
				{
					var machineTool = model.GetMachinetool();
					if (null != machineTool)
					{
						return machineTool.Name;
					}
				}

				// All display getters fall back to the translated "General_Filter_None" text,
				// default "-", when any link in the chain is missing.
				return fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");
			}
		}
		//-

		/// <summary>
		/// For binding
		/// </summary>
		public string FixtureName
		{
			get 
			{
				var model = Model;
				if (null != model)
				{
					var fixture = model.GetFixture();
					if (null != fixture)
					{
						// Example: name "F1" with InstanceId "2" gives "F1 (2)". Without an
						// instance id the result is just "F1".
						StringBuilder sb = new StringBuilder();
						sb.Append(fixture.Name);

						// check instance
						if (!string.IsNullOrEmpty(fixture.InstanceId))
						{
							sb.Append(" (");
							sb.Append(fixture.InstanceId);
							sb.Append(")");
						}

						return sb.ToString();
					}
				}

				return fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");
			}
		}
		//-

		/// <summary>
		/// For binding...
		/// </summary>
		public string BlankName
		{
			get
			{
				// get the current model...
				var appGlobals = Globals.GetInstance() as fmWPFApp.Globals;
				var commandContext = appGlobals?.GetCommandContext();
				var blankModel = commandContext?.GetBlankModelFromContext(true);
				var blank = blankModel?.GetBlank();
				if (null != blank)
				{
					return blank.DisplayName;
				}

				return fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");
			}
		}
		//-

		/// <summary>
		/// For binding...
		/// </summary>
		public string BlankPath
		{
			get
			{
				// get the current model...
				var appGlobals = Globals.GetInstance() as fmWPFApp.Globals;
				var commandContext = appGlobals?.GetCommandContext();
				var blankModel = commandContext?.GetBlankModelFromContext(true);
				if (blankModel != null)
				{
					string path = null;
					var dbEntry = commandContext?.Model?.GetModelDatabase(blankModel);
					if (dbEntry != null)
					{
						path = dbEntry?.Filename;
					}

					// An empty filename falls back to the placeholder, the same as a missing
					// database entry.
					if (!string.IsNullOrEmpty(path))
					{
						return path;
					}
				}

				return fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");
			}
		}
		//-

		/// <summary>
		/// For binding...
		/// </summary>
		public bool HasBlank
		{
			get
			{
				// get the current model...
				var appGlobals = Globals.GetInstance() as fmWPFApp.Globals;
				var commandContext = appGlobals?.GetCommandContext();
				var blankModel = commandContext?.GetBlankModelFromContext(true);
				var mdbEntry = blankModel != null ? commandContext?.Model?.GetModelDatabase(blankModel) : null;
				// This uses the same lookup as BlankPath, so it is true just when BlankPath would
				// return a filename rather than the placeholder.
				return (!string.IsNullOrEmpty(mdbEntry?.Filename));
			}
		}
		//-

		/// <summary>
		/// For binding...
		/// </summary>
		public string BlankType
		{
			get
			{
				// get the current model...
				var appGlobals = Globals.GetInstance() as fmWPFApp.Globals;
				var commandContext = appGlobals?.GetCommandContext();
				var blankModel = commandContext?.GetBlankModelFromContext(true);
				var blankType = blankModel?.GetBlank()?.Type;

				if (null != blankType)
				{
					return blankType.DisplayName;
				}

				return fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");
			}
		}
		//-

		/// <summary>
		/// For binding...
		/// </summary>
		public string BlankMaterial
		{
			get
			{
				// get the current model...
				var appGlobals = Globals.GetInstance() as fmWPFApp.Globals;
				var commandContext = appGlobals?.GetCommandContext();
				var blankModel = commandContext?.GetBlankModelFromContext(true);
				var blank = blankModel?.GetBlank();

				if (null != blank)
				{
					// Scale codes are appended only when the material requires scaling. Otherwise
					// only the material name is shown.
					if (null != blank.Mat && blank.Mat.ScalingRequired)
					{
						StringBuilder sb = new StringBuilder();
						sb.Append(blank.MaterialName);
						sb.Append(" (");

						// scaling factors -> scale code...
						var scaleCodeX = Sylenix.Dental.ScaleCodeManager.ScaleFactorToScaleCode(blank.ScalingX);
						var scaleCodeY = Sylenix.Dental.ScaleCodeManager.ScaleFactorToScaleCode(blank.ScalingY);
						var scaleCodeZ = Sylenix.Dental.ScaleCodeManager.ScaleFactorToScaleCode(blank.ScalingZ);
						
						var x = fmWPFBase.Utilities.MultiLanguageUtil.FormatDecimalNumber(scaleCodeX, Sylenix.Dental.ScaleCodeManager.ScaleCodeDecimalPlaces());
						var y = fmWPFBase.Utilities.MultiLanguageUtil.FormatDecimalNumber(scaleCodeY, Sylenix.Dental.ScaleCodeManager.ScaleCodeDecimalPlaces());
						var z = fmWPFBase.Utilities.MultiLanguageUtil.FormatDecimalNumber(scaleCodeZ, Sylenix.Dental.ScaleCodeManager.ScaleCodeDecimalPlaces());

						// Only X and Z are compared. Equal values give a single code, e.g. "M
						// (c)"; differing values give "M (x=a, y=b, z=c)".
						if (blank.ScalingX != blank.ScalingZ)
						{
							sb.Append("x=" + x + ", y=" + y + ", z=" + z);
						}
						else
						{
							sb.Append(x);
						}

						sb.Append(")");

						return sb.ToString();
					}

					return blank.MaterialName;
				}

				return fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");
			}
		}
		//-

		/// <summary>
		/// For binding...
		/// </summary>
		public string BlankHeight
		{
			get
			{
				// get the current model...
				var appGlobals = Globals.GetInstance() as fmWPFApp.Globals;
				var commandContext = appGlobals?.GetCommandContext();
				var blankModel = commandContext?.GetBlankModelFromContext(true);
				var blankType = blankModel?.GetBlank()?.Type;

				if (null != blankType )
				{
					var blankGeom = blankType.Geom;
					if (null != blankGeom)
					{
						// The height uses the app-wide decimal digit count followed by the
						// translated millimetre unit.
						return fmWPFBase.Utilities.MultiLanguageUtil.FormatDecimalNumber(blankGeom.Height, fmHyperDent.Globals.NrDecimalDigits()) 
							+ " " + fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Math_Millimeter_Short", "mm");
					}
				}

				return fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");
			}
		}
		//-

		/// <summary>
		/// For binding...
		/// </summary>
		public string SlotPos
		{
			get
			{
				// get the current model...
				var appGlobals = Globals.GetInstance() as fmWPFApp.Globals;
				var commandContext = appGlobals?.GetCommandContext();
				var fixture = commandContext?.Fixture_Selected();
				var fixtureType = fixture?.Type;
				// The slot index comes from the blank model, while slot names come from the
				// selected fixture's type.
				var slotIndex = commandContext?.GetBlankModelFromContext(true)?.FixtureSlotIdx;
				if (slotIndex != null)
				{
					var slotInfo = fixtureType?.GetFixtureSlotInfo((uint)slotIndex);
					if (null != slotInfo)
					{
						return slotInfo.Name;
					}
				}

				return fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");
			}
		}
		//-

		/// <summary> is it a fixture with multiple slots..
		/// </summary>
		public bool IsMultiFixture
		{
			// A null cache means not yet read. A missing globals object or context counts as not
			// multi-slot and is cached as false.
			get
			{
				// allready in cache?
				if (null == this.mIsMultiFixture)
				{
					// just get it...
					this.mIsMultiFixture = (Globals.GetInstance() as fmWPFApp.Globals)?.GetCommandContext()?.Fixture_IsMultiSlot() ?? false;
				}

				return this.mIsMultiFixture.Value;
			}
		}
		/// <summary>
		/// Cleared only by ReleaseIsMultiFixture, when a fixture is added or removed.
		/// </summary>
		private bool? mIsMultiFixture = null;
		/// <summary>
		/// release cache for it...
		/// </summary>
		private void ReleaseIsMultiFixture()
		{
			this.mIsMultiFixture = null;
		}
		//-

		/// <summary> is the environment used? :-)
		/// </summary>
		public bool IsEnvironmentUsed
		{
			get { return this.mIsEnvironmentUsed; }
			set
			{
				if (this.mIsEnvironmentUsed != value )
				{
					// store state...
					this.mIsEnvironmentUsed = value;

					// raise change for plugin
					NotifyPropertyChanged(nameof(IsEnvironmentUsed));
				}
			}
		}
		private bool mIsEnvironmentUsed = false;
		//-

		/// <summary> is the machining info mode set to "select machining"...
		/// </summary>
		public bool UseSelectMachining
		{
			get
			{
				// cached
				if (null == this.mUseSelectMachining)
				{
					// A stored value of 1 means select machining, and a missing setting counts as
					// 0. The cast requires a boxed int.
					var appGlobals = Sylenix.AppBase.Application.Instance?.AppSettings;
					var setting = appGlobals?.GetValue("environmentMachiningInfoMode");

					int val = (null != setting) ? (int)setting : 0;
					// The first read also sets IsExpanded and can raise its change from inside
					// this getter. Later reads leave whatever the user toggled.
					this.mUseSelectMachining = (val == 1);

					// change expanded accordingly per default...
					IsExpanded = this.mUseSelectMachining.Value;
				}

				return this.mUseSelectMachining.Value;
			}
		}
		private bool? mUseSelectMachining = null;
		//-

		/// <summary> is the expander opened or closed...
		/// </summary>
		public bool IsExpanded
		{
			get { return this.mIsExpanded; }
			set 
			{
				if (this.mIsExpanded != value )
				{
					// store state...
					this.mIsExpanded = value;

					// raise change for plugin
					NotifyPropertyChanged(nameof(IsExpanded));
				}
			}
		}
		/// <summary>
		/// Starts collapsed until UseSelectMachining is first read.
		/// </summary>
		private bool mIsExpanded = false;
		//-

		/// <summary> shows the external blank id
		/// </summary>
		public string ExternalID
		{
			get
			{
				// A hidden input yields an empty string, which differs from the placeholder shown
				// when the id is enabled but empty.
				if (!ShowExternalIDInput)
				{
					return string.Empty;
				}

				// get the current model...
				var appGlobals = Globals.GetInstance() as fmWPFApp.Globals;
				var commandContext = appGlobals?.GetCommandContext();
				var blankModel = commandContext?.GetBlankModelFromContext(true);
				var externalID = blankModel?.GetBlank()?.ExternalID;
				if (string.IsNullOrEmpty(externalID))
				{
					return fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");
				}

				// leave rest...
				return externalID;
			}
		}

		/// <summary> show the external blank id
		/// </summary>
		public bool ShowExternalIDInput
		{
			get
			{
				// refresh public...
				if (null == this.mShowExternalIDInput)
				{
					var appGlobals = Sylenix.AppBase.Application.Instance?.AppSettings ;
					var showID = appGlobals?.GetValue("savedBlanks_BlankIDParams_ExtID");
					// A missing setting means shown, and a stored value must be a boxed bool.
					// OnGlobalsFieldChanged clears this cache when the setting changes.
					mShowExternalIDInput = (null != showID) ? (bool)showID : true;
				}

				return (this.mShowExternalIDInput != null) ? this.mShowExternalIDInput.Value : true;
			}
		}
		private bool? mShowExternalIDInput = null;
		//-

		/// <summary> shows the charge of the blank
		/// </summary>
		public string Charge
		{
			get
			{
				// Same rule as ExternalID: empty when hidden, placeholder when the charge is
				// empty.
				if (!ShowChargeInput)
				{
					return string.Empty;
				}

				// get the current model...
				var appGlobals = Globals.GetInstance() as fmWPFApp.Globals;
				var commandContext = appGlobals?.GetCommandContext();
				var blankModel = commandContext?.GetBlankModelFromContext(true);
				var charge = blankModel?.GetBlank()?.Charge;
				if (string.IsNullOrEmpty(charge))
				{
					return fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");
				}

				// leave rest...
				return charge;
			}
		}

		/// <summary> show the charge together with the external blank id
		/// </summary>
		public bool ShowChargeInputWithExtID
		{
			get
			{
				// The two variants are mutually exclusive, and both are false when the charge is
				// hidden.
				return (ShowChargeInput && ShowExternalIDInput);
			}
		}
		//-

		/// <summary> show the charge without the external blank id
		/// </summary>
		public bool ShowChargeInputWithoutExtID
		{
			get
			{
				return (ShowChargeInput && !ShowExternalIDInput);
			}
		}
		//-

		/// <summary> show the charge of the blank
		/// </summary>
		public bool ShowChargeInput
		{
			get
			{
				// refresh public...
				if (null == this.mShowChargeInput)
				{
					var appGlobals = Sylenix.AppBase.Application.Instance?.AppSettings;
					var showID = appGlobals?.GetValue("savedBlanks_BlankIDParams_Charge");
					// Defaults to shown. OnGlobalsFieldChanged clears this cache.
					mShowChargeInput = (null != showID) ? (bool)showID : true;
				}

				return (this.mShowChargeInput != null) ? this.mShowChargeInput.Value : true;
			}
		}
		private bool? mShowChargeInput = null;
		//-

		// for app setting listener

		#region AppSettings Listener

		/// <summary>register us for app settings changes to refresh statistic...
		/// </summary>
		public void ListenToAppGlobals()
		{
			// Without app settings no listener is attached, and the show flags are never refreshed
			// after their first read.
			var appSettings = Sylenix.AppBase.Application.Instance?.AppSettings;
			if (null == appSettings)
				return;

			// app setting listener...
			appSettings.FieldChanged += OnGlobalsFieldChanged;
		}
		//-

		/// <summary>detach us from app settings changes...
		/// </summary>
		public void DetachFromAppGlobals()
		{
			// app setting listener...
			var appSettings = Sylenix.AppBase.Application.Instance?.AppSettings;
			if (null == appSettings)
				return;

			appSettings.FieldChanged -= OnGlobalsFieldChanged;
		}
		//-

		/// <summary> something was changed... try to update the environment...
		/// </summary>
		private void OnGlobalsFieldChanged(object sender, string name)
		{
			// do it in a try block... don't know what happens in red...
			try
			{
				// Only AppGlobals senders count. The name and both keys are lowered before
				// comparing, so matching ignores case, and a null name becomes empty and matches
				// nothing.
				if (!(sender is Sylenix.Dental.AppGlobals))
					return;

				// get lowercase fieldname
				name = (!string.IsNullOrEmpty(name)) ? name.ToLower() : string.Empty;

				// external id in blankname?
				if (name == "savedBlanks_BlankIDParams_ExtID".ToLower())
				{
					// refresh the flag
					mShowExternalIDInput = null;

					// refresh UI...
					NotifyPropertyChanged(nameof(ShowExternalIDInput));
					// These are raised after the cache reset, so their getters reread the setting.
					NotifyPropertyChanged(nameof(ExternalID));
					NotifyPropertyChanged(nameof(ShowChargeInputWithoutExtID));
					NotifyPropertyChanged(nameof(ShowChargeInputWithExtID));
				}

				// charge in blankname?
				else if (name == "savedBlanks_BlankIDParams_Charge".ToLower())
				{
					// refresh the flag
					mShowChargeInput = null;

					// refresh UI...
					NotifyPropertyChanged(nameof(ShowChargeInput));
					NotifyPropertyChanged(nameof(Charge));
					NotifyPropertyChanged(nameof(ShowChargeInputWithoutExtID));
					NotifyPropertyChanged(nameof(ShowChargeInputWithExtID));
				}

			}
			catch (Exception ex)
			{
				// error caching..
				Sylenix.Utils.LocString locString = new Sylenix.Utils.LocString("Msg_Title_Error", "Error");
				// Exceptions are shown to the user instead of propagating back into the settings
				// change that raised the event.
				InfoBox.CustomMessageBox.ShowMessageBox(ex.Message, locString.GetString(), InfoBox.InformationBoxButtons.Ok, InfoBox.InformationBoxIcon.Error);
			}
		}
		//-

		#endregion AppSettings Listener

		#region Commands

		/// <summary> command for the label...
		/// </summary>
		public fmWPFBase.Commands.RelayCommand CopyBlankPathCommand { get; set; }

		/// <summary> button clicked somewhere...
		/// </summary>
		public void Execute_CopyBlankPath()
		{
			// get path an copy to clipboard..
			string path = BlankPath;
			// HasBlank keeps the placeholder text from being copied to the clipboard.
			if (HasBlank)
			{
				// copy
				System.Windows.Clipboard.SetText(path);
			}
		}

		/// <summary> command for the label...
		/// </summary>
		public fmWPFBase.Commands.RelayCommand OpenBlankPathCommand { get; set; }

		/// <summary> button clicked somewhere...
		/// </summary>
		public void Execute_OpenBlankPath()
		{
			// get path and show it in the explorer..
			string path = BlankPath;
			if (HasBlank)
			{
				try
				{
					// try it this way...
					string args = "/select, \"" + path + "\"";
					// /select opens Explorer with the file highlighted, and the quotes keep paths
					// with spaces intact. Failures to start are ignored.
					System.Diagnostics.Process.Start("explorer.exe", args);
				}
				catch (Exception)
				{
				}
			}
		}

		#endregion Commands

		#endregion privates...

		/// <summary>
		/// Notifies the property changed.
		/// </summary>
		/// <param name="propertyName">Name of the property.</param>
		private void NotifyPropertyChanged(string propertyName)
		{
			// Having no subscribers is allowed because the null-conditional skips the call.
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
		//-

		// the interface
		public event PropertyChangedEventHandler PropertyChanged;
	}
}
