using System.Collections.Generic;

using UnityEngine;
using UnityEngine.EventSystems;

using UnityEngine.UI;

public class NavigationDataManager : MonoBehaviour
{
    // this lets us easily pass some data to MainmenuAnimationHandler to edit it without using an Instance
    public static bool OverrideNavigation = false; // does MainmenuAnimationHandler use the following data?
    public static navPosition navPos;
    /// <summary>
    /// Static, so it survives scene loads. It holds the navigation list stored before matchmaking.
    /// </summary>
    public static List<navPosition> ListaDiNavigazione = new List<navPosition>();
    public static string panelName = string.Empty;

}
