/*
 * Drives three lists on one screen: branches, plazas and cash registers. On enable it sends one
 * ApiController request per list, raising the loading event before each. The ListarX methods
 * rebuild each list from the matching DataManager collection, numbering rows from 1 and
 * alternating background colors. RespuestaConsulta logs a message and shows it in the result
 * label.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;


public class SucursalesHandler : MonoBehaviour
{
    public GameEventSO OnCargaScreen;

    [SerializeField] public Sucursal sucursalSeleccionada;
    public FilaSucursal sucursalPrefab;
    public FilaPlaza plazaPrefab;
    public FilaCaja cajaPrefab;
    public Transform SucursalesTransform;
    public Transform PlazasTransform;
    public Transform CajasTransform;

    public Color oddColor;
    public Color evenColor;
    
    [SerializeField]private TMP_Text OutConsultaText ;

    private void OnEnable()
    {
        SolicitarListaSucursales();
        SolicitarPlazas();
        SolicitarCajas();
    }

    public void SolicitarPlazas()
    {
        // Each request raises the loading screen, so OnEnable raises it three times.
        OnCargaScreen.Raise();
        ApiController.Instance.ListarPlazas();
    }

    public void SolicitarCajas()
    {
        OnCargaScreen.Raise();
        // Registers are requested for DataManager's current branch, not for sucursalSeleccionada.
        ApiController.Instance.TraerCajasPorSucursal(DataManager.Instance.sucursalActual.id);
    }


    public void SolicitarListaSucursales()
    {
        OnCargaScreen.Raise();
        ApiController.Instance.ListarSucursales();
    }

    public void LimpiarLista(Transform t)
    {
        // Index 0 is skipped so the first child stays. Deferred Destroy keeps childCount from
        // shrinking mid-loop, so every later child is visited.
        if (t.childCount > 1)
        {
            for (int i = 1; i < t.childCount; i++)
            {
                var child = t.GetChild(i);
                Destroy(child.gameObject);
            }
        }
    }

    public void ListarCajas()
    {
        LimpiarLista(CajasTransform);

        // An empty collection leaves only the kept first child.
        if (DataManager.Instance.cajasConsultadas.Count == 0)
            return;

        for (int i = 0; i < DataManager.Instance.cajasConsultadas.Count; i++)
        {
            var c = DataManager.Instance.cajasConsultadas[i];

            FilaCaja f = Instantiate(cajaPrefab, CajasTransform);
            var posInLista = (i + 1);
            PopularDatosCaja(posInLista, f, c);

            // The test is on the zero-based index, so the first row, numbered 1, gets evenColor
            // and the second gets oddColor.
            if (i % 2 == 0)
            {
                f.Background.color = evenColor;
            }
            else
            {
                f.Background.color = oddColor;
            }
        }
    }
    
    public void ListarSucursales()
    {
        LimpiarLista(SucursalesTransform);

        if (DataManager.Instance.sucursales.Count == 0)
            return;

        for (int i = 0; i < DataManager.Instance.sucursales.Count; i++)
        {
            var s = DataManager.Instance.sucursales[i];

            FilaSucursal f = Instantiate(sucursalPrefab, SucursalesTransform);
            var posInLista = (i + 1);
            PopularDatosSucursal(posInLista, f, s);

            // This uses the same coloring rule as ListarCajas.
            if (i % 2 == 0)
            {
                f.Background.color = evenColor;
            }
            else
            {
                f.Background.color = oddColor;
            }
        }
    }
    
    private void PopularDatosCaja(int pos, FilaCaja f, Caja c)
    {
        f.Numero.text = pos.ToString();
        f.Nombre.text = c.NombreCaja.ToString();
        // The branch name is looked up by id in DataManager rather than read from the register.
        f.Sucursal.text = DataManager.Instance.ObtenerNombreSucursalPorId(c.IdSucursal);
        f.IdCaja.text = c.Id.ToString();
        f.SetId(c.Id);
    }

    private void PopularDatosSucursal(int pos, FilaSucursal f, Sucursal s)
    {
        f.Numero.text = pos.ToString();
        f.IdSucursal.text = s.id.ToString();
        f.Nombre.text = s.Nombre.ToString();
        // The contact and plaza values come from objects nested in the branch.
        f.Email.text = s.Contacto.email.ToString();
        f.Telefono.text = s.Contacto.telefono_principal.ToString();
        f.Plaza.text = s.Plaza.NombrePlaza.ToString();
        
        f.SetId(s.id);
    }
    

    public void ListarPlazas()
    {
        LimpiarLista(PlazasTransform);

        if (DataManager.Instance.Plazas.Count == 0)
            return;

        for (int i = 0; i < DataManager.Instance.Plazas.Count; i++)
        {
            var s = DataManager.Instance.Plazas[i];

            FilaPlaza f = Instantiate(plazaPrefab, PlazasTransform);
            var posInLista = (i + 1);
            PopularDatosPlaza(posInLista, f, s);

            if (i % 2 == 0)
            {
                f.Background.color = evenColor;
            }
            else
            {
                f.Background.color = oddColor;
            }
        }
    }

    private void PopularDatosPlaza(int pos, FilaPlaza f, Plaza p)
    {
        f.Numero.text = pos.ToString();
        f.IdPlaza.text = p.Id.ToString();
        f.Nombre.text = p.NombrePlaza.ToString();
        
        f.SetId(p.Id);
    }


    public void RespuestaConsulta(string _string)
    {
        Debug.Log("RespuestaConsulta " + _string);
        OutConsultaText.text = _string;
    }
}
