/*
 * Adds an integer IdUbicacionStock to the fields of ApiController.IdProductoSucursalViewModel.
 */
using System;

[Serializable]
public class IdProductoSucursalUbicacionViewModel : ApiController.IdProductoSucursalViewModel
{
    public int IdUbicacionStock { get; set; }
}
