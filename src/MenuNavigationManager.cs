/*
 * Keeps a name-keyed table of menu panels and switches between them in step with
 * NavigationController's position. Each panel name is split on '_', and the second part,
 * lower-cased, becomes the key. Goto, Back and BackToMainMenu look up the current panel by the
 * position's ToString, so keys have to match navPosition names.
 */
using System.Collections.Generic;
using UnityEngine;

public class MenuNavigationManager : MonoBehaviour
{
	public static MenuNavigationManager Instance;
	public List<GameObject> MenuPanel = new List<GameObject>();
	public Dictionary<string, GameObject> MenuPanelDictionary = new Dictionary<string, GameObject>();



	// Use this for initialization
	void Start ()
	{
		Instance = this;
		for (int i = 0; i < MenuPanel.Count; i++)
		{
			string[] nameParts = MenuPanel[i].name.Split('_');
			// For example, "Panel_Career" is stored as "career"; a name without '_' or a repeated
			// key throws here.
			MenuPanelDictionary.Add(nameParts[1].ToLower(), MenuPanel[i]);
		}
	}

	public void Goto(string panelName, navPosition navPos)
	{
		AudioManager.playEffect("Click_avanti");

		if (MenuPanelDictionary.ContainsKey (panelName)) 
		{
			navPosition pos = NavigationController.Instance.getPosition();
			// Going to the current position does nothing beyond the click sound.
			if (pos != navPos)
			{
				NavigationController.Instance.setPosition(navPos);
				//active next panel
				MenuPanelDictionary[panelName].SetActive (true);
				//deactive current panel
				MenuPanelDictionary[pos.ToString()].SetActive (false);

				//quando vieni da career front end/quickrace a caerrece viene deattivato anche career mode dal path perchè vengono aggiunti all'array dei panel già disabilitati, questo è la soluzione
				if(pos.ToString() == "careerrace")
				{
					MenuPanelDictionary["career"].SetActive (false);
				}
			}

		} 
		else 
		{
			Debug.LogError("[MENU NAVIGATION MANAGER] Cannot go to '" + panelName + "' panel, it wasn't in the MenuPanelDictionary.");
		}
	}

	public void Back()
	{
		AudioManager.playEffect("Click_Back");
		navPosition currentPos = NavigationController.Instance.getPosition();
		MenuPanelDictionary[currentPos.ToString()].SetActive(false);
		// The current panel is hidden before NavigationController.Back moves the position; then
		// the panel for the new position is shown.
		currentPos = NavigationController.Instance.Back();
		MenuPanelDictionary[currentPos.ToString()].SetActive(true);
	}

    public void BackToMainMenu()
    {
        navPosition currentPos = NavigationController.Instance.getPosition();
        MenuPanelDictionary[currentPos.ToString()].SetActive(false);
        MenuPanelDictionary[navPosition.main.ToString()].SetActive(true);
        NavigationController.Instance.setPosition(navPosition.main);
    }

	public void addLoading()
	{
		// The second check also skips a loading panel whose GameObject has been destroyed.
		if (MenuPanelDictionary.ContainsKey ("loading") && MenuPanelDictionary["loading"]) 
		{
			MenuPanelDictionary["loading"].SetActive (true);
		}
	}
	public void removeLoading()
	{
		if (MenuPanelDictionary.ContainsKey ("loading") && MenuPanelDictionary["loading"]) 
		{
			MenuPanelDictionary["loading"].SetActive (false);
		}
	}


}
