/*
 * Drives the payment form for the document held in DataManager. FormularioDePago loads that
 * document's total and adds a first FilaImporte row. Each row's payment type, amount and voucher
 * number are read back by RecogerImportes, and CalcularTotales turns them into paid and pending
 * balances. RegistrarPago runs ValidarPago, which collects every problem into one warning while
 * filling the PagoViewModel from the rows and the document. A valid payment is sent through
 * ApiController; otherwise the warning is raised on the Modal event.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System.Linq;
using System;

public class PagoHandler : MonoBehaviour
{
    [SerializeField]
    TMP_Text OutText;
    public VoucherHandler VoucherHandler;

    /// <summary>
    /// Replaced by DataManager.Instance.documentoAEmitir in FormularioDePago; ValidarPago copies
    /// its fields into Pago.
    /// </summary>
    AltaOModificacionDocumentoViewModel documentoActual;

    #region Importes

    [Header("Importes")]
    [Space]
    public TMP_InputField totalAPagarText;
    public TMP_InputField saldoPendienteText;
    public TMP_InputField pagoComentariosText;
    [SerializeField]
    private TMP_Text totalAbonadoText;
    public Transform importesContent;
    public FilaImporte filaImporte;

    /// <summary>
    /// One entry per row instantiated under importesContent; RecogerImportes rebuilds Importes from
    /// these rows in the same order.
    /// </summary>
    private List<FilaImporte> ImportesUI = new List<FilaImporte>();
    public Color oddColor, evenColor;
    #endregion

    #region Pago
    List<ImporteViewModel> Importes = new List<ImporteViewModel>();

    PagoViewModel Pago = new PagoViewModel();
    #endregion

    #region Datos

    /// <summary>
    /// Recomputed from the rows on every CalcularTotales; only TotalAPagar comes from the document.
    /// </summary>
    decimal TotalAPagar = 0;
    decimal TotalAbonado = 0;
    decimal SaldoPendiente = 0;
    #endregion

    #region Eventos

    [Header("Eventos")]
    [Space]
    public GameEventStringSO Modal;
    string warning;
    #endregion
    public PosHandler PosHandler;
    private void OnEnable()
    {
        ResetValues();
    }

    public void ResetValues()
    {
        Importes.Clear();
        ImportesUI.Clear();

        ImportesUI = new List<FilaImporte>();
        documentoActual = new AltaOModificacionDocumentoViewModel();
        Importes = new List<ImporteViewModel>();
        Pago = new PagoViewModel();
        TotalAPagar = 0;
        TotalAbonado = 0;
        SaldoPendiente = 0;

    }

    /// <summary>
    /// ResetValues runs first so the document loaded afterwards is not cleared; the text fields are
    /// refreshed before the first empty row is added.
    /// </summary>
    public void FormularioDePago()
    {
        ResetValues();
        LimpiarLista(importesContent);
        OutText.text = "";
        documentoActual = DataManager.Instance.documentoAEmitir;
        TotalAPagar = documentoActual.Total;
        UpdateTotalesText();
        AgregarImporte();
    }

    /// <summary>
    /// Starts at index 1, so the first child of the container is kept. Destroy is deferred to the
    /// end of the frame, so childCount does not shrink while the loop runs.
    /// </summary>
    public void LimpiarLista(Transform content)
    {
        for (int i = 1; i < content.childCount; i++)
        {
            Transform child = content.GetChild(i);
            Destroy(child.gameObject);
        }
    }

    public void AgregarImporte()
    {
        // The new row gets a reference back to this handler.
        FilaImporte f = Instantiate(filaImporte, importesContent);
        f.PagoHandler = this;
        ImportesUI.Add(f);


    }

    /// <summary>
    /// With 10.000 to pay and rows of 6.000 and 3.000, TotalAbonado is 9.000 and SaldoPendiente
    /// 1.000, shown with the "menores" message. An overpayment shows its message and displays a
    /// pending balance of 0 instead of a negative one.
    /// </summary>
    public void CalcularTotales()
    {
        RecogerImportes();

        SaldoPendiente = TotalAPagar - TotalAbonado;

        if(TotalAbonado > TotalAPagar)
        {
            Debug.LogWarning("TotalAbonado : " +TotalAbonado + "TotalAPagar : " + TotalAPagar);
            OutText.text = "Los importes no puden ser mayores que el Total a Pagar.";
            SaldoPendiente = default;
        }
        else if(TotalAbonado < TotalAPagar)
        {
            Debug.LogWarning("TotalAbonado : " + TotalAbonado + "TotalAPagar : " + TotalAPagar);
            OutText.text = "Los importes no puden ser menores que el Total a Pagar.";

        }
        else if(TotalAbonado == TotalAPagar)
        {
            SaldoPendiente = default;
            OutText.text = "";
        }
        
        UpdateTotalesText();
    }

    /// <summary>
    /// TotalAbonado is reset and recomputed here; a row whose getters return nothing still adds a
    /// zeroed ImporteViewModel to Importes.
    /// </summary>
    public void RecogerImportes()
    {
        decimal SumaImportes = 0;
        TotalAbonado = 0;
        SaldoPendiente = 0;
        Importes.Clear();

        foreach (FilaImporte fila in ImportesUI)
        {
            ImporteViewModel importe = new ImporteViewModel();
            importe.IdTipoPago = fila.GetTipoPago();
            importe.Monto = fila.GetAbono();
            importe.NumeroComprobante = fila.GetComprovante();
            Importes.Add(importe);
            SumaImportes += fila.GetAbono();
            Debug.Log("Sumatoria" + SumaImportes);
        }

        TotalAbonado = SumaImportes;

    }

    public void UpdateTotalesText()
    {
        UpdateTotalCopiable();
        UpdateRemanenteCopiable();
        totalAbonadoText.text = FormatToThousands(TotalAbonado);
    }

    /// <summary>
    /// readOnly is lifted only for the assignment, so the field is read-only again after each
    /// update.
    /// </summary>
    public void UpdateTotalCopiable()
    {
        totalAPagarText.readOnly = false;
        totalAPagarText.text = FormatToThousands(TotalAPagar);
        totalAPagarText.readOnly = true;
    }
    public void UpdateRemanenteCopiable()
    {
        saldoPendienteText.readOnly = false;
        saldoPendienteText.text = FormatToThousands(SaldoPendiente);
        saldoPendienteText.readOnly = true;
    }


    /// <summary>
    /// Totals are recalculated even when the row was not in the list.
    /// </summary>
    public void RemoverImporte(FilaImporte fila)
    {
        if (ImportesUI.Contains(fila))
        {
            ImportesUI.Remove(fila);
            Destroy(fila.gameObject);
        }
        CalcularTotales();
    }

    /// <summary>
    /// Each failed check appends to warning and sets the result to false, but Pago is still filled
    /// in afterwards, so it holds partial data even when invalid.
    /// </summary>
    public bool ValidarPago()
    {
        CalcularTotales();
        bool a = true;
        warning = "Revisar los siguientes valores : ";

        //comentarios factura (numero requerido si es de tipo factura)
        if (this.VoucherHandler.GetTipoDocumento() == 1)
        {
            if (string.IsNullOrEmpty(pagoComentariosText.text))
            {
                warning += $" Debe ingresar el numero de Factura en comentario,";
                a = false;
            }

            else if (!string.IsNullOrEmpty(pagoComentariosText.text))
            {
                // Document type 1 requires a comment, which is cut to its first 50 characters
                // before being stored.
                string comentario = pagoComentariosText.text.Length > 50 ? pagoComentariosText.text.Substring(0, 50) : pagoComentariosText.text;
                this.Pago.PagoComentarios = comentario;
            }
           
           
        }

        //Abonos vs a pagar
        if (TotalAbonado != documentoActual.Total)
        {
            warning += " El Total abonado y el Total a Pagar deben coincidir,";
            a = false;
        }
        else
        {
            this.Pago.TotalPagado = documentoActual.Total;
        }
        
         //importes
        if(Importes.Count == 0)
        {
            warning += "Debe agregar y completar al menos un importe,";
            a = false;
        }
        //validar cada importe y comprovante.
        else
        {
            // Stops at the first row with an empty voucher number, so the message is added only
            // once.
            foreach (FilaImporte fila in ImportesUI)
            {
                if (fila.GetComprovante() == "")
                {
                    warning += "Debe ingresar comprobate para el importe,";
                    a = false;
                    break;
                }
             }

        }

        //Pago
        Pago.Importes = Importes;
        // Needs CajaActual and Credenciales already set in DataManager.
        Pago.IdCaja = DataManager.Instance.CajaActual.Id;
        Pago.IdColaborador = DataManager.Instance.Credenciales.id;
        Pago.IdEstadoPago = 2; //Pagado por defecto
       
        //datos documento config
        Pago.IdDocumento = documentoActual.Id.Value;
        Pago.RutEmisor = documentoActual.RutEmisor;
        Pago.NombreEmisor = documentoActual.NombreEmisor;
        Pago.RutReceptor = documentoActual.RutReceptor;
        Pago.NombreReceptor = documentoActual.NombreReceptor;
        Pago.GiroEmisor = documentoActual.GiroEmisor;
        Pago.GiroReceptor = documentoActual.GiroReceptor;
        Pago.ComunaEmisor = documentoActual.ComunaEmisor;
        Pago.ComunaReceptor = documentoActual.ComunaReceptor; 
        Pago.CiudadEmisor = documentoActual.CiudadEmisor;
        Pago.CiudadReceptor = documentoActual.CiudadReceptor; 
        Pago.DireccionEmisor = documentoActual.DireccionEmisor;
        Pago.DireccionReceptor = documentoActual.DireccionReceptor;
        Pago.EmailEmisor = documentoActual.EmailEmisor; 
        Pago.EmailReceptor = documentoActual.EmailReceptor; 
        Pago.TelefonoEmisor = documentoActual.TelefonoEmisor;
        Pago.TelefonoReceptor = documentoActual.TelefonoReceptor;
        Pago.IdVendedor = documentoActual.IdVendedor;
        Pago.NombreVendedor = documentoActual.NombreVendedor;
        Pago.Comentarios = documentoActual.Comentarios;
        Pago.Neto = documentoActual.Neto;
        Pago.IVA = documentoActual.Iva;
        Pago.Total = documentoActual.Total;
        Pago.FechaVencimiento = documentoActual.FechaVencimiento;
        Pago.IdSucursal = documentoActual.IdSucursal;
        Pago.TotalDescuentos = documentoActual.TotalDescuentos;

        //Documento (Boleta?Factura ?NC ? )
        Pago.IdTipoDocumento = this.VoucherHandler.GetTipoDocumento();


        //valor afecto I(1,2)xafecto E(8,9)
        if (this.PosHandler.Afecto())
        {
            if(this.VoucherHandler.GetTipoDocumento() == 2) //boleta
            {
                Pago.IdTipoAfecto = 9;
            }
            else if (this.VoucherHandler.GetTipoDocumento()==1) //factura
            {
                Pago.IdTipoAfecto = 1;
            }
        }
        else
        {
            if (this.VoucherHandler.GetTipoDocumento() == 2) //boleta
            {
                Pago.IdTipoAfecto = 8;
            }
            else if (this.VoucherHandler.GetTipoDocumento() == 1) //factura
            {
                Pago.IdTipoAfecto = 2;
            }
        }


        return a;
    }
    public void RegistrarPago()
    {
        if (ValidarPago())
        {
              ApiController.Instance.RegistrarPagoYActualizarDocumento(Pago);

        }
        else
        {
            // The trailing comma of the last warning becomes a period, as in "... deben
            // coincidir." before the modal is raised.
            warning = warning.TrimEnd(',') + ".";
            Modal.Raise(warning);
        }
        
    }


    /// <summary>
    /// Both fields are left editable afterwards; the Update methods make them read-only again.
    /// </summary>
    public void LimpiarTotales()
    {
        totalAPagarText.readOnly = false;
        saldoPendienteText.readOnly = false;
        totalAPagarText.text = "";
        totalAbonadoText.text = "";
        saldoPendienteText.text = "";
        pagoComentariosText.text = "";
    }


    private string FormatToThousands(decimal value)
    {
        // es-CL groups thousands with dots and "N0" rounds to no decimals, so 1234567.6 becomes
        // "1.234.568".
        return value.ToString("N0", new System.Globalization.CultureInfo("es-CL"));
    }

}
