/*
 * Groups the data shapes for discounts at branch, product and service level: a discount's name,
 * percentage and date window, rows pairing a discount with a product or service, and small id-only
 * requests. The types that create a discount and link it in one step start SinTermino and Estado
 * as true, so a new discount is open-ended and active unless those are set. None of the types
 * holds logic; each is a set of properties.
 */
using System;
using UnityEngine;

    #region ViewModelDescuentoSucursal #5
/// <summary>
/// Describes a branch-wide discount; FechaInicio and FechaTermino are nullable, and SinTermino is a
/// separate flag beside FechaTermino.
/// </summary>
public class ViewModelDescuentoSucursal
{
    public int IdSucursal { get; set; }
    public string NombreDescuento { get; set; } = string.Empty;
    public DateTime? FechaInicio { get; set; }
    public DateTime? FechaTermino { get; set; }
    public bool SinTermino { get; set; }
    public bool Estado { get; set; } = true;
    public float PorcentajeDescuento { get; set; }
}
#endregion ViewModelDescuentoSucursal #9


#region DescuentoProductoViewModel #8
/// <summary>
/// Pairs a discount (IdDescuento, name, percentage, dates) with a product (IdProducto, name,
/// description); IdDescuentoProducto is a third id carried apart from both.
/// </summary>
public class DescuentoProductoViewModel
{
    // Agregados
    public int IdDescuentoProducto { get; set; }
    public int IdDescuento { get; set; }

    public string? NombreDescuento { get; set; }
    public float PorcentajeDescuento { get; set; }
    public DateTime? FechaInicio { get; set; }
    public DateTime? FechaTermino { get; set; }
    public int IdProducto { get; set; }
    public string? NombreProducto { get; set; }
    public string? DescripcionProducto { get; set; }
}
#endregion DescuentoProductoViewModel #16

#region DescuentoServicioViewModel #10
/// <summary>
/// Service counterpart of DescuentoProductoViewModel, with the same discount fields and IdServicio,
/// NombreServicio and DescripcionServicio in place of the product ones.
/// </summary>
public class DescuentoServicioViewModel
{
    public int IdDescuentoServicio { get; set; } // ejemplo: tabla join
    public int IdDescuento { get; set; }

    public string? NombreDescuento { get; set; }
    public float PorcentajeDescuento { get; set; }
    public DateTime? FechaInicio { get; set; }
    public DateTime? FechaTermino { get; set; }

    public int IdServicio { get; set; }
    public string? NombreServicio { get; set; }
    public string? DescripcionServicio { get; set; }
}
#endregion DescuentoServicioViewModel

#region DescuentoServicioSucursalViewModel #11
/// <summary>
/// Only a service id and a branch id, with no discount data.
/// </summary>
public class DescuentoServicioSucursalViewModel
{
    public int IdServicio { get; set; }
    public int IdSucursal { get; set; }
}
#endregion DescuentoServicioSucursalViewModel

#region DescuentoActivoServicioViewModel #12
/// <summary>
/// Discount linked to a service, with SinTermino and a non-nullable FechaModificacion; the
/// percentage is held in ProcentajeDescuento, so anything mapping it by name needs that exact
/// spelling.
/// </summary>
public class DescuentoActivoServicioViewModel
{
    public int IdDescuentoServicio { get; set; }
    public int IdDescuento { get; set; }
    public string NombreDescuento { get; set; }
    public float ProcentajeDescuento { get; set; }
    public DateTime? FechaInicio { get; set; }
    public DateTime? FechaTermino { get; set; }
    public bool SinTermino { get; set; }
    public DateTime FechaModificacion { get; set; }
}
#endregion DescuentoActivoServicioViewModel

#region DescuentoProductoSucursalViewModel #13
/// <summary>
/// Same pair as DescuentoServicioSucursalViewModel, but with a product id.
/// </summary>
public class DescuentoProductoSucursalViewModel
{
    public int IdProducto { get; set; }
    public int IdSucursal { get; set; }
}
#endregion DescuentoProductoSucursalViewModel

#region DescuentoActivoProductoViewModel #15
/// <summary>
/// Product counterpart of DescuentoActivoServicioViewModel, using PorcentajeDescuento for the
/// percentage.
/// </summary>
public class DescuentoActivoProductoViewModel
{
    public int IdDescuentoProducto { get; set; }
    public int IdDescuento { get; set; }
    public string NombreDescuento { get; set; }
    public float PorcentajeDescuento { get; set; }
    public DateTime? FechaInicio { get; set; }
    public DateTime? FechaTermino { get; set; }
    public bool SinTermino { get; set; }
    public DateTime FechaModificacion { get; set; }
}
#endregion DescuentoActivoProductoViewModel

#region IdDescuentoViewModel #2
/// <summary>
/// Carries a single discount id.
/// </summary>
public class IdDescuentoViewModel
{
    public int IdDescuento { get; set; }
}
#endregion IdDescuentoViewModel

#region CrearDescuentoYRelacionarServicioViewModel #1
/// <summary>
/// Everything needed to create a discount for a branch and link it to one service in the same
/// request; SinTermino and Estado start as true.
/// </summary>
public class CrearDescuentoYRelacionarServicioViewModel
{
    public string NombreDescuento { get; set; } = string.Empty;
    public int IdSucursal { get; set; }
    public DateTime? FechaInicio { get; set; }
    public DateTime? FechaTermino { get; set; }
    public bool SinTermino { get; set; } = true;
    public bool Estado { get; set; } = true;
    public float PorcentajeDescuento { get; set; }
    public int IdServicio { get; set; }
}
#endregion CrearDescuentoYRelacionarServicioViewModel #17

#region CrearDescuentoYRelacionarProductoViewModel #3
/// <summary>
/// Same as CrearDescuentoYRelacionarServicioViewModel, linking to IdProducto instead of IdServicio.
/// </summary>
public class CrearDescuentoYRelacionarProductoViewModel
{
    public string NombreDescuento { get; set; } = string.Empty;
    public int IdSucursal { get; set; }
    public DateTime? FechaInicio { get; set; }
    public DateTime? FechaTermino { get; set; }
    public bool SinTermino { get; set; } = true;
    public bool Estado { get; set; } = true;
    public float PorcentajeDescuento { get; set; }
    public int IdProducto { get; set; }
}
#endregion CrearDescuentoYRelacionarProductoViewModel

#region RelacionDescuentoServicioViewModel #14
/// <summary>
/// Links an existing discount id to a service id.
/// </summary>
public class RelacionDescuentoServicioViewModel
{
    public int IdDescuento { get; set; }
    public int IdServicio { get; set; }
}
#endregion RelacionDescuentoServicioViewModel

#region RelacionDescuentoProductoViewModel #4
/// <summary>
/// Links an existing discount id to a product id.
/// </summary>
public class RelacionDescuentoProductoViewModel
{
    public int IdDescuento { get; set; }
    public int IdProducto { get; set; }
}
#endregion RelacionDescuentoProductoViewModel
