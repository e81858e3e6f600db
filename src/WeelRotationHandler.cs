/*
 * Spins the object it is attached to at a rate scaled by the bike's current speed over its max
 * speed, and scales a dirt particle system's emission rate and start speed by the same ratio.
 * Start caches the scene name, the BikeController found in a parent, the race hub and the particle
 * base values. Update works only in the scene named "Core" when a controller was found. The
 * controller type decides whether the hub's player data or opponent data is read.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using BAG.SXMobile;

public class WeelRotationHandler : MonoBehaviour {

    private string sceneName = string.Empty;
    public Vector3 rotateDegreesPerSecond;
    public bool isDirtParticle;
    public ParticleSystem DirtParticle;
    private RaceControlHub _hub;
    private float startSpeed;
    private float emissionRate;
    private BikeController bikeController;
    private Scene scene;

    /// <summary>
    /// Reads bikeController on each access, so it must only be used after bikeController has been
    /// checked for null, as Update does.
    /// </summary>
    private BikeControllerType Type
    {
        get
        {
            return bikeController.controllerType;
        }

    }

    // Use this for initialization
    void Start()
    {
        scene = SceneManager.GetActiveScene();
        bikeController = GetComponentInParent<BikeController>();
        sceneName = scene.name;

        // Outside Core, or with no controller, _hub stays null, so Update does nothing and the
        // dirt particles are stopped once here.
        if (sceneName == "Core" && bikeController)
        {
            _hub = RaceControlHub.Instance;
            if (isDirtParticle)
            {
                // These base values are the full-speed amounts that Update later scales by the
                // speed ratio.
                startSpeed = DirtParticle.main.startSpeedMultiplier;
                emissionRate = DirtParticle.emission.rateOverTimeMultiplier;
            }
        } else
        {
            if (DirtParticle)
            {
                DirtParticle.Stop();
            }
        }
        
	}
	
	// Update is called once per frame
	void Update () {

        if (sceneName == "Core" && bikeController && _hub) 
        {
            float maxSpeed;
            float currentSpeed;

            if (Type == BikeControllerType.Player)
            {
                maxSpeed = _hub.PlayerCtrl.baseStats.maxSpeed;
                // While AnimEngulf is set, the speed counts as zero, which stops the wheel and the
                // dirt.
                currentSpeed = _hub.PlayerCtrl.animationHandler.AnimEngulf ? 0 : _hub.PlayerSpeed;

            } else
            {
                maxSpeed = _hub.OpponentCtrl.baseStats.maxSpeed;
                currentSpeed = _hub.OpponentCtrl.animationHandler.AnimEngulf ? 0 : _hub.OpponentSpeed;
            }

            
            // For example, speed 15 with max 30 gives 0.5, so the wheel turns at half of
            // rotateDegreesPerSecond. Multiplying by Time.deltaTime keeps the rotation independent
            // of frame rate.
            var rateOfSpeed = currentSpeed / maxSpeed;
            gameObject.transform.Rotate(rotateDegreesPerSecond * rateOfSpeed * Time.deltaTime);

            if (isDirtParticle)
            {
                if (Type == BikeControllerType.Player)
                {
                    // In the jumpMl status, emission rate and start speed are set to zero whatever
                    // the speed.
                    if (_hub.PlayerCtrl.BikeStatus != BikeController.bikestatus.jumpMl)
                    {
                        DirtParticle.emissionRate = emissionRate * rateOfSpeed;
                        DirtParticle.startSpeed = startSpeed * rateOfSpeed;
                    } else
                    {
                        DirtParticle.emissionRate = 0f;
                        DirtParticle.startSpeed = 0f;
                    }
                   
                } else
                {
                    if (_hub.OpponentCtrl.BikeStatus != BikeController.bikestatus.jumpMl)
                    {
                        DirtParticle.emissionRate = emissionRate * rateOfSpeed;
                        DirtParticle.startSpeed = startSpeed * rateOfSpeed;
                    }
                    else
                    {
                        DirtParticle.emissionRate = 0f;
                        DirtParticle.startSpeed = 0f;
                    }
                }
            }
        }
    }

}
