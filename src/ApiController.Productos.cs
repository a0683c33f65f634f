/*
 * Talks to a web API from a Unity MonoBehaviour to read and write product-related data, using
 * coroutines that send a UnityWebRequest, wait for it to finish, then parse the JSON reply with
 * SimpleJSON. Each list call (collaborators, products, products per branch, brands, measures,
 * origins) first empties the matching DataManager.Instance collection. When "success" is true it
 * refills the collection from the "objetoGenerico" array and raises a matching "Recibida" event;
 * otherwise it passes the server's "error" text to Modal. Create, update and bulk-upload calls
 * post a model and show "mensaje" or "error", raising a success event on success. Two download
 * calls write an xlsx body to a path the user picks. Public void wrappers start most coroutines,
 * while TraerColaboradores and the public IEnumerator methods can also be handed to StartCoroutine
 * directly.
 */
using Newtonsoft.Json;
using SFB;
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Authentication;
using UnityEngine;
using UnityEngine.Networking;

public partial class ApiController : MonoBehaviour
{
    /// <summary>
    /// There is no void wrapper for this coroutine, so a caller must start it with StartCoroutine.
    /// It reads the reply body and rebuilds DataManager.Instance.colaboradores from it.
    /// </summary>
    public IEnumerator TraerColaboradores()
    {
        string uri = DEFAULT_API + GET_COLABORADORES;
        // Sends a GET with a null body argument.
        UnityWebRequest colaboradoresRequest = CreateRequestData(uri, RequestType.GET, null);
        // The coroutine suspends here until the request finishes, whether it succeeds or fails.
        // The body is read afterwards without checking request.result.
        yield return colaboradoresRequest.SendWebRequest();

        string jsonResponse = colaboradoresRequest.downloadHandler.text;
        JSONNode rootNode = JSON.Parse(jsonResponse);

        // The list is emptied before "success" is checked. A server-side failure therefore leaves
        // it empty rather than holding the previous contents.
        DataManager.Instance.colaboradores.Clear();

        try
        {
            // The array is read before the success check. When "success" is false, it is never
            // used.
            JSONArray dataArray = rootNode["objetoGenerico"].AsArray;

            // On a server-reported failure, no collaborators are added and
            // ListaColaboradoresRecibida is not raised. The loading overlay is closed and the
            // error text goes to Modal.
            if (!rootNode["success"].AsBool)
            {
                OffCargaScreen.Raise();
                Modal.Raise(rootNode["error"]);
            }
            else
            {
                try
                {
                    foreach (JSONNode colaboradorNode in dataArray)
                    {
                        // Builds the full object graph from nested keys: persona with its contacto
                        // and direccion, cargo, and sucursal with its own direccion and contacto.
                        // Every nested object is constructed even when its key is absent.
                        // fecha_baja becomes null when the node compares equal to null.
                        // DateTime.Parse on fecha_alta throws on text it cannot read, which jumps
                        // to the inner catch.
                        Colaborador colaborador = new Colaborador
                        {
                            id = colaboradorNode["id"].AsInt,
                            rut_persona = colaboradorNode["rut_persona"],
                            fecha_alta = DateTime.Parse(colaboradorNode["fecha_alta"]),
                            fecha_baja = colaboradorNode["fecha_baja"] != null
                                ? DateTime.Parse(colaboradorNode["fecha_baja"])
                                : (DateTime?)null,
                            password = colaboradorNode["password"],
                            id_cargo = colaboradorNode["id_cargo"].AsInt,
                            id_permisos = colaboradorNode["id_permisos"].AsInt,
                            estado = colaboradorNode["estado"].AsBool,
                            id_sucursal = colaboradorNode["id_sucursal"].AsInt,
                            Persona = new Persona
                            {
                                rut_persona = colaboradorNode["persona"]["rut_persona"],
                                nombre_completo = colaboradorNode["persona"]["nombre_completo"],
                                fecha_nacimiento = colaboradorNode["persona"]["fecha_nacimiento"],
                                id_direccion = colaboradorNode["persona"]["id_direccion"].AsInt,
                                id_contacto = colaboradorNode["persona"]["id_contacto"].AsInt,
                                Contacto = new Contacto
                                {
                                    telefono_principal = colaboradorNode["persona"]["contacto"]["telefono_principal"],
                                    telefono_secundario = colaboradorNode["persona"]["contacto"]["telefono_secundario"],
                                    email = colaboradorNode["persona"]["contacto"]["email"]
                                },
                                Direccion = new Direccion
                                {
                                    direccion = colaboradorNode["persona"]["direccion"]["direccion"],
                                    comuna = colaboradorNode["persona"]["direccion"]["comuna"],
                                    ciudad = colaboradorNode["persona"]["direccion"]["ciudad"]
                                }
                            },
                            Cargo = new Cargo
                            {
                                id = colaboradorNode["cargo"]["id"].AsInt,
                                cargo = colaboradorNode["cargo"]["cargo"]
                            },
                            Sucursal = new Sucursal
                            {
                                id = colaboradorNode["sucursal"]["id"].AsInt,
                                Nombre = colaboradorNode["sucursal"]["nombre"],
                                Direccion = new Direccion
                                {
                                    direccion = colaboradorNode["sucursal"]["direccion"]["direccion"],
                                    comuna = colaboradorNode["sucursal"]["direccion"]["comuna"],
                                    ciudad = colaboradorNode["sucursal"]["direccion"]["ciudad"]
                                },
                                Contacto = new Contacto
                                {
                                    telefono_principal = colaboradorNode["sucursal"]["contacto"]["telefono_principal"],
                                    telefono_secundario = colaboradorNode["sucursal"]["contacto"]["telefono_secundario"],
                                    email = colaboradorNode["sucursal"]["contacto"]["email"]
                                }
                            }
                        };

                        // Items are added one by one. If parsing fails partway, the collaborators
                        // added before the failure stay in the list.
                        DataManager.Instance.colaboradores.Add(colaborador);
                    }

                    // The overlay closes and the list-received event fires only after every
                    // element has parsed. Any exception in the loop skips both lines and goes to
                    // the catch below.
                    OffCargaScreen.Raise();
                    ListaColaboradoresRecibida.Raise();
                }
                catch (Exception ex)
                {
                    // The inner catch logs the full exception, including its stack trace, and
                    // shows that same text in Modal.
                    Debug.Log("Error " + ex?.ToString());
                    OffCargaScreen.Raise();
                    Modal.Raise("Error " + ex?.ToString());
                }
            }
        }
        catch (Exception ex)
        {
            // The outer catch handles exceptions raised outside the inner try, such as while
            // reading the root nodes. It shows only the exception's Message.
            OffCargaScreen.Raise();
            Modal.Raise(" Error : " + ex.Message);
        }
        finally
        {
            // The finally block runs CompletarTarea on every path through the try: success, server
            // error or exception.
            DataManager.Instance.CompletarTarea();
        }

        
        // Releases the request after the reply has been fully handled.
        colaboradoresRequest.Dispose();
    }

    /// <summary>
    /// Returns at once. The result arrives later through ListaProductosRecibida or Modal.
    /// </summary>
    public void ListarTodosLosProductos()
    {
        StartCoroutine(ListarTodosLosProductosAPI());
    }

    private IEnumerator ListarTodosLosProductosAPI()
    {
        string uri = DEFAULT_API + LISTAR_TODOS_LOS_PRODUCTOS;

        // Unlike most calls in this file, the request is built directly with UnityWebRequest.Get
        // rather than through CreateRequestData.
        var productosRequest = UnityWebRequest.Get(uri);

        yield return productosRequest.SendWebRequest();

        string jsonResponse = productosRequest.downloadHandler.text;
        JSONNode rootNode = JSON.Parse(jsonResponse);
        // Emptied before the success check, as in the other list calls.
        DataManager.Instance.productos.Clear();

        try
        {
            
            if (!rootNode["success"].AsBool)
            {
                OffCargaScreen.Raise();
                Modal.Raise(rootNode["error"]);
            }
            else
            {
                JSONArray productosArray = rootNode["objetoGenerico"].AsArray;

                // Each element of objetoGenerico becomes one Producto appended to
                // DataManager.Instance.productos.
                foreach (JSONNode productoNode in productosArray)
                {
                    // JSON nulls map differently per field. The codes and Medida become null,
                    // NombreCorto and DescripcionProducto become empty strings, the ids become
                    // null, and the dates become DateTime.MinValue. For example, {"idMarca": null,
                    // "fechaAlta": null} yields IdMarca == null and FechaAlta ==
                    // DateTime.MinValue. Oems and NumerosParte keep each array element's string
                    // value, so ["A1","B2"] becomes a two-item list.
                    Producto producto = new Producto
                    {
                        Id = productoNode["id"].AsInt,
                        CodigoInterno = productoNode["codigoInterno"].IsNull ? null : productoNode["codigoInterno"],
                        CodigoProveedor = productoNode["codigoProveedor"].IsNull ? null : productoNode["codigoProveedor"],
                        CodigoReferencia = productoNode["codigoReferencia"].IsNull ? null : productoNode["codigoReferencia"],
                        NombreCorto = productoNode["nombreCorto"].IsNull ? string.Empty : productoNode["nombreCorto"],
                        DescripcionProducto = productoNode["descripcionProducto"].IsNull ? string.Empty : productoNode["descripcionProducto"],
                        IdMarca = productoNode["idMarca"].IsNull ? (int?)null : productoNode["idMarca"].AsInt,
                        IdOrigen = productoNode["idOrigen"].IsNull ? (int?)null : productoNode["idOrigen"].AsInt,
                        IdCategoria = productoNode["idCategoria"].IsNull ? (int?)null : productoNode["idCategoria"].AsInt,
                        IdSubcategoria = productoNode["idSubcategoria"].IsNull ? (int?)null : productoNode["idSubcategoria"].AsInt,
                        FechaAlta = productoNode["fechaAlta"].IsNull ? DateTime.MinValue : DateTime.Parse(productoNode["fechaAlta"]),
                        FechaModificacion = productoNode["fechaModificacion"].IsNull ? DateTime.MinValue : DateTime.Parse(productoNode["fechaModificacion"]),
                        Estado = productoNode["estado"].AsBool,
                        Medida = productoNode["medida"].IsNull ? null : productoNode["medida"],
                        Oems = productoNode["oems"].IsNull ? null : productoNode["oems"].AsArray.Children.Select(node => node.Value).ToList(),
                        NumerosParte = productoNode["numerosParte"].IsNull ? null : productoNode["numerosParte"].AsArray.Children.Select(node => node.Value).ToList(),
                    };

                    DataManager.Instance.productos.Add(producto);
                }

                // This runs only on the success branch. The error branch and the catch close the
                // overlay themselves.
                OffCargaScreen.Raise();
                ListaProductosRecibida.Raise();
            }

        }
        catch (Exception ex)
        {
            // A single catch covers both the success check and the whole loop. A bad date in any
            // element stops the loop, keeping the products already added.
            Debug.Log("Error " + ex?.ToString());
            OffCargaScreen.Raise();
            Modal.Raise("Error " + ex?.ToString());
        }
        // Reached on every path, because the catch handles all exceptions from the parse.
        productosRequest.Dispose();

    }

    /// <summary>
    /// The branch id passed here becomes the only field of the POST model.
    /// </summary>
    public void ListarProductosNegocio(int idSucursal)
    {
        StartCoroutine(ListarProductosNegocioAPI(idSucursal));
    }

    private IEnumerator ListarProductosNegocioAPI(int idSucursal)
    {
        string uri = DEFAULT_API + TRAER_PRODUCTOS_NEGOCIO;
        // Wraps the branch id in the request model sent as the POST body.
        TraerProductosNegocioViewModel viewModel = new TraerProductosNegocioViewModel
        {
            IdSucursal = idSucursal
        };
        UnityWebRequest productosRequest = CreateRequestData(uri, RequestType.POST, viewModel);

        yield return productosRequest.SendWebRequest();

        string jsonResponse = productosRequest.downloadHandler.text;
        JSONNode rootNode = JSON.Parse(jsonResponse);
        // Fills productosVenta, a separate collection from productos, so the two listings do not
        // overwrite each other.
        DataManager.Instance.productosVenta.Clear();

        try
        {
            if (!rootNode["success"].AsBool)
            {
                OffCargaScreen.Raise();
                Modal.Raise(rootNode["error"]);
            }
            else
            {
                JSONArray productosArray = rootNode["objetoGenerico"].AsArray;

                foreach (JSONNode productoNode in productosArray)
                {
                    // This mapping differs from Producto. A null NombreCorto stays null, and null
                    // dates become null instead of DateTime.MinValue. It adds price, stock,
                    // location and branch fields. Precio is read with AsDecimal and has no null
                    // check. PermiteDescuentos defaults to true when the key is null, so
                    // "permite_descuentos": null gives true while false gives false.
                    ProductoResultado producto = new ProductoResultado
                    {
                        Id = productoNode["id"].AsInt,
                        CodigoInterno = productoNode["codigoInterno"].IsNull ? null : productoNode["codigoInterno"],
                        CodigoProveedor = productoNode["codigoProveedor"].IsNull ? null : productoNode["codigoProveedor"],
                        CodigoReferencia = productoNode["codigoReferencia"].IsNull ? null : productoNode["codigoReferencia"],
                        NombreCorto = productoNode["nombreCorto"].IsNull ? null : productoNode["nombreCorto"],
                        DescripcionProducto = productoNode["descripcionProducto"].IsNull ? string.Empty : productoNode["descripcionProducto"],
                        IdMarca = productoNode["idMarca"].IsNull ? (int?)null : productoNode["idMarca"].AsInt,
                        IdOrigen = productoNode["idOrigen"].IsNull ? (int?)null : productoNode["idOrigen"].AsInt,
                        IdCategoria = productoNode["idCategoria"].IsNull ? (int?)null : productoNode["idCategoria"].AsInt,
                        IdSubcategoria = productoNode["idSubcategoria"].IsNull ? (int?)null : productoNode["idSubcategoria"].AsInt,
                        FechaAlta = productoNode["fechaAlta"].IsNull ? (DateTime?)null : DateTime.Parse(productoNode["fechaAlta"]),
                        FechaModificacion = productoNode["fechaModificacion"].IsNull ? (DateTime?)null : DateTime.Parse(productoNode["fechaModificacion"]),
                        Estado = productoNode["estado"].AsBool,
                        Precio = productoNode["precio"].AsDecimal,
                        TotalStock = productoNode["totalStock"].IsNull ? (int?)null : productoNode["totalStock"].AsInt,
                        NombreUbicacion = productoNode["nombreUbicacion"].IsNull ? null : productoNode["nombreUbicacion"].Value,
                        IdUbicacionStock = productoNode["idUbicacionStock"].IsNull ? (int?)null : productoNode["idUbicacionStock"].AsInt,
                        NombreSucursal = productoNode["nombreSucursal"].IsNull ? null : productoNode["nombreSucursal"].Value,
                        Medida = productoNode["medida"].IsNull ? null : productoNode["medida"],
                        Oems = productoNode["oems"].IsNull ? null : productoNode["oems"].AsArray.Children.Select(node => node.Value).ToList(),
                        NumerosParte = productoNode["numerosParte"].IsNull ? null : productoNode["numerosParte"].AsArray.Children.Select(node => node.Value).ToList(),
                        PermiteDescuentos = productoNode["permite_descuentos"].IsNull ? true : productoNode["permite_descuentos"].AsBool
                        
                    };

                    DataManager.Instance.productosVenta.Add(producto);
                }
                // The success branch does not close the overlay itself; the call after the
                // try/catch does that.
                ListaProductosVentaRecibida.Raise();
            }
        }
        catch (Exception ex)
        {
            Debug.Log("Error " + ex?.ToString());
            Modal.Raise("Error " + ex?.ToString());
            OffCargaScreen.Raise();
        }
        // Runs after the try/catch on every path, so the overlay closes even on success. After a
        // server error or an exception, it has already been raised once, so this raises it a
        // second time.
        OffCargaScreen.Raise();
        productosRequest.Dispose();
    }

    public void AltaOModificarProducto(AltaOModificacionProductoViewModel model)
    {
        StartCoroutine(AltaOModificarProductoAPI(model));
    }

    /// <summary>
    /// Posts the create-or-update model. It reports the outcome through Modal and, only on plain
    /// success, through ProductoModificacionOAltaExitoso.
    /// </summary>
    private IEnumerator AltaOModificarProductoAPI(AltaOModificacionProductoViewModel model)
    {
        string uri = DEFAULT_API + ALTA_MODIFICACION_PRODUCTO;
        UnityWebRequest productoRequest = CreateRequestData(uri, RequestType.POST, model);

        yield return productoRequest.SendWebRequest();

        string jsonResponse = productoRequest.downloadHandler.text;

        try
        {
            // The reply is cast to JSONObject. A root that parses to another node type throws
            // InvalidCastException, which the catch reports.
            JSONObject data = (JSONObject)JSONObject.Parse(jsonResponse);

            if (!data["success"].AsBool)
            {
                Modal.Raise(data["error"]);
            }
            else
            {
                // A success reply whose mensaje starts with "Advertencia:" is shown to the user
                // but does not raise the success event. Any other success message raises the event
                // and is then shown.
                if (data["mensaje"].Value.StartsWith("Advertencia:"))
                {
                    Modal.Raise(data["mensaje"]);
                }
                else
                {
                    ProductoModificacionOAltaExitoso.Raise();
                    Modal.Raise(data["mensaje"]);
                }
            }
            // Closes the overlay on all three non-exception outcomes: server error, warning and
            // success.
            OffCargaScreen.Raise();
        }
        catch (Exception ex)
        {
            OffCargaScreen.Raise();
            Modal.Raise("Error " + ex?.ToString());
        }
        productoRequest.Dispose();
    }

    /// <summary>
    /// The whole list goes to the server in one POST, not one request per product.
    /// </summary>
    public void CargaMasivaProductos(List<Producto> productos)
    {
        StartCoroutine(CargaMasivaProductosAPI(productos));
    }

    private IEnumerator CargaMasivaProductosAPI(List<Producto> productos)
    {
        string uri = DEFAULT_API + CARGA_MASIVA_PRODUCTOS;
        // The product list itself is the request body.
        UnityWebRequest request = CreateRequestData(uri, RequestType.POST, productos);

        yield return request.SendWebRequest();

        string jsonResponse = request.downloadHandler.text;

        try
        {
            JSONObject data = (JSONObject)JSONObject.Parse(jsonResponse);

            if (!data["success"].AsBool)
            {
                Modal.Raise(data["error"]);
            }
            else
            {
                // Raises the same success event as the single create/update, so the same listeners
                // react to a bulk upload.
                ProductoModificacionOAltaExitoso.Raise();
                Modal.Raise(data["mensaje"]);
            }
            OffCargaScreen.Raise();
        }
        catch (Exception ex)
        {
            OffCargaScreen.Raise();
            // The catch passes the exception text, together with the method name, to Modal.
            Modal.Raise(ex?.ToString() + " CargaMasivaProductosAPI: " + ex?.ToString());
        }
        request.Dispose();
    }

    public void DescargarPlantillaProductos()
    {
        StartCoroutine(DescargarPlantillaProductosAPI());
    }

    /// <summary>
    /// Downloads a spreadsheet template and writes the raw response bytes to disk. No JSON parsing
    /// is involved.
    /// </summary>
    private IEnumerator DescargarPlantillaProductosAPI()
    {
        string uri = DEFAULT_API + GET_PLANILLA_PRODUCTOS;
        UnityWebRequest request = CreateRequestData(uri, RequestType.GET, null);

        yield return request.SendWebRequest();

        try
        {
            // Only request.result decides success here. The body is never inspected for a JSON
            // error field.
            if (request.result == UnityWebRequest.Result.Success)
            {
                string fullPath = "";
                // Opens a native save dialog with a title, an empty starting directory, a default
                // file name and the xlsx extension. It returns the chosen path.
                fullPath = StandaloneFileBrowser.SaveFilePanel(
                    "Guardar plantilla",
                    "",
                    "PlantillaCargaMasivaProductos",
                    "xlsx"
                );

                // An empty path, as returned when the dialog is cancelled, falls back to
                // Application.persistentDataPath/PlantillaCargaMasivaProductos.xlsx. The file is
                // still written, and Modal tells the user where it went.
                if (string.IsNullOrEmpty(fullPath))
                {
                    fullPath = Path.Combine(Application.persistentDataPath, "PlantillaCargaMasivaProductos.xlsx");
                    Debug.LogWarning($"Ruta de guardado no seleccionada. Usando ruta predeterminada: {fullPath}");
                    Modal.Raise("Ruta no seleccionada. Archivo guardado en ubicación predeterminada.");
                }

                try
                {
                    // WriteAllBytes creates the file or replaces an existing one. I/O failures
                    // such as a locked file are caught just below, so the user sees a
                    // save-specific message rather than the generic one.
                    File.WriteAllBytes(fullPath, request.downloadHandler.data);
                    Debug.Log($"Archivo guardado correctamente en: {fullPath}");
                    Modal.Raise($"Plantilla descargada exitosamente en: {fullPath}");

                    // Opcional: Abrir la ubicación del archivo
                    Application.OpenURL("file://" + Path.GetDirectoryName(fullPath));
                }
                catch (Exception ex)
                {
                    Debug.LogError($"Error al guardar el archivo: {ex.Message}");
                    Modal.Raise($"Error al guardar el archivo: {ex.Message}");
                }
            }
            else
            {
                // Any non-success result, such as a connection, protocol or data-processing error,
                // is reported with request.error.
                Debug.LogError("Error al descargar la plantilla: " + request.error);
                Modal.Raise("Error al descargar la plantilla: " + request.error);
            }
        }
        catch (Exception ex)
        {
            Debug.LogError($"DescargarPlantillaProductosAPI Exception: {ex.Message}");
            Modal.Raise("Error inesperado: " + ex.Message);
        }
        finally
        {
            // The finally block closes the overlay and disposes the request on every path,
            // including when an exception is thrown.
            OffCargaScreen.Raise();
            request.Dispose();
        }
    }

    public void DescargarProductosExistentesExcel()
    {
        StartCoroutine(DescargarProductosExistentesExcelAPI());
    }

    /// <summary>
    /// Works like DescargarPlantillaProductosAPI but for the listing of existing products, with its
    /// own file name and messages.
    /// </summary>
    private IEnumerator DescargarProductosExistentesExcelAPI()
    {
        // The endpoint path is written inline here rather than taken from a constant, and the GET
        // is built directly with UnityWebRequest.Get.
        string uri = DEFAULT_API + "/api/Producto/GenerarPlanillaProductosExistentes";
        UnityWebRequest request = UnityWebRequest.Get(uri);

        yield return request.SendWebRequest();

        try
        {
            if (request.result == UnityWebRequest.Result.Success)
            {
                string fullPath = "";
                fullPath = StandaloneFileBrowser.SaveFilePanel(
                    "Guardar archivo",
                    "",
                    "ProductosExistentes",
                    "xlsx"
                );

                // A cancelled dialog falls back to
                // Application.persistentDataPath/ProductosExistentes.xlsx.
                if (string.IsNullOrEmpty(fullPath))
                {
                    fullPath = Path.Combine(Application.persistentDataPath, "ProductosExistentes.xlsx");
                    Debug.LogWarning($"Ruta no seleccionada. Usando ruta predeterminada: {fullPath}");
                    Modal.Raise("Ruta no seleccionada. Archivo guardado en ubicación predeterminada.");
                }

                try
                {
                    // An existing file at the chosen path is overwritten. Errors here stay inside
                    // the inner catch.
                    File.WriteAllBytes(fullPath, request.downloadHandler.data);
                    Debug.Log($"Archivo guardado correctamente en: {fullPath}");
                    Modal.Raise($"Archivo de productos descargado exitosamente en: {fullPath}");

                    // Opcional: Abrir la ubicación del archivo
                    Application.OpenURL("file://" + Path.GetDirectoryName(fullPath));
                }
                catch (Exception ex)
                {
                    Debug.LogError($"Error al guardar el archivo: {ex.Message}");
                    Modal.Raise($"Error al guardar el archivo: {ex.Message}");
                }
            }
            else
            {
                Debug.LogError("Error al descargar archivo de productos: " + request.error);
                Modal.Raise("Error al descargar archivo de productos: " + request.error);
            }
        }
        catch (Exception ex)
        {
            Debug.LogError($"DescargarProductosExistentesExcelAPI Exception: {ex.Message}");
            Modal.Raise("Error inesperado: " + ex.Message);
        }
        finally
        {
            // Runs on every path, as in the template download.
            OffCargaScreen.Raise();
            request.Dispose();
        }
    }

    public void ListarMarcas()
    {
        StartCoroutine(ListarMarcasAPI());
    }

    /// <summary>
    /// Can run from the ListarMarcas wrapper or be started directly by a caller. It rebuilds
    /// DataManager.Instance.marcas.
    /// </summary>
    public IEnumerator ListarMarcasAPI()
    {
        string uri = DEFAULT_API + GET_MARCAS;
        UnityWebRequest marcaRequest = CreateRequestData(uri, RequestType.GET, null);

        yield return marcaRequest.SendWebRequest();

        string jsonResponse = marcaRequest.downloadHandler.text;
        JSONNode rootNode = JSON.Parse(jsonResponse);
        // Brands are cleared through LimpiarMarcas before the success check, so a failed reply
        // leaves none.
        DataManager.Instance.LimpiarMarcas();

        try
        {
            JSONArray dataArray = rootNode["objetoGenerico"].AsArray;

            if (!rootNode["success"].AsBool)
            {
                OffCargaScreen.Raise();
                Modal.Raise(rootNode["error"]);
            }
            else
            {
                try
                {
                    // Each array entry is cast to JSONNode and mapped to a Marca with only id and
                    // nombre.
                    foreach (var item in dataArray)
                    {
                        JSONNode marcaNode = (JSONNode)item;
                        Marca marca = new Marca
                        {
                            Id = marcaNode["id"].AsInt,
                            Nombre = marcaNode["nombre"],
                        };
                        DataManager.Instance.marcas.Add(marca);
                    }
                    // This is reached only when every entry mapped without an exception.
                    OffCargaScreen.Raise();
                    ListaMarcasRecibida.Raise();
                }
                catch (Exception ex)
                {
                    Debug.Log("Error " + ex?.ToString());
                    OffCargaScreen.Raise();
                    Modal.Raise("Error " + ex?.ToString());
                }
            }
        }
        catch (Exception ex)
        {
            OffCargaScreen.Raise();
            Modal.Raise(" Error : " + ex.Message);
        }
        finally
        {
            // The finally block runs CompletarTarea and closes the overlay on every path. On the
            // success and error paths the overlay has already been closed once in the try.
            DataManager.Instance.CompletarTarea();
            OffCargaScreen.Raise();
        }

        // Releases the request after the finally block.
        marcaRequest.Dispose();
    }

    public void AltaOModificarMarca(AltaOModificacionMarcaViewModel model)
    {
        StartCoroutine(AltaOModificacionMarcaAPI(model));
    }

    /// <summary>
    /// Posts a brand create-or-update model and reports the outcome. It follows the same JSONObject
    /// cast rules as the product version.
    /// </summary>
    public IEnumerator AltaOModificacionMarcaAPI(AltaOModificacionMarcaViewModel model)
    {
        string uri = DEFAULT_API + ALTA_MARCA;
        UnityWebRequest marcaRequest = CreateRequestData(uri, RequestType.POST, model);

        yield return marcaRequest.SendWebRequest();

        string jsonResponse = marcaRequest.downloadHandler.text;

        try
        {
            JSONObject data = (JSONObject)JSONObject.Parse(jsonResponse);

            if (!data["success"].AsBool)
            {
                Modal.Raise(data["error"]);
            }
            else
            {
                // Here Modal is raised before the success event, the reverse of the order in
                // AltaOModificarProductoAPI.
                Modal.Raise(data["mensaje"]);
                MarcaModificacionOAltaExitoso.Raise();
            }
            OffCargaScreen.Raise();
        }
        catch (Exception ex)
        {
            OffCargaScreen.Raise();
            // The method name is prefixed to the exception text to identify its source in Modal.
            Modal.Raise(" AltaOModificacionMarcaAPI " + ex?.ToString());
        }
        marcaRequest.Dispose();
    }

    public void ListarMedidas()
    {
        StartCoroutine(ListarMedidasAPI());
    }

    /// <summary>
    /// Can run from the ListarMedidas wrapper or be started directly. It rebuilds
    /// DataManager.Instance.medidas.
    /// </summary>
    public IEnumerator ListarMedidasAPI()
    {
        string uri = DEFAULT_API + GET_MEDIDAS;
        UnityWebRequest medidaRequest = CreateRequestData(uri, RequestType.GET, null);

        yield return medidaRequest.SendWebRequest();

        string jsonResponse = medidaRequest.downloadHandler.text;
        JSONNode rootNode = JSON.Parse(jsonResponse);
        // Measures are cleared before the success check, so a failed reply leaves none.
        DataManager.Instance.LimpiarMedias();

        try
        {
            JSONArray dataArray = rootNode["objetoGenerico"].AsArray;

            if (!rootNode["success"].AsBool)
            {
                OffCargaScreen.Raise();
                Modal.Raise(rootNode["error"]);
            }
            else
            {
                try
                {
                    foreach (var item in dataArray)
                    {
                        JSONNode medidaNode = (JSONNode)item;
                        // Each entry contributes only its id and its unidadMedida text.
                        Medida medida = new Medida
                        {
                            Id = medidaNode["id"].AsInt,
                            UnidadMedida = medidaNode["unidadMedida"],
                        };
                        DataManager.Instance.medidas.Add(medida);
                    }
                    OffCargaScreen.Raise();
                    ListaMedidasRecibida.Raise();
                }
                catch (Exception ex)
                {
                    Debug.Log("Error " + ex?.ToString());
                    OffCargaScreen.Raise();
                    Modal.Raise("Error " + ex?.ToString());
                }
            }
        }
        catch (Exception ex)
        {
            OffCargaScreen.Raise();
            Modal.Raise("Error " + ex?.ToString());
        }
        // Reached on every path, since both catch blocks swallow their exceptions.
        medidaRequest.Dispose();
    }

    public void AltaOModificarMedida(AltaOModificacionMedidaViewModel model)
    {
        StartCoroutine(AltaOModificacionMedidaAPI(model));
    }

    /// <summary>
    /// Posts a measure create-or-update model. Modal shows the server message, and
    /// MedidaModificacionOAltaExitoso is raised only on success.
    /// </summary>
    public IEnumerator AltaOModificacionMedidaAPI(AltaOModificacionMedidaViewModel model)
    {
        string uri = DEFAULT_API + ALTA_MEDIDA;
        UnityWebRequest medidaRequest = CreateRequestData(uri, RequestType.POST, model);

        yield return medidaRequest.SendWebRequest();

        string jsonResponse = medidaRequest.downloadHandler.text;

        try
        {
            JSONObject data = (JSONObject)JSONObject.Parse(jsonResponse);

            if (!data["success"].AsBool)
            {
                Modal.Raise(data["error"]);
            }
            else
            {
                Modal.Raise(data["mensaje"]);
                // The success event follows the Modal call, as in the brand version.
                MedidaModificacionOAltaExitoso.Raise();
            }
            OffCargaScreen.Raise();
        }
        catch (Exception ex)
        {
            OffCargaScreen.Raise();
            // The exception text is followed by the method name to identify its source.
            Modal.Raise(ex?.ToString() + " AltaOModificacionMedidaAPI");
        }
        medidaRequest.Dispose();
    }

    public void ListarOrigenes()
    {
        StartCoroutine(ListarOrigenesAPI());
    }

    /// <summary>
    /// Can run from the ListarOrigenes wrapper or be started directly. It rebuilds
    /// DataManager.Instance.origenes.
    /// </summary>
    public IEnumerator ListarOrigenesAPI()
    {
        string uri = DEFAULT_API + GET_ORIGENES;
        UnityWebRequest origenRequest = CreateRequestData(uri, RequestType.GET, null);

        yield return origenRequest.SendWebRequest();

        string jsonResponse = origenRequest.downloadHandler.text;
        JSONNode rootNode = JSON.Parse(jsonResponse);
        // Origins are cleared before the success check, so a failed reply leaves none.
        DataManager.Instance.LimpiarOrigenes();

        try
        {
            JSONArray dataArray = rootNode["objetoGenerico"].AsArray;

            if (!rootNode["success"].AsBool)
            {
                OffCargaScreen.Raise();
                Modal.Raise(rootNode["error"]);
            }
            else
            {
                try
                {
                    foreach (var item in dataArray)
                    {
                        JSONNode origenNode = (JSONNode)item;
                        // Each entry contributes only its id and nombre.
                        Origen origen = new Origen
                        {
                            Id = origenNode["id"].AsInt,
                            Nombre = origenNode["nombre"],
                        };
                        DataManager.Instance.origenes.Add(origen);
                    }
                    OffCargaScreen.Raise();
                    ListaOrigenesRecibida.Raise();
                }
                catch (Exception ex)
                {
                    Debug.Log("Error " + ex?.ToString());
                    OffCargaScreen.Raise();
                    Modal.Raise("Error " + ex?.ToString());
                }
            }
        }
        catch (Exception ex)
        {
            OffCargaScreen.Raise();
            Modal.Raise("Error " + ex?.ToString());
        }
        finally
        {
            // The finally block runs CompletarTarea on every path, as in TraerColaboradores and
            // ListarMarcasAPI.
            DataManager.Instance.CompletarTarea();
        }
        // Releases the request once the finally block has run.
        origenRequest.Dispose();
    }
}
