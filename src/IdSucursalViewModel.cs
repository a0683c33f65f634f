/*
 * Serializable wrapper around one integer, IdSucursal; several request classes inherit it.
 */
using System;

[Serializable]
public class IdSucursalViewModel
{
    public int IdSucursal { get; set; }
}
