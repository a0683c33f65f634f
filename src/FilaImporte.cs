/*
 * Payment row: holds a payment-type index, a receipt text and an amount. Changes to the type or
 * amount make PagoHandler recompute its totals.
 */
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaImporte : MonoBehaviour
{
    public TMP_InputField ComprobanteInput;
    public TMP_InputField AbonoInput;
    public TMP_Dropdown TipoPago;
    public PagoHandler PagoHandler;


    private int tipoPago = 0;
    private string comprobante = "";
    private decimal abono = 0;

    void Awake()
    {
        abono = 0;
        comprobante = "";
        tipoPago = 0;
    }

    /// <summary>
    /// Only the visible text is cleared on enable. abono and comprobante keep their last values
    /// until the next edit.
    /// </summary>
    void OnEnable()
    {
        ComprobanteInput.text = "";
        AbonoInput.text = "";
    }

    public void OnDropdownTipoPagoChange(int _tipoPago)
    {
        tipoPago = _tipoPago;
        Debug.Log("Tipo Pago : " + tipoPago);
        PagoHandler.CalcularTotales();
    }

    /// <summary>
    /// The dropdown index is zero-based, so the first option returns 1.
    /// </summary>
    public int GetTipoPago() => tipoPago + 1;

    public string GetComprovante() => comprobante;

    public decimal GetAbono() => abono;

    public void UpdateComprobante(string text)
    {
        comprobante = text;
    }

    public void UpdateAbono(string text)
    {
        UpdateNumero(text);
        PagoHandler.CalcularTotales();
    }

    /// <summary>
    /// Keeps only the digits, stores them as the amount and shows them in es-CL N0 format, shifting
    /// the caret by the change in length. Empty input or more digits than a long can hold sets the
    /// amount to 0 and shows "0".
    /// </summary>
    private void UpdateNumero(string text)
    {
        int oldCaret = AbonoInput.stringPosition;
        string raw = "";
        foreach (char c in text)
        {
            if (char.IsDigit(c))
            {
                raw += c;
            }
        }
        if (long.TryParse(raw, out long result))
        {
            abono = result;
            string formatted = result.ToString("N0", new CultureInfo("es-CL"));
            int oldLen = text.Length;
            int newLen = formatted.Length;
            int delta = newLen - oldLen;
            AbonoInput.text = formatted;
            int newCaret = oldCaret + delta;
            AbonoInput.stringPosition = Mathf.Clamp(newCaret, 0, AbonoInput.text.Length);
        }
        else
        {
            abono = 0;
            AbonoInput.text = "0";
        }
    }
    public void EliminarFila()
    {
        if (PagoHandler != null)
        {
            PagoHandler.RemoverImporte(this);
        }
    }
}
