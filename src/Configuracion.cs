/*
 * Keeps the game windowed and applies one of four fixed resolutions chosen in a dropdown, saving
 * the choice in PlayerPrefs under ResolucionIndex.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class Configuracion : MonoBehaviour
{
    public TMP_Dropdown resolucionDropdown;

    void Start()
    {
        // Iniciar en ventana
        Screen.fullScreen = false;

        // Cargar configuración guardada
        int resolucionIndex = PlayerPrefs.GetInt("ResolucionIndex", 2);
        // A saved index outside the dropdown range is clamped: with four options, 5 becomes 3 and
        // -1 becomes 0; with nothing saved, index 2 (1920x1080) is used.
        resolucionDropdown.value = Mathf.Clamp(resolucionIndex, 0, resolucionDropdown.options.Count - 1);

        // The listener is added after the initial value is set, so loading does not save the index
        // again.
        resolucionDropdown.onValueChanged.AddListener(CambiarResolucion);
        AplicarConfiguracion();

    }

    void CambiarResolucion(int index)
    {
        PlayerPrefs.SetInt("ResolucionIndex", index);
        AplicarConfiguracion();
    }
    void AplicarConfiguracion()
    {
        Resolution res = GetResolucionSeleccionada(resolucionDropdown.value);
        Screen.SetResolution(res.width, res.height, false);
    }

    Resolution GetResolucionSeleccionada(int index)
    {
        switch (index)
        {
            case 0: return new Resolution { width = 1280, height = 720 };
            case 1: return new Resolution { width = 1366, height = 768 };
            case 2: return new Resolution { width = 1920, height = 1080 };
            case 3: return new Resolution { width = 3840, height = 2160 };
            // Unknown indexes fall back to 1920x1080.
            default: return new Resolution { width = 1920, height = 1080 };
        }
    }
}
