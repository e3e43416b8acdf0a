/*
 * Shows one CircleZone as a UI rectangle inside its parent that can be dragged and resized, and
 * keeps the zone's metric geometry in sync with it. Update calls Init every frame until the parent
 * has a usable size. Init then converts the zone's meters to pixel margins, treating the parent's
 * height as 2.52 m. Pointer handlers either move the rect or, once SelectCorner has set scale
 * flags, drag single edges. OnEndDrag converts the pixels back to meters and raises OnZoneUpdate.
 * A static flag on PreviewAreaManager, shared by all areas, stops other areas from showing their
 * hover frame while one is being manipulated.
 */
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine;
using UnityEngine.UI;
using System;

public class PreviewArea : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// Raised from OnEndDrag with the zone after its center and size have been recomputed from the
    /// rect.
    /// </summary>
    public UnityEventZone OnZoneUpdate = new UnityEventZone();
    /// <summary>
    /// Receives the zone Id just before Delete destroys this object.
    /// </summary>
    public UnityEventZoneId OnZoneDelete = new UnityEventZoneId();
    /// <summary>
    /// Raised once from Init, after a new zone has received its default geometry.
    /// </summary>
    public UnityEventZone OnInit = new UnityEventZone();
    /// <summary>
    /// Raised when a drag or resize ends, and when the pointer leaves while nothing is being moved.
    /// </summary>
    public UnityEvent OnResizeEnd = new UnityEvent();
    public UnityEventBool OnDragEvent = new UnityEventBool();
    public CircleZone CircleZone;

    /// <summary>
    /// Border and corner handles, shown together while the area is hovered and hidden otherwise.
    /// </summary>
    [SerializeField]
    GameObject[] CornersAndBorders = new GameObject[3];
    [SerializeField]
    private Texture2D _textureCursorFingerPointer;
    [SerializeField]
    private Texture2D textureScaleHorizontal;
    [SerializeField]
    private Texture2D textureScaleVertical;
    [SerializeField]
    private GameObject Circle;
    [SerializeField]
    private GameObject DeleteQuad;
    [SerializeField]
    private GameObject IndicatorImage;
    [SerializeField]
    private GameObject Border;
    [SerializeField]
    private GameObject TopLeftCorner;
    [SerializeField]
    private GameObject BottomLeft;
    [SerializeField]
    private GameObject BottomRight;
    /// <summary>
    /// When true, Init replaces the zone's geometry with the default for its Limb and keeps only
    /// its Id.
    /// </summary>
    public bool newCircleZone = true;

    /// <summary>
    /// The scale flags choose which edges OnDrag moves; SelectCorner sets them and OnEndDrag clears
    /// them.
    /// </summary>
    private bool scaleLeft = false;
    private bool scaleRight = false;
    private bool scaleTop = false;
    private bool scaleBottom = false;
    private bool drag = false;
    private bool hover = false;
    public bool Drag { get => drag; set => drag = value; }
    public bool ScaleLeft { get => scaleLeft; set => scaleLeft = value; }
    public bool ScaleRight { get => scaleRight; set => scaleRight = value; }
    public bool ScaleTop { get => scaleTop; set => scaleTop = value; }
    public bool ScaleBottom { get => scaleBottom; set => scaleBottom = value; }
    public Vector2 headsetLeftRight;
    public Vector2 groundTopBottom;
    private RectTransform rect;
    private RectTransform rectParent;
    private float ratio;
    private float parentWidth;
    private float parentHeight;
    public Texture2D TextureCursorFingerPointer { get => _textureCursorFingerPointer; set => _textureCursorFingerPointer = value; }
    private static float averageHeadsetHeight = 1.5f; // in meter
    private static float averageRelatifHeadsetHeight = 1.8f;
    /// <summary>
    /// Smallest width or height, in pixels, that edge resizing allows.
    /// </summary>
    private float minDimension;
    private Vector2 prevMousePosition;
    private Color color;
    private ResizeArea resizeArea;
    private GameObject newObject;
    private Vector2 clickPosition = -Vector2.one;
    private Vector2 offset = Vector2.zero;
    private Vector2 anchorOffset = Vector2.zero;


    /// <summary>
    /// Default geometry for each limb, in meters. Init copies these, so later edits to a zone never
    /// change them, and the Ids here are replaced by the zone's own Id.
    /// </summary>
    public static CircleZone BaseLeftHandZone = CircleZone.FromJson("{\"Id\":2,\"Height\":0.6333053,\"Width\":0.6829556,\"CenterX\":-0.3228259,\"CenterY\":1.255879,\"Limb\":0}");
    public static CircleZone BaseRightHandZone = CircleZone.FromJson("{\"Id\":3,\"Height\":0.6333053,\"Width\":0.6829556,\"CenterX\":0.3228259,\"CenterY\":1.255879,\"Limb\":1}");
    public static CircleZone BaseLeftFootZone = CircleZone.FromJson("{\"Id\":4,\"Height\":0.4998995,\"Width\":0.993798,\"CenterX\":-0.2767721,\"CenterY\":0.2499498,\"Limb\":2}");
    public static CircleZone BaseRightFootZone = CircleZone.FromJson("{\"Id\":5,\"Height\":0.4998995,\"Width\":1.004557,\"CenterX\":0.2713923,\"CenterY\":0.2499499,\"Limb\":3}");
    public static CircleZone BaseHandZone = CircleZone.FromJson("{\"Id\":6,\"Height\":0.8999997,\"Width\":1.336709,\"CenterX\":-0.02430359,\"CenterY\":1.299733,\"Limb\":4}");
    public static CircleZone BaseFootZone = CircleZone.FromJson("{\"Id\":7,\"Height\":0.4998995,\"Width\":1.557216,\"CenterX\":0.004936904,\"CenterY\":0.2499499,\"Limb\":5}");

    /// <summary>
    /// Stays false until Init finds a parent with a non-zero width.
    /// </summary>
    private bool init = false;

    private void Awake()
    {
        // Children stay hidden until Init has placed the rect.
        UpdateStateAllChildren(false);
    }

    private void Init()
    {
        minDimension = 50;
        ratio = averageHeadsetHeight * 1.2f / averageRelatifHeadsetHeight * 100;
        rect = GetComponent<RectTransform>();
        rectParent = gameObject.transform.parent.GetComponent<RectTransform>();
        parentWidth = rectParent.rect.width;
        // Every conversion below divides by the parent's size, so nothing runs until the width is
        // non-zero.
        if (parentWidth != 0)
        {
            init = true;
            parentHeight = rectParent.rect.height;
            color = ((Limb)CircleZone.Limb).GetColor();
            color.a = 0.5f;
            Circle.GetComponent<Image>().color = color;
            DeleteQuad.GetComponent<Image>().color = color;
            IndicatorImage.GetComponent<Image>().sprite = ((Limb)CircleZone.Limb).GetSprite();
            // The Id is read first and restored after the copy. A Limb that matches no case keeps
            // its current geometry.
            if (newCircleZone)
            {
                int id = CircleZone.Id;
                switch ((Limb)CircleZone.Limb)
                {
                    case Limb.LeftHand:
                        CircleZone = new CircleZone(BaseLeftHandZone);
                        break;
                    case Limb.RightHand:
                        CircleZone = new CircleZone(BaseRightHandZone);
                        break;
                    case Limb.RightFoot:
                        CircleZone = new CircleZone(BaseRightFootZone);
                        break;
                    case Limb.LeftFoot:
                        CircleZone = new CircleZone(BaseLeftFootZone);
                        break;
                    case Limb.AnyHand:
                        CircleZone = new CircleZone(BaseHandZone);
                        break;
                    case Limb.AnyFoot:
                        CircleZone = new CircleZone(BaseFootZone);
                        break;
                }
                CircleZone.Id = id;
            }
            OnInit.Invoke(CircleZone);

            // The parent height covers 2.52 m vertically; the horizontal span in meters is
            // widthInMeters, which keeps the parent's aspect ratio.
            float heightInMeters = 2.52f;
            float widthInMeters = heightInMeters / parentHeight * parentWidth;

            // Worked example: a parent of 800 by 504 pixels is 4 m by 2.52 m, so 200 px per meter.
            // For a zone centered at (-0.5, 1.0) and sized 1 by 0.5, the bottom edge at 0.75 m
            // gives a 150 px bottom margin.
            float bot = CircleZone.CenterY - CircleZone.Height / 2;
            float botDiff = parentHeight * bot / heightInMeters;
            rect.SetBottom(botDiff);

            // Same zone: the top edge is at 1.25 m, which leaves 1.27 m above it and a 254 px top
            // margin. Check: 150 + 100 + 254 = 504.
            float up = heightInMeters - (CircleZone.CenterY + CircleZone.Height / 2);
            float upDiff = parentHeight * up / heightInMeters;
            rect.SetTop(upDiff);

            // The x axis in meters is centered on the parent, so the left edge is measured from
            // -widthInMeters/2.
            float left = -widthInMeters / 2 - (CircleZone.CenterX - CircleZone.Width / 2);
            // left is minus the distance from the parent's left edge to the zone's left edge. In
            // the example, -2 - (-1) = -1, which gives a 200 px margin.
            float leftDiff = parentWidth * Math.Abs(left) / widthInMeters;
            rect.SetLeft(leftDiff);

            // Example: 2 - 0 = 2 m to the right edge, a 400 px margin. Check: 200 + 200 + 400 =
            // 800.
            float right = widthInMeters / 2 - (CircleZone.CenterX + CircleZone.Width / 2);
            float rightDiff = parentWidth * right / widthInMeters;
            rect.SetRight(rightDiff);

            // Showing the children also hides the hover frame again until the pointer enters.
            UpdateStateAllChildren(true);
        }
    }

    private void Update()
    {
        if (!init) Init();
    }

    public void Delete()
    {
        // The Id is sent before the object is destroyed, so listeners can drop the matching zone.
        OnZoneDelete.Invoke(CircleZone.Id);
        Destroy(transform.gameObject);
    }

    public void SelectCorner(ResizeCorner corner)
    {
        // Marks an interaction in progress for every area, which blocks their hover frames. The
        // flags set here make the next OnBeginDrag resize rather than move.
        PreviewAreaManager.GlobalAreaInteraction = true;
        switch (corner)
        {
            case ResizeCorner.TopLeft:
                ScaleLeft = true;
                ScaleTop = true;
                break;
            case ResizeCorner.BottomLeft:
                ScaleLeft = true;
                ScaleBottom = true;
                break;
            case ResizeCorner.BottomRight:
                ScaleRight = true;
                ScaleBottom = true;
                break;
            case ResizeCorner.Top:
                ScaleTop = true;
                break;
            case ResizeCorner.Left:
                ScaleLeft = true;
                break;
            case ResizeCorner.Bottom:
                ScaleBottom = true;
                break;
            case ResizeCorner.Right:
                ScaleRight = true;
                break;
            default:
                break;
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        var pos = PointerDataToRelativePos(eventData);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        var pos = PointerDataToRelativePos(eventData);
        offset = pos;
        // As the last sibling, the rect is drawn on top of the other areas.
        transform.SetSiblingIndex(gameObject.transform.parent.transform.childCount - 1);
        color.a = 0.7f;
        Circle.GetComponent<Image>().color = color;
        DeleteQuad.GetComponent<Image>().color = color;
        // Calling OnBeginDrag here means a press alone already sets up a move. OnPointerUp
        // likewise runs OnEndDrag, so a plain click still writes the zone back.
        OnBeginDrag(eventData);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        color.a = 0.5f;
        Circle.GetComponent<Image>().color = color;
        DeleteQuad.GetComponent<Image>().color = color;
        OnEndDrag(eventData);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        transform.SetSiblingIndex(gameObject.transform.parent.transform.childCount - 1);
        color.a = 0.7f;
        Circle.GetComponent<Image>().color = color;
        DeleteQuad.GetComponent<Image>().color = color;
        var posOfMouse = PointerDataToRelativePos(eventData);
        offset = Vector2.zero;
        // Moving is enabled only when no edge has been selected for resizing.
        if (!(ScaleLeft || ScaleRight || ScaleTop || ScaleBottom))
        {
            Drag = true;
            PreviewAreaManager.GlobalAreaInteraction = true;
            // Stored in parent-local coordinates, the same space OnDrag uses for its deltas.
            prevMousePosition = PointerDataToRelativePos(rectParent, eventData);
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        PointerDataToRelativePos(eventData);
        // Pointer position in the parent's local coordinates. The edge code below treats x as the
        // distance from the parent's left edge and -y as the distance from its top.
        var posOfMouse = PointerDataToRelativePos(rectParent, eventData);
        if (Drag)
        {
            var currentMousePosition = PointerDataToRelativePos(rectParent, eventData);
            // Moves by the pointer's change since the last event rather than to its absolute
            // position, so the grab point stays under the pointer.
            var diff = currentMousePosition - prevMousePosition;
            prevMousePosition = currentMousePosition;
            var newPos = rect.anchoredPosition + diff;
            // Clamped so the center stays at least half the rect's size from each parent edge,
            // which keeps the whole rect inside the parent.
            newPos.x = Mathf.Clamp(newPos.x, -rectParent.rect.width / 2 + (rect.rect.width / 2),
                rectParent.rect.width / 2 - (rect.rect.width / 2));
            newPos.y = Mathf.Clamp(newPos.y, -rectParent.rect.height / 2 + (rect.rect.height / 2),
                rectParent.rect.height / 2 - (rect.rect.height / 2));

            // Each axis is updated only while the pointer itself is inside the parent on that
            // axis.
            if (posOfMouse.x > 0 && posOfMouse.x < rectParent.rect.width)
            {
                rect.anchoredPosition = new Vector2(newPos.x, rect.anchoredPosition.y);
            }

            if (posOfMouse.y < 0 && posOfMouse.y > (-rectParent.rect.height))
            {
                rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, newPos.y);
            }

            prevMousePosition = PointerDataToRelativePos(rectParent, eventData);
        }

        if (ScaleLeft)
        {
            float offsetFromParentLeft = posOfMouse.x;
            // A pointer left of the parent pins this edge to the parent's left edge.
            if (offsetFromParentLeft < 0)
            {
                rect.SetLeft(0);
            }
            else
            if (parentWidth - (offsetFromParentLeft - rect.GetRight() + minDimension) < 0)
            {
                rect.SetLeft(parentWidth - (-rect.GetRight() + minDimension));
            }
            else
            {
                rect.SetLeft(offsetFromParentLeft);
            }
        }
        if (ScaleRight)
        {
            // Converted to a right margin. GetLeft is the left margin, so the same minimum-width
            // rule applies from this side.
            float offsetFromParentRight = parentWidth - posOfMouse.x;
            if (offsetFromParentRight < 0)
            {
                rect.SetRight(0);
            }
            else if (parentWidth - (offsetFromParentRight + rect.GetLeft() + minDimension) < 0)
            {
                rect.SetRight(parentWidth - (rect.GetLeft() + minDimension));
            }
            else
            {
                rect.SetRight(offsetFromParentRight);
            }
        }
        if (ScaleTop)
        {
            // Pointer y is negative inside the parent, so its negation is the top margin. The
            // bottom margin from GetBottom caps it so at least minDimension of height remains.
            float offsetFromParentTop = -posOfMouse.y;
            if (offsetFromParentTop < 0)
            {
                rect.SetTop(0);
            }
            else
           if (parentHeight - (offsetFromParentTop + rect.GetBottom() + minDimension) < 0)
            {
                rect.SetTop(parentHeight - (rect.GetBottom() + minDimension));
            }
            else
            {
                rect.SetTop(offsetFromParentTop);
            }
        }
        if (ScaleBottom)
        {
            // Adding parentHeight turns the pointer y into a bottom margin; -GetTop is the top
            // margin.
            float offsetFromParentBottom = posOfMouse.y + parentHeight;
            if (offsetFromParentBottom < 0)
            {
                rect.SetBottom(0);
            }
            else if (parentHeight - (offsetFromParentBottom - rect.GetTop() + minDimension) < 0)
            {
                rect.SetBottom(parentHeight - (-rect.GetTop() + minDimension));
            }
            else
            {
                rect.SetBottom(offsetFromParentBottom);
            }
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        // Releasing the shared flag lets other areas show their frame on hover again.
        PreviewAreaManager.GlobalAreaInteraction = false;
        ScaleBottom = ScaleTop = ScaleRight = ScaleLeft = Drag = false;
        OnResizeEnd.Invoke();
        // The border stays visible while the pointer is still over the area.
        if (!hover)
            BorderAndCornersSetState(false);
        color.a = 0.5f;
        Circle.GetComponent<Image>().color = color;
        DeleteQuad.GetComponent<Image>().color = color;
        // Reverses Init's conversion. For the example rect (left 200, width 200, bottom 150,
        // height 100 px in 800 by 504): CenterX = 4 * (100 + 200 - 400) / 800 = -0.5 and CenterY =
        // 2.52 * (150 + 50) / 504 = 1.0.
        var heightInMeters = 2.52f;
        var widthInMeters = heightInMeters / parentHeight * parentWidth;

        CircleZone.CenterX = widthInMeters * (rect.rect.width / 2 + rect.GetLeft() - parentWidth / 2) / parentWidth;
        CircleZone.CenterY = heightInMeters * (rect.GetBottom() + rect.rect.height / 2) / parentHeight;

        // Uses the same 200 px per meter scale, so 200 px wide becomes 1 m.
        CircleZone.Width = widthInMeters * rect.rect.width / parentWidth;
        CircleZone.Height = heightInMeters * rect.rect.height / parentHeight;

        OnZoneUpdate.Invoke(CircleZone);
    }


    private Vector2 PointerDataToRelativePos(PointerEventData eventData)
    {
        Vector2 pos;
        var mousePos = eventData.position;
        // No camera is passed, which RectTransformUtility treats as a screen-space overlay canvas.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, mousePos, null, out pos);
        return pos;
    }
    /// <summary>
    /// Overload for any RectTransform; OnBeginDrag and OnDrag call it with the parent.
    /// </summary>
    private Vector2 PointerDataToRelativePos(RectTransform rectTransform, PointerEventData eventData)
    {
        Vector2 pos;
        var mousePos = eventData.position;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, mousePos, null, out pos);
        return pos;
    }


    public void OnPointerEnter(PointerEventData eventData)
    {
        // While any area is being moved or resized, the others do not show their frame. The frame
        // is shown before hover is set, because BorderAndCornersSetState does nothing once hover
        // is true.
        if (!PreviewAreaManager.GlobalAreaInteraction)
        {
            BorderAndCornersSetState(true);
            hover = true;
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // During a drag or resize the frame stays up even after the pointer leaves. hover is
        // cleared first so the hide call below is not skipped.
        if (!(Drag || ScaleLeft || ScaleRight || ScaleTop || ScaleBottom))
        {
            hover = false;
            BorderAndCornersSetState(false);
            OnResizeEnd.Invoke();
        }
    }

    private void UpdateStateAllChildren(bool state)
    {
        // Toggles every direct child, including the handles, which are hidden again right after
        // unless the area is hovered.
        foreach (Transform child in transform)
        {
            child.gameObject.SetActive(state);
        }
        BorderAndCornersSetState(false);
    }

    private void BorderAndCornersSetState(bool state)
    {
        // While the area is hovered the handles are left as they are, so only a change of hover
        // state can hide them.
        if (!hover)
        {
            Array.ForEach(CornersAndBorders, corner =>
            {
                corner.SetActive(state);
            });
        }
    }
}
