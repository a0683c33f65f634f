/*
 * Adds nothing to IdSucursalViewModel; only the inherited IdSucursal is sent.
 */
using System;

[Serializable]
public class TraerProductosNegocioViewModel : IdSucursalViewModel
{
}
