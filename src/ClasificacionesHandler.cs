/*
 * Shows brands as a vertical list and categories as a horizontal row of panels, each panel holding
 * its subcategory texts, all built from the lists in DataManager.Instance whenever the object is
 * enabled. The Recargar methods only raise the loading event and ask ApiController for fresh
 * brands, measures or categories; they do not rebuild the views themselves. Each Listar method
 * first clears its parent through LimpiarLista and then instantiates one prefab per item.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class ClasificacionesHandler : MonoBehaviour
{
    /// <summary>
    /// Raised by each Recargar method before its API call.
    /// </summary>
    public GameEventSO OnCargaScreen;
    [SerializeField] private int MarcaItemHeight = 60;
    [SerializeField] private int itemWidth = 300;
    [SerializeField] private int minContentWidth = 1400;
    public Transform MarcasTransform;
    public Transform CategoriaTransform;
    public RectTransform CategoriasContent;
    public RectTransform MarcasContent;
    public HorizontalLayoutGroup HorizontalLayoutGroup;

    public ElementoDeTexto texto;
    public PanelCategoria pc;
    void OnEnable()
    {
        ListarMarcas();
        ListarCategorias();
    }
    public void RecargarMarcas()
    {
        OnCargaScreen.Raise();
        ApiController.Instance.ListarMarcas();
    }
    public void RecargarMedidas()
    {
        OnCargaScreen.Raise();
        ApiController.Instance.ListarMedidas();
    }
    public void RecargarCategorias()
    {
        OnCargaScreen.Raise();
        ApiController.Instance.ListarCategorias();
    }
    public void ListarCategorias()
    {
        LimpiarLista(CategoriaTransform);
        // With no categories the old panels are removed, but the content width stays as it was.
        if (DataManager.Instance.categorias.Count == 0)
        {
            return;
        }
        // Width grows by itemWidth per category plus 5, with a floor of minContentWidth: 3
        // categories give 905, raised to 1400; 6 give 1805.
        var contentWidth = DataManager.Instance.categorias.Count * itemWidth + 5;
        Debug.Log("TOTAL CATEGORIAS :" + DataManager.Instance.categorias.Count);
        if (contentWidth < minContentWidth)
        {
            contentWidth = minContentWidth;
        }
        CategoriasContent.sizeDelta = new Vector2(contentWidth, CategoriasContent.sizeDelta.y);
        for (var i = 0; i < DataManager.Instance.categorias.Count; i++)
        {
            var categoria = DataManager.Instance.categorias[i];
            PanelCategoria panelCategoria = Instantiate(pc, CategoriaTransform);
            panelCategoria.SetText(categoria.Nombre);
            foreach (var Subcategoria in categoria.Subcategorias)
            {
                ElementoDeTexto sub = Instantiate(texto, panelCategoria.transform);
                sub.SetText(Subcategoria.Nombre);
            }
        
        }
         // Forces the horizontal layout to be computed now rather than at the next layout pass, so
         // the new panels are placed at once.
         HorizontalLayoutGroup.CalculateLayoutInputHorizontal();
        HorizontalLayoutGroup.SetLayoutHorizontal();
    }
    public void ListarMarcas()
    {
        LimpiarLista(MarcasTransform);
        if (DataManager.Instance.marcas.Count == 0)
        {
            return;
        }

        int contentHeight = DataManager.Instance.marcas.Count * MarcaItemHeight;

        Debug.Log("Listar");
        for (var i = 0; i < DataManager.Instance.marcas.Count; i++)
        {
            var marca = DataManager.Instance.marcas[i];
            ElementoDeTexto et = Instantiate(texto, MarcasTransform);
            et.SetText(marca.Nombre);
        }

    }


    public void LimpiarLista(Transform parent)
    {
        // Destroy takes effect at the end of the frame, so childCount and the indices stay fixed
        // while the loop runs and every child is reached.
        for (var i = 0; i < parent.childCount; i++){

            var t = parent.GetChild(i);
            Destroy(t.gameObject);
        }
    }


}
