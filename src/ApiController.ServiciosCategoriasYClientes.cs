/*
 * Client side of a backend API, run as Unity coroutines, for item lists, services and service
 * types, categories with subcategories, clients and companies. Each public entry method starts a
 * coroutine that joins DEFAULT_API with a route constant, builds the request through
 * CreateRequestData and yields until the response arrives. Most coroutines then parse a JSON
 * envelope with "success", "error", "mensaje" and "objetoGenerico". They copy results into
 * collections on DataManager and raise events such as Modal, OffCargaScreen and the various
 * Recibida or Exitoso events for the UI. Some coroutines call DataManager.Instance.CompletarTarea
 * in a finally block, so DataManager is notified whether the call worked or failed.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using SFB;
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;

public partial class ApiController : MonoBehaviour
{
    /// <summary>
    /// Posts the list id and rebuilds DataManager.listaConsultada from objetoGenerico. The items
    /// are cleared before parsing starts, so after any failure DataManager holds no items. This
    /// coroutine does not check the "success" flag; it relies only on objetoGenerico being an
    /// object.
    /// </summary>
    private IEnumerator ObtenerListaPorIdAPI(int idListaItem)
    {

        string uri = this.DEFAULT_API + LISTA_ITEMS;
        IdListaItemViewModel model = new IdListaItemViewModel
        {
            IdListaItem = idListaItem,
        };
        // The view model is serialized as the POST body by CreateRequestData.
        UnityWebRequest listaRequest = this.CreateRequestData(uri, RequestType.POST, model);
        yield return listaRequest.SendWebRequest();
        string jsonResponse = listaRequest.downloadHandler.text;
        // Runs before the try, so the items are cleared even when the response cannot be parsed.
        DataManager.Instance.LimpiarItems();
        try
        {
            // The cast throws when the root is not a JSON object, for example an array or plain
            // text, and control moves to the catch below.
            JSONObject data = (JSONObject)SimpleJSON.JSON.Parse(jsonResponse);
            var objetoGenerico = data["objetoGenerico"];
            // The pattern match rejects a missing, null or array objetoGenerico, and that case
            // goes to the error modal instead of throwing.
            if (objetoGenerico is JSONObject listaNode)
            {
                // Deserializar el objeto ListaItem
                ListaItem listaItem = new ListaItem
                {
                    IdListaItem = listaNode["idListaItem"].AsInt,
                    Comentario = listaNode["comentario"],
                    FechaModificacion = DateTime.Parse(listaNode["fechaModificacion"]),
                    IdSucursal = listaNode["idSucursal"].AsInt,
                    Estado = listaNode["estado"].AsBool,
                    Items = new List<Item>()
                };

                // Deserializar la lista de items
                foreach (JSONNode itemNode in listaNode["items"].AsArray)
                {
                    // Money fields are parsed with the invariant culture, so "12.50" reads as 12.5
                    // on any device locale. A value that fails to parse becomes 0 rather than
                    // aborting the list: "abc" gives PrecioUnitario 0, and the other items still
                    // load.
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
                    listaItem.Items.Add(item);
                }



                // Actualizar el listaConsultada en el DataManager
                DataManager.Instance.listaConsultada = listaItem;
                // Raised only after listaConsultada is assigned, so listeners read the new list.
                ListaRecibida.Raise();
            }
            else
            {
                Modal.Raise("Error: El objetoGenerico no es un JSONObject.");
            }

        }
        catch (Exception ex)
        {

            OffCargaScreen.Raise();
            // An unparsable fechaModificacion (DateTime.Parse uses the current culture) or a
            // failed cast lands here. The whole list is then dropped, because listaConsultada is
            // assigned only at the end of the try.
            Modal.Raise($" Error : {ex.Message}");
        }
        listaRequest.Dispose();
    }   
    #region Servicios
    /// <summary>
    /// Fire-and-forget wrapper; the caller learns the outcome only through the events the coroutine
    /// raises.
    /// </summary>
    public void AltaServicio(AltaModificarServicioViewModel model)
    {
        StartCoroutine(AltaServicioAPI(model));
    }
    /// <summary>
    /// Creates or updates a service. Both outcomes show a modal: the server's "error" text on
    /// failure, or its "mensaje" text on success followed by ServicioModificacionOAltaExitoso.
    /// OffCargaScreen is raised on every path through the try/catch.
    /// </summary>
    public IEnumerator AltaServicioAPI(AltaModificarServicioViewModel model)
    {
        string uri = this.DEFAULT_API + ALTA_SERVICIO;
        UnityWebRequest request = this.CreateRequestData(uri, RequestType.POST, model);
        yield return request.SendWebRequest();
        string jsonResponse = request.downloadHandler.text;
        try
        {
            JSONObject data = (JSONObject)SimpleJSON.JSON.Parse(jsonResponse);
            if (!data["success"].AsBool)
            {
                // The string cast yields the error text; a missing key gives an empty or null
                // message rather than an exception.
                Modal.Raise((string)data["error"]);
            }
            else
            {
                Modal.Raise((string)data["mensaje"]);
                ServicioModificacionOAltaExitoso.Raise();
            }
            OffCargaScreen.Raise();
        }
        catch (Exception ex)
        {

            OffCargaScreen.Raise();
            Modal.Raise($" Error : {ex.Message}");
        }
        request.Dispose();
    }
    
    public void ObtenerServicios(int idSucursal)
    {
        StartCoroutine(ObtenerServiciosAPI(idSucursal));
    }
    /// <summary>
    /// Posts the branch id and replaces DataManager.servicios with the returned array.
    /// </summary>
    public IEnumerator ObtenerServiciosAPI(int idSucursal)
    {
        string uri = this.DEFAULT_API + OBTENER_SERVICIOS;
        TraerServiciosViewModel model = new TraerServiciosViewModel
        {
            IdSucursal = idSucursal
        };
        UnityWebRequest request = this.CreateRequestData(uri, RequestType.POST, model);
        yield return request.SendWebRequest();
        string jsonResponse = request.downloadHandler.text;
        try
        {
            JSONObject data = (JSONObject)SimpleJSON.JSON.Parse(jsonResponse);
            // On failure the list is not cleared, so listeners keep the previous services.
            if (!data["success"].AsBool)
            {
                Modal.Raise((string)data["error"]);
            }
            else
            {
                // Clearing happens only after success is confirmed, so a failed fetch never
                // empties the list.
                DataManager.Instance.servicios.Clear();
                foreach (JSONNode servicioNode in data["objetoGenerico"].AsArray)
                {
                    // Nullable fields become null when the key is absent or holds JSON null, which
                    // keeps "not set" apart from zero. "minutos": null gives null, and "minutos":
                    // 30 gives 30. The percentage is read as a double and narrowed to float.
                    Servicio servicio = new Servicio
                    {
                        Id = servicioNode["id"].AsInt,
                        Nombre = servicioNode["nombre"],
                        Descripcion = servicioNode["descripcion"],
                        Precio = servicioNode["precio"].AsDecimal,
                        Minutos = servicioNode["minutos"] != null && !servicioNode["minutos"].IsNull ? servicioNode["minutos"].AsInt : (int?)null,
                        IdSucursal = servicioNode["idSucursal"].AsInt,
                        IdTipoServicio = servicioNode["idTipoServicio"].AsInt,
                        BonificacionPorcentaje = servicioNode["bonificacionPorcentaje"] != null && !servicioNode["bonificacionPorcentaje"].IsNull ? (float?)servicioNode["bonificacionPorcentaje"].AsDouble : null,
                        BonificacionValor = servicioNode["bonificacionValor"] != null && !servicioNode["bonificacionValor"].IsNull ? servicioNode["bonificacionValor"].AsDecimal : (decimal?)null,
                        BonificacionTotal = servicioNode["bonificacionTotal"] != null && !servicioNode["bonificacionTotal"].IsNull ? servicioNode["bonificacionTotal"].AsDecimal : (decimal?)null,
                    };

                    DataManager.Instance.servicios.Add(servicio);
                }
                
            }
            
            OffCargaScreen.Raise();
            // Raised after the success check on both branches. On a server error, listeners
            // therefore get the event with the old list still in place, right after the error
            // modal.
            ServiciosRecibidos.Raise();
        }
        catch (Exception ex)
        {
            OffCargaScreen.Raise();
            Modal.Raise($" Error : {ex.Message}");
        }
        request.Dispose();
    }
    #endregion
    #region Tipo de Servicios
    public void AltaTipoServicio(AltaModificarTipoServicioViewModel model)
    {
        StartCoroutine(AltaTipoServicioAPI(model));
    }
    /// <summary>
    /// Same flow as AltaServicioAPI, for a service type, ending in
    /// TipoServicioModificacionOAltaExitoso.
    /// </summary>
    public IEnumerator AltaTipoServicioAPI(AltaModificarTipoServicioViewModel model)
    {
        string uri = this.DEFAULT_API + ALTA_TIPOSERVICIO;
        UnityWebRequest tipoServicioRequest = this.CreateRequestData(uri, RequestType.POST, model);
        yield return tipoServicioRequest.SendWebRequest();
        string jsonResponse = tipoServicioRequest.downloadHandler.text;
        try
        {
            JSONObject data = (JSONObject)SimpleJSON.JSON.Parse(jsonResponse);
            if (!data["success"].AsBool)
            {
                Modal.Raise((string)data["error"]);
            }
            else
            {
                Modal.Raise((string)data["mensaje"]);
                TipoServicioModificacionOAltaExitoso.Raise();
            }
            OffCargaScreen.Raise();
        }
        catch (Exception ex)
        {

            OffCargaScreen.Raise();
            Modal.Raise($" Error : {ex.Message}");
        }
        tipoServicioRequest.Dispose();
    }
    
    public void ObtenerTiposServicio()
    {
        StartCoroutine(ObtenerTiposServicioAPI());
    }
    /// <summary>
    /// GET with no body. It replaces DataManager.tiposServicios and raises TiposServiciosRecibidos
    /// only on success.
    /// </summary>
    public IEnumerator ObtenerTiposServicioAPI()
    {
        string uri = this.DEFAULT_API + TRAER_TIPOSERVICIO;
        UnityWebRequest Request = this.CreateRequestData(uri, RequestType.GET);
        yield return Request.SendWebRequest();
        string jsonResponse = Request.downloadHandler.text;
        try
        {
            JSONObject data = (JSONObject)SimpleJSON.JSON.Parse(jsonResponse);
            if (!data["success"].AsBool)
            {
                Modal.Raise((string)data["error"]);
            }
            else
            {
                DataManager.Instance.tiposServicios.Clear();
                foreach (JSONNode tipoServicioNode in data["objetoGenerico"].AsArray)
                {
                    // Only the id and name are read from each element; other keys are ignored.
                    TipoServicio tipoServicio = new TipoServicio
                    {
                        Id = tipoServicioNode["id"].AsInt,
                        TipoServicioNombre = tipoServicioNode["tipoServicioNombre"],
                        
                    };

                    DataManager.Instance.tiposServicios.Add(tipoServicio);
                }
                TiposServiciosRecibidos.Raise();
            }
            OffCargaScreen.Raise();
        }
        catch (Exception ex)
        {
            OffCargaScreen.Raise();
            Modal.Raise($" Error : {ex.Message}");
        }
        finally
        {
            // The finally block runs after success, a server error or a caught exception, so
            // CompletarTarea is called exactly once per run that gets past the yield.
            DataManager.Instance.CompletarTarea();
        }
        Request.Dispose();
    }
    #endregion

    public void DescargarPlantillaServicios()
    {
        StartCoroutine(DescargarPlantillaServiciosAPI());
    }

    /// <summary>
    /// Downloads the bulk-load template as raw bytes. No JSON is involved, so success is judged by
    /// request.result alone. A 4xx or 5xx status gives ProtocolError and the error branch.
    /// </summary>
    private IEnumerator DescargarPlantillaServiciosAPI()
    {
        string uri = this.DEFAULT_API + GET_PLANILLA_SERVICIOS;
        UnityWebRequest request = this.CreateRequestData(uri, RequestType.GET);
        yield return request.SendWebRequest();

        try
        {
            if (request.result == UnityWebRequest.Result.Success)
            {
                string fullPath = "";

                // Opens a native save dialog with "xlsx" as the extension filter. A cancelled
                // dialog returns an empty path.
                fullPath = StandaloneFileBrowser.SaveFilePanel("Guardar plantilla", "", "PlantillaCargaMasivaServicios", "xlsx");

                // Falls back to Application.persistentDataPath with a fixed file name, so the
                // download is still written. The user then sees this modal and, after the write, a
                // second one with the final path.
                if (string.IsNullOrEmpty(fullPath))
                {
                    fullPath = System.IO.Path.Combine(Application.persistentDataPath, "PlantillaCargaMasivaServicios.xlsx");
                    Debug.LogWarning("Ruta de guardado no seleccionada. Usando ruta predeterminada: " + fullPath);
                    Modal.Raise("Ruta no seleccionada. Archivo guardado en ubicación predeterminada.");
                }

                // The inner try separates disk-write errors, such as a denied path, from the outer
                // catch's unexpected errors, so each gets its own message.
                try
                {
                    // Overwrites any existing file at that path with the response bytes.
                    System.IO.File.WriteAllBytes(fullPath, request.downloadHandler.data);
                    Debug.Log("Archivo guardado correctamente en: " + fullPath);
                    Modal.Raise("Plantilla descargada exitosamente en: " + fullPath);
                    Application.OpenURL("file://" + System.IO.Path.GetDirectoryName(fullPath));
                }
                catch (Exception ex)
                {
                    Debug.LogError("Error al guardar el archivo: " + ex.Message);
                    Modal.Raise("Error al guardar el archivo: " + ex.Message);
                }
            }
            else
            {
                Debug.LogError("Error al descargar la plantilla: " + request.error);
                Modal.Raise("Error al descargar la plantilla: " + request.error);
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("DescargarPlantillaServiciosAPI Exception: " + ex.Message);
            Modal.Raise("Error inesperado: " + ex.Message);
        }
        finally
        {
            // The loading screen is hidden and the request disposed on every path, including the
            // save-failure paths above.
            OffCargaScreen.Raise();
            request.Dispose();
        }
    }


    public void CargaMasivaServicios(List<Servicio> servicios)
    {
        StartCoroutine(CargaMasivaServiciosAPI(servicios));
    }

    /// <summary>
    /// Posts the whole list in one request body. Success is decided by the transport result only,
    /// and the response body is never read.
    /// </summary>
    private IEnumerator CargaMasivaServiciosAPI(List<Servicio> servicios)
    {
        string uri = this.DEFAULT_API + POST_CARGA_MASIVA_SERVICIOS;
        UnityWebRequest request = this.CreateRequestData(uri, RequestType.POST, servicios);

        yield return request.SendWebRequest();

        try
        {
            if (request.result == UnityWebRequest.Result.Success)
            {
                Debug.Log("Carga masiva de servicios exitosa.");
                // Raises the same event as a single successful create or update, so listeners
                // react to both the same way.
                ServicioModificacionOAltaExitoso.Raise();
                Modal.Raise("Carga masiva de servicios exitosa.");
            }
            else
            {
                Debug.LogError("Error en la carga masiva de servicios: " + request.error);
                Modal.Raise("Error en la carga masiva de servicios: " + request.error);
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("Excepción durante la carga masiva de servicios: " + ex.Message);
            Modal.Raise("Excepción durante la carga masiva de servicios: " + ex.Message);
        }
        finally
        {
            OffCargaScreen.Raise();
            request.Dispose();
        }
    }
    #region Categorias

    public void ListarCategorias()
    {
        StartCoroutine(ListarCategoriasAPI());
    }
    /// <summary>
    /// Fetches every category with its subcategories into DataManager.categorias.
    /// </summary>
    public IEnumerator ListarCategoriasAPI()
    {
        string uri = this.DEFAULT_API + GET_CATEGORIAS;
        UnityWebRequest categoriaRequest = this.CreateRequestData(uri, RequestType.GET);
        yield return categoriaRequest.SendWebRequest();
        string jsonResponse = categoriaRequest.downloadHandler.text;
        // Parsing happens outside the try, while LimpiarCategorias runs before it, so the category
        // list starts empty for this response.
        var rootNode = SimpleJSON.JSON.Parse(jsonResponse);
        DataManager.Instance.LimpiarCategorias();
        try
        {
            // The array is read before the success flag is checked. It is only iterated on the
            // success branch.
            var dataArray = rootNode["objetoGenerico"].AsArray;
            if (!rootNode["success"].AsBool)
            {
                OffCargaScreen.Raise();
                Modal.Raise((string)rootNode["error"]);
            }
            else
            {
                // The inner catch reports the full exception text, including the stack trace,
                // through both the log and the modal.
                try
                {
                    foreach (JSONNode categoriaNode in dataArray)
                    {
                        Categoria categoria = new Categoria
                        {
                            Id = categoriaNode["id"].AsInt,
                            Nombre = categoriaNode["nombre"],
                        };

                        // Obtener las subcategorías de la categoría
                        foreach (JSONNode subcategoriaNode in categoriaNode["subcategorias"].AsArray)
                        {
                            Subcategoria subcategoria = new Subcategoria
                            {
                                Id = subcategoriaNode["id"].AsInt,
                                Nombre = subcategoriaNode["nombre"],
                                IdCategoria = subcategoriaNode["idCategoria"].AsInt,
                            };

                            categoria.Subcategorias.Add(subcategoria);
                        }

                        // Categories are added one by one. If an element throws midway, the ones
                        // already added stay in DataManager.categorias and no
                        // ListaCategoriasRecibida is raised.
                        DataManager.Instance.categorias.Add(categoria);
                    }

                    OffCargaScreen.Raise();
                    ListaCategoriasRecibida.Raise();
                }
                catch (Exception ex)
                {
                    Debug.Log($"Error {ex?.ToString()}");
                    OffCargaScreen.Raise();
                    Modal.Raise($"Error {ex?.ToString()}");
                }
            }

        }
        catch (Exception ex)
        {
            OffCargaScreen.Raise();
            Modal.Raise($" Error : {ex.Message}");
        }
        finally
        {
            // CompletarTarea runs whatever the outcome, as in ObtenerTiposServicioAPI.
            DataManager.Instance.CompletarTarea();
        }
        categoriaRequest.Dispose();
    }

    public void AltaOModificarCategoria(AltaOModificacionCategoriaViewModel model)
    {
        StartCoroutine(AltaOModificacionCategoriaAPI(model));
    }

    /// <summary>
    /// Creates or updates a category. It reports through modals, CategoriaModificacionOAltaExitoso
    /// and OffCargaScreen, and also calls CompletarTarea in its finally block.
    /// </summary>
    public IEnumerator AltaOModificacionCategoriaAPI(AltaOModificacionCategoriaViewModel model)
    {

        string uri = this.DEFAULT_API + ALTA_CATEGORIA;
        UnityWebRequest categoriaRequest = this.CreateRequestData(uri, RequestType.POST, model);
        yield return categoriaRequest.SendWebRequest();
        string jsonResponse = categoriaRequest.downloadHandler.text;
        try
        {
            JSONObject data = (JSONObject)SimpleJSON.JSON.Parse(jsonResponse);
            if (!data["success"].AsBool)
            {
                Modal.Raise((string)data["error"]);
            }
            else
            {
                Modal.Raise((string)data["mensaje"]);
                CategoriaModificacionOAltaExitoso.Raise();
            }
            OffCargaScreen.Raise();
        }
        catch (Exception ex)
        {

            OffCargaScreen.Raise();
            Modal.Raise($" Error : {ex.Message}");
        }
        finally
        {
            DataManager.Instance.CompletarTarea();
        }
        categoriaRequest.Dispose();
    }
    public void AltaOModificarSubcategoria(AltaOModificacionSubcategoriaViewModel model)
    {
        StartCoroutine(AltaOModificacionSubcategoriaAPI(model));
    }

    /// <summary>
    /// Same flow for a subcategory, ending in SubcategoriaModificacionOAltaExitoso. Unlike the
    /// category version, it does not call CompletarTarea.
    /// </summary>
    public IEnumerator AltaOModificacionSubcategoriaAPI(AltaOModificacionSubcategoriaViewModel model)
    {

        string uri = this.DEFAULT_API + ALTA_SUBCATEGORIA;
        UnityWebRequest subcategoriaRequest = this.CreateRequestData(uri, RequestType.POST, model);
        yield return subcategoriaRequest.SendWebRequest();
        string jsonResponse = subcategoriaRequest.downloadHandler.text;
        try
        {
            JSONObject data = (JSONObject)SimpleJSON.JSON.Parse(jsonResponse);
            if (!data["success"].AsBool)
            {
                Modal.Raise((string)data["error"]);
            }
            else
            {
                Modal.Raise((string)data["mensaje"]);
                SubcategoriaModificacionOAltaExitoso.Raise();
            }
            OffCargaScreen.Raise();
        }
        catch (Exception ex)
        {

            OffCargaScreen.Raise();
            Modal.Raise($" Error : {ex.Message}");
        }
        subcategoriaRequest.Dispose();
    }
    #endregion

    #region Clientes

    /// <summary>
    /// Starts the overload below with the GET_CLIENTES route.
    /// </summary>
    public void ListarClientes()
    {
        StartCoroutine(ListarClientes(GET_CLIENTES));
    }

    /// <summary>
    /// Loads clients from the given route into DataManager.clientes. Errors are reported through
    /// RespuestaConsultaClientes with a message, not through Modal, except for the outer catch.
    /// </summary>
    public IEnumerator ListarClientes(string route)
    {
        string uri = this.DEFAULT_API + route;
        UnityWebRequest ClientesRequest = this.CreateRequestData(uri, RequestType.GET);
        yield return ClientesRequest.SendWebRequest();
        string result = this.PrintResult(ClientesRequest, uri);
        string jsonResponse = ClientesRequest.downloadHandler.text;
        var rootNode = SimpleJSON.JSON.Parse(jsonResponse);
        // The client list is cleared before any checks, so it is empty after a failed request.
        this.DataManager.LimpiarClientes(); ;
        try
        {
            var dataArray = rootNode["objetoGenerico"].AsArray;
            if (!rootNode["success"].AsBool)
            {
                OffCargaScreen.Raise();
                // The server's error text travels as the event payload to the listeners.
                RespuestaConsultaClientes.Raise((string)rootNode["error"]);
            }
            else
            {
                try
                {
                    foreach (JSONNode cliente in dataArray)
                    {
                        // Numbers and strings are read through SimpleJSON's explicit conversions;
                        // booleans go through AsBool.
                        Cliente cl = new Cliente()
                        {
                            id = (int)(cliente["id"]),
                            id_rut = (string)(cliente["id_rut"]),
                            nombre = (string)(cliente["nombre"]),
                            fecha_alta = (string)(cliente["fecha_alta"]),
                            fecha_baja = (string)(cliente["fecha_baja"]),
                            estado = (bool)(cliente["estado"].AsBool),
                            posee_credito = (bool)(cliente["posee_credito"].AsBool),
                            id_credito = (int)(cliente["id_credito"]),
                            id_tipoCliente = (int)(cliente["id_tipoCliente"]),
                            email = (string)(cliente["email"]),
                            telefono_principal = (string)(cliente["telefono_principal"]),
                            id_direccion = (int)(cliente["id_direccion"]),
                            id_contacto = (int)(cliente["id_contacto"]),
                        };

                        this.DataManager.clientes.Add(cl);
                    }

                }
                catch (Exception ex)
                {
                    Debug.Log($"Error {ex?.ToString()}");
                    OffCargaScreen.Raise();
                    // Execution continues after this catch. OffCargaScreen and
                    // ListaClientesRecibida below are therefore raised too, so listeners get the
                    // clients parsed before the failure right after the error event.
                    RespuestaConsultaClientes.Raise($"Error {ex?.ToString()}");
                }

                OffCargaScreen.Raise();
                ListaClientesRecibida.Raise();
            }

        }
        catch (Exception ex)
        {

            OffCargaScreen.Raise();
            Modal.Raise($" Error : {ex.Message}");
        }

        ClientesRequest.Dispose();
    }

    public void ConsultarCliente(string rut)
    {
        StartCoroutine(ConsultarClienteAPI(rut));
    }

    /// <summary>
    /// Looks up one client by rut. DataManager.clienteConsultado is reset to null first, so any
    /// failure leaves it null.
    /// </summary>
    public IEnumerator ConsultarClienteAPI(string _rut)
    {
        string uri = this.DEFAULT_API + CONSULTA_CLIENTE;
        CredencialesCliente dataToPost = new CredencialesCliente()
        {
            rut = _rut,
        };
        UnityWebRequest ClientesRequest = this.CreateRequestData(uri, RequestType.POST, dataToPost);
        yield return ClientesRequest.SendWebRequest();
        string jsonResponse = ClientesRequest.downloadHandler.text;
        // Resetting before parsing ensures listeners never see a client left over from an earlier
        // lookup.
        this.DataManager.clienteConsultado = null;
        try
        {
            JSONObject data = (JSONObject)SimpleJSON.JSON.Parse(jsonResponse);
            if (!data["success"].AsBool)
            {
                OffCargaScreen.Raise();
                RespuestaConsultaCliente.Raise((string)data["error"]);
            }
            else
            {
                
                try
                {
                    Cliente cl = new Cliente()
                    {
                        id = (int)(data["objetoGenerico"]["id"]),
                        id_rut = (string)(data["objetoGenerico"]["id_rut"]),
                        nombre = (string)(data["objetoGenerico"]["nombre"]),
                        fecha_alta = (string)(data["objetoGenerico"]["fecha_alta"]),
                        fecha_baja = (string)(data["objetoGenerico"]["fecha_baja"]),
                        estado = (bool)(data["objetoGenerico"]["estado"].AsBool),
                        posee_credito = (bool)(data["objetoGenerico"]["posee_credito"].AsBool),
                        id_credito = (int)(data["objetoGenerico"]["id_credito"]),
                        id_tipoCliente = (int)(data["objetoGenerico"]["id_tipoCliente"]),
                        email = (string)(data["objetoGenerico"]["email"]),
                        telefono_principal = (string)(data["objetoGenerico"]["telefono_principal"]),
                        id_direccion = (int)(data["objetoGenerico"]["id_direccion"]),
                        id_contacto = (int)(data["objetoGenerico"]["id_contacto"]),
                    };

                    // Assigned before the event fires, so handlers of RespuestaConsultaCliente can
                    // read the client.
                    this.DataManager.clienteConsultado = cl;

                    OffCargaScreen.Raise();
                    RespuestaConsultaCliente.Raise((string)data["mensaje"]);

                }
                catch (Exception ex)
                {
                    // This catch only logs. No event or modal is raised in that case, and
                    // clienteConsultado stays null.
                    Debug.Log($"Error {ex?.ToString()}");
                }


            }

        }
        catch (Exception ex)
        {

            OffCargaScreen.Raise();
            Modal.Raise($" Error : {ex.Message}");
        }

        ClientesRequest.Dispose();
    }

    public void ConsultarDatosPersona(string rut)
    {
        StartCoroutine(ConsultarDataPersonaAPI(rut));
    }

    public void ConsultarDatosEmpresa(string rut)
    {
        Debug.Log("ConsultarDatosEmpresa");
        StartCoroutine(ConsultarDataEmpresaAPI(rut));
    }

    /// <summary>
    /// Looks up company data by rut and stores it in DataManager.Instance.EmpresaConsultada, which
    /// is reset to null first.
    /// </summary>
    public IEnumerator ConsultarDataEmpresaAPI(string _rut)
    {
        string uri = this.DEFAULT_API + this.DATA_EMPRESA;
        CredencialesCliente dataToPost = new CredencialesCliente()
        {
            rut = _rut,
        };
        UnityWebRequest ClientesRequest = this.CreateRequestData(uri, RequestType.POST, dataToPost);
        yield return ClientesRequest.SendWebRequest();
        string jsonResponse = ClientesRequest.downloadHandler.text;
        DataManager.Instance.EmpresaConsultada = null;
        try
        {
            JSONObject data = (JSONObject)SimpleJSON.JSON.Parse(jsonResponse);
            if (!data["success"].AsBool)
            {
                OffCargaScreen.Raise();
                RespuestaConsultaCliente.Raise((string)data["error"]);
            }
            else
            {
                try
                {
                    // The server's flat fields are spread over a nested Empresa with its own
                    // Direccion and Contacto. The server's id_rut becomes rut_empresa.
                    Empresa empresa = new Empresa()
                    {
                        rut_empresa = (string)(data["objetoGenerico"]["id_rut"]),
                        razon_social = (string)(data["objetoGenerico"]["razon_social"]),
                        giro = (string)(data["objetoGenerico"]["giro"]),
                        direccion = new Direccion()
                        {
                            direccion = (string)(data["objetoGenerico"]["direccion"]),
                            comuna = (string)(data["objetoGenerico"]["comuna"]),
                            ciudad = (string)(data["objetoGenerico"]["ciudad"]),
                        },
                        contacto = new Contacto()
                        {
                            telefono_principal = (string)(data["objetoGenerico"]["telefono_principal"]),
                            telefono_secundario = (string)(data["objetoGenerico"]["telefono_secundario"]),
                            email = (string)(data["objetoGenerico"]["email"])
                        }
                    };

                    DataManager.Instance.EmpresaConsultada = empresa;

                    OffCargaScreen.Raise();
                    // Shares RespuestaConsultaCliente with the client lookup. It then raises
                    // RespuestaDatosEmpresa, so listeners can tell that company data is ready.
                    RespuestaConsultaCliente.Raise((string)data["mensaje"]);
                    RespuestaDatosEmpresa.Raise();

                }
                catch (Exception ex)
                {
                    Debug.Log($"Error {ex?.ToString()}");
                }


            }

        }
        catch (Exception ex)
        {

            OffCargaScreen.Raise();
            Modal.Raise($" Error : {ex.Message}");
        }

        ClientesRequest.Dispose();
    }

    public void AltaClienteParticular(ClienteParticular cp)
    {
        StartCoroutine(AltaOModificacionClienteParticularAPI(cp));
    }

    public void AltaClienteEmpresa(ClienteEmpresa ce)
    {
        StartCoroutine(AltaOModificacionClienteEmpresaAPI(ce));
    }

    /// <summary>
    /// Creates or updates a business client. On both server outcomes it shows a modal, and on
    /// success it raises AltaClientesExitosa. OffCargaScreen is raised only from the catch.
    /// </summary>
    public IEnumerator AltaOModificacionClienteEmpresaAPI(ClienteEmpresa ce)
    {
        string uri = this.DEFAULT_API + ALTA_CLIENTE_EMPRESA;
        UnityWebRequest ClientesRequest = this.CreateRequestData(uri, RequestType.POST, ce);
        yield return ClientesRequest.SendWebRequest();
        string jsonResponse = ClientesRequest.downloadHandler.text;
        try
        {
            JSONObject data = (JSONObject)SimpleJSON.JSON.Parse(jsonResponse);
            if (!data["success"].AsBool)
            {
                Modal.Raise((string)data["error"]);
            }
            else
            {
                Modal.Raise((string)data["mensaje"]);
                AltaClientesExitosa.Raise();
            }

        }
        catch (Exception ex)
        {

            OffCargaScreen.Raise();
            Modal.Raise($" Error : {ex.Message}");
        }

        ClientesRequest.Dispose();
    }

    /// <summary>
    /// Same flow for an individual client, posted to ALTA_CLIENTE_PERSONA, and it raises the same
    /// AltaClientesExitosa event.
    /// </summary>
    public IEnumerator AltaOModificacionClienteParticularAPI(ClienteParticular cp)
    {

        string uri = this.DEFAULT_API + ALTA_CLIENTE_PERSONA;
        UnityWebRequest ClientesRequest = this.CreateRequestData(uri, RequestType.POST, cp);
        yield return ClientesRequest.SendWebRequest();
        string jsonResponse = ClientesRequest.downloadHandler.text;
        try
        {
            JSONObject data = (JSONObject)SimpleJSON.JSON.Parse(jsonResponse);
            if (!data["success"].AsBool)
            {
                Modal.Raise((string)data["error"]);
            }
            else
            {
                Modal.Raise((string)data["mensaje"]);
                AltaClientesExitosa.Raise();
            }

        }
        catch (Exception ex)
        {

            OffCargaScreen.Raise();
            Modal.Raise($" Error : {ex.Message}");
        }

        ClientesRequest.Dispose();
    }
    #endregion
    /// <summary>
    /// Sends a GET to any route and logs the response, expecting a top-level JSON array.
    /// </summary>
    public IEnumerator TestURI(string route)
    {
        string uri = this.DEFAULT_API + route;
        UnityWebRequest ClientesRequest = this.CreateRequestData(uri, RequestType.GET);
        yield return ClientesRequest.SendWebRequest();

        // The cast sits outside the try, so a non-array response throws here. That ends the
        // coroutine before Dispose.
        JSONArray dataArray = (JSONArray)SimpleJSON.JSON.Parse(ClientesRequest.downloadHandler.text);
        try
        {
            Debug.Log(dataArray);
        }
        catch (Exception ex)
        {
            Debug.Log($"Error {ex?.ToString()}");
        }

        ClientesRequest.Dispose();
    }
}
