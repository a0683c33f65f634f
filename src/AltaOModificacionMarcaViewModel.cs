/*
 * Adds no members to AltaOModificacionCategoriaViewModel, so it carries exactly the base data.
 */
using System;

[Serializable]
public class AltaOModificacionMarcaViewModel : AltaOModificacionCategoriaViewModel
{
}
