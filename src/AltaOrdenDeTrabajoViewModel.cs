/*
 * Plain serializable data that gathers customer details, vehicle details, state ids, entry and
 * exit dates, a supervisor, time and money estimates, and the items and service operators in one
 * object.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class AltaOrdenDeTrabajoViewModel
{
    /// <summary>
    /// Nullable members can be left unset as null, while value-typed ones such as TipoCliente or
    /// IdSupervisor default to zero.
    /// </summary>
    public int? Id { get; set; }
    public int? NumeroDocumento { get; set; }
    public string RutCliente { get; set; }
    public string NombreCliente { get; set; }
    public int TipoCliente { get; set; }
    public string DireccionCliente { get; set; }
    public string ComunaCliente { get; set; }
    public string CiudadCliente { get; set; }
    public string TelefonoCliente { get; set; }
    public string TelefonoSecundarioCliente { get; set; }
    public string EmailCliente { get; set; }
    public int? IdVehiculo { get; set; }
    public string PatenteVehiculo { get; set; }
    public int? Kilometraje { get; set; }
    public int? KilometrajeSalida { get; set; }
    public string Marca { get; set; }
    public string Modelo { get; set; }
    /// <summary>
    /// Year is a short, so it holds values only up to 32767.
    /// </summary>
    public short? Year { get; set; }
    public string Chassis { get; set; }
    public string Version { get; set; }
    public string Motor { get; set; }
    public string Faire { get; set; }
    public string Faceite { get; set; }
    public string Fcomb { get; set; }
    public string Color { get; set; }
    public string Trasera { get; set; }
    public string Delantera { get; set; }
    public int? ProximoServicio { get; set; }
    public int IdEstadoOT { get; set; }
    public int IdEstadoNotificacionOT { get; set; }
    public string Comentario { get; set; }
    public string ComentarioSalida { get; set; }
    /// <summary>
    /// Both dates are nullable, so an instance can exist without an entry or an exit date.
    /// </summary>
    public DateTime? FechaEntrada { get; set; }
    public DateTime? FechaSalida { get; set; }
    public int IdSupervisor { get; set; }
    public int TiempoEstimado { get; set; }
    public decimal ValorServicios { get; set; }
    public int IdSucursal { get; set; }
    public string Solicitante { get; set; }
    /// <summary>
    /// ListaItem and OperadoresServicios have no initializer and start as null.
    /// </summary>
    public ListaItem ListaItem { get; set; }
    public List<OperadorServicio> OperadoresServicios { get; set; }
}
