// Stand-in for the hyperDENT host framework (Sylenix.Graphics renderer), not this project's code.
// The stand-in renders nothing: a scene keeps the presentations of the objects shown in it.
using System.Collections.Generic;
using Sylenix.Dental;
using Sylenix.Geo;

namespace Sylenix.Graphics
{
    public class Scene
    {
        private readonly Dictionary<object, Presentation> mPresentations = new Dictionary<object, Presentation>();

        public Presentation GetPresentation(object obj)
        {
            Presentation presentation;
            if (obj == null)
                return null;
            if (!mPresentations.TryGetValue(obj, out presentation))
            {
                presentation = obj is NestedPart part ? new NestedPartPresentation(part) : new Presentation(obj);
                mPresentations.Add(obj, presentation);
            }
            return presentation;
        }

        /// <summary>The ray through a window point: the stand-in looks down the z axis.</summary>
        public void GetViewRayAt(int x, int y, out Point3d viewPoint, out Vector3d viewVec)
        {
            viewPoint = new Point3d(x, y, 0);
            viewVec = new Vector3d(0, 0, -1);
        }

        public event System.Action SceneInvalid;

        public void raise_SceneInvalid() { SceneInvalid?.Invoke(); }

        public void ZoomAll() { }
        public void ZoomAllImmediate() { }
        public void ZoomOut() { }
    }
}

namespace Sylenix.Dental
{
    public class Presentation
    {
        public Presentation(object obj)
        {
            Object = obj;
        }

        public object Object { get; }

        public Matrix3d ObjectToWorldTransformation { get; set; } = new Matrix3d();
    }

    public class NestedPartPresentation : Presentation
    {
        public NestedPartPresentation(NestedPart part) : base(part)
        {
            InfoEntity = new PartInfoEntity { NestedPart = part };
        }

        public PartInfoEntity InfoEntity { get; }
    }

    public class ModelScene3d : Sylenix.Graphics.Scene
    {
        public void ResizeOffset(int widthBeginOffset, int heightBeginOffset, int widthEndOffset, int heightEndOffset) { }

        private readonly HashSet<object> mHidden = new HashSet<object>();

        public void ShowAll() { mHidden.Clear(); }

        public void HideAll() { mHidden.Add(this); }

        public void Show(object obj, bool show)
        {
            if (show) { mHidden.Remove(this); mHidden.Remove(obj); } else mHidden.Add(obj);
        }
    }
}
