/*
 * Drives a card that flips to its back face when clicked, at a chosen playback speed.
 */
using UnityEngine;
using UnityEngine.UI;

public class NewCardAnimationHandler : MonoBehaviour
{
	public Image imgIcon;
	public GameObject Front, Back;
	public bool rotation;
	public Animation anim;
	/// <summary>
	/// Set by StartAnim and reused for the back half of the flip.
	/// </summary>
	private float speedAutomaticRotation;

	void Start() {
		anim = gameObject.GetComponent<Animation>();
		gameObject.GetComponent<Button>().onClick.AddListener(() => { StartAnim(1.0f); });
	}

	public void StartAnim(float speedRotation)
	{
		speedAutomaticRotation = speedRotation;
		rotation = true;
		gameObject.GetComponent<Animation>().Play("MultiplayerCardRotate");
		// Speed is applied after Play through anim, which Start assigns; calling StartAnim earlier
		// needs anim set in the inspector.
		anim["MultiplayerCardRotate"].speed = speedAutomaticRotation;
	}

	public void ChangeAnim()
	{
		Back.SetActive(true);
		Front.SetActive(false);
		gameObject.GetComponent<Animation>().Play("MultiplayerCardRotateBack");
		anim["MultiplayerCardRotateBack"].speed = speedAutomaticRotation;
		// Clearing the listeners leaves the revealed card unclickable.
		gameObject.GetComponent<Button>().onClick.RemoveAllListeners();
		
	}

	public void SetObj(string iconPath)
	{
        imgIcon.sprite = Resources.Load<Sprite>(iconPath);
    }

}
