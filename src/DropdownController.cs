/*
 * Wraps a TMP_Dropdown so callers work with option ids instead of list indices. _options mirrors
 * the dropdown entries one to one, with a placeholder at index 0 whose id of -1 stands for no
 * selection. SetOptions or InitializeWithNoOptions has to run before any selection so that
 * _options exists. Each user change is turned into a nullable id and re-raised through
 * OnValueChanged.
 */
using UnityEngine;
using TMPro;
using System.Collections.Generic;
using UnityEngine.Events;

[System.Serializable]
public class DropdownOption
{
    public string Text;
    public int Id;

    public DropdownOption(string text, int id)
    {
        Text = text;
        Id = id;
    }
}

public class DropdownController : MonoBehaviour
{
    [SerializeField] private TMP_Dropdown _dropdown;
    public int? SelectedId { get; set; }
    private List<DropdownOption> _options;
    const string EmptyOptionText = " Seleccione";
    const string NoOptionsText = "Sin Opciones";
    const int EmptyOptionId = -1;
    
    public UnityEvent<int?> OnValueChanged;

    private void Awake()
    {
        if (_dropdown == null)
        {
            _dropdown = GetComponent<TMP_Dropdown>();
        }

        _dropdown.onValueChanged.AddListener(OnDropdownValueChanged);
    }

    public void InitializeWithNoOptions()
    {
        // The only entry is a label carrying the placeholder id, so picking it yields null.
        _options = new List<DropdownOption> { new DropdownOption(NoOptionsText, EmptyOptionId) };
        _dropdown.ClearOptions();
            
        TMP_Dropdown.OptionDataList optionDataList = new TMP_Dropdown.OptionDataList();

        foreach (var option in _options)
        {
            optionDataList.options.Add(new TMP_Dropdown.OptionData(option.Text));
        }

        _dropdown.options = optionDataList.options;
        _dropdown.RefreshShownValue();
        SelectedId = null;
        _dropdown.value = 0;
    }

    public void SetOptions(List<DropdownOption> options)
    {
        // The placeholder is prepended, shifting caller options by one: options[0] appears at
        // dropdown index 1.
        _options = new List<DropdownOption> { new DropdownOption(EmptyOptionText, EmptyOptionId) };
        _options.AddRange(options);
        _dropdown.ClearOptions();
        TMP_Dropdown.OptionDataList optionDataList = new TMP_Dropdown.OptionDataList();

        foreach (var option in _options)
        {
            optionDataList.options.Add(new TMP_Dropdown.OptionData(option.Text));
        }

        _dropdown.options = optionDataList.options;
        _dropdown.RefreshShownValue();
        SelectedId = null;
        // If the index was not already 0, TMP_Dropdown raises onValueChanged here, which reaches
        // OnDropdownValueChanged and then OnValueChanged with null.
        _dropdown.value = 0;
    }
    
    private void OnDropdownValueChanged(int index)
    {
        // Any entry whose id is -1, including one passed in by a caller, is reported as null.
        if (_options[index].Id == EmptyOptionId)
        {
            SelectedId = null;
        }
        else
        {
            SelectedId = _options[index].Id;
        }

        OnValueChanged?.Invoke(SelectedId);
    }

    public void SelectById(int? id)
    {
        if (id is null)
        {
            _dropdown.value = 0;
            SelectedId = null;
        }
        else
        {
            // The id is searched over the full list, placeholder included; an unknown id falls
            // back to the placeholder.
            int index = _options.FindIndex(option => option.Id == id);
            if (index >= 0)
            {
                _dropdown.value = index;
                _dropdown.RefreshShownValue();
                SelectedId = id;
            }
            else
            {
                _dropdown.value = 0;
                SelectedId = null;
            }
        }
    }

    public void SetInteractable(bool state)
    {
        _dropdown.interactable = state;
    }
    
}
