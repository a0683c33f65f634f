/*
 * Sends business-record ("negocio") and stock requests to the backend and passes the results to
 * the rest of the app. Each public method starts a coroutine on this MonoBehaviour. The coroutine
 * builds a request with CreateRequestData against DEFAULT_API plus an endpoint constant and waits
 * for it to finish. It then reads a SimpleJSON envelope with success, mensaje, error and
 * objetoGenerico fields. Query results are mapped into Negocio, Stock or UbicacionStock objects
 * and stored on DataManager.Instance before a "received" event is raised, so listeners must read
 * that shared state rather than expect a return value. Outcomes are reported through Modal, and
 * OffCargaScreen hides the loading screen.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ookii.Dialogs;
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

public partial class ApiController : MonoBehaviour
{
    /// <summary>
    /// Fire-and-forget entry point: the caller gets nothing back, and the outcome only shows up
    /// through Modal and OrigenModificacionOAltaExitoso once the coroutine finishes.
    /// </summary>
    public void AltaOModificarOrigen(AltaOModificacionOrigenViewModel model)
    {
        StartCoroutine(AltaOModificacionOrigenAPI(model));
    }

    /// <summary>
    /// Public so other coroutines can yield on it directly and resume only after the response has
    /// been handled.
    /// </summary>
    public IEnumerator AltaOModificacionOrigenAPI(AltaOModificacionOrigenViewModel model)
    {
        string uri = DEFAULT_API + ALTA_ORIGEN;

        UnityWebRequest origenRequest = CreateRequestData(uri, RequestType.POST, model);
        // The request result is not checked, so a transport error still falls through to parsing
        // whatever text the download handler holds.
        yield return origenRequest.SendWebRequest();

        string jsonResponse = origenRequest.downloadHandler.text;

        // Procesar la respuesta JSON manualmente
        try
        {
            // A body that does not parse to a JSON object ends in the catch branch: an array fails
            // the cast, and a null parse fails on indexing.
            var data = (JSONObject)JSON.Parse(jsonResponse);

            // Si la respuesta es exitosa
            if (data["success"].AsBool)
            {
                Modal.Raise(data["mensaje"]);
                // The success event is raised after the modal is queued, so listeners react to an
                // already reported outcome.
                OrigenModificacionOAltaExitoso.Raise();
            }
            else
            {
                Modal.Raise(data["error"]);
            }

            // The loading screen is hidden on both the success and failure branches, and again in
            // the catch, so it is not left on after any parsed response.
            OffCargaScreen.Raise();
        }
        catch (Exception ex)
        {
            OffCargaScreen.Raise();
            // ToString includes the stack trace, so this modal can show much longer text than the
            // handlers that use ex.Message.
            Modal.Raise("AltaOModificacionOrigenAPI " + ex?.ToString());
        }

        // Releases the request's native buffers; it runs after the catch because the catch does
        // not rethrow.
        origenRequest.Dispose();
    }

    public void CargarNegocioFactura(List<NegocioFacturaCargaViewModel> modelos)
    {
        StartCoroutine(CargarNegocioFacturaAPI(modelos));
    }

    /// <summary>
    /// The whole list is posted as one body and answered by a single envelope, so a failure is
    /// reported for the batch as a whole. Only a modal is shown; no event is raised for listeners.
    /// </summary>
    private IEnumerator CargarNegocioFacturaAPI(List<NegocioFacturaCargaViewModel> modelos)
    {
        string uri = DEFAULT_API + POST_CARGA_NEGOCIO_FACTURA;

        UnityWebRequest request = CreateRequestData(uri, RequestType.POST, modelos);
        yield return request.SendWebRequest();

        string jsonResponse = request.downloadHandler.text;

        try
        {
            var data = (JSONObject)JSON.Parse(jsonResponse);

            if (data["success"].AsBool)
            {
                Modal.Raise(data["mensaje"]);
            }
            else
            {
                Modal.Raise(data["error"]);
            }

            OffCargaScreen.Raise();
        }
        catch (Exception ex)
        {
            OffCargaScreen.Raise();
            Modal.Raise("CargarNegocioFacturaAPI: " + ex.Message);
        }

        request.Dispose();
    }

    public void AltaNegocio(AltaNegocioViewModel model)
    {
        StartCoroutine(AltaNegocioAPI(model));
    }

    /// <summary>
    /// Same envelope handling as the origin upsert, but on success it raises
    /// NegocioModificacionOAltaExitoso.
    /// </summary>
    public IEnumerator AltaNegocioAPI(AltaNegocioViewModel model)
    {
        string uri = DEFAULT_API + ALTA_NEGOCIO;

        UnityWebRequest negocioRequest = CreateRequestData(uri, RequestType.POST, model);
        yield return negocioRequest.SendWebRequest();

        string jsonResponse = negocioRequest.downloadHandler.text;

        // Procesar la respuesta JSON manualmente
        try
        {
            var data = (JSONObject)JSON.Parse(jsonResponse);

            // Si la respuesta es exitosa
            if (data["success"].AsBool)
            {
                Modal.Raise(data["mensaje"]);
                NegocioModificacionOAltaExitoso.Raise();
            }
            else
            {
                Modal.Raise(data["error"]);
            }

            OffCargaScreen.Raise();
        }
        catch (Exception ex)
        {
            OffCargaScreen.Raise();
            Modal.Raise("AltaNegocioAPI " + ex?.ToString());
        }

        negocioRequest.Dispose();
    }

    public void ObtenerUltimoNegocio(int idProducto, int idSucursal)
    {
        StartCoroutine(ObtenerUltimoNegocioAPI(idProducto, idSucursal));
    }

    /// <summary>
    /// Looks up one record for a product and branch pair and stores it in
    /// DataManager.Instance.NegocioConsultado, then signals UltimoNegocioRecibido.
    /// </summary>
    public IEnumerator ObtenerUltimoNegocioAPI(int idProducto, int idSucursal)
    {
        string uri = DEFAULT_API + OBTENER_ULTIMO_NEGOCIO;

        // Crear el objeto con los datos para el POST
        var model = new IdProductoSucursalViewModel
        {
            IdProducto = idProducto,
            IdSucursal = idSucursal
        };

        // Crear la solicitud Web
        UnityWebRequest negocioRequest = CreateRequestData(uri, RequestType.POST, model);
        yield return negocioRequest.SendWebRequest();

        string jsonResponse = negocioRequest.downloadHandler.text;

        try
        {
            var data = (JSONObject)JSON.Parse(jsonResponse);

            if (data["success"].AsBool)
            {
                // In SimpleJSON a missing or JSON-null key compares equal to null, so an empty
                // lookup takes the else branch, and NegocioConsultado keeps whatever value it held
                // before.
                if (data["objetoGenerico"] != null)
                {
                    var negocioNode = data["objetoGenerico"];

                    // Every optional field is null-guarded. Missing amounts become 0m, missing
                    // percentages stay null, a missing date becomes DateTime.MinValue and a
                    // missing flag becomes false. For example, {"id":5,"flete":12.5} yields Id 5,
                    // Flete 12.5, FletePorcentaje null, LeyRep 0 and FechaRegistro MinValue.
                    Negocio negocio = new Negocio
                    {
                        Id = negocioNode["id"].AsInt,
                        IdProducto = negocioNode["idProducto"].AsInt,
                        IdSucursal = negocioNode["idSucursal"].AsInt,
                        Flete = negocioNode["flete"] != null ? negocioNode["flete"].AsDecimal : 0m,
                        FletePorcentaje = negocioNode["fletePorcentaje"] != null ? negocioNode["fletePorcentaje"].AsFloat : (float?)null,
                        LeyRep = negocioNode["leyRep"] != null ? negocioNode["leyRep"].AsDecimal : 0m,
                        LeyRepPorcentaje = negocioNode["leyRepPorcentaje"] != null ? negocioNode["leyRepPorcentaje"].AsFloat : (float?)null,
                        CreditoPorcentaje = negocioNode["creditoPorcentaje"] != null ? negocioNode["creditoPorcentaje"].AsFloat : (float?)null,
                        VariacionPorcentaje = negocioNode["variacionPorcentaje"] != null ? negocioNode["variacionPorcentaje"].AsFloat : (float?)null,
                        OtrosCostos = negocioNode["otrosCostos"] != null ? negocioNode["otrosCostos"].AsDecimal : 0m,
                        CostoFacturaNeto = negocioNode["costoFacturaNeto"] != null ? negocioNode["costoFacturaNeto"].AsDecimal : 0m,
                        CostoTotal = negocioNode["costoTotal"] != null ? negocioNode["costoTotal"].AsDecimal : 0m,
                        Margen = negocioNode["margen"] != null ? negocioNode["margen"].AsFloat : (float?)null,
                        Neto = negocioNode["neto"] != null ? negocioNode["neto"].AsDecimal : 0m,
                        Iva = negocioNode["iva"] != null ? negocioNode["iva"].AsDecimal : 0m,
                        PrecioFinal = negocioNode["precioFinal"] != null ? negocioNode["precioFinal"].AsDecimal : 0m,
                        FechaRegistro = negocioNode["fechaRegistro"] != null ? DateTime.Parse(negocioNode["fechaRegistro"]) : DateTime.MinValue,
                        PermiteDescuentos = negocioNode["permiteDescuentos"] != null && negocioNode["permiteDescuentos"].AsBool
                    };

                    // Assigned before the event is raised, so handlers of UltimoNegocioRecibido
                    // read the new record.
                    DataManager.Instance.NegocioConsultado = negocio;

                    UltimoNegocioRecibido.Raise();
                }
                else
                {
                    // The "not found" and error cases go to RespuestaConsultaNegocio instead of
                    // Modal, so the screen listening to that event decides how to show them.
                    RespuestaConsultaNegocio.Raise("No se encontraron registros para el producto y la sucursal especificada.");
                }
            }
            else
            {
                RespuestaConsultaNegocio.Raise(data["error"]);
            }

            OffCargaScreen.Raise();
        }
        catch (Exception ex)
        {
            OffCargaScreen.Raise();
            Modal.Raise("ObtenerUltimoNegocioAPI: " + ex.Message);
        }

        negocioRequest.Dispose();
    }

    public void ObtenerHistorialNegocio(int idProducto, int idSucursal)
    {
        StartCoroutine(ObtenerHistorialNegocioAPI(idProducto, idSucursal));
    }

    /// <summary>
    /// Fills DataManager.Instance.historialNegocios with every record the server returns for the
    /// product and branch, then raises HistorialNegocioRecibido.
    /// </summary>
    public IEnumerator ObtenerHistorialNegocioAPI(int idProducto, int idSucursal)
    {
        string uri = DEFAULT_API + OBTENER_HISTORIAL_NEGOCIO;

        // Crear el objeto con los datos para el POST
        var model = new IdProductoSucursalViewModel
        {
            IdProducto = idProducto,
            IdSucursal = idSucursal
        };

        UnityWebRequest negocioRequest = CreateRequestData(uri, RequestType.POST, model);
        yield return negocioRequest.SendWebRequest();

        string jsonResponse = negocioRequest.downloadHandler.text;

        try
        {
            var data = (JSONObject)JSON.Parse(jsonResponse);

            if (data["success"].AsBool)
            {
                // Cleared only on success, so a failed response leaves the previous history in
                // place.
                DataManager.Instance.historialNegocios.Clear();
                // Only the Value of each enumerated pair is used; an empty array leaves the list
                // empty and still raises the event.
                foreach (KeyValuePair<string, JSONNode> keyValuePair in data["objetoGenerico"].AsArray)
                {
                    var negocioNode = keyValuePair.Value;

                    // Unlike the other mappings, the amount fields and fechaRegistro are read
                    // without null guards, and VariacionPorcentaje is not set here. If a date
                    // fails to parse, the exception leaves only the entries added before it in the
                    // list, and HistorialNegocioRecibido is not raised.
                    Negocio negocio = new Negocio
                    {
                        Id = negocioNode["id"].AsInt,
                        IdProducto = negocioNode["idProducto"].AsInt,
                        IdSucursal = negocioNode["idSucursal"].AsInt,
                        Flete = negocioNode["flete"].AsDecimal,
                        FletePorcentaje = negocioNode["fletePorcentaje"] != null ? negocioNode["fletePorcentaje"].AsFloat : (float?)null,
                        LeyRep = negocioNode["leyRep"].AsDecimal,
                        LeyRepPorcentaje = negocioNode["leyRepPorcentaje"] != null ? negocioNode["leyRepPorcentaje"].AsFloat : (float?)null,
                        CreditoPorcentaje = negocioNode["creditoPorcentaje"] != null ? negocioNode["creditoPorcentaje"].AsFloat : (float?)null,
                        OtrosCostos = negocioNode["otrosCostos"].AsDecimal,
                        CostoFacturaNeto = negocioNode["costoFacturaNeto"].AsDecimal,
                        CostoTotal = negocioNode["costoTotal"].AsDecimal,
                        Margen = negocioNode["margen"] != null ? negocioNode["margen"].AsFloat : (float?)null,
                        Neto = negocioNode["neto"].AsDecimal,
                        Iva = negocioNode["iva"].AsDecimal,
                        PrecioFinal = negocioNode["precioFinal"].AsDecimal,
                        FechaRegistro = DateTime.Parse(negocioNode["fechaRegistro"]),
                        PermiteDescuentos = negocioNode["permiteDescuentos"].AsBool
                    };
                    DataManager.Instance.historialNegocios.Add(negocio);
                }

                HistorialNegocioRecibido.Raise();
            }
            else
            {
                Modal.Raise(data["error"]);
            }

            OffCargaScreen.Raise();
        }
        catch (Exception ex)
        {
            OffCargaScreen.Raise();
            Modal.Raise("Error: " + ex.Message);
        }

        negocioRequest.Dispose();
    }

    public void DescargarPlantillaNegocios()
    {
        StartCoroutine(DescargarPlantillaNegociosAPI());
    }

    /// <summary>
    /// Downloads the bulk-load spreadsheet for the current branch and writes the raw response bytes
    /// to a file the user picks.
    /// </summary>
    private IEnumerator DescargarPlantillaNegociosAPI()
    {
        string uri = DEFAULT_API + GET_PLANILLA_NEGOCIOS;
        // Requires DataManager.Instance.sucursalActual to be set before the call, since its id is
        // read before any request is sent.
        var idSucursalViewModel = new IdSucursalViewModel()
        {
            IdSucursal = DataManager.Instance.sucursalActual.id
        };

        UnityWebRequest request = CreateRequestData(uri, RequestType.POST, idSucursalViewModel);
        yield return request.SendWebRequest();

        try
        {
            // This is the only handler here that checks the transport result; the body is not
            // parsed as JSON but saved as-is.
            if (request.result == UnityWebRequest.Result.Success)
            {
                // 🔹 Abrir diálogo de guardado con SFB
                var path = "";
                // Opens a native save dialog; a cancelled dialog yields an empty path, which
                // triggers the fallback below.
                path = SFB.StandaloneFileBrowser.SaveFilePanel("Seleccionar carpeta de descarga", "", "PlantillaCargaMasivaNegocios", "xlsx");

                // Si el usuario deja vacío el campo, guardar en la ruta persistente predeterminada
                string fullPath;
                // If the user picks a path whose folder exists, that path is used. An empty path,
                // or a folder that no longer exists, falls back to
                // PlantillaCargaMasivaNegocios.xlsx under Application.persistentDataPath.
                if (!string.IsNullOrEmpty(path) && Directory.Exists(Path.GetDirectoryName(path)))
                {
                    fullPath = path;
                }
                else
                {
                    fullPath = Path.Combine(Application.persistentDataPath, "PlantillaCargaMasivaNegocios.xlsx");
                    Debug.LogWarning($"Carpeta seleccionada no válida, usando ruta predeterminada: {fullPath}");
                    // In the fallback case two modals are raised in order: this notice, then the
                    // success or write-error message.
                    Modal.Raise($"Carpeta no válida. Archivo guardado en la ruta predeterminada.");                    
                }

                // A separate try lets a write failure, such as a locked file or a denied folder,
                // give its own message instead of the outer generic one.
                try
                {
                    File.WriteAllBytes(fullPath, request.downloadHandler.data);
                    Debug.Log($"Archivo guardado en: {fullPath}");
                    Modal.Raise($"Plantilla descargada exitosamente en: {fullPath}");
                }
                catch (Exception ex)
                {
                    Debug.LogError($"Error al guardar el archivo: {ex.Message}");
                    Modal.Raise($"Error al guardar el archivo: {ex.Message}");
                }
            }
            else
            {
                Modal.Raise($"Error al descargar la plantilla: {request.error}");
            }
        }
        catch (Exception ex)
        {
            Modal.Raise("DescargarPlantillaNegociosAPI: " + ex.Message);
        }
        finally
        {
            // Runs on every path, including success, so the loading screen is hidden and the
            // request disposed exactly once per download.
            OffCargaScreen.Raise();
            request.Dispose();
        }
    }

    public void CargaMasivaNegocios(List<NegocioCargaViewModel> negocios)
    {
        StartCoroutine(CargaMasivaNegociosAPI(negocios));
    }

    /// <summary>
    /// Posts the parsed bulk-load rows as one request and shows the server's mensaje or error; no
    /// event is raised for listeners.
    /// </summary>
    private IEnumerator CargaMasivaNegociosAPI(List<NegocioCargaViewModel> negocios)
    {
        string uri = DEFAULT_API + POST_CARGA_MASIVA_NEGOCIOS;

        UnityWebRequest request = CreateRequestData(uri, RequestType.POST, negocios);
        yield return request.SendWebRequest();

        string jsonResponse = request.downloadHandler.text;

        try
        {
            var data = (JSONObject)JSON.Parse(jsonResponse);

            if (data["success"].AsBool)
            {
                Modal.Raise(data["mensaje"]);
            }
            else
            {
                Modal.Raise(data["error"]);
            }

            OffCargaScreen.Raise();
        }
        catch (Exception ex)
        {
            OffCargaScreen.Raise();
            Modal.Raise(ex + " CargaMasivaNegociosAPI: " + ex?.ToString());
        }

        request.Dispose();
    }

    public void ObtenerUltimosNegocios(NegociosPorSucursalYProductosViewModel model)
    {
        StartCoroutine(ObtenerUltimosNegociosAPI(model));
    }

    /// <summary>
    /// Fetches the latest record for each product in the model and fills
    /// DataManager.Instance.negociosConsultados using the same null-guarded mapping as the single
    /// lookup.
    /// </summary>
    private IEnumerator ObtenerUltimosNegociosAPI(NegociosPorSucursalYProductosViewModel model)
    {
        string uri = DEFAULT_API + OBTENER_ULTIMOS_NEGOCIOS;

        UnityWebRequest request = CreateRequestData(uri, RequestType.POST, model);
        yield return request.SendWebRequest();

        string jsonResponse = request.downloadHandler.text;

        try
        {
            var data = (JSONObject)JSON.Parse(jsonResponse);

            if (data["success"].AsBool)
            {
                // Cleared only when success is true, so an error response keeps the previous
                // results.
                DataManager.Instance.negociosConsultados.Clear();
                foreach (KeyValuePair<string, JSONNode> keyValuePair in data["objetoGenerico"].AsArray)
                {
                    var negocioNode = keyValuePair.Value;

                    Negocio negocio = new Negocio
                    {
                        Id = negocioNode["id"].AsInt,
                        IdProducto = negocioNode["idProducto"].AsInt,
                        IdSucursal = negocioNode["idSucursal"].AsInt,
                        Flete = negocioNode["flete"] != null ? negocioNode["flete"].AsDecimal : 0m,
                        FletePorcentaje = negocioNode["fletePorcentaje"] != null ? negocioNode["fletePorcentaje"].AsFloat : (float?)null,
                        LeyRep = negocioNode["leyRep"] != null ? negocioNode["leyRep"].AsDecimal : 0m,
                        LeyRepPorcentaje = negocioNode["leyRepPorcentaje"] != null ? negocioNode["leyRepPorcentaje"].AsFloat : (float?)null,
                        CreditoPorcentaje = negocioNode["creditoPorcentaje"] != null ? negocioNode["creditoPorcentaje"].AsFloat : (float?)null,
                        VariacionPorcentaje = negocioNode["variacionPorcentaje"] != null ? negocioNode["variacionPorcentaje"].AsFloat : (float?)null,
                        OtrosCostos = negocioNode["otrosCostos"] != null ? negocioNode["otrosCostos"].AsDecimal : 0m,
                        CostoFacturaNeto = negocioNode["costoFacturaNeto"] != null ? negocioNode["costoFacturaNeto"].AsDecimal : 0m,
                        CostoTotal = negocioNode["costoTotal"] != null ? negocioNode["costoTotal"].AsDecimal : 0m,
                        Margen = negocioNode["margen"] != null ? negocioNode["margen"].AsFloat : (float?)null,
                        Neto = negocioNode["neto"] != null ? negocioNode["neto"].AsDecimal : 0m,
                        Iva = negocioNode["iva"] != null ? negocioNode["iva"].AsDecimal : 0m,
                        PrecioFinal = negocioNode["precioFinal"] != null ? negocioNode["precioFinal"].AsDecimal : 0m,
                        FechaRegistro = negocioNode["fechaRegistro"] != null ? DateTime.Parse(negocioNode["fechaRegistro"]) : DateTime.MinValue,
                        PermiteDescuentos = negocioNode["permiteDescuentos"] != null && negocioNode["permiteDescuentos"].AsBool
                    };

                    DataManager.Instance.negociosConsultados.Add(negocio);

                }

                // Raised after the whole array is mapped, so listeners see the complete list.
                NegociosConsultadosRecibido.Raise();
            }
            else
            {
                Modal.Raise(data["error"]);
            }

            OffCargaScreen.Raise();
        }
        catch (Exception ex)
        {
            OffCargaScreen.Raise();
            Modal.Raise("ObtenerUltimosNegociosAPI: " + ex.Message);
        }

        request.Dispose();
    }

    public void MoverStockMultiple(MoverStockMultipleViewModel model)
    {
        StartCoroutine(MoverStockMultipleAPI(model));
    }

    /// <summary>
    /// Sends a multi-item stock movement in one request and signals
    /// StockDocumentoModificacionOAltaExitoso on success.
    /// </summary>
    private IEnumerator MoverStockMultipleAPI(MoverStockMultipleViewModel model)
    {
        string uri = DEFAULT_API + MOVER_STOCK_MULTIPLE;

        UnityWebRequest request = CreateRequestData(uri, RequestType.POST, model);
        yield return request.SendWebRequest();

        string jsonResponse = request.downloadHandler.text;
       
        try
        {
            // The parsed node is not cast to JSONObject here, so any parsed node type reaches the
            // success check.
            var rootNode = JSON.Parse(jsonResponse);

            if (!rootNode["success"].AsBool)
            {
                OffCargaScreen.Raise();
                Modal.Raise(rootNode["error"]);
            }
            else
            {
                // The event fires before the modal, so listeners may refresh their data while the
                // message is shown.
                StockDocumentoModificacionOAltaExitoso.Raise();
                Modal.Raise(rootNode["mensaje"]);
            }

            OffCargaScreen.Raise();
        }
        catch (Exception ex)
        {
            Debug.Log("Error " + ex?.ToString());
            OffCargaScreen.Raise();
            Modal.Raise("Error " + ex.Message);
        }
        finally
        {
            // The request is disposed in finally, so it is released even if the catch itself
            // throws.
            request.Dispose();
        }
    }

    public void ModificarStock(StockViewModel model)
    {
        StartCoroutine(ModificarStockAPI(model));
    }

    /// <summary>
    /// Posts a single stock change and, on success, raises StockModificacionOAltaExitoso followed
    /// by the server message.
    /// </summary>
    private IEnumerator ModificarStockAPI(StockViewModel model)
    {
        string uri = DEFAULT_API + MODIFICAR_STOCK;

        UnityWebRequest stockRequest = CreateRequestData(uri, RequestType.POST, model);
        yield return stockRequest.SendWebRequest();

        string jsonResponse = stockRequest.downloadHandler.text;

        try
        {
            var rootNode = JSON.Parse(jsonResponse);

            if (!rootNode["success"].AsBool)
            {
                OffCargaScreen.Raise();
                Modal.Raise(rootNode["error"]);
            }
            else
            {
                StockModificacionOAltaExitoso.Raise();
                Modal.Raise(rootNode["mensaje"]);
            }

        }
        catch (Exception ex)
        {
            Debug.Log("Error " + ex?.ToString());
            OffCargaScreen.Raise();
            Modal.Raise("Error " + ex?.ToString());
        }

        stockRequest.Dispose();
    }

    public void TraerTodosLosUltimosStock()
    {
        StartCoroutine(TraerTodosLosUltimosStockAPI());
    }

    /// <summary>
    /// GET with no body; the response replaces DataManager.Instance.stockProductos with every
    /// latest stock entry.
    /// </summary>
    private IEnumerator TraerTodosLosUltimosStockAPI()
    {
        string uri = DEFAULT_API + TRAER_TODOS_LOS_ULTIMOS_STOCK;

        // Crear la solicitud web
        UnityWebRequest request = CreateRequestData(uri, RequestType.GET, null);

        yield return request.SendWebRequest();

        string jsonResponse = request.downloadHandler.text;

        // Procesar la respuesta JSON
        var rootNode = JSON.Parse(jsonResponse);

        // The list is cleared before the success flag is checked, so an error response leaves it
        // empty rather than holding the previous stock.
        DataManager.Instance.stockProductos.Clear();

        try
        {
            if (!rootNode["success"].AsBool)
            {
                OffCargaScreen.Raise();
                Modal.Raise(rootNode["error"]);

            }
            else
            {
                var stockArray = rootNode["objetoGenerico"].AsArray;
                foreach (KeyValuePair<string, JSONNode> keyValuePair in stockArray)
                {
                    // Each entry becomes a Stock with integer fields, and fechaModificacion is
                    // parsed with DateTime.Parse under the current culture. A date that cannot be
                    // parsed stops the loop, leaving a partial list and no
                    // ListaStockGlobalRecibida.
                    var stockNode = keyValuePair.Value;

                    // Mapear cada objeto Stock del array
                    Stock stock = new Stock
                    {
                        Id = stockNode["id"].AsInt,
                        IdUbicacionStock = stockNode["idUbicacionStock"].AsInt,
                        IdProducto = stockNode["idProducto"].AsInt,
                        IdSucursal = stockNode["idSucursal"].AsInt,
                        Cantidad = stockNode["cantidad"].AsInt,
                        StockCritico = stockNode["stockCritico"].AsInt,
                        FechaModificacion = DateTime.Parse(stockNode["fechaModificacion"])
                    };

                    // Agregar a la lista en el DataManager
                    DataManager.Instance.stockProductos.Add(stock);
                }

                // The loading screen is hidden before listeners run, so any screen they open is
                // not covered by it.
                OffCargaScreen.Raise();
                ListaStockGlobalRecibida.Raise();

                Debug.Log("Lista de últimos stock recibida con éxito.");
            }

        }
        catch (Exception ex)
        {
            OffCargaScreen.Raise();
            Modal.Raise("Error " + ex?.ToString());
        }

        request.Dispose();
    }

    public void ListarUbicaciones()
    {
        StartCoroutine(TraerTodasLasUbicacionesAPI());
    }
    /// <summary>
    /// Loads every stock location into DataManager.Instance.ubicaciones and raises
    /// ListaUbicacionesRecibida.
    /// </summary>
    private IEnumerator TraerTodasLasUbicacionesAPI()
    {
        string uri = DEFAULT_API + TRAER_UBICACIONES;

        // Crear la solicitud web
        UnityWebRequest ubicacionRequest = CreateRequestData(uri, RequestType.GET, null);

        yield return ubicacionRequest.SendWebRequest();

        string jsonResponse = ubicacionRequest.downloadHandler.text;

        // Procesar la respuesta JSON
        var rootNode = JSON.Parse(jsonResponse);

        // As with the stock list, this clear happens before the success check, so an error
        // response leaves no locations cached.
        DataManager.Instance.ubicaciones.Clear();

        try
        {
            if (!rootNode["success"].AsBool)
            {
                OffCargaScreen.Raise();
                Modal.Raise(rootNode["error"]);
            }
            else
            {
                var ubicacionesArray = rootNode["objetoGenerico"].AsArray;
                foreach (KeyValuePair<string, JSONNode> keyValuePair in ubicacionesArray)
                {
                    var ubicacionNode = keyValuePair.Value;

                    // Mapear cada objeto UbicacionStock
                    UbicacionStock ubicacion = new UbicacionStock
                    {
                        Id = ubicacionNode["id"].AsInt,
                        NombreUbicacion = ubicacionNode["nombreUbicacion"],
                        IdSucursal = ubicacionNode["idSucursal"].AsInt,
                        Estado = ubicacionNode["estado"].AsBool,
                    };

                    // Agregar a la lista en el DataManager
                    DataManager.Instance.ubicaciones.Add(ubicacion);
                }

                ListaUbicacionesRecibida.Raise();
            }
        }
        catch (Exception ex)
        {
            Debug.Log("Error " + ex?.ToString());
            OffCargaScreen.Raise();
            // The exception detail only goes to the log; the user always sees the same connection
            // message, whatever the actual cause.
            Modal.Raise("Problema de Conexion, verifique la red.");
        }
        finally
        {
            // CompletarTarea and the loading-screen call run on success, on error and after an
            // exception alike, so every run of this coroutine reports completion once.
            DataManager.Instance.CompletarTarea();
            OffCargaScreen.Raise();
        }

        ubicacionRequest.Dispose();
    }

    public void ObtenerUltimoStockPorProducto(int idProducto)
    {
        StartCoroutine(ObtenerUltimoStockPorProductoAPI(idProducto));
    }

    /// <summary>
    /// Posts only a product id and fills DataManager.Instance.stockConsultado with every Stock
    /// entry returned for it, which may be several.
    /// </summary>
    private IEnumerator ObtenerUltimoStockPorProductoAPI(int idProducto)
    {
        string uri = DEFAULT_API + OBTENER_ULTIMO_STOCK;

        // Crear un objeto de datos para enviar al servidor
        var dataToPost = new IdProductoViewModel
        {
            IdProducto = idProducto
        };

        // Crear la solicitud web
        UnityWebRequest stockRequest = CreateRequestData(uri, RequestType.POST, dataToPost);

        yield return stockRequest.SendWebRequest();

        string jsonResponse = stockRequest.downloadHandler.text;

        // Procesar la respuesta JSON
        var rootNode = JSON.Parse(jsonResponse);

        // Cleared before the success check, so an error response leaves the consulted stock empty.
        DataManager.Instance.stockConsultado.Clear();

        try
        {
            if (!rootNode["success"].AsBool)
            {
                OffCargaScreen.Raise();
                Modal.Raise(rootNode["error"]);
            }
            else
            {
                var stockArray = rootNode["objetoGenerico"].AsArray;
                foreach (KeyValuePair<string, JSONNode> keyValuePair in stockArray)
                {
                    var stockNode = keyValuePair.Value;

                    // Mapear cada objeto Stock del array
                    Stock stock = new Stock
                    {
                        Id = stockNode["id"].AsInt,
                        IdUbicacionStock = stockNode["idUbicacionStock"].AsInt,
                        IdProducto = stockNode["idProducto"].AsInt,
                        IdSucursal = stockNode["idSucursal"].AsInt,
                        Cantidad = stockNode["cantidad"].AsInt,
                        StockCritico = stockNode["stockCritico"].AsInt,
                        FechaModificacion = DateTime.Parse(stockNode["fechaModificacion"])
                    };

                    DataManager.Instance.stockConsultado.Add(stock);
                }

                // Raised only after every entry is added; it is skipped if any entry's date fails
                // to parse.
                StockPorProductoRecibido.Raise();
            }
        }
        catch (Exception ex)
        {
            Debug.Log("Error " + ex?.ToString());
            OffCargaScreen.Raise();
            Modal.Raise("Error " + ex?.ToString());
        }

        stockRequest.Dispose();
    }

    public void AltaOModificarUbicacionStock(UbicacionStockViewModel model)
    {
        StartCoroutine(AltaOModificarUbicacionStockAPI(model));
    }

    /// <summary>
    /// Creates or updates a stock location; the success event is raised before the server message
    /// is shown.
    /// </summary>
    private IEnumerator AltaOModificarUbicacionStockAPI(UbicacionStockViewModel model)
    {
        string uri = DEFAULT_API + ALTA_MODIFICAR_UBICACION_STOCK;

        UnityWebRequest ubicacionRequest = CreateRequestData(uri, RequestType.POST, model);
        yield return ubicacionRequest.SendWebRequest();

        string jsonResponse = ubicacionRequest.downloadHandler.text;

        try
        {
            var data = (JSONObject)JSON.Parse(jsonResponse);

            if (data["success"].AsBool)
            {
                UbicacionStockModificacionOAltaExitoso.Raise();
                Modal.Raise(data["mensaje"]);
            }
            else
            {
                Modal.Raise(data["error"]);
            }

            OffCargaScreen.Raise();
        }
        catch (Exception ex)
        {
            OffCargaScreen.Raise();
            Modal.Raise("Error " + ex?.ToString());
        }

        ubicacionRequest.Dispose();

    }

    /// <summary>
    /// Starts the coroutine that fetches the locations of the given branch; as with the other entry
    /// points, results arrive only through the events that coroutine raises.
    /// </summary>
    public void TraerUbicacionesPorSucursal(int idSucursal)
    {
        StartCoroutine(TraerUbicacionesPorSucursalAPI(idSucursal));
    }
}
