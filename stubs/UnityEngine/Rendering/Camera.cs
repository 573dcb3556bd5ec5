// Stand-in for UnityEngine.Camera: a simple perspective (or orthographic) projection from the camera transform onto the Screen. Nothing is drawn. Not the real engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // Camera space as in the engine: x right, y up, looking along the transform's forward. Screen space in pixels from the
    // bottom left (0..Screen.width, 0..Screen.height); a screen point's z is the distance in front of the camera.
    public class Camera : Behaviour
    {
        private static readonly List<Camera> s_All = new List<Camera>();
        private static Camera s_Main;

        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public bool orthographic;
        public float orthographicSize = 5f;

        public Camera()
        {
            s_All.Add(this);
        }

        // The enabled camera of an active object tagged "MainCamera". Scenes here are built without scene files, so when
        // no camera carries that tag the first enabled camera of an active object is taken.
        public static Camera main
        {
            get
            {
                if (s_Main != null && s_Main.isActiveAndEnabled && s_Main.CompareTag("MainCamera"))
                {
                    return s_Main;
                }
                Camera untagged = null;
                s_All.RemoveAll(c => c == null);
                foreach (Camera camera in s_All)
                {
                    if (!camera.isActiveAndEnabled)
                    {
                        continue;
                    }
                    if (camera.CompareTag("MainCamera"))
                    {
                        s_Main = camera;
                        return camera;
                    }
                    if (untagged == null)
                    {
                        untagged = camera;
                    }
                }
                return untagged;
            }
        }

        public int pixelWidth
        {
            get { return Math.Max(Screen.width, 1); }
        }

        public int pixelHeight
        {
            get { return Math.Max(Screen.height, 1); }
        }

        public float aspect
        {
            get { return (float)pixelWidth / pixelHeight; }
        }

        private float TanHalfFov
        {
            get { return (float)Math.Tan(fieldOfView * 0.5f * Math.PI / 180.0); }
        }

        // Normalised device coordinates (-1..1) of a screen point.
        private Vector2 ScreenToNdc(Vector3 position)
        {
            return new Vector2(position.x / pixelWidth * 2f - 1f, position.y / pixelHeight * 2f - 1f);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float ndcX, ndcY;
            if (orthographic)
            {
                ndcX = local.x / (orthographicSize * aspect);
                ndcY = local.y / orthographicSize;
            }
            else
            {
                float depth = Math.Abs(local.z) < 1e-6f ? 1e-6f : local.z;
                ndcX = local.x / (depth * TanHalfFov * aspect);
                ndcY = local.y / (depth * TanHalfFov);
            }
            return new Vector3((ndcX + 1f) * 0.5f * pixelWidth, (ndcY + 1f) * 0.5f * pixelHeight, local.z);
        }

        // The ray from the near plane through the screen point.
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector2 ndc = ScreenToNdc(position);
            Quaternion rotation = transform.rotation;
            if (orthographic)
            {
                Vector3 start = new Vector3(ndc.x * orthographicSize * aspect, ndc.y * orthographicSize, nearClipPlane);
                return new Ray(transform.position + rotation * start, rotation * Vector3.forward);
            }
            Vector3 direction = new Vector3(ndc.x * TanHalfFov * aspect, ndc.y * TanHalfFov, 1f);
            return new Ray(transform.position + rotation * (direction * nearClipPlane), rotation * direction);
        }

        // World to camera space in the engine's convention: camera space looks along -z.
        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                Quaternion rotation = transform.rotation;
                Vector3 position = transform.position;
                Vector3 right = rotation * Vector3.right;
                Vector3 up = rotation * Vector3.up;
                Vector3 forward = rotation * Vector3.forward;
                Matrix4x4 m = Matrix4x4.identity;
                m.m00 = right.x; m.m01 = right.y; m.m02 = right.z; m.m03 = -Vector3.Dot(right, position);
                m.m10 = up.x; m.m11 = up.y; m.m12 = up.z; m.m13 = -Vector3.Dot(up, position);
                m.m20 = -forward.x; m.m21 = -forward.y; m.m22 = -forward.z; m.m23 = Vector3.Dot(forward, position);
                return m;
            }
        }

        // Camera space to clip space; w of the result is the distance in front of the camera (perspective).
        public Matrix4x4 projectionMatrix
        {
            get
            {
                float near = nearClipPlane;
                float far = farClipPlane;
                Matrix4x4 m = Matrix4x4.zero;
                if (orthographic)
                {
                    m.m00 = 1f / (orthographicSize * aspect);
                    m.m11 = 1f / orthographicSize;
                    m.m22 = -2f / (far - near);
                    m.m23 = -(far + near) / (far - near);
                    m.m33 = 1f;
                }
                else
                {
                    float f = 1f / TanHalfFov;
                    m.m00 = f / aspect;
                    m.m11 = f;
                    m.m22 = -(far + near) / (far - near);
                    m.m23 = -2f * far * near / (far - near);
                    m.m32 = -1f;
                }
                return m;
            }
        }
    }
}
