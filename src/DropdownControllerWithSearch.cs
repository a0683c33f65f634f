using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Searchable drop-down: typing filters the option list, clicking an item sets SelectedId and
/// raises OnValueChanged with that id.
/// </summary>
public class DropdownControllerWithSearch : MonoBehaviour
{
    [SerializeField]
    private TMP_InputField inputField; // El campo de entrada con el buscador
    [SerializeField]
    private ScrollRect scrollRect; // El scroll rect que contiene la lista desplegable
    [SerializeField]
    private RectTransform content; // Content dentro del scroll rect donde se generan los items
    [SerializeField]
    private Button itemTemplate; // Plantilla de los botones para cada item de la lista

    /// <summary>
    /// Rows are matched by Text when the list is rebuilt, so two options with the same text both
    /// show the first one's id.
    /// </summary>
    public List<DropdownOption> _options = new List<DropdownOption>(); // Lista de opciones que se pasan desde fuera

    private List<String> filteredNames = new List<String>();

    public int? SelectedId { get; private set; }

    public UnityEvent<int?> OnValueChanged;

    /// <summary>
    /// Set only while SelectById writes inputField.text, so that write does not refilter and reopen
    /// the list.
    /// </summary>
    private bool isSystemInput = false; // Para evitar disparar eventos en asignaciones del sistema

    private void OnEnable()
    {
        // Listeners are added on enable and removed on disable, so toggling the object never
        // registers them twice.
        inputField.onValueChanged.AddListener(OnInputFieldChanged);
        inputField.onSelect.AddListener(OnInputFieldSelected);
        CerrarDropdown();
    }
    private void OnDisable()
    {
        // Cerrar el dropdown cuando el componente se desactiva
        CerrarDropdown();
        inputField.onValueChanged.RemoveListener(OnInputFieldChanged);
        inputField.onSelect.RemoveListener(OnInputFieldSelected);
    }

    public void CerrarDropdown()
    {
        // Desactivar el ScrollRect del dropdown
        scrollRect.gameObject.SetActive(false);
    }

    public void InitializeWithNoOptions()
    {
        // The placeholder uses id -1, which SelectById treats as no selection.
        _options = new List<DropdownOption> { new DropdownOption("Sin Opciones", -1) };
        filteredNames = new List<String>();
        UpdateDropdownList();
        SelectById(null);
    }
    public void SetOptions(List<DropdownOption> options)
    {
        // Copies the list, so later changes to the caller's list do not reach the options.
        _options = new List<DropdownOption>(options);
        filteredNames = new List<String>();
        UpdateDropdownList();
    }

    // Filtra los items según el texto de búsqueda (inputField.text)
    void OnInputFieldChanged(string inputText)
    {
        // Filter ranks matches that start with the typed text above those that only contain it,
        // then shorter texts first; e.g. typing "ab" puts "Abc" before "Xabc" and "Abc" before
        // "Abcd".
        if (!isSystemInput)
        {
            // Filtrar las opciones basándote en el texto de entrada
            filteredNames = _options
                .Where(option => option.Text.ToLower().Contains(inputText.ToLower()))
                .OrderByDescending(option => option.Text.ToLower().StartsWith(inputText.ToLower()))
                .ThenBy(option => option.Text.Length) // Los más cortos van arriba en caso de igualdad
                .Select(option => option.Text)
                .ToList();

            UpdateDropdownList();
        }
    }

    private void OnInputFieldSelected(string text)
    {
        // Selecting the field shows every option, whatever text is already in it.
        filteredNames = _options.Select(option => option.Text).ToList();
        UpdateDropdownList();
    }

    // Actualiza la visibilidad y la cantidad de items mostrados
    void UpdateDropdownList()
    {
        // Limpiar los items existentes
        foreach (Transform child in content)
        {
            // Destroy takes effect at end of frame, so old rows still exist during this frame's
            // layout rebuild.
            Destroy(child.gameObject);
        }

        if (filteredNames.Count == 0)
        {
            // Empty filter hides the list without clearing SelectedId.
            scrollRect.gameObject.SetActive(false); // Ocultar el scroll rect si no hay opciones
            return;
        }

        // Mostrar el scroll rect si hay opciones
        scrollRect.gameObject.SetActive(true);

        // Generar los elementos filtrados
        foreach (var name in filteredNames)
        {
            // Looks up by text, not id; the first option with a matching text wins.
            var option = _options.FirstOrDefault(opt => opt.Text == name);

            if (option == null)
            {
                continue; // Ignorar esta iteración si no se encuentra la opción
            }

            Button newItem = Instantiate(itemTemplate, content);
            newItem.GetComponentInChildren<TMP_Text>().text = option.Text;
            // Captures the option's id, so a click still reports the right id after _options is
            // replaced.
            newItem.onClick.AddListener((() => OnItemClicked(option.Id)));
            newItem.gameObject.SetActive(true); // Asegúrate de que el botón esté activo
        }

        // Reconstruir el layout para que se acomoden los elementos
        Canvas.ForceUpdateCanvases();
        // Height is set from the template height times the count, e.g. 5 rows of 30 units give
        // 150, so rows taller than the template are clipped.
        LayoutRebuilder.ForceRebuildLayoutImmediate(content);

        // Ajustar el content para que contenga todos los elementos
        content.sizeDelta = new Vector2(content.sizeDelta.x, filteredNames.Count * itemTemplate.GetComponent<RectTransform>().sizeDelta.y);

        // Asegurarse de que el scroll esté en la parte superior
        scrollRect.verticalNormalizedPosition = 1f;
    }

    // Función cuando se hace clic en un item
    void OnItemClicked(int id)
    {
        // If the id is no longer in _options the click only closes the list and fires no event.
        var selectedOption = _options.FirstOrDefault(opt => opt.Id == id);
        if (selectedOption != null)
        {

            // This write is not guarded by isSystemInput, so it runs the filter and reopens the
            // list before it is hidden below.
            inputField.text = selectedOption.Text;
            SelectedId = id;
            OnValueChanged?.Invoke(SelectedId);
        }
        // Ocultar la lista desplegable
        scrollRect.gameObject.SetActive(false);
    }


    // Método para actualizar la selección desde otro script por ID
    public void SelectById(int? id)
    {
        // With no options the call returns early and SelectedId keeps its earlier value.
        if (_options == null || !_options.Any())
        {
            Debug.LogWarning("La lista de opciones es nula o está vacía.");
            return;
        }

        // SelectById never raises OnValueChanged; only a click does.
        isSystemInput = true; // Activamos el control de evento del sistema

        // Null and -1 both mean no selection and clear the field.
        if (id == null || id == -1)
        {
            inputField.text = string.Empty; // Establece el valor por defecto en el InputField
            SelectedId = null;
        }
        else
        {
            var selectedOption = _options.FirstOrDefault(opt => opt.Id == id);
            if (selectedOption != null)
            {

                inputField.text = selectedOption.Text; // Establece el texto en el InputField
                SelectedId = (int)id;
            }
            else
            {
                inputField.text = string.Empty; // Establece el valor por defecto en el InputField
                SelectedId = null;              // Deja SelectedId como null si no se encuentra
            }
        }

        isSystemInput = false; // Desactivamos el control de evento del sistema
        CerrarDropdown();
    }

    public void ClearText()
    {
        inputField.text = "";
    }
}
