using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class BikeSpeedText : MonoBehaviour
{
    private Text speedText;

    public Transform bike;

    // Use this for initialization
    void Start()
    {
        speedText = GetComponent<Text>();
    }

    // Update is called once per frame
    void Update()
    {
        // Looked up every frame, and bike must carry a Rigidbody.
        Rigidbody rb = bike.gameObject.GetComponent<Rigidbody>();

        //Retrieve velocity from rigidbody
        float velocity = Mathf.Round(rb.velocity.magnitude * 3.6f * 10) * 0.1f;
        // The speed is m/s times 3.6 for km/h, rounded to one decimal: 12.345 m/s gives 44.4.
        speedText.text = "Speed: " + velocity.ToString() + "Km/h";
    }
}
