/*
 * Talks to the server about stock, stock locations, suppliers and discounts, each operation
 * following one pattern. A public wrapper starts a coroutine, and the coroutine builds a request
 * with CreateRequestData from DEFAULT_API plus an endpoint path, yields on SendWebRequest, then
 * parses the body with SimpleJSON and branches on its "success" field. Query methods clear a list
 * on DataManager.Instance, refill it from "objetoGenerico", then raise a "received" event. Write
 * methods raise a success event, and most also pass the server's "mensaje" to Modal. On both
 * kinds, a failure sends "error" or the caught exception text to Modal. The DataManager lists are
 * the shared state, so listeners should read them only after the matching event fires.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using SimpleJSON;
using static ApiController;

public partial class ApiController : MonoBehaviour
{
    /// <summary>
    /// Fetches the stock locations of one branch into
    /// DataManager.Instance.ubicacionStockConsultado. No public wrapper for it appears here, so it
    /// runs only when started as a coroutine from inside the class.
    /// </summary>
    private IEnumerator TraerUbicacionesPorSucursalAPI(int idSucursal)
    {
        // Plain concatenation adds no separator, so the endpoint string must carry any slash
        // between base and path, as the literal endpoint further down does.
        string uri = DEFAULT_API + TRAER_UBICACIONES_SUCURSAL;
        // The branch id is wrapped in a view model and handed to CreateRequestData as the POST
        // body object.
        IdSucursalViewModel dataToPost = new IdSucursalViewModel {IdSucursal = idSucursal};
        UnityWebRequest ubicacionRequest = CreateRequestData(uri, RequestType.POST, dataToPost);
        // The coroutine suspends here until the request finishes, so everything below runs in a
        // later frame. After this, only the response text is consulted.
        yield return ubicacionRequest.SendWebRequest();
        string jsonResponse = ubicacionRequest.downloadHandler.text;

        JSONNode rootNode = JSON.Parse(jsonResponse);
        
        // The list is emptied before the success check. A failed request therefore leaves it empty
        // rather than holding the previous branch's locations.
        DataManager.Instance.ubicacionStockConsultado.Clear();
        
        try
        {
            // Under SimpleJSON, a missing "success" key also reads as false, so a body without the
            // flag is treated as a failure.
            if (rootNode["success"].AsBool == false)
            {
                OffCargaScreen.Raise();
                // The string cast takes the node's text, so the server's error message is shown as
                // sent.
                Modal.Raise((string)rootNode["error"]);
            }
            else
            {
                JSONArray ubicacionesArray = rootNode["objetoGenerico"].AsArray;

                foreach (JSONNode ubicacionNode in ubicacionesArray)
                {
                    // Each array element becomes one UbicacionStock. An absent "id", "idSucursal"
                    // or "estado" reads as 0 or false rather than throwing.
                    UbicacionStock ubicacion = new UbicacionStock
                    {
                        Id = ubicacionNode["id"].AsInt,
                        NombreUbicacion = ubicacionNode["nombreUbicacion"],
                        IdSucursal = ubicacionNode["idSucursal"].AsInt,
                        Estado = ubicacionNode["estado"].AsBool
                    };
                    DataManager.Instance.ubicacionStockConsultado.Add(ubicacion);
                }
                // The event fires only after every element has been added, so listeners always see
                // the complete list.
                ListaUbicacionesRecibida.Raise();
            }
        }
        catch (Exception e)
        {
            // ToString includes the exception type and stack trace, and that same full text is
            // also what the user sees in the modal below.
            Debug.Log("Error " + e?.ToString());
            OffCargaScreen.Raise();
            Modal.Raise("Error " + e?.ToString());
        }
        // The catch does not rethrow, so this line is reached after both the success and the
        // failure path.
        ubicacionRequest.Dispose();
    }

    /*Stock*/
    public void AgregarStock(StockViewModel model)
    {
        // StartCoroutine returns at once; the outcome arrives later through
        // StockModificacionOAltaExitoso or Modal, never as a return value.
        StartCoroutine(AgregarStockAPI(model));
    }
    /// <summary>
    /// Posts the caller's StockViewModel unchanged. On success, the success event is raised before
    /// the server's message is shown, and OffCargaScreen is raised after the branch on both
    /// outcomes.
    /// </summary>
    private IEnumerator AgregarStockAPI(StockViewModel model)
    {
        string uri = DEFAULT_API + AGREGAR_STOCK;
        UnityWebRequest stockRequest = CreateRequestData(uri, RequestType.POST, model);
        yield return stockRequest.SendWebRequest();
        string jsonResponse = stockRequest.downloadHandler.text;
        try
        {
            // Usando SimpleJSON para parsear
            JSONObject data = (JSONObject)JSON.Parse(jsonResponse);
            
            if (!data["success"].AsBool)
            {
                Modal.Raise(data["error"]);
            }
            else
            { 
                StockModificacionOAltaExitoso.Raise();
                Modal.Raise(data["mensaje"]);
            }
            OffCargaScreen.Raise();
        }
        catch (Exception e)
        {
            OffCargaScreen.Raise();
            Modal.Raise("Error " + e?.ToString());
        }
        stockRequest.Dispose();
    }
    /*Mover Stock*/
    public void MoverStock(MoverStockViewModel model)
    {
        // Returns immediately; the move is confirmed only when StockModificacionOAltaExitoso is
        // raised, the same event used by stock creation and bulk update.
        StartCoroutine(MoverStockAPI(model));
    }
    /// <summary>
    /// Same request shape as AgregarStockAPI, but the whole parse runs inside the try. Here the
    /// request is released in a finally block.
    /// </summary>
    private IEnumerator MoverStockAPI(MoverStockViewModel model)
    {
        string uri = DEFAULT_API + MOVER_STOCK;
        UnityWebRequest stockRequest = CreateRequestData(uri, RequestType.POST, model);
        yield return stockRequest.SendWebRequest();
        string jsonResponse = stockRequest.downloadHandler.text;
        try
        {
            JSONNode rootNode = JSON.Parse(jsonResponse);
            
            if (rootNode["success"].AsBool == false)
            {
                OffCargaScreen.Raise();
                Modal.Raise((string)rootNode["error"]);
            }
            else
            {
                StockModificacionOAltaExitoso.Raise();
                Modal.Raise((string)rootNode["mensaje"]);
            }
            OffCargaScreen.Raise();
        }
        catch (Exception e)
        {
            Debug.Log("Error " + e?.ToString());
            OffCargaScreen.Raise();
            Modal.Raise("Error " + e?.ToString());
        }
        finally
        {
            // Placing Dispose in finally means the request is released even if Modal.Raise inside
            // the catch throws.
            stockRequest.Dispose();
        }
    }
    /*Obtener Stock Por Producto Y Sucursal*/
    public void ObtenerStockPorProductoYSucursal(int idProducto, int idSucursal)
    {
        // Both stock queries fill the same DataManager list and raise the same event. A listener
        // cannot tell from the event alone which query produced the data.
        StartCoroutine(ObtenerStockPorProductoYSucursalAPI(idProducto, idSucursal));
    }
    /// <summary>
    /// Queries stock rows for one product in one branch. Each response is handled synchronously in
    /// a single frame, so if two queries overlap, the list holds whichever response was processed
    /// last.
    /// </summary>
    private IEnumerator ObtenerStockPorProductoYSucursalAPI(int idProducto, int idSucursal)
    {
        string uri = DEFAULT_API + OBTENER_STOCK_POR_PRODUCTO_Y_SUCURSAL;
        IdProductoSucursalViewModel dataToPost = new IdProductoSucursalViewModel {IdProducto = idProducto, IdSucursal = idSucursal};
        UnityWebRequest stockRequest = CreateRequestData(uri, RequestType.POST, dataToPost);
        yield return stockRequest.SendWebRequest();
        string jsonResponse = stockRequest.downloadHandler.text;
        try
        {
            
            JSONNode rootNode = JSON.Parse(jsonResponse);
            
            // The clear sits inside the try and before the success check, so a server-side failure
            // leaves the list empty.
            DataManager.Instance.stockProductoConsultado.Clear();
            
            if (rootNode["success"].AsBool == false)
            {
                OffCargaScreen.Raise();
                Modal.Raise((string)rootNode["error"]);
            }
            else
            {
                JSONArray stockArray = rootNode["objetoGenerico"].AsArray; 

                foreach (JSONNode stockNode in stockArray)
                {
                    // The converter calls DateTime.Parse, which throws on a bad or missing date.
                    // Rows added before that point stay in the list, but StockRotacionRecibido is
                    // not raised.
                    StockResultado stockItem = ConvertirJSONAStockResultado(stockNode);
                    DataManager.Instance.stockProductoConsultado.Add(stockItem);
                }
                StockRotacionRecibido.Raise();
            }
        }
        catch (Exception e)
        {
            Debug.Log("Error " + e?.ToString());
            OffCargaScreen.Raise();
            // Only e.Message reaches the user here; the full exception goes to the log on the line
            // above.
            Modal.Raise("Error al asginar stock: " + e.Message);
        }
        stockRequest.Dispose();
    }
    /*Obtener Stock Por Producto Y Sucursal Y Ubicacion*/
    public void ObtenerStockPorProductoYSucursalYUbicacion(int idProducto, int idSucursal, int idUbicacionStock)
    {
        // Same as the product-and-branch query, with an extra location filter; it shares the same
        // result list and event.
        StartCoroutine(ObtenerStockPorProductoYSucursalYUbicacionAPI(idProducto, idSucursal, idUbicacionStock));
    }
    /// <summary>
    /// Adds IdUbicacionStock to the body. Everything after parsing matches
    /// ObtenerStockPorProductoYSucursalAPI, including clearing before the success check.
    /// </summary>
    private IEnumerator ObtenerStockPorProductoYSucursalYUbicacionAPI(int idProducto, int idSucursal, int idUbicacionStock)
    {
        string uri = DEFAULT_API + OBTENER_STOCK_POR_PRODUCTO_Y_SUCURSAL_Y_UBICACION;
        IdProductoSucursalUbicacionViewModel dataToPost = new IdProductoSucursalUbicacionViewModel {IdProducto = idProducto, IdSucursal = idSucursal, IdUbicacionStock = idUbicacionStock};
        UnityWebRequest stockRequest = CreateRequestData(uri, RequestType.POST, dataToPost);
        yield return stockRequest.SendWebRequest();
        string jsonResponse = stockRequest.downloadHandler.text;
        try
        {
            JSONNode rootNode = JSON.Parse(jsonResponse);
            DataManager.Instance.stockProductoConsultado.Clear();
            
            if (rootNode["success"].AsBool == false)
            {
                OffCargaScreen.Raise();
                Modal.Raise((string)rootNode["error"]);
            }
            else
            {
                JSONArray stockArray = rootNode["objetoGenerico"].AsArray; 

                foreach (JSONNode stockNode in stockArray)
                {
                    StockResultado stockItem = ConvertirJSONAStockResultado(stockNode);
                    DataManager.Instance.stockProductoConsultado.Add(stockItem);
                }
                StockRotacionRecibido.Raise();
            }
        }
        catch (Exception e)
        {
            Debug.Log("Error " + e?.ToString());
            OffCargaScreen.Raise();
            Modal.Raise("Error al obtener stock: " + e.Message);
        }
        stockRequest.Dispose();
    }
    /*Serializaro DeserializarStock*/
    private StockResultado ConvertirJSONAStockResultado(JSONNode stockNode)
    {
        // Maps one JSON stock row to StockResultado. Required numbers use AsInt, so a missing key
        // gives 0. Optional fields are guarded twice: under SimpleJSON an absent key compares
        // equal to null, and IsNull catches an explicit JSON null. Example: "idDocumento": null
        // yields IdDocumento == null, while "idDocumento": 15 yields 15. fechaModificacion has no
        // guard, so DateTime.Parse throws when it is absent or unparsable, and the exception
        // propagates to the calling coroutine.
        StockResultado stockResultado = new StockResultado
        {
            Id = stockNode["id"].AsInt,
            IdUbicacionStock = stockNode["idUbicacionStock"].AsInt,
            UbicacionStockNombre = stockNode["ubicacionStockNombre"] != null && !stockNode["ubicacionStockNombre"].IsNull 
                ? stockNode["ubicacionStockNombre"].Value 
                : null,
            IdProducto = stockNode["idProducto"].AsInt,
            IdSucursal = stockNode["idSucursal"].AsInt,
            Cantidad = stockNode["cantidad"].AsInt,
            StockCritico = stockNode["stockCritico"].AsInt,
            FechaModificacion = DateTime.Parse(stockNode["fechaModificacion"]),
            CantidadModificada = stockNode["cantidadModificada"].AsInt,
            CantidadAnterior = stockNode["cantidadAnterior"].AsInt,
            IdTipoOperacion = stockNode["idTipoOperacion"].AsInt,
            NombreOperacion = stockNode["nombreOperacion"] != null && !stockNode["nombreOperacion"].IsNull 
                ? stockNode["nombreOperacion"].Value 
                : null,
            IdDocumento = stockNode["idDocumento"] != null && !stockNode["idDocumento"].IsNull 
                ? stockNode["idDocumento"].AsInt 
                : (int?)null,
            NumeroDocumento = stockNode["numeroDocumento"] != null && !stockNode["numeroDocumento"].IsNull 
                ? stockNode["numeroDocumento"].AsInt 
                : (int?)null,
            NombreDocumento = stockNode["nombreDocumento"] != null && !stockNode["nombreDocumento"].IsNull 
                ? stockNode["nombreDocumento"].Value 
                : null,
            IdColaborador = stockNode["idColaborador"] != null && !stockNode["idColaborador"].IsNull 
                ? stockNode["idColaborador"].AsInt 
                : (int?)null,
            Comentario = stockNode["comentario"] != null && !stockNode["comentario"].IsNull 
                ? stockNode["comentario"].Value 
                : null
          };
        return stockResultado;
    }
    public void ActualizarStockMultiple(ListaStockParaActualizarViewModel model)
    {
        // Sends many stock updates in one request; completion is signalled through
        // StockModificacionOAltaExitoso.
        StartCoroutine(ActualizarStockMultipleAPI(model));
    }
    /// <summary>
    /// Posts the whole ListaStockParaActualizarViewModel in one request. On success no modal is
    /// shown; only the success event and a log line follow.
    /// </summary>
    private IEnumerator ActualizarStockMultipleAPI(ListaStockParaActualizarViewModel model)
    {
        string uri = DEFAULT_API + ACTUALIZAR_STOCK_MULTIPLE;
        UnityWebRequest request = CreateRequestData(uri, RequestType.POST, model);
        yield return request.SendWebRequest();
        string jsonResponse = request.downloadHandler.text;
        try
        { 
            JSONNode rootNode = JSON.Parse(jsonResponse);
            
            if (rootNode["success"].AsBool == false)
            {
                OffCargaScreen.Raise();
                // On failure this method logs a warning and shows the server's error in a modal.
                Debug.LogWarning("Problema al Actualizar Stock");
                Modal.Raise((string)rootNode["error"]);
            }
            else
            {
                // This shares its success event with AgregarStockAPI and MoverStockAPI, so
                // listeners react the same way to single and bulk changes.
                StockModificacionOAltaExitoso.Raise();
                Debug.LogWarning("StockActualziadoExitosamente");
            }
        }
        catch (Exception e)
        {
            Debug.Log("Error " + e?.ToString());
            OffCargaScreen.Raise();
            Modal.Raise("Error " + e?.ToString());
        }
        request.Dispose();
    }
    /*Proveedores*/ 
    /*Traer Proveerdores Por Producto por Sucursal*/
    public void TraerProveedoresPorProducto(int idProducto)
    {
        // Results land in DataManager.Instance.proveedoresProductoConsultados as supplier ids
        // only, not full supplier records.
        StartCoroutine(TraerProveedoresPorProductoAPI(idProducto));
    }
    /// <summary>
    /// Retrieves the ids of the suppliers linked to one product. The response array is expected to
    /// hold bare numbers rather than objects.
    /// </summary>
    private IEnumerator TraerProveedoresPorProductoAPI(int idProducto)
    {
        string uri = DEFAULT_API + GET_PROVEEDORES_POR_PRODUCTO;
        UnityWebRequest request = CreateRequestData(uri, RequestType.POST, new IdProductoViewModel{IdProducto = idProducto});
        yield return request.SendWebRequest();
        string jsonResponse = request.downloadHandler.text;
        
        JSONNode rootNode = JSON.Parse(jsonResponse);
        
        // The list is emptied before the success check, so any failure leaves no ids from an
        // earlier product behind.
        DataManager.Instance.proveedoresProductoConsultados.Clear();
        
        try
        {
            if (rootNode["success"].AsBool == false)
            {
                OffCargaScreen.Raise();
                Modal.Raise((string)rootNode["error"]);
            }
            else
            {
                JSONArray proveedoresArray = rootNode["objetoGenerico"].AsArray;

                foreach (JSONNode proveedorNode in proveedoresArray)
                {
                    // Each element is read directly as an int: a response of [3, 7] adds 3 and
                    // then 7 to the list.
                    int idProveedor = proveedorNode.AsInt;

                    DataManager.Instance.proveedoresProductoConsultados.Add(idProveedor);
                }
                // The event follows the loop, so listeners see every id at once.
                ListaProveedoresProductoRecibida.Raise();
                Debug.Log("Rescate de IDs de Proveedores Exitoso");
            }
        }
        catch (Exception e)
        {
            Debug.Log("Error " + e?.ToString());
            OffCargaScreen.Raise();
            Modal.Raise("Error " + e?.ToString());
        }
        request.Dispose();
    }
    
    /*Alta o Modificacion Proveedor*/
    public void AgregarOModificarProveedor(AgregarOModificarProveedorViewModel viewModel)
    {
        // The outcome is reported through ProveedorModificacionOAltaExitoso or Modal.
        StartCoroutine(AgregarOModificarProveedorAPI(viewModel));
    }
    /// <summary>
    /// Posts the supplier view model. On success only the event is raised and a log line written;
    /// the server's "mensaje" is not displayed.
    /// </summary>
    private IEnumerator AgregarOModificarProveedorAPI(AgregarOModificarProveedorViewModel viewModel)
    {
        string uri = DEFAULT_API + POST_AGREGAR_O_MODIFICAR_PROVEEDOR;
        UnityWebRequest request = CreateRequestData(uri, RequestType.POST, viewModel);
        yield return request.SendWebRequest();
        string jsonResponse = request.downloadHandler.text;
        
        JSONNode rootNode = JSON.Parse(jsonResponse);
        try
        {
            if (rootNode["success"].AsBool == false)
            {
                OffCargaScreen.Raise();
                Modal.Raise((string)rootNode["error"]);
            }
            else
            {
                ProveedorModificacionOAltaExitoso.Raise();
                Debug.Log("Alta o Modificación del Proveedor Exitoso");
            }
        }
        catch (Exception e)
        {
            Debug.Log("Error " + e?.ToString());
            OffCargaScreen.Raise();
            Modal.Raise("Error " + e?.ToString());
        }
        request.Dispose();
    }
    /*Listar Proveedores*/
    public void ListarProveedores()
    {
        // The wrapper name differs from the coroutine's, but both cover the full supplier list.
        StartCoroutine(TraerTodosLosProveedoresAPI());
    }
    /// <summary>
    /// Loads every supplier with a GET and no body, replacing DataManager.Instance.proveedores. The
    /// finally block reports completion to DataManager whatever happens inside the try.
    /// </summary>
    private IEnumerator TraerTodosLosProveedoresAPI()
    {
        string uri = DEFAULT_API + GET_PROVEEDORES;
        UnityWebRequest request = CreateRequestData(uri, RequestType.GET, null);
        yield return request.SendWebRequest();
        string jsonResponse = request.downloadHandler.text;
        
        JSONNode rootNode = JSON.Parse(jsonResponse);
        // The list is cleared before the success flag is read, so a failure leaves it empty.
        DataManager.Instance.proveedores.Clear();
        
        try
        {
            if (rootNode["success"].AsBool == false)
                Modal.Raise((string)rootNode["error"]);
            else
            {
                JSONArray proveedoresArray = rootNode["objetoGenerico"].AsArray;

                foreach (JSONNode proveedorNode in proveedoresArray)
                {
            
                    // The list stays null when the key is absent or not an array.
                    // IdProductosProveedor can therefore be null, meaning no product data, or an
                    // empty list, meaning an empty array was sent.
                    List<int> productosProveedorList = null;

                    // Verifica si el nodo 'idProductosProveedor' existe y es un array.
                    if (proveedorNode["idProductosProveedor"] != null && proveedorNode["idProductosProveedor"].IsArray)
                    {
                        productosProveedorList = new List<int>();
                        JSONArray productosArray = proveedorNode["idProductosProveedor"].AsArray;
                        foreach (JSONNode productoIdNode in productosArray)
                        {
                            productosProveedorList.Add(productoIdNode.AsInt);
                        }
                    }

                    // The nested Empresa, Direccion and Contacto objects are read by chained
                    // indexers. Their JSON keys, including the snake_case names, must match these
                    // strings exactly.
                    Proveedor proveedor = new Proveedor
                    {
                        Id = proveedorNode["id"].AsInt,
                        Empresa = new Empresa
                        {
                            rut_empresa = proveedorNode["empresa"]["rut_empresa"],
                            razon_social = proveedorNode["empresa"]["razon_social"],
                            giro = proveedorNode["empresa"]["giro"],
                            direccion = new Direccion
                            {
                                direccion = proveedorNode["empresa"]["direccion"]["direccion"],
                                comuna = proveedorNode["empresa"]["direccion"]["comuna"],
                                ciudad = proveedorNode["empresa"]["direccion"]["ciudad"]
                            },
                            contacto = new Contacto
                            {
                                telefono_principal = proveedorNode["empresa"]["contacto"]["telefono_principal"],
                                telefono_secundario = proveedorNode["empresa"]["contacto"]["telefono_secundario"],
                                email = proveedorNode["empresa"]["contacto"]["email"]
                            }
                        },
                        IdProductosProveedor = productosProveedorList,
                        Estado = proveedorNode["estado"].AsBool
                    };

                    DataManager.Instance.proveedores.Add(proveedor);
                }
                // Here OffCargaScreen is raised before the list event, and only once every
                // supplier has been added.
                OffCargaScreen.Raise();
                ListaProveedoresRecibida.Raise();
            }
        }
        catch (Exception e)
        {
            Debug.Log("Error " + e?.ToString());
            OffCargaScreen.Raise();
            Modal.Raise("Error " + e?.ToString());
        }
        finally
        {
            // Because this sits in finally, CompletarTarea runs once per handled response on the
            // success, failure and exception paths alike.
            DataManager.Instance.CompletarTarea();
        }
        request.Dispose();
    }
    
    /*Descuentos*/
     
    /*Descuentos Sucursal*/
    public void  ObtenerDescuentosActivosPorSucursal(int idSucursal)
    {
        // Fills DataManager.Instance.descuentosSucursal and raises DescuentosSucursalRecibidos
        // when the server succeeds.
        StartCoroutine(ObtenerDescuentosActivosPorSucursalAPI(idSucursal));
    }
    /// <summary>
    /// Public, so another coroutine can yield on it directly and resume after the discounts are
    /// stored. Unlike the stock queries, the list is cleared only on success, so a failure keeps
    /// the previous discounts.
    /// </summary>
    public IEnumerator ObtenerDescuentosActivosPorSucursalAPI(int idSucursal)
    {
        string uri = DEFAULT_API + "/api/Descuento/ObtenerDescuentosActivosPorSucursal";
        IdSucursalViewModel model = new IdSucursalViewModel { IdSucursal = idSucursal };
        UnityWebRequest request = CreateRequestData(uri, RequestType.POST, model);

        yield return request.SendWebRequest();

        string jsonResponse = request.downloadHandler.text;
        try
        {
            JSONObject data = (JSONObject)JSON.Parse(jsonResponse);
            if (!data["success"].AsBool)
            {
                Modal.Raise(data["error"]);
            }
            else
            {
                DataManager.Instance.descuentosSucursal.Clear();
                JSONArray descuentosArray = data["objetoGenerico"].AsArray;
                foreach (JSONNode descuentoNode in descuentosArray)
                {
                    // Start and end dates become null on an explicit JSON null, which lets an
                    // open-ended discount, with sinTermino true, have no end date.
                    // fechaModificacion has no such check.
                    Descuento descuento = new Descuento
                    {
                        Id = descuentoNode["id"].AsInt,
                        IdSucursal = descuentoNode["idSucursal"].AsInt,
                        FechaInicio = descuentoNode["fechaInicio"].IsNull ? (DateTime?)null : descuentoNode["fechaInicio"].AsDateTime,
                        FechaTermino = descuentoNode["fechaTermino"].IsNull ? (DateTime?)null : descuentoNode["fechaTermino"].AsDateTime,
                        FechaModificacion = descuentoNode["fechaModificacion"].AsDateTime,
                        SinTermino = descuentoNode["sinTermino"].AsBool,
                        NombreDescuento = descuentoNode["nombreDescuento"],
                        Estado = descuentoNode["estado"].AsBool,
                        PorcentajeDescuento = descuentoNode["porcentajeDescuento"].AsFloat
                    };
                    DataManager.Instance.descuentosSucursal.Add(descuento);
                }
                // Raised after the loop, so the list is complete when listeners run.
                DescuentosSucursalRecibidos.Raise();
            }
        }
        catch (Exception e)
        {
            Modal.Raise("Error al obtener los descuentos activos por sucursal: " + e.Message);
        }
        finally 
        {
            // In these discount coroutines OffCargaScreen is raised from finally, once on every
            // path, instead of inside each branch.
            OffCargaScreen.Raise();
        }
        request.Dispose();
    }
    public void CrearDescuentoSucursal(ViewModelDescuentoSucursal model)
    {
        // The result comes back through DescuentoSucursalCreacionExitosa or Modal.
        StartCoroutine(CrearDescuentoSucursalAPI(model));
    }
    /// <summary>
    /// Posts the model as is. On success the server's message is shown before the success event is
    /// raised, the reverse of the order used in AgregarStockAPI.
    /// </summary>
    public IEnumerator CrearDescuentoSucursalAPI(ViewModelDescuentoSucursal model)
    {
        string uri = DEFAULT_API + ALTA_DESCUENTO_SUCURSAL;
        UnityWebRequest request = CreateRequestData(uri, RequestType.POST, model);

        yield return request.SendWebRequest();

        string jsonResponse = request.downloadHandler.text;
        try
        {
            JSONObject data = (JSONObject)JSON.Parse(jsonResponse);
            if (!data["success"].AsBool)
            {
                Modal.Raise(data["error"]);
            }
            else
            {
                Modal.Raise(data["mensaje"]);
                DescuentoSucursalCreacionExitosa.Raise();
            }
        }
        catch (Exception e)
        {
            Modal.Raise("Error al crear el descuento y relacionarlo con la sucursal: " + e.Message);
        }
        finally
        {
            OffCargaScreen.Raise();
        }
        request.Dispose();
    }
    /*Descuentos Producto*/
    public void CrearDescuentoYRelacionarProducto(CrearDescuentoYRelacionarProductoViewModel model)
    {
        // The result comes back through DescuentoProductoCreacionOModificacionExitoso or Modal.
        StartCoroutine(CrearDescuentoYRelacionarProductoAPI(model));
    }
    /// <summary>
    /// Same flow as CrearDescuentoSucursalAPI with its own endpoint, error text and success event.
    /// </summary>
    public IEnumerator CrearDescuentoYRelacionarProductoAPI(CrearDescuentoYRelacionarProductoViewModel model)
    {
        string uri = DEFAULT_API + ALTA_DESCUENTO_PRODUCTO;
        UnityWebRequest request = CreateRequestData(uri, RequestType.POST, model);

        yield return request.SendWebRequest();

        string jsonResponse = request.downloadHandler.text;
        try
        {
            JSONObject data = (JSONObject)JSON.Parse(jsonResponse);
            if (!data["success"].AsBool)
            {
                Modal.Raise(data["error"]);
            }
            else
            {
                Modal.Raise(data["mensaje"]);
                DescuentoProductoCreacionOModificacionExitoso.Raise();
            }
        }
        catch (Exception e)
        {
            Modal.Raise("Error al crear el descuento y relacionarlo con el producto: " + e.Message);
        }
        finally
        {
            OffCargaScreen.Raise();
        }
        request.Dispose();
    }

    /*Descuentos Servicio*/
    public void CrearDescuentoYRelacionarServicio(CrearDescuentoYRelacionarServicioViewModel model)
    {
        // The result comes back through DescuentoServicioCreacionOModificacionExitoso or Modal.
        StartCoroutine(CrearDescuentoYRelacionarServicioAPI(model));
    }
    /// <summary>
    /// Same flow as the product variant, differing only in endpoint, view model, error text and
    /// event.
    /// </summary>
    public IEnumerator CrearDescuentoYRelacionarServicioAPI(CrearDescuentoYRelacionarServicioViewModel model)
    {
        string uri = DEFAULT_API + ALTA_DESCUENTO_SERVICIO;
        UnityWebRequest request = CreateRequestData(uri, RequestType.POST, model);

        yield return request.SendWebRequest();

        string jsonResponse = request.downloadHandler.text;
        try
        {
            JSONObject data = (JSONObject)JSON.Parse(jsonResponse);
            if (!data["success"].AsBool)
            {
                Modal.Raise(data["error"]);
            }
            else
            {
                Modal.Raise(data["mensaje"]);
                DescuentoServicioCreacionOModificacionExitoso.Raise();
            }
        }
        catch (Exception e)
        {
            Modal.Raise("Error al crear el descuento y relacionarlo con el servicio: " + e.Message);
        }
        finally
        {
            OffCargaScreen.Raise();
        }
        request.Dispose();
    }
    /*Descuentos Generico*/
    public void CrearOModificarDescuento(Descuento model)
    {
        // The Descuento itself is the request body; no wrapper view model is built.
        StartCoroutine(CrearOModificarDescuentoAPI(model));
    }
    /// <summary>
    /// The client does not decide between creating and modifying. It only reads the server's
    /// success flag and raises DescuentoCreacionOModificacionExitoso on success.
    /// </summary>
    public IEnumerator CrearOModificarDescuentoAPI(Descuento model)
    {
        string uri = DEFAULT_API + ALTA_DESCUENTO;
        UnityWebRequest request = CreateRequestData(uri, RequestType.POST, model);

        yield return request.SendWebRequest();

        string jsonResponse = request.downloadHandler.text;
        try
        {
            JSONObject data = (JSONObject)JSON.Parse(jsonResponse);
            if (!data["success"].AsBool)
            {
                Modal.Raise(data["error"]);
            }
            else
            {
                Modal.Raise(data["mensaje"]);
                DescuentoCreacionOModificacionExitoso.Raise();
            }
        }
        catch (Exception e)
        {
            Modal.Raise("Error al crear/modificar descuento: " + e.Message);
        }
        finally 
        {
            OffCargaScreen.Raise();
        }
        request.Dispose();
    }
    /*Dar de Baja Descuento*/
    public void DarBajaDescuento(int idDescuento)
    {
        // Only the id is needed; it is wrapped in IdDescuentoViewModel by the coroutine.
        StartCoroutine(DarBajaDescuentoAPI(idDescuento));
    }
    /// <summary>
    /// Reports through DescuentoBajaExitosa or Modal, with OffCargaScreen raised in finally as in
    /// the other discount calls.
    /// </summary>
    public IEnumerator DarBajaDescuentoAPI(int idDescuento)
    {
        string uri = DEFAULT_API + BAJA_DESCUENTO;
        IdDescuentoViewModel model = new IdDescuentoViewModel {IdDescuento = idDescuento};
        UnityWebRequest request = CreateRequestData(uri, RequestType.POST, model);

        yield return request.SendWebRequest();
        string jsonResponse = request.downloadHandler.text;
        try
        {
            JSONObject data = (JSONObject)JSON.Parse(jsonResponse);
            if (!data["success"].AsBool)
            {
                Modal.Raise(data["error"]);
            }
            else
            {
                Modal.Raise(data["mensaje"]);
                DescuentoBajaExitosa.Raise();
            }
        }
        catch (Exception e)
        {
            Modal.Raise("Error al dar de baja el descuento: " + e.Message);
        }
        finally 
        {
            OffCargaScreen.Raise();
        }
        request.Dispose();
    }
    /*Descuentos Producto Obtener*/
    public void ObtenerDescuentosProductosPorSucursal(int idSucursal)
    {
        // Fills DataManager.Instance.descuentosProductos and raises DescuentosProductosRecibidos.
        StartCoroutine(ObtenerDescuentosProductosPorSucursalAPI(idSucursal));
    }
    /// <summary>
    /// Lists the active product discounts of one branch. Unlike the branch-discount reader, the
    /// dates here are read with no null check. The catch shows a fixed message and does not use the
    /// exception's details.
    /// </summary>
    public IEnumerator ObtenerDescuentosProductosPorSucursalAPI(int idSucursal)
    {
        string uri = DEFAULT_API+LISTA_DESCUENTOS_PRODUCTOS_ACTIVOS;
        IdSucursalViewModel model = new IdSucursalViewModel { IdSucursal = idSucursal };
        UnityWebRequest request = CreateRequestData(uri, RequestType.POST, model);

        yield return request.SendWebRequest();

        string jsonResponse = request.downloadHandler.text;
        try
        {
            JSONObject data = (JSONObject)JSON.Parse(jsonResponse);
            if (!data["success"].AsBool)
            {
                Modal.Raise(data["error"]);
            }
            else
            {
                // Clearing only after success keeps the previous product discounts when the server
                // reports a failure or the root is not an object.
                DataManager.Instance.descuentosProductos.Clear();
                JSONArray descuentosArray = data["objetoGenerico"].AsArray;
                foreach (JSONNode descuentoNode in descuentosArray)
                {
                    DescuentoProductoViewModel descuento = new DescuentoProductoViewModel
                    {
                        IdDescuentoProducto = descuentoNode["idDescuentoProducto"].AsInt,
                        IdDescuento = descuentoNode["idDescuento"].AsInt,
                        NombreDescuento = descuentoNode["nombreDescuento"],
                        PorcentajeDescuento = descuentoNode["porcentajeDescuento"].AsFloat,
                        FechaInicio = descuentoNode["fechaInicio"].AsDateTime,
                        FechaTermino = descuentoNode["fechaTermino"].AsDateTime,
                        IdProducto = descuentoNode["idProducto"].AsInt,
                        NombreProducto = descuentoNode["nombreProducto"],
                        DescripcionProducto = descuentoNode["descripcionProducto"],
                    };
                    DataManager.Instance.descuentosProductos.Add(descuento);
                }
                // Raised once all rows have been added.
                DescuentosProductosRecibidos.Raise();
            }
        }
        catch (Exception e)
        {
            Modal.Raise("Error al obtener descuentos de productos, por favor reintente la operacion.");
        }
        finally 
        {
            OffCargaScreen.Raise();
        }
        request.Dispose();
    }
    public void ObtenerDescuentosServiciosPorSucursal(int idSucursal)
    {
        // StartCoroutine returns immediately, so the caller gets nothing back from this call and
        // must wait for the coroutine's later effects.
        StartCoroutine(ObtenerDescuentosServiciosPorSucursalAPI(idSucursal));
    }
}
