/*
 * Spins the target about its local up axis while the pointer drags over this object.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DragObjectToRotate : MonoBehaviour, IDragHandler
{
    [SerializeField]
    Transform targetTransform;

    public void OnDrag(PointerEventData eventData)
    {
        // The drag delta is divided by frame time, so a 10 px drag in a 0.02 s frame turns -2.5
        // degrees; dragging right turns negative.
        targetTransform.Rotate(Vector3.up, eventData.delta.x / Time.deltaTime * -0.005f);
    }
}
