/*
 * Two request shapes for a category and a subcategory; Id is nullable, and the subcategory also
 * carries IdCategoria.
 */
#region ViewModel
public class AltaOModificacionCategoriaViewModel
{
    public int? Id { get; set; }
    public string Nombre { get; set; } = string.Empty;
}
public class AltaOModificacionSubcategoriaViewModel
{
    public int? Id { get; set; }
    public int IdCategoria { get; set; }
    public string Nombre { get; set; } = string.Empty;
}
#endregion
