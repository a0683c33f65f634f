/*
 * Serializable wrapper around a single integer, IdVehiculo.
 */
using System;

[Serializable]
public class IdVehiculoViewModel
{
    public int IdVehiculo { get; set; }
}
