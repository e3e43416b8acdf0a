using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SocialPlatforms;
using Valve.VR;
using Solvira.Device;

using Debug = UnityEngine.Debug;

namespace Solvira.Device.Tracker
{
    /// <summary>
    /// Single persistent instance that keeps one entry per tracker ever seen, keyed by its current
    /// OpenVR device index, until another tracker connects at a disconnected one's index. Every
    /// frame it also moves TrackerBehaviour content onto connected trackers.
    /// </summary>
    public class TrackerManager : PersistentSingleton<TrackerManager>
    {
        #region Struct and class

        /// <summary>
        /// Three-part revision number compared field by field, major first. Used only to decide
        /// whether a new tracker gets the inverted child transform.
        /// </summary>
        [Serializable]
        public class Version
        {
            public int major;
            public int minor;
            public int fix;

            public Version(int major=0, int minor=0, int fix=0)
            {
                this.major = major;
                this.minor = minor;
                this.fix = fix;
            }

            /// <summary>
            /// Expects "major.minor.fix" with integer parts; parts beyond the third are ignored.
            /// Any failure (null, a non-numeric part, fewer than three parts) is logged and yields
            /// 0.0.0, which compares below any nonzero revision. Example: "2.1.0" gives 2.1.0,
            /// "2.1" gives 0.0.0.
            /// </summary>
            public static Version Parse(string version)
            {
                try
                {
                    List<int> parts = version.Split('.').Select(x => int.Parse(x)).ToList();
                    return new Version(parts[0], parts[1], parts[2]);
                } catch (Exception)
                {
                    Debug.Log("Can't parse " + version + " as version number");
                    return new Version(0, 0, 0);
                }
            }

            public static bool operator >(Version v1, Version v2) { return (Compare(v1, v2) > 0); }
            public static bool operator <(Version v1, Version v2) { return (Compare(v1, v2) < 0); }
            public static bool operator >=(Version v1, Version v2) { return (Compare(v1, v2) >= 0); }
            public static bool operator <=(Version v1, Version v2) { return (Compare(v1, v2) <= 0); }
            /// <summary>
            /// Both operands must be non-null: Compare reads their fields directly, so even "v ==
            /// null" dereferences.
            /// </summary>
            public static bool operator ==(Version v1, Version v2) { return (Compare(v1, v2) == 0); }
            public static bool operator !=(Version v1, Version v2) { return (Compare(v1, v2) != 0); }

            /// <summary>
            /// Returns 1, -1 or 0. A later field only counts when all earlier ones are equal, so
            /// 2.0.9 &lt; 2.1.0 and 3.0.0 &gt; 2.9.9.
            /// </summary>
            public static int Compare(Version v1, Version v2)
            {
                int res = 0;
                if (v1.major > v2.major)
                    res = 1;
                else if (v1.major < v2.major)
                    res = -1;
                else
                {
                    if (v1.minor > v2.minor)
                        res = 1;
                    else if (v1.minor < v2.minor)
                        res = -1;
                    else
                    {
                        if (v1.fix > v2.fix)
                            res = 1;
                        else if (v1.fix < v2.fix)
                            res = -1;
                        else
                            res = 0;
                    }
                }
                return res;
            }
        }

        [Serializable]
        public class UnityEventGameObject : UnityEvent<GameObject> { }
        /// <summary>
        /// All three events pass the tracker's Representation, which for inverted trackers is the
        /// innermost child rather than the instantiated prefab root.
        /// </summary>
        public UnityEventGameObject NewTrackerConnected = new UnityEventGameObject();
        public UnityEventGameObject TrackerReconnected = new UnityEventGameObject();
        public UnityEventGameObject TrackerDisconnected = new UnityEventGameObject();

        /// <summary>
        /// A tracker can be connected or disconnected. Both are represented
        /// the same way and for this reason, they are both represented here. 
        /// </summary>
        public struct TrackerInfo
        {
            /// <summary>
            /// Value type: a copy read from the dictionary must be written back after a field
            /// changes, as the disconnect path does.
            /// </summary>
            public bool Connected;              // Is the tracker connected ? Or is it disconnected ?
            public string SerialNumber;         // The serial number of the tracker
            public string HardwareRevision;     // The hardware revision of the tracker
            public GameObject Representation;   // The gameObject representing the tracker
            public SteamVR_TrackedObject TrackedObjectComponent; // The script (from SteamVR package, useful) that is used to track the transform
        }
        #endregion

        #region Private attributes

        [Tooltip("The tracker prefab which will be instantiated when a new tracker is connected(containing for example the model of the tracker)."), SerializeField]
        private GameObject _trackerPrefab;

        // Tous les trackers connectés/déconnectés
        // Le Dictionnary se crée dès le début du jeu et y reste tout le long.
        private Dictionary<uint, TrackerInfo> _trackers = new Dictionary<uint, TrackerInfo>();

        // Utilisé afin de ne pas instancier plusieurs fois le même GameObject
        // à la reconnexion
        private Dictionary<string, uint> _serialNumberToIndex = new Dictionary<string, uint>();

        // L'ancêtre de tous les trackers (le SteamVR_PlayArea), à défaut on
        // les met sous la scène
        private static Transform _trackerContainer = null;
        #endregion

        #region Public attributes

        /// <summary>
        /// While fewer trackers than this are connected, Update rescans the device slots about once
        /// per second. Zero disables the rescans.
        /// </summary>
        public int trackersRequired = 0;
        #endregion

        #region Private methods

        /// <summary>
        /// Auto-find the _trackerContainer
        /// </summary>
        private static Transform TrackerContainer
        {
            get
            {
                // Unity's null check also treats a destroyed play area as null, so a replacement
                // is looked up again. It stays null when the scene has none, and trackers are then
                // created at the scene root.
                if (_trackerContainer == null)
                    _trackerContainer = FindObjectOfType<SteamVR_PlayArea>()?.transform;

                return _trackerContainer;
            }
        }

        // Timer à l'intérieur de l'Update car il doit être incrémenté
        // tout le long du jeu
        private float _timeSinceLastSearch = 0;

        static public bool Verbose
        {
            // False when no project or package data is loaded.
            get { return Tools.Projects.GetProject()?.PackageData?.tracker_verbose ?? false; }
        }
        #endregion

        #region MonoBehaviour

        protected override void Awake()
        {
            base.Awake();

            // base.Awake sets DuplicatedSingleton, so a duplicate returns here without resetting
            // the maps or subscribing.
            if (DuplicatedSingleton) return;
            {
                // A missing prefab is only logged here. Events are still handled, but new trackers
                // are refused until it is set.
                if (_trackerPrefab == null)
                {
                    SolviraPackageDebug.LogError("Can't start trackers detection", "Tracker prefab not set !", "TrackerManager");
                }

                _trackers = new Dictionary<uint, TrackerInfo>();
                _serialNumberToIndex = new Dictionary<string, uint>();

                // Subscribing before Start's scan means devices connecting in between are still
                // reported.
                SteamVR_Events.DeviceConnected.Listen(OnDeviceConnected);
            }
        }

        void Start()
        {
            if (TrackerContainer == null)
            {
                SolviraPackageDebug.LogWarning("Can't find the CameraRig", "Trackers will be created under the scene's root.", Verbose, "TrackerManager");
            }

            // Initial scan for devices already present. Serials already registered are skipped, so
            // a device also reported by the event is not added twice.
            SearchForTrackers();
        }

        void Update()
        {
            // Va déplacer tous les enfants qui ont un script TrackerBehaviaour vers le bon tracker.
            // Vu qu'on va pas crée un nouveau GameObject à chaque reconnexion on peut utiliser ce
            // check.
            // S'il existe un GameObject à ce pseudonyme il va quand même le mettre sous l'ancien GameObject
            // vu que ce GameObject n'est pas détruit)
            if (TrackerContainer)
            {
                // The recursive search also finds content already parented to a tracker, so
                // content follows its slot when trackers come and go.
                foreach (TrackerBehaviour component in GetRecursiveComponentsInChildren<TrackerBehaviour>(TrackerContainer))
                {
                    // component.index counts connected trackers only, in dictionary enumeration
                    // order. Checking the count first keeps GetTrackerInfo from logging an
                    // out-of-range error every frame.
                    var trackerInfo = component.index < GetTrackersCount() ? GetTrackerInfo(component.index) : null;

                    if (trackerInfo.HasValue && trackerInfo.Value.Connected)
                    {
                        component.transform.SetParent(trackerInfo.Value.Representation.transform);
                        component.gameObject.SetActive(true);
                    }
                    else
                    {
                        component.transform.SetParent(TrackerContainer);
                        component.gameObject.SetActive(false);
                    }

                    // The local pose is zeroed every frame, so any offset from the tracker must
                    // live on a child of the TrackerBehaviour object.
                    component.transform.localPosition = Vector3.zero;
                    component.transform.localRotation = Quaternion.identity;
                }
            }

            // The timer only advances while trackers are missing and is reset by
            // SearchForTrackers, so scans run about once per second until enough are connected.
            if (trackersRequired > Count)
            {
                _timeSinceLastSearch += Time.deltaTime;

                if (_timeSinceLastSearch > 1.0f)
                    SearchForTrackers();
            }
        }
        #endregion

        /// <summary>
        /// Nombre de trackers *connectés* uniquement
        /// </summary>
        public static int Count => PersistentSingleton<TrackerManager>.Instance?.GetTrackersCount() ?? 0;

        /// <summary>
        /// Renvoi un tracker à partir de son index (unit32 0 - n)
        /// </summary>
        public static Transform GetTracker(uint index)
        {
            // Index counts connected trackers only, 0 to Count - 1. Anything else returns null
            // without logging.
            if (index >= Count) return null;
            return PersistentSingleton<TrackerManager>.Instance?.GetTracker(index);
        }

        #region Private methods

        /// <summary>
        /// Connected trackers only by default. With showDisconnected, every tracker seen since
        /// Awake that still holds an index.
        /// </summary>
        internal int GetTrackersCount(bool showDisconnected = false)
        {
            return showDisconnected ? _trackers.Count : _trackers.Values.ToList().FindAll(x => x.Connected).Count;
        }

        /// <summary>
        /// Position in the dictionary's value order, filtered to connected trackers unless
        /// showDisconnected. A reconnect removes and re-adds the entry, so the same index can name
        /// a different tracker afterwards.
        /// </summary>
        internal Transform GetTracker(uint index, bool showDisconnected = false)
        {
            if ((index < 0) || (index >= GetTrackersCount(showDisconnected)))
            {
                SolviraPackageDebug.LogError("Can't get tracker", "Index out of range !", "TrackerManager");
                return null;
            }

            return showDisconnected ? _trackers.Values.ToList()[(int)index].Representation?.transform : _trackers.Values.ToList().FindAll(x => x.Connected).ToList()[(int)index].Representation?.transform;
        }

        public TrackerInfo? GetTrackerInfo(uint index, bool showDisconnected = false)
        {
            if ((index < 0) || (index >= GetTrackersCount(showDisconnected)))
            {
                SolviraPackageDebug.LogError("Can't get tracker", "Index out of range !", "TrackerManager");
                return null;
            }

            return showDisconnected ? _trackers.Values.ToList()[(int)index] : _trackers.Values.ToList().FindAll(x => x.Connected).ToList()[(int)index];
        }

        private T[] GetRecursiveComponentsInChildren<T>(Transform transform)
        {
            List<T> components = transform.GetComponents<T>().ToList();

            foreach (Transform child in transform)
            {
                components = components.Union(GetRecursiveComponentsInChildren<T>(child)).ToList();
            }

            return components.ToArray();
        }

        /// <summary>
        /// Est déclenché par le SteamVR pour nous avertir qu'un device
        /// est connecté ou déconnecté.
        /// Le SteamVR_Event.DeviceConnected.Listen est appelé par la méthode
        /// Awake()
        /// </summary>
        private void OnDeviceConnected(int steamVRIndex, bool connected)
        {
            // OpenVR.System is null when no OpenVR runtime is initialized. Nothing is recorded in
            // that case.
            if (OpenVR.System == null)
            {
                SolviraPackageDebug.LogError("Can't initialized TrackerMaganer !",
                    "OpenVR system not found but needed.", "TrackerManager");
                return;
            }

            // SteamVR reports the OpenVR device index, so the cast only changes the type.
            uint openVRIndex = (uint)steamVRIndex;

            if (connected)
            {
                (bool isTracker, ETrackedPropertyError ePropertyError) = IsTracker(openVRIndex);

                // Si le device n'est pas un tracker on skip cette intruction 
                if (!isTracker)
                    return;

                (string serialNumber, ETrackedPropertyError eSerialError) = GetSerialNumber(openVRIndex);
                // The serial number is the identity across reconnects, so a device without one is
                // never registered.
                if (eSerialError != ETrackedPropertyError.TrackedProp_Success)
                {
                    SolviraPackageDebug.LogError("Cannot get informations about connected tracker.", "Reason: " + eSerialError, "TrackerManager");
                    return;
                }

                (string hardwareRevision, ETrackedPropertyError eHardwareError) = GetProperty(openVRIndex, ETrackedDeviceProperty.Prop_HardwareRevision_String);
                // An unreadable revision falls back to the literal tested below, so such trackers
                // get the inverted child transform.
                if (eHardwareError != ETrackedPropertyError.TrackedProp_Success)
                {
                    SolviraPackageDebug.LogWarning("Cannot get hardwareRevision of connected tracker. Set 'ultimateTracker_rev1'.", "Reason: " + eHardwareError, "TrackerManager");
                    hardwareRevision = "ultimateTracker_rev1";
                }

                SolviraPackageDebug.Log("Tracker connected", "Index:" + steamVRIndex + " (" + serialNumber + "/" + hardwareRevision + ")"
                    , Verbose, "TrackerManager");

                TrackerInfo newTracker;
                UnityEventGameObject eventGameObject;

                // Known serial: the existing objects are reused and the entry is re-keyed under
                // the new OpenVR index, which may differ from the previous one.
                if (_serialNumberToIndex.TryGetValue(serialNumber, out uint index))
                {
                    // Le tracker existe déjà... ! On le fait juste réapparître
                    newTracker = _trackers[index];
                    newTracker.Representation.SetActive(true);

                    // Both maps drop the old key here and receive the new one below, keeping them
                    // in step.
                    _trackers.Remove(_serialNumberToIndex[serialNumber]);
                    _serialNumberToIndex.Remove(serialNumber);

                    eventGameObject = TrackerReconnected;
                }
                else
                {
                    // Si le prefab du tracker n'a pas été renseigné, on bloque le script
                    if (_trackerPrefab == null)
                    {
                        SolviraPackageDebug.LogError("Can't instantiate connected tracker", "Tracker prefab not set !"
                            , Verbose, "TrackerManager");
                        return;
                    }

                    // Le tracker ne se trouve nulle part... ! Donc on le reinstantie...
                    newTracker.SerialNumber = serialNumber;
                    newTracker.HardwareRevision = hardwareRevision;
                    // With no play area found the parent is null, and the tracker lands at the
                    // scene root.
                    newTracker.Representation = Instantiate(_trackerPrefab, TrackerContainer);
                    newTracker.Representation.name = _trackerPrefab.name + "_" + serialNumber;
                    // The tracked-object component sits on the prefab root and keeps that root on
                    // the device pose. Representation may later point to a child.
                    newTracker.TrackedObjectComponent = newTracker.Representation.AddComponent<SteamVR_TrackedObject>();

                    eventGameObject = NewTrackerConnected;

                    //http://docs.htcvive.com/beta-1.0.0.0/tracker/hardwareRevisions.html
                    //http://docs.htcvive.com/beta-1.0.0.0/tracker/hardwareRevisions.html

                    Version revision = new Version();

                    try
                    {
                        // Takes five characters starting four past "rev", then removes spaces.
                        // Example: "board rev 2.1.0" has "rev" at 6, so the substring from 10 is
                        // "2.1.0". If "rev" is missing or the text is too short, the exception is
                        // swallowed and revision stays 0.0.0.
                        revision = Version.Parse(hardwareRevision.Substring(hardwareRevision.IndexOf("rev") + 4, 5).Replace(" ", ""));
                    } catch (Exception)
                    {
                    }

                    // Revisions from 2.1.0 on, and the fallback value, get a child rotated 180°
                    // about local Z. Representation then points at the innermost child, so
                    // attached content, events and disconnect deactivation use it while the root
                    // keeps tracking.
                    if ((revision >= new Version(2, 1, 0)) || hardwareRevision == "ultimateTracker_rev1")
                    {
                        var invertedTrackerTransform_Pivot = new GameObject("invertedTrackerTransform_Pivot");
                        invertedTrackerTransform_Pivot.transform.SetParent(newTracker.Representation.gameObject.transform);
                        invertedTrackerTransform_Pivot.transform.localPosition = Vector3.zero;
                        invertedTrackerTransform_Pivot.transform.localEulerAngles = new Vector3(0, 0, 180);
                        invertedTrackerTransform_Pivot.transform.localScale = Vector3.one;

                        var invertedTrackerTransform = new GameObject("invertedTrackerTransform");
                        invertedTrackerTransform.transform.SetParent(invertedTrackerTransform_Pivot.transform);
                        invertedTrackerTransform.transform.localPosition = Vector3.zero;
                        invertedTrackerTransform.transform.localRotation = Quaternion.identity;
                        invertedTrackerTransform.transform.localScale = Vector3.one;

                        newTracker.Representation = invertedTrackerTransform;
                    }
                }

                // Rebinding is needed on reconnect too, because the reused component still holds
                // the old index.
                newTracker.TrackedObjectComponent.SetDeviceIndex(steamVRIndex);
                newTracker.Connected = true;
                // The reconnect branch removed its own old key first. An index still held by
                // another, disconnected tracker passes to this one; that tracker's serial is
                // dropped, so it is registered as new if it comes back.
                if (_trackers.TryGetValue(openVRIndex, out TrackerInfo previousTracker))
                    _serialNumberToIndex.Remove(previousTracker.SerialNumber);
                _trackers[openVRIndex] = newTracker;

                _serialNumberToIndex.Add(newTracker.SerialNumber, openVRIndex);

                // Raised after both maps are updated, so listeners already see the tracker through
                // Count and the lookups.
                eventGameObject.Invoke(newTracker.Representation);
            }
            else
            {
                // Si le tracker est actuellement suivi par le logiciel. La déconnexion
                // n'a pas été faite lors de l'utilisation d'un APP SteamVR ou Solvira ?
                if (_trackers.TryGetValue(openVRIndex, out TrackerInfo oldTracker))
                {
                    SolviraPackageDebug.Log("Tracker disconnected", "Index:" + openVRIndex, Verbose, "TrackerManager");

                    // On le désactive et on lance l'événement correspondant
                    oldTracker.Representation.SetActive(false);
                    oldTracker.Connected = false;

                    // Writing the copy back is what makes Connected false visible to Count and the
                    // lookups. The entry and serial are kept, so a reconnect reuses the same
                    // objects.
                    _trackers[openVRIndex] = oldTracker;

                    TrackerDisconnected.Invoke(oldTracker.Representation);
                }
            }
        }

        /// <summary>
        /// Scanne pour tous les trackers disponibles
        /// </summary>
        private void SearchForTrackers()
        {
            // Resets the Update throttle whichever caller triggers the scan.
            _timeSinceLastSearch = 0f;

            // Il y a 16 ID possibles dans OpenVR
            for (uint i = 0; i < 16; i++)
            {
                (string serialNumber, ETrackedPropertyError eError) = GetSerialNumber(i);
                if (eError == ETrackedPropertyError.TrackedProp_Success)
                {
                    (bool found, ETrackedPropertyError et) = IsTracker(i);
                    // Known serials are skipped, including disconnected ones; those return only
                    // through the connect event. Unknown trackers are passed with their actual
                    // connection state, so a disconnected one is ignored.
                    if (found && !_serialNumberToIndex.ContainsKey(serialNumber))
                        OnDeviceConnected((int)i, IsDeviceConnected(i));
                }
            }
        }

        private static bool IsDeviceConnected(uint openVRIndex)
        {
            return OpenVR.System.IsTrackedDeviceConnected(openVRIndex);
        }

        /// <summary>
        /// Any OpenVR error, including a value too long for the 64-character buffer, yields null
        /// with that error code. Exceptions, such as a missing OpenVR.System, become
        /// InvalidOperation.
        /// </summary>
        private static (string, ETrackedPropertyError) GetSerialNumber(uint openVRIndex)
        {
            try
            {
                StringBuilder stringBuilder = new StringBuilder(64);
                ETrackedPropertyError err = ETrackedPropertyError.TrackedProp_Success;
                OpenVR.System.GetStringTrackedDeviceProperty(openVRIndex, ETrackedDeviceProperty.Prop_SerialNumber_String, stringBuilder, 64, ref err);
                return (err == ETrackedPropertyError.TrackedProp_Success ? stringBuilder.ToString() : null, err);
            }
            catch (Exception)
            {
                return (null, ETrackedPropertyError.TrackedProp_InvalidOperation);
            }
        }

        /// <summary>
        /// Same contract as GetSerialNumber, for any string property.
        /// </summary>
        private static (string, ETrackedPropertyError) GetProperty(uint openVRIndex, ETrackedDeviceProperty property)
        {
            try
            {
                StringBuilder stringBuilder = new StringBuilder(64);
                ETrackedPropertyError err = ETrackedPropertyError.TrackedProp_Success;
                OpenVR.System.GetStringTrackedDeviceProperty(openVRIndex, property, stringBuilder, 64, ref err);
                return (err == ETrackedPropertyError.TrackedProp_Success ? stringBuilder.ToString() : null, err);
            }
            catch (Exception)
            {
                return (null, ETrackedPropertyError.TrackedProp_InvalidOperation);
            }
        }

        /// <summary>
        /// Unlike the two readers above, there is no try/catch here, so a missing OpenVR.System
        /// throws to the caller.
        /// </summary>
        private static (string, ETrackedPropertyError) GetRenderModelName(uint openVRIndex)
        {
            ETrackedPropertyError err = ETrackedPropertyError.TrackedProp_Success;
            StringBuilder stringBuilder = new StringBuilder(64);
            OpenVR.System.GetStringTrackedDeviceProperty(openVRIndex, ETrackedDeviceProperty.Prop_RenderModelName_String, stringBuilder, 64, ref err);
            return (err == ETrackedPropertyError.TrackedProp_Success ? stringBuilder.ToString() : null, err);
        }

        /// <summary>
        /// A device counts as a tracker only if its render model name contains lowercase "tracker"
        /// and its class is GenericTracker or Controller. An unreadable name means not a tracker.
        /// </summary>
        private static (bool, ETrackedPropertyError) IsTracker(uint openVRIndex)
        {
            ETrackedDeviceClass openVRClass = OpenVR.System.GetTrackedDeviceClass(openVRIndex);
            (string RenderModelName, ETrackedPropertyError eError) = GetRenderModelName(openVRIndex);
            if (eError != ETrackedPropertyError.TrackedProp_Success)
                return (false, eError);
            else
                return (RenderModelName.Contains("tracker") && (openVRClass == ETrackedDeviceClass.GenericTracker || openVRClass == ETrackedDeviceClass.Controller), ETrackedPropertyError.TrackedProp_Success);
        }
        #endregion
    }
}
