/*
 * Fills a card's UI from faction data: the name (split into first name and surname when a surname
 * label exists), a shield sprite loaded from Resources by number, and a points label. It also
 * toggles the selection highlights, the win or lose labels, points visibility and button
 * interactivity. Each richer SetCard overload calls the simpler one, then adds one step.
 */
using UnityEngine.UI;
using UnityEngine;

public class FansChallengeCardHandler : MonoBehaviour {
	public Button btn;
	public GameObject[] selection;

	public Text nameText, surnameText;
	public Image numberImg;
	public Text pointsText;

	public GameObject lblWin, lblLose;

	[HideInInspector]
	public int points;

	public void SetCard(FactionCardData factionData)
	{
		SetCard(factionData.name, factionData.number, factionData.points.ToString());
	}
	public void SetCard(FactionCardData factionData, bool selected)
	{
		SetCard(factionData);
		SetSelection(selected);
	}
	public void SetCard(FactionCardData factionData, bool selected, bool win)
	{
		SetCard(factionData, selected);

		// Win and lose labels change only when both are assigned.
		if(lblWin && lblLose)
		{
			lblWin.SetActive(win);
			lblLose.SetActive(!win);
		}
	}
	public void SetCard(string nameToSet, string numToSet, string pointsToSet)
	{
		if (surnameText != null)
		{
			// Needs a space in the name: "Ana Ruiz" gives "Ana" and "Ruiz", while a single word
			// throws at index 1.
			nameText.text 	= nameToSet.Split(' ')[0];
			surnameText.text = nameToSet.Split(' ')[1];
		}
		else
		{
			nameText.text 	= nameToSet;
		}

		numberImg.sprite = Resources.Load<Sprite>("Img/Shields/" + numToSet);

		if(pointsText != null)
		{
			pointsText.text = pointsToSet;
		}
	}
	private void SetPoints()
	{
		if(pointsText != null)
		{
			// With only '#' digits, zero formats as an empty string, and 1234567 becomes
			// "1,234,567".
			pointsText.text = points.ToString("###,###,###,###,###");
		}
	}
	public void SetPoints(int pointsToSet)
	{
		points = pointsToSet;
		SetPoints();
	}

	public void ActivatePoints(bool active)
	{
		if (pointsText != null)
		{
			pointsText.gameObject.SetActive(active);
		}
	}

	public void SetSelection(bool active)
	{
		if (selection != null)
		{
			for (int s = 0; s < selection.Length; s++)
			{
				selection[s].SetActive(active);
			}
		}
	}
	
	public void ButtonInteractable(bool interactable)
	{
		if (btn)
		{
			btn.interactable = interactable;
		}
	}
}
