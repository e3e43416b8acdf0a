/*
 * Sets up the MotionVR plate model on top of the KFORCE plate device. It reads plate size, spacing
 * and coefficient from the project's MotionVR package settings, with built-in fallbacks when any
 * link of that chain is null. Start also defaults the target frequency to 270.
 */
using System.IO.Ports;
using UnityEngine;
using Solvira.Tools;

namespace Solvira.Device.Platform.Internal.StaticVR
{
    public class ForcePlateDevice_MotionVRPlates : ForcePlateDevice_KFORCEPlates
    {
        public override void Start()
        {
            base.Start();
            _platformModelSettings.platformSize = Projects.GetProject()?.PackageData?.staticVR_motionVRSettings?.platformSize ?? new Vector2(215f, 360f);
            _platformModelSettings.platformSpace = Projects.GetProject()?.PackageData?.staticVR_motionVRSettings?.platformSpace ?? new Vector2(277f, 0);
            _targetFrequency = 270;
        }

        public override void Initialize()
        {
            base.Initialize();
            _platformModelSettings.platformSize = Projects.GetProject()?.PackageData?.staticVR_motionVRSettings?.platformSize ?? new Vector2(215f, 360f);
            _platformModelSettings.platformSpace = Projects.GetProject()?.PackageData?.staticVR_motionVRSettings?.platformSpace ?? new Vector2(277f, 0);
            // Only Initialize assigns the coefficient here; Start in this class leaves it
            // untouched.
            coefficient = Projects.GetProject()?.PackageData?.staticVR_motionVRSettings?.coefficent ?? new Vector2(1.340599f, 1.512605f);
        }
    }
}
