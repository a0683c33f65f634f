/*
 * Runs a Unity screen for a product's pricing record in one branch. It loads the product and its
 * last stored record, fills the cost fields, works out cost, margin, net, VAT and a suggested
 * price, and sends a new record. ModificarNegocio is the entry point: it clears the form, selects
 * the current branch, then requests the record, stock and invoices through ApiController and three
 * handler objects. The calculation methods share the class's decimal and float fields, so
 * CalcularCosto must run before anything that reads CostoTotal. Amounts use es-CL, percentages the
 * current culture, and validation problems go into one warning shown through Modal.
 */
using ExcelDataReader;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.SocialPlatforms.Impl;

public class VistaNegocio : MonoBehaviour
{
    #region VistasGenerales
    [SerializeField] private TMP_Text Titulo;
    #endregion

    #region Producto
    [Header("Producto"), Space]
    [SerializeField] private TMP_Text NombreProducto_Text;
    [SerializeField] private TMP_Text DescripcionProducto_Text;
    [SerializeField] private TMP_Text CodInterno_Text;
    #endregion

    #region OutputMensajes

    [Header("Negocio"), Space]
    [SerializeField] private TMP_Text NegocioOutText;
    [SerializeField] private DropdownControllerWithSearch SucursalDropdown;
    [SerializeField] private TMP_Text CostoTotalText;
    #endregion

    #region Formulario para Guardar iputs
    /// <summary>
    /// Request body for AltaNegocio. ValidarAltaNegocio replaces it with a fresh instance on every
    /// attempt, so no field carries over from an earlier send.
    /// </summary>
    AltaNegocioViewModel NegocioIngresado = new AltaNegocioViewModel();

    /// <summary>
    /// Working values shared by the calculation methods. Each method reads what the one before it
    /// left here, so call order matters: CalcularCosto must run before CalcularMargen or
    /// CalcularPrecioSugerido.
    /// </summary>
    decimal CostoNetoFactura = 0, leyRepValor = 0, fleteValor = 0, OtrosCostos = 0, CostoTotal = 0, Margen = 0, PrecioVentaSugerido = 0,
        IvaCalculado = 0, PrecioVentaFinal = 0, ValorNeto = 0, descuentos = 0;
    /// <summary>
    /// MargenIngresado holds the margin percentage, taken either from the field or from the loaded
    /// record, and CalcularPrecioSugerido reads it only after one of them has set it.
    /// </summary>
    float LeyRepPorcentaje, FletePorcentaje, CreditoPorcentaje, VariacionPorcentaje, MargenIngresado = 0;

    public float porcentajeIVA;

    [SerializeField] private Campo CostoFactura_field, LeyRep_field, LeyRep_Porcentaje_field, Flete_field, Flete_Porcentaje_field, Credito_Procentaje_field,
        Variacion_Porcentaje_field, OtrosCostos_field, Margen_Porcentaje_field, PrecioVentaPublico_field;

    [SerializeField] private TMP_Text Descuentos_Text, IVA_Text, NETO_Text, MARGEN_Text, PRECIOSUGERIDO_Text;

    [SerializeField] private Campo[] CamposNegocio;

    #endregion

    #region HandlersGenerales
    public StockNegocioHandler stockHanlder;
    public DescuentoNegocioHandler descuentosHandler;
    public FacturasNegocioHandler facturaHandler;
    #endregion 

    #region Materialformateado
    /// <summary>
    /// es-CL uses '.' for thousands and ',' for decimals, so '1.234,5' parses as 1234.5, and 10000
    /// formatted with N0 shows as '10.000'.
    /// </summary>
    System.Globalization.CultureInfo cultura = new System.Globalization.CultureInfo("es-CL");
    #endregion
    public GameObject BotonCrearDescuento;

    [Header("Eventos"), Space]
    public GameEventSO OnCargaScreen;
    public GameEventIntSO VerRotacionStock;
    public GameEventStringSO Modal;

    #region CreateEditautilizado


    /// <summary>
    /// Collects validation messages, each ending with a comma or a period. Callers replace the
    /// final character with a period before showing the text.
    /// </summary>
    string warning;
    Producto ProductoSeleccionado;

    int CurrentProductId = 0;
    int IdProductoSeleccionado;
    int IdSucursalSeleccionada;


    #endregion

    /// <summary>
    /// Switches the branch in DataManager only when a branch is chosen; otherwise it shows the
    /// warning in the modal.
    /// </summary>
    public void CambiarSucursal()
    {
        if (ValidarCambioDeSursal())
        {
            DataManager.Instance.AsignarSucursal(SucursalDropdown.SelectedId.Value);
        }
        else { warning = warning.Substring(0, warning.Length - 1) + "."; Modal.Raise(warning); return; }
    }

    public void VerRotacionDelProducto()
    {
        VerRotacionStock.Raise(ProductoSeleccionado.Id);
    }
    /// <summary>
    /// SelectedId is nullable, and both null and -1 count as no selection.
    /// </summary>
    bool ValidarCambioDeSursal()
    {
        bool valid = true;
        warning = "";

        if (SucursalDropdown.SelectedId == null || SucursalDropdown.SelectedId == -1)
        {
            warning += "Debe seleccionar una Sucursal para operar.";
            valid = false;
        }
        return valid;
    }
    /// <summary>
    /// Entry point for a product. It resets every field and handler, stores the product in
    /// DataManager and hides the discount button until PopulateNegocio finds a stored record.
    /// </summary>
    public void ModificarNegocio(int _id)
    {
        LimpiarFormularioNegocio();
        CurrentProductId = _id;
        ProductoSeleccionado = DataManager.Instance.ObtenerProductoPorId(_id);
        DataManager.Instance.ProductoConsultado = ProductoSeleccionado;

        BotonCrearDescuento.SetActive(false);

        PopulateProductoData();
        // Order matters here. The options must be loaded before SelectById, and the branch must be
        // selected before SolicitudesDeNegocio, because SolicitarNegocioProducto reads
        // SucursalDropdown.SelectedId.Value.
        PopulateDropdownSucursales();
        SucursalDropdown.SelectById(DataManager.Instance.sucursalActual.id);

        SolicitudesDeNegocio();
    }
    public void SolicitudesDeNegocio()
    {
        SolicitarNegocioProducto();
        SolicitarStock();
        SolicitarFacturas();
    }
    public void PopulateProductoData()
    {
        NombreProducto_Text.text = ProductoSeleccionado.NombreCorto;
        DescripcionProducto_Text.text = ProductoSeleccionado.DescripcionProducto;
        CodInterno_Text.text = ProductoSeleccionado.CodigoInterno;
    }

    public void CalcularNetoIva()
    {
        decimal _precioventaIngresado;
        // An empty or unparsable price sets the price, net and VAT to 0 and shows an error, so
        // ValidarAltaNegocio then rejects the save.
        if (decimal.TryParse(PrecioVentaPublico_field.GetInput(), System.Globalization.NumberStyles.Any, cultura, out _precioventaIngresado))
        {
            PrecioVentaFinal = _precioventaIngresado;
            // A price of zero or less shows the modal and sets the net and VAT to 0, so the save
            // is refused.
            if (PrecioVentaFinal <= 0)
            {
                Modal.Raise("No es posible calcular IVA y Neto con un Precio de Venta menor o igual a 0.");
                ValorNeto = 0; IvaCalculado = 0; ActualizarTextos();
            }
            else
            {
                // Splits the entered retail price into net and 19% VAT. For example, 11.900 gives
                // net 11900 / 1.19 = 10000 and VAT 1900.
                decimal TasaIva = 19;
                ValorNeto = PrecioVentaFinal / (1 + (TasaIva / 100));
                IvaCalculado = PrecioVentaFinal - ValorNeto;
                ActualizarTextos();
            }
        }
        else { Modal.Raise("Error al Recaclular IVA y Neto, revise parametros faltantes."); PrecioVentaFinal = 0; ValorNeto = 0; IvaCalculado = 0; ActualizarTextos(); }
    }

    /// <summary>
    /// Margen here is an amount of money: a percentage of the total cost, so CostoTotal 10000 with
    /// 20 gives 2000. An empty or invalid margin field sets MargenIngresado to 0 but leaves Margen
    /// at its previous value.
    /// </summary>
    public void CalcularMargen()
    {
        CalcularCosto();
        MargenIngresado = 0;
        if (float.TryParse(Margen_Porcentaje_field.GetInput(), out MargenIngresado)) Margen = CostoTotal * ((decimal)MargenIngresado / 100);

        CalcularPrecioSugerido();

         ActualizarTextos();
    }

    /// <summary>
    /// Runs the whole chain: cost, margin, suggested price and labels.
    /// </summary>
    public void RecalcularCosto()
    {
        CalcularMargen();
    }
    /// <summary>
    /// Pre-fills the cost from the latest invoice held by facturaHandler and stores that invoice's
    /// discounts, which CalcularCosto subtracts from the total.
    /// </summary>
    public void AsignarCostoDesUltimaFactura()
    {
        // The cost is written with es-CL, matching how the field is later parsed.
        CostoFactura_field.SetInput(facturaHandler.GetCostoCostoUltimaFactura().ToString(cultura));
        descuentos = facturaHandler.GetDescuentosUltimaFactura();
        Descuentos_Text.text = descuentos.ToString("N0", cultura);
        RecalcularCosto();
    }
    /// <summary>
    /// Empty or unparsable fields count as 0. Percentages apply only to the invoice cost, not to
    /// the added amounts. For example, cost 10000, freight 500, ley rep 2% and discounts 300 give
    /// 10000 + 500 + 200 - 300 = 10400.
    /// </summary>
    public void CalcularCosto()
    {
        CostoNetoFactura = decimal.TryParse(CostoFactura_field.GetInput(), System.Globalization.NumberStyles.Any, cultura, out decimal _costoNetoFactura) ? _costoNetoFactura : 0;

        fleteValor = decimal.TryParse(Flete_field.GetInput(), System.Globalization.NumberStyles.Any, cultura, out decimal _fletevalor) ? _fletevalor : 0;
        leyRepValor = decimal.TryParse(LeyRep_field.GetInput(), System.Globalization.NumberStyles.Any, cultura, out decimal _leyrepvalor) ? _leyrepvalor : 0;
        OtrosCostos = decimal.TryParse(OtrosCostos_field.GetInput(), System.Globalization.NumberStyles.Any, cultura, out decimal _otroscostos) ? _otroscostos : 0;

        // The percentage fields use float.TryParse without a culture, so they follow the current
        // culture rather than es-CL.
        LeyRepPorcentaje = float.TryParse(LeyRep_Porcentaje_field.GetInput(), out float _leyrepporcentaje) ? _leyrepporcentaje : 0;
        FletePorcentaje = float.TryParse(Flete_Porcentaje_field.GetInput(), out float _fleteporcentaje) ? _fleteporcentaje : 0;
        CreditoPorcentaje = float.TryParse(Credito_Procentaje_field.GetInput(), out float _creditoporcentaje) ? _creditoporcentaje : 0;
        VariacionPorcentaje = float.TryParse(Variacion_Porcentaje_field.GetInput(), out float _variacionporcentaje) ? _variacionporcentaje : 0;

        decimal CostoLeyRep = CostoNetoFactura * ((decimal)LeyRepPorcentaje / 100);
        decimal CostoFlete = CostoNetoFactura * ((decimal)FletePorcentaje / 100);
        decimal CostoCredito = CostoNetoFactura * ((decimal)CreditoPorcentaje / 100);
        decimal CostoVariacion = CostoNetoFactura * ((decimal)VariacionPorcentaje / 100);

        CostoTotal = CostoNetoFactura + fleteValor + leyRepValor + OtrosCostos + CostoLeyRep + CostoFlete + CostoCredito + CostoVariacion - descuentos;
    }
    /// <summary>
    /// Rounds each value to whole units before N0 formatting, so the labels never show decimals.
    /// </summary>
    public void ActualizarTextos()
    {
        MARGEN_Text.text = Math.Round(Margen).ToString("N0",cultura);
        IVA_Text.text = Math.Round(IvaCalculado).ToString("N0", cultura);
        NETO_Text.text = Math.Round(ValorNeto).ToString("N0", cultura);
        CostoTotalText.text = Math.Round(CostoTotal).ToString("N0", cultura);
        PRECIOSUGERIDO_Text.text = Math.Round(PrecioVentaSugerido).ToString("N0", cultura);
    }
    /// <summary>
    /// Adds 19% VAT to the total cost, then the margin percentage on top. A cost of 10000 gives
    /// 11900, and with a margin of 20 it gives 14280. With a cost of 0 or less it only shows the
    /// modal and keeps the previous suggestion.
    /// </summary>
    public void CalcularPrecioSugerido()
    {
        if (CostoTotal > 0)
        {
            decimal PrecioNeto = CostoTotal * 1.19m;
            decimal Sugerido = PrecioNeto;

            if (MargenIngresado > 0)
                Sugerido = Sugerido * (1 + ((decimal)MargenIngresado / 100));

            PrecioVentaSugerido = Sugerido;
        }
        else
        {
            Modal.Raise("El costo total debe ser mayor que 0 para calcular el precio de venta sugerido.");
        }
    }

    /// <summary>
    /// Clearing NegocioConsultado first means that if PopulateNegocio runs before a new record is
    /// stored, it shows the empty message instead of the previous product's values.
    /// IdSucursalSeleccionada, set here, is also the branch written into the saved record.
    /// </summary>
    public void SolicitarNegocioProducto()
    {
        IdSucursalSeleccionada = SucursalDropdown.SelectedId.Value;
        DataManager.Instance.NegocioConsultado = null;
        OnCargaScreen.Raise();
        ApiController.Instance.ObtenerUltimoNegocio(ProductoSeleccionado.Id, IdSucursalSeleccionada);
    }
    /// <summary>
    /// Fills the form from DataManager.NegocioConsultado. Without a record it only shows a message.
    /// With one, it writes each stored value into its field and derives net and VAT from the stored
    /// price at the 19% rate.
    /// </summary>
    public void PopulateNegocio()
    {
        if (DataManager.Instance.NegocioConsultado == null)
        {
            NegocioOutText.text = "No hay valores de negocio encontrados para este producto";
            BotonCrearDescuento.SetActive(false);

        }
        else
        {
            BotonCrearDescuento.SetActive(true);
            NegocioOutText.text = "";

            CostoNetoFactura = DataManager.Instance.NegocioConsultado.CostoFacturaNeto;
            CostoTotal = DataManager.Instance.NegocioConsultado.CostoTotal;
            PrecioVentaFinal = DataManager.Instance.NegocioConsultado.PrecioFinal;

            decimal _costo_factura_neto = CostoNetoFactura;
            decimal _precio_venta = PrecioVentaFinal;

            decimal _leyrep = DataManager.Instance.NegocioConsultado.LeyRep;
            float _leyrepporcentaje = DataManager.Instance.NegocioConsultado.LeyRepPorcentaje.HasValue ? (float)DataManager.Instance.NegocioConsultado.LeyRepPorcentaje.Value : 0.0f;
            float _fleteporcentaje = DataManager.Instance.NegocioConsultado.FletePorcentaje.HasValue ? (float)DataManager.Instance.NegocioConsultado.FletePorcentaje.Value : 0.0f;
            decimal _flete = DataManager.Instance.NegocioConsultado.Flete;
            float _creditoporcentaje = DataManager.Instance.NegocioConsultado.CreditoPorcentaje.HasValue ? (float)DataManager.Instance.NegocioConsultado.CreditoPorcentaje.Value : 0.0f;
            // VariacionPorcentaje and Margen fall back to 0 like the other percentages.
            float _variacionporcentaje = DataManager.Instance.NegocioConsultado.VariacionPorcentaje.HasValue ? (float)DataManager.Instance.NegocioConsultado.VariacionPorcentaje.Value : 0.0f;
            decimal _otroscostos = DataManager.Instance.NegocioConsultado.OtrosCostos;
            float _margen = DataManager.Instance.NegocioConsultado.Margen.HasValue ? (float)DataManager.Instance.NegocioConsultado.Margen.Value : 0.0f;

            Debug.Log("_costo_factura_neto : " + _costo_factura_neto.ToString());
            Debug.Log("_precio_venta : " + PrecioVentaFinal.ToString());

            // The cost is written with N0 in es-CL, e.g. '10.000', which CalcularCosto parses back
            // with the same culture. Percentages are written in the current culture, matching how
            // they are parsed.
            CostoFactura_field.SetInput(_costo_factura_neto.ToString("N0", cultura));
            LeyRep_field.SetInput(_leyrep.ToString(cultura));
            LeyRep_Porcentaje_field.SetInput(_leyrepporcentaje.ToString());

            Flete_field.SetInput(_flete.ToString(cultura));
            Flete_Porcentaje_field.SetInput(_fleteporcentaje.ToString());

            Credito_Procentaje_field.SetInput(_creditoporcentaje.ToString());
            Variacion_Porcentaje_field.SetInput(_variacionporcentaje.ToString());

            OtrosCostos_field.SetInput(_otroscostos.ToString(cultura));
            // N0 rounds the stored margin to a whole number in the field.
            Margen_Porcentaje_field.SetInput(_margen.ToString("N0", cultura));
            PrecioVentaPublico_field.SetInput(_precio_venta.ToString(cultura));

            ValorNeto = PrecioVentaFinal / 1.19m;

            IvaCalculado = PrecioVentaFinal - ValorNeto;

            // Unlike CalcularMargen, Margen here is net price minus total cost. For example, price
            // 11900 and cost 9000 give 10000 - 9000 = 1000.
            Margen = ValorNeto - CostoTotal;

            if (CostoTotal > 0)
            {
                // Same formula as CalcularPrecioSugerido, but a cost of zero or less is only
                // logged instead of raising the modal.
                decimal PrecioNeto = CostoTotal * 1.19m;
                decimal Sugerido = PrecioNeto;

                // MargenIngresado is loaded from the record here, so the suggestion uses the
                // stored margin.
                MargenIngresado = _margen;
                if (MargenIngresado > 0)
                    Sugerido = Sugerido * (1 + ((decimal)MargenIngresado / 100));

                PrecioVentaSugerido = Sugerido;

                Debug.Log($"El precio de venta sugerido es: {PrecioVentaSugerido}");
            }
            else
            {
                Debug.LogError("El costo total debe ser mayor que 0 para calcular el precio de venta sugerido.");
            }
            // Discounts are requested only when a record exists.
            SolicitarDescuentos();
        }
        ActualizarTextos();
    }
    public void SolicitarFacturas()
    {
        facturaHandler.SolicitarFacturas(ProductoSeleccionado.Id);
    }
    public void SolicitarDescuentos()
    {
        descuentosHandler.SolicitarDescuentos(ProductoSeleccionado.Id);
    }
    public void SolicitarStock()
    {
        stockHanlder.SolicitarStock(ProductoSeleccionado.Id);
    }
    /// <summary>
    /// Validation also builds NegocioIngresado, so the request sends exactly what
    /// ValidarAltaNegocio just collected.
    /// </summary>
    public void AltaNegocio()
    {
        if(ValidarAltaNegocio())ApiController.Instance.AltaNegocio(NegocioIngresado);
        else { warning = warning.Substring(0, warning.Length - 1) + "."; Modal.Raise(warning); return; }
    }
    public void RespuestaNegocio(string mensaje)
    {
        NegocioOutText.text = mensaje;
    }


    /// <summary>
    /// Recomputes cost, net and VAT first so the checks below see current values; CalcularNetoIva
    /// may raise its own modal along the way. Optional amounts and percentages default to 0.
    /// Invoice cost, total cost, margin, net, VAT and final price each add a comma-ended message
    /// when missing or zero, and every problem is gathered before returning.
    /// </summary>
    public bool ValidarAltaNegocio()
    {
        bool valid = true;
        warning = "";

        NegocioIngresado = new AltaNegocioViewModel();

        NegocioIngresado.IdProducto = ProductoSeleccionado.Id;
        NegocioIngresado.IdSucursal = IdSucursalSeleccionada;

        CalcularCosto();
         CalcularNetoIva();
        string A = CostoFactura_field.GetValue();
        string B = LeyRep_field.GetValue();
        string C = Flete_field.GetValue();
        string D = LeyRep_Porcentaje_field.GetValue();
        string E = Flete_Porcentaje_field.GetValue();
        string F = Credito_Procentaje_field.GetValue();
        string G = Variacion_Porcentaje_field.GetValue();
        string H = OtrosCostos_field.GetValue();
        string I = PrecioVentaPublico_field.GetValue();
        string K = Margen_Porcentaje_field.GetValue();
        if (B != "")
        {
            // Amounts are parsed with es-CL and fall back to 0, like the percentage fields.
            NegocioIngresado.LeyRep = decimal.TryParse(B, System.Globalization.NumberStyles.Any, cultura, out decimal _leyrepval) ? _leyrepval : 0;
        }
        else
        {
            NegocioIngresado.LeyRep = 0;
        }
        if (C != "")
        {
            NegocioIngresado.Flete = decimal.TryParse(C, System.Globalization.NumberStyles.Any, cultura, out decimal _fleteval) ? _fleteval : 0;
        }
        else
        {
            NegocioIngresado.Flete = 0;
        }
        if (D != "")
        {
            NegocioIngresado.LeyRepPorcentaje = float.TryParse(D, out float _leyreppor) ? _leyreppor : 0f;
        }
        else
        {
            NegocioIngresado.LeyRepPorcentaje = 0;
        }
        if (E != "")
        {
            NegocioIngresado.FletePorcentaje = float.TryParse(E, out float _fleteporc) ? _fleteporc : 0f;
        }
        else
        {
            NegocioIngresado.FletePorcentaje = 0;
        }
        if (F != "")
        {
            NegocioIngresado.CreditoPorcentaje = float.TryParse(F, out float _creditoporc) ? _creditoporc : 0f;
        }
        else
        {
            NegocioIngresado.CreditoPorcentaje = 0;
        }
        if (G != "")
        {
            NegocioIngresado.VariacionPorcentaje = float.TryParse(G, out float _variacionporc) ? _variacionporc : 0f;
        }
        else
        {
            NegocioIngresado.VariacionPorcentaje = 0;
        }
        if (H != "")
        {
            NegocioIngresado.OtrosCostos = decimal.TryParse(H, System.Globalization.NumberStyles.Any, cultura, out decimal _otrosval) ? _otrosval : 0;
        }
        else
        {
            NegocioIngresado.OtrosCostos = 0;
        }
        // An empty string fails this check before any parsing; anything else must parse with
        // es-CL.
        if (A != "" && decimal.TryParse(A, System.Globalization.NumberStyles.Any, cultura, out decimal _costofacturaval))
        {
            NegocioIngresado.CostoFacturaNeto = _costofacturaval;
        }
        else
        {
            warning += "Costo neto factura no se puede enviar vacio,";
            valid = false;
        }
        if (CostoTotal != 0)
        {
            NegocioIngresado.CostoTotal = CostoTotal;
        }
        else
        {
            warning += "Precio costo, no se puede enviar vacio,";
            valid = false;
        }
        // The margin is parsed in the current culture and accepted even when it is 0; only an
        // unparsable value fails.
        if (float.TryParse(K, out float __margen))
        {
            NegocioIngresado.Margen = __margen;
        }
        else
        {
            warning += "Margen, no se pude enviar vacio,";
            valid = false;
        }

        if (ValorNeto != 0)
        {
            NegocioIngresado.Neto = ValorNeto;
        }
        else
        {
            warning += "Precio neto, no puede ser 0,";
            valid = false;
        }
        if (IvaCalculado != 0)
        {
            NegocioIngresado.Iva = IvaCalculado;

        }
        else
        {
            warning += "Valor IVA, no puede ser 0,";
            valid = false;
        }
        if (I != "" && decimal.TryParse(I, System.Globalization.NumberStyles.Any, cultura, out decimal _preciofinalval))
        {
            NegocioIngresado.PrecioFinal = _preciofinalval;
        }
        else
        {
            warning += "Precio final, no puede ser 0,";
            valid = false;
        }
        return valid;
    }
    /// <summary>
    /// Clears the three handlers, every field in CamposNegocio, the request and the labels, then
    /// calls LimpiarCostos to reset the cost values.
    /// </summary>
    public void LimpiarFormularioNegocio()
    {
        stockHanlder.LimpiarFormulatio();
        facturaHandler.LimpiarFormulario();
        descuentosHandler.LimpiarFormulatio();



        foreach (Campo campo in CamposNegocio)
        {
            campo.LimpiarInput();
        }

        NegocioIngresado = new AltaNegocioViewModel();
        CostoTotalText.text = "";

        IVA_Text.text = "";
        NETO_Text.text = "";
        MARGEN_Text.text = "";
        PRECIOSUGERIDO_Text.text = "";
        Descuentos_Text.text = "";
        LimpiarCostos();
    }

    /// <summary>
    /// Resets the cost inputs and their parsed values to 0. Margen, ValorNeto, IvaCalculado,
    /// PrecioVentaSugerido and MargenIngresado keep their last values until recalculated.
    /// </summary>
    public void LimpiarCostos()
    {
        CostoFactura_field.LimpiarInput();
        LeyRep_Porcentaje_field.LimpiarInput();
        Flete_field.LimpiarInput();
        LeyRep_field.LimpiarInput();
        Flete_Porcentaje_field.LimpiarInput();
        Credito_Procentaje_field.LimpiarInput();
        OtrosCostos_field.LimpiarInput();
        Variacion_Porcentaje_field.LimpiarInput();

        descuentos = 0;
        CostoNetoFactura = 0;
        LeyRepPorcentaje = 0;
        leyRepValor = 0;
        FletePorcentaje = 0;
        fleteValor = 0;
        CreditoPorcentaje = 0;
        VariacionPorcentaje = 0;
        OtrosCostos = 0;
        CostoTotal = 0;
        CostoTotalText.text = "";  
    }

    /// <summary>
    /// Clears inputs and labels only; the cost total label and the stored numbers stay as they are.
    /// </summary>
    public void LimpiarValores()
    {
        foreach (Campo campo in CamposNegocio)
        {
            campo.LimpiarInput();
        }

        IVA_Text.text = "";
        NETO_Text.text = "";
        MARGEN_Text.text = "";
        PRECIOSUGERIDO_Text.text = "";
        Descuentos_Text.text = "";
    }

    /// <summary>
    /// Rebuilds the options from DataManager.sucursales, using each branch id as the option id that
    /// SelectById and SelectedId work with.
    /// </summary>
    public void PopulateDropdownSucursales()
    {
        List<DropdownOption> _options = new List<DropdownOption>();
        foreach (var sucursal in DataManager.Instance.sucursales) 
        {
        
            DropdownOption _option = new DropdownOption(sucursal.Nombre, sucursal.id);
            _options.Add(_option);

        }

        SucursalDropdown.SetOptions(_options);
    }
}
