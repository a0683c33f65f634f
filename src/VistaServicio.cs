/*
 * Drives the form for creating or editing a service, plus the list of that service's active
 * discounts. OnEnable fills the category, plaza and branch dropdowns and preselects the plaza and
 * branch of DataManager.sucursalActual; a plaza listener refills the branches whenever the plaza
 * changes. FormularioAltaServicio and FormularioModificarServicio reset the form and switch panels
 * and buttons, and the edit path also loads the service and requests its discounts, which
 * ListarDescuentos renders as rows. AltaServicio and ModificarServicio validate the fields into
 * ServicioIngresado, recompute the bonus total, and either send it to ApiController.AltaServicio
 * or show the warnings.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using UnityEngine.Networking;
using System;
using System.Globalization;

public class VistaServicio : MonoBehaviour
{
    //campos dinamicos
    [SerializeField] private TMP_Text Titulo;
    [SerializeField] private TMP_Text CodServicio;
    [SerializeField] private TMP_Text NombrePlaza;
    [SerializeField] private TMP_Text NombreSucursal;
    [SerializeField] private TMP_Text OutConsultaText;
    [SerializeField] private TMP_Text BonificacionTotalText;
    //campos de formulario
    //Dropdowns
    [SerializeField] private DropdownControllerWithSearch PlazasDropdown;
    [SerializeField] private DropdownControllerWithSearch SucursalDropdown;
    [SerializeField] private DropdownControllerWithSearch CategoriaDropdown;
    [SerializeField] private Campo NombreServicio_field;
    [SerializeField] private Campo DescripcionServicio_field;
    [SerializeField] private Campo PrecioNeto_field;
    [SerializeField] private Campo BonificacionValor_field;
    [SerializeField] private Campo BonificacionPorcentaje_field;
    [SerializeField] private Campo HH_field;
    [SerializeField] private Campo[] Campos;
    public GameEventStringSO Modal;
    private string warning;
    /// <summary>
    /// Rebuilt by each validation from the form fields, then sent to the API.
    /// </summary>
    private AltaModificarServicioViewModel ServicioIngresado = new AltaModificarServicioViewModel();
    /// <summary>
    /// The service being edited. Its Id and IdSucursal are what ValidarModificarServicio sends, and
    /// discount prices are computed from its Precio.
    /// </summary>
    private Servicio ServicioSelecionado = new Servicio();
    /// <summary>
    /// Holds the last result of CalcularBonificacionTotal, which is copied into ServicioIngresado
    /// at the end of each validation.
    /// </summary>
    private decimal BonificacionTotal = 0m;
    public GameObject SeleccionSucursalPanel;
    public GameObject DatosSucursalPanel;
    [Header("Botones")]
    [Space]
    [SerializeField] private GameObject[] Botones;
    [SerializeField] private GameObject BotonAlta;
    [SerializeField] private GameObject BotonGuardar;

    [Header("Descuento")]
    [Space]
    public GameObject DescuentosPanel;
    public GameObject CargaDescuentosPanel;
    public GameObject BotonCrearDescuento;
    /// <summary>
    /// LimpiarLista keeps this container's first child and removes the rest, so discount rows sit
    /// after that first child.
    /// </summary>
    public Transform descuentoContent;
    public FilaDescuentoProducto filaDescuentoProducto;
    [SerializeField] private TMP_Text descuentoOutText;
    public Color oddColor;
    public Color evenColor;

    /// <summary>
    /// Order matters here. The plaza must be selected before PopulateDropdownSucursales, which
    /// casts PlazasDropdown.SelectedId to int and would throw on null. The branch list must also
    /// exist before the current branch can be selected in it.
    /// </summary>
    void OnEnable()
    {
        PopulateDropdownTipoServico();
        PopulateDropdownPlazas();
        SucursalDropdown.InitializeWithNoOptions();
        // Paired with the RemoveListener in OnDisable, so enabling the view again does not
        // register the handler twice.
        PlazasDropdown.OnValueChanged.AddListener(OnPlazaDropdownValueChanged);
        BonificacionTotal = 0m;
        BonificacionTotalText.text = "";

        PlazasDropdown.SelectById(DataManager.Instance.sucursalActual.Plaza.Id);
        PopulateDropdownSucursales();
        SucursalDropdown.SelectById(DataManager.Instance.sucursalActual.id);
    }
    void OnDisable()
    {
        PlazasDropdown.OnValueChanged.RemoveListener(OnPlazaDropdownValueChanged);
    }

    public void FormularioAltaServicio()
    {
        Titulo.text = "Crear Servicio";
        LimpiarFormulario();
        DesactivarBotones();

        // A new service picks its plaza and branch from the dropdowns, so the read-only branch
        // data panel is hidden and no discounts are shown.
        DatosSucursalPanel.SetActive(false);
        SeleccionSucursalPanel.SetActive(true);
        
        BotonAlta.SetActive(true);
        DescuentosPanel.SetActive(false);
    }
    public void FormularioModificarServicio(int id)
    {
        Titulo.text = "Modificar Servicio";
        LimpiarFormulario();
        DesactivarBotones();
        
        DatosSucursalPanel.SetActive(true);
        SeleccionSucursalPanel.SetActive(false);

        // The service is also stored in DataManager.ServicioConsultado, so other code reading
        // DataManager sees the same service.
        ServicioSelecionado = DataManager.Instance.ObtenerServicioPorId(id);
        DataManager.Instance.ServicioConsultado = ServicioSelecionado;
        BotonGuardar.SetActive(true);
        DescuentosPanel.SetActive(true);
        CargarDatosServicios();
        SolicitarDescuentos();
    }
    public void CargarDatosServicios()
    {
        CodServicio.text = ServicioSelecionado.Id.ToString();
        int idSucursal = ServicioSelecionado.IdSucursal;
        NombrePlaza.text = DataManager.Instance.ObtenerNombrePlazaPorIdSucursal(idSucursal);
        NombreSucursal.text = DataManager.Instance.ObtenerNombreSucursalPorId(idSucursal);
        
        // A service without a bonus percentage leaves the field empty.
        BonificacionPorcentaje_field.SetInput(ServicioSelecionado.BonificacionPorcentaje.HasValue ? $"{(float)ServicioSelecionado.BonificacionPorcentaje.Value}" : "");
        // Amounts are written with es-ES formatting, matching the es-ES parsing in the validators.
        // A null bonus value passes null to SetInput.
        BonificacionValor_field.SetInput(ServicioSelecionado.BonificacionValor?.ToString(CultureInfo.GetCultureInfo("es-ES")));
        
        CategoriaDropdown.SelectById(ServicioSelecionado.IdTipoServicio);
        NombreServicio_field.SetInput(ServicioSelecionado.Nombre);
        DescripcionServicio_field.SetInput(ServicioSelecionado.Descripcion);
        PrecioNeto_field.SetInput(ServicioSelecionado.Precio.ToString(CultureInfo.GetCultureInfo("es-ES")));
        // Interpolating a null Minutos yields an empty string, which leaves the field blank.
        HH_field.SetInput($"{ServicioSelecionado.Minutos}");
        var bonificacion = ServicioSelecionado.BonificacionTotal.GetValueOrDefault();
        // N0 with es-ES groups thousands with dots and shows no decimals, so 1234567 appears as
        // 1.234.567. A missing total shows 0.
        BonificacionTotalText.text = bonificacion.ToString("N0", System.Globalization.CultureInfo.GetCultureInfo("es-ES"));
    }

    public void SolicitarDescuentos()
    {
        Debug.Log("SolicitarDescuentos");
        // The loading panel stays visible until ListarDescuentos hides it.
        CargaDescuentosPanel.SetActive(true);
        ApiController.Instance.ObtenerDescuentosActivosPorServicioYSucursal(ServicioSelecionado.Id, DataManager.Instance.sucursalActual.id);
    }

    public void ListarDescuentos()
    {
        CargaDescuentosPanel.SetActive(false);
        Debug.Log("ListarDescuentos");
        // Old rows are removed before new ones are instantiated, so repeated calls do not stack
        // lists.
        LimpiarLista(descuentoContent);
        if (DataManager.Instance.descuentosServiciosParticular.Count == 0)
        {
            descuentoOutText.text = "0 Descuentos encontrados.";
        }
        else
        {
            descuentoOutText.text = "";

            Debug.Log("Listar Descuentos");

            for (int i = 0; i < DataManager.Instance.descuentosServiciosParticular.Count; i++)
            {
                var descuento = DataManager.Instance.descuentosServiciosParticular[i];
                var descuentoFilaObject = Instantiate(filaDescuentoProducto, descuentoContent);
                var pos = i + 1;
                PopulateDatosDescuento(pos, descuentoFilaObject, descuento);

                // Parity uses the zero-based index, so the first row (pos 1) gets evenColor and
                // the second gets oddColor.
                if (i % 2 == 0)
                {
                    descuentoFilaObject.Background.color = evenColor;
                }
                else
                {
                    descuentoFilaObject.Background.color = oddColor;
                }


            }
        }
    }

    private void PopulateDatosDescuento(int pos, FilaDescuentoProducto f, DescuentoActivoServicioViewModel s)
    {
        var precioNeto = ServicioSelecionado.Precio;
        // The full percentage is used; e.g. price 20000 at 12.5% gives 2500 off, 17500 shown.
        var descuentoCalculo = (precioNeto * ((decimal)s.ProcentajeDescuento / 100m));
        var valorConDescuento = precioNeto - descuentoCalculo;
        f.SetId(s.IdDescuento);
        f.Numero.text = pos.ToString();
        f.Descuento.text = s.NombreDescuento;
        f.Procentaje.text = s.ProcentajeDescuento.ToString() + "%";
        f.Fecha.text = s.FechaModificacion.ToString("dd-MM-yyyy");
        // The discounted price is shown with no decimals, and the date as day-month-year.
        f.ValorConDescuento.text = valorConDescuento.ToString("F0");
        

    }

    public void DarBajaDescuento(int id)
    {
        // The id is resolved through DataManager first, and the found entry's IdDescuento is what
        // goes to the API.
        var descuento = DataManager.Instance.ObtenerDescuentoServicioParticularPorId(id);
        ApiController.Instance.DarBajaDescuento(descuento.IdDescuento);
    }
    public void LimpiarLista(Transform content)
    {
        // Index 0 is skipped, so the content's first child survives every clear. Destroy only
        // takes effect at the end of the frame, so childCount stays constant while the loop runs.
        if (content.childCount > 1)
        {
            for (int i = 1; i < content.childCount; i++)
            {
                Transform child = content.GetChild(i);
                Destroy(child.gameObject);
            }
        }
    }

    public void CerrarDropdowns()
    {
        PlazasDropdown.CerrarDropdown();
        SucursalDropdown.CerrarDropdown();
        CategoriaDropdown.CerrarDropdown();
    }


    public void LimpiarFormulario()
    {
        foreach (var input in Campos)
        {
            input.LimpiarInput();
        }
    }
    public void PopulateDropdownPlazas()
    {
        List<DropdownOption> dropdownOptions = new List<DropdownOption>();
        var plazas = DataManager.Instance.Plazas;

        foreach (Plaza plaza in plazas)
        {
            DropdownOption option = new DropdownOption(plaza.NombrePlaza, plaza.Id);
            dropdownOptions.Add(option);
        }

        PlazasDropdown.SetOptions(dropdownOptions);
    }

    public bool ValidarModificarServicio()
    {
        var flag = true;
        // A fresh model is created on every call, so values from an earlier attempt never carry
        // over.
        ServicioIngresado = new AltaModificarServicioViewModel();
        warning = "Revisar los siguientes valores: ";

        // On edit, the branch and the id come from the loaded service rather than from the
        // dropdowns.
        ServicioIngresado.IdSucursal = ServicioSelecionado.IdSucursal;
        ServicioIngresado.Id = ServicioSelecionado.Id;

        string nombre = NombreServicio_field.GetInput();
        string descripcion = DescripcionServicio_field.GetInput();
        string precioNeto = PrecioNeto_field.GetValue();
        string bonificacionProcentaje = BonificacionPorcentaje_field.GetValue();
        string bonificacionValor = BonificacionValor_field.GetValue();
        string hh = HH_field.GetInput();

        // Amounts are read with es-ES, as they are written; text that cannot be read counts as empty.
        if (decimal.TryParse(bonificacionValor, NumberStyles.Number, CultureInfo.GetCultureInfo("es-ES"), out decimal valorBonificacion))
        {
            ServicioIngresado.BonificacionValor = valorBonificacion;
        }
        else
        {
            ServicioIngresado.BonificacionValor = null;
        }
        // The percentage is optional: empty text gives null, and text that float.TryParse rejects
        // gives 0. It is parsed with the current culture, while the amounts use es-ES.
        if (bonificacionProcentaje != "")
        {
            ServicioIngresado.BonificacionPorcentaje = float.TryParse(bonificacionProcentaje, out float result) ? result : 0;
        }
        else
        {
            ServicioIngresado.BonificacionPorcentaje = null;
        }

        // With es-ES and NumberStyles.Number, "1.500,50" reads as 1500.50. A price that cannot be
        // read fails validation.
        if (decimal.TryParse(precioNeto, NumberStyles.Number, CultureInfo.GetCultureInfo("es-ES"), out decimal precio))
        {
            ServicioIngresado.Precio = precio;
        }
        else
        {
            warning += "El precio neto no puede estar vacío,";
            flag = false;
        }

        if (!string.IsNullOrEmpty(nombre))
        {
            ServicioIngresado.Nombre = nombre;
        }
        else
        {
            warning += "Debe ingresar un nombre para el servicio,";
            flag = false;
        }

        if (!string.IsNullOrEmpty(descripcion))
        {
            ServicioIngresado.Descripcion = descripcion;
        }
        else
        {
            warning += "Debe ingresar una descripción para el servicio,";
            flag = false;
        }
        // Minutes must be a whole number, so "90" is accepted and "1,5" is not.
        if (int.TryParse(hh, out int minutos))
        {
            ServicioIngresado.Minutos = minutos;
        }
        else
        {
            warning += "HH en minutos, no puede estar vacío,";
            flag = false;
        }

        // Both null and -1 mean no category was chosen.
        if (CategoriaDropdown.SelectedId == null || CategoriaDropdown.SelectedId == -1)
        {
            warning += "Debe seleccionar una categoria,";
            flag = false;
        }
        else
        {
            ServicioIngresado.IdTipoServicio = (int)CategoriaDropdown.SelectedId;
        }

        // Recomputes the total from the current fields before storing it.
        CalcularBonificacionTotal();
        ServicioIngresado.BonificacionTotal = BonificacionTotal;
        return flag;
    }


    /// <summary>
    /// Same checks as ValidarModificarServicio, except that the branch comes from SucursalDropdown
    /// and no Id is set.
    /// </summary>
    public bool ValidarAltaServicio()
    {
        var flag = true;
        ServicioIngresado = new AltaModificarServicioViewModel();
        warning = "Revisar los siguientes valores: ";
        string nombre = NombreServicio_field.GetInput();
        string descripcion = DescripcionServicio_field.GetInput();
        string precioNeto = PrecioNeto_field.GetValue();
        string bonificacionProcentaje = BonificacionPorcentaje_field.GetValue();
        string bonificacionValor = BonificacionValor_field.GetValue();
        string hh = HH_field.GetInput();

        if (decimal.TryParse(bonificacionValor, NumberStyles.Number, CultureInfo.GetCultureInfo("es-ES"), out decimal valorBonificacion))
        {
            ServicioIngresado.BonificacionValor = valorBonificacion;
        }
        else
        {
            ServicioIngresado.BonificacionValor = null;
        }
        if (bonificacionProcentaje != "")
        {
            ServicioIngresado.BonificacionPorcentaje = float.TryParse(bonificacionProcentaje, out float result) ? result : 0;
        }
        else
        {
            ServicioIngresado.BonificacionPorcentaje = null;
        }

        if (decimal.TryParse(precioNeto, NumberStyles.Number, CultureInfo.GetCultureInfo("es-ES"), out decimal precio))
        {
            ServicioIngresado.Precio = precio;
        }
        else
        {
            warning += "El precio neto no puede estar vacío,";
            flag = false;
        }

        if (int.TryParse(hh, out int minutos))
        {
            ServicioIngresado.Minutos = minutos;
        }
        else
        {
            warning += "HH en minutos, no puede estar vacío,";
            flag = false;
        }

        if (!string.IsNullOrEmpty(nombre))
        {
            ServicioIngresado.Nombre = nombre;
        }
        else
        {
            warning += "Debe ingresar un nombre para el servicio,";
            flag = false;
        }

        if (!string.IsNullOrEmpty(descripcion))
        {
            ServicioIngresado.Descripcion = descripcion;
        }
        else
        {
            warning += "Debe ingresar una descripción para el servicio,";
            flag = false;
        }


        // A branch is required here because a new service has no stored one to copy.
        if (SucursalDropdown.SelectedId == null || SucursalDropdown.SelectedId == -1)
        {
            warning += "Debe seleccionar una sucursal,";
            flag = false;
        }
        else
        {
            ServicioIngresado.IdSucursal = (int)SucursalDropdown.SelectedId;
        }

        if (CategoriaDropdown.SelectedId == null || CategoriaDropdown.SelectedId == -1)
        {
            warning += "Debe seleccionar una categoria,";
            flag = false;
        }
        else
        {
            ServicioIngresado.IdTipoServicio = (int)CategoriaDropdown.SelectedId;
        }

        CalcularBonificacionTotal();
        ServicioIngresado.BonificacionTotal = BonificacionTotal;
        return flag;
    }

    /// <summary>
    /// Reads the raw inputs and treats anything unreadable as zero, so a total can be shown even
    /// for a half-filled form. For example, price 20.000, value 1.000 and percentage 10 give 1000 +
    /// 20000 × 0.10 = 3000, shown as 3.000.
    /// </summary>
    private void CalcularBonificacionTotal()
    {
        decimal precio;
        decimal bonificacionValor;
        decimal bonificacionPorcentaje;

        string precioTxt = PrecioNeto_field.GetInput();
        string bonificacionValorText = BonificacionValor_field.GetInput();
        string bonificacionPorcentajeText = BonificacionPorcentaje_field.GetInput();

        // Parseo seguro con la cultura es-ES
        var culture = System.Globalization.CultureInfo.GetCultureInfo("es-ES");

        var flags = System.Globalization.NumberStyles.Number;
        if (!System.Decimal.TryParse(precioTxt, flags, culture, out precio))
        {
            precio = 0m;
        }
        if (!System.Decimal.TryParse(bonificacionValorText, flags, culture, out bonificacionValor))
        {
            bonificacionValor = 0m;
        }
        // The percentage is also read with es-ES, where the comma is the decimal mark, so "12,5"
        // gives 12.5.
        if (!System.Decimal.TryParse(bonificacionPorcentajeText, flags, culture, out bonificacionPorcentaje))
        {
            bonificacionPorcentaje = 0m;
        }




        decimal calculoBonifivacionPorcentaje = (precio * (bonificacionPorcentaje / 100));

        // The fixed value and the percentage part are added together, not applied one after the
        // other.
        BonificacionTotal = bonificacionValor + calculoBonifivacionPorcentaje;

        
        BonificacionTotalText.text = BonificacionTotal.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));


    }

    public void ModificarServicio()
    {
        if (ValidarModificarServicio())
        {
            // Edits go through the same ApiController.AltaServicio call. The model built by
            // ValidarModificarServicio carries the existing Id and IdSucursal.
            ApiController.Instance.AltaServicio(ServicioIngresado);
        }
        else
        {
            warning = warning.TrimEnd(',') + ".";
            Modal.Raise(warning);
        }
    }

    public void AltaServicio()
    {
        if (ValidarAltaServicio())
        {
            ApiController.Instance.AltaServicio(ServicioIngresado);
        }
        else
        {
            warning = warning.TrimEnd(',') + ".";
            Modal.Raise(warning);
        }
    }

    public void PopulateDropdownSucursales()
    {
        List<DropdownOption> dropdownOptions = new List<DropdownOption>();
        // A null SelectedId cannot be cast to int, so a plaza has to be selected before this runs.
        int idPlaza = (int)PlazasDropdown.SelectedId;
        List<Sucursal> sucursales = DataManager.Instance.ObtenerSucursalesPorPlaza(idPlaza);
        // An empty result only sets the message; the dropdown still receives an empty option list.
        if (sucursales == null || sucursales.Count <= 0)
        {
            OutConsultaText.text = "No hay sucursales disponibles";
        }
        else
        {
            OutConsultaText.text = "";
        }

        foreach (Sucursal sucursal in sucursales)
        {
            DropdownOption option = new DropdownOption(sucursal.Nombre, sucursal.id);
            dropdownOptions.Add(option);
        }

        SucursalDropdown.SetOptions(dropdownOptions);
    }

    public void PopulateDropdownTipoServico()
    {
        List<DropdownOption> dropdownOptions = new List<DropdownOption>();
        List<TipoServicio> tiposServicios = DataManager.Instance.tiposServicios;
        if (tiposServicios == null || tiposServicios.Count <= 0)
        {
            OutConsultaText.text = "No hay Categorias disponibles";
        }
        else
        {
            OutConsultaText.text = "";
        }

        foreach (TipoServicio tipo in tiposServicios)
        {
            DropdownOption option = new DropdownOption(tipo.TipoServicioNombre, tipo.Id);
            dropdownOptions.Add(option);
        }

        CategoriaDropdown.SetOptions(dropdownOptions);
    }

    private void OnPlazaDropdownValueChanged(int? selectedId)
    {
        // Clearing the plaza (null) leaves the branch list as it is.
        if (selectedId != null)
        {
            // Poblar el dropdown de sucursales cada vez que se selecciona una plaza
            PopulateDropdownSucursales();
        }

    }

    public void DesactivarBotones()
    {
        // Both form modes call this first and then turn on only their own button.
        foreach (var boton in Botones)
        {
            boton.SetActive(false);
        }
    }
}
