using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// MainMenu navigation stack behind MenuNavigationManager. The last entry is the panel on screen; the list
/// starts at main.
/// </summary>
public class NavigationController : MonoBehaviour
{
    public static NavigationController Instance;

    public List<navPosition> ListaDiNavigazione = new List<navPosition> { navPosition.main };

    void Awake()
    {
        Instance = this;
    }

    public navPosition getPosition()
    {
        if (ListaDiNavigazione.Count == 0)
        {
            ListaDiNavigazione.Add(navPosition.main);
        }
        return ListaDiNavigazione[ListaDiNavigazione.Count - 1];
    }

    /// <summary>
    /// A position already in the list cuts the list back to it (main clears the list); a new one is pushed.
    /// </summary>
    public void setPosition(navPosition pos)
    {
        int index = ListaDiNavigazione.IndexOf(pos);
        if (index >= 0)
        {
            ListaDiNavigazione.RemoveRange(index + 1, ListaDiNavigazione.Count - index - 1);
        }
        else
        {
            ListaDiNavigazione.Add(pos);
        }
        Debug.Log("[NAVIGATION CONTROLLER] Position " + pos + " (" + ListaDiNavigazione.Count + " deep)");
    }

    /// <summary>
    /// Pops the current position and returns the one below it (main stays).
    /// </summary>
    public navPosition Back()
    {
        if (ListaDiNavigazione.Count > 1)
        {
            ListaDiNavigazione.RemoveAt(ListaDiNavigazione.Count - 1);
        }
        return getPosition();
    }
}
