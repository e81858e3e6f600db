using BAG.SXMobile;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class _AccSpeedLabel : MonoBehaviour {
    public Text label;

    void Start()
    {
    }

    void Update()
    {
        // Rebuilt every frame from the hub singleton. RequireComponent only ensures a Text exists,
        // so the label field still has to be assigned.
        label.text = $"Speed: {Singleton<RaceControlHub>.Instance.PlayerSpeed}" +
            $"\nMax Speed:{Singleton<RaceControlHub>.Instance.PlayerCtrl.Stats.MaxSpeed}" +
            $"\nAcc: {Singleton<RaceControlHub>.Instance.PlayerAcc}" +
            $"\nBoost: {Singleton<RaceControlHub>.Instance.PlayerCtrl.Stats.ActualBoost}" +
            $"\nGrip: {Singleton<RaceControlHub>.Instance.PlayerCtrl.Stats.Grip}";
    }
}
