/*
 * Handles a form that creates a Plaza or renames an existing one. FormularioAltaPlaza and
 * FormularioModificarPlaza clear the fields and show one of two panels. AgregarPlaza and
 * ModificarPlaza validate the matching input and send the same AltaOModificacionPlazaViewModel to
 * ApiController, with Id null for a new Plaza and the selected Plaza's Id for a rename. On
 * failure, the collected warning is shown through the Modal event.
 */
using TMPro;
using UnityEngine;

public class VistaPlaza : MonoBehaviour
{
    #region VistasGenerales
    [SerializeField] private TMP_Text Titulo;

    #endregion

    #region inputs

    [Header("Campos"), Space]
    [SerializeField] private Campo NombrePlazaIngresado;
    [SerializeField] private Campo NombrePlazaModificado;


    #endregion

    #region Povious

    [SerializeField]
    private Campo[] Campos;

    #endregion

    #region Eventos que usa

    public GameEventStringSO Modal;

    #endregion

    #region variables de uso
    AltaOModificacionPlazaViewModel plazaIngresada = new AltaOModificacionPlazaViewModel();
    string warning;

    #endregion
    #region Formulario Plaza
    public GameObject modificarPlaza, agregarPlaza;

    Plaza PlazaSelecionada;
    #endregion
    public void FormularioAltaPlaza()
    {
        Titulo.text = "Crear nueva Plaza";

        plazaIngresada = new AltaOModificacionPlazaViewModel();

        LimpiarFormulario();
        modificarPlaza.SetActive(false);
        agregarPlaza.SetActive(true);
    }

    /// <summary>
    /// Loads the Plaza by id and fills the rename field only after clearing, since clearing
    /// afterwards would wipe it.
    /// </summary>
    public void FormularioModificarPlaza(int Plaza)
    {
        Titulo.text = "Modificar Nombre de Plaza";

        PlazaSelecionada = DataManager.Instance.ObtenerPlazaPorId(Plaza);

        LimpiarFormulario();
        modificarPlaza.SetActive(true);
        agregarPlaza.SetActive(false);

        NombrePlazaModificado.SetInput(PlazaSelecionada.NombrePlaza);
    }


    public void LimpiarFormulario()
    {

        foreach (Campo campo in Campos)
        {
            campo.LimpiarInput();
        }
    }
    /// <summary>
    /// Only an empty name fails. The warning starts with a header and each problem ends with a
    /// comma, which the caller turns into a period.
    /// </summary>
    public bool ValidarAltaPlaza()
    {
         bool valid = true;

        plazaIngresada = new AltaOModificacionPlazaViewModel();
        warning = "Revisar los siguientes valores : ";

        string Plaza = NombrePlazaIngresado.GetInput();
        plazaIngresada.Id = null;

        if (Plaza != "")
        {
            plazaIngresada.NombrePlaza = Plaza;
        }
        else
        {
            warning += " Nombre completo,";
            valid = false;
        }

        return valid;
    }
    /// <summary>
    /// Depends on FormularioModificarPlaza having set PlazaSelecionada, whose Id marks the request
    /// as a rename.
    /// </summary>
    public bool ValidarModificarPlaza()
    {
        bool valid = true;

        plazaIngresada = new AltaOModificacionPlazaViewModel();
        warning = "Revisar los siguientes valores : ";

        string Plaza = NombrePlazaModificado.GetInput();
        plazaIngresada.Id = PlazaSelecionada.Id ;

        if (Plaza != "")
        {
            plazaIngresada.NombrePlaza = Plaza;
        }
        else
        {
            warning += " Nombre completo,";
            valid = false;
        }

        return valid;
    }

    /// <summary>
    /// plazaIngresada is rebuilt during validation, so the request carries the value just read from
    /// the field.
    /// </summary>
    public void AgregarPlaza()
    {
        if (ValidarAltaPlaza())
            ApiController.Instance.AltaOModificacionPlaza(plazaIngresada);
        else { warning = warning.Substring(0, warning.Length - 1) + "."; Modal.Raise(warning); return; }
    }

    public void ModificarPlaza()
    {
        if (ValidarModificarPlaza())
            ApiController.Instance.AltaOModificacionPlaza(plazaIngresada);
        else { warning = warning.Substring(0, warning.Length - 1) + "."; Modal.Raise(warning); return; }
    }

}
