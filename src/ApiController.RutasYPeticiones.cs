/*
 * Holds the backend route strings along with the coroutines that fetch active discounts and the
 * helpers that build and log web requests. Each fetch coroutine builds a small view model and
 * turns it into a JSON POST through CreateRequestData. It then yields until the request finishes
 * and parses the body with SimpleJSON. On success it empties and refills a discount list in
 * DataManager.Instance and raises a matching event; when the success flag is false it shows the
 * server's error through Modal. OffCargaScreen is raised whether the parsing succeeds or fails.
 * The public wrappers only start the coroutines, so callers get results through DataManager and
 * the events rather than return values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;
using UnityEngine;
using Newtonsoft.Json;
using System.Text;
using TMPro;
using static ModoTraining;
using JetBrains.Annotations;
using UnityEngine.EventSystems;
using static ApiController;
using SimpleJSON;
using SFB;

public partial class ApiController : MonoBehaviour
{
    /// <summary>
    /// Header and Space only group and space the inspector field below them.
    /// </summary>
    [Header("API URI's")]
    [Space]

    [SerializeField]
    private bool useLocalAPI = false;
    public readonly string LOCAL_API = "https://localhost:32771";
    public readonly string CLOUD_API = "https://cloudapi.example";

    /// <summary>
    /// Routes are readonly instance fields, which Unity does not serialize, so the values written
    /// here are the ones used and cannot be changed from the inspector.
    /// </summary>
    public readonly string GET_CLIENTES = "/api/Cliente/TraerClientes";
    public readonly string CONSULTA_CLIENTE = "/api/Cliente/ConsultaCliente";
    public readonly string ALTA_CLIENTE_PERSONA = "/api/Cliente/ActualizaClientePersona";
    public readonly string ALTA_CLIENTE_EMPRESA = "/api/Cliente/ActualizaClienteEmpresa";
    public readonly string DATA_PERSONA = "/api/Cliente/ObtenerDatosPersona";
    public readonly string DATA_EMPRESA = "/api/Cliente/ObtenerDatosEmpresa";

    public readonly string GET_SUCURSALES = "/api/Sucursal/TraerSucursales";
    public readonly string ALTA_SUCURSAL = "/api/Sucursal/ActualizarSucursal";

    //Cajitas
    public readonly string GET_CAJAS_POR_SUCURSAL = "/api/Sucursal/TraerCajasPorSucursal";
    public readonly string ALTA_CAJA = "/api/Sucursal/ActualizarCaja";

    // RETIROS
    public readonly string GET_RETIROS_MES = "/api/Sucursal/TraerRetirosPorMes";
    public readonly string GET_RETIROS_DIA = "/api/Sucursal/TraerRetirosPorCajaYDia";
    public readonly string ALTA_RETIRO = "/api/Sucursal/IngresarRetiro";
    public readonly string GET_RETIROS_MES_CAJA = "/api/Sucursal/TraerRetirosPorMesYCaja";
    //API URI's


    //Personal URL's
    public readonly string GET_CARGOS = "/api/Cargo/TraerCargos";
    public readonly string GET_COLABORADORES = "/api/Colaborador/TraerColaboradores";
    public readonly string ALTA_COLABORADOR = "/api/Colaborador/AltaOModificarColaborador";
    //API URI's

    /* CLIENTES */

    #region CLIENTES
    //CLIENTE STUFF

    public IEnumerator ObtenerDescuentosServiciosPorSucursalAPI(int idSucursal)
    {
        // The address is the DEFAULT_API base joined directly to the route string.
        string uri = DEFAULT_API + LISTA_DESCUENTOS_SERVICIOS_ACTIVOS;

        IdSucursalViewModel model = new IdSucursalViewModel
        {
            IdSucursal = idSucursal
        };

        var request = CreateRequestData(uri, RequestType.POST, model);
        // Yielding suspends the coroutine until the request completes; the result code is not
        // inspected, so the body text alone decides what happens next.
        yield return request.SendWebRequest();

        string jsonResponse = request.downloadHandler.text;

        try
        {
            // A body that does not parse to a JSON object ends in the catch block.
            JSONObject data = (JSONObject)JSON.Parse(jsonResponse);

            // The server reports failure through the success flag; then the text under error is
            // shown and the stored list is left as it was.
            if (data["success"].AsBool == false)
            {
                Modal.Raise(data["error"]);
            }
            else
            {
                // Cleared only on the success path, right before refilling; an exception partway
                // through the loop leaves the list partly filled.
                DataManager.Instance.descuentosServicios.Clear();

                // Iterating a JSONArray yields index/node pairs; only the node is used.
                foreach (KeyValuePair<string, JSONNode> item in data["objetoGenerico"].AsArray)
                {
                    JSONNode descuentoNode = item.Value;

                    // This endpoint's keys are snake_case, e.g. id_descuento_servicio, and must
                    // match the server's spelling exactly.
                    DescuentoServicioViewModel descuento = new DescuentoServicioViewModel
                    {
                        IdDescuentoServicio = descuentoNode["id_descuento_servicio"].AsInt,
                        IdDescuento = descuentoNode["id_descuento"].AsInt,
                        NombreDescuento = descuentoNode["nombre_descuento"],
                        PorcentajeDescuento = descuentoNode["porcentaje_descuento"].AsFloat,
                        FechaInicio = descuentoNode["fecha_inicio"].AsDateTime,
                        FechaTermino = descuentoNode["fecha_termino"].AsDateTime,
                        IdServicio = descuentoNode["id_servicio"].AsInt,
                        NombreServicio = descuentoNode["nombre_servicio"],
                        DescripcionServicio = descuentoNode["descripcion_servicio"]
                    };

                    DataManager.Instance.descuentosServicios.Add(descuento);

                }

                // Raised only after the whole list is filled, so listeners read a complete list.
                DescuentosServiciosRecibidos.Raise();
            }

        }
        catch (Exception ex)
        {
            // Any parse or mapping exception shows a fixed retry message; the exception text is
            // not shown.
            Modal.Raise("Error al obtener descuentos de servicios, por favor reintente la operacion.");
        }
        finally
        {
            // Runs whatever happened in the try block, so listeners of OffCargaScreen hear it once
            // per call.
            OffCargaScreen.Raise();
        }
        // Releases the request's native resources; it is reached after the finally block because
        // the catch absorbs every exception.
        request.Dispose();
    }

    /// <summary>
    /// Returns at once; the results arrive later through
    /// DataManager.Instance.descuentosProductosParticular and
    /// DescuentosProductosParticularRecibidos.
    /// </summary>
    public void ObtenerDescuentosActivosPorProductoYSucursal(int idProducto, int idSucursal)
    {
        StartCoroutine(ObtenerDescuentosActivosPorProductoYSucursalAPI(idProducto, idSucursal));
    }

    public IEnumerator ObtenerDescuentosActivosPorProductoYSucursalAPI(int idProducto, int idSucursal)
    {
        string uri = DEFAULT_API + LISTA_DESCUENTOS_PRODUCTOS_ACTIVOS_PARTICULAR;

        DescuentoProductoSucursalViewModel model = new DescuentoProductoSucursalViewModel
        {
            IdProducto = idProducto,
            IdSucursal = idSucursal
        };

        var request = CreateRequestData(uri, RequestType.POST, model);
        yield return request.SendWebRequest();

        string jsonResponse = request.downloadHandler.text;

        try
        {
            JSONObject data = (JSONObject)JSON.Parse(jsonResponse);

            if (data["success"].AsBool == false)
            {
                Modal.Raise(data["error"]);
            }
            else
            {
                DataManager.Instance.descuentosProductosParticular.Clear();

                foreach (KeyValuePair<string, JSONNode> item in data["objetoGenerico"].AsArray)
                {
                    JSONNode descuentoNode = item.Value;

                    // These keys are camelCase and the percentage is read from procentajeDescuento
                    // as spelled, unlike the snake_case keys of the branch-wide call above.
                    DescuentoActivoProductoViewModel descuento = new DescuentoActivoProductoViewModel
                    {
                        IdDescuentoProducto = descuentoNode["idDescuentoProducto"].AsInt,
                        IdDescuento = descuentoNode["idDescuento"].AsInt,
                        NombreDescuento = descuentoNode["nombreDescuento"],
                        PorcentajeDescuento = descuentoNode["procentajeDescuento"].AsFloat,
                        FechaInicio = descuentoNode["fechaInicio"].AsDateTime,
                        FechaTermino = descuentoNode["fechaTermino"].AsDateTime,
                        SinTermino = descuentoNode["sinTermino"].AsBool,
                        FechaModificacion = descuentoNode["fechaModificacion"].AsDateTime
                    };

                    DataManager.Instance.descuentosProductosParticular.Add(descuento);
                }

                DescuentosProductosParticularRecibidos.Raise();
            }
        }
        catch (Exception ex)
        {
            // Unlike the other two fetches, this one appends the exception message to the modal
            // text.
            Modal.Raise("Error al obtener descuentos activos por producto y sucursal: " + ex.Message);
        }
        finally
        {
            OffCargaScreen.Raise();
        }

        request.Dispose();
    }

    public void ObtenerDescuentosActivosPorServicioYSucursal(int idServicio, int idSucursal)
    {
        // Returns at once; results arrive through
        // DataManager.Instance.descuentosServiciosParticular and
        // DescuentosServiciosParticularRecibidos.
        StartCoroutine(ObtenerDescuentosActivosPorServicioYSucursalAPI(idServicio, idSucursal));
    }

    public IEnumerator ObtenerDescuentosActivosPorServicioYSucursalAPI(int idServicio, int idSucursal)
    {
        string uri = DEFAULT_API + LISTA_DESCUENTOS_SERVICIOS_ACTIVOS_PARTICULAR;

        DescuentoServicioSucursalViewModel model = new DescuentoServicioSucursalViewModel
        {
            IdServicio = idServicio,
            IdSucursal = idSucursal
        };

        var request = CreateRequestData(uri, RequestType.POST, model);
        yield return request.SendWebRequest();

        string jsonResponse = request.downloadHandler.text;

        try
        {
            JSONObject data = (JSONObject)JSON.Parse(jsonResponse);

            if (data["success"].AsBool == false)
            {
                Modal.Raise(data["error"]);
            }
            else
            {
                DataManager.Instance.descuentosServiciosParticular.Clear();

                foreach (KeyValuePair<string, JSONNode> item in data["objetoGenerico"].AsArray)
                {
                    JSONNode descuentoNode = item.Value;

                    // Same camelCase keys as the product list; here the model property is named
                    // ProcentajeDescuento.
                    DescuentoActivoServicioViewModel descuento = new DescuentoActivoServicioViewModel
                    {
                        IdDescuentoServicio = descuentoNode["idDescuentoServicio"].AsInt,
                        IdDescuento = descuentoNode["idDescuento"].AsInt,
                        NombreDescuento = descuentoNode["nombreDescuento"],
                        ProcentajeDescuento = descuentoNode["procentajeDescuento"].AsFloat,
                        FechaInicio = descuentoNode["fechaInicio"].AsDateTime,
                        FechaTermino = descuentoNode["fechaTermino"].AsDateTime,
                        SinTermino = descuentoNode["sinTermino"].AsBool,
                        FechaModificacion = descuentoNode["fechaModificacion"].AsDateTime
                    };

                    DataManager.Instance.descuentosServiciosParticular.Add(descuento);
                }

                DescuentosServiciosParticularRecibidos.Raise();
            }
        }
        catch (Exception ex)
        {
            Modal.Raise("Error al obtener descuentos activos por servicio y sucursal, por favor reintente la operacion.");
        }
        finally
        {
            OffCargaScreen.Raise();
        }
        request.Dispose();
    }

    /// <summary>
    /// Builds but does not send the request; the caller sends it, reads downloadHandler.text and
    /// disposes it. The verb is the enum name, e.g. RequestType.POST becomes "POST".
    /// </summary>
    private UnityWebRequest CreateRequestData(string path, RequestType type = RequestType.POST, object data = null)
    {
        var request = new UnityWebRequest(path, type.ToString());

        // With no data the request gets no upload handler and so no body, though Content-Type is
        // still set below.
        if (data != null)
        {
            // Null properties are left out of the JSON, so an unset nullable field is not sent at
            // all.
            byte[] bodyRaw = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(data, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore }));
            request.uploadHandler = new UploadHandlerRaw(bodyRaw);
        }

        // Always attached, so downloadHandler.text can be read whatever the verb.
        request.downloadHandler = new DownloadHandlerBuffer();

        request.SetRequestHeader("Content-Type", "application/json");

        return request;
    }

    /// <summary>
    /// Unity accepts request headers only before SendWebRequest, so this must run between
    /// CreateRequestData and sending.
    /// </summary>
    private void AttachHeader(UnityWebRequest request, string key, string value)
    {
        request.SetRequestHeader(key, value);
    }

    /// <summary>
    /// Builds a log line labelled with the last '/'-separated part of the uri, logs it as an error
    /// or as a plain message depending on the result, and returns it.
    /// </summary>
    public string PrintResult(UnityWebRequest uwr, string uri)
    {
        string returnString = "";

        string[] splicedUri = uri.Split('/');
        // E.g. "/api/Cliente/TraerClientes" splits into four parts ("", api, Cliente,
        // TraerClientes) and index 3 gives TraerClientes; a uri ending in '/' gives an empty
        // label.
        int index = splicedUri.Length - 1;

        // Any result not listed, such as InProgress, leaves the empty string and logs nothing.
        switch (uwr.result)
        {
            case UnityWebRequest.Result.ConnectionError:
            case UnityWebRequest.Result.DataProcessingError:
                returnString = splicedUri[index] + ": Error: " + uwr.error;
                Debug.LogError(returnString);
                break;
            case UnityWebRequest.Result.ProtocolError:
                returnString = splicedUri[index] + ": HTTP Error: " + uwr.error;
                Debug.LogError(returnString);
                break;
            case UnityWebRequest.Result.Success:
                returnString = splicedUri[index] + ":\nReceived: " + uwr.downloadHandler.text;
                Debug.Log(returnString);
                break;
        }
        return returnString;
    }
    [Serializable]
    public class CredencialesCliente
    {
        /// <summary>
        /// A public field, so both Unity serialization and Newtonsoft.Json pick it up.
        /// </summary>
        public string rut;
    }
    [Serializable]
    public class ConsultaPersonaViewModel
    {
        /// <summary>
        /// An auto-property: Newtonsoft.Json serializes it, but Unity's own serializer handles only
        /// fields.
        /// </summary>
        public string rut { get; set; }
    }

    #endregion

    public readonly string GET_PLAZAS = "/api/Plaza/ListarPlazas";
    public readonly string ALTA_PLAZA = "/api/Plaza/AltaOModificacionPlaza";
    #region Productos
    /* PRODUCTOS */
    //PRODUCTOS STUFF

    //API URI's
    public readonly string GET_CATEGORIAS = "/api/Categoria/TraerCategoriasConSubcategorias";
    public readonly string ALTA_CATEGORIA = "/api/Categoria/AltaOModificacionCategoria";
    public readonly string ALTA_SUBCATEGORIA = "/api/categoria/AltaOModificacionSubcategoria";
    public readonly string GET_MARCAS = "/api/Marca/TraerMarcas";
    public readonly string ALTA_MARCA = "/api/Marca/AltaOModificacion";
    public readonly string GET_MEDIDAS = "/api/Medida/TraerMedidas";
    public readonly string ALTA_MEDIDA = "/api/Medida/AltaOModificacion";
    public readonly string GET_ORIGENES = "/api/Origen/TraerOrigenes";
    public readonly string ALTA_ORIGEN = "/api/Origen/AltaOModificacion";
    //API URI's




    public class IdProductoSucursalViewModel
    {
        /// <summary>
        /// Serialized by Newtonsoft.Json with these property names as keys, e.g.
        /// {"IdProducto":3,"IdSucursal":7}.
        /// </summary>
        public int IdProducto { get; set; }
        public int IdSucursal { get; set; }
    }

    public class IdProductoViewModel
    {
        public int IdProducto { get; set; }
    }
    #endregion
    #region Documentos
    /* DOCUMENTOS */
    //DOCUMENTO STUFF

    //API URI's
    public readonly string ALTA_NEGOCIO = "/api/Negocio/AltaNegocio";
    public readonly string OBTENER_ULTIMO_NEGOCIO = "/api/Negocio/ObtenerUltimoNegocio";
    public readonly string OBTENER_HISTORIAL_NEGOCIO = "/api/Negocio/ObtenerHistorialNegocio";
    public readonly string POST_CARGA_MASIVA_NEGOCIOS = "/api/Negocio/CargaMasivaNegocios";
    public readonly string GET_PLANILLA_NEGOCIOS = "/api/Negocio/GenerarPlantillaCargaMasivaNegocios";
    public readonly string POST_CARGA_NEGOCIO_FACTURA = "/api/Negocio/CargarNegocioFactura";
    public readonly string OBTENER_ULTIMOS_NEGOCIOS = "/api/Negocio/ObtenerUltimosNegocios";


    /* UBICACIONES */
    //UBICACION STUFF
    public readonly string OBTENER_ULTIMO_STOCK = "/api/Stock/ObtenerUltimoStockPorProductoYUbicacion";
    public readonly string ALTA_MODIFICAR_UBICACION_STOCK = "/api/Stock/AltaOModificarUbicacionStock";
    public readonly string TRAER_UBICACIONES_SUCURSAL = "/api/Stock/TraerUbicacionesPorSucursal";
    public readonly string AGREGAR_STOCK = "/api/Stock/AgregarStock";
    public readonly string TRAER_PRODUCTOS_NEGOCIO = "/api/Producto/TraerProductosNegocio";
    public readonly string ALTA_MODIFICACION_PRODUCTO = "/api/Producto/AltaOModificacionProducto";
    #endregion
    #region Colaboradores
    //COLABORADORES STUFF
    public readonly string PERMISO_ADMIN = "/api/Login/ValidarAdministrador";
    public readonly string LOGIN = "/api/Login/ColaboradorLogin";
    #endregion


    #region Servicios y TipoServicios

    /// <summary>
    /// Private, unlike most routes, so only members of ApiController can read these.
    /// </summary>
    private readonly string ALTA_SERVICIO = "/api/Servicio/AltaOModificarServicio";
    private readonly string OBTENER_SERVICIOS = "/api/Servicio/TraerServiciosPorSucursal";
    private readonly string TRAER_TIPOSERVICIO = "/api/Servicio/TraerTodosLosTiposDeServicio";
    private readonly string ALTA_TIPOSERVICIO = "/api/Servicio/AltaOModificarTipoServicio";

    #endregion
    #region DOCUMENTOS
    public readonly string GET_DOCUMENTOS = "/api/Documento/TraerDocumentosConListaItems";
    public readonly string ALTA_DOCUMENTO = "/api/Documento/CrearOModificarDocumento";
    public readonly string GET_DOCUMENTOS_DIA = "/api/Documento/TraerDocumentosDiaActual";
    public readonly string GET_DOCUMENTOS_SEMANA = "/api/Documento/TraerDocumentosSemanaActual";
    public readonly string GET_PROVEEDORES_POR_PRODUCTO = "/api/Proveedor/TraerProveedoresPorProducto";

    #endregion

    #region Carga Masiva Productos
    private readonly string GET_PLANILLA_PRODUCTOS = "/api/Producto/GenerarPlantillaCargaMasivaProductos";
    private readonly string CARGA_MASIVA_PRODUCTOS = "/api/Producto/CargaMasivaProductos";
    #endregion

    #region Pagos y Ventas
    public readonly string ALTA_PAGO = "/api/Pago/RegistrarPagoYActualizarDocumento";

    /// <summary>
    /// CreateRequestData passes the ToString() of these names as the HTTP verb, so the names must
    /// stay valid upper-case methods; the numeric values play no part there.
    /// </summary>
    public enum RequestType
    {
        GET = 0,
        POST = 1,
        PUT = 2,
        DELETE = 3
    }
    #endregion

    

}
