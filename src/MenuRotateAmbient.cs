/*
 * Spins the object about its vertical axis: dragging a touch turns it, and without touch it keeps
 * turning.
 */
using UnityEngine;

public class MenuRotateAmbient : MonoBehaviour {

	float direction = 0;
	float speed = 0.1f;

	// Update is called once per frame
	void Update () {
		if ( Input.touchCount > 0 )
		{
			if(Input.GetTouch(0).phase == TouchPhase.Ended)
			{
			}
			else if(Input.GetTouch(0).phase == TouchPhase.Moved)
			{
				Vector2 delta = Input.GetTouch(0).deltaPosition;
				direction = -delta.x;
				transform.Rotate(0, -delta.x * speed, 0);
			}
		} 
		else 
		{
			// Without touch, direction moves 1 per frame toward -1 or 1 by its sign, so a swipe
			// coasts down to a steady spin; 0 jumps to 1.
			if(direction < 0)
			{
				if(direction < -1)
				{
					direction += 1;
				}
				else
				{
					direction = -1;
				}
			}
			else if(direction > 1)
			{
				direction -= 1;
			}
			else
			{
				direction = 1;
			}
			transform.Rotate(0, direction* speed, 0);
		}
	}
}
