/*
 * Lets a UI panel be dragged by the mouse, keeping the offset between panel and cursor that was
 * captured when the drag began.
 */
using UnityEngine;
using UnityEngine.UI;

public class BrodcastPanel : MonoBehaviour {

    private float offsetX, offsetY;

    public void BeginDrag() {
        offsetX = transform.position.x - Input.mousePosition.x;
        offsetY = transform.position.y - Input.mousePosition.y;
    }

    public void OnDrag() {
        transform.position = new Vector3(offsetX + Input.mousePosition.x, offsetY + Input.mousePosition.y);
    }

}
