/*
 * Fetches work orders, operator services, vehicles and documents from the API, registers vehicles
 * and updates stock, each as a Unity coroutine, most started through a public method that calls
 * StartCoroutine. Each coroutine wraps its parameters in a small view model, sends it as a POST
 * built by CreateRequestData, waits for the reply, parses it with SimpleJSON and branches on the
 * boolean success field. On success, list results replace a shared collection on
 * DataManager.Instance and a matching event is raised so listeners can read it. On failure, Modal
 * shows a message. OffCargaScreen is raised at the end of every path before the request is
 * disposed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Parameter;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Networking;

public partial class ApiController : MonoBehaviour
{
    /// <summary>
    /// Posts the branch id to TRAER_OTS_DIA and, on success, replaces ordenesConsultadas with the
    /// parsed orders before raising OrdenesRecibidas. The two coroutines that follow run the same
    /// steps and differ only in endpoint and error text.
    /// </summary>
    private IEnumerator ObtenerOrdenesDiaActualAPI(int idSucursal)
    {
        string uri = DEFAULT_API + TRAER_OTS_DIA;

        var model = new IdSucursalViewModel
        {
            IdSucursal = idSucursal
        };

        UnityWebRequest ordenRequest = CreateRequestData(uri, RequestType.POST, model);
        // Suspends until the response arrives. The transport result isn't inspected, so only the
        // body's success field picks the branch below.
        yield return ordenRequest.SendWebRequest();

        string jsonResponse = ordenRequest.downloadHandler.text;

        try
        {
            // If the body isn't a JSON object, the cast yields null and indexing it throws into
            // the catch, which shows the exception message.
            JSONObject data = JSON.Parse(jsonResponse) as JSONObject;
            if (!data["success"].AsBool)
            {
                Modal.Raise(data["error"]);
                
            }
            else
            {
                // Cleared only on success, so a failed reply leaves the previous orders in place.
                // If ConvertirJSONAOrden throws partway through, the list keeps the orders added
                // so far and OrdenesRecibidas is not raised.
                DataManager.Instance.ordenesConsultadas.Clear();

                foreach (var ordenNode in data["objetoGenerico"].AsArray)
                {
                    OrdenDeTrabajo orden = ConvertirJSONAOrden(ordenNode);
                    DataManager.Instance.ordenesConsultadas.Add(orden);
                }
                OrdenesRecibidas.Raise();
            }
            OffCargaScreen.Raise();
        }
        catch (Exception ex)
        {
            OffCargaScreen.Raise();
            Modal.Raise("Error en ObtenerOrdenesDiaActualAPI: " + ex.Message);
        }

        // Runs after both the try and the catch, so the loading screen is dismissed whichever way
        // the reply was handled.
        OffCargaScreen.Raise();
        ordenRequest.Dispose();
    }

    /// <summary>
    /// Same flow as the daily query above, against TRAER_OTS_SEMANA. Results also land in
    /// ordenesConsultadas, so it overwrites what the other order queries stored.
    /// </summary>
    private IEnumerator ObtenerOrdenesSemanaActualAPI(int idSucursal)
    {
        string uri = DEFAULT_API + TRAER_OTS_SEMANA;

        var model = new IdSucursalViewModel
        {
            IdSucursal = idSucursal
        };

        UnityWebRequest ordenRequest = CreateRequestData(uri, RequestType.POST, model);
        yield return ordenRequest.SendWebRequest();

        string jsonResponse = ordenRequest.downloadHandler.text;

        try
        {
            JSONObject data = JSON.Parse(jsonResponse) as JSONObject;
            if (!data["success"].AsBool)
            {
                Modal.Raise(data["error"]);
            }
            else
            {
                DataManager.Instance.ordenesConsultadas.Clear();

                foreach (var ordenNode in data["objetoGenerico"].AsArray)
                {
                    OrdenDeTrabajo orden = ConvertirJSONAOrden(ordenNode);
                    DataManager.Instance.ordenesConsultadas.Add(orden);
                }
                OrdenesRecibidas.Raise();
            }
            OffCargaScreen.Raise();
        }
        catch (Exception ex)
        {
            OffCargaScreen.Raise();
            Modal.Raise("Error en ObtenerOrdenesSemanaActualAPI: " + ex.Message);
        }

        OffCargaScreen.Raise();
        ordenRequest.Dispose();
    }

    /// <summary>
    /// Same flow again against TRAER_OTS, sharing ordenesConsultadas and the OrdenesRecibidas event
    /// with the two queries above.
    /// </summary>
    private IEnumerator ObtenerTodasLasOrdenesAPI(int idSucursal)
    {
        string uri = DEFAULT_API + TRAER_OTS;

        var model = new IdSucursalViewModel
        {
            IdSucursal = idSucursal
        };

        UnityWebRequest ordenRequest = CreateRequestData(uri, RequestType.POST, model);
        yield return ordenRequest.SendWebRequest();

        string jsonResponse = ordenRequest.downloadHandler.text;

        try
        {
            JSONObject data = JSON.Parse(jsonResponse) as JSONObject;
            if (!data["success"].AsBool)
            {
                Modal.Raise(data["error"]);
            }
            else
            {
                DataManager.Instance.ordenesConsultadas.Clear();

                foreach (var ordenNode in data["objetoGenerico"].AsArray)
                {
                    OrdenDeTrabajo orden = ConvertirJSONAOrden(ordenNode);
                    DataManager.Instance.ordenesConsultadas.Add(orden);
                }
                OrdenesRecibidas.Raise();
            }
            OffCargaScreen.Raise();
        }
        catch (Exception ex)
        {
            OffCargaScreen.Raise();
            Modal.Raise("Error en ObtenerTodasLasOrdenesAPI: " + ex.Message);
        }

        OffCargaScreen.Raise();
        ordenRequest.Dispose();
    }

    //Metodo para transformar un jsonnode en una nueva OT
    private OrdenDeTrabajo ConvertirJSONAOrden(JSONNode ordenNode)
    {
        // Integer fields use SimpleJSON's AsInt, so an absent key reads as 0. FechaEntrada,
        // FechaModificacion and Carro.FechaModificacion go through DateTime.Parse with the current
        // culture and throw if missing or malformed, which aborts the whole batch in the caller.
        // FechaSalida, NumeroDocumento and IdEstadoNotificacionOT are the nullable cases: an
        // absent or JSON-null value becomes null rather than 0. Each order therefore needs a carro
        // object with a parseable date.
        OrdenDeTrabajo orden = new OrdenDeTrabajo
        {
            Id = ordenNode["id"].AsInt,
            IdCliente = ordenNode["idCliente"].AsInt,
            IdVehiculo = ordenNode["idVehiculo"].AsInt,
            IdEstadoOT = ordenNode["idEstadoOT"].AsInt,
            IdListaItem = ordenNode["idListaItem"].AsInt,
            IdSupervisor = ordenNode["idSupervisor"].AsInt,
            IdSucursal = ordenNode["idSucursal"].AsInt,
            Comentario = ordenNode["comentario"],
            ComentarioSalida = ordenNode["comentarioSalida"],
            FechaEntrada = DateTime.Parse(ordenNode["fechaEntrada"]),
            FechaSalida = ordenNode["fechaSalida"] != null ? DateTime.Parse(ordenNode["fechaSalida"]) : (DateTime?)null,
            FechaModificacion = DateTime.Parse(ordenNode["fechaModificacion"]),
            TiempoEstimado = ordenNode["tiempoEstimado"].AsInt,
            ValorServicios = (decimal)ordenNode["valorServicios"].AsDouble,
            NumeroOrden = ordenNode["numeroOrden"].AsInt,
            RutCliente = ordenNode["rutCliente"],
            IdTipoCliente = ordenNode["idTipoCliente"].AsInt,
            NumeroDocumento = ordenNode["numeroDocumento"] != null && !ordenNode["numeroDocumento"].IsNull ? ordenNode["numeroDocumento"].AsInt : (int?)null,
            Patente = ordenNode["patente"],
            Kilometraje = ordenNode["kilometraje"].AsInt,
            KilometrajeSalida = ordenNode["kilometrajeSalida"].AsInt,
            Marca = ordenNode["marca"],
            Year = ordenNode["year"].AsShort,
            Version = ordenNode["version"],
            Modelo = ordenNode["modelo"],
            Motor = ordenNode["motor"],
            Chassis = ordenNode["chassis"],
            Color = ordenNode["color"],
            Faire = ordenNode["faire"],
            Faceite = ordenNode["faceite"],
            FCabina = ordenNode["fcabina"],
            FComb = ordenNode["fcomb"],
            Trasera = ordenNode["trasera"],
            Delantera = ordenNode["delantera"],
            ProximoServicio = ordenNode["proximoServicio"].AsInt,
            Solicitante = ordenNode["solicitante"],
            IdEstadoNotificacionOT = ordenNode["idEstadoNotificacionOT"] != null && !ordenNode["idEstadoNotificacionOT"].IsNull ? ordenNode["idEstadoNotificacionOT"].AsInt : (int?)null,
            // Crear carro para orden (que contiene items) en caso que existan
            Carro = new ListaItem
            {
                IdListaItem = ordenNode["carro"]["idListaItem"].AsInt,
                Comentario = ordenNode["carro"]["comentario"],
                FechaModificacion = DateTime.Parse(ordenNode["carro"]["fechaModificacion"]),
                IdSucursal = ordenNode["carro"]["idSucursal"].AsInt,
                Estado = ordenNode["carro"]["estado"].AsBool,
                Items = new List<Item>()
            }
        };

        // Iterar sobre cada item dentro de Carro
        foreach (JSONNode itemNode in ordenNode["carro"]["items"].AsArray)
        {
            // Money fields are parsed from the node's text with the invariant culture and
            // NumberStyles.Float, falling back to 0. For example, "12.50" gives 12.50 and "1.5E3"
            // gives 1500. However, "1,500.00" or an absent value gives 0, because thousands
            // separators aren't accepted and a null string fails TryParse.
            Item item = new Item
            {
                Id = itemNode["id"].AsInt,
                IdTipoItem = itemNode["idTipoItem"].AsInt,
                Codigo = itemNode["codigo"].AsInt,
                CodigoInterno = itemNode["codigoInterno"],
                Descripcion = itemNode["descripcion"],
                Cantidad = itemNode["cantidad"].AsInt,

                // Conversión segura de decimales
                PrecioUnitario = decimal.TryParse(itemNode["precioUnitario"], NumberStyles.Float, CultureInfo.InvariantCulture, out var pu) ? pu : 0,
                DescuentoUnitario = decimal.TryParse(itemNode["descuentoUnitario"], NumberStyles.Float, CultureInfo.InvariantCulture, out var du) ? du : 0,
                DescuentoTotal = decimal.TryParse(itemNode["descuentoTotal"], NumberStyles.Float, CultureInfo.InvariantCulture, out var dt) ? dt : 0,
                ValorTotal = decimal.TryParse(itemNode["valorTotal"], NumberStyles.Float, CultureInfo.InvariantCulture, out var vt) ? vt : 0,

                Estado = itemNode["estado"].AsBool,
                IdUbicacionStock = itemNode["idUbicacionStock"].AsInt
            };

            // Items are appended in the order the response lists them, into the list created empty
            // in the Carro initializer.
            orden.Carro.Items.Add(item);
        }

        return orden;
    }

    /// <summary>
    /// Starts the coroutine that loads the operator assignments of one work order.
    /// </summary>
    public void ObtenerOperadoresPorOrdenDeTrabajo(int idOrdenTrabajo)
    {
        StartCoroutine(ObtenerOperadoresPorOrdenDeTrabajoAPI(idOrdenTrabajo));
    }

    /// <summary>
    /// Posts the work-order id to TRAER_OPERADORES and fills operadoresConsultados with one
    /// OperadorServicio per returned entry, then raises OperadoresRecibidos.
    /// </summary>
    private IEnumerator ObtenerOperadoresPorOrdenDeTrabajoAPI(int idOrdenTrabajo)
    {
        string uri = DEFAULT_API + TRAER_OPERADORES;

        var apiDataOperadores = new IdOrdenTrabajoViewModel
        {
            IdOrdenTrabajo = idOrdenTrabajo
        };

        UnityWebRequest operadoresRequest = CreateRequestData(uri, RequestType.POST, apiDataOperadores);
        yield return operadoresRequest.SendWebRequest();

        string jsonResponse = operadoresRequest.downloadHandler.text;

        try
        {
            JSONObject data = JSON.Parse(jsonResponse) as JSONObject;
            if (!data["success"].AsBool)
            {
                // A failed reply shows this fixed text instead of the server's error field.
                Modal.Raise("Sin Operadores ingresado en esta OT");
            }
            else
            {
                // operadoresConsultados is shared with ObtenerServiciosPorOperadorAPI, so
                // whichever reply is handled last decides its contents. Listeners tell the two
                // apart by the event raised.
                DataManager.Instance.operadoresConsultados.Clear();

                // Fecha stays null when the node is absent or its text is empty. Any other text
                // must parse as a date in the current culture, or the loop stops and the catch
                // shows the error.
                foreach (JSONNode operadorNode in data["objetoGenerico"].AsArray)
                {
                    // ValorServicio goes through double before decimal, as ValorServicios does for
                    // orders.
                    OperadorServicio operador = new OperadorServicio
                    {
                        Id = operadorNode["id"].AsInt,
                        IdOT = operadorNode["idOT"].AsInt,
                        IdServicio = operadorNode["idServicio"].AsInt,
                        IdOperador = operadorNode["idOperador"].AsInt,
                        IdEstadoServicio = operadorNode["idEstadoServicio"].AsInt,
                        ValorServicio = (decimal)operadorNode["valorServicio"].AsDouble,
                        NombreServicio = operadorNode["nombreServicio"],
                        Fecha = (operadorNode["fecha"] != null && !string.IsNullOrEmpty(operadorNode["fecha"].Value))
                                    ? DateTime.Parse(operadorNode["fecha"].Value)
                                    : (DateTime?)null // Manejo de valor nulo
                    };

                    DataManager.Instance.operadoresConsultados.Add(operador);
                }
                OperadoresRecibidos.Raise();
            }
            OffCargaScreen.Raise();
        }
        catch (Exception ex)
        {
            OffCargaScreen.Raise();
            Modal.Raise(" Error : " + ex.Message);
        }

        OffCargaScreen.Raise();
        operadoresRequest.Dispose();
    }

    /// <summary>
    /// Starts the coroutine that loads the services assigned to one operator.
    /// </summary>
    public void ObtenerServiciosPorOperador(int idOperario)
    {
        StartCoroutine(ObtenerServiciosPorOperadorAPI(idOperario));
    }

    /// <summary>
    /// Posts the operator id to TRAER_SERVICIOS_OPERADOR and maps each entry exactly as the
    /// operator query above does. It then raises ServiciosOperadorRecibidos instead of
    /// OperadoresRecibidos.
    /// </summary>
    private IEnumerator ObtenerServiciosPorOperadorAPI(int idOperario)
    {
        string uri = DEFAULT_API + TRAER_SERVICIOS_OPERADOR;

        var model = new IdOperarioViewModel
        {
            IdOperario = idOperario
        };

        UnityWebRequest serviciosRequest = CreateRequestData(uri, RequestType.POST, model);
        yield return serviciosRequest.SendWebRequest();

        string jsonResponse = serviciosRequest.downloadHandler.text;

        try
        {
            JSONObject data = JSON.Parse(jsonResponse) as JSONObject;
            if (!data["success"].AsBool)
            {
                // On failure this reads the mensaje field, unlike the order coroutines above,
                // which read error.
                Modal.Raise(data["mensaje"]);
            }
            else
            {
                // Cleared only on success, so a failed reply leaves whatever the previous operator
                // or service query stored.
                DataManager.Instance.operadoresConsultados.Clear();

                foreach (JSONNode servicioNode in data["objetoGenerico"].AsArray)
                {
                    OperadorServicio servicio = new OperadorServicio
                    {
                        Id = servicioNode["id"].AsInt,
                        IdOT = servicioNode["idOT"].AsInt,
                        IdServicio = servicioNode["idServicio"].AsInt,
                        IdOperador = servicioNode["idOperador"].AsInt,
                        IdEstadoServicio = servicioNode["idEstadoServicio"].AsInt,
                        ValorServicio = (decimal)servicioNode["valorServicio"].AsDouble,
                        NombreServicio = servicioNode["nombreServicio"],
                        Fecha = servicioNode["fecha"] != null && !string.IsNullOrEmpty(servicioNode["fecha"].Value)
                                    ? DateTime.Parse(servicioNode["fecha"].Value)
                                    : (DateTime?)null
                    };
                    DataManager.Instance.operadoresConsultados.Add(servicio);
                }
                ServiciosOperadorRecibidos.Raise();
            }
            OffCargaScreen.Raise();
        }
        catch (Exception ex)
        {
            OffCargaScreen.Raise();
            Modal.Raise("Error en ObtenerServiciosPorOperadorAPI: " + ex.Message);
        }

        OffCargaScreen.Raise();
        serviciosRequest.Dispose();
    }

    // llamada para llamar al corrutina
    public void AltaVehiculo(Vehiculo vehiculo)
    {
        StartCoroutine(AltaVehiculoAPI(vehiculo));
    }

    // metodo asincrono para dar de alta un vehiculo
    public IEnumerator AltaVehiculoAPI(Vehiculo vehiculo)
    {
        string uri = DEFAULT_API + ALTA_VEHICULO;

        UnityWebRequest vehiculoRequest = CreateRequestData(uri, RequestType.POST, vehiculo);
        yield return vehiculoRequest.SendWebRequest();

        string jsonResponse = vehiculoRequest.downloadHandler.text;

        try
        {
            JSONObject data = JSON.Parse(jsonResponse) as JSONObject;
            if (!data["success"].AsBool)
            {
                Modal.Raise(data["error"]);
            }
            else
            {
                Modal.Raise(data["mensaje"]);
                // Raised after the modal so listeners can refresh once the vehicle has been
                // stored.
                VehiculoModificacionOAltaExitoso.Raise();
            }
            OffCargaScreen.Raise();
        }
        catch (System.Exception ex)
        {
            Modal.Raise(" Error : " + ex.Message);
            OffCargaScreen.Raise();
        }

        OffCargaScreen.Raise();
        vehiculoRequest.Dispose();
    }

    // llamada para llamar al API
    public void ObtenerVehiculoPorPatente(string patente)
    {
        StartCoroutine(ObtenerVehiculoPorPatenteAPI(patente));
    }

    // metodo asincrono para obtener un vehiculo por patente
    public IEnumerator ObtenerVehiculoPorPatenteAPI(string patente)
    {
        string uri = DEFAULT_API + TRAER_VEHICULO_PATENTE;

        var model = new TraerVehiculoViewModel
        {
            Patente = patente
        };

        UnityWebRequest vehiculoRequest = CreateRequestData(uri, RequestType.POST, model);
        yield return vehiculoRequest.SendWebRequest();

        string jsonResponse = vehiculoRequest.downloadHandler.text;

        // Parsed before the try block, so the catch below covers only reading and mapping the
        // parsed result.
        JSONNode data = JSON.Parse(jsonResponse);

        try
        {
            // Fallo, raise evento respuesta patente consultada
            if (!data["success"].AsBool)
            {
                OffCargaScreen.Raise();
                Modal.Raise("Patente no encontrada");
                // Carries a text outcome so listeners hear about a missing plate, not only about a
                // found vehicle.
                RespuestaConsultaPatente.Raise("Patente no registrada");
            }
            else
            {
                var vehiculoNode = data["objetoGenerico"];

                // SimpleJSON's overloaded comparison treats an absent or JSON-null objetoGenerico
                // as null. A success reply without a vehicle therefore lands here, and
                // RespuestaConsultaPatente is not raised on this path.
                if (vehiculoNode == null)
                {
                    OffCargaScreen.Raise();
                    Modal.Raise("Patente no encontrada");
                }
                else
                {
                    // Stored before VehiculoRecibido is raised so listeners read the new vehicle
                    // rather than the previous one.
                    DataManager.Instance.VehiculoConsultado = MapVehiculoFromNode(vehiculoNode);

                    OffCargaScreen.Raise();
                    VehiculoRecibido.Raise();
                    RespuestaConsultaPatente.Raise("Vehículo encontrado");
                }
            }
        }
        catch (Exception e)
        {
            Debug.Log("Error " + e);
            OffCargaScreen.Raise();
            Modal.Raise("Error " + e);
        }

        OffCargaScreen.Raise();
        vehiculoRequest.Dispose();
    }

    // llamada para llamar al API
    public void ObtenerVehiculoPorId(int idVehiculo)
    {
        StartCoroutine(ObtenerVehiculoPorIdAPI(idVehiculo));
    }

    // metodo asincrono para obtener un vehiculo por ID
    public IEnumerator ObtenerVehiculoPorIdAPI(int idVehiculo)
    {
        string uri = DEFAULT_API + TRAER_VEHICULO_ID;

        var model = new IdVehiculoViewModel
        {
            IdVehiculo = idVehiculo
        };

        UnityWebRequest vehiculoRequest = CreateRequestData(uri, RequestType.POST, model);
        yield return vehiculoRequest.SendWebRequest();

        string jsonResponse = vehiculoRequest.downloadHandler.text;

        JSONNode data = JSON.Parse(jsonResponse);

        try
        {
            // Fallo, Mostrar Modal
            if (!data["success"].AsBool)
            {
                OffCargaScreen.Raise();
                Modal.Raise("Vehículo no encontrado por ID");
            }
            else
            {
                var vehiculoNode = data["objetoGenerico"];

                if (vehiculoNode == null)
                {
                    OffCargaScreen.Raise();
                    Modal.Raise("Vehículo no encontrado por ID");
                }
                else
                {
                    // Overwrites the same VehiculoConsultado slot used by the plate lookup, so the
                    // most recent lookup of either kind wins.
                    DataManager.Instance.VehiculoConsultado = MapVehiculoFromNode(vehiculoNode);
                    OffCargaScreen.Raise();
                    VehiculoRecibido.Raise();
                }
            }
        }
        catch (Exception e)
        {
            Debug.Log("Error " + e);
            OffCargaScreen.Raise();
            Modal.Raise("Error " + e);
        }

        OffCargaScreen.Raise();
        vehiculoRequest.Dispose();
    }


    // metodo para transformar un nodo en un objeto vehiculo
    private Vehiculo MapVehiculoFromNode(JSONNode node)
    {
        // Only Kilometraje, Year and ProximoServicio become null when absent, through SimpleJSON's
        // null comparison. Id reads as 0 when missing, and the other fields are assigned straight
        // from the node's text. The order mapping above instead reads its kilometraje and year as
        // plain numbers.
        return new Vehiculo
        {
            Id = node["id"].AsInt,
            Patente = node["patente"],
            Kilometraje = node["kilometraje"] != null ? node["kilometraje"].AsInt : (int?)null,
            Marca = node["marca"],
            Year = node["year"] != null ? node["year"].AsShort : (short?)null,
            Version = node["version"],
            Modelo = node["modelo"],
            Motor = node["motor"],
            Chassis = node["chassis"],
            Color = node["color"],
            Faire = node["faire"],
            Faceite = node["faceite"],
            Fcabina = node["fcabina"],
            Fcomb = node["fcomb"],
            Trasera = node["trasera"],
            Delantera = node["delantera"],
            ProximoServicio = node["proximoServicio"] != null ? node["proximoServicio"].AsInt : (int?)null,
        };
    }


    /// <summary>
    /// Starts the coroutine that loads a branch's documents for several document types in one
    /// request.
    /// </summary>
    public void ObtenerDocumentosPorTipos(int idSucursal, List<int> idsTipoDocumento)
    {
        StartCoroutine(ObtenerDocumentosPorTiposAPI(idSucursal, idsTipoDocumento));
    }

    /// <summary>
    /// Sends the branch id together with the whole list of type ids. A successful reply refills
    /// DataManager.Instance.documentos and raises DocumentosRecibidos.
    /// </summary>
    private IEnumerator ObtenerDocumentosPorTiposAPI(int idSucursal, List<int> idsTipoDocumento)
    {
        string uri = DEFAULT_API + OBTENER_DOCUMENTOS_POR_TIPOS;

        DocumentosPorTiposViewModel model = new DocumentosPorTiposViewModel
        {
            IdSucursal = idSucursal,
            IdsTipoDocumento = idsTipoDocumento
        };

        UnityWebRequest documentoRequest = CreateRequestData(uri, RequestType.POST, model);
        yield return documentoRequest.SendWebRequest();

        string jsonResponse = documentoRequest.downloadHandler.text;

        try
        {
            JSONObject data = JSON.Parse(jsonResponse) as JSONObject;
            if (!data["success"].AsBool)
            {
                Modal.Raise(data["error"]);
            }
            else
            {
                // documentos is shared by every document query in this class, so each successful
                // reply replaces the previous result.
                DataManager.Instance.documentos.Clear();
                foreach (var documentoNode in data["objetoGenerico"].AsArray)
                {
                    Documento documento = ConvertirJSONADocumento(documentoNode);
                    DataManager.Instance.documentos.Add(documento);
                }
                DocumentosRecibidos.Raise();
            }
        }
        catch (Exception ex)
        {
            Modal.Raise("ObtenerDocumentosPorTiposAPI: " + ex.Message);
        }
        finally
        {
            // The finally block dismisses the loading screen and disposes the request whether the
            // reply succeeded, failed or threw.
            OffCargaScreen.Raise();
            documentoRequest.Dispose();
        }
    }


    public void ObtenerDocumentosPorTipoYSucursal(int idSucursal, int idTipoDocumento)
    {
        StartCoroutine(ObtenerDocumentosPorTipoYSucursalAPI(idSucursal, idTipoDocumento));
    }

    /// <summary>
    /// Loads one document type for a branch into documentos. Whether an event is raised depends on
    /// the type id.
    /// </summary>
    private IEnumerator ObtenerDocumentosPorTipoYSucursalAPI(int idSucursal, int idTipoDocumento)
    {
        string uri = DEFAULT_API + OBTENER_DOCUMENTOS_POR_TIPO;

        DocumentoPorTipoViewModel model = new DocumentoPorTipoViewModel
        {
            IdSucursal = idSucursal,
            IdTipoDocumento = idTipoDocumento
        };

        UnityWebRequest request = CreateRequestData(uri, RequestType.POST, model);
        yield return request.SendWebRequest();

        string jsonResponse = request.downloadHandler.text;

        try
        {
            JSONObject data = JSON.Parse(jsonResponse) as JSONObject;

            if (!data["success"].AsBool)
            {
                Modal.Raise(data["error"]);
            }
            else
            {
                DataManager.Instance.documentos.Clear();

                foreach (var documentoNode in data["objetoGenerico"].AsArray)
                {
                    Documento documento = ConvertirJSONADocumento(documentoNode);
                    DataManager.Instance.documentos.Add(documento);
                }

                // Only type id 4 raises CotizacionesRecibidas. For any other type, documentos is
                // refilled but no event tells listeners.
                if (model.IdTipoDocumento == 4)
                {
                    CotizacionesRecibidas.Raise();
                }
            }
        }
        catch (Exception ex)
        {
            Modal.Raise("Error en ObtenerDocumentosPorTipoYSucursalAPI: " + ex.Message);
        }
        finally
        {
            OffCargaScreen.Raise();
            request.Dispose();
        }
    }

    public void ObtenerDocumentosPorNumero(int idSucursal, int numeroDocumento)
    {
        StartCoroutine(ObtenerDocumentosPorNumeroAPI(idSucursal, numeroDocumento));
    }

    /// <summary>
    /// Posts the branch id and document number to OBTENER_DOCUMENTO_POR_NUMERO. The returned array
    /// replaces documentos and DocumentosRecibidos is raised, the same as the multi-type query.
    /// </summary>
    private IEnumerator ObtenerDocumentosPorNumeroAPI(int idSucursal, int numeroDocumento)
    {
        string uri = DEFAULT_API + OBTENER_DOCUMENTO_POR_NUMERO;

        DocumentoPorNumeroViewModel model = new DocumentoPorNumeroViewModel
        {
            IdSucursal = idSucursal,
            NumeroDocumento = numeroDocumento
        };

        UnityWebRequest request = CreateRequestData(uri, RequestType.POST, model);
        yield return request.SendWebRequest();

        string jsonResponse = request.downloadHandler.text;

        try
        {
            JSONObject data = JSON.Parse(jsonResponse) as JSONObject;

            if (!data["success"].AsBool)
            {
                Modal.Raise(data["error"]);
            }
            else
            {
                DataManager.Instance.documentos.Clear();
                foreach (var documentoNode in data["objetoGenerico"].AsArray)
                {
                    Documento documento = ConvertirJSONADocumento(documentoNode);
                    DataManager.Instance.documentos.Add(documento);
                }
                DocumentosRecibidos.Raise();
            }
        }
        catch (Exception ex)
        {
            OffCargaScreen.Raise();
            Modal.Raise("Error en ObtenerDocumentosPorNumeroAPI: " + ex.Message);
        }
        finally
        {
            OffCargaScreen.Raise();
            request.Dispose();
        }
    }

    public void ActualizarStockPorDocumento(int idDocumento)
    {
        StartCoroutine(ActualizarStockPorDocumentoAPI(idDocumento));
    }

    /// <summary>
    /// Posts a document id to UPDATE_STOCK. No local collection is touched. Success shows the
    /// server's mensaje and raises StockDocumentoActualizadoConExito so listeners can reload what
    /// they display.
    /// </summary>
    private IEnumerator ActualizarStockPorDocumentoAPI(int idDocumento)
    {
        string uri = DEFAULT_API + UPDATE_STOCK;

        var model = new IdDocumentoViewModel
        {
            IdDocumento = idDocumento
        };

        UnityWebRequest stockRequest = CreateRequestData(uri, RequestType.POST, model);
        yield return stockRequest.SendWebRequest();

        string jsonResponse = stockRequest.downloadHandler.text;

        try
        {
            JSONObject data = JSON.Parse(jsonResponse) as JSONObject;
            if (!data["success"].AsBool)
            {
                Modal.Raise(data["error"]);
            }
            else
            {
                Modal.Raise(data["mensaje"]);
                StockDocumentoActualizadoConExito.Raise();
            }
            OffCargaScreen.Raise();
        }
        catch (Exception ex)
        {
            OffCargaScreen.Raise();
            Modal.Raise("Error en ActualizarStockPorDocumentoAPI: " + ex.Message);
        }

        OffCargaScreen.Raise();
        stockRequest.Dispose();
    }

    public void ObtenerDocumentosDiaActual(int idSucursal)
    {
        StartCoroutine(ObtenerDocumentosDiaActualAPI(idSucursal));
    }

    /// <summary>
    /// Posts the branch id to GET_DOCUMENTOS_DIA, refills documentos and raises
    /// DocumentosRecibidos. It ends with trailing calls after the try/catch rather than a finally
    /// block.
    /// </summary>
    private IEnumerator ObtenerDocumentosDiaActualAPI(int idSucursal)
    {
        string uri = DEFAULT_API + GET_DOCUMENTOS_DIA;

        var model = new IdSucursalViewModel
        {
            IdSucursal = idSucursal
        };

        UnityWebRequest documentoRequest = CreateRequestData(uri, RequestType.POST, model);
        yield return documentoRequest.SendWebRequest();

        string jsonResponse = documentoRequest.downloadHandler.text;

        try
        {
            JSONObject data = JSON.Parse(jsonResponse) as JSONObject;
            if (!data["success"].AsBool)
            {
                Modal.Raise(data["error"]);
            }
            else
            {
                DataManager.Instance.documentos.Clear();

                foreach (var documentoNode in data["objetoGenerico"].AsArray)
                {
                    Documento documento = ConvertirJSONADocumento(documentoNode);
                    DataManager.Instance.documentos.Add(documento);
                }
                DocumentosRecibidos.Raise();
            }
            OffCargaScreen.Raise();
        }
        catch (Exception ex)
        {
            OffCargaScreen.Raise();
            Modal.Raise("Error en ObtenerDocumentosDiaActualAPI: " + ex.Message);
        }

        OffCargaScreen.Raise();
        documentoRequest.Dispose();

    }

    /// <summary>
    /// Starts ObtenerDocumentosSemanaActualAPI with the given branch id, following the same wrapper
    /// pattern as the other public methods here.
    /// </summary>
    public void ObtenerDocumentosSemanaActual(int idSucursal)
    {
        StartCoroutine(ObtenerDocumentosSemanaActualAPI(idSucursal));
    }


}
