/*
 * Shows a red frame-time and frames-per-second readout at the top left of the screen; Update
 * smooths each frame's duration and OnGUI draws the label from it, while Start asks the engine for
 * 30 frames per second.
 */
using UnityEngine;
 
public class FPSDisplay : MonoBehaviour
{
    float deltaTime = 0.0f;
 
    void Start()
    {
        Application.targetFrameRate = 30;
    }
 
    void Update()
    {
        // Moves the average a tenth of the way toward this frame's time: an average of 0.033 with
        // a 0.05 frame becomes 0.0347.
        deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
    }
 
    void OnGUI()
    {
        int w = Screen.width, h = Screen.height;
 
        GUIStyle style = new GUIStyle();
 
        // Integer math: on a screen 1080 pixels tall the rect is 21 high and the font size is 108.
        Rect rect = new Rect(0, 0, w, h * 2 / 100);
        style.alignment = TextAnchor.UpperLeft;
        style.fontSize = h * 2 / 20;
        style.normal.textColor = new Color (1.0f, 0.0f, 0.0f, 1.0f);
        float msec = deltaTime * 1000.0f;
        float fps = 1.0f / deltaTime;
        string text = string.Format("{0:0.0} ms ({1:0.} fps)", msec, fps);
        GUI.Label(rect, text, style);
    }
}
