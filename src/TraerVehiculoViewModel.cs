/*
 * Serializable wrapper around a single Patente string.
 */
using System;

[Serializable]
public class TraerVehiculoViewModel
{
    public string Patente { get; set; }
}
