// Stand-in for the hyperDENT host framework (fmWPFApp.ModelView), not this project's code.
// It lies in this assembly because the command context of fmInterfaceBase names it; so does the controller it makes.
using System.Collections.Generic;
using Sylenix.Dental;
using Sylenix.Graphics;
using fmInterfaceBase.Interaction.Graphics;
using fmWPFApp.Interaction.WPF;

namespace fmWPFApp.ModelView
{
    /// <summary>The 3D view of a model. The renderer is not rebuilt: the view shows nothing, its controller keeps the picks.</summary>
    public class ModelView : System.Windows.Controls.Border, IModelView
    {
        private readonly fmInterfaceBase.Commands.CommandContext mContext;

        public ModelView(fmInterfaceBase.Commands.CommandContext context)
        {
            mContext = context;
            WPFOpenGLController controller = new WPFOpenGLController(context);
            Controller = controller;

            // what is dropped on the view goes to its controller
            AllowDrop = true;
            Drop += (sender, e) =>
            {
                fmInterfaceBase.Interaction.Events.DragEventArgs args = new fmInterfaceBase.Interaction.Events.DragEventArgs();
                foreach (string format in e.Data.GetFormats())
                {
                    object data = e.Data.GetData(format);
                    if (data is System.Collections.IEnumerable items && !(data is string))
                        args.Data.AddRange(System.Linq.Enumerable.Cast<object>(items));
                    else
                        args.Data.Add(data);
                }
                System.Windows.Point position = e.GetPosition(this);
                args.Position = new fmInterfaceBase.Interaction.Point { X = position.X, Y = position.Y };
                e.Handled = controller.Drop(args);
            };
        }

        public DomainModel Model => mContext.Model;

        public IController Controller { get; }

        public event OpenContextMenuHandler OpenContextMenu;

        public event IsContextMenuOpenedHandler IsContextMenuOpened;

        public NestedPart LoadObject(string file, object parameters = null) { return null; }

        public Sylenix.Geo.Point3d WorldToWinCoordInView(Sylenix.Geo.Point3d point) { return point; }
    }

    /// <summary>Selects into the view's command context; its scene is empty.</summary>
    public class ModelViewController : IController
    {
        private readonly fmInterfaceBase.Commands.CommandContext mContext;

        public ModelViewController(fmInterfaceBase.Commands.CommandContext context)
        {
            mContext = context;
        }

        public ModelScene3d Scene => mContext.Scene;

        public event SceneReadyHandler SceneReady;
        public event SceneDrawHandler SceneDraw;
        public event DropFileProjectHandler DropFileProject;
        public event DropFileObjectHandler DropFileObject;
        public event ObjectSelectedHandler ObjectSelected;

        public void SelectObject(object obj)
        {
            mContext.Selection.Add(obj);
            ObjectSelected?.Invoke(this, new List<object>(mContext.Selection.GetObjects()));
        }

        public void SelectObjects(List<object> objs)
        {
            mContext.Selection.Clear();
            objs?.ForEach(mContext.Selection.Add);
            ObjectSelected?.Invoke(this, new List<object>(mContext.Selection.GetObjects()));
        }

        public void SceneInvalid() { }
    }
}

namespace fmWPFApp.Interaction.WPF
{
    /// <summary>The controller of a model view shown in WPF: it tells of objects dropped on it.</summary>
    public class WPFOpenGLController : fmWPFApp.ModelView.ModelViewController
    {
        public delegate bool DropOnControllerHandler(object sender, fmInterfaceBase.Interaction.Events.DragEventArgs args);

        public event DropOnControllerHandler DropOnController;

        public WPFOpenGLController(fmInterfaceBase.Commands.CommandContext context) : base(context) { }

        public bool Drop(fmInterfaceBase.Interaction.Events.DragEventArgs args) { return DropOnController?.Invoke(this, args) ?? false; }
    }
}
