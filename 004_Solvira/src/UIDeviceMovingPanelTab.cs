/*
 * Shifts movingPart 2 units left while the pointer is over this tab and back to 0 when it leaves.
 * The event callbacks set the hover flag, and Update applies it each frame with no easing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UIDeviceMovingPanelTab : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    private RectTransform _rectTransform;
    
    public RectTransform movingPart;

    private bool _hover = false;
    
    public void OnPointerEnter(PointerEventData eventData)
    {
        this._hover = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        this._hover = false;
    }

    // Start is called before the first frame update
    void Start()
    {
        _rectTransform = GetComponent<RectTransform>();
    }

    // Update is called once per frame
    void Update()
    {
        Vector2 dest = new Vector2(_hover ? -2 : 0, 0);

        movingPart.anchoredPosition = dest;
    }


}
