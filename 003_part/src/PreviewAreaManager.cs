/*
 * Keeps a list of CircleZone records in step with the PreviewArea objects it creates from a prefab
 * under this transform. Each addArea overload hooks the new area's update and delete events back
 * to UpdateZone and DeleteZone. Those methods patch the list by Id and then send the whole list
 * out through OnZonesUpdate. InitZones swaps in a list and clears Init, so the next Update calls
 * CreateInitZones once to build an area for each stored zone.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using static RectTransformExtensions;

public class PreviewAreaManager : MonoBehaviour
{
    [SerializeField] private GameObject areaPrefab;
    [SerializeField] private RectTransform Headset;
    [SerializeField] private RectTransform Ground;
    
    private float _panelHeight;
    
    private float _panelWidth;

    /// <summary>
    /// Static, so it is shared by every manager; ResizeArea skips hover highlighting while it is
    /// true.
    /// </summary>
    public static bool GlobalAreaInteraction = false;

    public float PanelHeight
    {
        get => _panelHeight;
        set => _panelHeight = value;
    }

    public float PanelWidth
    {
        get => _panelWidth;
        set => _panelWidth = value;
    }
    
    public List<CircleZone> circleZones;

    public UnityEventZones OnZonesUpdate = new UnityEventZones();
    public UnityEventZone OnZoneDelete = new UnityEventZone();

    /// <summary>
    /// False means the zones in circleZones have no areas built yet; Update checks it every frame.
    /// </summary>
    private bool Init;

    private void Awake()
    {
        if (circleZones == null)
        {
            circleZones = new List<CircleZone>();
        }
    }

    private void Start()
    {
        // Clearing Init here makes the first Update build areas for any zones already in the list
        // at startup.
        Init = false;
    }

    private void Update()
    {
        if (!Init)
        {
            CreateInitZones();
        }
    }

    /// <summary>
    /// The new id is the last zone's Id plus one, so ids [0, 3] give 4 and an empty list starts at
    /// 0. After zone 4 is deleted from [0, 3, 4], the next id is 4 again.
    /// </summary>
    public void addArea(Limb limb)
    {
        var id = 0;
        if (circleZones.Count != 0)
        {
            id = circleZones[circleZones.Count - 1].Id + 1;
        }
        
        addArea(id, limb);
    }

    /// <summary>
    /// The int is cast to Limb with no range check, so 6 becomes Bomb.
    /// </summary>
    public void addArea(int limb)
    {
        addArea((Limb) limb);
    }
    
    /// <summary>
    /// Unlike the CircleZone overload, this one leaves headsetLeftRight, groundTopBottom and
    /// newCircleZone as the prefab sets them. It also listens to OnInit, which, like OnZoneUpdate,
    /// goes to UpdateZone.
    /// </summary>
    public void addArea(int id, Limb limb)
    {
        var area = Instantiate(areaPrefab);
        var previewArea = area.GetComponent<PreviewArea>();
        previewArea.OnInit.AddListener((zone) =>
        {
            UpdateZone(zone);
        });
        var circleZone = new CircleZone(id);
        circleZone.Limb = (int)limb;
        previewArea.CircleZone = circleZone;
        
        circleZones.Add(circleZone);
        
        previewArea.OnZoneUpdate.AddListener((zone) =>
        {
            UpdateZone(zone);
        });
        previewArea.OnZoneDelete.AddListener((zoneId) =>
        {
            DeleteZone(zoneId);
        });
        area.transform.SetParent(transform, false);
    }

    /// <summary>
    /// Pass inCircleZones as true when the zone is already in the list, so it is not added a second
    /// time.
    /// </summary>
    public void addArea(CircleZone circleZone, bool inCircleZones = false)
    {
        var area = Instantiate(areaPrefab);

        var previewArea = area.GetComponent<PreviewArea>();
        previewArea.headsetLeftRight = new Vector2(Headset.GetLeft(), Headset.GetRight());
        previewArea.groundTopBottom = new Vector2(Ground.GetTop(), Ground.GetBottom());
        previewArea.CircleZone = circleZone;
        previewArea.newCircleZone = false;
        if (!inCircleZones)
        {
            circleZones.Add(circleZone);
        }

        previewArea.OnZoneUpdate.AddListener((zone) =>
        {
            UpdateZone(zone);
        });
        previewArea.OnZoneDelete.AddListener((id) =>
        {
            DeleteZone(id);
        });
        area.transform.SetParent(transform, false);
    }

    /// <summary>
    /// The area gets no zone and no listeners, and nothing is added to circleZones.
    /// </summary>
    public void addArea()
    {
        var area = Instantiate(areaPrefab);
        area.transform.SetParent(transform, false);
    }

    private void UpdateZone(CircleZone circleZone)
    {
        // A zone is replaced only when its Id matches; an unknown Id is not added, but the list is
        // still broadcast.
        var idx = circleZones.FindIndex(obj => obj.Id == circleZone.Id);
        if (idx >= 0)
        {
            circleZones[idx] = circleZone;
        }
        
        OnZonesUpdate.Invoke(circleZones);
    }

    public void DeleteZone(int id)
    {
        var idx = circleZones.FindIndex(obj => obj.Id == id);
        if (idx >= 0)
        {
            // The event fires before removal, so listeners receive the zone while it is still in
            // the list.
            OnZoneDelete.Invoke(circleZones[idx]);
            circleZones.RemoveAt(idx);
        }
        OnZonesUpdate.Invoke(circleZones);

    }

    public void CreateInitZones()
    {
        // Init is set before the loop so Update does not rebuild the areas on the next frame.
        Init = true;
        foreach (var zone in circleZones)
        {
            // Passing true keeps addArea from adding to circleZones, which would throw while this
            // foreach runs over it.
            this.addArea(zone, true);
        }

        OnZonesUpdate.Invoke(circleZones);
    }

    public void InitZones(List<CircleZone> circleZones)
    {
        // The caller's list is held by reference, not copied, and areas already built for the old
        // list stay in place.
        this.circleZones = circleZones;
        Init = false;
    }

    public void ClearZones()
    {
        // The array is a snapshot, so areas that remove themselves do not disturb the loop;
        // inactive children are not included.
        var areas = this.GetComponentsInChildren<PreviewArea>();
        foreach (var area in areas)
        {
            area.Delete();
        }
    }
}
