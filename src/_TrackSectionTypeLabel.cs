using BAG.SXMobile;
using UnityEngine;
using UnityEngine.UI;

public class _TrackSectionTypeLabel : MonoBehaviour {
    public Text label;

    RaceControlHub _hub;

    void Start()
    {
        // Cached once, so the hub singleton must exist when this Start runs.
        _hub = Singleton<RaceControlHub>.Instance;
    }

    void Update()
    {

        label.text = $"On track section: {_hub.PlayerCtrl.CurrentTrackSectionType}";
    }
}
