/*
 * Drives one editable invoice line in Unity: item codes, description, unit price, discount as an
 * amount or a percentage, quantity, line value and a stock-location dropdown. Input events go to
 * the Update methods, which parse and reformat the text in Chilean style and then call
 * AutoCalcularValor. AutoCalcularValor rereads the price, quantity and percentage fields, rewrites
 * the value field and asks Handler to recompute the invoice totals. The dropdown is refilled from
 * DataManager on every enable, and a parallel list maps each option index to its database id.
 * Handler must be assigned before any edit or disable, and ItemAsociado must be linked before a
 * product search.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaFactura : MonoBehaviour
{
    [Header("UI References")]
    public TMP_Text Number_Text;
    public TMP_InputField CodInterno_Input;
    public TMP_InputField CodProveedor_Input;
    public TMP_InputField Descripcion_Input;
    public TMP_InputField PrecioUnitario_Input;
    public TMP_InputField Descuento_Porcentaje_Input;
    public TMP_InputField Cantidad_Input;
    public TMP_InputField Valor_Input;
    public TMP_InputField[] Inputs;
    /// <summary>
    /// Filled by BuscarProductoYActualizar with the id of the product that was found.
    /// </summary>
    public int? idProducto = null;

    // Dropdown for ubicación de stock.
    public TMP_Dropdown Ubicacion;

    // Internal data.
    private string Descripccion = "";
    private string codInterno = "";
    private string codProveedor = "";
    private decimal precioUnitario = 0;
    private decimal totalDescuento = 0;
    private decimal totalDescuentoEnValor = 0;
    private float DescuentoEnPorcentaje = 0f;
    private decimal valorTotal = 0;
    /// <summary>
    /// Public starting quantity of 1, which Start copies into the quantity field.
    /// </summary>
    public int cantidadItem = 1;
    public FacturaHandler Handler;

    // List to keep track of dropdown options including their database IDs.
    private List<DropdownOption> ubicacionOptions = new List<DropdownOption>();

    [SerializeField]
    public Image Background;

    // Referencia para vincular el Ítem asociado a esta fila.
    public Item ItemAsociado { get; private set; }

    // Método para vincular un Ítem a esta fila.
    public void VincularItem(Item item)
    {
        ItemAsociado = item;
    }

    /// <summary>
    /// Refilling on each enable also resets the selection to the first location.
    /// </summary>
    void OnEnable()
    {
        // Populate the dropdown each time the FacturacionPanel becomes active.
        PoblarUbicaciones();
    }

    /// <summary>
    /// Must be called explicitly to register the inputs; OnDisable removes them again.
    /// </summary>
    public void AgregarNavegacion()
    {
        Handler.navigation.AgregarInputFields(Inputs);
    }

    void Start()
    {
        // Initialize Cantidad default to 1.
        Cantidad_Input.text = cantidadItem.ToString();
    }
    void OnDisable()
    {
        Handler.navigation.QuitarInputFields(Inputs);
    }

    /// <summary>
    /// Populates the Ubicacion dropdown with items fetched from the database,
    /// filtered by the current sucursal's ID.
    /// </summary>
    public void PoblarUbicaciones()
    {
        int sucursalId = DataManager.Instance.sucursalActual.id;

        // Get the sucursal's ubicaciones as a List<UbicacionStock>.
        List<UbicacionStock> ubicaciones = DataManager.Instance
                                                      .ObtenerUbicacionesPorSucursal(sucursalId)
                                                      .ToList();

        // With no locations it returns early, so the dropdown keeps whatever options it had
        // before.
        if (ubicaciones.Count <= 0)
        {
            Debug.LogWarning($"No se encontraron ubicaciones activas para la sucursal con ID {sucursalId}.");
            return;
        }

        // Set up the dropdown.
        Ubicacion.ClearOptions();
        ubicacionOptions.Clear();
        List<TMP_Dropdown.OptionData> options = new List<TMP_Dropdown.OptionData>();

        foreach (UbicacionStock ub in ubicaciones)
        {
            DropdownOption optionData = new DropdownOption(ub.NombreUbicacion, ub.Id);
            ubicacionOptions.Add(optionData);
            options.Add(new TMP_Dropdown.OptionData(optionData.Text));
        }

        Ubicacion.AddOptions(options);

        if (ubicacionOptions.Count > 0)
        {
            Ubicacion.value = 0;
            Ubicacion.RefreshShownValue();
        }
    }

    /// <summary>
    /// Returns the ID associated with the currently selected dropdown ubicación.
    /// Returns null if no valid selection is made.
    /// </summary>
    public int? ObtenerIdUbicacionSeleccionada()
    {
        // Dropdown indexes line up with ubicacionOptions. An index outside that list, as when no
        // options were ever loaded, gives null.
        int selectedIndex = Ubicacion.value;
        if (selectedIndex >= 0 && selectedIndex < ubicacionOptions.Count)
        {
            return ubicacionOptions[selectedIndex].Id;
        }
        return null;
    }

    /// <summary>
    /// Sets the dropdown to the ubicación with the specified ID.
    /// If the ID is not found in the options, no selection change occurs.
    /// </summary>
    /// <param name="idUbicacion">The database ID of the ubicación to be selected.</param>
    public void EstablecerUbicacionPorId(int idUbicacion)
    {
        // Uses the first option with that id; an unknown id leaves the current selection
        // unchanged.
        int index = ubicacionOptions.FindIndex(option => option.Id == idUbicacion);
        if (index >= 0)
        {
            Ubicacion.value = index;
            Ubicacion.RefreshShownValue();
        }
    }
    /// <summary>
    /// Only the visible text is cleared. Codes, the cached values, cantidadItem and the dropdown
    /// are left as they were.
    /// </summary>
    public void ClearFields()
    {
        Descripcion_Input.text = "";
        PrecioUnitario_Input.text = "";
        Descuento_Porcentaje_Input.text = "";
        Cantidad_Input.text = "";
        Valor_Input.text = "";
    }

    // Getters for values.
    public decimal GetPrecioUnitario()
    {
        // Removes the dots that the es-CL format uses as thousands separators before parsing, so
        // "12.500" becomes 12500. If parsing fails, the last cached price is returned.
        string normalized = PrecioUnitario_Input.text.Replace(".", "");
        if (decimal.TryParse(normalized, out decimal value))
        {
            precioUnitario = value;
        }
        return precioUnitario;
    }
    public int GetCantidadItem() => cantidadItem;
    public float GetDescuentoPorcentaje() => DescuentoEnPorcentaje;

    /// <summary>
    /// Computed fresh on each call without caching. For example, price 12500 at 10% with quantity 2
    /// gives a discount of 2500.
    /// </summary>
    public decimal GetTotalDescuento()
    {
        // Calculate total discount based on the percentage and the precio unitario and quantity.
        decimal descuentoPorcentaje = GetDiscountPercentageValue();
        decimal precioUnitario = GetPrecioUnitario();
        int cantidad = GetCantidadItem();

        decimal totalDescuento = (precioUnitario * (descuentoPorcentaje / 100m)) * cantidad;

        return totalDescuento;
    }

    public decimal GetTotal()
    {
        // Parsed the same way as the unit price; on failure the last cached total is kept.
        string normalized = Valor_Input.text.Replace(".", "");
        if (decimal.TryParse(normalized, out decimal value))
        {
            valorTotal = value;
        }
        return valorTotal;
    }

    // Methods called by UI events.
    public void IncrementarCantidad()
    {
        // There is no upper limit here, and only the counter and its text change.
        cantidadItem++;
        Cantidad_Input.text = cantidadItem.ToString();
    }
    public void DecrementarCantidad()
    {
        // Never goes below 1.
        cantidadItem = Mathf.Max(1, cantidadItem - 1);
        Cantidad_Input.text = cantidadItem.ToString();
    }
    public void UpdateCantidad(string text)
    {
        // Try to parse the entered text.
        if (int.TryParse(text, out int val))
        {
            // Takes any integer that parses, including zero or a negative number, without the
            // floor of 1 that DecrementarCantidad applies.
            cantidadItem = val;
            Cantidad_Input.text = cantidadItem.ToString();
            AutoCalcularValor();
        }
        else
        {
            Debug.LogError("El texto ingresado no es un número válido.");
        }
    }

    public void UpdatePrecioUnitario(string text)
    {
        UpdateNumericFieldWithCaret(text, ref precioUnitario, PrecioUnitario_Input);
        AutoCalcularValor();
    }

    public void UpdateDescuento(string text)
    {
        if (decimal.TryParse(text,
                             NumberStyles.Number,
                             new CultureInfo("es-CL"),
                             out decimal result))
        {
            // The amount typed is turned into a percentage of price times quantity. For example,
            // 2500 on 12500 × 2 = 25000 gives 10, shown as "10,00".
            totalDescuento = result;
            // Calcular el descuento como porcentaje
            decimal precioUnitario = GetPrecioUnitario();
            int cantidad = GetCantidadItem();
            decimal subtotal = precioUnitario * cantidad;
            if (subtotal > 0)
            {
                DescuentoEnPorcentaje = (float)((totalDescuento * 100m) / subtotal);
                // Actualizar el campo del porcentaje sin notificar el cambio
                Descuento_Porcentaje_Input.SetTextWithoutNotify(DescuentoEnPorcentaje.ToString("N2", new CultureInfo("es-CL")));
            }
            else
            {
                DescuentoEnPorcentaje = 0f;
                Descuento_Porcentaje_Input.SetTextWithoutNotify("0");
            }
        }
        else
        {
            // Text that does not parse resets both the discount amount and the percentage to zero.
            totalDescuento = 0;
            DescuentoEnPorcentaje = 0f;
            Descuento_Porcentaje_Input.SetTextWithoutNotify("0");
        }
        AutoCalcularValor();
    }


    public void UpdateDescuentoPorcentaje(string text)
    {
        // Parse the percentage value and clamp it to a valid range (0-100).
        if (float.TryParse(text,
                           NumberStyles.Number,
                           new CultureInfo("es-CL"),
                           out float dpValue))
        {
            // The value is clamped to 0–100, and text that does not parse counts as 0.
            dpValue = Mathf.Clamp(dpValue, 0f, 100f);
        }
        else
        {
            dpValue = 0f;
        }
        DescuentoEnPorcentaje = dpValue;
        // Mirrors the percentage onto the linked Item when there is one.
        if (ItemAsociado != null)
            ItemAsociado.DescuentoPorcentaje = DescuentoEnPorcentaje;

        
        // The text is normalised to two decimals in es-CL form, so "12,5" becomes "12,50".
        Descuento_Porcentaje_Input.SetTextWithoutNotify(dpValue.ToString("N2",
                                new CultureInfo("es-CL")));
        AutoCalcularValor();
    }

    public void UpdateValor(string text)
    {
        // valorTotal is stored here, but AutoCalcularValor then overwrites it with price ×
        // quantity minus discount, so a typed value gets replaced.
        UpdateNumericFieldWithCaret(text, ref valorTotal, Valor_Input);
        AutoCalcularValor();
    }

    /// <summary>
    /// Keeps only the digits, stores them as a whole number and rewrites the field as es-CL N0. It
    /// then moves the caret by the change in length: typing "12345" with the caret at 5 gives
    /// "12.345", a delta of 1 and a caret at 6.
    /// </summary>
    private void UpdateNumericFieldWithCaret(string text, ref decimal field, TMP_InputField inputField)
    {
        int oldCaret = inputField.stringPosition;

        string raw = "";
        foreach (char c in text)
        {
            if (char.IsDigit(c))
            {
                raw += c;
            }
        }
        // Empty input, or more digits than a long can hold, fails here and goes to the zero
        // branch.
        if (long.TryParse(raw, out long result))
        {
            field = result;

            // Format with thousand separators (Chilean format),
            // then adjust the caret to remain after the same number of digits.

            string formatted = field.ToString("N0", new CultureInfo("es-CL"));
            int oldLen = text.Length;
            int newLen = formatted.Length;
            int delta = newLen - oldLen;

            inputField.SetTextWithoutNotify(formatted);

            int newCaret = oldCaret + delta;
            inputField.stringPosition = Mathf.Clamp(newCaret, 0, inputField.text.Length);
        }
        else
        {
            field = 0;
            // This branch assigns through text rather than SetTextWithoutNotify, so listeners on
            // the field are notified.
            inputField.text = "0";
            inputField.stringPosition = 1;
            Debug.Log("Numero invalido");
        }
    }

    /// <summary>
    /// For example, price 10000, quantity 3 and 15% give a discount of 4500 and a value of 25500,
    /// shown as "25.500".
    /// </summary>
    public void AutoCalcularValor()
    {
        decimal precio = GetPrecioUnitario();
        int cantidad = GetCantidadItem();

        // Si el precio es 0, el porcentaje de descuento se deja en 0.
        if (precio <= 0)
        {
            // A price of zero or less resets the percentage text, so the discount read next is 0.
            Descuento_Porcentaje_Input.SetTextWithoutNotify("0");
        }

        // Ahora calculamos el descuento con base en el porcentaje
        decimal descuentoPorcentaje = GetDiscountPercentageValue();
        totalDescuento = (precio * (descuentoPorcentaje / 100m)) * cantidad;

        // Luego, calculamos el total
        valorTotal = (precio * cantidad) - totalDescuento;
        Valor_Input.SetTextWithoutNotify(valorTotal.ToString("N0", new CultureInfo("es-CL")));

        // Every recalculation updates the invoice totals through Handler.
        Handler.CalcularTotales();
    }

    public void SetDescripcion(string desc)
    {
        Descripccion = desc;
        Descripcion_Input.text = desc;
    }
    public string GetDescripcion() => Descripccion;

    public void SetCodigoInterno(string cod)
    {
        codInterno = cod;
        CodInterno_Input.text = cod;
    }
    public string GetCodigoInterno()
    {

        // This reads the current input text, while GetCodigoProveedor returns the value cached by
        // SetCodigoProveedor.
        return CodInterno_Input.text.Trim();
    }

    public void SetCodigoProveedor(string cod)
    {
        codProveedor = cod;
        CodProveedor_Input.text = cod;
    }
    public string GetCodigoProveedor() => codProveedor;

    // Called from UI events to find a matching product.
    public void BuscarProductoYActualizar()
    {
        // Obtener los textos de los inputs.
        string codigoInterno = CodInterno_Input.text.Trim();
        string codigoProveedor = CodProveedor_Input.text.Trim();

        Producto foundProduct = null;

        // The search tries matching both codes first, then the internal code alone, then the
        // supplier code alone. Each match ignores case and takes the first hit in
        // DataManager.productos.
        if (!string.IsNullOrEmpty(codigoInterno) && !string.IsNullOrEmpty(codigoProveedor))
        {
            foundProduct = DataManager.Instance.productos.FirstOrDefault(p =>
                p.CodigoInterno != null && p.CodigoProveedor != null &&
                p.CodigoInterno.Equals(codigoInterno, StringComparison.OrdinalIgnoreCase) &&
                p.CodigoProveedor.Equals(codigoProveedor, StringComparison.OrdinalIgnoreCase)
            );
        }
        if (foundProduct == null && !string.IsNullOrEmpty(codigoInterno))
        {
            foundProduct = DataManager.Instance.productos.FirstOrDefault(p =>
                p.CodigoInterno != null &&
                p.CodigoInterno.Equals(codigoInterno, StringComparison.OrdinalIgnoreCase)
            );
        }
        if (foundProduct == null && !string.IsNullOrEmpty(codigoProveedor))
        {
            foundProduct = DataManager.Instance.productos.FirstOrDefault(p =>
                p.CodigoProveedor != null &&
                p.CodigoProveedor.Equals(codigoProveedor, StringComparison.OrdinalIgnoreCase)
            );
        }

        if (foundProduct != null)
        {
            // The inputs are overwritten with the product's stored codes and description.
            SetCodigoProveedor(foundProduct.CodigoProveedor ?? string.Empty);
            SetCodigoInterno(foundProduct.CodigoInterno ?? string.Empty);
            SetDescripcion(foundProduct.DescripcionProducto);
            idProducto = foundProduct.Id;
            // Throws if no Item has been linked through VincularItem.
            ItemAsociado.Codigo = idProducto;
        }
        else
        {
            // When nothing matches, the fields are left as typed and a message is raised.
            Modal.Raise("No se encontró un producto que coincida con los criterios de búsqueda.");
        }

    }

    public void EliminarFila()
    {
        // Notificar al handler para remover esta fila
        Handler?.RemoverFila(this);
    }

    public decimal GetDiscountPercentageValue()
    {
        // Parsed as es-CL. Values above 100 are capped and the text is rewritten to "100", while
        // text that does not parse gives 0.
        if (decimal.TryParse(Descuento_Porcentaje_Input.text,
                             NumberStyles.Number,
                             new CultureInfo("es-CL"),
                             out decimal value))
        {
            if (value > 100m)
            {
                value = 100m;
                Descuento_Porcentaje_Input.SetTextWithoutNotify("100");
            }
            return value;
        }
        return 0m;
    }

    public GameEventStringSO Modal;
    public Button Quitar;
    public Button Buscar;

    /// <summary>
    /// Disables the buttons, the dropdown and every registered input, but leaves them in the
    /// navigation list.
    /// </summary>
    public void BloquearEdicion()
    {
        Ubicacion.interactable = false;
        Quitar.interactable = false;
        Buscar.interactable = false;
        foreach (var item in Inputs)
        {
            item.interactable = false;
        }
    }
}
