/*
 * Drives one bike's rider and bike Animator parameters, its engine sound simulator and, for the
 * player's bike only, a motion blur effect. Each frame Update reads boost state and speed for this
 * bike's side, player or opponent, from the race hub. It then calls AnimateBike, which turns the
 * bike's track status into one-shot jump triggers, a smoothed steering value, a boost wheelie and
 * whip poses. Audio and blur update every frame, but UpdateAudio does nothing until InitAudio has
 * loaded and started the engine simulator. ForceWhip, FishTail, the engulf methods and BlurForTime
 * are public entry points for one-off effects.
 */
using BAG.SXMobile;
using CrankcaseAudio.Unity;
using System.Collections;
using UnityEngine;

public class AnimationHandler : MonoBehaviour
{
    #region Properties

    /// <summary>
    /// Resolved through the singleton on every access rather than cached, so the hub is looked up
    /// again each time it is read.
    /// </summary>
    private RaceControlHub Hub { get { return Singleton<RaceControlHub>.Instance; } }
    private Animator AnimBike { get { return bikeController.AnimBike; } }
    private Animator AnimRider { get { return bikeController.AnimRider; } }
    /// <summary>
    /// IsPlayer and AccDown pick the player's or the opponent's button state, so the same component
    /// serves both bikes.
    /// </summary>
    private bool IsPlayer => bikeController.controllerType == BikeControllerType.Player;
    private bool AccDown => IsPlayer ? Hub.ButtonsCtrl.IsAccDown : Hub.ButtonsCtrl.IsOpponentAccDown;

    #endregion

    #region Start/Update

    [Header("References")]
    [SerializeField] private BikeController bikeController;
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private REVEnginePlayer engineSimulator;
    [SerializeField] private REVPhysicsSimulator physicsSimulator;
    [SerializeField] private CoolMotionBlur motionBlur;
    [SerializeField] private TrailRenderer[] trailRends;

    [Header("Motion Blur")]
    [SerializeField] private float mbTime = 0.5f;

    [Header("Whip")]
    [SerializeField] private AnimationCurve whipAnimCurve;

    private void Start()
    {
        // Falls back to a sibling BikeController when none is assigned, then registers this
        // handler on it so the controller can call back into it.
        if (!bikeController) bikeController = GetComponent<BikeController>();

        bikeController.animationHandler = this;
    }

    private void Update()
    {
        // Animation runs only while the race is ongoing and the hub and both Animators exist. The
        // else branch logs only a missing hub or controller, so a race that is simply not ongoing
        // passes silently.
        if (Hub && AnimBike && AnimRider && Hub.RaceCtrl.RaceStatus == RaceStatus.Ongoing)
        {
            if (bikeController.controllerType == BikeControllerType.Player)
            {
                boosting = Hub.ButtonsCtrl.IsBoostDown;
                AnimateBike(Hub.PlayerCtrl, Hub.PlayerSpeed);
            }
            else
            {
                boosting = Hub.ButtonsCtrl.IsOpponentBoostDown;
                AnimateBike(Hub.OpponentCtrl, Hub.OpponentSpeed);
            }
        }
        else
        {
            if (!Hub) Debug.LogError("[ANIMATION HANDLER] Hub is null.");
            if (!bikeController) Debug.LogError("[ANIMATION HANDLER] BikeController is null.");
        }

        // Audio and blur are updated outside the race check, so they keep running before and after
        // the race.
        UpdateAudio();
        UpdateMotionBlur();
    }

    public void InitAnim()
    {

    }
    #endregion


    #region Animations control

    /// <summary>
    /// Pitch in degrees that the bike's x rotation is smoothed toward while mid-jump.
    /// </summary>
    private float rotTargetJump = -20f;
    private float bikeRotVelocity = 0f;
    /// <summary>
    /// Steering blend sent to both Animators, moved in steps of 0.025 per call and held roughly
    /// within -1 to 1.
    /// </summary>
    private float direction = 0f;
    /// <summary>
    /// Latches that make each jump trigger fire once per phase instead of on every frame the status
    /// persists.
    /// </summary>
    private bool jumpStart = false;
    private bool jumpMiddel = false;
    private bool jumpEnd = false;
    private bool fishTail = false;
    private bool whipForced = false;
    private int whipVariation = 0;
    private float whipSpeed = 1f;
    /// <summary>
    /// Position along whipAnimCurve. It rises while the whip is held and falls when released,
    /// clamped to the curve's last key time.
    /// </summary>
    private float whipTiming = 0f;
    /// <summary>
    /// Boost wheelie blend from 0 to 1, added on top of the normalised speed.
    /// </summary>
    private float weelie = 0f;
    private float weelieVel = 0f;
    private float weelieTimeUp = 0.4f;
    private float weelieTimeDown = 1.3f;
    private bool boosting = false;
    private bool isEngulfed = false;

    private void AnimateBike(BikeController bike, float CurSpeed)
    {
        

        float MinSpeed = bike.baseStats.minSpeed;
        float accStep = bike.baseStats.acceleration;

        if (isEngulfed)
        {
            AnimBike.SetFloat("speed", 0f);
            AnimRider.SetFloat("speed", 0f);
        }
        else
        {
            // Speed is normalised against minSpeed plus acceleration. For example, with minSpeed
            // 10, acceleration 5 and speed 12, spd is 0.8.
            float spd = CurSpeed / (accStep + MinSpeed);

            // Eases toward 1 over about 0.4 s while boosting and back to 0 over about 1.3 s, so
            // the wheelie rises fast and settles slowly.
            weelie = Mathf.Clamp01(Mathf.SmoothDamp(weelie, boosting ? 1 : 0, ref weelieVel, boosting ? weelieTimeUp : weelieTimeDown));

            // The clamped speed plus the wheelie gives a parameter range of 0 to 2. The earlier
            // example with a full wheelie sends 1.8.
            AnimBike.SetFloat("speed", Mathf.Clamp01(spd) + weelie);
            AnimRider.SetFloat("speed", Mathf.Clamp01(spd) + weelie);
        }

        // From centre, 40 calls turn the bike fully left. Statuses not listed here leave direction
        // unchanged.
        if (bike.BikeStatus == BikeController.bikestatus.curveSx)
        {
            if (direction > -1f)
            {
                direction -= 0.025f;
            }
        }
        else if (bike.BikeStatus == BikeController.bikestatus.curveDx)
        {
            if (direction < 1f)
            {
                direction += 0.025f;
            }
            else
            {
                direction = 1f;
            }
        }
        else if (bike.BikeStatus == BikeController.bikestatus.curveMl)
        {
            // A straight section returns the steering toward centre but stops inside a ±0.1 band
            // without snapping. Only status none sets it to exactly 0.
            if (direction < -0.1f)
            {
                direction += 0.025f;
            }
            else if (direction > 0.1f)
            {
                direction -= 0.025f;
            }
        }
        else if (bike.BikeStatus == BikeController.bikestatus.none)
        {
            if (direction < -0.1f)
            {
                direction += 0.025f;
            }
            else if (direction > 0.1f)
            {
                direction -= 0.025f;
            }
            else
            {
                direction = 0f;
            }
        }
        else if (bike.BikeStatus == BikeController.bikestatus.jumpStart)
        {
            // Resets jumpEnd so the coming landing can fire. It also sends the whip variation
            // picked at the previous landing.
            if (!jumpStart)
            {
                AnimRider.SetTrigger("jumpStart");
                AnimBike.SetTrigger("jumpStart");

                jumpStart = true;
                jumpEnd = false;
                AnimRider.SetFloat("whipVariation", whipVariation);
                AnimBike.SetFloat("whipVariation", whipVariation);
            }
        }
        else if (bike.BikeStatus == BikeController.bikestatus.jumpMl)
        {
            if (!jumpMiddel)
            {
                AnimRider.SetTrigger("jumpMiddle");
                AnimBike.SetTrigger("jumpMiddle");

                jumpMiddel = true;
            }
        }
        else if (bike.BikeStatus == BikeController.bikestatus.jumpEnd)
        {
            if (!jumpEnd)
            {
                AnimRider.SetTrigger("jumpEnd");
                AnimBike.SetTrigger("jumpEnd");

                jumpMiddel = false;
                jumpStart = false;
                jumpEnd = true;
                // An integer from 0 to 3 that picks the whip pose for the next jump.
                whipVariation = UnityEngine.Random.Range(0, 4);
                // A forced whip keeps its timing and pose through this landing and ends there; only
                // an input-driven whip is reset to 0.
                if (!whipForced)
                {
                    whipTiming = 0f;
                    AnimBike.SetFloat("whip", whipTiming);
                    AnimRider.SetFloat("whip", whipTiming);
                }
                whipForced = false;

                // Cleared on landing so the controller's projection plane is reset once per jump.
                bike.ProjectPlaneNormal = Vector3.zero;
            }

            // Runs on every frame of the landing status, easing the bike's pitch back to level at
            // a rate of ten times the frame time.
            AnimBike.transform.rotation = Quaternion.Euler(
                new Vector3(Mathf.LerpAngle(AnimBike.transform.rotation.eulerAngles.x, 0, Time.deltaTime * 10f),
                AnimBike.transform.rotation.eulerAngles.y, AnimBike.transform.rotation.eulerAngles.z));

        }

        AnimBike.SetFloat("direction", direction);
        AnimRider.SetFloat("direction", direction);

        if (jumpMiddel)
        {
            if (!whipForced)
            {
                // A mid-jump whip follows the whip button of this bike's side, unless ForceWhip
                // has taken over, in which case it is held down.
                Whip(IsPlayer ? Hub.ButtonsCtrl.IsWhipDown : Hub.ButtonsCtrl.IsOpponentWhipDown);
            }
            else
            {
                Whip(true);
            }

            // Smoothly damps the pitch toward rotTargetJump over about 0.2 s while airborne.
            AnimBike.transform.rotation = Quaternion.Euler(new Vector3(Mathf.SmoothDampAngle(AnimBike.transform.rotation.eulerAngles.x, rotTargetJump, ref bikeRotVelocity, 0.2f), AnimBike.transform.rotation.eulerAngles.y, AnimBike.transform.rotation.eulerAngles.z));

            if (fishTail)
            {
                // Keeps the fishtail pose off in the air; the fishTail flag itself stays set until
                // StopFishTail runs.
                AnimBike.SetBool("fishTail", false);
            }
        }
    }

    /// <summary>
    /// Puts the handler into the mid-jump state whatever the track status, so AnimateBike keeps
    /// whipping each frame until the next landing. whipSpeed keeps this multiplier afterwards
    /// because only this method sets it.
    /// </summary>
    public void ForceWhip(float whipSpeedMultiplier = 1f)
    {
        this.whipForced = true;
        this.jumpMiddel = true;
        this.whipSpeed = whipSpeedMultiplier;
        AnimBike.SetTrigger("jumpMiddle");
        AnimRider.SetTrigger("jumpMiddle");
        Whip(true);
    }

    public void Whip(bool whip)
    {
        // With a last key at 0.5 s, whipSpeed 2 and a 0.02 s frame, whipTiming moves 0.04 per
        // frame and reaches the end in 13 frames. The curve needs at least one key, or the
        // last-key lookup fails.
        whipTiming = Mathf.Clamp(whipTiming + (whip ? 1f : -1f) * Time.deltaTime * whipSpeed, 0f, whipAnimCurve.keys[whipAnimCurve.length - 1].time);
        float whipValue = Mathf.Clamp01(whipAnimCurve.Evaluate(whipTiming));

        AnimBike.SetFloat("whip", whipValue);
        AnimRider.SetFloat("whip", whipValue);
    }


    /// <summary>
    /// The flag blocks overlapping requests. Stop is scheduled for the given time even when Start
    /// declines to show the pose.
    /// </summary>
    public void FishTail(float time = 1f)
    {
        if (!fishTail)
        {
            fishTail = true;
            Invoke("StartFishTail", 0f);
            Invoke("StopFishTail", time);
        }
    }

    private void StartFishTail()
    {

        // The fishtail pose is shown only on landing or with no status. Otherwise the flag is
        // cleared so a later request can try again.
        if (bikeController.BikeStatus == BikeController.bikestatus.jumpEnd || bikeController.BikeStatus == BikeController.bikestatus.none)
        {
            AnimBike.SetBool("fishTail", true);
        }
        else
        {
            fishTail = false;
        }
    }

    private void StopFishTail()
    {
        fishTail = false;
        AnimBike.SetBool("fishTail", false);
    }

    /// <summary>
    /// The trigger goes to the rider only. While engulfed, AnimateBike sends speed 0 to both
    /// Animators.
    /// </summary>
    public void AnimEngulfStart()
    {
        AnimRider.SetTrigger("isEngulfed");
        isEngulfed = true;
    }

    public void AnimEngulfStop()
    {
        isEngulfed = false;
    }
    public bool AnimEngulf
    {
        get
        {
            return isEngulfed;
        }
    }
    #endregion

    #region Audio


    /// <summary>
    /// Any failure, including a missing sound resource thrown by LoadEngine, is logged and
    /// swallowed, leaving the engine not running so UpdateAudio stays idle.
    /// </summary>
    public void InitAudio()
    {
        try
        {
            // The bike category selects which of two sound-bank resources to load.
            string soundBank = bikeController.baseStats.category == BikeCategory.Class250 ? "Kawasaki_250_AI" : "Kawasaki_450_AI";

            LoadEngine(soundBank);
            StartEngine();
        }
        catch (System.Exception ex)
        {
            Debug.LogError(ex.ToString());
        }
    }

    private float engineRpmIdle = 0.7f;
    private float engineRpm = 0f;
    private int engineGear = 1;
    private int engineGearMax = 5;

    private void UpdateAudio()
    {
        if (engineSimulator.State != REVEnginePlayer.eState.Running)
            return;
        if (AudioManager.sfxOn)
        {
            engineSimulator.Volume = 1f;

            float throttleTarget = 0f;
            // Full throttle is 2 while accelerating; off-throttle is -1 on a jump start section
            // and -0.5 elsewhere. The raw value drives rpm.
            if (AccDown) throttleTarget = 2f;
            else if (bikeController.CurrentTrackSectionType == TrackSectionType.JumpStart) throttleTarget = -1f;
            else throttleTarget = -0.5f;

            // The simulator never receives a negative throttle; off-throttle values reach it as 0.
            engineSimulator.Throttle = Mathf.Clamp(throttleTarget, 0f, 10f);
            engineSimulator.Velocity = bikeController.AbsSpeed * 4f;

            // At throttle 2, rpm climbs 0.8 per second. At -0.5, it falls 0.2 per second.
            engineRpm += throttleTarget * Time.deltaTime * 0.4f;

            // Gear changes happen only when the simulator velocity is above 20, that is AbsSpeed
            // above 5. Below that, rpm is not carried between gears and stays within 0..1.
            if (bikeController.AbsSpeed * 4f > 20f)
            {
                // First gear never drops below the idle rpm of 0.7 while moving.
                if (engineGear == 1 && engineRpm < engineRpmIdle)
                {
                    engineRpm = engineRpmIdle;
                }

                if (engineRpm > 1f)
                {
                    if (engineGear < engineGearMax)
                    {
                        // Upshifting carries the excess over: gear 2 at rpm 1.05 becomes gear 3 at
                        // 0.05.
                        engineRpm--;
                        engineGear = Mathf.Clamp(engineGear + 1, 1, engineGearMax);
                    }
                    else
                    {
                        engineRpm = Mathf.Clamp01(engineRpm);
                    }
                }
                else if (engineRpm < 0f)
                {
                    if (engineGear > 1)
                    {
                        // Downshifting from below 0 adds 0.8, so rpm -0.1 in gear 3 becomes 0.7 in
                        // gear 2.
                        engineRpm += 0.8f;
                        engineGear = Mathf.Clamp(engineGear - 1, 1, engineGearMax);
                    }
                    else
                    {
                        engineRpm = Mathf.Clamp01(engineRpm);
                    }
                }
            }
            else
            {
                engineRpm = Mathf.Clamp01(engineRpm);
            }

            if (engineRpm >= 1f)
            {
                // At the top of the range, rpm is pulled back by a random 0.05 to 0.15, which
                // makes a limiter flutter in top gear.
                engineRpm = Mathf.Clamp01(engineRpm) - UnityEngine.Random.Range(0.05f, 0.15f);
            }

            engineSimulator.Rpm = engineRpm;
            engineSimulator.Gear = engineGear;
        }
        else
        {
            engineSimulator.Volume = 0f;
        }
    }

    private void LoadEngine(string filePath)
    {
        Debug.Log("[ANIMATION HANDLER] Loading engine sound: '" + filePath + "'.");
        byte[] data = null;

        //Read model file
        TextAsset asset = Resources.Load<TextAsset>(filePath);
        if (asset == null)
        {
            throw new UnityException("No asset:" + filePath);
        }
        data = asset.bytes;

        // The local reference is dropped before unloading so the text asset is no longer held; the
        // byte array is kept.
        asset = null;

        //make sure memory free
        Resources.UnloadUnusedAssets();

        //Load in Model file data
        engineSimulator.LoadModelFileData(data);

        engineSimulator.Volume = 1f;

        // The physics simulator is loaded only when the sound model carries control data.
        if (engineSimulator.PhysicsControlData != null)
        {
            physicsSimulator.LoadWithPhysicsControlData(engineSimulator.PhysicsControlData);
        }
    }

    private void StartEngine()
    {

        //Start the engine
        if (physicsSimulator != null)
            physicsSimulator.StartEngine();

        if (engineSimulator != null)
            engineSimulator.StartEngine();

        // Starts the engine muted when sound effects are off; UpdateAudio keeps it at volume 0
        // while they stay off.
        if (!AudioManager.sfxOn && engineSimulator != null)
        {
            engineSimulator.Volume = 0f;
        }
    }

    public void StopEngine()
    {
        engineSimulator.PauseEngine();
    }

    public void SetAudioVolume(float v)
    {
        audioSource.volume = v;
    }

    #endregion

    #region Motion Blur

    private float mbTarget = 0f;
    private float mbCurrent = 0f;
    private float mbVel = 0f;
    private IEnumerator mbCoroutine;

    private void UpdateMotionBlur()
    {
        // Blur is applied only on the player's bike and only when a blur component is assigned.
        if (!motionBlur || !IsPlayer)
            return;

        if (boosting)
        {
            mbTarget = motionBlur.Strength;
        }
        else if (mbCoroutine == null)
        {
            mbTarget = 0f;
        }

        mbCurrent = Mathf.SmoothDamp(mbCurrent, mbTarget, ref mbVel, mbTime);

        motionBlur.SetStrength(mbCurrent);

        // The component is switched on and off around a 0.001 threshold, so it is disabled once
        // the damped strength has all but faded.
        if (mbCurrent > 0.001f && !motionBlur.enabled)
        {
            motionBlur.enabled = true;
        }
        else if (mbCurrent < 0.001f && motionBlur.enabled)
        {
            motionBlur.enabled = false;
        }
    }

    public void BlurForTime(float duration)
    {
        if (!motionBlur || bikeController.controllerType != BikeControllerType.Player)
            return;

        // Any earlier timed blur is stopped, so the duration counts from the latest call.
        if (mbCoroutine != null)
            StopCoroutine(mbCoroutine);

        mbCoroutine = MotionBlur(duration);

        StartCoroutine(mbCoroutine);
    }

    private IEnumerator MotionBlur(float duration)
    {
        mbTarget = motionBlur.Strength;

        yield return new WaitForSeconds(duration);

        mbTarget = 0f;
        // Clearing the field lets UpdateMotionBlur drop the target again when not boosting.
        mbCoroutine = null;
    }

    #endregion

    private void UpdateTrailRends()
    {
        for (int i = 0; i < trailRends.Length; i++)
        {
            // Trail lifetime in seconds follows the blur ratio. For example, blur at half of full
            // strength gives 0.5 s trails.
            trailRends[i].time = mbCurrent / motionBlur.Strength;
        }
    }

}
