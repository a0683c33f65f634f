/*
 * Shows the current branch's saved carts as a paged list. SolicitarListas asks ApiController for
 * the carts, and ActualizarListaCarros takes DataManager.listas and lists them. ListarCarros
 * restarts paging at page 1, and ActualizarPagina rebuilds the rows of the current Paginacion
 * page. The next and previous buttons move the page and rebuild it.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class VistaListas : MonoBehaviour
{
    List<ListaItem> Listas = new List<ListaItem>();

    [SerializeField]
    private int elementosPorPagina = 10;
    public GameEventSO OnCargaScreen;
    public Color oddColor;
    public Color evenColor;
    public FillaCarro filaCarro;

    [Header("Paginacion Productos")]
    [Space]
    [SerializeField]
    private TMP_Text paginaActualText;
    [SerializeField]
    private TMP_Text TotalPaginasText;
    [SerializeField]
    private TMP_Text totalElementosText;

    [SerializeField]
    private Button botonPaginaSiguiente;
    [SerializeField]
    private Button botonPaginaAnterior;

    private Paginacion paginacion;
    public Transform CarrosTransform;
    public GameEventStringSO Modal;

    #region CARROS VIEJOS

    /// <summary>
    /// Buttons are hooked on enable and unhooked on disable, so clicks are not handled twice after
    /// re-enabling.
    /// </summary>
    private void OnEnable()
    {
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
    }
    private void OnDisable()
    {
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
    }
    public void SolicitarListas()
    {
        ApiController.Instance.ObtenerListasPorSucursal(DataManager.Instance.sucursalActual.id);
    }

    /// <summary>
    /// Keeps child 0 and destroys the rest; the deferred Destroy keeps childCount fixed during the
    /// loop.
    /// </summary>
    public void LimpiarLista()
    {
        if (CarrosTransform.childCount > 1)
        {
            for (int i = 1; i < CarrosTransform.childCount; i++)
            {
                Transform child = CarrosTransform.GetChild(i);
                Destroy(child.gameObject);
            }
        }
    }

    public void ActualizarListaCarros()
    {
        Listas = DataManager.Instance.listas;
        ListarCarros();
    }


    #region PAGINACION

    /// <summary>
    /// An empty list raises a modal and leaves paginacion unchanged; otherwise paging restarts at
    /// page 1 for the new count.
    /// </summary>
    public void ListarCarros()
    {
        LimpiarLista();
        if (Listas.Count == 0)
        {
            Modal.Raise("0 Carros encontrados.");
        }
        else
        {
            InicializarPaginacion(Listas.Count);
            ActualizarPagina();
        }
    }
    public void InicializarPaginacion(int total)
    {
        paginacion = new Paginacion(total, elementosPorPagina, 1);
        totalElementosText.text = total.ToString();
    }
    public void ActualizarPagina()
    {
        LimpiarLista();
        if (Listas.Count == 0)
        {
            Modal.Raise("0 Carros encontrados.");
        }
        else
        {
            // The previous button is disabled on the first page and the next button on the last
            // page.
            botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
            botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

            int indiceInicio = paginacion.ObtenerIndiceInicio();
            int indiceFinal = paginacion.ObtenerIndiceFinal();
            Debug.Log("Listar Carros");
            // i indexes the whole Listas, so row numbers continue across pages and row color
            // follows that overall index.
            for (int i = indiceInicio; i < indiceFinal; i++)
            {
                ListaItem auxCarro = Listas[i];
                FillaCarro auxFila = Instantiate(filaCarro, CarrosTransform);
                int pos = i + 1;
                PopularDatosCarro(pos, auxFila, auxCarro);

                // Alternar el color de los filas
                if (i % 2 == 0)
                {
                    auxFila.Background.color = evenColor;
                }
                else
                {
                    auxFila.Background.color = oddColor;
                }

            }
            ActualizarTextoPaginacion();
        }

    }

    /// <summary>
    /// IdListaItem is nullable, and .Value requires it to be set.
    /// </summary>
    private void PopularDatosCarro(int pos, FillaCarro f, ListaItem l)
    {

        f.Id.text = l.IdListaItem.ToString();


        f.Comentario.text = l.Comentario;
        f.Fecha.text = l.FechaModificacion.ToString("yyyy-MM-dd");


        f.Items.text = l.Items.Count.ToString();

        f.SetId(l.IdListaItem.Value);

    }

    /// <summary>
    /// Paginacion moves the page, then the whole visible page is rebuilt.
    /// </summary>
    public void SiguientePagina()
    {
        paginacion.SiguientePagina();
        ActualizarPagina();
    }

    public void PaginaAnterior()
    {
        paginacion.PaginaAnterior();
        ActualizarPagina();
    }

    private void ActualizarTextoPaginacion()
    {
        paginaActualText.text = paginacion.PaginaActual.ToString();
        TotalPaginasText.text = paginacion.TotalPaginas.ToString();
    }

    #endregion
    #endregion
}
