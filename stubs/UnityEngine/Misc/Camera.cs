// Stand-in for the Unity engine: Camera (settings as state, Camera.main by tag), Display, Screen.
// Nothing is drawn.
using System;

namespace UnityEngine
{
    /// <summary>Which eyes of a headset a camera renders to.</summary>
    public enum StereoTargetEyeMask
    {
        None = 0,
        Both = 3
    }

    /// <summary>What a camera clears its image with.</summary>
    public enum CameraClearFlags
    {
        Skybox = 1
    }

    /// <summary>Extra textures a camera renders.</summary>
    [Flags]
    public enum DepthTextureMode
    {
        None = 0
    }

    /// <summary>A perspective camera; it looks along its Transform's forward axis.</summary>
    public partial class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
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
    }

    /// <summary>An output display. The host may replace <see cref="displays"/> (default: one display).</summary>
    public partial class Display
    {
        public static Display[] displays = { new Display(1920, 1080) };

        /// <summary>Stand-in constructor for the host: a display of the given native size.</summary>
        public Display(int systemWidth, int systemHeight)
        {
            this.systemWidth = systemWidth;
            this.systemHeight = systemHeight;
        }

        public int systemWidth { get; }

        public int systemHeight { get; }

        public bool active { get; private set; }

        /// <summary>Refresh rate asked by the last Activate (0 before).</summary>
        public int refreshRate { get; private set; }

        public void Activate(int width, int height, int refreshRate)
        {
            active = true;
            this.refreshRate = refreshRate;
        }
    }

    /// <summary>The game window, of a fixed size.</summary>
    public static partial class Screen
    {
        public static int width { get; } = 1920;

        public static int height { get; } = 1080;
    }
}
