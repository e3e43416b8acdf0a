using Solvira.Device.External;
using Solvira.Device.External.DataStructures;
using Solvira.Device.External.Platform;
using System;
using UnityEngine;

namespace Solvira.Device.External
{
    /// <summary>
    /// Interface de controle du MotionVR.
    /// Permet d'envoyer des commandes au socket.
    /// </summary>
    public static class MotionVR
    {
        /// <summary>
        /// Retourne les données complementaire du control du MotionVR (min/max amplitude, version)
        /// </summary>
        /// <returns>Les données complementaire du control du MotionVR</returns>
        public static MotionVRExtendedData GetExtendedData()
        {
            // Both this and GetData read the same motionVRData field. Without a manager instance
            // each call returns a fresh default object, so changes to it are not kept.
            return ExternalDeviceManager.Instance?.motionVRData ?? new MotionVRExtendedData();
        }

        /// <summary>
        /// Recupère les données du control du MotionVR (état, amplitude, etc ...)
        /// </summary>
        /// <returns>Les données du control du MotionVR</returns>
        public static MotionVRData GetData()
        {
            return ExternalDeviceManager.Instance?.motionVRData ?? new MotionVRData();
        }

        /// <summary>
        /// (Deprecated) Determine si le controle MotionVR est connecté
        /// </summary>
        /// <returns>True si le control et connecté, False sinon.</returns>
        [Obsolete("Use IsConnected instead !")]
        public static bool IsFound()
        {
            return IsConnected();
        }

        /// <summary>
        /// Determine si le controle MotionVR est connecté
        /// </summary>
        /// <returns>True si le control et connecté, False sinon.</returns>
        public static bool IsConnected()
        {
            // Reports the last state held by the manager; the device is not queried here.
            return GetData().connected;
        }

        /// <summary>
        /// (Deprecated) Determine si MotionVR est prêt à répondre à des instructions
        /// </summary>
        /// <returns>True si Motion est prêt, False sinon.</returns>
        [Obsolete("Use IsStarted instead !")]
        public static bool IsReady()
        {
            return IsStarted();
        }

        /// <summary>
        /// Determine si le MotionVR est actif
        /// A True, les instructions Move aurons pour effet de faire réagir la plateforme
        /// A False, le control de la plateforme est verrouillé
        /// </summary>
        /// <returns>True s'il est actif, False sinon</returns>
        public static bool IsStarted()
        {
            return GetData().started;
        }

        /// <summary>
        /// Determine si MotionVR est en cours d'initialisation
        /// </summary>
        /// <returns>True s'il est en cours d'initialisation, False sinon</returns>
        public static bool IsInitializing()
        {
            return GetData().initializing;
        }

        /// <summary>
        /// Determine si le MotionVR a terminé son initialisation
        /// </summary>
        /// <returns>True s'il est prêt, False sinon</returns>
        public static bool IsInitialized()
        {
            return GetData().initialized;
        }

        /// <summary>
        /// Retrouve les valeurs de l'actuel vecteur de mouvement logique se trouvant dans le processus MotionVR
        /// </summary>
        /// <returns>les valeurs de l'actuel vecteur de mouvement logique</returns>
        public static LogicalModifiers GetModifiers()
        {
            MotionVRData.LogicalModifiers data = GetData().logicalModifiers;
            return new LogicalModifiers(data.pitch, data.roll, data.heave);
        }

        /// <summary>
        /// Retrouve la valeur actuelle de l'axe Pitch
        /// </summary>
        public static float Pitch
        {
            get { return GetData().logicalModifiers.pitch; }
        }

        /// <summary>
        /// Retrouve la valeur actuelle de l'axe Roll
        /// </summary>
        public static float Roll
        {
            get { return GetData().logicalModifiers.roll; }
        }

        /// <summary>
        /// Retrouve la valeur actuelle de l'axe Heave
        /// </summary>
        public static float Heave
        {
            get { return GetData().logicalModifiers.heave; }
        }

        /// <summary>
        /// (Deprecated) Envoi l'actuel vecteur de mouvement vers le controle MotionVR
        /// </summary>
        /// <param name="modifiers">Nouveau vecteur de mouvement</param>
        [Obsolete("Use Move instead !")]
        public static void SendModifiers(LogicalModifiers modifiers)
        {
            Move(modifiers);
        }

        /// <summary>
        /// Envoi l'actuel vecteur de mouvement vers le controle MotionVR
        /// </summary>
        /// <param name="modifiers">Nouveau vecteur de mouvement</param>
        public static void Move(LogicalModifiers modifiers)
        {
            Move(modifiers.Pitch, modifiers.Roll, modifiers.Heave);
        }

        /// <summary>
        /// Envoi un nouveau vecteur de mouvement vers le controle MotionVR
        /// </summary>
        /// <param name="pitch">Modificateur sur l'axe Pitch</param>
        /// <param name="roll">Modificateur sur l'axe Roll</param>
        /// <param name="heave">Modificateur sur l'axe Heave</param>
        public static void Move(float pitch, float roll, float heave)
        {
            // Values are sent as given, with no clamping or scaling on this side.
            ExternalDeviceCommunication.Send("MotionVR.Move", pitch, roll, heave);
        }

        /// <summary>
        /// Retrouve les valeurs du vecteur de mouvement logique à partir des transforms d'une source et d'un modificateur optionel
        /// </summary>
        /// <param name="target">Source</param>
        /// <param name="baseTransform">Modificateur optionel</param>
        public static LogicalModifiers GetLogicalModifiersFromTransform(Transform target, Transform baseTransform = null)
        {
            // Removes the component of point along plane_normal, measured from plane_origin. The
            // normal does not have to be unit length.
            Vector3 ProjectPointOnPlane(Vector3 plane_origin, Vector3 plane_normal, Vector3 point)
            {
                var unitNormal = plane_normal.normalized;
                var distance = Vector3.Dot(point - plane_origin, unitNormal);
                return point - unitNormal * distance;
            }

            // Angle in degrees from "from" to "to" around axis, positive when their cross product
            // points along axis. Parallel or zero-length projections return 0. Example: from up to
            // forward around right gives +90.
            float SignedAngle(Vector3 from, Vector3 to, Vector3 axis)
            {
                Vector3 _from = ProjectPointOnPlane(Vector3.zero, axis, from);
                Vector3 _to = ProjectPointOnPlane(Vector3.zero, axis, to);

                Vector3 cross = Vector3.Cross(_from, _to);
                if (cross == Vector3.zero)
                    return 0;

                float angle = Vector3.Angle(_from, _to);

                if (Vector3.Angle(cross, axis) > 90f)
                    return -angle;

                return angle;
            }

            LogicalModifiers modifiers = new LogicalModifiers(0, 0, 0);

            // Pitch is measured around the target's left axis and roll around its forward axis.
            // Each compares target.up with the reference up (baseTransform.up, or world up)
            // flattened onto that plane.
            Plane r_plane = new Plane(-target.right, Vector3.zero);
            Plane f_plane = new Plane(target.forward, Vector3.zero);
            Vector3 from_r = Vector3.ProjectOnPlane(baseTransform?.up ?? Vector3.up, r_plane.normal);
            Vector3 from_f = Vector3.ProjectOnPlane(baseTransform?.up ?? Vector3.up, f_plane.normal);

            // Each axis is divided by half its maximum amplitude, so half the amplitude maps to 1
            // and nothing is clamped. Example: amplitude 30 with a 15° tilt gives 1, and 20° gives
            // about 1.33. A zero or negative amplitude yields 0 instead of dividing.
            modifiers.Pitch = GetExtendedData().max_pitch_amplitude <= 0 ? 0 : SignedAngle(target.up, from_r, r_plane.normal) / (GetExtendedData().max_pitch_amplitude / 2);
            modifiers.Roll = GetExtendedData().max_roll_amplitude <= 0 ? 0 : SignedAngle(target.up, from_f, f_plane.normal) / (GetExtendedData().max_roll_amplitude / 2);
            // Heave is the vertical offset from baseTransform, or from world y 0, in the unit of
            // max_heave_amplitude. Example: amplitude 0.4 and offset 0.1 give 0.5.
            modifiers.Heave = GetExtendedData().max_heave_amplitude <= 0 ? 0 : (target.position.y - (baseTransform?.position.y ?? 0)) / (GetExtendedData().max_heave_amplitude / 2);

            return modifiers;
        }

        /// <summary>
        /// Retrouve les valeurs du vecteur de mouvement logique à partir de 3 angles différents
        /// </summary>
        /// <param name="pitchAngle">angle pour l'axe Pitch</param>
        /// <param name="rollAngle">angle pour l'axe Roll</param>
        /// <param name="heaveValue">Position pour l'axe Heave</param>
        public static LogicalModifiers GetLogicalModifiersFromAngles(float pitchAngle, float rollAngle, float heaveValue)
        {
            // Divides by the full amplitude rather than half, so 15° with a 30° amplitude gives
            // 0.5 here but 1 from GetLogicalModifiersFromTransform. As there, a zero or negative
            // amplitude yields 0 instead of dividing.
            return new LogicalModifiers(GetExtendedData().max_pitch_amplitude <= 0 ? 0 : pitchAngle / GetExtendedData().max_pitch_amplitude,
                GetExtendedData().max_roll_amplitude <= 0 ? 0 : rollAngle / GetExtendedData().max_roll_amplitude,
                GetExtendedData().max_heave_amplitude <= 0 ? 0 : heaveValue / GetExtendedData().max_heave_amplitude);
        }

        /// <summary>
        /// (Deprecated) Envoi l'actuel vecteur de mouvement vers le controle MotionVR en ignorant les différents amplitude maximal.
        /// Son emploi requiert l'intervention humaine avec prècaution tant les possibilitées peuvent etre dangereuses.
        /// </summary>
        /// <param name="rawModifiers">Nouveau vecteur de mouvement non calibré</param>
        [Obsolete("Use MoveRaw instead !")]
        public static void SendRawModifiers(LogicalModifiers rawModifiers)
        {
            MoveRaw(rawModifiers);
        }

        /// <summary>
        /// Envoi l'actuel vecteur de mouvement vers le controle MotionVR en ignorant les différents amplitude maximal.
        /// Son emploi requiert l'intervention humaine avec prècaution tant les possibilitées peuvent etre dangereuses.
        /// </summary>
        /// <param name="modifiers">Nouveau vecteur de mouvement non calibré</param>
        public static void MoveRaw(LogicalModifiers modifiers)
        {
            MoveRaw(modifiers.Pitch, modifiers.Roll, modifiers.Heave);
        }

        /// <summary>
        /// Envoi un nouveau vecteur de mouvement vers le controle MotionVR en ignorant les différents amplitude maximal.
        /// Son emploi requiert l'intervention humaine avec prècaution tant les possibilitées peuvent etre dangereuses.
        /// </summary>
        /// <param name="pitch">Modificateur sur l'axe Pitch</param>
        /// <param name="roll">Modificateur sur l'axe Roll</param>
        /// <param name="heave">Modificateur sur l'axe Heave</param>
        public static void MoveRaw(float pitch, float roll, float heave)
        {
            // The trailing false is the only difference from Move in what is sent.
            ExternalDeviceCommunication.Send("MotionVR.Move", pitch, roll, heave, false);
        }

        /// <summary>
        /// Determine si le MotionVR utilise le mode Flexible 
        /// Dans ce mode le controle des axes est assisté de facteurs permettant de lisser les mouvements de simulation en fonction de la capacité de la plateforme
        /// </summary>
        /// <returns><b>True</b> si le mode est actif <br></br><b>False</b> si le mode est désactivé</returns>
        public static bool IsFlexibleModeEnabled()
        {
            return GetData().isFlexibleMode;
        }

        /// <summary>
        /// Active le mode Flexible
        /// </summary>
        /// <param name="useFactors">Doit elle utiliser les amplitudes facteurs ?</param>
        public static void EnableFlexibleMode(bool useFactors = true)
        {
            // useFactors travels with the enable command; DisableFlexibleMode sends no second
            // value.
            ExternalDeviceCommunication.Send("MotionVR.FlexibleMode", true, useFactors);
        }

        /// <summary>
        /// Désactive le mode Flexible
        /// </summary>
        public static void DisableFlexibleMode()
        {
            ExternalDeviceCommunication.Send("MotionVR.FlexibleMode", false);
        }

        /// <summary>
        /// Manipule le masque du mode Flexible avec trois valeurs distinctes pour les différents axes
        /// </summary>
        /// <param name="pitch">Masque pour l'axe Pitch</param>
        /// <param name="roll">Masque pour l'axe Roll</param>
        /// <param name="heave">Masque pour l'axe Heave</param>
        public static void SetFlexibleModeMask(float pitch, float roll, float heave)
        {
            // Each mask is clamped to 0..1 before sending. Example: 1.3 becomes 1 and -0.2 becomes
            // 0.
            ExternalDeviceCommunication.Send("MotionVR.SetFlexibleModeMask", Mathf.Clamp01(pitch), Mathf.Clamp01(roll), Mathf.Clamp01(heave));
        }

        /// <summary>
        /// Applique un facteur global aux actuels facteurs du mode Flexible
        /// </summary>
        /// <param name="factor">Facteur global</param>
        public static void SetFactor(float factor)
        {
            // Unlike the mask, the factor is sent unclamped.
            ExternalDeviceCommunication.Send("MotionVR.SetFactor", factor);
        }

        /// <summary>
        /// Remplace les actuels facteurs par ceux donnés en paramètre
        /// </summary>
        /// <param name="factors">Facteurs stockés dans un tableau</param>
        /// <exception cref="ArgumentOutOfRangeException"> Est lancé quand le tableau ne contient pas exactement 7 valeurs</exception>
        public static void SetFactors(float[] factors)
        {
            // Array order is global, front, rear, left, right, top, bottom. Any other length
            // throws before anything is sent, and a null array throws NullReferenceException.
            if (factors.Length == 7)
            {
                SetFactors(new MotionVRExtendedData.AmplitudeFactors
                {
                    global = factors[0],
                    front = factors[1],
                    rear = factors[2],
                    left = factors[3],
                    right = factors[4],
                    top = factors[5],
                    bottom = factors[6],
                });
            }
            else
            {
                throw new ArgumentOutOfRangeException(nameof(factors));
            }
        }

        /// <summary>
        /// Remplace les actuels facteurs par ceux contenus dans un objet
        /// </summary>
        /// <param name="factors">Facteurs</param>
        public static void SetFactors(MotionVRExtendedData.AmplitudeFactors factors)
        {
            // Same seven-value order as the array overload.
            ExternalDeviceCommunication.Send("MotionVR.SetFactors", factors.global, factors.front, factors.rear, factors.left, factors.right, factors.top, factors.bottom);
        }

        /// <summary>
        /// Retrouve la valeur du facteur global
        /// </summary>
        /// <returns>Facteur global</returns>
        public static float GetFactor()
        {
            // Reads the manager's copy of the factors, not the value last sent.
            return GetExtendedData().amplitudeFactors.global;
        }

        /// <summary>
        /// Retrouve la totalité des facteurs
        /// </summary>
        /// <returns>Amplitude facteurs</returns>
        public static MotionVRExtendedData.AmplitudeFactors GetFactors()
        {
            return GetExtendedData().amplitudeFactors;
        }

        /// <summary>
        /// Determine si la plateforme a été mis en statut d'arrêt d'urgence
        /// </summary>
        /// <returns>True si la plateforme a été mis en statut d'arrêt d'urgence, False sinon.</returns>
        public static bool IsEmergencyStopEnabled()
        {
            return GetData().emergencyStop;
        }

        /// <summary>
        /// Déclenche l'arrêt d'urgence de la plateforme en provoquant l'abaissement vers la position basse
        /// </summary>
        public static void SetEmergencyStop()
        {
            // Sent without checking IsConnected or the current stop state.
            ExternalDeviceCommunication.Send("MotionVR.EmergencyStop");
        }

        /// <summary>
        /// Déclenche le relachement de l'arrêt d'urgence, la plateforme basculera dorénavant sous les vecteurs de mouvements de simulation envoyés
        /// </summary>
        public static void ReleaseEmergencyStop()
        {
            ExternalDeviceCommunication.Send("MotionVR.ReleaseEmergencyStop");
        }

        /// <summary>
        /// Déplace la plateforme vers la position à son élévation maximal
        /// </summary>
        public static void MoveEmergencyStop_Top()
        {
            // Separate commands from EmergencyStop and ReleaseEmergencyStop; nothing here checks
            // that the stop is engaged first.
            ExternalDeviceCommunication.Send("MotionVR.EmergencyStop_Top");
        }

        /// <summary>
        /// Déplace la plateforme vers la position à son élévation minimal
        /// </summary>
        public static void MoveEmergencyStop_Bottom()
        {
            ExternalDeviceCommunication.Send("MotionVR.EmergencyStop_Bottom");
        }

    }
}
