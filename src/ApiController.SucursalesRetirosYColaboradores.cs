/*
 * Runs the app's HTTP calls to the backend for person lookups, job positions, cash boxes,
 * branches, plazas, withdrawals, administrator checks, and collaborator login and registration.
 * Each public void wrapper starts a coroutine, which builds a request with CreateRequestData,
 * yields on SendWebRequest, parses the body with SimpleJSON and branches on the "success" flag. On
 * success, results are stored on DataManager and then a matching event is raised. On failure, the
 * server's message usually goes to Modal. Listing routines empty their DataManager target before
 * parsing, so callers should read the data only after the success event has been raised.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;
using Color = UnityEngine.Color;
using TextAlignment = UnityEngine.TextAlignment;

public partial class ApiController : MonoBehaviour
{
    /// <summary>
    /// No void wrapper starts this routine here, so a caller must pass it to StartCoroutine. The
    /// result arrives only through ParticularConsultado and the three events raised at the end.
    /// </summary>
    public IEnumerator ConsultarDataPersonaAPI(string _rut)
	{
		string uri = DEFAULT_API + DATA_PERSONA;
		CredencialesCliente dataToPost = new CredencialesCliente { rut = _rut };
		
		var ClientesRequest = CreateRequestData(uri, RequestType.POST, dataToPost);
		yield return ClientesRequest.SendWebRequest();

		string jsonResponse = ClientesRequest.downloadHandler.text;
        // clienteConsultado is reset before parsing, whatever the outcome. The parsed record is
        // written to ParticularConsultado, not to this field.
        this.DataManager.clienteConsultado = null;
        try
        {
            // If the body does not parse to a JSON object, either the cast throws or indexing the
            // null result throws. The outer catch turns that into a Modal message.
            JSONObject data = (JSONObject)JSON.Parse(jsonResponse);
            
            // With SimpleJSON, a missing "success" key reads as false, so a response without the
            // flag takes the failure branch.
            if (!data["success"].AsBool) 
            {
                OffCargaScreen.Raise();
                RespuestaConsultaCliente.Raise((string)data["error"]);
            }
            else
            {
	            // This inner try covers only the mapping of objetoGenerico. Failures in it are
	            // logged and shown through Modal.
	            try
	            {
		            DatosParticular cliente = new DatosParticular
		            {
			            id_rut = (string)data["objetoGenerico"]["id_rut"],
			            nombre = (string)data["objetoGenerico"]["nombre"],
			            fecha_nacimiento = (string)data["objetoGenerico"]["fecha_nacimiento"],
			            direccion = (string)data["objetoGenerico"]["direccion"],
			            comuna = (string)data["objetoGenerico"]["comuna"],
			            ciudad = (string)data["objetoGenerico"]["ciudad"],
			            telefono_principal = (string)data["objetoGenerico"]["telefono_principal"],
			            telefono_secundario = (string)data["objetoGenerico"]["telefono_secundario"],
			            email = (string)data["objetoGenerico"]["email"]
		            };
		            // The record is stored before any event is raised, so listeners of
		            // RespuestaDatosPersona can already read it from DataManager.
		            this.DataManager.ParticularConsultado = cliente;
		            OffCargaScreen.Raise();
		            RespuestaConsultaCliente.Raise((string)data["mensaje"]);
		            RespuestaDatosPersona.Raise();
	            }
	           
                catch (Exception e)
                {
	                Debug.Log("Error " + e?.ToString());
                    Modal.Raise("Error " + e?.ToString());
                }
            }
        }
        
        catch (Exception e)
        {
            OffCargaScreen.Raise();
            Modal.Raise("Error " + e?.ToString());
        }
        
        // The request is disposed only after all handlers have run, because downloadHandler.text
        // was read from it above.
        ClientesRequest.Dispose();
    }
    
    /// <summary>
    /// Fire-and-forget: the caller learns the outcome only through the events raised by
    /// ConsultarPersonaRoutine, not through a return value.
    /// </summary>
    public void ConsultarRutPersona(string rut)
    {
	    StartCoroutine(ConsultarPersonaRoutine(rut));
    }
    
    IEnumerator ConsultarPersonaRoutine(string _rut)
    {
        // The route is built inline here, while the other routines join DEFAULT_API with a named
        // constant.
        string route = DEFAULT_API + "/api/Persona/ConsultaPersona";
        
        ConsultaPersonaViewModel dataToPost = new ConsultaPersonaViewModel { rut = _rut };

        var personaRequest = CreateRequestData(route, RequestType.POST, dataToPost);
        yield return personaRequest.SendWebRequest();

        string jsonResponse = personaRequest.downloadHandler.text;
        JSONNode rootNode = JSON.Parse(jsonResponse);
        // PersonaConsultada is cleared before the success check. A failed lookup therefore leaves
        // it null instead of holding the previous person.
        DataManager.Instance.PersonaConsultada = null;

        try
        {
            bool isSuccess = rootNode["success"].AsBool;

            if (!isSuccess)
            {
                OffCargaScreen.Raise();
                Modal.Raise("Persona no encontrada");
                // On failure, both a Modal and RespuestaConsultaPersona are raised, so the
                // caller's screen gets a status text as well as the popup.
                RespuestaConsultaPersona.Raise("Persona no registrada");
            }
            else
            {
                JSONNode personaNode = rootNode["objetoGenerico"];
                
                // SimpleJSON's equality treats a missing key or a JSON null as equal to null. So
                // this catches a successful response that carries no objetoGenerico.
                if (personaNode == null)
                {
                    OffCargaScreen.Raise();
                    Modal.Raise("Persona no encontrada");
                }
                else
                {
                    // Address and contact data are read from nested "direccion" and "contacto"
                    // objects. The flat DatosParticular mapping above reads the same names at the
                    // top level instead.
                    Persona persona = new Persona
                    {
                        rut_persona = (string)personaNode["rut_persona"],
                        nombre_completo = (string)personaNode["nombre_completo"],
                        fecha_nacimiento = (string)personaNode["fecha_nacimiento"],
                        Direccion = new Direccion
                        {
                            direccion = (string)personaNode["direccion"]["direccion"],
                            comuna = (string)personaNode["direccion"]["comuna"],
                            ciudad = (string)personaNode["direccion"]["ciudad"]
                        },
                        Contacto = new Contacto
                        {
                            telefono_principal = (string)personaNode["contacto"]["telefono_principal"],
                            telefono_secundario = (string)personaNode["contacto"]["telefono_secundario"],
                            email = (string)personaNode["contacto"]["email"]
                        }
                    };

                    // Stored before PersonaConsultadaRecibida is raised, so its listeners see the
                    // new person.
                    DataManager.Instance.PersonaConsultada = persona;

                    OffCargaScreen.Raise();
                    PersonaConsultadaRecibida.Raise();
                    RespuestaConsultaPersona.Raise("Persona encontrada");
                }
            }
        }
        catch (Exception e)
        {
	        Debug.Log("Error " + e?.ToString());
            OffCargaScreen.Raise();
            Modal.Raise("Error " + e?.ToString());
        }

        personaRequest.Dispose();
    }


	public void ListarCargos()
	{
		StartCoroutine(ListarCargosAPI());
	}
	/// <summary>
	/// This is public and can also be yielded on directly by another coroutine, which then resumes
	/// once the list is loaded.
	/// </summary>
	public IEnumerator ListarCargosAPI()
	{
		string uri = DEFAULT_API + GET_CARGOS;

		var cargosRequest = CreateRequestData(uri, RequestType.GET );
		
		yield return cargosRequest.SendWebRequest();

		string jsonResponse = cargosRequest.downloadHandler.text;
		JSONNode rootNode = JSON.Parse(jsonResponse);

		// The list is emptied before parsing. After any failure, Cargos is left empty rather than
		// holding stale entries.
		DataManager.Instance.LimpiarCargos();

		try
		{
			// AsArray returns null when objetoGenerico is not an array. That only matters in the
			// success branch, where the foreach would then throw into the inner catch.
			JSONArray dataArray = rootNode["objetoGenerico"].AsArray;
			if (!rootNode["success"].AsBool)
			{
				OffCargaScreen.Raise();
				RespuestaConsultaCargos.Raise((string)rootNode["error"]);
			}
			else
			{
				try
				{
					// Iterating a JSONArray yields key/value pairs. The assignment below converts
					// each pair to its value node.
					foreach (KeyValuePair<string, JSONNode> _cargo in dataArray)
					{
						JSONNode cargo = _cargo;
						// A missing "id" reads as 0 through AsInt. A missing "cargo" casts to a
						// null string.
						Cargo c = new Cargo
						{
							id = cargo["id"].AsInt,
							cargo = (string)cargo["cargo"]
						};
						DataManager.Instance.Cargos.Add(c);
					}

					OffCargaScreen.Raise();
					// ListaCargosRecibida is raised only after every item has been added, so
					// listeners see the complete list.
					ListaCargosRecibida.Raise();
				}
				catch (Exception e)
				{
					Debug.Log("Error " + e?.ToString());
					OffCargaScreen.Raise();
					RespuestaConsultaCargos.Raise("Error " + e?.ToString());
				}
			}
		}
		catch (Exception e)
		{
			OffCargaScreen.Raise();
			Modal.Raise(" Error : " + e.Message);
		}
		finally
		{
			// Runs on every path, including exceptions caught by the outer block. CompletarTarea
			// is therefore reached exactly once per call.
			DataManager.Instance.CompletarTarea();
		}

		
		cargosRequest.Dispose();
	}

	public void TraerRetirosPorMesYCaja(int idSucursal, int idCaja, int mes, int anio)
	{
		StartCoroutine(TraerRetirosPorMesYCajaAPI(idSucursal, idCaja, mes, anio));
	}
	/// <summary>
	/// This and TraerRetirosPorMesAPI both write retirosDelMes and raise RetirosMensualesRecibidos.
	/// If both are running, the one that finishes last determines the list, and listeners cannot
	/// tell which query filled it.
	/// </summary>
	private IEnumerator TraerRetirosPorMesYCajaAPI(int idSucursal, int idCaja, int mes, int anio)
	{
		string uri = DEFAULT_API + GET_RETIROS_MES_CAJA;
		
		RetirosPorMesYCajaRequest request = new RetirosPorMesYCajaRequest
		{
			IdSucursal = idSucursal,
			IdCaja = idCaja,
			Mes = mes,
			Anio = anio
		};

		// Crear y enviar la solicitud POST
		var retirosRequest = CreateRequestData(uri, RequestType.POST, request);
		yield return retirosRequest.SendWebRequest();

		string jsonResponse = retirosRequest.downloadHandler.text;
		// Clearing first means a failed request leaves the month list empty. On success, the
		// reference is replaced below, so code holding the old list object sees it emptied rather
		// than refilled.
		DataManager.Instance.retirosDelMes.Clear(); // Limpiar la lista antes de cargar nuevos retiros

		try
		{
			JSONObject data = (JSONObject)JSON.Parse(jsonResponse);

			if (!data["success"].AsBool)
			{
				// The failure branch does not raise OffCargaScreen itself; the finally block below
				// does.
				Modal.Raise((string)data["error"]);
			}
			else
			{
				// Convertir los retiros del JSON a objetos y añadirlos al DataManager
				List<RetiroResultViewModel> listaRetiros = ConvertirJSONARetiros(data["objetoGenerico"]);
				// The whole list is assigned at once after ConvertirJSONARetiros returns. A
				// conversion error therefore stores nothing, and the list stays as cleared above.
				DataManager.Instance.retirosDelMes = listaRetiros;

				RetirosMensualesRecibidos.Raise();
			}
		}
		catch (Exception e)
		{
			OffCargaScreen.Raise();
			Modal.Raise("Error en TraerRetirosPorMesYCajaAPI: " + e.Message);
		}
		finally
		{
			// The finally block raises OffCargaScreen on every path. On the exception path it is
			// raised twice, once in the catch and once here.
			OffCargaScreen.Raise();
			retirosRequest.Dispose();
		}
	}

	
	public void TraerCajasPorSucursal(int idSucursal)
	{
		StartCoroutine(TraerCajasPorSucursalAPI(idSucursal));
	}

	private IEnumerator TraerCajasPorSucursalAPI(int idSucursal)
	{
		string uri = DEFAULT_API + GET_CAJAS_POR_SUCURSAL;

		IdSucursalViewModel idSucursalViewModel = new IdSucursalViewModel
		{
			IdSucursal = idSucursal
		};
		
		var cajasRequest = CreateRequestData(uri, RequestType.POST, idSucursalViewModel);
		
		yield return cajasRequest.SendWebRequest();

		string jsonResponse = cajasRequest.downloadHandler.text;
		JSONNode rootNode = JSON.Parse(jsonResponse); // Usar SimpleJSON para el análisis

		// cajasConsultadas is reached through this.DataManager, while several routines here use
		// DataManager.Instance. Both name the same store only if that property returns the
		// singleton.
		DataManager.cajasConsultadas.Clear(); // Limpiar las cajas existentes antes de cargar las nuevas

		try
		{
			bool isSuccess = rootNode["success"].AsBool;

			if (!isSuccess)
			{
				OffCargaScreen.Raise();
				Modal.Raise((string)rootNode["error"]);
			}
			else
			{
				try
				{
					JSONArray dataArray = rootNode["objetoGenerico"].AsArray;

					foreach (KeyValuePair<string, JSONNode> _caja in dataArray)
					{
						JSONNode cajaNode = _caja;
						// Each box keeps its own IdSucursal from the response. The idSucursal
						// argument is used only as the request filter.
						Caja caja = new Caja
						{
							Id = cajaNode["id"].AsInt,
							NombreCaja = (string)cajaNode["nombreCaja"],
							IdSucursal = cajaNode["idSucursal"].AsInt
						};
						
						DataManager.cajasConsultadas.Add(caja); // Agregar cada caja al DataManager
					}

					OffCargaScreen.Raise();
					ListaCajasRecibida.Raise();
				}
				catch (Exception e)
				{
					OffCargaScreen.Raise();
					Modal.Raise("Error al procesar las cajas: " + e?.ToString());
				}
			}
		}
		catch (Exception e)
		{
			// An error outside the inner try is only logged and does not raise Modal.
			Debug.LogError("Error al obtener cajas: " + e.Message);
			OffCargaScreen.Raise();
		}

		
		cajasRequest.Dispose();
	}
	
	public void ActualizarCaja(CajaViewModel caja)
	{
		StartCoroutine(ActualizarCajaAPI(caja));
	}

	/// <summary>
	/// Posts the box to ALTA_CAJA, and the server's success flag alone decides the event. No local
	/// data is updated here, so listeners must reload the boxes themselves.
	/// </summary>
	private IEnumerator ActualizarCajaAPI(CajaViewModel caja)
	{
		string uri = DEFAULT_API + ALTA_CAJA;

		var cajaRequest = CreateRequestData(uri, RequestType.POST, caja);
		
		yield return cajaRequest.SendWebRequest();

		string jsonResponse = cajaRequest.downloadHandler.text;
		
		try
		{
			JSONNode data = JSON.Parse(jsonResponse);
			bool isSuccess = data["success"].AsBool;

			if (!isSuccess)
			{
				Modal.Raise((string)data["error"]);
			}
			else
			{
				CajaModificacionOAltaExitoso.Raise();
			}
		}
		
		catch (Exception e)
		{
			// The exception detail goes to the log only. The user sees a fixed message.
			Debug.LogError("Error al procesar la respuesta de la caja: " + e.Message);
			Modal.Raise("Error al procesar la respuesta de la caja."); // Mostrar un modal en caso de error
		}
		
		cajaRequest.Dispose();
	}
	
	public void ListarSucursales()
	{
		StartCoroutine(ListarSucursalesAPI());
	}
	public IEnumerator ListarSucursalesAPI()
	{
		string uri = DEFAULT_API + GET_SUCURSALES;

		var sucursalesRequest = CreateRequestData(uri, RequestType.GET);
		
		yield return sucursalesRequest.SendWebRequest();

		string jsonResponse = sucursalesRequest.downloadHandler.text;
		JSONNode rootNode = JSON.Parse(jsonResponse);
		// LimpiarSucursales runs before parsing, so sucursales ends up empty after any failure.
		this.DataManager.LimpiarSucursales();

		try
		{
			JSONArray dataArray = rootNode["objetoGenerico"].AsArray;
			if (!rootNode["success"].AsBool)
			{
				OffCargaScreen.Raise();
				RespuestaConsultaSucursales.Raise((string)rootNode["error"]);
			}
			else
			{
				try
				{
					foreach (KeyValuePair<string, JSONNode> _sucursal in dataArray)
					{
						JSONNode sucursalNode = _sucursal;
						// Each branch embeds a Plaza built only from id and nombrePlaza. It is a
						// separate object from the entries that ListarPlazasAPI stores in
						// DataManager.Plazas.
						Sucursal sucursal = new Sucursal
						{
							id = sucursalNode["id"].AsInt,
							Nombre = (string)sucursalNode["nombre"],
							Direccion = new Direccion
							{
								direccion = (string)sucursalNode["direccion"]["direccion"],
								comuna = (string)sucursalNode["direccion"]["comuna"],
								ciudad = (string)sucursalNode["direccion"]["ciudad"]
							},
							Contacto = new Contacto
							{
								telefono_principal = (string)sucursalNode["contacto"]["telefono_principal"],
								telefono_secundario = (string)sucursalNode["contacto"]["telefono_secundario"],
								email = (string)sucursalNode["contacto"]["email"]
							},
							Plaza = new Plaza
							{
								Id=sucursalNode["plaza"]["id"].AsInt,
								NombrePlaza = (string)sucursalNode["plaza"]["nombrePlaza"],
							}
						};
				
						this.DataManager.sucursales.Add(sucursal);
					}
					OffCargaScreen.Raise();
					ListaSucursalesRecibida.Raise();
				}
				catch (Exception e)
				{
					Debug.Log("Error " + e?.ToString());
					OffCargaScreen.Raise();
					RespuestaConsultaSucursales.Raise("Error " + e?.ToString());
				}
			}
		}
		catch (Exception )
		{
			OffCargaScreen.Raise();
		}
		finally
		{
			// As in ListarCargosAPI, CompletarTarea runs once per call regardless of outcome.
			DataManager.Instance.CompletarTarea();
		}

		
		sucursalesRequest.Dispose();
	}
	
	/// <summary>
	/// The wrapper's name differs from the routine it starts, AltaSucursalAPI.
	/// </summary>
	public void ActualizarSucursal(SucursalView s)
	{
		StartCoroutine(AltaSucursalAPI(s));
	}
	
	public IEnumerator AltaSucursalAPI(SucursalView s)
	{
		string uri = DEFAULT_API + ALTA_SUCURSAL;

		var sucursalRequest = CreateRequestData(uri, RequestType.POST, s);
		
		yield return sucursalRequest.SendWebRequest();
		
		// This routine alone checks the transport result before reading the body. On connection or
		// HTTP errors it shows the error and URL, disposes the request and ends, so an error page
		// is never parsed. Other result values still fall through to parsing.
		if (sucursalRequest.result == UnityWebRequest.Result.ConnectionError || sucursalRequest.result == UnityWebRequest.Result.ProtocolError)
		{
			string errorDetail = $"Error de red: {sucursalRequest.error}. URL: {uri}";
			Debug.LogError(errorDetail);
			
			Modal.Raise(errorDetail);
			sucursalRequest.Dispose();
			yield break;
		}

		string jsonResponse = sucursalRequest.downloadHandler.text;
		
		try
		{
			JSONObject data = (JSONObject)JSON.Parse(jsonResponse);
			bool isSuccess = data["success"].AsBool;

			if (!isSuccess)
			{
				string serverMessage = (string)(data["mensaje"] ?? "Error desconocido del servidor");
				Debug.LogError("Error del servidor: " + serverMessage);
				Modal.Raise(serverMessage);
			}
			else
			{
				string successMessage = (string)(data["mensaje"] ?? "Operación completada con éxito");
				Debug.Log(successMessage);
				Modal.Raise(successMessage);
				// On success the server message is shown and SucursalModificacionOAltaExitoso is
				// raised. Listeners must reload branches to see the change.
				SucursalModificacionOAltaExitoso.Raise();
			}
		}
		catch (Exception e)
		{
			// The raw response body is logged with the exception to help diagnose malformed
			// replies. The user gets no Modal on this path.
			string exceptionDetail = $"Error procesando la respuesta: {e.Message}\nRespuesta JSON: {jsonResponse}";
			Debug.LogError(exceptionDetail);
			OffCargaScreen.Raise();
		}
		
		sucursalRequest.Dispose();
	}

	// CARGO PLAZAS SIMILAR A SUCURSALES
	public void ListarPlazas()
	{
		StartCoroutine(ListarPlazasAPI());
	}

	private IEnumerator ListarPlazasAPI()
	{
		string uri = DEFAULT_API + GET_PLAZAS;

		var plazasRequest = CreateRequestData(uri, RequestType.GET);
		
		yield return plazasRequest.SendWebRequest();

		string jsonResponse = plazasRequest.downloadHandler.text;
		JSONNode rootNode = JSON.Parse(jsonResponse);
		// LimpiarPlazas runs before parsing, so Plazas ends up empty after any failure.
		this.DataManager.LimpiarPlazas();

		try
		{
			JSONArray dataArray = rootNode["objetoGenerico"].AsArray;
			if (!rootNode["success"].AsBool)
			{
				OffCargaScreen.Raise();
				Modal.Raise((string)rootNode["error"]);
			}
			else
			{
				try
				{
					foreach (KeyValuePair<string, JSONNode> _plaza in dataArray)
					{
						JSONNode plazaNode = _plaza;
						Plaza plaza = new Plaza
						{
							Id = plazaNode["id"].AsInt,
							NombrePlaza = (string)plazaNode["nombrePlaza"],
						};
				
						this.DataManager.Plazas.Add(plaza);
					}
					// OffCargaScreen is raised before ListaPlazasRecibida, the same order as the
					// other listing routines.
					OffCargaScreen.Raise();
					ListaPlazasRecibida.Raise();
				}
				catch (Exception e)
				{
					Debug.Log("Error " + e?.ToString());
					OffCargaScreen.Raise();
					Modal.Raise("Error " + e?.ToString());
				}
			}
		}
		catch (Exception )
		{
			OffCargaScreen.Raise();
		}
		finally
		{
			// CompletarTarea runs in finally, as in the branch and position listings, so it is
			// reached once per call.
			DataManager.Instance.CompletarTarea();
		}

		
		plazasRequest.Dispose();
	}
	
	public void AltaOModificacionPlaza(AltaOModificacionPlazaViewModel plaza)
	{
		StartCoroutine(AltaOModificacionPlazaAPI(plaza));
	}
	private IEnumerator AltaOModificacionPlazaAPI(AltaOModificacionPlazaViewModel plaza)
	{
		string uri = DEFAULT_API + ALTA_PLAZA;

		var plazaRequest = CreateRequestData(uri, RequestType.POST, plaza);
		
		yield return plazaRequest.SendWebRequest();

		string jsonResponse = plazaRequest.downloadHandler.text;
		
		try
		{
			JSONNode data = JSON.Parse(jsonResponse);
			bool isSuccess = data["success"].AsBool;
			
			if (!isSuccess)
			{
				Modal.Raise((string)data["error"]);
			}
			else
			{
				// A successful save shows the server's "mensaje" before raising
				// PlazaModificacionOAltaExitoso.
				Modal.Raise((string)data["mensaje"]);
				PlazaModificacionOAltaExitoso.Raise();
			}
		}
		
		catch (Exception )
		{
			// The exception is discarded and no Modal is raised, so a malformed reply only raises
			// OffCargaScreen.
			OffCargaScreen.Raise();
		}
		
		plazaRequest.Dispose();
	}
	
	
	public void IngresarRetiro(RetiroViewModel retiroViewModel)
	{
		StartCoroutine(IngresarRetiroAPI(retiroViewModel));
	}
	private IEnumerator IngresarRetiroAPI(RetiroViewModel retiroViewModel)
	{
		string uri = DEFAULT_API + ALTA_RETIRO;

		var retiroRequest = CreateRequestData(uri, RequestType.POST, retiroViewModel);
		
		yield return retiroRequest.SendWebRequest();

		string jsonResponse = retiroRequest.downloadHandler.text;

		try
		{
			JSONObject data = (JSONObject)JSON.Parse(jsonResponse);
			bool isSuccess = data["success"].AsBool;

			if (!isSuccess)
			{
				Modal.Raise((string)data["error"]);
			}
			else
			{
				// Convertir el retiro recibido y almacenarlo en DataManager
				JSONObject retiroJson = data["objetoGenerico"].AsObject;
				// This single record is read with keys "Id", "id_caja", "id_cajero" and the like.
				// ConvertirJSONARetiros reads "id", "idCaja", "idCajero" and so on, so each
				// mapping must match its own endpoint's shape. If "fecha" is missing, the cast
				// yields null and DateTime.Parse throws. That lands in the catch, and nothing is
				// stored.
				RetiroResultViewModel nuevoRetiro = new RetiroResultViewModel
				{
					Id = retiroJson["Id"].AsInt,
					IdCaja = retiroJson["id_caja"].AsInt,
					IdCajero = retiroJson["id_cajero"].AsInt,
					IdSucursal = retiroJson["id_sucursal"].AsInt,
					IdAdministrador = retiroJson["id_administrador"].AsInt,
					Comentario = (string)retiroJson["comentario"],
					Documento = retiroJson["documento"].AsInt,
					Fecha = DateTime.Parse((string)retiroJson["fecha"]),
					Monto = retiroJson["monto"].AsDecimal,
					Receptor = (string)retiroJson["receptor"],
					NombreAdministrador = (string)retiroJson["nombreAdministrador"],
					NombreCajero = (string)retiroJson["nombreCajero"],
					NombreCaja = (string)retiroJson["nombreCaja"],
					NombreSucursal = (string)retiroJson["nombreSucursal"]
				};

				// Guardar el retiro en el DataManager
				DataManager.Instance.retiroIngresado = nuevoRetiro;

				// Mostrar mensaje y continuar flujo
				Modal.Raise("Retiro ingresado exitosamente.");
				// retiroIngresado is set before RetiroExitoso is raised, so its listeners can read
				// the saved withdrawal, including the server-assigned Id.
				RetiroExitoso.Raise();
			}
		}
		catch (Exception e)
		{
			Modal.Raise("Error en IngresarRetiroAPI: " + e.Message);
		}
		finally
		{
			// Runs on every path, so OffCargaScreen is raised and the request disposed even after
			// a parse error.
			OffCargaScreen.Raise();
			retiroRequest.Dispose();
		}
	}
	
	public void TraerRetirosPorCajaYDia(int idCaja, DateTime fecha)
	{
		StartCoroutine(TraerRetirosPorCajaYDiaAPI(idCaja, fecha));
	}
	private IEnumerator TraerRetirosPorCajaYDiaAPI(int idCaja, DateTime fecha)
	{
		string uri = DEFAULT_API + GET_RETIROS_DIA;
		
		// The request type is named for payments but carries only the box id and date for the
		// withdrawal query.
		PagosPorCajaYDiaRequest request = new PagosPorCajaYDiaRequest
		{
			IdCaja = idCaja,
			Fecha = fecha
		};
		
		var retirosRequest = CreateRequestData(uri, RequestType.POST, request);
		
		yield return retirosRequest.SendWebRequest();

		string jsonResponse = retirosRequest.downloadHandler.text;
		// Clearing first leaves retirosDelDia empty after any failure. On success, the list
		// reference is replaced below.
		DataManager.Instance.retirosDelDia.Clear(); // Limpiar la lista antes de cargar nuevos retiros

		try
		{
			JSONObject data = (JSONObject)JSON.Parse(jsonResponse);
			bool isSuccess = data["success"].AsBool;

			if (!isSuccess)
			{
				Modal.Raise((string)data["error"]);
			}
			else
			{
				// Convertir los retiros del JSON a objetos y añadirlos al DataManager
				List<RetiroResultViewModel> listaRetiros = ConvertirJSONARetiros(data["objetoGenerico"]);
				DataManager.Instance.retirosDelDia = listaRetiros;

				RetirosDiariosRecibidos.Raise();
			}
			// On the success path this is raised once here and again in finally. On the exception
			// path it is raised in the catch and again in finally.
			OffCargaScreen.Raise();
		}
		catch (Exception e)
		{
			Modal.Raise("Error en TraerRetirosPorCajaYDiaAPI: " + e.Message);
			OffCargaScreen.Raise();
		}
		finally
		{
			OffCargaScreen.Raise();
			retirosRequest.Dispose();
		}
	}


	/// <summary>
	/// The request object is built here in the wrapper, unlike the month-and-box variant, which
	/// builds it inside its coroutine.
	/// </summary>
	public void TraerRetirosPorMes(int idSucursal, int mes, int anio)
	{
		TotalesRecaudadosPorMesRequest request = new TotalesRecaudadosPorMesRequest
		{
			IdSucursal = idSucursal,
			Mes = mes,
			Anio = anio
		};
		StartCoroutine(TraerRetirosPorMesAPI(request));
	}
	private IEnumerator TraerRetirosPorMesAPI(TotalesRecaudadosPorMesRequest request)
	{
		string uri = DEFAULT_API + GET_RETIROS_MES;

		var retirosRequest = CreateRequestData(uri, RequestType.POST, request);
		yield return retirosRequest.SendWebRequest();

		string jsonResponse = retirosRequest.downloadHandler.text;
		// Clears the same retirosDelMes list as TraerRetirosPorMesYCajaAPI, so a failed call here
		// also empties data loaded by that query.
		DataManager.Instance.retirosDelMes.Clear(); // Limpiar la lista antes de cargar nuevos retiros

		try
		{
			JSONObject data = (JSONObject)JSON.Parse(jsonResponse);

			if (!data["success"].AsBool)
			{
				Modal.Raise((string)data["error"]);
			}
			else
			{
				List<RetiroResultViewModel> listaRetiros = ConvertirJSONARetiros(data["objetoGenerico"]);
				DataManager.Instance.retirosDelMes = listaRetiros;

				RetirosMensualesRecibidos.Raise();
			}
		}
		catch (Exception e)
		{
			OffCargaScreen.Raise();
			Modal.Raise("Error en TraerRetirosPorMesAPI: " + e.Message);
		}
		finally
		{
			OffCargaScreen.Raise();
			retirosRequest.Dispose();
		}
	}

	
	/// <summary>
	/// Converts objetoGenerico into new list entries without touching DataManager. An empty array
	/// returns an empty list. A non-array node makes AsArray null, so the foreach throws. One entry
	/// with an unparsable "fecha" throws for the whole batch, and the callers' catch then reports
	/// it.
	/// </summary>
	private List<RetiroResultViewModel> ConvertirJSONARetiros(JSONNode data)
	{
		List<RetiroResultViewModel> listaRetiros = new List<RetiroResultViewModel>();

		foreach (KeyValuePair<string, JSONNode> _retiro in data.AsArray)
		{
			JSONNode retiroJson = _retiro;
			RetiroResultViewModel retiro = new RetiroResultViewModel
			{
				Id = retiroJson["id"].AsInt,
				IdCaja = retiroJson["idCaja"].AsInt,
				IdCajero = retiroJson["idCajero"].AsInt,
				IdSucursal = retiroJson["idSucursal"].AsInt,
				IdAdministrador = retiroJson["idAdministrador"].AsInt,
				Comentario = (string)retiroJson["comentario"],
				Documento = retiroJson["documento"].AsInt,
				Fecha = DateTime.Parse((string)retiroJson["fecha"]),
				Monto = retiroJson["monto"].AsDecimal,
				Receptor = (string)retiroJson["receptor"],
				NombreAdministrador = (string)retiroJson["nombreAdministrador"],
				NombreCajero = (string)retiroJson["nombreCajero"],
				NombreCaja = (string)retiroJson["nombreCaja"],
				NombreSucursal = (string)retiroJson["nombreSucursal"]
			};
			listaRetiros.Add(retiro);
		}
		return listaRetiros;
	}
	
	/// <summary>
	/// tipo selects which event follows a successful check. The default of 10 matches no case and
	/// leads to AdministradorAutorizado.
	/// </summary>
	public void ValidarAdministrador(LoginClientViewModel loginModel, int tipo = 10)
	{
		StartCoroutine(ValidarAdministradorAPI(loginModel, tipo));
	}

	public IEnumerator ValidarAdministradorAPI(LoginClientViewModel loginModel, int tipo = 10)
	{
		string uri = DEFAULT_API + PERMISO_ADMIN;

		var validarAdministradorRequest = CreateRequestData(uri, RequestType.POST, loginModel);
		yield return validarAdministradorRequest.SendWebRequest();

		string jsonResponse = validarAdministradorRequest.downloadHandler.text;

		try
		{
			JSONObject data = (JSONObject)JSON.Parse(jsonResponse);

			if (!data["success"].AsBool)
			{
				// On failure, "mensaje" and "error" are joined with a space. A missing key casts
				// to null and adds nothing.
				Modal.Raise((string)data["mensaje"] + " " + (string)data["error"]);
			}
			else
			{
				// Crear objeto con las credenciales del usuario
				CredencialesColaborador credenciales = new CredencialesColaborador
				{
					id = data["objetoGenerico"]["id"].AsInt,
					nombre = (string)data["objetoGenerico"]["nombre"],
					cargo = (string)data["objetoGenerico"]["cargo"],
					sucursal = (string)data["objetoGenerico"]["sucursal"],
					id_sucursal = data["objetoGenerico"]["id_sucursal"].AsInt
				};

				// Guardar las credenciales en el DataManager
				DataManager.Instance.CredencialesAdmin = credenciales;

				// The success Modal is raised before the tipo-specific event, so listeners act
				// while the popup is already shown.
				Modal.Raise("Autorización exitosa: El usuario tiene permisos.");

				// For example, tipo 1 raises AdministradorAutorizaRetiro, tipo 2 raises
				// AdministradorAutorizaDescuentoValor, and 10 or any other value raises
				// AdministradorAutorizado.
				switch (tipo)
				{
					case 1:
						AdministradorAutorizaRetiro.Raise();
						break;
					case 2:
						AdministradorAutorizaDescuentoValor.Raise();
						break;
					default:
						AdministradorAutorizado.Raise();
						break;
				}
			}
			// Reached on both success and server-failure paths. The catch raises OffCargaScreen
			// itself for exceptions.
			OffCargaScreen.Raise();
		}
		catch (Exception e)
		{
			OffCargaScreen.Raise();
			Modal.Raise("Error en ValidarAdministradorAPI: " + e.Message);
		}
		finally
		{
			validarAdministradorRequest.Dispose();
		}
	}
	
	public void LoginColaborador(LoginClientViewModel loginModel)
	{
		StartCoroutine(LoginColaboradorAPI(loginModel));
	}

	public IEnumerator LoginColaboradorAPI(LoginClientViewModel lc)
	{
		string uri = DEFAULT_API + LOGIN;

		var LoginRequest = CreateRequestData(uri, RequestType.POST, lc);
		
		yield return LoginRequest.SendWebRequest();

		string jsonResponse = LoginRequest.downloadHandler.text;

		try
		{
			JSONObject data = (JSONObject)JSON.Parse(jsonResponse);
			if (!data["success"].AsBool)
			{
				// "mensaje" and "error" are joined here without a separator, unlike
				// ValidarAdministradorAPI.
				Modal.Raise((string)data["mensaje"] + (string)data["error"]);
			}
			else
			{
				CredencialesColaborador credenciales = new CredencialesColaborador
				{
					Token = (string)data["objetoGenerico"]["Token"],
					id = data["objetoGenerico"]["id"].AsInt,
					nombre = (string)data["objetoGenerico"]["nombre"],
					cargo = (string)data["objetoGenerico"]["cargo"],
					sucursal = (string)data["objetoGenerico"]["sucursal"],
					id_sucursal = data["objetoGenerico"]["id_sucursal"].AsInt
				};

				// Credenciales is replaced only on success. A failed login keeps whatever
				// credentials were stored before.
				DataManager.Instance.Credenciales = credenciales;
				
				// LoginSuccessful is raised before the confirmation Modal, so listeners may change
				// screens before the popup appears.
				LoginSuccessful.Raise();

				Modal.Raise("Login exitoso.");
			}
			
			OffCargaScreen.Raise();
		}
		catch (Exception e)
		{
			OffCargaScreen.Raise();
			Modal.Raise("LoginColaboradoresAPI " + e?.ToString());
		}

		LoginRequest.Dispose();
	}


	public void DarAltaOModificarColaborador(AltaColaboradorPersonaViewModel c)
	{
		StartCoroutine(AltaOModificarColaboradorAPI(c));
	}
    
	public IEnumerator AltaOModificarColaboradorAPI(AltaColaboradorPersonaViewModel colaborador)
	{
		Debug.Log("AltaOModificarColaboradorAPI");
		// Posts to ALTA_COLABORADOR for both creating and updating. The server response decides
		// which case applied.
		string uri = DEFAULT_API + ALTA_COLABORADOR;

		var ColaboradorRequest = CreateRequestData(uri, RequestType.POST, colaborador);
		
		yield return ColaboradorRequest.SendWebRequest();

		string jsonResponse = ColaboradorRequest.downloadHandler.text;

		try
		{
			JSONObject data = (JSONObject)JSON.Parse(jsonResponse);
			bool isSuccess = data["success"].AsBool;
			
			if (!isSuccess)
			{
				Modal.Raise((string)data["error"]);
			}
			else
			{
				// The event is raised before the server message is shown. No local collaborator
				// list is updated here.
				ColaboradorModificacionOAltaExitoso.Raise();
				Modal.Raise((string)data["mensaje"]);
			}
			OffCargaScreen.Raise();
		}
		
		catch (Exception e)
		{
			OffCargaScreen.Raise();
			// The full exception text comes first, followed by the routine name as a suffix.
			Modal.Raise(e?.ToString() + " AltaOModificarColaborador");
		}
		
		ColaboradorRequest.Dispose();
	}
	
	/// <summary>
	/// Starts TraerColaboradores on this component. Like every coroutine started here, it stops if
	/// this component's GameObject is deactivated or destroyed before the response arrives.
	/// </summary>
	public void ListarColaboradores()
	{
		StartCoroutine(TraerColaboradores());
	}
}
