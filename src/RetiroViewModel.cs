/*
 * Serializable request of four integer ids, a Comentario, a decimal Monto and a Receptor string.
 */
using System;

[Serializable]
public class RetiroViewModel
{
    public int IdCaja { get; set; }
    public int IdCajero { get; set; }
    public int IdSucursal { get; set; }
    public int IdAdministrador { get; set; }
    public string Comentario { get; set; }
    public decimal Monto { get; set; }
    public string Receptor { get; set; }
}
