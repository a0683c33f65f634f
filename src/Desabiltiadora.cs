using UnityEngine;

/// <summary>
/// Hides its own GameObject unless the logged-in role matches one of cargosPermitidos; it only ever
/// hides, never re-shows.
/// </summary>
public class Desabiltiadora : MonoBehaviour
{
    public SOCargo[] cargosPermitidos;

    public void VerificarCredenciales()
    {
        // Verifica si el DataManager o las credenciales son null
        if (DataManager.Instance == null || DataManager.Instance.Credenciales == null)
        {
            // With no data manager or no credentials the element is hidden by default.
            gameObject.SetActive(false);
            return;
        }

        string cargoActual = DataManager.Instance.Credenciales.cargo;
        bool permitido = false;

        // Verifica si alguno de los cargos permitidos coincide con el cargo actual
        foreach (var cargoPermitido in cargosPermitidos)
        {
            // Null entries in the inspector array are skipped; comparison is exact and
            // case-sensitive.
            if (cargoPermitido != null && cargoPermitido.Cargo == cargoActual) // Comparar con cargoPermitido.Cargo
            {
                permitido = true;
                break;
            }
        }

        // Si no se encontró un cargo válido, se desactiva el objeto
        if (!permitido)
        {
            gameObject.SetActive(false);
        }
    }

}
