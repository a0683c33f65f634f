/*
 * Shows one line of a sale and forwards row actions to whoever owns it. The increment, decrement
 * and remove buttons invoke delegates with the item's type, id and stock location, and the
 * discount button raises a product or service event chosen by item type. cantidadItem and
 * stockDisponible are set from outside, and the row only checks them before forwarding.
 */
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaItem : MonoBehaviour
{
    [Header("Inputs")]
    public TMP_Text CodInterno;
    public TMP_Text Descripcion;
    public TMP_Text PrecioUnitario;
    public TMP_Text Descuento;
    public TMP_Text Tipo;
    public TMP_Text DescuentoTotal;
    public TMP_InputField cantidad;
    public TMP_Text Valor;

    public int stockDisponible;

    [SerializeField]
    private GameEventSO ActualizarTotales;

    [SerializeField]
    public Image Background;

    public Item thisItem;
    public int cantidadItem = 1;

    // Delegados
    public delegate void RemoverItemDelegate(Item item);
    public RemoverItemDelegate OnRemoverItem;

    public delegate void IncremenetarCantidadDelegate(int tipo, int idItem, int? idUbicacionStock);
    public IncremenetarCantidadDelegate OnIncrement;

    public delegate void DecrementarCantidadDelegate(int tipo, int idItem, int? idUbicacionStock);
    public DecrementarCantidadDelegate OnDecrement;

    public delegate void ActualizarValorDelegate(Item _item, int valor);
    public delegate void ActualizarDesripcionDelegate(Item _item, string valor);
    public ActualizarValorDelegate OnActualizarValor;
    public ActualizarDesripcionDelegate OnActualizarDesripcion;

    [SerializeField] private GameEventIntSO BuscarDescuentoProducto;
    [SerializeField] private GameEventIntSO BuscarDescuentoServicio;
    public GameEventStringSO Modal;

    public Button boorarBoton;
    public Button descuentoBoton;
    public Button incrementBoton;
    public Button decrementBoton;

    public void BloquearEdicion()
    {
        boorarBoton.interactable = false;
        descuentoBoton.interactable = false;
        incrementBoton.interactable = false;
        decrementBoton.interactable = false;
    }

    public void IncrementarCantidad()
    {
        // An increment is forwarded only while the quantity is below stockDisponible, and the
        // owner does the actual change. Otherwise a stock message is raised.
        if (cantidadItem < stockDisponible)
        {
            // thisItem.Codigo must have a value, or .Value throws.
            OnIncrement?.Invoke(thisItem.IdTipoItem, thisItem.Codigo.Value, thisItem.IdUbicacionStock);
        }
        else
        {
            Modal.Raise("Stock insuficiente");
        }
    }

    public void DecrementarCantidad()
    {
        // A decrement is forwarded only above 1, so the quantity never goes under one here.
        if (cantidadItem > 1)
        {
            OnDecrement?.Invoke(thisItem.IdTipoItem, thisItem.Codigo.Value, thisItem.IdUbicacionStock);
        }
    }

    public void RemoverItem()
    {
        OnRemoverItem?.Invoke(thisItem);
    }

    public void BuscarDescuentos()
    {
        // Items that are neither a product nor a service raise no event.
        if (thisItem.IdTipoItem == ((int)FacturaHandler.TipoItem.Producto))
            BuscarDescuentoProducto.Raise(thisItem.Codigo.Value);
        else if (thisItem.IdTipoItem == (int)FacturaHandler.TipoItem.Servicio)
            BuscarDescuentoServicio.Raise(thisItem.Codigo.Value);
    }

    public void CalcularValor()
    {
        // Uses price × quantity with no discount and formats it in es-ES N0, so 3 × 15000 shows
        // "45.000".
        decimal valorFila = cantidadItem * thisItem.PrecioUnitario;

        Valor.text = valorFila.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
    }
}
