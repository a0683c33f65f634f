/*
 * Serializable wrapper whose ListaStock of ItemStockViewModel starts empty, not null.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class ListaStockParaActualizarViewModel
{
    public List<ItemStockViewModel> ListaStock { get; set; } = new List<ItemStockViewModel>();
}
