/*
 * Serializable record in which Id, IdOperador and Fecha are nullable and read null when unset,
 * while ValorServicio is a decimal.
 */
using System;

[Serializable]
public class OperadorServicio
{
    public int? Id { get; set; }
    public int IdOT { get; set; }
    public int IdServicio { get; set; }
    public int? IdOperador { get; set; }
    public int IdEstadoServicio { get; set; }
    public decimal ValorServicio { get; set; }
    public string NombreServicio { get; set; }
    public DateTime? Fecha { get; set; }
}
