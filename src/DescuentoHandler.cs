/*
 * Holds inspector references for a discount form (reason and percentage inputs, three amount
 * labels and a PagoHandler) but has no behaviour of its own.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DescuentoHandler : MonoBehaviour
{
    [Header("Importes")]
    [Space]
    public TMP_InputField MotivoDelDescuento_text;
    public TMP_InputField PorcentajeDescuento_text;
    [SerializeField] private TMP_Text PrecioActual_Text;
    [SerializeField] private TMP_Text ValorDescuento_Text;
    [SerializeField] private TMP_Text ValorConDescuento_Text;
    
    public PagoHandler pos;
}
