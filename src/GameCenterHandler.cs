/*
 * Keeps the most recently awoken instance in a static field for global access.
 */
using UnityEngine;

public class GameCenterHandler : MonoBehaviour
{
    public static GameCenterHandler instance;
    void Awake()
    {
        instance = this;
    }
}
