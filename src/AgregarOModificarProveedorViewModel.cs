/*
 * Plain serializable data holder: a nullable id, a text value and a list of integer ids that
 * starts empty rather than null.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class AgregarOModificarProveedorViewModel
{
    public int? IdProveedor { get; set; }
    public string RutProveedor { get; set; }
    public List<int> Productos { get; set; } = new List<int>();
}
