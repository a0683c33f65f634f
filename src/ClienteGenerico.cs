/*
 * Holds the customer data collected by the order form; RUT, name and phone start empty, IdCliente
 * may be null and the other strings start null.
 */
using UnityEngine;
public class ClienteGenerico
{
    public string RutCliente { get; set; } = string.Empty;
    public string NombreCliente { get; set; } = string.Empty;
    public string TelefonoCliente { get; set; } = string.Empty;

    public int? IdCliente { get; set; }
    public int TipoCliente { get; set; }
    public string DireccionCliente { get; set; }
    public string ComunaCliente { get; set; }
    public string CiudadCliente { get; set; }
    public string TelefonoSecundarioCliente { get; set; }
    public string EmailCliente { get; set; }


}
