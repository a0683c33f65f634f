/*
 * Sends document, purchase-invoice, sold-item and item-list requests as Unity coroutines, and
 * turns the JSON replies into Documento, ItemVendidoViewModel and ListaItem values. Each public
 * method only starts a coroutine. The coroutine builds a POST with CreateRequestData against
 * DEFAULT_API plus an endpoint constant, yields until the request completes, parses the body with
 * SimpleJSON and branches on the success flag. Error text goes to Modal, while results go into
 * lists or fields on DataManager.Instance and a named event tells listeners the data is ready.
 * ConvertirJSONADocumento is the single mapping for every document reply, so a change there
 * affects all document and invoice loads. Several coroutines clear and refill the same DataManager
 * list, so when two overlap, the reply handled last decides its contents.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
public partial class ApiController : MonoBehaviour
{
    #region Obtener Documentos
    /// <summary>
    /// Posts the branch id to GET_DOCUMENTOS_SEMANA. On success it replaces
    /// DataManager.Instance.documentos with the returned documents and raises DocumentosRecibidos.
    /// The request is disposed after the try/catch rather than in a finally. Because the catch
    /// takes every Exception, disposal is still reached when parsing or conversion fails.
    /// </summary>
    private IEnumerator ObtenerDocumentosSemanaActualAPI(int idSucursal)
    {
        string uri = DEFAULT_API + GET_DOCUMENTOS_SEMANA;
        IdSucursalViewModel model = new IdSucursalViewModel { IdSucursal = idSucursal };

        // The model becomes the request body. The coroutine stays suspended on the yield until the
        // request completes, and only then is the body read.
        UnityWebRequest documentoRequest = CreateRequestData(uri, RequestType.POST, model);
        yield return documentoRequest.SendWebRequest();
        // Only the body text is read and the request result is not inspected. Whatever text came
        // back, an error page included, goes straight to the parser.
        string jsonResponse = documentoRequest.downloadHandler.text;

        try
        {
            // The cast requires the reply root to be a JSON object. Any other kind of root throws
            // here, and the catch turns that into a Modal message.
            var data = (SimpleJSON.JSONObject)SimpleJSON.JSON.Parse(jsonResponse);

            // In SimpleJSON a missing success key reads as false through AsBool. A reply without
            // the flag is therefore handled as a failure, and its error field is shown.
            if (!data["success"].AsBool)
            {
                Modal.Raise(data["error"]);
            }
            else
            {
                // The list is emptied before the loop. If ConvertirJSONADocumento throws partway,
                // the list keeps only the documents converted before the bad one and
                // DocumentosRecibidos is not raised.
                DataManager.Instance.documentos.Clear();

                foreach (SimpleJSON.JSONNode documentoNode in data["objetoGenerico"].AsArray)
                {
                    Documento documento = ConvertirJSONADocumento(documentoNode);
                    DataManager.Instance.documentos.Add(documento);
                }
                // The event fires only after the whole array has converted, so on a successful
                // reply listeners never see a partly filled list.
                DocumentosRecibidos.Raise();
            }
            OffCargaScreen.Raise();
        }
        catch (Exception ex)
        {
            // Manejo de errores generado en el backend
            OffCargaScreen.Raise();
            // The exception text is appended to the method name so the Modal shows which load
            // failed.
            Modal.Raise("Error en ObtenerDocumentosSemanaActualAPI: " + ex.Message);
        }
        OffCargaScreen.Raise();
        documentoRequest.Dispose();
    }
    /// <summary>
    /// Maps one document node, including its nested listaItem and items, to a Documento. Integer
    /// fields use AsInt, which gives 0 for a missing or non-numeric value. Money fields use
    /// TryParse and fall back to 0, and dates use DateTime.Parse, which throws instead of falling
    /// back. Any throw here propagates to the calling coroutine's catch, so one bad document aborts
    /// the whole reply.
    /// </summary>
    private Documento ConvertirJSONADocumento(SimpleJSON.JSONNode documentoNode)
    {

        // With NumberStyles.Float and the invariant culture, "1234.56" parses to 1234.56 and
        // "1.5E3" to 1500. Text such as "1,234.56" or "1.234,56" fails and silently becomes 0.
        // DateTime.Parse follows the current culture. fechaEmision and listaItem.fechaModificacion
        // must be present and readable, while fechaVencimiento gives null when absent or JSON
        // null.
        Documento documento = new Documento
        {
            Id = documentoNode["id"].AsInt,
            NumeroDocumento = documentoNode["numeroDocumento"].AsInt,
            RutEmisor = documentoNode["rutEmisor"],
            NombreEmisor = documentoNode["nombreEmisor"],
            RutReceptor = documentoNode["rutReceptor"],
            NombreReceptor = documentoNode["nombreReceptor"],
            GiroEmisor = documentoNode["giroEmisor"],
            GiroReceptor = documentoNode["giroReceptor"],
            ComunaEmisor = documentoNode["comunaEmisor"],
            ComunaReceptor = documentoNode["comunaReceptor"],
            CiudadEmisor = documentoNode["ciudadEmisor"],
            CiudadReceptor = documentoNode["ciudadReceptor"],
            DireccionEmisor = documentoNode["direccionEmisor"],
            DireccionReceptor = documentoNode["direccionReceptor"],
            EmailEmisor = documentoNode["emailEmisor"],
            EmailReceptor = documentoNode["emailReceptor"],
            TelefonoEmisor = documentoNode["telefonoEmisor"],
            TelefonoReceptor = documentoNode["telefonoReceptor"],
            TotalDescuentos = decimal.TryParse(documentoNode["totalDescuentos"], NumberStyles.Float, CultureInfo.InvariantCulture, out decimal tDescuentos) ? tDescuentos : 0,
            Neto = decimal.TryParse(documentoNode["neto"], NumberStyles.Float, CultureInfo.InvariantCulture, out decimal neto) ? neto : 0,
            Iva = decimal.TryParse(documentoNode["iva"], NumberStyles.Float, CultureInfo.InvariantCulture, out decimal iva) ? iva : 0,
            Total = decimal.TryParse(documentoNode["total"], NumberStyles.Float, CultureInfo.InvariantCulture, out decimal total) ? total : 0,
            FechaEmision = DateTime.Parse(documentoNode["fechaEmision"]),
            FechaVencimiento = documentoNode["fechaVencimiento"] != null ? DateTime.Parse(documentoNode["fechaVencimiento"]) : null,
            IdVendedor = documentoNode["idVendedor"].AsInt,
            NombreVendedor = documentoNode["nombreVendedor"],
            Comentarios = documentoNode["comentarios"],
            IdListaItem = documentoNode["idListaItem"].AsInt,
            IdTipoDocumento = documentoNode["idTipoDocumento"].AsInt,
            IdSucursal = documentoNode["idSucursal"].AsInt,
            IdTipoCliente = documentoNode["idTipoCliente"].AsInt,
            IdTipoAfecto = documentoNode["idTipoAfecto"].AsInt,
            IdTipoPago = documentoNode["idTipoPago"].AsInt,
            DiasCredito = documentoNode["diasCredito"].AsInt,
            ListaItem = new ListaItem
            {
                IdListaItem = documentoNode["listaItem"]["idListaItem"].AsInt,
                Comentario = documentoNode["listaItem"]["comentario"],
                FechaModificacion = DateTime.Parse(documentoNode["listaItem"]["fechaModificacion"]),
                IdSucursal = documentoNode["listaItem"]["idSucursal"].AsInt,
                Estado = documentoNode["listaItem"]["estado"].AsBool,
                Items = new List<Item>()
            }
        };

        // Each item is appended to the Items list created in the initializer above.
        // descuentoPorcentaje comes through AsFloat, so a missing value reads as 0.
        foreach (SimpleJSON.JSONNode itemNode in documentoNode["listaItem"]["items"].AsArray)
        {
            Item item = new Item
            {
                Id = itemNode["id"].AsInt,
                IdTipoItem = itemNode["idTipoItem"].AsInt,
                Codigo = itemNode["codigo"].AsInt,
                CodigoInterno = itemNode["codigoInterno"],
                Descripcion = itemNode["descripcion"],
                Cantidad = itemNode["cantidad"].AsInt,
                PrecioUnitario = decimal.TryParse(itemNode["precioUnitario"], NumberStyles.Float, CultureInfo.InvariantCulture, out decimal precioUnitario) ? precioUnitario : 0,
                DescuentoUnitario = decimal.TryParse(itemNode["descuentoUnitario"], NumberStyles.Float, CultureInfo.InvariantCulture, out decimal descuentoUnitario) ? descuentoUnitario : 0,
                ValorTotal = decimal.TryParse(itemNode["valorTotal"], NumberStyles.Float, CultureInfo.InvariantCulture, out decimal valorTotal) ? valorTotal : 0,
                DescuentoTotal = decimal.TryParse(itemNode["descuentoTotal"], NumberStyles.Float, CultureInfo.InvariantCulture, out decimal descuentoTotal) ? descuentoTotal : 0,
                Estado = itemNode["estado"].AsBool,
                IdUbicacionStock = itemNode["idUbicacionStock"].AsInt,
                DescuentoPorcentaje = itemNode["descuentoPorcentaje"].AsFloat,
            };

            documento.ListaItem.Items.Add(item);
        }
        return documento;
    }
    /// <summary>
    /// Public entry points only start a coroutine and return at once; callers learn the outcome
    /// from the raised events and DataManager, not from a return value. The coroutine runs on this
    /// MonoBehaviour, so it stops if the GameObject is deactivated or destroyed before the reply
    /// arrives.
    /// </summary>
    public void ObtenerDocumentosConListaItems(int idSucursalViewModel)
    {
        StartCoroutine(ObtenerDocumentosConListaItemsAPI(idSucursalViewModel));
    }
    /// <summary>
    /// Same flow as the weekly load but against GET_DOCUMENTOS. It writes into the same
    /// DataManager.Instance.documentos list and raises the same DocumentosRecibidos event, and the
    /// event carries no argument saying which request filled the list.
    /// </summary>
    private IEnumerator ObtenerDocumentosConListaItemsAPI(int idSucursalViewModel)
    {
        string uri = DEFAULT_API + GET_DOCUMENTOS;
        IdSucursalViewModel model = new IdSucursalViewModel { IdSucursal = idSucursalViewModel };

        UnityWebRequest documentoRequest = CreateRequestData(uri, RequestType.POST, model);
        yield return documentoRequest.SendWebRequest();
        string jsonResponse = documentoRequest.downloadHandler.text;

        try
        {
            var data = (SimpleJSON.JSONObject)SimpleJSON.JSON.Parse(jsonResponse);

            if (!data["success"].AsBool)
            {
                Modal.Raise(data["error"]);
            }
            else
            {
                // Cleared first; a conversion failure partway leaves only the documents read
                // before it, with no DocumentosRecibidos.
                DataManager.Instance.documentos.Clear();

                foreach (SimpleJSON.JSONNode documentoNode in data["objetoGenerico"].AsArray)
                {
                    Documento documento = ConvertirJSONADocumento(documentoNode);
                    DataManager.Instance.documentos.Add(documento);
                }
                DocumentosRecibidos.Raise();

            }
        }
        catch (Exception ex)
        {
            // Manejo de errores generado en el backend
            Modal.Raise("ObtenerDocumentosConListaItemsAPI: " + ex.Message);
        }
        finally
        {
            // The finally runs on success, on a success=false reply and after the catch. In this
            // coroutine the loading screen is released and the request disposed only here.
            OffCargaScreen.Raise();
            documentoRequest.Dispose();
        }
    }
    #endregion
    #region Alta-Modificacion de Documentos

    public void CrearOModificarDocumento(AltaOModificacionDocumentoViewModel documento)
    {
        StartCoroutine(CrearOModificarDocumentoAPI(documento));
    }
    /// <summary>
    /// Posts the view model to ALTA_DOCUMENTO. The document in the reply, not the model that was
    /// sent, becomes both documentoConsultado and documentoParaImpresion, so later views and
    /// printing use the values the server returned.
    /// </summary>
    private IEnumerator CrearOModificarDocumentoAPI(AltaOModificacionDocumentoViewModel documento)
    {
        string uri = DEFAULT_API + ALTA_DOCUMENTO;

        UnityWebRequest documentoRequest = CreateRequestData(uri, RequestType.POST, documento);
        yield return documentoRequest.SendWebRequest();

        string jsonResponse = documentoRequest.downloadHandler.text;

        try
        {
            var data = (SimpleJSON.JSONObject)SimpleJSON.JSON.Parse(jsonResponse);

            if (!data["success"].AsBool)
            {
                Modal.Raise(data["error"]);
            }
            else
            {
                // Here objetoGenerico is a single document object rather than an array, so it goes
                // straight to the converter.
                Documento documentoCreado = ConvertirJSONADocumento(data["objetoGenerico"]);

                DataManager.Instance.documentoConsultado = documentoCreado;
                DataManager.Instance.documentoParaImpresion = documentoCreado;

                // This generic success message is raised before the switch. For an annulment
                // voucher, two Modal messages therefore follow one another.
                Modal.Raise("Documento registrado con éxito");
                // The event is chosen from the returned IdTipoDocumento. For example, a reply
                // whose idTipoDocumento equals (int)TipoDTE.RESERVA raises only
                // ReservaDeStockRecibida. Any value without a case falls to
                // DocumentoModificacionOAltaExitoso.
                switch (documentoCreado.IdTipoDocumento)
                {
                    case (int)TipoDTE.COTIZACION:
                        CotizacionRecibida.Raise();
                        break;
                    case (int)TipoDTE.RESERVA:
                        ReservaDeStockRecibida.Raise();
                        break;
                    case (int)TipoDTE.VOUCHER_ANULACION:
                        VoucherAnulado.Raise();
                        Modal.Raise("Voucher anulado exitosamente");
                        break;
                    default:
                        DocumentoModificacionOAltaExitoso.Raise();
                        break;
                }

            }
        }
        catch (Exception ex)
        {
            // Manejo de errores generado en el backend
            OffCargaScreen.Raise();
            Modal.Raise("Error en CrearOModificarDocumentoAPI: " + ex.Message);
        }
        finally
        {
            OffCargaScreen.Raise();
            documentoRequest.Dispose();
        }
    }
    public void CrearOModificarFacturaCompra(FacturaCompraViewModel facturaCompra)
    {
        StartCoroutine(CrearOModificarFacturaCompraAPI(facturaCompra));
    }
    /// <summary>
    /// Follows the document-creation flow against CARGARFACTURACOMPRA, with two differences. The
    /// success text is the server's mensaje field, and FacturaCompraAltaExitosa is raised whatever
    /// the returned document type.
    /// </summary>
    private IEnumerator CrearOModificarFacturaCompraAPI(FacturaCompraViewModel facturaCompra)
    {
        string uri = DEFAULT_API + CARGARFACTURACOMPRA;

        UnityWebRequest facturaRequest = CreateRequestData(uri, RequestType.POST, facturaCompra);
        yield return facturaRequest.SendWebRequest();

        string jsonResponse = facturaRequest.downloadHandler.text;

        try
        {
            var data = (SimpleJSON.JSONObject)SimpleJSON.JSON.Parse(jsonResponse);

            if (!data["success"].AsBool)
            {
                Modal.Raise(data["error"]);
            }
            else
            {
                // The returned invoice replaces the consulted and printable document, the same two
                // fields the other create and fetch calls set.
                Documento facturaCreada = ConvertirJSONADocumento(data["objetoGenerico"]);

                DataManager.Instance.documentoConsultado = facturaCreada;
                DataManager.Instance.documentoParaImpresion = facturaCreada;

                Modal.Raise(data["mensaje"]);
                FacturaCompraAltaExitosa.Raise();
            }
        }
        catch (Exception ex)
        {
            // Manejo de errores generado en el backend
            Modal.Raise("Error en CrearOModificarFacturaCompraAPI: " + ex.Message);
            OffCargaScreen.Raise();
        }
        finally
        {
            OffCargaScreen.Raise();
            facturaRequest.Dispose();
        }
    }
    public void AumentarStockPorDocumento(int idDocumento)
    {
        StartCoroutine(AumentarStockPorDocumentoAPI(idDocumento));
    }
    /// <summary>
    /// Sends only the document id to CARGARSTOCKFACTURASCOMPRA. No DataManager data is touched:
    /// only the server's mensaje is shown and StockDocumentoActualizadoConExito is raised.
    /// </summary>
    private IEnumerator AumentarStockPorDocumentoAPI(int idDocumento)
    {
        string uri = DEFAULT_API + CARGARSTOCKFACTURASCOMPRA;

        IdDocumentoViewModel model = new IdDocumentoViewModel { IdDocumento = idDocumento };

        UnityWebRequest stockRequest = CreateRequestData(uri, RequestType.POST, model);
        yield return stockRequest.SendWebRequest();

        string jsonResponse = stockRequest.downloadHandler.text;

        try
        {
            var data = (SimpleJSON.JSONObject)SimpleJSON.JSON.Parse(jsonResponse);

            if (!data["success"].AsBool)
            {
                Modal.Raise(data["error"]);
            }
            else
            {
                Modal.Raise(data["mensaje"]);
                StockDocumentoActualizadoConExito.Raise();
            }
        }
        catch (Exception ex)
        {
            // Manejo de errores generado en el backend
            Modal.Raise("Error en AumentarStockPorDocumentoAPI: " + ex.Message);
            OffCargaScreen.Raise();
        }
        finally
        {
            OffCargaScreen.Raise();
            stockRequest.Dispose();
        }
    }

    #endregion

    #region Facturas de compra
    public void ObtenerDocumentosConListaItemsTipo7(int idSucursal)
    {
        StartCoroutine(ObtenerDocumentosConListaItemsTipo7API(idSucursal));
    }
    /// <summary>
    /// Loads purchase invoices from TRAER_FACTURAS7 into factrurasIngresadas. The Tipo8 load and
    /// ObtenerFacturasPorProductoYSucursalAPI clear and refill this same list. Their three events
    /// therefore all point listeners at one shared list, whose content depends on which reply was
    /// handled last.
    /// </summary>
    private IEnumerator ObtenerDocumentosConListaItemsTipo7API(int idSucursal)
    {
        string uri = DEFAULT_API + TRAER_FACTURAS7;
        IdSucursalViewModel model = new IdSucursalViewModel { IdSucursal = idSucursal };

        UnityWebRequest documentoRequest = CreateRequestData(uri, RequestType.POST, model);
        yield return documentoRequest.SendWebRequest();
        string jsonResponse = documentoRequest.downloadHandler.text;

        try
        {
            var data = (SimpleJSON.JSONObject)SimpleJSON.JSON.Parse(jsonResponse);

            if (!data["success"].AsBool)
            {
                Modal.Raise(data["error"]);
            }
            else
            {
                // Cleared before conversion, so a throw while converting leaves a partial list and
                // DocumentosFactura7Recibidos is not raised.
                DataManager.Instance.factrurasIngresadas.Clear();
                foreach (SimpleJSON.JSONNode documentoNode in data["objetoGenerico"].AsArray)
                {
                    Documento documento = ConvertirJSONADocumento(documentoNode);
                    DataManager.Instance.factrurasIngresadas.Add(documento);
                }
                DocumentosFactura7Recibidos.Raise();
            }
        }
        catch (Exception ex)
        {
            // Manejo de errores generado en el backend
            Modal.Raise("Error en ObtenerDocumentosConListaItemsTipo7API: " + ex.Message);
            OffCargaScreen.Raise();
        }
        finally
        {
            OffCargaScreen.Raise();
            documentoRequest.Dispose();
        }
    }

    public void ObtenerDocumentosConListaItemsTipo8(int idSucursal)
    {
        StartCoroutine(ObtenerDocumentosConListaItemsTipo8API(idSucursal));
    }
    /// <summary>
    /// Differs from the Tipo7 load only in the TRAER_FACTURAS8 endpoint and the
    /// DocumentosFactura8Recibidos event; it overwrites the same shared list.
    /// </summary>
    private IEnumerator ObtenerDocumentosConListaItemsTipo8API(int idSucursal)
    {
        string uri = DEFAULT_API + TRAER_FACTURAS8;
        IdSucursalViewModel model = new IdSucursalViewModel { IdSucursal = idSucursal };

        UnityWebRequest documentoRequest = CreateRequestData(uri, RequestType.POST, model);
        yield return documentoRequest.SendWebRequest();
        string jsonResponse = documentoRequest.downloadHandler.text;

        try
        {
            var data = (SimpleJSON.JSONObject)SimpleJSON.JSON.Parse(jsonResponse);

            if (!data["success"].AsBool)
            {
                Modal.Raise(data["error"]);
            }
            else
            {
                DataManager.Instance.factrurasIngresadas.Clear();

                foreach (SimpleJSON.JSONNode documentoNode in data["objetoGenerico"].AsArray)
                {
                    Documento documento = ConvertirJSONADocumento(documentoNode);
                    DataManager.Instance.factrurasIngresadas.Add(documento);
                }
                DocumentosFactura8Recibidos.Raise();
            }
        }
        catch (Exception ex)
        {
            Modal.Raise("Error en ObtenerDocumentosConListaItemsTipo8API: " + ex.Message);
            OffCargaScreen.Raise();
        }
        finally
        {
            OffCargaScreen.Raise();
            documentoRequest.Dispose();
        }
    }
    #endregion

    #region Negocio
    public void ObtenerFacturasPorProductoYSucursal(int idSucursal, int idProducto)
    {
        StartCoroutine(ObtenerFacturasPorProductoYSucursalAPI(idSucursal, idProducto));
    }
    /// <summary>
    /// Posts branch and product ids together to TRAER_FACTURAS_NEGOCIO. The result replaces
    /// factrurasIngresadas, the list also used by both purchase-invoice loads.
    /// </summary>
    private IEnumerator ObtenerFacturasPorProductoYSucursalAPI(int idSucursal, int idProducto)
    {
        string uri = DEFAULT_API + TRAER_FACTURAS_NEGOCIO;
        IdProductoSucursalViewModel model = new IdProductoSucursalViewModel { IdSucursal = idSucursal, IdProducto = idProducto };

        UnityWebRequest facturaRequest = CreateRequestData(uri, RequestType.POST, model);
        yield return facturaRequest.SendWebRequest();

        string jsonResponse = facturaRequest.downloadHandler.text;

        try
        {
            var data = (SimpleJSON.JSONObject)SimpleJSON.JSON.Parse(jsonResponse);

            if (!data["success"].AsBool)
            {
                Modal.Raise(data["error"]);
            }
            else
            {
                DataManager.Instance.factrurasIngresadas.Clear();
                foreach (SimpleJSON.JSONNode documentoNode in data["objetoGenerico"].AsArray)
                {
                    Documento documento = ConvertirJSONADocumento(documentoNode);
                    DataManager.Instance.factrurasIngresadas.Add(documento);
                }
                FacturasPorProductoYSucursalRecibidas.Raise();
            }
        }
        catch (Exception ex)
        {
            Modal.Raise("Error en ObtenerFacturasPorProductoYSucursalAPI: " + ex.Message);
            OffCargaScreen.Raise();
        }
        finally
        {
            OffCargaScreen.Raise();
            facturaRequest.Dispose();
        }
    }
    #endregion
    #region Obtener Documento y modificar

    public void ObtenerDocumentoConListaItems(int idDocumento)
    {
        StartCoroutine(ObtenerDocumentoConListaItemsAPI(idDocumento));
    }
    /// <summary>
    /// Loads one document by id and stores it as both documentoConsultado and
    /// documentoParaImpresion. This is the pair the create calls also set, so each holds whichever
    /// of these calls completed last.
    /// </summary>
    private IEnumerator ObtenerDocumentoConListaItemsAPI(int idDocumento)
    {
        string uri = DEFAULT_API + OBTENER_DOCUMENTO;
        IdDocumentoViewModel model = new IdDocumentoViewModel { IdDocumento = idDocumento };

        UnityWebRequest documentoRequest = CreateRequestData(uri, RequestType.POST, model);
        yield return documentoRequest.SendWebRequest();
        string jsonResponse = documentoRequest.downloadHandler.text;

        try
        {
            var data = (SimpleJSON.JSONObject)SimpleJSON.JSON.Parse(jsonResponse);

            if (!data["success"].AsBool)
            {
                Modal.Raise(data["error"]);
            }
            else
            {
                // objetoGenerico is a single object here; a missing or unreadable fechaEmision or
                // listaItem date throws and lands in the catch with no DocumentoRecibido.
                Documento documento = ConvertirJSONADocumento(data["objetoGenerico"]);
                DataManager.Instance.documentoConsultado = documento;
                DataManager.Instance.documentoParaImpresion = documento;
                DocumentoRecibido.Raise();
            }
        }
        catch (Exception ex)
        {
            // Manejo de errores generado en el backend
            Modal.Raise("Error en ObtenerDocumentoConListaItemsAPI: " + ex.Message);
            OffCargaScreen.Raise();
        }
        finally
        {
            OffCargaScreen.Raise();
            documentoRequest.Dispose();
        }
    }

    public void AsignarDocumentoAOrden(int idOrdenTrabajo, int idDocumento)
    {
        StartCoroutine(AsignarDocumentoAOrdenAPI(idOrdenTrabajo, idDocumento));
    }
    /// <summary>
    /// Links a document to a work order on the server. The outcome is shown only through Modal, and
    /// no event is raised on success, so no listener is notified.
    /// </summary>
    private IEnumerator AsignarDocumentoAOrdenAPI(int idOrdenTrabajo, int idDocumento)
    {
        string uri = DEFAULT_API + ASIGNAR_DOCUMENTO_A_ORDEN;
        AsignarDocumentoAOrdenViewModel model = new AsignarDocumentoAOrdenViewModel
        {
            IdOrdenTrabajo = idOrdenTrabajo,
            IdDocumento = idDocumento
        };

        UnityWebRequest request = CreateRequestData(uri, RequestType.POST, model);
        yield return request.SendWebRequest();

        string jsonResponse = request.downloadHandler.text;

        try
        {
            var data = (SimpleJSON.JSONObject)SimpleJSON.JSON.Parse(jsonResponse);

            if (!data["success"].AsBool)
            {
                Modal.Raise(data["error"]);
            }
            else
            {
                Modal.Raise(data["mensaje"]);
            }
        }
        catch (Exception ex)
        {
            Modal.Raise("Error en AsignarDocumentoAOrdenAPI: " + ex.Message);
        }
        finally
        {
            OffCargaScreen.Raise();
            request.Dispose();
        }
    }

    #endregion

    #region Vendedores
    public void ObtenerItemsVendidos(DateTime fechaInicio, DateTime fechaFin, int idSucursal)
    {
        StartCoroutine(ObtenerItemsVendidosAPI(fechaInicio, fechaFin, idSucursal));
    }
    /// <summary>
    /// Fills DataManager.Instance.itemsVendidos for the given date range and branch. The finally
    /// only disposes the request. The loading screen is released at the end of the try and in the
    /// catch, which together cover every path.
    /// </summary>
    private IEnumerator ObtenerItemsVendidosAPI(DateTime fechaInicio, DateTime fechaFin, int idSucursal)
    {
        // The dates travel as DateTime values inside the model; their text form on the wire is
        // decided by CreateRequestData.
        ItemsVendidosRequestViewModel model = new ItemsVendidosRequestViewModel
        {
            FechaInicio = fechaInicio,
            FechaFin = fechaFin,
            IdSucursal = idSucursal
        };

        string uri = DEFAULT_API + GET_ITEMS_VENDIDOS;

        UnityWebRequest request = CreateRequestData(uri, RequestType.POST, model);
        yield return request.SendWebRequest();

        string jsonResponse = request.downloadHandler.text;
        try
        {
            var data = (SimpleJSON.JSONObject)SimpleJSON.JSON.Parse(jsonResponse);

            if (!data["success"].AsBool)
            {
                Modal.Raise(data["error"]);
            }
            else
            {
                // Emptied before the loop, so a throw from ConvertirJSONAItemVendido leaves only
                // earlier items and skips ItemsVendidosRecibidos.
                DataManager.Instance.itemsVendidos.Clear();

                foreach (SimpleJSON.JSONNode itemNode in data["objetoGenerico"].AsArray)
                {
                    ItemVendidoViewModel item = ConvertirJSONAItemVendido(itemNode);
                    DataManager.Instance.itemsVendidos.Add(item);
                }

                ItemsVendidosRecibidos.Raise();
            }
            OffCargaScreen.Raise();
        }
        catch (Exception ex)
        {
            // Manejo de errores generado en el backend
            OffCargaScreen.Raise();
            Modal.Raise("Error en ObtenerItemsVendidosAPI: " + ex.Message);
        }
        finally
        {
            request.Dispose();
        }
    }

    /// <summary>
    /// Maps one sold-item node. Codigo, Categoria and DescuentoTotal are nullable: a missing or
    /// JSON-null field gives null, while a present one goes through AsInt or TryParse, so text such
    /// as "abc" gives 0. For example, descuentoTotal "12.50" gives 12.50, an absent one gives null,
    /// and an absent valorTotal gives 0. Fecha uses DateTime.Parse, which throws on a missing or
    /// unreadable date.
    /// </summary>
    private ItemVendidoViewModel ConvertirJSONAItemVendido(SimpleJSON.JSONNode itemNode)
    {
        ItemVendidoViewModel item = new ItemVendidoViewModel
        {
            Codigo = (itemNode["codigo"] != null && itemNode["codigo"] != "") ? itemNode["codigo"].AsInt : null,
            CodigoInterno = itemNode["codigoInterno"],
            CodigoProveedor = itemNode["codigoProveedor"],
            Cantidad = itemNode["cantidad"].AsInt,
            DescuentoTotal = (itemNode["descuentoTotal"] != null && itemNode["descuentoTotal"] != "") ? (decimal.TryParse(itemNode["descuentoTotal"], NumberStyles.Float, CultureInfo.InvariantCulture, out decimal descuentoTotal) ? descuentoTotal : 0) : null,
            ValorTotal = decimal.TryParse(itemNode["valorTotal"], NumberStyles.Float, CultureInfo.InvariantCulture, out decimal valorTotal) ? valorTotal : 0,
            TipoItem = itemNode["tipoItem"].AsInt,
            Categoria = (itemNode["categoria"] != null && itemNode["categoria"] != "") ? itemNode["categoria"].AsInt : null,
            Fecha = DateTime.Parse(itemNode["fecha"]),
            IdDocumento = itemNode["idDocumento"].AsInt
        };

        return item;
    }
    #endregion
    #region Listas
    public void ObtenerListasPorSucursal(int idSucursal)
    {
        StartCoroutine(ObtenerListasPorSucursalAPI(idSucursal));
    }
    /// <summary>
    /// Builds ListaItem values straight from each node, reading the list-level fields as
    /// ConvertirJSONADocumento does for a document's nested listaItem. It then replaces
    /// DataManager.Instance.listas. Disposal follows the try/catch, whose catch takes every
    /// Exception.
    /// </summary>
    private IEnumerator ObtenerListasPorSucursalAPI(int idSucursal)
    {
        string uri = DEFAULT_API + LISTA_ITEMS_POR_SUCURSAL;
        ListaItemPorSucursalViewModel model = new ListaItemPorSucursalViewModel { IdSucursal = idSucursal };

        UnityWebRequest listaRequest = CreateRequestData(uri, RequestType.POST, model);
        yield return listaRequest.SendWebRequest();
        string jsonResponse = listaRequest.downloadHandler.text;
        try
        {
            var data = (SimpleJSON.JSONObject)SimpleJSON.JSON.Parse(jsonResponse);

            if (!data["success"].AsBool)
            {
                Modal.Raise(data["error"]);
            }
            else
            {
                // Cleared first; a throw from DateTime.Parse on some fechaModificacion leaves only
                // the lists built before it and ListasRecibidas is not raised.
                DataManager.Instance.listas.Clear();

                foreach (SimpleJSON.JSONNode listaNode in data["objetoGenerico"].AsArray)
                {
                    ListaItem listaItem = new ListaItem
                    {
                        IdListaItem = listaNode["idListaItem"].AsInt,
                        Comentario = listaNode["comentario"],
                        FechaModificacion = DateTime.Parse(listaNode["fechaModificacion"]),
                        IdSucursal = listaNode["idSucursal"].AsInt,
                        Estado = listaNode["estado"].AsBool,
                        Items = new List<Item>()
                    };

                    // Procesar cada ítem en la lista
                    foreach (SimpleJSON.JSONNode itemNode in listaNode["items"].AsArray)
                    {
                        // Item money fields here use the same invariant TryParse as
                        // ConvertirJSONADocumento, so both paths read the same text alike.
                        Item item = new Item
                        {
                            Id = itemNode["id"].AsInt,
                            IdTipoItem = itemNode["idTipoItem"].AsInt,
                            Codigo = itemNode["codigo"].AsInt,
                            CodigoInterno = itemNode["codigoInterno"],
                            Descripcion = itemNode["descripcion"],
                            Cantidad = itemNode["cantidad"].AsInt,
                            PrecioUnitario = decimal.TryParse(itemNode["precioUnitario"], NumberStyles.Float, CultureInfo.InvariantCulture, out decimal precioUnitario) ? precioUnitario : 0,
                            DescuentoUnitario = decimal.TryParse(itemNode["descuentoUnitario"], NumberStyles.Float, CultureInfo.InvariantCulture, out decimal descuentoUnitario) ? descuentoUnitario : 0,
                            ValorTotal = decimal.TryParse(itemNode["valorTotal"], NumberStyles.Float, CultureInfo.InvariantCulture, out decimal valorTotal) ? valorTotal : 0,
                            Estado = itemNode["estado"].AsBool,
                            DescuentoTotal = decimal.TryParse(itemNode["descuentoTotal"], NumberStyles.Float, CultureInfo.InvariantCulture, out decimal descuentoTotal) ? descuentoTotal : 0,
                            IdUbicacionStock = itemNode["idUbicacionStock"].AsInt,
                        };

                        // Items are added to their own list before that list joins
                        // DataManager.Instance.listas, so each stored list is already complete.
                        listaItem.Items.Add(item);
                    }

                    // Añadir identificador de la lista a la colección
                    DataManager.Instance.listas.Add(listaItem);
                }

                // Raised once, after every list in the reply has been built and stored.
                ListasRecibidas.Raise();
            }
            OffCargaScreen.Raise();

        }
        catch (Exception ex)
        {
            OffCargaScreen.Raise();
            Modal.Raise(" Error : " + ex.Message);
        }
        listaRequest.Dispose();
    }

    #region Modificar Lista
    public void CrearOModificarListaItem(ListaItem listaItem)
    {
        StartCoroutine(CrearOModificarListaItemAPI(listaItem));
    }
    /// <summary>
    /// The ListaItem itself is sent as the request body. On success it takes back the stored id, so a
    /// new list updated later is the same list; the local lists are not refreshed here.
    /// </summary>
    private IEnumerator CrearOModificarListaItemAPI(ListaItem listaItem)
    {
        string uri = DEFAULT_API + CREAR_MODIFICAR_LISTA_ITEM;

        UnityWebRequest listaRequest = CreateRequestData(uri, RequestType.POST, listaItem);
        yield return listaRequest.SendWebRequest();

        string jsonResponse = listaRequest.downloadHandler.text;
        try
        {
            var data = (SimpleJSON.JSONObject)SimpleJSON.JSON.Parse(jsonResponse);

            if (!data["success"].AsBool)
            {
                Modal.Raise(data["error"]);
            }
            else
            {
                Modal.Raise("Lista Actualizada de manera exitosa.");
                // If the reply carries no idListaItem, AsInt yields 0, and listaItem.IdListaItem
                // becomes 0.
                listaItem.IdListaItem = data["objetoGenerico"]["idListaItem"].AsInt;
                ListaItemModificacionOAltaExitoso.Raise();
            }
            OffCargaScreen.Raise();

        }
        catch (Exception ex)
        {
            OffCargaScreen.Raise();
            Modal.Raise(" Error : " + ex.Message);
        }
        listaRequest.Dispose();
    }
    #endregion
    #region Consulta lista
    /// <summary>
    /// Starts the coroutine that loads a single list by its idListaItem; like the other entry
    /// points, it returns before any reply arrives.
    /// </summary>
    public void ObtenerListaPorId(int idListaItem)
    {
        StartCoroutine(ObtenerListaPorIdAPI(idListaItem));
    }

    #endregion
    #endregion
}
