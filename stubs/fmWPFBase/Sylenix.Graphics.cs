// Stand-in for the hyperDENT host framework (Sylenix.Graphics renderer), not this project's code.
// The stand-in renders nothing: a scene keeps the presentations of the objects shown in it.
using System.Collections.Generic;
using Sylenix.Dental;
using Sylenix.Geo;

namespace Sylenix.Graphics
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

        public void ZoomAll() { }
        public void ZoomAllImmediate() { }
        public void ZoomOut() { }
    }

    public class ModelScene3d : Scene
    {
        public void ResizeOffset(int widthBeginOffset, int heightBeginOffset, int widthEndOffset, int heightEndOffset) { }
    }
}
