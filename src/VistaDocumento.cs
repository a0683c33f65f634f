/*
 * Builds and submits a sales document, either a sales voucher or a quotation, from the current
 * cart and a customer form. A form entry method first replaces the shared
 * AltaOModificacionDocumentoViewModel. It then fills seller, branch and issuer data from
 * DataManager, computes the cart totals and clears the customer fields. The customer fields are
 * typed by hand or filled from a copied client, a person or a company. On submit,
 * ValidarFormularioDocumento checks the fields and writes the accepted ones into that same view
 * model. The Generar methods then either send the model through ApiController or raise a modal
 * listing the problems, so an entry method has to run before any submit.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class VistaDocumento : MonoBehaviour
{
    #region BASICOS

    /// <summary>
    /// Request model that every step writes into; it is replaced on each form entry so receptor
    /// data from an earlier document is not reused.
    /// </summary>
    private AltaOModificacionDocumentoViewModel documento = new AltaOModificacionDocumentoViewModel();
    /// <summary>
    /// Cart totals recomputed by CalcularTotalesCarro and copied into documento.
    /// </summary>
    private decimal IVA = 0;
    private decimal TOTAL = 0;
    private decimal TOTAL_DESCUENTOS = 0;
    private decimal NETO = 0;
    private Empresa EmpresaConsultada = new Empresa();
    private Persona ParticularConsultado = new Persona();
    private Cliente ClienteGuardado = new Cliente();
    /// <summary>
    /// When true, a non-empty RUT is stored as typed without Rut.ValidaRut; OnEnable resets it to
    /// false.
    /// </summary>
    public bool dniExtranjero = false;
    #endregion
    [SerializeField]
    TMP_Text TituloText;
    [SerializeField]
    TMP_Text Output_Text;
    [Header("Textos Emisor")]
    [Space]
    #region VARIABLES EMISOR


    [SerializeField]
    private TMP_Text RutEmisorText;
    [SerializeField]
    private TMP_Text RazonSocialEmisorText;
    [SerializeField]
    private TMP_Text GiroEmisorText;
    [SerializeField]
    private TMP_Text DireccionEmisorText;
    [SerializeField]
    private TMP_Text ComunaEmisorText;
    [SerializeField]
    private TMP_Text CiudadEmisorText;
    [SerializeField]
    private TMP_Text TelefonoEmisorText;
    [SerializeField]
    private TMP_Text EmailEmisorText;
    #endregion
    [Header("Textos Sucursal")]
    [Space]
    [SerializeField]
    private TMP_Text NombreSucursalText;
    [SerializeField]
    private TMP_Text DireccionSucursalText;
    [SerializeField]
    private TMP_Text ComunaSucursalText;
    [SerializeField]
    private TMP_Text CiudadSucursalText;
    [SerializeField]
    private TMP_Text TelefonoSucursalText;
    [SerializeField]
    private TMP_Text EmailSucursalText;
    [Header("Campos Receptor")]
    [Space]
    #region VARIABLES RECEPTOR

    public TMP_Dropdown TipoCliente;
    [SerializeField]
    private Campo Rut_field;
    [SerializeField]
    private Campo NombreRazonSocial_field;
    [SerializeField]
    private Campo Email_field;
    [SerializeField]
    private Campo telefono_principal_field;
    [SerializeField]
    private Campo calle_field;
    [SerializeField]
    private Campo comuna_field;
    [SerializeField]
    private Campo ciudad_field;
    [SerializeField]
    private CustomDropdownWithScroll CiudadScroll;
    [SerializeField]
    private CustomDropdownWithScroll ComunaScroll;
    [SerializeField]
    private Campo[] Campos;
    #endregion

    [Header("Botones")]
    [Space]
    [SerializeField] private GameObject[] Botones;
    [SerializeField]
    private GameObject BotonCrearCotizacion;
    [SerializeField]
    private GameObject BotonCrearVoucher;
    [SerializeField]
    private GameObject PegarDatosDelClienteButton;
    [Header("Eventos")]
    [Space]
    public GameEventStringSO Modal;

    /// <summary>
    /// Collects validation messages, each appended as " text,", so the Generar methods can swap the
    /// final character for a period.
    /// </summary>
    private string warning;
    public PosHandler POS;

    public void EsExtranjero(bool state)
    {

        dniExtranjero = state;
    }
    /// <summary>
    /// The listener is added here and removed in OnDisable, so repeated enable cycles do not stack
    /// OnTipoClienteChanged handlers.
    /// </summary>
    void OnEnable()
    {
        dniExtranjero = false;
        TipoCliente.onValueChanged.AddListener(OnTipoClienteChanged);
    }
    private void OnDisable()
    {
        TipoCliente.onValueChanged.RemoveListener(OnTipoClienteChanged);
    }
    /// <summary>
    /// Switching customer type clears the form before recording the new type id, so values typed
    /// for one type are not kept for the other.
    /// </summary>
    private void OnTipoClienteChanged(int value)
    {
        LimpiarFormulario();
        AsignarTipoCliente();
    }
    #region LIMPIEZA
    /// <summary>
    /// Order matters: documento is replaced first because AsignarTipoCliente, PopulateEmisorData
    /// and PopulateCarroData write into whichever instance it holds. For a voucher, the consulted
    /// document's Id is carried over when it has one, so CrearOModificarDocumento receives that id.
    /// All buttons in Botones are hidden, then only the voucher button is shown.
    /// </summary>
    public void FormularioAltaVoucher()
    {
        TituloText.text = "Voucher de Venta";
        documento = new AltaOModificacionDocumentoViewModel();
        documento.IdTipoDocumento = 5;
        if (DataManager.Instance.documentoConsultado.Id != null)
        {
            documento.Id = DataManager.Instance.documentoConsultado.Id;
        }


        AsignarTipoCliente();
        PopulateEmisorData();
        PopulateCarroData();
        LimpiarFormulario();
        PopulateSucursal();
        PopulateEmisor();
        DesactivarBotones();

        BotonCrearVoucher.SetActive(true);
        HandlePegarButton();
    }
    /// <summary>
    /// Same sequence as FormularioAltaVoucher with document type 4 instead of 5, no Id copied from
    /// the consulted document, and the quotation button shown instead.
    /// </summary>
    public void FormularioCotizacion()
    {
        TituloText.text = "COTIZACION";
        documento = new AltaOModificacionDocumentoViewModel();
        documento.IdTipoDocumento = 4;


        AsignarTipoCliente();
        PopulateEmisorData();
        PopulateCarroData();
        LimpiarFormulario();

        PopulateSucursal();
        PopulateEmisor();
        DesactivarBotones();
        BotonCrearCotizacion.SetActive(true);
        HandlePegarButton();
    }
    /// <summary>
    /// The paste button is hidden when the copied client's id_rut equals string.Empty and shown for
    /// any other value.
    /// </summary>
    private void HandlePegarButton()
    {
        if (DataManager.Instance.ClienteCopiado.id_rut == string.Empty)
        {

            PegarDatosDelClienteButton.SetActive(false);
        }
        else
        {
            PegarDatosDelClienteButton.SetActive(true);
        }

    }
    /// <summary>
    /// Clears every Campo in Campos and the response text, and closes both dropdowns; documento
    /// itself is not touched.
    /// </summary>
    public void LimpiarFormulario()
    {
        foreach (var c in Campos)
        {
            c.LimpiarInput();
        }
        Output_Text.text = "";
        CiudadScroll.CerrarDropdown();
        ComunaScroll.CerrarDropdown();
        return;
    }
    #endregion
    #region POPULATE CAMPOS

    /// <summary>
    /// Fills only RUT, name, email and phone from the copied client; the address fields keep
    /// whatever they held.
    /// </summary>
    public void PopulateClienteGuardadoData()
    {
        Debug.Log("PopulateClienteGuardadoData");
        ClienteGuardado = DataManager.Instance.ClienteCopiado;
        Rut_field.SetInput(ClienteGuardado.id_rut);
        NombreRazonSocial_field.SetInput(ClienteGuardado.nombre);
        Email_field.SetInput(ClienteGuardado.email);
        telefono_principal_field.SetInput(ClienteGuardado.telefono_principal);
        CiudadScroll.CerrarDropdown();
        ComunaScroll.CerrarDropdown();
    }
    /// <summary>
    /// The person and company variants also fill street, commune and city from the record's
    /// address, then close both dropdowns.
    /// </summary>
    public void PopulateClientePersonaData()
    {
        ParticularConsultado = DataManager.Instance.PersonaConsultada;

        Rut_field.SetInput(ParticularConsultado.rut_persona);
        NombreRazonSocial_field.SetInput(ParticularConsultado.nombre_completo);
        Email_field.SetInput(ParticularConsultado.Contacto.email);

        telefono_principal_field.SetInput(ParticularConsultado.Contacto.telefono_principal);
        calle_field.SetInput(ParticularConsultado.Direccion.direccion);

        comuna_field.SetInput(ParticularConsultado.Direccion.comuna);
        ciudad_field.SetInput(ParticularConsultado.Direccion.ciudad);


        CiudadScroll.CerrarDropdown();
        ComunaScroll.CerrarDropdown();
    }
    public void PopulateClienteEmpresaData()
    {
        EmpresaConsultada = DataManager.Instance.EmpresaConsultada;
        Rut_field.SetInput(EmpresaConsultada.rut_empresa);

        NombreRazonSocial_field.SetInput(EmpresaConsultada.razon_social);
        Email_field.SetInput(EmpresaConsultada.contacto.email);
        telefono_principal_field.SetInput(EmpresaConsultada.contacto.telefono_principal);
        calle_field.SetInput(EmpresaConsultada.direccion.direccion);
        comuna_field.SetInput(EmpresaConsultada.direccion.comuna);
        ciudad_field.SetInput(EmpresaConsultada.direccion.ciudad);

        CiudadScroll.CerrarDropdown();
        ComunaScroll.CerrarDropdown();
    }

    /// <summary>
    /// Display only: nothing here is written into documento.
    /// </summary>
    public void PopulateSucursal()
    {
        //aca se llama a una funcion que popula con los datos de la sucursal a la vista correspondiente

        Sucursal aux = DataManager.Instance.sucursalActual;  //Esta es la sucursal con la que tu estas clickeando al iniciar sesion
        NombreSucursalText.text = aux.Nombre;
        DireccionSucursalText.text = aux.Direccion.direccion;
        ComunaSucursalText.text = aux.Direccion.comuna;
        CiudadSucursalText.text = aux.Direccion.ciudad;
        TelefonoSucursalText.text = aux.Contacto.telefono_principal;
        EmailSucursalText.text = aux.Contacto.email;
    }
    /// <summary>
    /// Shows the head office as issuer; PopulateEmisorData copies the same record into documento.
    /// </summary>
    public void PopulateEmisor()
    {
        Empresa aux = DataManager.Instance.CasaMatriz;

        RutEmisorText.text = aux.rut_empresa;
        RazonSocialEmisorText.text = aux.razon_social;
        GiroEmisorText.text = aux.giro;
        DireccionEmisorText.text = aux.direccion.direccion;
        ComunaEmisorText.text = aux.direccion.comuna;
        CiudadEmisorText.text = aux.direccion.ciudad;
        TelefonoEmisorText.text = aux.contacto.telefono_principal;
        EmailEmisorText.text = aux.contacto.email;
    }
    #endregion
    /// <summary>
    /// Returns false when the RUT, name or phone fails. Each accepted value is written into
    /// documento as it is checked, so passing fields are stored even when the overall result is
    /// false. Email never makes the result false: it is stored only when non-empty and accepted by
    /// EmailValidator.
    /// </summary>
    public bool ValidarFormularioDocumento()
    {
        bool IsFullness = true;
        warning = "Revisar los siguientes valores : ";

        string rut = Rut_field.GetInput();
        string name = NombreRazonSocial_field.GetInput();
        string concat = calle_field.GetInput();

        string comuna = comuna_field.GetInput();
        string ciudad = ciudad_field.GetInput();


        string telefono = telefono_principal_field.GetInput();
        string email = Email_field.GetInput();

        // An empty RUT fails in both modes. A non-empty one is checked with Rut.ValidaRut unless
        // dniExtranjero is set, in which case it is stored as typed.
        if (rut == "")
        {
            warning += " Rut no puede ser vacío,";
            IsFullness = false;
        }
        else if (!dniExtranjero)
          if (!Rut.ValidaRut(rut))
            {
                warning += " Rut no válido,";
                IsFullness = false;
            }
            else
            {
                documento.RutReceptor = Rut_field.GetInput();
            }
        else
        {
            documento.RutReceptor = Rut_field.GetInput();
        }
        if (name != "")
        {
            documento.NombreReceptor = name;
        }
        else
        {
            warning += " Nombre completo,";
            IsFullness = false;
        }
        // A phone is accepted only when non-empty and passing CheckNumber. Otherwise the result is
        // false, and the checks below only add hints. For example, "12345" gets both the length
        // hint and the '+' hint, because it is shorter than 8 characters and does not start with
        // '+'.
        if (telefono != "" && telefono_principal_field.CheckNumber(telefono))
        {
            documento.TelefonoReceptor = telefono;
        }
        else
        {
            if (telefono.Length < 8)
            {
                warning += " Telefono principal debe tener al menos 10 digitos despues del '+',";

            }
            if (telefono.StartsWith("+") && telefono.Length > 1)
            {
                string telefonoSinMas = telefono.Substring(1);

                // Verificar si el telefono tiene solo numeros después del simbolo '+'
                if (!NumericValidator.IsNumeric(telefonoSinMas))
                {
                    warning += " Telefono principal solo debe tener números despues del '+',";

                }
            }
            else
            {
                warning += " Telefono principal debe incluir simbolo '+',";

            }

            IsFullness = false;
        }
     
        if (email != "" && EmailValidator.IsValidEmail(email))
        {

            documento.EmailReceptor = email;
        }


        // Address values are copied without any check, even when empty.
        documento.DireccionReceptor = concat;
        documento.ComunaReceptor = comuna;
        documento.CiudadReceptor = ciudad;
        return IsFullness;
    }
    #region CREACION DOCUMENTO
    /// <summary>
    /// On success, when POS.GetStock returns non-null for the current branch, the stock update
    /// request is issued before the document request. On failure, the last character of warning is
    /// replaced with a period, turning the final " message," into " message." before the modal is
    /// raised.
    /// </summary>
    public void GenerarVoucher()
    {
        if (ValidarFormularioDocumento())
        {
            if (POS.GetStock(DataManager.Instance.sucursalActual.id) != null)
            {
                ApiController.Instance.ActualizarStockMultiple(POS.GetStock(DataManager.Instance.sucursalActual.id));
            }
            ApiController.Instance.CrearOModificarDocumento(documento);
        }
        else
        {
            warning = warning.Substring(0, warning.Length - 1);
            warning += ".";
            Modal.Raise(warning);
        }

    }
    /// <summary>
    /// Same as GenerarVoucher without the stock update.
    /// </summary>
    public void GenerarCotizacion()
    {
        if (ValidarFormularioDocumento())
        {
            ApiController.Instance.CrearOModificarDocumento(documento);
        }
        else
        {
            warning = warning.Substring(0, warning.Length - 1);
            warning += ".";
            Modal.Raise(warning);
        }

    }
    #endregion

    #region DATA DICCIONARY


    /// <summary>
    /// Fills the branch, seller and issuer fields from DataManager's current branch, credentials
    /// and head office, on the documento instance present at the time of the call.
    /// </summary>
    public void PopulateEmisorData()
    {

        documento.IdSucursal = DataManager.Instance.sucursalActual.id;
        documento.IdVendedor = DataManager.Instance.Credenciales.id;
        documento.NombreVendedor = DataManager.Instance.Credenciales.nombre;

        Empresa auxentr = DataManager.Instance.CasaMatriz;
        //EMISOR
        documento.RutEmisor = auxentr.rut_empresa;
        documento.NombreEmisor = auxentr.razon_social;
        documento.GiroEmisor = auxentr.giro;
        documento.DireccionEmisor = auxentr.direccion.direccion;
        documento.ComunaEmisor = auxentr.direccion.comuna;
        documento.CiudadEmisor = auxentr.direccion.ciudad;
        documento.TelefonoEmisor = auxentr.contacto.telefono_principal;
        documento.EmailEmisor = auxentr.contacto.email;
    }
    /// <summary>
    /// Assigns the current cart to the document and recomputes every total from its items.
    /// </summary>
    public void PopulateCarroData()
    {
        //DETALLE
        documento.ListaItem = DataManager.Instance.CarroActual;
        CalcularTotalesCarro(documento.ListaItem.Items);

    }
    /// <summary>
    /// Every item is recomputed before summing, so stale ValorTotal values are never added. TOTAL
    /// is treated as tax-inclusive: NETO is TOTAL divided by 1.19 and IVA is the remainder, so NETO
    /// plus IVA equals TOTAL. Example: one item at 1000 with unit discount 100 and quantity 3 gives
    /// TOTAL 2700, NETO 2268.91, IVA 431.09 and TOTAL_DESCUENTOS 300. An empty list gives all
    /// zeros.
    /// </summary>
    public void CalcularTotalesCarro(List<Item> _listaActual)

    {
        Debug.Log("CalcularTotalesCarro");

        // Reset so that repeated calls do not accumulate.
        TOTAL = 0;
            TOTAL_DESCUENTOS = 0;
        foreach (Item item in _listaActual)
        {
            CalcularValorItem(item);

            TOTAL += item.ValorTotal;
            // CalcularValorItem has just assigned DescuentoTotal, so .Value finds a value.
            TOTAL_DESCUENTOS += item.DescuentoTotal.Value;

        }

        // Math.Round without a mode rounds half to even at the second decimal.
        NETO = Math.Round(TOTAL / 1.19m, 2);
        IVA = TOTAL - NETO;

        documento.Neto = NETO;
        documento.Total = TOTAL;
        documento.Iva = IVA;
        documento.TotalDescuentos = TOTAL_DESCUENTOS;


    }
    /// <summary>
    /// A missing DescuentoUnitario counts as 0, and the discount is taken per unit before
    /// multiplying by quantity. For example, price 500, no discount and quantity 2 give
    /// DescuentoTotal 0 and ValorTotal 1000.
    /// </summary>
    public void CalcularValorItem(Item item)
    {
        //Aqui calcula los valores individualmente

        decimal Diferencia = item.PrecioUnitario - item.DescuentoUnitario.GetValueOrDefault();
        item.DescuentoTotal =(item.DescuentoUnitario.GetValueOrDefault() * item.Cantidad);
        item.ValorTotal = Diferencia * item.Cantidad;
    }
    /// <summary>
    /// Dropdown index 0 maps to customer type 1003 and index 1 to 1004; any other index leaves
    /// IdTipoCliente as it was.
    /// </summary>
    public void AsignarTipoCliente()
    {
        if (TipoCliente.value == 0)
        {
            documento.IdTipoCliente = 1003;
        }
        else if (TipoCliente.value == 1)
        {
            documento.IdTipoCliente = 1004;
        }
    }

    #endregion 

    /// <summary>
    /// Shows an API response in the same text that LimpiarFormulario clears.
    /// </summary>
    public void RespuestaConsulta(string _string)
    {
        Output_Text.text = _string;
    }
    /// <summary>
    /// Hides every non-null entry in Botones; the form entry methods then reactivate the one button
    /// they need.
    /// </summary>
    public void DesactivarBotones()
    {
        foreach (GameObject g in Botones)
        {
            if (g != null)
            {
                g.SetActive(false);
            }
        }

    }

}
