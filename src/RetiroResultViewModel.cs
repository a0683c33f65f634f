/*
 * Serializable row with every field of RetiroViewModel, plus an Id, an integer Documento, a Fecha
 * and four Nombre strings.
 */
using System;

[Serializable]
public class RetiroResultViewModel
{
    public int Id { get; set; }
    public int IdCaja { get; set; }
    public int IdCajero { get; set; }
    public int IdSucursal { get; set; }
    public int IdAdministrador { get; set; }
    public string Comentario { get; set; }
    public int Documento { get; set; }
    public DateTime Fecha { get; set; }
    public decimal Monto { get; set; }
    public string Receptor { get; set; }
    public string NombreAdministrador { get; set; }
    public string NombreCajero { get; set; }
    public string NombreCaja { get; set; }
    public string NombreSucursal { get; set; }
}
