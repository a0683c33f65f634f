/*
 * Runs a stock form with two panels. One adds stock of the product held in
 * DataManager.Instance.ProductoConsultado to a chosen branch and location. The other edits the
 * quantity and critical level of an existing stock record. On enable, a coroutine fills the plaza,
 * branch and location dropdowns in cascade and preselects the current branch. AgregarStock and
 * ModificarStock validate the inputs into StockIngresado and pass it to ApiController, or raise
 * the Modal event with the collected warning.
 */
using System;
using UnityEngine;
using TMPro;
using System.Collections;

public class VistaStock : MonoBehaviour
{
    // TITULO
    [SerializeField] private TMP_Text Titulo;

    [Header("Modificar Stock")]
    [Space]
    public GameObject ModificarStockPanel; // para poder cambiar entre agrear y crear

    [SerializeField] private Campo ModificarStock_field; // numerico
    [SerializeField] private Campo ModificarStockCritico_field; // numerico
    [SerializeField] private Campo ComentarioModificar_field;


    [SerializeField] private TMP_Text Plaza;
    [SerializeField] private TMP_Text Sucursal;
    [SerializeField] private TMP_Text CondInt;
    [SerializeField] private TMP_Text Descripccion;
    [SerializeField] private Campo[] Campos;

    [Header("Agregar Stock")]
    [Space]
    [SerializeField] private TMP_Text AgregarStockOutText;
    [SerializeField] private TMP_Text Agregar_CodInt;
    [SerializeField] private TMP_Text Agregar_Descripccion;
    [SerializeField] private TMP_Text Agregar_CodRef;

    [SerializeField] private DropdownControllerWithSearch PlazasDropdown;
    [SerializeField] private DropdownControllerWithSearch SucursalDropdown;
    [SerializeField] private DropdownControllerWithSearch UbicacionesDropdown;

    [SerializeField] private Campo AgregarStock_field; // campo
    [SerializeField] private Campo AgregarStockCritico_field; // numerico
    [SerializeField] private Campo ComentarioAgregar_field;

    public GameObject AgregarStockPanel; // para poder cambiar entre agrear y crear

    public GameEventStringSO Modal; //Evento de controllerModal
    /// <summary>
    /// Rebuilt by each validation call: it starts with the header text, and one comma-terminated
    /// fragment is added per failed check.
    /// </summary>
    private string warning;

    // OBJETOS

    private Stock StockConsultado = new Stock();
    private StockViewModel StockIngresado = new StockViewModel();
    /// <summary>
    /// Set from ProductoConsultado by FormularioAgregarStock, or from the stock's product id by the
    /// modify forms.
    /// </summary>
    private Producto ProductoSeleccionado = new Producto();
    private void OnEnable()
    {
        // The coroutine is started again on every enable.
        StartCoroutine(InitializeDropdowns());
    }

    private IEnumerator InitializeDropdowns()
    {
        //Cargar Plazas
        PopulateDropdownPlazas();
        // WaitUntil checks once per frame until the dropdown holds options, so the default is
        // selected only after SetOptions has filled it. If the list stays empty, the coroutine
        // keeps waiting.
        yield return new WaitUntil(() => PlazasDropdown._options.Count > 0);
        PlazasDropdown.SelectById(DataManager.Instance.sucursalActual.Plaza.Id);

        // Cargar sucursales
        PopulateDropdownSucursales();
        // Branches are built from the plaza selected just above, which is why they are filled only
        // after that selection.
        yield return new WaitUntil(() => SucursalDropdown._options.Count > 0);

        SucursalDropdown.SelectById(DataManager.Instance.sucursalActual.id);
        // Locations need no wait because nothing is selected in them here.
        PopulateDropdownUbicaciones();

        // Suscribirse a cambios futuros en los Dropdowns
        PlazasDropdown.OnValueChanged.AddListener(OnPlazaDropdownValueChanged);
        SucursalDropdown.OnValueChanged.AddListener(OnSucursalDropdownValueChanged);
    }

    public void FormularioAgregarStock()
    {
        // Clears any notice left in the shared text by the dropdown cascade.
        AgregarStockOutText.text = "";
        ProductoSeleccionado = DataManager.Instance.ProductoConsultado;
        Agregar_CodInt.text = ProductoSeleccionado.CodigoInterno.ToString();
        Agregar_Descripccion.text = ProductoSeleccionado.DescripcionProducto;
        Agregar_CodRef.text = ProductoSeleccionado.CodigoReferencia;

        ModificarStockPanel.SetActive(false);
        AgregarStockPanel.SetActive(true);

        LimpiarFormulario();
    }

    /// <summary>
    /// Same flow as FormularioModificarStock, except that the record is looked up with
    /// ObtenerStocksProductoPorId.
    /// </summary>
    public void FormularioModificarStockProducto(int idStock)
    {
        
        StockConsultado = DataManager.Instance.ObtenerStocksProductoPorId(idStock);
        ProductoSeleccionado = DataManager.Instance.ObtenerProductoPorId(StockConsultado.IdProducto);
        ModificarStockPanel.SetActive(true);
        AgregarStockPanel.SetActive(false);

        // Clearing runs before the quantity fields are filled, so the values set just after it are
        // not wiped.
        LimpiarFormulario();
        PopulatePorductoData();

        ModificarStock_field.SetInput(StockConsultado.Cantidad.ToString());
        ModificarStockCritico_field.SetInput(StockConsultado.StockCritico.ToString());
    }

    public void FormularioModificarStock(int idStock)
    {
        StockConsultado = DataManager.Instance.ObtenerStockPorId(idStock);
        ProductoSeleccionado = DataManager.Instance.ObtenerProductoPorId(StockConsultado.IdProducto);
        ModificarStockPanel.SetActive(true);
        AgregarStockPanel.SetActive(false);

        LimpiarFormulario();
        PopulatePorductoData();

        ModificarStock_field.SetInput(StockConsultado.Cantidad.ToString());
        ModificarStockCritico_field.SetInput(StockConsultado.StockCritico.ToString());
    }

    private void PopulatePorductoData()
    {
        // Plaza and branch names are both resolved from the stock's branch id.
        Plaza.text = DataManager.Instance.ObtenerNombrePlazaPorIdSucursal(StockConsultado.IdSucursal);
        Sucursal.text = DataManager.Instance.ObtenerNombreSucursalPorId(StockConsultado.IdSucursal);
        CondInt.text = ProductoSeleccionado.CodigoInterno.ToString();
        Descripccion.text = ProductoSeleccionado.DescripcionProducto;
    }
    /// <summary>
    /// A missing reason returns at once, so the quantity errors are not added in that case.
    /// </summary>
    private bool ValidarModificarStock()
    {
        StockIngresado = new StockViewModel();
        bool validar = true;
        warning = "Revisar los siguientes valores : ";

        string c = ModificarStock_field.GetInput();
        string c2 = ModificarStockCritico_field.GetInput();
        string c3 = ComentarioModificar_field.GetInput();

        if(c3 != "")
        {
            StockIngresado.Comentario = c3;
        }
        else
        {
            warning += " Debe ingresar el motivo de la modificacion,";
            validar = false;
            return validar;
        }
        // int.TryParse decides the outcome: "15" gives 15, while "15a" fails and adds the quantity
        // warning.
        if (c != "" && int.TryParse(c, out int cantidad)) { StockIngresado.Cantidad = cantidad; }
        else
        {
            warning += " Debe ingresar una cantidad Stock,";
            validar = false;
        }

        if (c2 != "" && int.TryParse(c2, out int critico)) { StockIngresado.StockCritico = critico; }
        else
        {
            warning += " Debe ingresar una cantidad para Stock Crítico,";
            validar = false;
        }


        // Identifiers come from the loaded record, not from any input, and are copied even when a
        // quantity check failed. The collaborator is the logged-in user from DataManager.
        StockIngresado.Id = StockConsultado.Id;
        StockIngresado.IdSucursal = StockConsultado.IdSucursal;
        StockIngresado.IdUbicacionStock = StockConsultado.IdUbicacionStock;
        StockIngresado.IdProducto = StockConsultado.IdProducto;
        StockIngresado.IdColaborador = DataManager.Instance.Credenciales.id;

        return validar;
    }

    private bool ValidarAgregarStock()
    {
        StockIngresado = new StockViewModel();
        bool validar = true;
        warning = "Revisar los siguientes valores : ";

        string c = AgregarStock_field.GetInput();
        string c2 = AgregarStockCritico_field.GetInput();
        string c3 = ComentarioAgregar_field.GetInput();

        if (c3 != "")
        {
            StockIngresado.Comentario = c3;
        }
        else
        {
            warning += " Debe ingresar el motivo de la mdoficacion,";
            validar = false;
            return validar;
        }


        if (c != "" && int.TryParse(c, out int cantidad)) { StockIngresado.Cantidad = cantidad; }
        else
        {
            warning += " Debe ingresar una cantidad Stock,";
            validar = false;
        }

        if (c2 != "" && int.TryParse(c2, out int critico)) { StockIngresado.StockCritico = critico; }
        else
        {
            warning += " Debe ingresar una cantidad para Stock Crítico,";
            validar = false;
        }

        // No selection can show as null or as -1; both count as missing.
        if (SucursalDropdown.SelectedId == null || SucursalDropdown.SelectedId == -1)
        {
            warning += " Debe seleccionar Sucursal,";
            validar = false;
        }
        else
        {
            StockIngresado.IdSucursal = (int)SucursalDropdown.SelectedId;
        }

        if (UbicacionesDropdown.SelectedId == null || UbicacionesDropdown.SelectedId == -1)
        {
            warning += " Debe seleccionar Ubicación,";
            validar = false;
        }
        else
        {
            StockIngresado.IdUbicacionStock = (int)UbicacionesDropdown.SelectedId;
        }

        // ProductoSeleccionado was filled from ProductoConsultado when the add form opened.
        if (ProductoSeleccionado == null)
        {
            warning += " Debe seleccionar un Producto al cual agregar el stock,";
            validar = false;
        }
        else
        {
            StockIngresado.IdProducto = ProductoSeleccionado.Id;
        }
        StockIngresado.IdColaborador = DataManager.Instance.Credenciales.id;

        return validar;
    }

    public void PopulateDropdownPlazas()
    {
        var options = new System.Collections.Generic.List<DropdownOption>();

        foreach (var el in DataManager.Instance.Plazas)
        {
            var dropdownItem = new DropdownOption(el.NombrePlaza, el.Id);

            options.Add(dropdownItem);
        }

        PlazasDropdown.SetOptions(options);
    }

    public void PopulateDropdownSucursales()
    {
        SucursalDropdown.CerrarDropdown();
        var options = new System.Collections.Generic.List<DropdownOption>();

        // Value requires a selected plaza and throws InvalidOperationException when SelectedId is
        // null.
        var idPlaza = PlazasDropdown.SelectedId.Value;
        var sucursales = DataManager.Instance.ObtenerSucursalesPorPlaza(idPlaza);

        // An empty result leaves the notice in AgregarStockOutText and still passes an empty list
        // to SetOptions, which removes the previous branch choices.
        if (sucursales == null || sucursales.Count == 0)
        {
            AgregarStockOutText.text = "No hay sucursales disponibles para esta plaza";
        }
        else
        {
            AgregarStockOutText.text = "";
        }

        foreach (var el in sucursales)
        {
            var dropdownItem = new DropdownOption(el.Nombre, el.id);

            options.Add(dropdownItem);
        }

        SucursalDropdown.SetOptions(options);
    }

    public void PopulateDropdownUbicaciones()
    {
        UbicacionesDropdown.CerrarDropdown();
        var options = new System.Collections.Generic.List<DropdownOption>();

        var idSucursal = SucursalDropdown.SelectedId.Value;
        var ubicacionesStockPorSucursal = DataManager.Instance.ObtenerUbicacionesPorSucursal(idSucursal);

        if (ubicacionesStockPorSucursal == null || ubicacionesStockPorSucursal.Count == 0)
        {
            // This notice shares AgregarStockOutText with the branch notice, so during the cascade
            // the later call replaces the earlier message.
            AgregarStockOutText.text = "No hay ubicaciones disponibles para esta sucursal";
        }
        else
        {
            AgregarStockOutText.text = "";
        }

        foreach (var el in ubicacionesStockPorSucursal)
        {
            var dropdownItem = new DropdownOption(el.NombreUbicacion, el.Id);

            options.Add(dropdownItem);
        }

        UbicacionesDropdown.SetOptions(options);
    }

    private void OnPlazaDropdownValueChanged(int? selectedId)
    {

        // A plaza change refills only the branches; locations are refilled when the branch
        // dropdown itself reports a change.
        if (selectedId != null)
        {
            PopulateDropdownSucursales();
        }
    }

    private void OnSucursalDropdownValueChanged(int? selectedId)
    {

        if (selectedId != null)
        {
            PopulateDropdownUbicaciones();
        }
    }
    public void LimpiarFormulario()
    {
        foreach (var input in Campos)
        {
            input.LimpiarInput();
        }
    }
    // CRUD
    public void AgregarStock()
    {
        if (ValidarAgregarStock())
        {
            ApiController.Instance.AgregarStock(StockIngresado);
        }
        else
        {
            // Every fragment added by ValidarAgregarStock ends in a comma, so this turns the last
            // comma into a period: " Debe seleccionar Sucursal," ends as "Sucursal.".
            warning = warning.Substring(0, warning.Length - 1) + ".";
            Modal.Raise(warning);
        }
    }
    public void ModificarStock()
    {
        if (ValidarModificarStock())
        {
            ApiController.Instance.ModificarStock(StockIngresado);
        }
        else
        {
            // Fragments from ValidarModificarStock also end in commas, so the message always
            // closes with a period, as in "modificacion.".
            warning = warning.Substring(0, warning.Length - 1) + ".";
            Modal.Raise(warning);
        }
    }

}
