/*
 * Runs a private-client form with an add mode, where the RUT is editable, and an edit mode that
 * loads DataManager.Instance.ParticularConsultado and locks the RUT.
 * ValidarFormularioClienteParticular reads all fields, stores the values that pass in
 * clienteIngresado and appends the failing field names to warning. AltaCliente then sends the
 * model through ApiController or raises the list on the Modal event. Both phones get the same '+'
 * format messages, but the secondary one may be left empty.
 */
using Newtonsoft.Json;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class VistaClienteParticular : MonoBehaviour
{
    [SerializeField] private TMP_Text Titulo;

    [Header("Campos")]
    [Space]
    [SerializeField] private Campo Rut_field;
    [SerializeField] private Campo NombreCompleto_field;
    [SerializeField] private Campo Email_field;
    [SerializeField] private Campo telefono_principal_field;
    [SerializeField] private Campo telefono_secundario_field;
    [SerializeField] private Campo calle_field;
    [SerializeField] private Campo comuna_field;
    [SerializeField] private Campo ciudad_field;
    [SerializeField] private CustomDropdownWithScroll ComunaDropdown;
    [SerializeField] private CustomDropdownWithScroll CiudadDropdown;
    /// <summary>
    /// Fields reached by LimpiarFormulario and EnableDisableFields; the named fields above are used
    /// for reading and loading values.
    /// </summary>
    [SerializeField] private Campo[] Campos;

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
    /// Filled field by field by validation and sent by AltaCliente.
    /// </summary>
    private ClienteParticular clienteIngresado = new ClienteParticular();
    private DatosParticular ClienteParticularConsultado;
    private string warning;
    public void CerrarDropdowns()
    {
        ComunaDropdown.CerrarDropdown();
        CiudadDropdown.CerrarDropdown();
    }
    /// <summary>
    /// Hides every button and then shows only BotonAlta; the RUT stays editable because a new
    /// client has to enter one.
    /// </summary>
    public void FormularioAltaPersonaCliente()
    {
        Titulo.text = "Agregar Cliente";
        LimpiarFormulario();
        DesactivarBotones();
        Rut_field.SetInteractable(true);
        BotonAlta.SetActive(true);
        CerrarDropdowns();
    }

    /// <summary>
    /// Clears the form, loads ParticularConsultado and then enables all Campos before locking the
    /// RUT, so the RUT ends up non-interactable.
    /// </summary>
    public void FormularioModificarPersonaCliente()
    {
        Titulo.text = "Modificar datos de Cliente";
        LimpiarFormulario();
        CargarDatosPersonaCliente();
        DesactivarBotones();
        EnableDisableFields(true);
        Rut_field.SetInteractable(false);
        BotonGuardar.SetActive(true);
        CerrarDropdowns();
    }

    /// <summary>
    /// Reads a flat record in which contact and address values sit directly on DatosParticular, and
    /// id_rut fills the RUT field.
    /// </summary>
    public void CargarDatosPersonaCliente()
    {
        ClienteParticularConsultado = DataManager.Instance.ParticularConsultado;
        Rut_field.SetInput(ClienteParticularConsultado.id_rut);
        NombreCompleto_field.SetInput(ClienteParticularConsultado.nombre);
        Email_field.SetInput(ClienteParticularConsultado.email);
        telefono_principal_field.SetInput(ClienteParticularConsultado.telefono_principal);
        telefono_secundario_field.SetInput(ClienteParticularConsultado.telefono_secundario);
        calle_field.SetInput(ClienteParticularConsultado.direccion);
        comuna_field.SetInput(ClienteParticularConsultado.comuna);
        ciudad_field.SetInput(ClienteParticularConsultado.ciudad);
        CerrarDropdowns();
    }

    public bool ValidarFormularioClienteParticular()
    {
        bool v = true;
        // Same format as the company form: each failing field adds its name and a comma after this
        // prefix.
        warning = "Revisar los siguientes valores : ";

        string rut = Rut_field.GetInput();
        string nombre = NombreCompleto_field.GetInput();
        string calle = calle_field.GetInput();
        string comuna = comuna_field.GetInput();
        string ciudad = ciudad_field.GetInput();

        string telefono = telefono_principal_field.GetInput();
        string telefonoSecundario = telefono_secundario_field.GetInput();

        string email = Email_field.GetInput();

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
            clienteIngresado.nombre_completo = nombre;
        }
        else
        {
            warning += " Nombre completo,";
            v = false;
        }
        // CheckNumber alone decides acceptance; the messages below only describe why it failed.
        if (telefono != "" && telefono_principal_field.CheckNumber(telefono))
        {
            clienteIngresado.telefono_principal = telefono;
        }
        else
        {
            // Example: "+5691" has length 5, so the length message is added; it starts with '+',
            // so the numeric check then runs on "5691".
            if (telefono.Length<8) warning += " Telefono principal debe tener al menos 10 digitos despues del '+',";
            //Validar numero tiene '+'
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
        // An empty secondary phone skips CheckNumber and falls into the else branch.
        if (telefonoSecundario != "" && telefono_secundario_field.CheckNumber(telefonoSecundario))
        {
            clienteIngresado.telefono_secundario = telefonoSecundario;
        }
        else
        {
            // For an empty secondary phone both this length message and the '+' message are
            // appended, yet v stays true, so they appear only if another field also fails.
            if (telefonoSecundario.Length < 8) warning += " Telefono secundario debe tener al menos 10 digitos despues del '+',";
            //Validar numero tiene '+'
            if (telefonoSecundario.StartsWith("+") && telefonoSecundario.Length > 1)
            {
                // Extraer la secuencia numérica después del signo +
                string numericPart = telefonoSecundario.Substring(1);

                if (!NumericValidator.IsNumeric(numericPart))
                {
                    warning += " Telefono secundario solo debe tener números despues del '+',";
                }
            }
            else
            {
                warning += " Telefono secundario debe incluir simbolo '+',";
            }
            // An empty secondary phone clears the stored one; a bad one makes the form invalid.
            clienteIngresado.telefono_secundario = telefonoSecundario;
            if (telefonoSecundario != "") v = false;
        }
        clienteIngresado.id_tipoCliente = 1003;
        // Address parts are stored as typed, with no check.
        clienteIngresado.direccion = calle;
        clienteIngresado.comuna = comuna;
        clienteIngresado.ciudad = ciudad;
        return v;
    }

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
    /// Hides every button in Botones so the mode methods can show just one.
    /// </summary>
    public void DesactivarBotones()
    {
        foreach (var boton in Botones)
        {
            boton.SetActive(false);
        }
    }

    /// <summary>
    /// Only a valid form is sent; otherwise the last comma of warning becomes a period and the text
    /// goes to the modal.
    /// </summary>
    public void AltaCliente()
    {
        if (ValidarFormularioClienteParticular())
        {
            ApiController.Instance.AltaClienteParticular(clienteIngresado);
        }
        else
        {
            warning = warning.Substring(0, warning.Length - 1);
            warning += ".";
            Modal.Raise(warning);
        }
    }
}
