using UnityEngine;

namespace BAG.SXMobile
{
    /// <summary>
    /// Central access point of the race scene: the two bikes, their speeds and the race controllers.
    /// </summary>
    public class RaceControlHub : Singleton<RaceControlHub>
    {
        public BikeController PlayerCtrl;
        public BikeController OpponentCtrl;

        /// <summary>
        /// Plain fields, read by other scripts such as the opponent's finish estimate.
        /// </summary>
        public float PlayerSpeed;
        public float OpponentSpeed;
        public float PlayerAcc;

        private RaceController _raceCtrl;
        private TrackController _trackCtrl;
        private ButtonsController _buttonsCtrl;
        private TrackCameraController _trackCameraCtrl;

        /// <summary>
        /// Lazy lookups that include inactive children. A destroyed component compares as null in
        /// Unity, so it is searched for again.
        /// </summary>
        public RaceController RaceCtrl { get { if (!_raceCtrl) _raceCtrl = GetComponentInChildren<RaceController>(true); return _raceCtrl; } }
        public TrackController TrackCtrl { get { if (!_trackCtrl) _trackCtrl = GetComponentInChildren<TrackController>(true); return _trackCtrl; } }
        public ButtonsController ButtonsCtrl { get { if (!_buttonsCtrl) _buttonsCtrl = GetComponentInChildren<ButtonsController>(true); return _buttonsCtrl; } }
        public TrackCameraController TrackCameraCtrl { get { if (!_trackCameraCtrl) _trackCameraCtrl = GetComponentInChildren<TrackCameraController>(true); return _trackCameraCtrl; } }
    }
}
