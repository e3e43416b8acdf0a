// Stand-in for the Unity engine: Camera (settings as state, Camera.main by tag, a pinhole projection
// through Screen's size), Display, Screen. Nothing is drawn.
using System;

namespace UnityEngine
{
    /// <summary>Which eyes of a headset a camera renders to.</summary>
    public enum StereoTargetEyeMask
    {
        None = 0,
        Left = 1,
        Right = 2,
        Both = 3
    }

    /// <summary>What a camera clears its image with.</summary>
    public enum CameraClearFlags
    {
        Skybox = 1,
        Color = 2,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    /// <summary>Extra textures a camera renders.</summary>
    [Flags]
    public enum DepthTextureMode
    {
        None = 0,
        Depth = 1,
        DepthNormals = 2,
        MotionVectors = 4
    }

    /// <summary>A perspective camera; it looks along its Transform's forward axis.</summary>
    public partial class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public float depth;
        public int targetDisplay;
        public int cullingMask = -1;
        public StereoTargetEyeMask stereoTargetEye = StereoTargetEyeMask.Both;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        public DepthTextureMode depthTextureMode;
        public RenderTexture targetTexture;

        /// <summary>The first enabled camera of an active object tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera camera in FindObjectsOfType<Camera>())
                {
                    if (camera.enabled && camera.CompareTag("MainCamera"))
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        /// <summary>Image size: the target texture's, else the screen's.</summary>
        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;

        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;

        public float aspect => (float)pixelWidth / pixelHeight;

        /// <summary>Pixels per unit of (lateral offset / depth).</summary>
        private float FocalLength => pixelHeight * 0.5f / Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        /// <summary>World point to pixels (origin bottom left); z is the depth in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float f = FocalLength;
            return new Vector3(pixelWidth * 0.5f + local.x / local.z * f, pixelHeight * 0.5f + local.y / local.z * f, local.z);
        }

        /// <summary>Pixels plus a depth (z) in front of the camera to a world point.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float f = FocalLength;
            Vector3 local = new Vector3((position.x - pixelWidth * 0.5f) / f * position.z, (position.y - pixelHeight * 0.5f) / f * position.z, position.z);
            return transform.position + transform.rotation * local;
        }

        /// <summary>Ray from the near plane through a pixel.</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 onNearPlane = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            return new Ray(onNearPlane, (onNearPlane - transform.position).normalized);
        }
    }

    /// <summary>An output display. The host may replace <see cref="displays"/> (default: one display).</summary>
    public partial class Display
    {
        public static Display[] displays = { new Display(1920, 1080) };

        public static Display main => displays[0];

        /// <summary>Stand-in constructor for the host: a display of the given native size.</summary>
        public Display(int systemWidth, int systemHeight)
        {
            this.systemWidth = systemWidth;
            this.systemHeight = systemHeight;
            renderingWidth = systemWidth;
            renderingHeight = systemHeight;
        }

        public int systemWidth { get; }

        public int systemHeight { get; }

        public int renderingWidth { get; private set; }

        public int renderingHeight { get; private set; }

        public bool active { get; private set; }

        /// <summary>Refresh rate asked by the last Activate (0 before).</summary>
        public int refreshRate { get; private set; }

        public void Activate()
        {
            active = true;
        }

        public void Activate(int width, int height, int refreshRate)
        {
            active = true;
            renderingWidth = width;
            renderingHeight = height;
            this.refreshRate = refreshRate;
        }
    }

    /// <summary>The game window. The size is settable by the host (extra setters).</summary>
    public static partial class Screen
    {
        public static int width { get; set; } = 1920;

        public static int height { get; set; } = 1080;
    }
}
