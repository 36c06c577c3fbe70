// Stand-in for UnityEngine.Camera: real projection from fieldOfView (or orthographicSize), the clip planes and
// Screen (or the target texture); no rendering. Unity's conventions: the camera looks down its +Z, camera space
// looks down -Z (OpenGL style), screen and viewport origins are bottom-left, and the z of a projected point is its
// distance along the view direction.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        float fieldOfViewValue = 60f;
        float nearClipPlaneValue = 0.3f;
        float farClipPlaneValue = 1000f;
        bool orthographicValue;
        float orthographicSizeValue = 5f;
        float aspectValue = -1f;
        Rect rectValue = new Rect(0f, 0f, 1f, 1f);
        bool customProjection;
        Matrix4x4 projectionMatrixValue = Matrix4x4.identity;
        bool customWorldToCamera;
        Matrix4x4 worldToCameraMatrixValue = Matrix4x4.identity;

        public float depth;
        public int cullingMask = -1;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Color backgroundColor = new Color(0.192f, 0.302f, 0.475f, 0f);
        public DepthTextureMode depthTextureMode = DepthTextureMode.None;
        public RenderTexture targetTexture;

        // The first enabled camera on an active object tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (Object o in Engine.FindAll(typeof(Camera), false))
                {
                    Camera c = (Camera)o;
                    if (c.enabled && c.gameObject.CompareTag("MainCamera")) return c;
                }
                return null;
            }
        }

        // Enabled cameras on active objects, by depth.
        public static Camera[] allCameras
        {
            get
            {
                List<Camera> result = new List<Camera>();
                foreach (Object o in Engine.FindAll(typeof(Camera), false))
                {
                    Camera c = (Camera)o;
                    if (c.enabled) result.Add(c);
                }
                Camera[] array = result.ToArray();
                System.Array.Sort(array, delegate (Camera a, Camera b) { return a.depth.CompareTo(b.depth); });
                return array;
            }
        }

        public static int allCamerasCount { get { return allCameras.Length; } }

        // Set only while a camera renders; nothing renders here.
        public static Camera current { get { return null; } }

        public float fieldOfView
        {
            get { return fieldOfViewValue; }
            set { fieldOfViewValue = value; }
        }

        public float nearClipPlane
        {
            get { return nearClipPlaneValue; }
            set { nearClipPlaneValue = value; }
        }

        public float farClipPlane
        {
            get { return farClipPlaneValue; }
            set { farClipPlaneValue = value; }
        }

        public bool orthographic
        {
            get { return orthographicValue; }
            set { orthographicValue = value; }
        }

        public float orthographicSize
        {
            get { return orthographicSizeValue; }
            set { orthographicSizeValue = value; }
        }

        // Width over height of the pixel rect, unless set.
        public float aspect
        {
            get
            {
                if (aspectValue > 0f) return aspectValue;
                Rect r = pixelRect;
                return r.height > 0f ? r.width / r.height : 1f;
            }
            set { aspectValue = value; }
        }

        public void ResetAspect()
        {
            aspectValue = -1f;
        }

        // The normalized viewport rect (0..1 of the target).
        public Rect rect
        {
            get { return rectValue; }
            set { rectValue = value; }
        }

        public Rect pixelRect
        {
            get
            {
                float w = TargetWidth, h = TargetHeight;
                float xMin = Mathf.Clamp01(rectValue.xMin), xMax = Mathf.Clamp01(rectValue.xMax);
                float yMin = Mathf.Clamp01(rectValue.yMin), yMax = Mathf.Clamp01(rectValue.yMax);
                return new Rect(xMin * w, yMin * h, (xMax - xMin) * w, (yMax - yMin) * h);
            }
            set
            {
                float w = TargetWidth, h = TargetHeight;
                rectValue = new Rect(value.x / w, value.y / h, value.width / w, value.height / h);
            }
        }

        public int pixelWidth { get { return (int)pixelRect.width; } }
        public int pixelHeight { get { return (int)pixelRect.height; } }

        float TargetWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        float TargetHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (customProjection) return projectionMatrixValue;
                if (orthographicValue)
                {
                    float halfHeight = orthographicSizeValue;
                    float halfWidth = halfHeight * aspect;
                    return Matrix4x4.Ortho(-halfWidth, halfWidth, -halfHeight, halfHeight, nearClipPlaneValue, farClipPlaneValue);
                }
                return Matrix4x4.Perspective(fieldOfViewValue, aspect, nearClipPlaneValue, farClipPlaneValue);
            }
            set
            {
                projectionMatrixValue = value;
                customProjection = true;
            }
        }

        public void ResetProjectionMatrix()
        {
            customProjection = false;
        }

        // World to camera space: the transform's position and rotation (not its scale), with z flipped so the camera
        // looks down -Z.
        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                if (customWorldToCamera) return worldToCameraMatrixValue;
                Matrix4x4 flip = Matrix4x4.Scale(new Vector3(1f, 1f, -1f));
                return flip * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
            }
            set
            {
                worldToCameraMatrixValue = value;
                customWorldToCamera = true;
            }
        }

        public void ResetWorldToCameraMatrix()
        {
            customWorldToCamera = false;
        }

        public Matrix4x4 cameraToWorldMatrix
        {
            get { return worldToCameraMatrix.inverse; }
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 cameraPoint = worldToCameraMatrix.MultiplyPoint(position);
            Vector4 clip = projectionMatrix * new Vector4(cameraPoint.x, cameraPoint.y, cameraPoint.z, 1f);
            float w = clip.w;
            if (Mathf.Abs(w) < 1e-7f) w = w < 0f ? -1e-7f : 1e-7f;
            return new Vector3((clip.x / w + 1f) * 0.5f, (clip.y / w + 1f) * 0.5f, -cameraPoint.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return ViewportToScreenPoint(WorldToViewportPoint(position));
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect r = pixelRect;
            float x = r.width != 0f ? (position.x - r.x) / r.width : 0f;
            float y = r.height != 0f ? (position.y - r.y) / r.height : 0f;
            return new Vector3(x, y, position.z);
        }

        // position.z is the distance from the camera along its view direction.
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector3 near, far;
            ViewportLine(position, out near, out far);
            float targetZ = -position.z;
            float span = far.z - near.z;
            float t = Mathf.Abs(span) < 1e-12f ? 0f : (targetZ - near.z) / span;
            Vector3 cameraPoint = near + (far - near) * t;
            return cameraToWorldMatrix.MultiplyPoint(cameraPoint);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(ScreenToViewportPoint(position));
        }

        // A ray from the near plane through the viewport point.
        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 near, far;
            ViewportLine(position, out near, out far);
            Matrix4x4 toWorld = cameraToWorldMatrix;
            Vector3 origin = toWorld.MultiplyPoint(near);
            Vector3 end = toWorld.MultiplyPoint(far);
            return new Ray(origin, end - origin);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return ViewportPointToRay(ScreenToViewportPoint(position));
        }

        // The camera-space points on the near and far planes that project to the viewport point.
        void ViewportLine(Vector3 viewport, out Vector3 near, out Vector3 far)
        {
            Matrix4x4 inverseProjection = projectionMatrix.inverse;
            float x = viewport.x * 2f - 1f, y = viewport.y * 2f - 1f;
            near = Unproject(inverseProjection, new Vector4(x, y, -1f, 1f));
            far = Unproject(inverseProjection, new Vector4(x, y, 1f, 1f));
        }

        static Vector3 Unproject(Matrix4x4 inverseProjection, Vector4 ndc)
        {
            Vector4 v = inverseProjection * ndc;
            float w = Mathf.Abs(v.w) < 1e-12f ? 1e-12f : v.w;
            return new Vector3(v.x / w, v.y / w, v.z / w);
        }

        // Nothing is drawn on this player.
        public void Render() { }
    }

    public enum CameraClearFlags
    {
        Skybox = 1,
        Color = 2,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    [System.Flags]
    public enum DepthTextureMode
    {
        None = 0,
        Depth = 1,
        DepthNormals = 2,
        MotionVectors = 4
    }
}
