using BAG.SXMobile;
using UnityEngine;
using UnityEngine.UI;

public class _BoostValueLabel : MonoBehaviour {
    public Text label;

    RaceControlHub _hub;

    void Start()
    {
        _hub = Singleton<RaceControlHub>.Instance;
    }

    void Update()
    {
        // Skips the update while Stats is null, so the last text stays shown.
        if (_hub.PlayerCtrl.Stats != null) {
            label.text = $"Boost: {_hub.PlayerCtrl.Stats.ActualBoost}";
        }
    }
}
