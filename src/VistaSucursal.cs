/*
 * Runs the branch form for both creation and modification. FormularioAltaSucursal clears and
 * unlocks the fields and hides the code field. FormularioModificarSucursal fetches the branch from
 * DataManager into sucursalSeleccionada, fills the fields and shows the code field read-only. Each
 * mode shows only its own button after turning off the Botones set. ValidarFormularioSucursal
 * copies the inputs into sucursalIngresada and adds a warning for each bad field; AltaSucursal
 * then sends that model to ApiController.ActualizarSucursal or raises the warning through Modal.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using DraritorPOS.Vistas;
using UnityEngine.UI;
using System;

public class VistaSucursal : MonoBehaviour
{
    [SerializeField] private TMP_Text Titulo;
    /// <summary>
    /// Branch loaded by FormularioModificarSucursal; ValidarFormularioSucursal takes the Id from it
    /// when the code field is not empty.
    /// </summary>
    private Sucursal sucursalSeleccionada = new Sucursal();

    /// <summary>
    /// Model filled by validation and sent by AltaSucursal; FormularioAltaSucursal replaces it with
    /// a new one.
    /// </summary>
    private SucursalView sucursalIngresada = new SucursalView();

    [Header("Campos")]

    [Space]
    [SerializeField] private Campo Codigo_field;
    [SerializeField] private Campo NombreSucursal_field;
    [SerializeField] private Campo Email_field;
    [SerializeField] private Campo telefono_principal_field;
    [SerializeField] private Campo telefono_secundario_field;
    [SerializeField] private Campo calle_field;
    [SerializeField] private Campo comuna_field;
    [SerializeField] private Campo ciudad_field;
    /// <summary>
    /// Fields that are cleared, locked or unlocked, and checked as a group; the named fields above
    /// are read one by one.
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

    [Header("Dropdown")]

    [Space]
    [SerializeField] DropdownControllerWithSearch PlazasDropdownWithSearch;

    [SerializeField] CustomDropdownWithScroll CiudadDropdown;
    [SerializeField] CustomDropdownWithScroll ComunaDropdown;

    private string warning;

    void Update()
    {

        // Polled each frame, so the form closes on Escape whenever this component is active.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            CerrarFormulario();
        }

    }
    [SerializeField] FormulariosHandler formulariosHandler;

    [SerializeField] GameObject formularioActual;

    public void CerrarFormulario()
    {
        // Does nothing unless both the handler and the form to close are assigned.
        if (formularioActual != null && formulariosHandler != null)
        {
            formulariosHandler.CerrarFormulario(formularioActual);
        }
    }
    private void OnEnable()
    {
        PopulateDropdownPlazas();
        // Each opening starts with the city, commune and plaza lists closed.
        CerrarDropdown();

    }
    public void CerrarDropdown()
    {
        CiudadDropdown.CerrarDropdown();
        ComunaDropdown.CerrarDropdown();
        PlazasDropdownWithSearch.CerrarDropdown();
    }
    public void PopulateDropdownPlazas()
    {
        List<DropdownOption> dropdownOptions = new List<DropdownOption>();

        foreach (var plaza in DataManager.Instance.Plazas)
        {
            // Options are labelled with the plaza name and keyed by its id, which later becomes
            // IdPlaza.
            DropdownOption option = new DropdownOption(plaza.NombrePlaza, plaza.Id);
            dropdownOptions.Add(option);
        }
        PlazasDropdownWithSearch.SetOptions(dropdownOptions);
    }

    public void FormularioAltaSucursal()
    {
        Titulo.text = "Alta Sucursal";

        sucursalIngresada = new SucursalView();
        LimpiarFormulario();
        DesactivarBotones();
        BotonAlta.SetActive(true);
        // The code field is hidden for a new branch; if it is also empty, validation sends a null
        // Id.
        Codigo_field.gameObject.SetActive(false);
        EnableDisableFields(true);
        CheckFields();
    }

    public void FormularioModificarSucursal(int _id)
    {
        Titulo.text = "Modificar Sucursal";

        sucursalSeleccionada = DataManager.Instance.ObtenerSucursalPorId(_id);
        CargarDatosSucursal();
        DesactivarBotones();
        EnableDisableFields(true);
        Codigo_field.gameObject.SetActive(true);
        // The code is shown but read-only; validation takes the Id from sucursalSeleccionada, not
        // from this field.
        Codigo_field.SetInteractable(false);
        BotonGuardar.SetActive(true);
    }

    public void CargarDatosSucursal()
    {
        // Contacto, Direccion and Plaza are read directly, so the loaded branch must have them
        // set.
        Codigo_field.SetInput(sucursalSeleccionada.id.ToString());
        NombreSucursal_field.SetInput(sucursalSeleccionada.Nombre);
        Email_field.SetInput(sucursalSeleccionada.Contacto.email);
        telefono_principal_field.SetInput(sucursalSeleccionada.Contacto.telefono_principal);
        telefono_secundario_field.SetInput(sucursalSeleccionada.Contacto.telefono_secundario);


        calle_field.SetInput(sucursalSeleccionada.Direccion.direccion);
        comuna_field.SetInput(sucursalSeleccionada.Direccion.comuna);
        ciudad_field.SetInput(sucursalSeleccionada.Direccion.ciudad);

        PlazasDropdownWithSearch.SelectById(sucursalSeleccionada.Plaza.Id);
    }


    public void EnableDisableFields(bool _state)
    {
        foreach (Campo campo in Campos)
        {
            campo.SetInteractable(_state);
        }

    }

    public void CheckFields()
    {
        foreach (Campo campo in Campos)
        {
            campo.CheckField();
        }
    }

    public void ModificarFormulario()
    {
        EnableDisableFields(true);
    }

    public void LimpiarFormulario()
    {
        foreach (Campo campo in Campos)
        {
            campo.LimpiarInput();
        }
    }

    public void DesactivarBotones()
    {
        foreach (GameObject boton in Botones)
        {
            boton.SetActive(false);
        }
    }

    public bool ValidarFormularioSucursal()
    {
        bool formOK = true;

        warning = "Revisar los siguientes valores : ";

        // A non-empty code means an existing branch, and the Id comes from sucursalSeleccionada
        // rather than from the text; an empty code sets Id to null.
        var codigo = Codigo_field.GetInput();
        if (!string.IsNullOrEmpty(codigo))
        {
            sucursalIngresada.Id = sucursalSeleccionada.id;
        }
        else
        {
            Debug.LogWarning("Id Null Or Empty");
            sucursalIngresada.Id = null;
        }

        string nombreSucursal = NombreSucursal_field.GetInput();
        string calle = calle_field.GetInput();
        string comuna = comuna_field.GetInput();
        string ciudad = ciudad_field.GetInput();
        string telefono_principal = telefono_principal_field.GetInput();
        string telefono_secundario = telefono_secundario_field.GetInput();
        string email = Email_field.GetInput();
        // Email must be non-empty and accepted by EmailValidator.IsValidEmail.
        if (email != "" && EmailValidator.IsValidEmail(email))
        {

            sucursalIngresada.Email = email;
        }
        else
        {
            warning += " Email,";
            formOK = false;
        }
        if (nombreSucursal != "")
        {

            sucursalIngresada.Nombre = nombreSucursal;
        }
        else
        {
            warning += " Nombre completo,";
            formOK = false;
        }
        // When the check fails, the warnings say why: '12345' is under 8 characters and lacks '+',
        // so it adds both the length and the '+' messages, while '+56ab1234' adds only the
        // digits-only message.
        if (telefono_principal != "" && telefono_principal_field.CheckNumber(telefono_principal))
        {

            sucursalIngresada.TelefonoPrincipal = telefono_principal;
        }
        else
        {
            if (telefono_principal.Length < 8)
            {
                warning += " Teléfono principal debe tener al menos 10 dígitos después del '+',";
            }
            // A lone '+' fails the length guard and gets the missing '+' message, so Substring(1)
            // never sees an empty remainder.
            if (telefono_principal.StartsWith("+") && telefono_principal.Length > 1)
            {
                string phoneWithoutPrefix = telefono_principal.Substring(1); // Quitar el "+" para la validación
                if (!NumericValidator.IsNumeric(phoneWithoutPrefix))
                {
                    warning += " Teléfono principal solo debe tener números después del '+',";
                }
            }
            else
            {
                warning += " Teléfono principal debe incluir símbolo '+',";
            }
            formOK = false;

        }
        // The secondary phone is optional; an empty value is accepted and clears
        // TelefonoSecundario.
        if (telefono_secundario != "")
        {

            if (telefono_secundario_field.CheckNumber(telefono_secundario))
            {

                sucursalIngresada.TelefonoSecundario = telefono_secundario;
            }
            else
            {
                // A bad secondary phone adds warning text and sets formOK to false.
                if (telefono_secundario.Length < 8) warning += " Teléfono secundario debe tener al menos 10 dígitos después del '+',";
                                                                                                                                         //Check + length > 1
                if (telefono_secundario.StartsWith("+") && telefono_secundario.Length > 1)
                {
                    string phoneWithoutPrefix = telefono_secundario.Substring(1); // Quitar el "+" para la validación
                    if (!NumericValidator.IsNumeric(phoneWithoutPrefix))
                    {
                        warning += " Teléfono secundario solo debe tener números después del '+',";
                    }
                }
                else
                {
                    warning += " Teléfono secundario debe incluir símbolo '+',";
                }
                formOK = false;
            }
        }
        else
        {
            sucursalIngresada.TelefonoSecundario = telefono_secundario;
        }

        // A null selection or -1 counts as no plaza chosen.
        if (PlazasDropdownWithSearch.SelectedId == null || PlazasDropdownWithSearch.SelectedId == -1)
        {
            warning += " Debe seleccionar Plaza,";
            formOK = false;
        }
        else
        {
            sucursalIngresada.IdPlaza = PlazasDropdownWithSearch.SelectedId.Value;
        }

        // Street, commune and city are copied without checks, so empty values pass.
        sucursalIngresada.Direccion = calle;
        sucursalIngresada.Comuna = comuna;
        sucursalIngresada.Ciudad = ciudad;

        return formOK;
    }

    public void AltaSucursal()
    {
        if (ValidarFormularioSucursal())
        {
            ApiController.Instance.ActualizarSucursal(sucursalIngresada);
        }

        else
        {
            // Each warning ends with a comma, so replacing the last character with a period closes
            // the list.
            warning = warning.Substring(0, warning.Length - 1);
            warning = warning + ".";
            Modal.Raise(warning);
        }
    }
}
