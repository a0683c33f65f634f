/*
 * Lists suppliers: enabling the screen requests them from the API. ListarProveedores rebuilds one
 * striped row per supplier from DataManager.Instance.proveedores and keeps the header row.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProveedoresHandler : MonoBehaviour
{
    public GameEventSO OnCargaScreen;

    [SerializeField]
    public Proveedor proveedorSeleccionado;

    #region PRODUCTOS PROVEEDOR

    public Color oddColor;
    public Color evenColor;
    public FilaProveedor proveedorPrefab;
    public Transform ColumnTransform;

    /// <summary>
    /// Runs on every enable, so each time the screen opens the list is requested again.
    /// </summary>
    private void OnEnable()
    {
        SolicitarListaProveedores();
    }

    public void ConsultarMasDatosProveedor(int id)
    {
    }

    public void SolicitarListaProveedores()
    {
        ApiController.Instance.ListarProveedores();
    }

    public void ListarProveedores()
    {
        LimpiarLista();
        // With no suppliers, the old rows are still cleared and the list stays empty.
        if (DataManager.Instance.proveedores.Count == 0) return;

        for (int i = 0; i < DataManager.Instance.proveedores.Count; i++)
        {
            Proveedor p = DataManager.Instance.proveedores[i];
            FilaProveedor f = Instantiate(proveedorPrefab, ColumnTransform);
            int pos = i + 1;

            PopularDatosProveedor(pos, f, p);

            // Index 0 gets evenColor, so the first row uses the even colour.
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

    /// <summary>
    /// Requires Empresa and IdProductosProveedor to be set; the product column shows that list's
    /// count.
    /// </summary>
    private void PopularDatosProveedor(int pos, FilaProveedor f, Proveedor p)
    {
        f.Numero.text = pos.ToString();
        f.IdProveedor.text = p.Id.ToString();
        f.Rut.text = p.Empresa.rut_empresa;
        f.Nombre.text = p.Empresa.razon_social;
        f.CantidadProductos.text = p.IdProductosProveedor.Count.ToString();
        f.Estado.text = p.Estado == true ? "Activo" : "Inactivo";
        f.SetId(p.Id);
    }

    public void LimpiarLista()
    {
        // Empieza en 1 para no destruir cabecera.
        if (this.ColumnTransform.childCount > 1)
        {
            for (int i = 1; i < ColumnTransform.childCount; i++)
            {
                Transform child = ColumnTransform.GetChild(i);
                Destroy(child.gameObject);
            }
        }
    }
    #endregion

}
