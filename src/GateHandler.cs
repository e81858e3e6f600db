/*
 * Fires the open trigger on every assigned gate Animator once. The open flag makes any later call
 * do nothing.
 */
using UnityEngine;

public class GateHandler : MonoBehaviour
{
    static GateHandler instance;

    [SerializeField] Animator[] gates;

    bool open;

    void Awake()
    {
        instance = this;
    }
    void OnDestroy()
    {
        // Clear the field only if this is still the registered instance, so a newer one is not
        // wiped.
        if (instance == this)
            instance = null;
    }

    public static void OpenGates()
    {
        instance._OpenGates();
    }

    void _OpenGates()
    {
        if (open) return;
        open = true;

        for (int i = 0; i < gates.Length; i++)
        {
            gates[i].SetTrigger("open");
        }
    }
}
