/*
 * Serializable record nesting one Empresa; IdProductosProveedor has no initializer, so it starts
 * null.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class Proveedor
{
    public int Id { get; set; }
    public Empresa Empresa { get; set; }
    public List<int> IdProductosProveedor { get; set; }
    public bool Estado { get; set; }
}
