/*
 * Links a percentage input and an amount input against a reference value held in SOFloat assets. A
 * typed percentage gives the amount from valorRef, and a typed amount gives the percentage. A
 * default fraction or the sum of valores can also fill the amount. Every path stores the resulting
 * amount, not the percentage, in valor, rounded to two decimals.
 */
using TMPro;
using UnityEngine;

public class InpunfieldConCalculo : MonoBehaviour
{
    [SerializeField] TMP_InputField Porcentaje;
    [SerializeField] TMP_InputField Monto;
    public float porcentaje = 0;
    public SOFloat valorRef;// el monto que esta recogiendo los datos
    public SOFloat valor; // el monto que esta recogiendo los datos
    public SOFloat[] valores;// el monto que esta recogiendo los datos

    public void ClearPorcentaje()
    {
        Porcentaje.text = "";
    }

    public void AsignarSumatoria()
    {
        // Suma todos los elementos de valores de tipo SOFloat
        var valorTotal = SumatoriaFloatSO();

        // Actualiza el monto y la referencia
        Monto.text = FormatNumber(valorTotal);
        UpdateSOValue();
    }

    public float SumatoriaFloatSO()
    {
        float sumatorio = 0;

        // Suma los valores recorriendo todos los elementos
        foreach (var item in valores)
        {
            sumatorio += item.GetFloat();
        }

        return sumatorio;
    }

    public void CalcularMontoConProcentageIngresado()
    {
        if (string.IsNullOrWhiteSpace(Porcentaje.text))
        {
            return;
        }

        if (float.TryParse(Porcentaje.text, out float porcentajeData))
        {
            // The input is in percent: 15 becomes 0.15, and with valorRef 20000 the amount is
            // 3000. Zero or negative percentages leave the amount and valor unchanged.
            porcentajeData /= 100;

            if (porcentajeData > 0)
            {
                float valorTotal = valorRef.GetFloat();
                float resultado = porcentajeData * valorTotal;

                Monto.text = FormatNumber(resultado);
                GuardarValorEnSO(resultado);
            }
        }
        else
        {
            Debug.LogError("El valor ingresado en Porcentaje no es válido.");
        }
    }
    public void CalcularProcentageConMonto()
    {
        if (string.IsNullOrWhiteSpace(Monto.text))
        {
            return;
        }

        if (float.TryParse(Monto.text, out float monto))
        {
            float referencia = valorRef.GetFloat();

            if (referencia > 0)
            {
                // An amount of 3000 over a reference of 20000 gives 15. valor still stores the
                // amount.
                float resultado = (monto / referencia) * 100;

                Porcentaje.text = FormatNumber(resultado);
                //actualizar el SO
                GuardarValorEnSO(monto);
            }
            else
            {
                Debug.LogError("El valor de referencia es cero o negativo.");
            }
        }
        else
        {
            Debug.LogError("El valor ingresado en Monto no es válido.");
        }
    }
    public void CalcularProcentageConDefault()
    {
        // Here porcentaje is a fraction rather than a percent: 0.1 with valorRef 20000 gives 2000.
        float resultado = porcentaje * valorRef.GetFloat();
        GuardarValorEnSO(resultado);
        Monto.text = FormatNumber(resultado);
    }

    public void UpdateSOValue()
    {
        if (string.IsNullOrWhiteSpace(Monto.text))
        {
            
            return;
        }

        // float.Parse throws on text that is not a number, while the other paths use TryParse.
        float value = float.Parse(Monto.text);
        GuardarValorEnSO(value);
    }

    private void GuardarValorEnSO(float value)
    {
        // Rounds to two decimals, so 1234.567 becomes 1234.57.
        float roundedValue = Mathf.Round(value * 100f) / 100f;
        valor.SetFloat(roundedValue);
    }


    private string FormatNumber(float number)
    {
        // Whole numbers print with no decimals and others with one: 3000 gives "3000" and 12.345
        // gives "12.3".
        return (number % 1 == 0) ? ((int)number).ToString() : number.ToString("F1");
    }
}
