/*
 * Mirrors the main camera's view onto a second, non-stereo camera that renders into a render
 * texture, with display index 1 as its target. Start copies the camera settings, binds the texture
 * and aligns the pose. Update copies the settings again and re-binds or resizes the texture every
 * frame. LateUpdate and OnPreCull copy the position and rotation again, so the mirror follows the
 * head pose after other scripts have moved it. screenCamera, renderTexture and Camera.main must
 * all be set, or these calls throw.
 */
using UnityEngine;
using Solvira.Device.External;

namespace Solvira.Tools
{
    public class PractitionerMirrorView : MonoBehaviour
    {
        public Camera screenCamera;
        public RenderTexture renderTexture;

        void Start()
        {
            SetCamera();
            SetRenderTexture();
            PlaceCamera();
        }

        void Update()
        {
            SetRenderTexture();
            SetCamera();
        }

        void LateUpdate()
        {
            PlaceCamera();
        }

        void OnPreCull()
        {
            PlaceCamera();
        }

        void SetCamera()
        {
            screenCamera.targetDisplay = 1;
            screenCamera.stereoTargetEye = StereoTargetEyeMask.None;
            screenCamera.cullingMask = Camera.main.cullingMask;
            screenCamera.nearClipPlane = Camera.main.nearClipPlane;
            screenCamera.farClipPlane = Camera.main.farClipPlane;
            screenCamera.clearFlags = Camera.main.clearFlags;
            screenCamera.backgroundColor = Camera.main.backgroundColor;
            screenCamera.depthTextureMode = Camera.main.depthTextureMode;
            // Unlike the settings above, the field of view is fixed at 60 rather than copied from
            // the main camera.
            screenCamera.fieldOfView = 60;
        }

        void PlaceCamera()
        {
            screenCamera.transform.position = Camera.main.transform.position;
            screenCamera.transform.rotation = Camera.main.transform.rotation;
        }

        void SetRenderTexture()
        {
            if (screenCamera.targetTexture != renderTexture)
            {
                screenCamera.targetTexture = renderTexture;
            }

            // If the screen changes from 1920x1080 to 1280x720, the texture is released before its
            // size is set, because Unity cannot resize an already created render texture. Unity
            // creates it again at the new size the next time it is used.
            if (renderTexture.width != Screen.width || renderTexture.height != Screen.height)
            {
                renderTexture.Release();
                renderTexture.width = Screen.width;
                renderTexture.height = Screen.height;
            }
        }
    }
}
