/*
 * Drives a collaborator form that either creates a new record or edits an existing one, checks the
 * entered values and passes them to ApiController. FormularioAltaColaborador and
 * ModificarColaborador set the form's mode by switching the title, the RUT search object, the code
 * field, the state dropdown and the visible button. PersonaEcontrada fills the personal fields
 * from the Persona that DataManager looked up. ValidarFormularioColaborador rebuilds
 * ColaboradorIngresado and the warning text on each call. AltaColaborador then either sends that
 * model or raises the warning through Modal. Any text in the code field marks the request as an
 * edit, and that path reads ColaboradorConsultado, which only ModificarColaborador loads.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System;
using System.Linq;
using UnityEngine.UI;

public class VistaColaborador : MonoBehaviour
{

    [SerializeField] private TMP_Text Titulo;
    [Header("Campos Persona")]
    [Space]
    [SerializeField] private Campo Codigo_field;
    [SerializeField] private Campo Rut_field;
    [SerializeField] private Campo NombreCompleto_field;
    [SerializeField] private Campo Email_field;
    [SerializeField] private Campo telefono_principal_field;
    [SerializeField] private Campo telefono_secundario_field;
    [SerializeField] private Campo calle_field;
    [SerializeField] private Campo comuna_field;
    [SerializeField] private Campo ciudad_field;
    [SerializeField] private Campo Password_field;
    /// <summary>
    /// Set of fields handled by LimpiarFormulario, EnableDisableFields and CheckFields; a Campo
    /// reached only through its own reference and not listed here is skipped by those bulk
    /// operations.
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
    public GameObject BuscadorRut;
    public GameEventStringSO Modal;
    [SerializeField] private TMP_InputField passwordInputField;
    [SerializeField] private Toggle showPasswordToggle;
    /// <summary>
    /// Replaced with a new instance at the start of each validation, so values from an earlier
    /// attempt never carry over.
    /// </summary>
    private AltaColaboradorPersonaViewModel ColaboradorIngresado = new AltaColaboradorPersonaViewModel();
    /// <summary>
    /// Loaded by ModificarColaborador; read by CargarDatosColaborador and by validation when the
    /// code field has text.
    /// </summary>
    private Colaborador ColaboradorConsultado;
    private Persona PersonaEncontrada;
    /// <summary>
    /// Collects the failing field labels, each appended with a trailing comma that AltaColaborador
    /// turns into a period.
    /// </summary>
    string warning;
    [Header("Dropdown")]
    [Space]

    [SerializeField] private DropdownControllerWithSearch CargoDropdown;
    [SerializeField] private DropdownControllerWithSearch SucursalDropdown;
    [SerializeField] private TMP_Dropdown Estado;
    [SerializeField] private GameObject EstadoDropdown;

    /// <summary>
    /// Rebuilds both option lists from DataManager each time the view is enabled, so new cargos or
    /// sucursales appear without reloading the scene.
    /// </summary>
    private void OnEnable()
    {
        PopulateDropdownCargos();
        PopulateDropdownSucursales();
        // The toggle is on when the password text is not masked, keeping the checkbox in step with
        // what the field shows.
        showPasswordToggle.isOn = passwordInputField.contentType != TMP_InputField.ContentType.Password;

        // Listener para el toggle
        showPasswordToggle.onValueChanged.AddListener(OnToggleValueChanged);
    }

    /// <summary>
    /// Copies the looked-up Persona into the personal fields; it reads Contacto and Direccion
    /// directly, so both must be present. Code, password, cargo and sucursal are left as they were.
    /// </summary>
    public void PersonaEcontrada()
    {
        PersonaEncontrada = DataManager.Instance.PersonaConsultada;

        Rut_field.SetInput(PersonaEncontrada.rut_persona);
        NombreCompleto_field.SetInput(PersonaEncontrada.nombre_completo);
        Email_field.SetInput(PersonaEncontrada.Contacto.email);
        telefono_principal_field.SetInput(PersonaEncontrada.Contacto.telefono_principal);
        telefono_secundario_field.SetInput(PersonaEncontrada.Contacto.telefono_secundario);
        calle_field.SetInput(PersonaEncontrada.Direccion.direccion);
        comuna_field.SetInput(PersonaEncontrada.Direccion.comuna);
        ciudad_field.SetInput(PersonaEncontrada.Direccion.ciudad);
    }

    public void FormularioAltaColaborador()
    {
        Titulo.text = "Agregar Colaborador";
        Rut_field.SetInteractable(true);
        // Hiding the code field keeps create mode apart from edit mode, because validation treats
        // any text in that field as an edit.
        BuscadorRut.SetActive(true); //Solo para dar alta, en modificacion no se muestra

        LimpiarFormulario();
        DesactivarBotones();

        BotonAlta.SetActive(true);

        Codigo_field.gameObject.SetActive(false);
        EnableDisableFields(true);
        // Runs each field's own check on the freshly cleared values.
        CheckFields();

        // The state dropdown is only read by validation in edit mode, so it is hidden here.
        EstadoDropdown.SetActive(false);
    }

    /// <summary>
    /// Loads the collaborator with the given id and switches the form to edit mode. The title shows
    /// the person's initials, for example "ana maría pérez" gives "Modificar Colaborador - [ AMP
    /// ]".
    /// </summary>
    public void ModificarColaborador(int _id)
    {
        ColaboradorConsultado = DataManager.Instance.ObtenerColaboradorPorId(_id);

        Titulo.text = "Modificar Colaborador - [ " + ObtenerIniciales(ColaboradorConsultado.Persona.nombre_completo) + " ]";

        LimpiarFormulario();
        BuscadorRut.SetActive(false);

        LimpiarFormulario();
        DesactivarBotones();

        EstadoDropdown.SetActive(true);

        // Data is loaded after the clears, so the loaded values are not wiped. RUT and code are
        // locked after EnableDisableFields, which would otherwise make them editable again.
        CargarDatosColaborador();
        EnableDisableFields(true);
        Rut_field.SetInteractable(false);
        Codigo_field.gameObject.SetActive(true);
        Codigo_field.SetInteractable(false);

        BotonGuardar.SetActive(true);
    }

    /// <summary>
    /// Writes ColaboradorConsultado into the form. The id written as text is what later makes
    /// validation treat the submit as an edit.
    /// </summary>
    public void CargarDatosColaborador()
    {
        Codigo_field.SetInput(ColaboradorConsultado.id + "");
        Rut_field.SetInput(ColaboradorConsultado.rut_persona);
        NombreCompleto_field.SetInput(ColaboradorConsultado.Persona.nombre_completo);
        Email_field.SetInput(ColaboradorConsultado.Persona.Contacto.email);
        telefono_principal_field.SetInput(ColaboradorConsultado.Persona.Contacto.telefono_principal);
        telefono_secundario_field.SetInput(ColaboradorConsultado.Persona.Contacto.telefono_secundario);
        calle_field.SetInput(ColaboradorConsultado.Persona.Direccion.direccion);
        comuna_field.SetInput(ColaboradorConsultado.Persona.Direccion.comuna);
        ciudad_field.SetInput(ColaboradorConsultado.Persona.Direccion.ciudad);
        // Blanking the password leaves ColaboradorIngresado.Password unset unless the user types a
        // new one.
        passwordInputField.text = string.Empty;
        CargoDropdown.SelectById(ColaboradorConsultado.id_cargo);
        SucursalDropdown.SelectById(ColaboradorConsultado.id_sucursal);
        // Matches the state to a dropdown option by its label text, not by index.
        SetDropdownValue(Estado, ColaboradorConsultado.estado);
    }


    /// <summary>
    /// Each cargo becomes an option labelled with its name and keyed by its id, the value that
    /// SelectById and SelectedId work with.
    /// </summary>
    public void PopulateDropdownCargos()
    {
        List<DropdownOption> options = DataManager.Instance.Cargos.Select(cargo => new DropdownOption(
            cargo.cargo,
            cargo.id
        )).ToList();

        CargoDropdown.SetOptions(options);
    }
    public void PopulateDropdownSucursales()
    {
        List<DropdownOption> options = DataManager.Instance.sucursales.Select(sucursal => new DropdownOption(
            sucursal.Nombre,
            sucursal.id
        )).ToList();

        SucursalDropdown.SetOptions(options);
    }

    /// <summary>
    /// Reads every field and copies each value that passes into ColaboradorIngresado, appending a
    /// label to warning for each one that fails. It keeps checking after a failure, so the message
    /// lists every problem. For example, an empty RUT plus no cargo returns false with warning
    /// "Revisar los siguientes valores :  Rut invalido, Debe seleccionar Cargo,".
    /// </summary>
    public bool ValidarFormularioColaborador()
    {
        bool esValido = true;
        ColaboradorIngresado = new AltaColaboradorPersonaViewModel();
        warning = "Revisar los siguientes valores : ";
        // 1. Validar ID
        string codigoTexto = Codigo_field.GetInput();
        // In edit mode the id comes from ColaboradorConsultado rather than from the field text,
        // and Estado is read only here. In create mode IdColaborador stays null and Estado is not
        // set.
        if (!string.IsNullOrEmpty(codigoTexto))
        {
            ColaboradorIngresado.IdColaborador = ColaboradorConsultado.id;
            ColaboradorIngresado.Estado = ParseDropdownToBool(Estado);
        }
        else
        {
            ColaboradorIngresado.IdColaborador = null;
        }

        // 2. Validar Rut
        string Rut_f = Rut_field.GetInput();

        // 3. Validar nombre
        string NombreCompleto_f = NombreCompleto_field.GetInput();
        // 4. Validar calle
        string calle_f = calle_field.GetInput();
        // 5. Validar comuna
        string comuna_f = comuna_field.GetInput();
        // 6. Validar ciudad
        string ciudad_f = ciudad_field.GetInput();
        // 7. Validar telefono
        string telefono_principal_f = telefono_principal_field.GetInput();

        string telefono_secundario_f = telefono_secundario_field.GetInput();

        string email_f = Email_field.GetInput();

        string password_f = Password_field.GetInput();
        // The password is optional: only a non-empty value is copied into the model.
        if (!string.IsNullOrEmpty(password_f))
        {
            ColaboradorIngresado.Password = password_f;
        }


        // The RUT must be non-empty and must also pass Rut.ValidaRut.
        if (Rut_f != "" && Rut.ValidaRut(Rut_f))
        {
            ColaboradorIngresado.RutPersona = Rut_f;
        }
        else
        {
            warning += " Rut invalido,";
            esValido = false;
        }

        if (email_f != "" && EmailValidator.IsValidEmail(email_f))
        {
            ColaboradorIngresado.Email = email_f;
        }
        else
        {
            warning += " Email,";
            esValido = false;
        }


        if (NombreCompleto_f != "")
        {
            ColaboradorIngresado.NombreCompleto = NombreCompleto_f;
        }
        else
        {
            warning += " Nombre completo,";
            esValido = false;
        }

        // The main phone is required and must pass the field's own CheckNumber.
        if (telefono_principal_f != "" && telefono_principal_field.CheckNumber(telefono_principal_f))
        {
            ColaboradorIngresado.TelefonoPrincipal = telefono_principal_f;
        }
        else
        {
            warning += " Teléfono principal incorrecto,";
            esValido = false;
        }

        // The secondary phone is optional: an empty value is accepted and left unset, and only a
        // non-empty value that fails CheckNumber adds a warning.
        if (telefono_secundario_f != "" && telefono_secundario_field.CheckNumber(telefono_secundario_f))
        {
            ColaboradorIngresado.TelefonoSecundario = telefono_secundario_f;
        }
        else if (telefono_secundario_f != "")
        {
            warning += " Teléfono secundario incorrecto,";
            esValido = false;
        }

        if (calle_f != "")
        {
            ColaboradorIngresado.Direccion = calle_f;
        }
        else
        {
            warning += " Dirección,";
            esValido = false;
        }


        if (comuna_f != "")
        {
            ColaboradorIngresado.Comuna = comuna_f;
        }
        else
        {
            warning += " Comuna,";
            esValido = false;
        }

        if (ciudad_f != "")
        {
            ColaboradorIngresado.Ciudad = ciudad_f;
        }
        else
        {
            warning += " Ciudad,";
            esValido = false;
        }

        // A dropdown counts as chosen only when SelectedId has a value.
        if (!CargoDropdown.SelectedId.HasValue)
        {
            warning += " Debe seleccionar Cargo,";
            esValido = false;
        }
        else
        {
            ColaboradorIngresado.IdCargo = CargoDropdown.SelectedId.Value;
        }

        if (!SucursalDropdown.SelectedId.HasValue)
        {
            warning += " Debe seleccionar Sucursal,";
            esValido = false;
        }
        else
        {

            ColaboradorIngresado.IdSucursal = SucursalDropdown.SelectedId.Value;
        }

        return esValido;


    }

    /// <summary>
    /// Sets interactability for every field in Campos at once; callers then override single fields
    /// such as RUT and code afterwards.
    /// </summary>
    public void EnableDisableFields(bool _state)
    {
        foreach (Campo _campo in Campos)
        {
            _campo.SetInteractable(_state);
        }
    }

    public void LimpiarFormulario()
    {
        foreach (Campo _campo in Campos)
        {
            _campo.LimpiarInput();
        }
    }

    public void DesactivarBotones()
    {
        foreach (GameObject b in Botones)
        {
            b.SetActive(false);
        }
    }

    public void CheckFields()
    {
        foreach (Campo _campo in Campos)
        {
            _campo.CheckField();
        }
    }

    /// <summary>
    /// Sends the validated model to ApiController.DarAltaOModificarColaborador; otherwise shows the
    /// collected warning.
    /// </summary>
    public void AltaColaborador()
    {
        if (ValidarFormularioColaborador())
        {
            ApiController.Instance.DarAltaOModificarColaborador(ColaboradorIngresado);
        }
        else
        {
            // Every failing check ends its text with a comma, so dropping the last character and
            // adding a period turns "... Email," into "... Email.".
            warning = warning.Substring(0, warning.Length - 1) + ".";
            Modal.Raise(warning);
        }
    }

    private void OnToggleValueChanged(bool isOn)
    {
        // Cambia entre visible y oculto
        passwordInputField.contentType = isOn ? TMP_InputField.ContentType.Standard : TMP_InputField.ContentType.Password;
        // Without forcing a label update, the new content type would not show until the text
        // changed.
        passwordInputField.ForceLabelUpdate(); // Refresca el campo
    }

    /// <summary>
    /// Splits on spaces only, dropping empty pieces, and keeps the first character of each word in
    /// upper case. For example, "  juan  pérez " gives "JP"; null or blank input gives an empty
    /// string.
    /// </summary>
    public static string ObtenerIniciales(string input)
    {
        if (string.IsNullOrWhiteSpace(input))
        {
            return string.Empty; // Si el string está vacío o es nulo, regresar una cadena vacía
        }

        // Dividir el string en palabras y tomar la primera letra de cada una
        char[] iniciales = input.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                                .Select(palabra => char.ToUpper(palabra[0])) // Tomar la primera letra y convertirla a mayúscula
                                .ToArray();

        return new string(iniciales); // Convertir el array de caracteres en un string
    }
    /// <summary>
    /// Chooses the option whose label is exactly "De Alta" or "De Baja", so the dropdown labels
    /// must match these strings. RefreshShownValue updates the caption to the new index.
    /// </summary>
    public void SetDropdownValue(TMP_Dropdown dropdown, bool isAlta)
    {
        if (isAlta)
        {
            dropdown.value = dropdown.options.FindIndex(option => option.text == "De Alta");
        }
        else
        {
            dropdown.value = dropdown.options.FindIndex(option => option.text == "De Baja");
        }

        dropdown.RefreshShownValue();
    }

    /// <summary>
    /// Only the label "De Alta" maps to true; any other selected label gives false. The result is
    /// also logged as a warning.
    /// </summary>
    public bool ParseDropdownToBool(TMP_Dropdown dropdown)
    {
        // Obtén el texto del valor seleccionado en el Dropdown
        string estadoTexto = dropdown.options[dropdown.value].text;

        // Mapear el texto a un booleano
        bool estado = estadoTexto == "De Alta";

        Debug.LogWarning("Estado registrado = " + estado);

        return estado;
    }

}
