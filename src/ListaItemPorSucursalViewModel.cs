/*
 * Adds nothing to IdSucursalViewModel and carries only the inherited IdSucursal.
 */
using System;

[Serializable]
public class ListaItemPorSucursalViewModel : IdSucursalViewModel
{
}
