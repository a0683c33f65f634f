/*
 * Drives one product row of a pricing grid. It holds a unit price, fixed freight and leyRep
 * amounts, and several percentage surcharges, and turns them into a total cost and a suggested
 * sale price. Setters and input handlers write a field and its es-CL formatted text, then call
 * AutoCalcularValor, which re-reads the percentage texts, recomputes the cost and rounds the
 * suggested price up to the next thousand. The final price is handled separately: typing it or
 * loading the suggestion only recomputes net and VAT. The amount getters parse the displayed texts
 * back, so they return what the row shows.
 */
using DocumentoNegocioSimple;
using System;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ZXing;

public class FilaNegocioFactura : MonoBehaviour
{
    public TMP_Text Number_Text;
    public TMP_InputField CodInterno_Input;
    public TMP_InputField Descripcion_Input;
    public TMP_InputField PrecioUnitario_Input;
    public TMP_InputField flete_Input;
    public TMP_InputField credito_Input;
    public TMP_InputField leyRep_Input;


    /// <summary>
    /// Outputs of the calculation; sugerido_Input is left read-only after every write.
    /// </summary>
    public TMP_InputField CostoTotal_Input;
    public TMP_InputField margen_Input;
    public TMP_InputField variacion_Input;
    public TMP_InputField sugerido_Input;
    public TMP_InputField precioFinal_Input;
    public TMP_InputField flete_valor_Input;
    public TMP_InputField leyRep_valor_Input;

    /// <summary>
    /// Filled only through MostrarPrecioFinalActual and MostrarPrecioUnitarioAnterior, which both
    /// leave these fields read-only.
    /// </summary>
    public TMP_InputField PrecioFinalActual_Input;
    public TMP_InputField PrecioUnitarioAnterior_Input;

    /// <summary>
    /// Handed as a whole to Handler.navigation by AgregarNavegacion; this class never fills it.
    /// </summary>
    public TMP_InputField[] Inputs;

    /// <summary>
    /// Money amounts are kept as decimal. The percentages below are float and are converted to
    /// decimal only inside the cost formula.
    /// </summary>
    decimal precioUnitario = new();
    decimal precioSugerido = new();
    decimal precioFinal = new();
    decimal costoTotal = new();

    decimal flete_valor = new() ;
    decimal leyrep_valor = new();

    /// <summary>
    /// Set only by CalcularIVAyNeto and read by GetIVA and GetNeto, so both stay 0 until a final
    /// price is set or loaded.
    /// </summary>
    decimal IVA = new();
    decimal Neto = new();

    /// <summary>
    /// Percentages as typed, so 2,5 means 2.5 %. AutoCalcularValor overwrites them from the input
    /// texts on every run.
    /// </summary>
    float flete = 0;
    float leyrep = 0;
    float variacion = 0;
    float margen = 0;
    float credito = 0;


    /// <summary>
    /// idProducto is also the payload of the modificarNegocio event.
    /// </summary>
    public int idProducto;
    public string codigoInterno;
    public string descripcion;

    public NegocioFacturaHandler Handler;

    [SerializeField] GameEventIntSO modificarNegocio;
    public void SetId(int _id) { idProducto = _id; }

    public void ModificarNegocio()
    {
        // Sends the id stored by SetId, or 0 if SetId was never called.
        modificarNegocio.Raise(idProducto);
    }

    public void AgregarNavegacion()
    {
        // Handler and its navigation must be assigned before this call.
        Handler.navigation.AgregarInputFields(Inputs);
    }

    public void SetPrecioUnitario(decimal value)
    {
        precioUnitario = value;
        // N0 in es-CL uses a dot for thousands and no decimals, so 12345.6 is shown as "12.346".
        PrecioUnitario_Input.text = value.ToString("N0", new CultureInfo("es-CL"));
        // Once a price is loaded, the internal code can no longer be edited.
        CodInterno_Input.readOnly = true;
        // Every setter ends with a full recalculation, so several setters in a row recompute once
        // per call, and the last call sets the final result.
        AutoCalcularValor();
    }
    public void SetFleteValor(decimal value)
    {
        flete_valor = value;
        flete_valor_Input.text = value.ToString("N0", new CultureInfo("es-CL"));
        AutoCalcularValor();
    }

    public void SetFletePorcentaje(decimal value)
    {
        flete = (float)value;
        // N1 keeps one decimal with a comma: 2.5 shows as "2,5". AutoCalcularValor then reads the
        // value back from this text.
        flete_Input.text = value.ToString("N1", new CultureInfo("es-CL"));
        AutoCalcularValor();
    }

    public void SetLeyRepValor(decimal value)
    {
        leyrep_valor = value;
        leyRep_valor_Input.text = value.ToString("N0", new CultureInfo("es-CL"));
        AutoCalcularValor();
    }

    public void SetLeyRepPorcentaje(decimal value)
    {
        leyrep = (float)value;
        leyRep_Input.text = value.ToString("N1", new CultureInfo("es-CL"));
        AutoCalcularValor();
    }

    public void SetCreditoPorcentaje(decimal value)
    {
        credito = (float)value;
        credito_Input.text = value.ToString("N1", new CultureInfo("es-CL"));
        AutoCalcularValor();
    }

    public void SetVariacionPorcentaje(decimal value)
    {
        variacion = (float)value;
        variacion_Input.text = value.ToString("N1", new CultureInfo("es-CL"));
        AutoCalcularValor();
    }

    public void SetCodigoInterno(string cod)
    {
        codigoInterno = cod;
        CodInterno_Input.text = cod;
        CodInterno_Input.readOnly = true;
    }

    public void SetDescripcion(string desc)
    {
        descripcion = desc;
        Descripcion_Input.text = desc;
        CodInterno_Input.readOnly = true;
    }


    /// <summary>
    /// Percentage handlers parse with es-CL rules, where the comma is the decimal separator, and
    /// redisplay the value with one decimal. Unparseable text becomes 0, shown as "0,0", before the
    /// recalculation runs.
    /// </summary>
    public void updateFlete(string value)
    {
        if (float.TryParse(value, System.Globalization.NumberStyles.Float, new CultureInfo("es-CL"), out float parsedValue))
        {
            flete = parsedValue;
            flete_Input.text = parsedValue.ToString("N1", new CultureInfo("es-CL"));
        }
        else
        {
            flete = 0;
            flete_Input.text = "0,0";
        }

        AutoCalcularValor();
    }

    public void updateLeyRep(string value)
    {
        if (float.TryParse(value, System.Globalization.NumberStyles.Float, new CultureInfo("es-CL"), out float parsedValue))
        {
            leyrep = parsedValue;
            leyRep_Input.text = parsedValue.ToString("N1", new CultureInfo("es-CL"));
        }
        else
        {
            leyrep = 0;
            leyRep_Input.text = "0,0";
        }
        AutoCalcularValor();
    }

    public void updateCredito(string value)
    {
        if (float.TryParse(value, System.Globalization.NumberStyles.Float, new CultureInfo("es-CL"), out float parsedValue))
        {
            credito = parsedValue;
            credito_Input.text = parsedValue.ToString("N1", new CultureInfo("es-CL"));
        }
        else
        {
            credito = 0;
            credito_Input.text = "0,0";
        }
        AutoCalcularValor();
    }

    /// <summary>
    /// margen has no setter, so this handler and the text itself are its only inputs.
    /// </summary>
    public void updateMargen(string value)
    {
        if (float.TryParse(value, System.Globalization.NumberStyles.Float, new CultureInfo("es-CL"), out float parsedValue))
        {
            margen = parsedValue;
            margen_Input.text = parsedValue.ToString("N1", new CultureInfo("es-CL"));
        }
        else
        {
            margen = 0;
            margen_Input.text = "0,0";
        }
        AutoCalcularValor();
    }

    public void updateVariacion(string value)
    {
        if (float.TryParse(value, System.Globalization.NumberStyles.Float, new CultureInfo("es-CL"), out float parsedValue))
        {
            variacion = parsedValue;
            variacion_Input.text = parsedValue.ToString("N1", new CultureInfo("es-CL"));
        }
        else
        {
            variacion = 0;
            variacion_Input.text = "0,0";
        }
        AutoCalcularValor();
    }

    /// <summary>
    /// Amount handlers keep only the digits of the typed text, store them in the given field and
    /// redisplay them with thousands dots.
    /// </summary>
    public void updateFleteValor(string text)
    {
        UpdateNumericFieldWithCaret(text, ref flete_valor, flete_valor_Input);
        AutoCalcularValor();
    }

    public void updateLeyRepValor(string text)
    {
        UpdateNumericFieldWithCaret(text, ref leyrep_valor, leyRep_valor_Input);
        AutoCalcularValor();
    }

    /// <summary>
    /// Editing the final price leaves the cost and the suggested price untouched; it only refreshes
    /// net and VAT.
    /// </summary>
    public void updatePrecioFinal(string text)
    {
        UpdateNumericFieldWithCaret(text, ref precioFinal, precioFinal_Input);
        CalcularIVAyNeto();
    }

    public void CalcularIVAyNeto()
    {
        // Definir la tasa de IVA (por ejemplo, 19%)
        decimal tasaIVA = new(0.19);

        // Validar que el precio final sea válido
        if (precioFinal <= 0)
        {
            // A final price of zero or below gives zero net and zero VAT, never negative values.
            Neto = 0;
            IVA = 0;
        }
        else
        {
            // Calcular el valor neto y el IVA
            Neto = precioFinal / (1 + tasaIVA);
            // Net is the price without the 19 % VAT it already includes: 11900 gives Neto 10000
            // and IVA 1900. Nothing is rounded, so 17000 gives a Neto with many decimals.
            IVA = precioFinal - Neto;
        }
        
    }
    /// <summary>
    /// Reads the percentages from the input texts, not from the fields, so the displayed text wins.
    /// An empty or unparseable text counts as 0.
    /// </summary>
    public void AutoCalcularValor()
    {
        // Validar y convertir los campos de entrada a tipos numéricos
        if (!float.TryParse(flete_Input.text, NumberStyles.Float, new CultureInfo("es-CL"), out float fleteValor))
            fleteValor = 0;
        flete = fleteValor;

        if (!float.TryParse(leyRep_Input.text, NumberStyles.Float, new CultureInfo("es-CL"), out float leyRepValor))
            leyRepValor = 0;
        leyrep = leyRepValor;

        if (!float.TryParse(credito_Input.text, NumberStyles.Float, new CultureInfo("es-CL"), out float creditoValor))
            creditoValor = 0;
        credito = creditoValor;

        if (!float.TryParse(margen_Input.text, NumberStyles.Float, new CultureInfo("es-CL"), out float margenValor))
            margenValor = 0;
        margen = margenValor;

        if (!float.TryParse(variacion_Input.text, NumberStyles.Float, new CultureInfo("es-CL"), out float variacionValor))
            variacionValor = 0;
        // The cost applies all four percentages to the unit price at once and then adds the fixed
        // amounts. Unit price 10000 with freight 2 and credit 1 gives 10000 × 1.03 = 10300, plus
        // flete_valor 500 = 10800. margen is not part of the cost.
        variacion = variacionValor;

        // Calcular el costo total
        costoTotal = precioUnitario * (1 + (decimal)(flete + credito + leyrep + variacion) / 100) + flete_valor + leyrep_valor;

        // Mostrar el costo total formateado en CostoTotal_Input
        CostoTotal_Input.text = costoTotal.ToString("N0", new CultureInfo("es-CL"));

        // Calcular el precio sugerido
        decimal tasaIVA = new(0.19);
        // Margin and 19 % VAT are applied on top of the cost: 10800 with margen 30 gives 10800 ×
        // 1.3 × 1.19 = 16707.6, which the next step rounds up to 17000. Any non-zero remainder
        // moves the price to the next thousand.
        precioSugerido = costoTotal * (1 + (decimal)margen / 100) * (1 + tasaIVA);

        // Aproximar hacia arriba al múltiplo de 1,000
        precioSugerido = Math.Ceiling(precioSugerido / 1000) * 1000;

        // Actualizar y mostrar el precio sugerido en el campo sugerido_Input
        sugerido_Input.readOnly = false;
        // The suggestion is only displayed here; it becomes the final price only through
        // CargarSugeridoComoPrecioFinal.
        sugerido_Input.text = precioSugerido.ToString("N0", new CultureInfo("es-CL"));
        sugerido_Input.readOnly = true;
    }

    /// <summary>
    /// The amount getters strip every dot and comma before parsing, matching the N0 format, so
    /// "12.345" reads as 12345. If parsing fails, the last stored value is returned unchanged.
    /// </summary>
    public decimal GetPrecioUnitario()
    {
        string valorLimpio = PrecioUnitario_Input.text.Replace(".", "").Replace(",", "");
        if (decimal.TryParse(valorLimpio, out decimal result))
        {
            precioUnitario = result;
        }
        return precioUnitario;
    }

    public decimal GetPrecioFinal()
    {
        string valorLimpio = precioFinal_Input.text.Replace(".", "").Replace(",", "");
        if (decimal.TryParse(valorLimpio, out decimal result))
        {
            precioFinal = result;
        }
        return precioFinal;
    }

    public decimal GetFleteValor()
    {
        string valorLimpio = flete_valor_Input.text.Replace(".", "").Replace(",", "");
        if (decimal.TryParse(valorLimpio, out decimal result))
        {
            flete_valor = result;
        }
        return flete_valor;
    }

    public decimal GetLeyRepValor()
    {
        string valorLimpio = leyRep_valor_Input.text.Replace(".", "").Replace(",", "");
        if (decimal.TryParse(valorLimpio, out decimal result))
        {
            leyrep_valor = result;
        }
        return leyrep_valor;
    }

    /// <summary>
    /// Returns the displayed cost rounded to units and stores it: 10800.4, shown as "10.800", reads
    /// back as 10800.
    /// </summary>
    public decimal GetCostoTotal()
    {
        string valorLimpio = CostoTotal_Input.text.Replace(".", "").Replace(",", "");
        if (decimal.TryParse(valorLimpio, out decimal result))
        {
            costoTotal = result;
        }
        return costoTotal;
    }

    /// <summary>
    /// These return values from the last calculation without re-reading any text.
    /// </summary>
    public decimal GetIVA() { return IVA; }
    public decimal GetNeto() { return Neto; }
    public float GetFletePorcentaje() { return flete; }
    public float GetCreditoPorcentaje() { return credito; }
    public float GetLeyRepPorcentaje() { return leyrep; }
    public float GetVariacionPorcentaje() { return variacion; }

    /// <summary>
    /// Keeps only digits, so signs and decimal parts are dropped: "-1.234,5" becomes 12345. The
    /// result is written through the ref argument into the caller's field.
    /// </summary>
    private void UpdateNumericFieldWithCaret(string text, ref decimal field, TMP_InputField inputField)
    {
        // 1. Guardar la posición actual del cursor
        int caretPos = inputField.stringPosition;

        // 2. Eliminar todos los caracteres no numéricos para obtener el valor "puro"
        string numeric = "";
        foreach (char c in text)
        {
            if (char.IsDigit(c)) // Solo agregamos caracteres que sean dígitos
            {
                numeric += c;
            }
        }

        // 3. Intentar convertir a número la cadena extraída
        if (long.TryParse(numeric, out long parsedValue))
        {
            // Digit strings beyond long's range fail to parse and fall to the zero branch, the
            // same as an empty string.
            field = parsedValue;

            // 4. Formatear el número para mostrarlo con separadores de miles (según la cultura "es-CL")
            //    Ej: 12345 -> "12.345"
            string formattedValue = field.ToString("N0", new CultureInfo("es-CL"));

            // 5. Ajustar la posición del caret en base a la diferencia de longitud
            //    length del string "crudo" antes de formatear = numeric.Length
            //    length del string formateado = formattedValue.Length
            //    extraLength = formattedValue.Length - numeric.Length
            int extraLength = formattedValue.Length - numeric.Length;

            // 6. Actualizar el campo de texto con el valor formateado
            inputField.text = formattedValue;

            // 7. Calcular la nueva posición del caret y "clavarlo" dentro de los límites
            int newCaretPos = caretPos + extraLength;
            // The shift is the formatted length minus the bare digit count. With caret 5 and
            // digits 12345, "12.345" is one character longer, giving caret 6. Clamping keeps the
            // caret within the text.
            inputField.stringPosition = Mathf.Clamp(newCaretPos, 0, inputField.text.Length);
        }
        else
        {
            // Si no se puede convertir => dejar en 0
            field = 0;
            // Text with no digits resets the amount to 0 and puts the caret after that single
            // character.
            inputField.text = "0";

            // Colocar el caret al final
            inputField.stringPosition = 1;
        }
    }

    /// <summary>
    /// precioSugerido is set only by AutoCalcularValor. Before the first calculation this loads 0,
    /// which CalcularIVAyNeto turns into zero net and VAT.
    /// </summary>
    public void CargarSugeridoComoPrecioFinal()
    {
        precioFinal = precioSugerido;
        precioFinal_Input.text = precioSugerido.ToString("N0", new CultureInfo("es-CL"));
        CalcularIVAyNeto();
    }

    /// <summary>
    /// Muestra el precio final actual. Si es null o 0 => "No Existente".
    /// En formato numérico es-CL
    /// </summary>
    public void MostrarPrecioFinalActual(decimal? valor)
    {
        // The field is opened only for the write and ends read-only in both branches.
        PrecioFinalActual_Input.readOnly = false;
        if (valor == null || valor == 0m)
        {
            PrecioFinalActual_Input.text = "No Existente";
        }
        else
        {
            PrecioFinalActual_Input.text = valor.Value.ToString("N0", new CultureInfo("es-CL"));
        }
        PrecioFinalActual_Input.readOnly = true;
    }

    /// <summary>
    /// Muestra el precio unitario anterior. Si es null o 0 => "No Existente".
    /// En formato numérico es-CL
    /// </summary>
    public void MostrarPrecioUnitarioAnterior(decimal? valor)
    {
        PrecioUnitarioAnterior_Input.readOnly = false;
        if (valor == null || valor == 0m)
        {
            PrecioUnitarioAnterior_Input.text = "No Existente";
        }
        else
        {
            PrecioUnitarioAnterior_Input.text = valor.Value.ToString("N0", new CultureInfo("es-CL"));
        }
        PrecioUnitarioAnterior_Input.readOnly = true;
    }


}
