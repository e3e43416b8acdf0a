/*
 * A handle on a PreviewArea edge or corner. Pressing it tells the area which corner is being
 * resized and marks the handle active. Hovering tints the handle and sets a finger cursor, unless
 * the area is dragging or scaling or GlobalAreaInteraction is set. The tint and cursor revert on
 * pointer exit, unless the handle is active, and always when the area raises OnResizeEnd.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public enum ResizeCorner
{
    TopLeft,
    BottomLeft,
    BottomRight,
    Top,
    Left,
    Bottom,
    Right
}
public class ResizeArea : MonoBehaviour, IPointerDownHandler, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField]
    private PreviewArea previewArea;
    [SerializeField]
    private ResizeCorner _corner;
    
    /// <summary>
    /// While true, moving the pointer off the handle mid-resize keeps the tint and cursor.
    /// </summary>
    private bool _active = false;

    private Image image;

    [SerializeField]
    private Color color = new Color(236/255f, 205/255f, 8/255f);

    public ResizeCorner Corner => _corner;

    public bool Active { get => _active; set => _active = value; }

    public void Start()
    {
        // RevertColor also clears Active, which ends the handle's resize state when the area
        // finishes resizing.
        previewArea.OnResizeEnd.AddListener(RevertColor);
        Active = false;
    }
    
    public void OnPointerDown(PointerEventData eventData)
    {
        previewArea.SelectCorner(Corner);
        Active = true;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!previewArea.Drag && !previewArea.ScaleLeft && !previewArea.ScaleRight && !previewArea.ScaleTop && !previewArea.ScaleBottom && !PreviewAreaManager.GlobalAreaInteraction)
        {
            GetComponent<Image>().color = color;
            Cursor.SetCursor(previewArea.TextureCursorFingerPointer, new Vector2(0.2f, 0f), CursorMode.Auto);
        }
    }
    
    public void OnPointerExit(PointerEventData eventData)
    {
        if (!Active)
        {
            RevertColor();
        }
    }

    private void RevertColor()
    {
        GetComponent<Image>().color = Color.white;
        Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        Active = false;
    }
}
