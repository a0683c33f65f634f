/*
 * Drives the customer section of a work-order form: it fills the input fields from a copied
 * customer, a consulted person or a consulted company in DataManager, validates them into a
 * ClienteGenerico, and clears or locks the fields. GetCliente is the exit point: it runs
 * ValidarCliente, which writes into the shared ClienteActual and builds the warning text, and then
 * either returns that object or raises the Modal event with the warning. The type dropdown maps
 * index 0 to code 1003 and index 1 to code 1004, and changing it wipes the form. When
 * OTHandler.IdEstadoOT reports state 3 or 4, the paste button is hidden and the person path locks
 * the fields.
 */
using System;
using RetailUtility;
using UnityEngine;
using TMPro;


public class ClienteOTHandler : MonoBehaviour
{

    public OTHandler OTHandler;
    [SerializeField] private TMP_Text Output_Text;


    [Header("Campos Cliente")]
    [Space]
    public TMP_Dropdown TipoCliente;
    [SerializeField] Campo Rut_field;
    [SerializeField] Campo NombreRazonSocial_field;
    [SerializeField] Campo Email_field;
    [SerializeField] Campo telefono_principal_field;
    [SerializeField] Campo telefono_secundario_field;
    [SerializeField] Campo calle_field;
    [SerializeField] Campo comuna_field;
    [SerializeField] Campo ciudad_field;

    [SerializeField] CustomDropdownWithScroll CiudadScroll;
    [SerializeField] CustomDropdownWithScroll ComunaScroll;
    [SerializeField] Campo[] Campos;
    public TMP_InputField[] inputFields;

    public GameEventStringSO Modal;
    /// <summary>
    /// Filled by ValidarCliente and the Populate methods; replaced with a new instance whenever the
    /// form is cleared.
    /// </summary>
    ClienteGenerico ClienteActual = new ClienteGenerico();
    /// <summary>
    /// Rebuilt on each ValidarCliente call; each failed check appends a message ending in a comma.
    /// </summary>
    string warning;
    Empresa EmpresaConsultada = new Empresa();
    Persona ParticularConsultado = new Persona();
    public ConsultarCliente consultarCliente;
    Cliente ClienteGuardado = new Cliente();
    public UnityEngine.UI.Button BuscarRut;
    public UnityEngine.UI.Toggle Extranjero;

    [SerializeField] private GameObject PegarDatosDelClienteButton;

    /// <summary>
    /// When true, ValidarCliente accepts any non-empty RUT without running Rut.ValidaRut.
    /// </summary>
    public bool dniExtranjero = false;

    public void EsExtranjero(bool state)
    {
        dniExtranjero = state;
    }

    void OnEnable()
    {

        TipoCliente.onValueChanged.AddListener(OnTipoClienteChanged);

        // The paste button state is decided again each time the form is enabled.
        HandlePegarButton();
    }
    void OnDisable()
    {
        TipoCliente.onValueChanged.RemoveListener(OnTipoClienteChanged);
    }

    void HandlePegarButton()
    {
        // Shows the paste button only when the copied customer's RUT is not empty; the state check
        // below can still hide it.
        if (DataManager.Instance.ClienteCopiado.id_rut == string.Empty)
        {
            PegarDatosDelClienteButton.SetActive(false);
        }
        else
        {
            PegarDatosDelClienteButton.SetActive(true);
        }

        var x = OTHandler.IdEstadoOT();
        if (x != -1 && (x == 4 || x == 3))
        {
            PegarDatosDelClienteButton.SetActive(false);
        }
    }
    void OnTipoClienteChanged(int value)
    {
        // Switching type discards everything typed so far before the new type code is stored.
        LimpiarCliente();
        AsignarTipoCliente();
    }
    public void cerrarDropdowns()
    {

        CiudadScroll.CerrarDropdown();
        ComunaScroll.CerrarDropdown();
    }
    public void PopulateClienteGuardadoData()
    {
        Debug.Log("PopulateClienteGuardadoData");
        ClienteGuardado = DataManager.Instance.ClienteCopiado;
        // Setting the dropdown value first matters: when the value changes, TMP_Dropdown fires
        // onValueChanged, which runs LimpiarCliente and empties the form, so the fields must be
        // filled after this line. Code 1004 selects index 1, any other code index 0.
        TipoCliente.value = ClienteGuardado.id_tipoCliente == 1004 ? 1 : 0;
        // The foreign-ID toggle is turned on when the stored RUT fails Rut.ValidaRut.
        Extranjero.isOn = !Rut.ValidaRut(ClienteGuardado.id_rut);
        Rut_field.SetInput(ClienteGuardado.id_rut);
        NombreRazonSocial_field.SetInput(ClienteGuardado.nombre);
        Email_field.SetInput(ClienteGuardado.email);
        telefono_principal_field.SetInput(ClienteGuardado.telefono_principal);
        // Set after the dropdown change, because LimpiarCliente replaces ClienteActual with a new
        // object.
        ClienteActual.TipoCliente = ClienteGuardado.id_tipoCliente;
        cerrarDropdowns();
    }

    public void PopulateClientePersonaData()
    {
        ParticularConsultado = DataManager.Instance.PersonaConsultada;
        Extranjero.isOn = !Rut.ValidaRut(ParticularConsultado.rut_persona);
        Rut_field.SetInput(ParticularConsultado.rut_persona);
        NombreRazonSocial_field.SetInput(ParticularConsultado.nombre_completo);
        Email_field.SetInput(ParticularConsultado.Contacto.email);
        telefono_principal_field.SetInput(ParticularConsultado.Contacto.telefono_principal);
        calle_field.SetInput(ParticularConsultado.Direccion.direccion);
        comuna_field.SetInput(ParticularConsultado.Direccion.comuna);
        ciudad_field.SetInput(ParticularConsultado.Direccion.ciudad);
        telefono_secundario_field.SetInput(ParticularConsultado.Contacto.telefono_secundario);
        cerrarDropdowns();

        // The person path stores code 1003 without moving the dropdown.
        ClienteActual.TipoCliente = 1003;
        var x = OTHandler.IdEstadoOT();
        if (x != -1 && (x == 4 || x == 3))
        {
            DesabilitarCampos();
        }

        // CompletarTarea runs only after every field has been filled.
        OTHandler.CompletarTarea();
    }
    public void PopulateClienteEmpresaData()
    {
        // Same as the person path but with company fields; the secondary phone is not filled and
        // the fields are never locked here.
        EmpresaConsultada = DataManager.Instance.EmpresaConsultada;
        Extranjero.isOn = !Rut.ValidaRut(EmpresaConsultada.rut_empresa);
        Rut_field.SetInput(EmpresaConsultada.rut_empresa);
        NombreRazonSocial_field.SetInput(EmpresaConsultada.razon_social);
        Email_field.SetInput(EmpresaConsultada.contacto.email);
        telefono_principal_field.SetInput(EmpresaConsultada.contacto.telefono_principal);
        calle_field.SetInput(EmpresaConsultada.direccion.direccion);
        comuna_field.SetInput(EmpresaConsultada.direccion.comuna);
        ciudad_field.SetInput(EmpresaConsultada.direccion.ciudad);
        cerrarDropdowns();

        ClienteActual.TipoCliente = 1004;
        OTHandler.CompletarTarea();
    }

    public void LimpiarFormulario()
    {
        // Clears each Campo listed in the inspector array, then the consult message.
        foreach (Campo c in Campos)
            c.LimpiarInput();


        Output_Text.text = "";
        cerrarDropdowns();
    }

    public bool ValidarCliente()
    {
        // Every check runs even after a failure, so the warning lists all problems at once; fields
        // that pass are written into ClienteActual as they go, so a failed call can still leave
        // part of it updated.
        bool valido = true;
        warning = "Revisar los siguientes valores : ";
        string rut = Rut_field.GetInput();
        string nombreRazonSocial = NombreRazonSocial_field.GetInput();
        string direccion = calle_field.GetInput();
        string comuna = comuna_field.GetInput();
        string ciudad = ciudad_field.GetInput();
        string telefono = telefono_principal_field.GetInput();
        string telefonoSecundario = telefono_secundario_field.GetInput();
        string email = Email_field.GetInput();

        // A dropdown index other than 0 or 1 yields 0 and counts as no type selected.
        if (ConsultarTipoCliente() != 0)
        {
            ClienteActual.TipoCliente = ConsultarTipoCliente();
        }
        else
        {

            warning += " Debe selecionar tipo de cliente" + ",";
            valido = false;
        }

        // An empty RUT is always rejected; a foreign ID skips the format check and is stored as
        // typed.
        if (rut == "")
        { warning += " Rut no puede ser vacío" + ","; valido = false; }
        else if (!dniExtranjero && !Rut.ValidaRut(rut))
        {
            warning += " Rut no válido" + ",";
            valido = false;

        }
         else
        {
            ClienteActual.RutCliente = rut;
        }
        if (nombreRazonSocial != "")
        {
            ClienteActual.NombreCliente = nombreRazonSocial;
        }
        else
        {

            warning += " Nombre completo" + ",";
            valido = false;
        }

        // The main phone is required. When CheckNumber fails, up to two messages are added: one
        // for fewer than 8 characters, and one either for non-digits after a leading '+' or for a
        // missing '+'. Example: '12345' adds the short-length and missing '+' messages.
        if (telefono != "" && telefono_principal_field.CheckNumber(telefono))
        {
            ClienteActual.TelefonoCliente = telefono;
        }
        else
        {
            if (telefono.Length < 8)
            {
                warning += " Telefono principal debe tener al menos 10 digitos despues del '+'" + ",";
                
            }
            if (telefono.StartsWith("+") && telefono.Length > 1)
            {
                string numbersAfterPlus = telefono.Substring(1); // Remove the '+' sign
                if (!NumericValidator.IsNumeric(numbersAfterPlus))
                    warning += " Telefono principal solo debe tener números despues del '+'" + ",";
            }
                else
                {
                    // Doesn't start with '+'
                    warning += " Telefono principal debe incluir simbolo '+'" + ",";
                    
                }

                

            valido = false;
        }
        if (telefonoSecundario != "" && telefono_secundario_field.CheckNumber(telefonoSecundario))
        {
            ClienteActual.TelefonoSecundarioCliente = telefonoSecundario;
        }
        else
        {
            if (telefonoSecundario.Length < 8)
                warning += " Telefono secundario debe tener al menos 10 digitos despues del '+'" + ",";
        
            if (telefonoSecundario.StartsWith("+") && telefonoSecundario.Length > 1)
            {
                string numbersAfterPlus = telefonoSecundario.Substring(1); // Remove the '+' sign
                if (!NumericValidator.IsNumeric(numbersAfterPlus))
                    warning += " Telefono secundario solo debe tener números despues del '+'" + ",";
            }
        
            else
            {
                // Doesn't start with '+'
                warning += " Telefono secundario debe incluir simbolo '+'" + ",";

            }
            // An empty secondary phone clears the stored one; a bad one makes the form invalid.
            ClienteActual.TelefonoSecundarioCliente = telefonoSecundario;
            if (telefonoSecundario != "") valido = false;
        }

        // Email and address fields are copied without any check, empty values included.
        ClienteActual.EmailCliente = email;

        ClienteActual.DireccionCliente = direccion;
        ClienteActual.ComunaCliente = comuna;
        ClienteActual.CiudadCliente = ciudad;
        return valido;

    }
    public void LimpiarCliente()
    {
        // A fresh object drops the type code too; OnTipoClienteChanged sets it again right
        // afterwards.
        ClienteActual = new ClienteGenerico();
        dniExtranjero = false;
        Extranjero.isOn = dniExtranjero;
        Rut_field.LimpiarInput();
        LimpiarFormulario();
    }

    public ClienteGenerico GetCliente()
    {
        if (ValidarCliente())
        {
            return ClienteActual;
        }
        else
        {
            // Drops the last character, the comma of the final message whenever one was appended,
            // and ends the text with a period before showing it.
            warning = warning.Substring(0, warning.Length - 1) + ".";
            Modal.Raise(warning);
            // Null tells the caller the form is invalid; the user has already been shown why.
            return null;
        }
    }
    /// <summary>
    /// Reads the type from the dropdown index: 0 gives 1003, 1 gives 1004, anything else 0.
    /// </summary>
    public int ConsultarTipoCliente()
    {
        if (TipoCliente.value == 0)
        {
            return 1003;
        }
        else if (TipoCliente.value == 1)
        {
            return 1004;
        }
        else
        {
            return 0;
        }
    }
    /// <summary>
    /// Unlike ConsultarTipoCliente, an unknown index leaves the current type code unchanged.
    /// </summary>
    public void AsignarTipoCliente()
    {
        if (TipoCliente.value == 0)
        {
            ClienteActual.TipoCliente = 1003;
        }
        else if (TipoCliente.value == 1)
        {
            ClienteActual.TipoCliente = 1004;
        }

    }

    /// <summary>
    /// Locks the form together with the consult button and type dropdown of ConsultarCliente;
    /// HabilitarCampos undoes exactly these changes.
    /// </summary>
    public void DesabilitarCampos()
    {
        foreach (Campo c in Campos)
        {
            c.SetInteractable(false);
        }
        Rut_field.SetInteractable(false);
        Extranjero.interactable = false;
        consultarCliente.BotonConsulta.interactable = false;
        consultarCliente.TipoCliente.interactable = false;

    }
    public void HabilitarCampos()
    {

        foreach (Campo c in Campos)
        {
            c.SetInteractable(true);
        }
        Extranjero.interactable = true;
        Rut_field.SetInteractable(true);

        consultarCliente.BotonConsulta.interactable = true;
        consultarCliente.TipoCliente.interactable = true;

    }

    /// <summary>
    /// Writes the given text to Output_Text; LimpiarFormulario empties it again.
    /// </summary>
    public void RespuestaConsulta(string _string)
    {
        Output_Text.text = _string;
    }

}
