/*
 * Drives a screen that moves stock between locations in two modes. In the single-product mode the
 * user picks origin and destination branch and location through four linked dropdowns. In the
 * document mode the origin comes from the first item of DataManager.Instance.documentoConsultado
 * and only a destination is chosen. Choosing a branch fills that branch's location dropdown, and
 * choosing a location shows its stock from DataManager. Each mode has a validator that stops at
 * the first problem, writes it into the shared warning text, and on success fills the request
 * model that IntentarMoverStock or IntentarMoverFacturaStock sends to ApiController.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class MoverStock : MonoBehaviour
{
    [SerializeField] private TMP_Text OutText;
    [SerializeField] private TMP_Text Destino_OutText;
    [SerializeField] private TMP_Text Origen_OutText;

    [SerializeField] private TMP_Text NDocumento_Text;
    [SerializeField] private TMP_Text UbiacionOrigenFactura_Text;

    [SerializeField] private TMP_Text Emisor_Text;

    public TMP_Text StockOrigen;
    public TMP_Text StockDestino;
    [SerializeField] private DropdownControllerWithSearch Origen_SucursalDropdown;
    [SerializeField] private DropdownControllerWithSearch Origen_UbicacionesDropdown;
    [SerializeField] private DropdownControllerWithSearch Destino_SucursalDropdown;
    [SerializeField] private DropdownControllerWithSearch Destino_UbicacionesDropdown;

    [SerializeField] private Campo CantidadAMover_field;
    [SerializeField] private Campo Comentario_field;
    /// <summary>
    /// Only its Id is used, copied into StockIngresado by FormularioModificarStock.
    /// </summary>
    private Producto ProductoSeleccionado = new Producto();
    public List<Stock> stockActual = new List<Stock>();
    /// <summary>
    /// Request for the single-product move: replaced with a new instance in
    /// FormularioModificarStock, filled field by field in ValidarFormularioMoverStock, and sent as
    /// it stands by IntentarMoverStock.
    /// </summary>
    private MoverStockViewModel StockIngresado = new MoverStockViewModel();
    public GameEventStringSO Modal;
    public GameEventSO OnCargaScreen;

    /// <summary>
    /// Each validator resets this to "Revisar los siguientes valores : " and appends at most one
    /// message ending in a comma before returning false; the Intentar methods then swap that final
    /// comma for a period.
    /// </summary>
    private string warning;

    public GameObject Origen;
    public GameObject BotonMoverStock;
    public GameObject DocumentoOrigen;

    /// <summary>
    /// Location dropdowns start with no options because their contents depend on the branch picked.
    /// The listeners added here are removed in OnDisable, so enabling the screen again does not
    /// register each handler twice.
    /// </summary>
    void OnEnable()
    {
        PopulateDropdownOrigenSucursales();
        Origen_UbicacionesDropdown.InitializeWithNoOptions();
        Origen_SucursalDropdown.OnValueChanged.AddListener(OnSucursalOrigenDropdownValueChanged);
        Origen_UbicacionesDropdown.OnValueChanged.AddListener(OnOrigenUbicacionDropdownValueChanged);

        PopulateDropdownDestinoSucursales();
        Destino_UbicacionesDropdown.InitializeWithNoOptions();
        Destino_SucursalDropdown.OnValueChanged.AddListener(OnSucursalDestinoDropdownValueChanged);
        Destino_UbicacionesDropdown.OnValueChanged.AddListener(OnDestinoUbicacionDropdownValueChanged);

        LimpiarIngresos();
    }
    /// <summary>
    /// Clears the text shown by the four dropdowns; the messages, stock labels and input fields are
    /// reset separately by LimpiarFormulario.
    /// </summary>
    public void LimpiarIngresos()
    {
        Origen_SucursalDropdown.ClearText();
        Origen_UbicacionesDropdown.ClearText();
        Destino_SucursalDropdown.ClearText();
        Destino_UbicacionesDropdown.ClearText();
    }

    void OnDisable()
    {
        Origen_SucursalDropdown.OnValueChanged.RemoveListener(OnSucursalOrigenDropdownValueChanged);
        Origen_UbicacionesDropdown.OnValueChanged.RemoveListener(OnOrigenUbicacionDropdownValueChanged);

        Destino_SucursalDropdown.OnValueChanged.RemoveListener(OnSucursalDestinoDropdownValueChanged);
        Destino_UbicacionesDropdown.OnValueChanged.RemoveListener(OnDestinoUbicacionDropdownValueChanged);
    }

    /// <summary>
    /// Document being moved in the document mode; read by PopulateOrigen, PopulateItems, the
    /// document validator and ActualizarDocumentoConStockTrasladado.
    /// </summary>
    private Documento facturaConsultada = new Documento();
    private MoverStockMultipleViewModel moverStockMultipleViewModel = new MoverStockMultipleViewModel();
    /// <summary>
    /// Holds 0 until ValidarFormularioMoverStockFactura passes, then the chosen destination
    /// location.
    /// </summary>
    private int IdUbicionDestino = 0;
    /// <summary>
    /// Switches the screen to the document mode. The view model is replaced before PopulateItems so
    /// that products from an earlier document are not kept, and both PopulateItems and
    /// PopulateOrigen then write into that new model.
    /// </summary>
    public void FormularioMoverSotckPorDocumento()
    {
        IdUbicionDestino = 0;
        Origen.SetActive(false);
        BotonMoverStock.SetActive(false);
        DocumentoOrigen.SetActive(true);
        facturaConsultada = DataManager.Instance.documentoConsultado;
        moverStockMultipleViewModel = new MoverStockMultipleViewModel();
        PopulateItems();
        PopulateOrigen();
    }

    /// <summary>
    /// Writes the destination location into every item of the document and sends the whole
    /// document, converted by DocumentoMapper, to the API. The value written is the one saved by
    /// the last successful document validation, or 0 if none has passed since
    /// FormularioMoverSotckPorDocumento.
    /// </summary>
    public void ActualizarDocumentoConStockTrasladado()
    {
        foreach (Item x in facturaConsultada.ListaItem.Items)
        {
            x.IdUbicacionStock = IdUbicionDestino;
        }
        Debug.Log("ActualizarDocumentoConStockTrasladado");

        ApiController.Instance.CrearOModificarDocumento(DocumentoMapper.ConvertirADocumentoViewModel(facturaConsultada));

    }


    /// <summary>
    /// The first item's location stands for the whole document, so the document must have at least
    /// one item. Origin and destination branch are both set to the document's branch, which matches
    /// the validator's rule that the destination branch equal the document's branch.
    /// </summary>
    private void PopulateOrigen()
    {
        int idUbicacionOrigen = (int)facturaConsultada.ListaItem.Items[0].IdUbicacionStock;
        moverStockMultipleViewModel.IdUbicacionStockOrigen = idUbicacionOrigen;
        moverStockMultipleViewModel.IdSucursalOrigen = facturaConsultada.IdSucursal;
        moverStockMultipleViewModel.IdSucursalDestino = facturaConsultada.IdSucursal;
        // Shows the document number, the name of the origin location looked up by id, and the
        // issuer.
        NDocumento_Text.text = facturaConsultada.NumeroDocumento.ToString();
        UbiacionOrigenFactura_Text.text = DataManager.Instance.ObtenerNombreUbicacionPorId(idUbicacionOrigen);
        Emisor_Text.text = (facturaConsultada.NombreEmisor).ToString();

    }

    /// <summary>
    /// Each item becomes a movement of its product code, cast to int, and its quantity.
    /// </summary>
    private void PopulateItems()
    {
        foreach (Item x in facturaConsultada.ListaItem.Items)
        {
            moverStockMultipleViewModel.Productos.Add(new MovimientoProductoViewModel((int)x.Codigo, x.Cantidad));
        }
    }
    /// <summary>
    /// Switches the screen to the single-product mode with an empty form and a new request for the
    /// product in DataManager. An empty stockConsultado only shows a message; the form stays
    /// usable.
    /// </summary>
    public void FormularioModificarStock()
    {
        LimpiarFormulario();

        Origen.SetActive(true);
        BotonMoverStock.SetActive(true);
        DocumentoOrigen.SetActive(false);

        StockIngresado = new MoverStockViewModel();
        ProductoSeleccionado = DataManager.Instance.ProductoConsultado;
        StockIngresado.IdProducto = ProductoSeleccionado.Id;
        if (DataManager.Instance.stockConsultado.Count == 0)
        {
            OutText.text = "No hay Stock disponible para mover";
        }

    }
    /// <summary>
    /// Raises the loading event before asking the API for all the latest stock records.
    /// </summary>
    public void SoliciartStock()
    {
        OnCargaScreen.Raise();
        ApiController.Instance.TraerTodosLosUltimosStock();
    }
    /// <summary>
    /// Empties the quantity and comment fields, clears both message labels, sets both stock labels
    /// back to "0" and closes all four dropdowns.
    /// </summary>
    public void LimpiarFormulario()
    {
        CantidadAMover_field.LimpiarInput();
        Comentario_field.LimpiarInput();
        Destino_OutText.text = "";
        Origen_OutText.text = "";
        StockOrigen.text = "0";
        StockDestino.text = "0";
        Origen_SucursalDropdown.CerrarDropdown();
        Origen_UbicacionesDropdown.CerrarDropdown();
        Destino_SucursalDropdown.CerrarDropdown();
        Destino_UbicacionesDropdown.CerrarDropdown();

    }

    /// <summary>
    /// Example of the failure path: "Revisar los siguientes valores :  Debe seleccionar Ubicacion
    /// de Destino," becomes "... Destino." before it is raised to the modal.
    /// </summary>
    public void IntentarMoverStock()
    {
        if (ValidarFormularioMoverStock())
        {
            ApiController.Instance.MoverStock(StockIngresado);
        }
        else
        {
            warning = warning.Substring(0, warning.Length - 1); //quita coma
            warning += ".";
            Modal.Raise(warning);
        }
    }

    /// <summary>
    /// Same flow as IntentarMoverStock, but it sends the multi-product model that was built for the
    /// document.
    /// </summary>
    public void IntentarMoverFacturaStock()
    {
        if (ValidarFormularioMoverStockFactura())
        {
            ApiController.Instance.MoverStockMultiple(moverStockMultipleViewModel);
        }
        else
        {
            warning = warning.Substring(0, warning.Length - 1); //quita coma
            warning += ".";
            Modal.Raise(warning);
        }
    }
    /// <summary>
    /// Checks in order that a destination location is chosen (null or -1 means none), that it
    /// differs from the first item's location, and that the destination branch equals the
    /// document's branch. Example: for a document in branch 2 whose items sit in location 7,
    /// picking location 7 is rejected, picking any branch but 2 is rejected, and picking location 9
    /// in branch 2 saves 9. The destination is stored only after all three checks pass.
    /// </summary>
    public bool ValidarFormularioMoverStockFactura()
    {
        bool valido = true;
        warning = "Revisar los siguientes valores : ";

        if (Destino_UbicacionesDropdown.SelectedId == null || Destino_UbicacionesDropdown.SelectedId == -1)
        {
            warning += " Debe seleccionar Ubicacion de Destino,";
            valido = false;
            return valido;
        }
        else if (Destino_UbicacionesDropdown.SelectedId == facturaConsultada.ListaItem.Items[0].IdUbicacionStock)
        {
            warning += " El Origen debe se diferente del Destino,";
            valido = false;
            return valido;
        }
        else if (Destino_SucursalDropdown.SelectedId != facturaConsultada.IdSucursal)
        {
            warning += " El stock solo se puede mover dentro de una misma sucursal,";
            valido = false;
            return valido;
        }
        IdUbicionDestino = (int)Destino_UbicacionesDropdown.SelectedId;
        moverStockMultipleViewModel.IdUbicacionStockDestino = IdUbicionDestino;

        return valido;
    }

    /// <summary>
    /// Checks in order: comment, origin location, destination location, origin differs from
    /// destination, origin has a stock record, quantity. The first failure returns. The four ids
    /// are written to StockIngresado once the location checks pass and before the quantity is
    /// checked, so a later failure leaves them set. IdColaborador is written only when every check
    /// passes.
    /// </summary>
    public bool ValidarFormularioMoverStock()
    {
        bool valido = true;
        warning = "Revisar los siguientes valores : ";
        string cantidadAMover = CantidadAMover_field.GetInput();
        string texto = Comentario_field.GetInput();
        if (texto != "")
        {
            StockIngresado.Comentario = texto;
        }
        else
        {
            warning += " Debe ingresar el motivo del movimiento,";
            valido = false;
            return valido;
        }
        Stock stockSeleccionadoParaModificar;
        if (Origen_UbicacionesDropdown.SelectedId == null || Origen_UbicacionesDropdown.SelectedId == -1)
        {
            warning += " Debe seleccionar Ubiacion de Origen,";
            valido = false;
            return valido;

        }
        else if (Destino_UbicacionesDropdown.SelectedId == null || Destino_UbicacionesDropdown.SelectedId == -1)
        {
            warning += " Debe seleccionar Ubicacion de Destino,";
            valido = false;
            return valido;
        }
        else if (Destino_UbicacionesDropdown.SelectedId == Origen_UbicacionesDropdown.SelectedId)
        {
            warning += " El Origen debe se diferente del Destino,";
            valido = false;
            return valido;
        }
        else
        {
            // A null result means DataManager has no stock record for the origin location;
            // otherwise its Cantidad becomes the upper limit for the quantity below.
            stockSeleccionadoParaModificar = DataManager.Instance.ObtenerStockPorIdUbicacionStock((int)Origen_UbicacionesDropdown.SelectedId);
            if (stockSeleccionadoParaModificar == null)
            {
                warning += " Debe selecionar ubicaciones validas,";
                valido = false;
                return valido;
            }
            // These casts need both branch dropdowns to have a selection.
            StockIngresado.IdSucursalDestino = (int)Destino_SucursalDropdown.SelectedId;
            StockIngresado.IdUbicacionStockDestino = (int)Destino_UbicacionesDropdown.SelectedId;
            StockIngresado.IdSucursalOrigen = (int)Origen_SucursalDropdown.SelectedId;
            StockIngresado.IdUbicacionStockOrigen = (int)Origen_UbicacionesDropdown.SelectedId;
        }

        // An empty quantity is rejected like any other invalid amount.
        if (cantidadAMover != "" && int.TryParse(cantidadAMover, out int valorMover))
        {
            // Example with 10 units available at the origin: "10" is accepted, "11" fails the
            // available-stock check, "0" and "-3" fail the greater-than-zero check, and "abc"
            // fails TryParse and falls to the missing-quantity message.
            if (valorMover > 0)
            {
                if (valorMover > stockSeleccionadoParaModificar.Cantidad)
                {
                    warning += " El Stock a Mover debe ser menor o igual que el Stock Disponible,";
                    valido = false;
                    return valido;
                }
                StockIngresado.Cantidad = valorMover;
            }
            else
            {
                warning += " El Stock a Mover debe ser mayor que 0,";
                valido = false;
                return valido;
            }

        }
        else
        {
            warning += " Debe ingresar la cantidad a mover,";
            valido = false;
            return valido;
        }
        // The collaborator id comes from the logged-in credentials in DataManager.
        StockIngresado.IdColaborador = DataManager.Instance.Credenciales.id;


        return valido;
    }

    //funciones de dropdown "Origen"
    public void PopulateDropdownOrigenSucursales()
    {
        // Builds one option per branch in DataManager, using its name and id. An empty or null
        // list puts a message in Origen_OutText; otherwise the message is cleared. SetOptions then
        // replaces the dropdown's options.
        List<DropdownOption> options = new List<DropdownOption>();
        List<Sucursal> sucursales = DataManager.Instance.sucursales;

        if (sucursales == null || sucursales.Count == 0)
        {
            Debug.LogWarning("No hay sucursales disponibles");
            Origen_OutText.text = "No hay sucursales disponibles";
        }
        else
        {
            Origen_OutText.text = "";
        }

        foreach (Sucursal sucursal in sucursales)
        {
            DropdownOption option = new DropdownOption(sucursal.Nombre, sucursal.id);
            options.Add(option);
        }
        Origen_SucursalDropdown.SetOptions(options);
    }

    /// <summary>
    /// A cleared branch selection is ignored, so the location dropdown keeps the options from the
    /// previous branch.
    /// </summary>
    void OnSucursalOrigenDropdownValueChanged(int? selectedId)
    {
        if (selectedId != null)
        {
            PopulateOrigenDropdownUbicaciones();
        }
    }

    /// <summary>
    /// Closes the location dropdown before refilling it with the locations of the selected branch.
    /// The cast needs a branch selection, which the value-changed handler ensures before calling
    /// this. A branch with no locations shows a message and gets an empty option list.
    /// </summary>
    public void PopulateOrigenDropdownUbicaciones()
    {
        Origen_UbicacionesDropdown.CerrarDropdown();
        List<DropdownOption> options = new List<DropdownOption>();
        int sucursalSeleccionada = (int)Origen_SucursalDropdown.SelectedId;
        List<UbicacionStock> ubicacionStock = DataManager.Instance.ObtenerUbicacionesPorSucursal(sucursalSeleccionada);
        if (ubicacionStock == null || ubicacionStock.Count == 0)
        {
            Debug.LogWarning("No hayubicaciones disponibles para esta sucursal");
            Origen_OutText.text = "No hay ubicaciones disponibles para esta sucursal";
        }
        else
        {
            Origen_OutText.text = "";
        }

        foreach (UbicacionStock ubicacion in ubicacionStock)
        {
            DropdownOption option = new DropdownOption(ubicacion.NombreUbicacion, ubicacion.Id);
            options.Add(option);
        }
        Origen_UbicacionesDropdown.SetOptions(options);
    }

    /// <summary>
    /// Shows the stock quantity of the chosen origin location. If no stock record is found, it only
    /// logs, and the label keeps its previous value. A cleared selection shows "NULL" and asks for
    /// a location with stock.
    /// </summary>
    void OnOrigenUbicacionDropdownValueChanged(int? selectedId)
    {
        Debug.LogWarning("OnOrigenUbicacionDropdownValueChanged id :" + selectedId);
        if (selectedId != null)
        {

            Stock stockSeleccionado = DataManager.Instance.ObtenerStockPorIdUbicacionStock((int)selectedId);
            if (stockSeleccionado != null)
            {
                this.StockOrigen.text = stockSeleccionado.Cantidad.ToString();
            }
            else
            {
                Debug.LogWarning("STOCK NULL : " + selectedId);
            }


        }
        else
        {
            StockOrigen.text = "NULL";
            Origen_OutText.text = "Debe selccionar una ubicacion con stock dispoble como origen";
        }
    }

    //Funciones de dropdown "Destino"
    public void PopulateDropdownDestinoSucursales()
    {
        // Same as the origin branch list, but into the destination controls, and it closes the
        // branch dropdown first.
        Destino_SucursalDropdown.CerrarDropdown();
        List<DropdownOption> options = new List<DropdownOption>();
        List<Sucursal> sucursales = DataManager.Instance.sucursales;

        if (sucursales == null || sucursales.Count == 0)
        {
            Debug.LogWarning("No hay sucursales disponibles");
            Destino_OutText.text = "No hay sucursales disponibles";
        }
        else
        {
            Destino_OutText.text = "";
        }

        foreach (Sucursal sucursal in sucursales)
        {
            DropdownOption option = new DropdownOption(sucursal.Nombre, sucursal.id);
            options.Add(option);
        }

        Destino_SucursalDropdown.SetOptions(options);
    }

    /// <summary>
    /// A cleared selection is ignored, as on the origin side.
    /// </summary>
    void OnSucursalDestinoDropdownValueChanged(int? selectedId)
    {
        if (selectedId != null)
        {
            PopulateDestinoDropdownUbicaciones();
        }
    }

    /// <summary>
    /// Unlike the origin version, this does not close the location dropdown before refilling it.
    /// </summary>
    public void PopulateDestinoDropdownUbicaciones()
    {
        List<DropdownOption> options = new List<DropdownOption>();
        int sucursalSeleccionada = (int)Destino_SucursalDropdown.SelectedId;
        List<UbicacionStock> ubicacionStock = DataManager.Instance.ObtenerUbicacionesPorSucursal(sucursalSeleccionada);


        if (ubicacionStock == null || ubicacionStock.Count == 0)
        {
            Debug.LogWarning("No ha yubicaciones disponibles para esta sucursal");
            Destino_OutText.text = "No hay ubicaciones disponibles para esta sucursal";
        }
        else
        {
            Destino_OutText.text = "";
        }

        foreach (UbicacionStock ubicacion in ubicacionStock)
        {
            DropdownOption option = new DropdownOption(ubicacion.NombreUbicacion, ubicacion.Id);
            options.Add(option);
        }

        Destino_UbicacionesDropdown.SetOptions(options);
    }

    /// <summary>
    /// A destination location without a stock record shows "0", whereas on the origin side the
    /// label is left unchanged.
    /// </summary>
    void OnDestinoUbicacionDropdownValueChanged(int? selectedId)
    {
        Debug.LogWarning("OnDestinoUbicacionDropdownValueChanged id :" + selectedId);
        if (selectedId != null)
        {

            Stock stockSeleccionado = DataManager.Instance.ObtenerStockPorIdUbicacionStock((int)selectedId);
            if (stockSeleccionado != null)
            {
                this.StockDestino.text = stockSeleccionado.Cantidad.ToString();
            }
            else
            {
                StockDestino.text = "0";
                Debug.LogWarning("STOCK NULL : " + selectedId);
            }
        }
        else
        {
            StockDestino.text = "NULL";

        }
    }
}
