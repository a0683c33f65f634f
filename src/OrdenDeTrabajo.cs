/*
 * Serializable record that repeats the fields of Vehiculo, from Patente to ProximoServicio, next
 * to its own ids, dates and values, with no Vehiculo object attached. Kilometraje,
 * KilometrajeSalida and ProximoServicio are plain int here but int? in Vehiculo, so an unset value
 * reads 0 here and null there. FCabina and FComb differ only in case from Vehiculo's Fcabina and
 * Fcomb, which matters to any case-sensitive name matching.
 */
using System;

[Serializable]
public class OrdenDeTrabajo
{
    public int Id { get; set; }
    public int IdCliente { get; set; }
    public int IdVehiculo { get; set; }
    public int IdEstadoOT { get; set; }
    public int IdListaItem { get; set; }
    public int IdSupervisor { get; set; }
    public int IdSucursal { get; set; }
    public string Comentario { get; set; }
    public string ComentarioSalida { get; set; }
    public DateTime FechaEntrada { get; set; }
    /// <summary>
    /// Nullable, while FechaEntrada and FechaModificacion read DateTime.MinValue when unset.
    /// </summary>
    public DateTime? FechaSalida { get; set; }
    public DateTime FechaModificacion { get; set; }
    public int TiempoEstimado { get; set; }
    public decimal ValorServicios { get; set; }
    public int NumeroOrden { get; set; }
    public string RutCliente { get; set; }
    public int IdTipoCliente { get; set; }
    public int? NumeroDocumento { get; set; }
    public string Patente { get; set; }
    public int Kilometraje { get; set; }
    public int KilometrajeSalida { get; set; }
    public string Marca { get; set; }
    public short? Year { get; set; }
    public string Version { get; set; }
    public string Modelo { get; set; }
    public string Motor { get; set; }
    public string Chassis { get; set; }
    public string Color { get; set; }
    public string Faire { get; set; }
    public string Faceite { get; set; }
    public string FCabina { get; set; }
    public string FComb { get; set; }
    public string Trasera { get; set; }
    public string Delantera { get; set; }
    public int ProximoServicio { get; set; }
    public string Solicitante { get; set; }
    public int? IdEstadoNotificacionOT { get; set; }
    /// <summary>
    /// Has no initializer, so it stays null until set, unlike Documento.ListaItem.
    /// </summary>
    public ListaItem Carro { get; set; }
}
