/*
 * Runs a company-client form in two modes. In the add mode the RUT is editable; in the edit mode
 * the company stored in DataManager.Instance.EmpresaConsultada is loaded and the RUT is locked.
 * ValidarFormularioClienteEmpresa reads every field, copies the values that pass into
 * clienteIngresado and lists the failing fields in warning. AltaCliente then either sends
 * clienteIngresado to ApiController or shows that list through the Modal event. Each mode hides
 * every button in Botones and shows only its own.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class VistaClienteEmpresa : MonoBehaviour
{
    [SerializeField] private TMP_Text Titulo;

    [Header("Campos")]
    [Space]
    [SerializeField] private Campo Rut_field;
    [SerializeField] private Campo NombreRazonSocial_field;
    [SerializeField] private Campo Giro_field;
    [SerializeField] private Campo Email_field;
    [SerializeField] private Campo telefono_principal_field;
    [SerializeField] private Campo telefono_secundario_field;
    [SerializeField] private Campo calle_field;
    [SerializeField] private Campo comuna_field;
    [SerializeField] private Campo ciudad_field;
    /// <summary>
    /// Fields reached by LimpiarFormulario and EnableDisableFields; the named fields above are used
    /// for reading and loading values.
    /// </summary>
    [SerializeField] private Campo[] Campos;
    [SerializeField] private CustomDropdownWithScroll ComunaDropdown;
    [SerializeField] private CustomDropdownWithScroll CiudadDropdown;

    [Header("Botones")]
    [Space]
    [SerializeField] private GameObject[] Botones;
    [SerializeField] private GameObject BotonAlta;
    [SerializeField] private GameObject BotonGuardar;
    [SerializeField] private GameObject BotonModificar;

    [Header("Eventos")]
    [Space]
    public GameEventStringSO Modal;

    /// <summary>
    /// Replaced with a new instance each time a form mode opens; validation then fills it field by
    /// field.
    /// </summary>
    private ClienteEmpresa clienteIngresado = new ClienteEmpresa();
    private Empresa EmpresaConsultada;
    private string warning;

    /// <summary>
    /// Called at the end of each mode switch and after loading data, so neither dropdown is left
    /// open.
    /// </summary>
    public void CerrarDropdowns()
    {
        ComunaDropdown.CerrarDropdown();
        CiudadDropdown.CerrarDropdown();
    }

    public void FormularioAltaEmpresaCliente()
    {
        clienteIngresado = new ClienteEmpresa();
        Titulo.text = "Agregar Empresa";
        LimpiarFormulario();
        DesactivarBotones();
        Rut_field.SetInteractable(true);
        BotonAlta.SetActive(true);
        CerrarDropdowns();
    }
    /// <summary>
    /// Clearing comes before loading, so no value from an earlier company stays in a field. The RUT
    /// is locked after EnableDisableFields, so it stays non-interactable even if Rut_field is in
    /// Campos.
    /// </summary>
    public void FormularioModificarEmpresaCliente()
    {
        clienteIngresado = new ClienteEmpresa();
        Titulo.text = "Modificar datos de Empresa";
        LimpiarFormulario();
        CargarDatosEmpresaCliente();
        EnableDisableFields(true);
        DesactivarBotones();
        Rut_field.SetInteractable(false);
        BotonGuardar.SetActive(true);
        CerrarDropdowns();
    }

    /// <summary>
    /// EmpresaConsultada, with its contacto and direccion objects, must be set in DataManager
    /// before this runs; email and phones come from contacto, and the address parts from direccion.
    /// </summary>
    public void CargarDatosEmpresaCliente()
    {

        EmpresaConsultada = DataManager.Instance.EmpresaConsultada;
        Rut_field.SetInput(EmpresaConsultada.rut_empresa);
        NombreRazonSocial_field.SetInput(EmpresaConsultada.razon_social);
        Giro_field.SetInput(EmpresaConsultada.giro);
        Email_field.SetInput(EmpresaConsultada.contacto.email);
        telefono_principal_field.SetInput(EmpresaConsultada.contacto.telefono_principal);
        telefono_secundario_field.SetInput(EmpresaConsultada.contacto.telefono_secundario);
        calle_field.SetInput(EmpresaConsultada.direccion.direccion);
        comuna_field.SetInput(EmpresaConsultada.direccion.comuna);
        ciudad_field.SetInput(EmpresaConsultada.direccion.ciudad);
        Debug.Log($"{EmpresaConsultada.contacto.email}");
        CerrarDropdowns();
    }

    public bool ValidarFormularioClienteEmpresa()
    {
        bool v = true;
        // Failing field names are appended after this prefix, each with a trailing comma. Example:
        // a bad Rut and Email give "Revisar los siguientes valores :  Rut, Email," before
        // AltaCliente turns the last comma into a period.
        warning = "Revisar los siguientes valores : ";

        string rut = Rut_field.GetInput();
        string nombre = NombreRazonSocial_field.GetInput();
        string giro = Giro_field.GetInput();
        string calle = calle_field.GetInput();
        string comuna = comuna_field.GetInput();
        string ciudad = ciudad_field.GetInput();

        string telefono = telefono_principal_field.GetInput();
        string telefonoSecundario = telefono_secundario_field.GetInput();

        string email = Email_field.GetInput();

        // An empty input is rejected before Rut.ValidaRut is called.
        if (rut != "" && Rut.ValidaRut(rut))
        {
            clienteIngresado.rut = rut;
        }
        else
        {
            warning += " Rut,";
            v = false;
        }
        if (email != "" && EmailValidator.IsValidEmail(email))
        {
            clienteIngresado.email = email;
        }
        else
        {
            warning += " Email,";
            v = false;
        }
        if (nombre != "")
        {
            clienteIngresado.razon_social = nombre;
        }
        else
        {
            warning += " Nombre completo,";
            v = false;
        }
        // CheckNumber alone decides acceptance; the branch below only chooses which messages
        // explain the failure.
        if (telefono != "" && telefono_principal_field.CheckNumber(telefono))
        {
            clienteIngresado.telefono_principal = telefono;
        }
        else
        {
            // Example: an empty phone is shorter than 8 and has no '+', so both the length message
            // and the '+' message are added.
            if (telefono.Length<8)
            {
                warning += " Telefono principal debe tener al menos 10 digitos despues del '+',";
            }
            // The numeric check runs only on the part after a leading '+'.
            if (telefono.StartsWith("+") && telefono.Length > 1)
            {
                // Extraer la secuencia numérica después del signo +
                string numericPart = telefono.Substring(1);

                if (!NumericValidator.IsNumeric(numericPart))
                {
                    warning += " Telefono principal solo debe tener números despues del '+',";
                }
            }
            else
            {
                warning += " Telefono principal debe incluir simbolo '+',";
            }


            v = false;
        }
        // The secondary phone is optional; an empty one is sent empty. When it is filled in, it
        // must be all digits with at least 9 characters, and no '+' is accepted.
        if (telefonoSecundario != "")
        {
            if (NumericValidator.IsNumericAndMinLength(telefonoSecundario, 9))
            {
                clienteIngresado.telefono_secundario = telefonoSecundario;
            }
            else
            {
                warning += " Telefono secundario,";
                v = false;
            }
        }
        else
        {
            clienteIngresado.telefono_secundario = telefonoSecundario;
        }
        // Giro is optional; an empty one is sent empty.
        clienteIngresado.giro = giro;
        clienteIngresado.id_tipoCliente = 1004;
        // Address parts are copied as typed, with no check.
        clienteIngresado.direccion = calle;
        clienteIngresado.comuna = comuna;
        clienteIngresado.ciudad = ciudad;
        return v;
    }

    /// <summary>
    /// On failure the final trailing comma becomes a period and the message goes to the modal;
    /// nothing is sent.
    /// </summary>
    public void AltaCliente()
    {
        if (ValidarFormularioClienteEmpresa())
        {
            ApiController.Instance.AltaClienteEmpresa(clienteIngresado);
        }
        else
        {
            warning = warning.Substring(0, warning.Length - 1);
            warning += ".";
            Modal.Raise(warning);
        }
    }

    /// <summary>
    /// Gives every Campo in Campos the same interactable state; ModificarFormulario uses it to
    /// unlock them all.
    /// </summary>
    public void EnableDisableFields(bool _state)
    {
        foreach (var campo in Campos)
        {
            campo.SetInteractable(_state);
        }
    }

    public void ModificarFormulario()
    {
        EnableDisableFields(true);
    }

    public void LimpiarFormulario()
    {
        foreach (var campo in Campos)
        {
            campo.LimpiarInput();
        }
    }

    /// <summary>
    /// Hides every button in Botones, and the form methods then show the one for their mode.
    /// </summary>
    public void DesactivarBotones()
    {
        foreach (var boton in Botones)
        {
            boton.SetActive(false);
        }
    }
}
