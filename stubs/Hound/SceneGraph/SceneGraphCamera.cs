// Replacement for Hound's SceneGraphCamera: a node whose View looks from its Position node to its LookAt node, with a perspective Projection from its lens values.
using System;
using Microsoft.Xna.Framework;

namespace Hound.Graphics.SceneGraph
{
    public class SceneGraphCamera : SceneGraphNode
    {
        public SceneGraphCamera(SceneGraphManager manager)
            : base(manager)
        {
            FieldOfView = MathHelper.PiOver4;
            AspectRatio = 16f / 9f;
            NearPlaneDistance = 1f;
            FarPlaneDistance = 1000f;
        }

        // The eye and the target: nodes whose absolute positions the view uses.
        public new SceneGraphNode Position { get; set; }

        public SceneGraphNode LookAt { get; set; }

        public float FieldOfView { get; set; }
        public float AspectRatio { get; set; }
        public float NearPlaneDistance { get; set; }
        public float FarPlaneDistance { get; set; }

        public Matrix View
        {
            get
            {
                Matrix eyeTransform = Position != null ? Position.AbsoluteTransform : AbsoluteTransform;
                Vector3 eye = eyeTransform.Translation;
                Vector3 target = LookAt != null ? LookAt.AbsoluteTransform.Translation : eye + Vector3.Forward;
                Vector3 forward = target - eye;
                if (forward.LengthSquared() < 1e-12f)
                {
                    forward = Vector3.Forward;
                    target = eye + forward;
                }
                forward.Normalize();
                // Up follows the eye node's rotation (e.g. a bent field), unless it is degenerate.
                Vector3 up = Vector3.TransformNormal(Vector3.Up, eyeTransform);
                if (up.LengthSquared() < 1e-12f || Math.Abs(Vector3.Dot(Vector3.Normalize(up), forward)) > 0.999f)
                    up = Math.Abs(forward.Y) > 0.999f ? Vector3.Backward : Vector3.Up;
                return Matrix.CreateLookAt(eye, target, up);
            }
        }

        public Matrix Projection
        {
            get
            {
                float near = NearPlaneDistance > 0 ? NearPlaneDistance : 0.001f;
                float far = FarPlaneDistance > near ? FarPlaneDistance : near + 1f;
                float aspect = AspectRatio > 0 ? AspectRatio : 1f;
                return Matrix.CreatePerspectiveFieldOfView(FieldOfView, aspect, near, far);
            }
        }
    }
}
