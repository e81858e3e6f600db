/*
 * Shows the end-of-race scene. Other code reaches it through the static instance and calls
 * SetEndstage, which builds the bike for a rider and triggers its win or lose animation. On a win
 * only, it also turns on each victory particle object.
 */
using UnityEngine;
using UnityEngine.UI;

public class EndGameStage : MonoBehaviour {
    public static EndGameStage instance;
    [SerializeField]
    BikeBuilder bikeBuilder;
    [SerializeField]
    GameObject[] particlesVictory;
    private enum State
    {
        Win,
        Lose
    }
    private void Awake() 
    {
        instance = this;
    }
    private void OnDestroy()
    {
        // Clears the shared reference only if a newer instance has not already replaced it.
        if (instance == this)
        {
            instance = null;
        }
    }
    public void SetEndstage(RiderScriptableObject rider, bool victory)
    {
        SetBike(rider, victory);
        if(victory){
            SetParticlesVictory();
        }
    }
    void SetBike(RiderScriptableObject rider, bool victory){
        bikeBuilder.Init(rider, false);
        bikeBuilder.TriggerEndStageAnim(victory);
        bikeBuilder.AnimatorBike.SetTrigger("menu");
        bikeBuilder.AnimatorRider.SetTrigger("menu");
    }
    void SetParticlesVictory(){
        for (int i = 0; i < particlesVictory.Length; i++)
        {
            particlesVictory[i].SetActive(true);
        }
    }
}
