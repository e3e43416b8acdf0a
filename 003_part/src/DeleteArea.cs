/*
 * Deletes the linked PreviewArea and its zone whenever this object is clicked.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DeleteArea : MonoBehaviour, IPointerClickHandler
{
    [SerializeField]
    private PreviewArea previewArea;

    public void OnPointerClick(PointerEventData eventData)
    {
        previewArea.Delete();
    }
}
