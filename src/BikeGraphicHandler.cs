/*
 * Logs an error naming its GameObject on Awake and does nothing else.
 */
using UnityEngine;

public class BikeGraphicHandler : MonoBehaviour
{
    private void Awake()
    {
        Debug.LogError("[BIKE GRAPHIC HANDLER] Deprecated, delete this component from '" + gameObject.name + "'.");
    }
}
