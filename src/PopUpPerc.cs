using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Crate odds popup: SetText opens it with one line per bike and its chance.
/// </summary>
public class PopUpPerc : MonoBehaviour
{
    public Text Text;
    public Button btnClose;

    void Awake()
    {
        btnClose.onClick.AddListener(CloseClick);
    }

    public void SetText(string text)
    {
        gameObject.SetActive(true);
        Text.text = text;
    }

    public void CloseClick()
    {
        gameObject.SetActive(false);
    }
}
