using System.Windows;
using System.Windows.Controls;
using fmHyperDent.AppLogic;
using fmHyperDentWPF.AppLogic;

namespace dorvaVia.Controls
{
	/// <summary>
	/// Interaction logic for ViewVectorInfoControl.xaml
	/// </summary>
	public partial class ViewVectorInfoControl : UserControl, fmWPFBase.Interfaces.IDestroyable
	{
		/// <summary>
		/// Defines a Dependency Property for the view vector info. This allows it to be animatable, style-able, Bindable etc...
		/// Owner of the dependency property: this control
		/// Name of the property: ViewVectorInfo
		/// Type of the property: string
		/// </summary>
		public static readonly DependencyProperty ViewVectorInfoProperty = DependencyProperty.Register("ViewVectorInfo",
											typeof(string), typeof(ViewVectorInfoControl), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.Inherits));

		/// <summary> the current view
		/// </summary>
		private fmHyperDentWPF.AppLogic.SceneView mCurrentSceneView = null;

		/// <summary> last calculated angle vector (as cache)
		/// </summary>
		private Sylenix.Geo.Vector3d mAngleVec = null;
		
		/// <summary> ctor.. necessary for xaml!
		/// </summary>
		public ViewVectorInfoControl()
		{
			InitializeComponent();

			// example binding...
			this.DataContext= this;

			// Subscriptions are made on Loaded and released on Unloaded, so a control taken out of
			// the visual tree drops its handlers from the handler singleton and the controller.
			// Loading it again subscribes again.
			this.Loaded += OnLoaded;
			this.Unloaded += OnUnloaded;
		}

		/// <summary> loaded the ui... let's create the connection...
		/// </summary>
		private void OnLoaded(object sender, RoutedEventArgs e)
		{			
			// create connection...
			var modelViewHandler = ModelViewHandler.Instance as ModelViewHandler;
			if (null != modelViewHandler)
			{
				// OnModelViewChanged moves the SceneDraw subscription to each newly active view,
				// so the text follows whichever view is current.
				modelViewHandler.ModelViewChangedEvent += OnModelViewChanged;

				// get the current sceneview if avail
				var curSceneView = modelViewHandler.CurrentSceneView;
				if (null != curSceneView)
				{
					// got it, connect to it...
					this.mCurrentSceneView = curSceneView;
					// SceneDraw is hooked only when both ModelView and Controller exist. Otherwise
					// the text stays as it is until the next view change.
					if (null != this.mCurrentSceneView.ModelView && null != this.mCurrentSceneView.ModelView.Controller)
					{
						this.mCurrentSceneView.ModelView.Controller.SceneDraw += OnControllerSceneDraw;
					}
				}
			}
		}
		//-

		/// <summary> unloaded.. free resources...
		/// </summary>
		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			// release connection...
			var modelViewHandler = ModelViewHandler.Instance as ModelViewHandler;
			if (null != modelViewHandler)
			{
				modelViewHandler.ModelViewChangedEvent -= OnModelViewChanged;
			}

			// get the current sceneview if avail
			if (null != this.mCurrentSceneView)
			{
				// got it, disconnect from it...
				if (null != this.mCurrentSceneView.ModelView && null != this.mCurrentSceneView.ModelView.Controller)
				{
					this.mCurrentSceneView.ModelView.Controller.SceneDraw -= OnControllerSceneDraw;
				}
			}
		}
		//-

		/// <summary>gets or sets the view vector info.
		/// </summary>
		/// <value>
		/// The view vector info.
		/// </value>
		public string ViewVectorInfo
		{
			get 
			{ 
				return (string)GetValue(ViewVectorInfoProperty); 
			}
			set 
			{ 
				SetValue(ViewVectorInfoProperty, value); 
			}
		}
		//-

		/// <summary>the active view has changed
		/// </summary>
		/// <param name="sceneView"></param>
		/// <param name="isFirstUse"></param>
		private void OnModelViewChanged(fmHyperDentWPF.AppLogic.SceneView sceneView, bool isFirstUse)
		{
			// reset the cache
			this.mAngleVec = null;

			// get the current sceneview if avail (deactivate)
			if (null != this.mCurrentSceneView)
			{
				// got it, disconnect from it...
				if (null != this.mCurrentSceneView.ModelView && null != this.mCurrentSceneView.ModelView.Controller)
				{
					// Detach from the old controller before the field is overwritten. After that,
					// the old controller could no longer be reached to unhook this handler.
					this.mCurrentSceneView.ModelView.Controller.SceneDraw -= OnControllerSceneDraw;
				}
			}

			// get the current sceneview if avail (activate)
			this.mCurrentSceneView = sceneView;
			// A null view leaves the control with no subscription; the cleared cache makes the
			// next hooked draw refresh the text.
			if (null != this.mCurrentSceneView)
			{
				// got it, connect to it...
				if (null != this.mCurrentSceneView.ModelView && null != this.mCurrentSceneView.ModelView.Controller)
				{
					this.mCurrentSceneView.ModelView.Controller.SceneDraw += OnControllerSceneDraw;
				}
			}
		}
		//-

		/// <summary>Called when controller scene draw.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="smoothViewActive">if set to <c>true</c> [smooth view active].</param>
		private void OnControllerSceneDraw(fmInterfaceBase.Interaction.Graphics.IController sender, bool smoothViewActive)
		{
			// While a smooth view change runs, no angles are computed; the first draw after it
			// ends updates the text.
			if (smoothViewActive)
				return;

			var scene = (Sylenix.Graphics.Scene)sender.Scene;
			Sylenix.Geo.Point3d viewPoint;
			Sylenix.Geo.Vector3d viewVec;
			// Only the direction of the view ray is used; the point is discarded.
			scene.GetViewRayAt(0, 0, out viewPoint, out viewVec);

			// The cache test that follows uses exact component equality, so any change, however
			// small, reformats the text. A null cache after a view change always forces a refresh.
			var angleVec = GeometricUtilities.CalculateInsertDirAnglesAroundAxis(viewVec);

			// did it change?
			if (null != this.mAngleVec && null != angleVec &&
				this.mAngleVec.X == angleVec.X && this.mAngleVec.Y == angleVec.Y && this.mAngleVec.Z == angleVec.Z)
				return;

			// store it
			this.mAngleVec = angleVec;

			// udpate the info
			string viewVectorInfo = GeometricUtilities.GetShortFormattedInsertDirAngleInfo(angleVec);

			// update property info
			if (this.ViewVectorInfo != viewVectorInfo)
			{
				// Assigning only on a real change keeps per-frame draws from raising property
				// change notifications for the same text.
				this.ViewVectorInfo = viewVectorInfo;
			}
		}
		//-

		/// <summary>destroy...
		/// </summary>
		public void Destroy()
		{
			// cleanup?
			this.Loaded -= OnLoaded;
			// Destroy also removes the Loaded/Unloaded hooks, so a destroyed control does not
			// resubscribe if it is loaded again.
			this.Unloaded -= OnUnloaded;

			// release connection...
			var modelViewHandler = ModelViewHandler.Instance as ModelViewHandler;
			if (null != modelViewHandler)
			{
				modelViewHandler.ModelViewChangedEvent -= OnModelViewChanged;
			}

			// get the current sceneview if avail
			if (null != this.mCurrentSceneView)
			{
				// got it, disconnect from it...
				if (null != this.mCurrentSceneView.ModelView && null != this.mCurrentSceneView.ModelView.Controller)
				{
					this.mCurrentSceneView.ModelView.Controller.SceneDraw -= OnControllerSceneDraw;
				}
			}
		}
	}

}
