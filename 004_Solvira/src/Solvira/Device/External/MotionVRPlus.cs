using Solvira.Device.External.DataStructures;
using System;
using UnityEngine;

namespace Solvira.Device.External
{
    /// <summary>
    /// Interface de controle du MotionVRPlus.
    /// Permet d'envoyer des commandes au socket.
    /// </summary>
    public static class MotionVRPlus
    {
        /// <summary>
        /// Retourne les données complementaire du control du MotionVRPlus
        /// </summary>
        /// <returns>Les données complementaire du control du MotionVRPlus</returns>
        public static MotionVRPlusExtendedData GetExtendedData()
        {
            // Same fallback as MotionVR: both accessors read motionVRPlusData, and without a
            // manager a fresh default is returned on each call.
            return ExternalDeviceManager.Instance?.motionVRPlusData ?? new MotionVRPlusExtendedData();
        }

        /// <summary>
        /// Recupère les données du control du MotionVRPlus (état, amplitude, etc ...)
        /// </summary>
        /// <returns>Les données du control du MotionVRPlus</returns>
        public static MotionVRPlusData GetData()
        {
            return ExternalDeviceManager.Instance?.motionVRPlusData ?? new MotionVRPlusData();
        }

        /// <summary>
        /// (Deprecated) Determine si le controle MotionVRPlus est connecté
        /// </summary>
        /// <returns>True si le control et connecté, False sinon.</returns>
        [Obsolete("Use IsConnected instead !")]
        public static bool IsFound()
        {
            return IsConnected();
        }

        /// <summary>
        /// Determine si le controle MotionVRPlus est connecté
        /// </summary>
        /// <returns>True si le control et connecté, False sinon.</returns>
        public static bool IsConnected()
        {
            // Requires both powered and connected, whereas MotionVR.IsConnected checks connected
            // only.
            return GetData().powered && GetData().connected;
        }

        /// <summary>
        /// (Deprecated) Determine si MotionVRPlus est prêt à répondre à des instructions
        /// </summary>
        /// <returns>True si Motion est prêt, False sinon.</returns>
        [Obsolete("Use IsStarted instead !")]
        public static bool IsReady()
        {
            return IsStarted();
        }

        /// <summary>
        /// Determine si le MotionVRPlus est actif
        /// A True, les instructions Move aurons pour effet de faire réagir la plateforme
        /// A False, le control de la plateforme est verrouillé
        /// </summary>
        /// <returns>True s'il est actif, False sinon</returns>
        public static bool IsStarted()
        {
            return GetData().started;
        }

        /// <summary>
        /// Retrouve la valeur actuelle de l'axe Surge
        /// </summary>
        public static float Surge
        {
            get { return GetData().surge; }
        }

        /// <summary>
        /// Retrouve la valeur actuelle de l'axe Speed
        /// </summary>
        public static float Speed
        {
            get { return GetData().speed; }
        }

        /// <summary>
        /// Retrouve la valeur de position de l'axe Surge réelle en millimètres.
        /// </summary>
        public static float RealSurge
        {
            // Surge and Speed are normalised to 0..1, and multiplying by the maximum amplitude
            // gives the real value. Example: surge 0.25 with a maximum of 800 gives 200.
            get { return GetData().surge * GetExtendedData().max_surge_amplitude; }
        }

        /// <summary>
        /// Retrouve la valeur de vélocité de l'axe Speed réelle en millimètres/seconde.
        /// </summary>
        public static float RealSpeed
        {
            get { return GetData().speed * GetExtendedData().max_speed_amplitude; }
        }

        /// <summary>
        /// (Deprecated) Envoi l'actuelle position de l'axe Surge vers le controle MotionVRPlus.
        /// La valeur de position envoyé est relative aux amplitudes maximals connus
        /// Aucun changement d'actuelle demande de vélocité sur l'axe Speed
        /// </summary>
        /// <param name="position">Nouvelle valeur de position de l'axe Surge non calibré</param>
        [Obsolete("Use MoveReal instead")]
        public static void SendRealSurgePosition(float position)
        {
            MoveReal(position, null);
        }

        /// <summary>
        /// (Deprecated) Envoi l'actuelle position de l'axe Surge accompagné de sa demande de vélocité vers le controle MotionVRPlus.
        /// La valeur de position et de vélocité envoyés sont relatives aux amplitudes maximals connus
        /// </summary>
        /// <param name="position">Nouvelle valeur de position de l'axe Surge non calibré</param>
        /// <param name="speed">Nouvelle demande de vélocité pour l'axe Speed non calibré</param>
        [Obsolete("Use MoveReal instead")]
        public static void SendRealSurgePositionAndSpeed(float position, float speed)
        {
            MoveReal(position, speed);
        }

        /// <summary>
        /// (Deprecated) Envoi l'actuelle demande de vélocité de l'axe Speed vers le controle MotionVRPlus.
        /// La valeur de vélocité envoyé est relative aux amplitudes maximals connus
        /// </summary>
        /// <param name="speed">Nouvelle demande de vélocité pour l'axe Speed non calibré</param>
        [Obsolete("Use MoveReal instead")]
        public static void SendRealSurgeSpeed(float speed)
        {
            MoveReal(null, speed);
        }

        /// <summary>
        /// Envoi l'actuelle position de l'axe Surge accompagné de sa demande de vélocité vers le controle MotionVRPlus.
        /// La valeur de position et de vélocité envoyés sont relatives aux amplitudes maximals connus
        /// </summary>
        /// <param name="position">Nouvelle valeur de position de l'axe Surge non calibré si un valeur est passée, aucun changement sinon</param>
        /// <param name="speed">Nouvelle demande de vélocité pour l'axe Speed non calibré si un valeur est passée, aucun changement sinon</param>
        public static void MoveReal(float? position, float? speed)
        {
            // An omitted axis, or one whose maximum is not known yet (zero), keeps its current
            // normalised value and is not rescaled. Example: position 200 with a maximum of 800
            // sends 0.25. Values outside 0..maximum end up clamped by Move.
            float surge = position == null || GetExtendedData().max_surge_amplitude <= 0 ? Surge : position.Value / GetExtendedData().max_surge_amplitude;
            float _speed = speed == null || GetExtendedData().max_speed_amplitude <= 0 ? Speed : speed.Value / GetExtendedData().max_speed_amplitude;

            Move(surge, _speed);
        }

        /// <summary>
        /// (Deprecated) Envoi l'actuelle position de l'axe Surge vers le controle MotionVRPlus.
        /// La valeur de position envoyé est relative à 1
        /// Aucun changement d'actuelle demande de vélocité sur l'axe Speed
        /// </summary>
        /// <param name="position">Nouvelle valeur de position de l'axe Surge</param>
        [Obsolete("Use Move instead")]
        public static void SendSurgePosition(float position)
        {
            Move(position, null);
        }

        /// <summary>
        /// (Deprecated) Envoi l'actuelle position de l'axe Surge accompagné de sa demande de vélocité vers le controle MotionVRPlus.
        /// La valeur de position et de vélocité envoyés sont relatives à 1
        /// </summary>
        /// <param name="position">Nouvelle valeur de position de l'axe Surge</param>
        /// <param name="speed">Nouvelle demande de vélocité pour l'axe Speed</param>
        [Obsolete("Use Move instead")]
        public static void SendSurgePositionAndSpeed(float position, float speed)
        {
            Move(position, speed);
        }

        /// <summary>
        /// (Deprecated) Envoi l'actuelle demande de vélocité de l'axe Speed vers le controle MotionVRPlus.
        /// La valeur de vélocité envoyé est relative à 1
        /// </summary>
        /// <param name="speed">Nouvelle demande de vélocité pour l'axe Speed</param>
        [Obsolete("Use Move instead")]
        public static void SendSurgeSpeed(float speed)
        {
            Move(null, speed);
        }

        /// <summary>
        /// Envoi l'actuelle position de l'axe Surge accompagné de sa demande de vélocité vers le controle MotionVRPlus.
        /// La valeur de position et de vélocité envoyés sont relatives à 1
        /// </summary>
        /// <param name="position">Nouvelle valeur de position de l'axe Surge si un valeur est passée, aucun changement sinon</param>
        /// <param name="speed">Nouvelle demande de vélocité pour l'axe Speed si un valeur est passée, aucun changement sinon</param>
        public static void Move(float? position, float? speed)
        {
            // Both axes are always sent. An omitted one is re-sent with the value last reported by
            // the manager.
            float surge = position ?? Surge;
            float _speed = speed ?? Speed;

            // Clamp01 limits both values to 0..1, so negative positions or speeds are never sent.
            // Example: 1.2 becomes 1.
            ExternalDeviceCommunication.Send("MotionVRPlus.Move", Mathf.Clamp01(surge), Mathf.Clamp01(_speed));
        }

        /// <summary>
        /// (Deprecated) Ordonne à la plateforme Mozart d'arréter son désir actuel d'atteindre la position indiqué sur l'axe
        /// </summary>
        [Obsolete("Use Cancel instead")]
        public static void StopMoving()
        {
            Cancel();
        }

        /// <summary>
        /// Ordonne à la plateforme Mozart d'arréter son désir actuel d'atteindre la position indiqué sur l'axe
        /// </summary>
        public static void Cancel()
        {
            // Sent without any state check; it stops the pending move toward the requested surge
            // position.
            ExternalDeviceCommunication.Send("MotionVRPlus.Cancel");
        }
    }
}
