// Stand-in for the hyperDENT host framework (fmWPFApp.ModelView), not this project's code.
// It lies in this assembly because the command context of fmInterfaceBase names it.
using System.Collections.Generic;
using Sylenix.Dental;
using Sylenix.Graphics;
using fmInterfaceBase.Interaction.Graphics;

namespace fmWPFApp.ModelView
{
    /// <summary>The 3D view of a model. The renderer is not rebuilt: the view shows nothing, its controller keeps the picks.</summary>
    public class ModelView : System.Windows.Controls.Border, IModelView
    {
        private readonly fmInterfaceBase.Commands.CommandContext mContext;

        public ModelView(fmInterfaceBase.Commands.CommandContext context)
        {
            mContext = context;
            Controller = new ModelViewController(context);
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
