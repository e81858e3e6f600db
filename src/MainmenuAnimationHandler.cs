using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// MainMenu opening: after a race it reads NavigationDataManager and opens the panel the player came from
/// (career or multiplayer), with the navigation list saved before the race.
/// </summary>
public class MainmenuAnimationHandler : MonoBehaviour
{
    void Start()
    {
        if (NavigationDataManager.OverrideNavigation)
        {
            StartCoroutine(RestoreNavigation());
        }
    }

    IEnumerator RestoreNavigation()
    {
        // MenuNavigationManager builds its panel dictionary in its own Start.
        while (MenuNavigationManager.Instance == null || NavigationController.Instance == null || MenuNavigationManager.Instance.MenuPanelDictionary.Count == 0)
        {
            yield return null;
        }

        NavigationDataManager.OverrideNavigation = false;

        MenuNavigationManager menu = MenuNavigationManager.Instance;
        NavigationController nav = NavigationController.Instance;
        string panelName = NavigationDataManager.panelName;

        if (!menu.MenuPanelDictionary.ContainsKey(panelName))
        {
            Debug.LogError("[MAINMENU ANIMATION HANDLER] No panel '" + panelName + "' to return to.");
            yield break;
        }

        navPosition current = nav.getPosition();
        if (NavigationDataManager.ListaDiNavigazione != null && NavigationDataManager.ListaDiNavigazione.Count > 0)
        {
            nav.ListaDiNavigazione = new List<navPosition>(NavigationDataManager.ListaDiNavigazione);
        }
        nav.setPosition(NavigationDataManager.navPos);

        menu.MenuPanelDictionary[current.ToString()].SetActive(false);
        menu.MenuPanelDictionary[panelName].SetActive(true);
        Debug.Log("[MAINMENU ANIMATION HANDLER] Back to '" + panelName + "'.");
    }
}
