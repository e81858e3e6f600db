using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Clase que contiene los metodos para el funcionamiento del panel de pausa de la aplicacion.
/// </summary>
public class PausaManager : MonoBehaviour {
    #region GAMEOBJECT_VARIABLES
    public GameObject PausaPanel;
    #endregion

    #region PUBLIC_METHODS
    /// <summary>
    ///  Metodo para la presentacion del panel de pausa o de cierre
    /// </summary>
    public void PauseBtn() {
        // Toggles the pause panel based on its current hierarchy visibility.
        if (PausaPanel.activeInHierarchy)
        {
            PausaPanel.SetActive(false);
        }
        else
        {
            PausaPanel.SetActive(true);
        }
    }

    /// <summary>
    /// Metodo llamado desde dentro del panel de carrera a escondidas para salir de la carrera
    /// </summary>
    public void HomeBtn() {
        // Loads the main menu as a single scene, replacing the current one. Leaving the tutorial race ends
        // the tutorial, as its end does.
        TutorialManager.Tutorial = false;
        SceneManager.LoadScene("MainMenu");
    }

    #endregion
}
