/*
 * Builds a searchable name picker. On enable it reads one column of the first sheet of an .xlsx
 * workbook into allNames, and it fills a scroll list with buttons cloned from itemTemplate
 * whenever the input field is selected or edited. Clicking a row copies its text into the field
 * and hides the list. Listeners added in OnEnable are removed in OnDisable, so re-enabling doesn't
 * stack duplicate handlers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ExcelDataReader;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Data;

public class CustomDropdownWithScroll : MonoBehaviour
{
    public TMP_InputField inputField;
    public ScrollRect scrollRect;
    public RectTransform content;
    public Button itemTemplate;
    public List<string> allNames;
    /// <summary>
    /// Holds the rows currently shown; it is replaced wholesale on each search or selection rather
    /// than edited in place.
    /// </summary>
    private List<string> filteredNames = new List<string>();
    /// <summary>
    /// The sheet in StreamingAssets, which a built player keeps as files, opened straight from disk
    /// through File.Exists and File.Open.
    /// </summary>
    private string excelFilePath => Path.Combine(Application.streamingAssetsPath, "DataSet.xlsx"); // Ruta a tu archivo Excel
    public string columnName = "Comuna"; // Nombre de la columna en el Excel

    void OnEnable()
    {
        // Loading runs on every enable, so the workbook is read again each time the object is
        // enabled; the list starts hidden until the field is focused or edited.
        LoadExcelData();
        CerrarDropdown();
        inputField.onValueChanged.AddListener(OnInputFieldChanged);
        inputField.onSelect.AddListener(OnInputFieldSelected);
    }

    void OnDisable()
    {
        CerrarDropdown();
        inputField.onValueChanged.RemoveListener(OnInputFieldChanged);
        inputField.onSelect.RemoveListener(OnInputFieldSelected);
    }

    public void CerrarDropdown()
    {
        scrollRect.gameObject.SetActive(false);
    }

    void OnInputFieldChanged(string inputText)
    {
        // Keeps names that contain the text, ignoring case, and lists those that start with it
        // first (true sorts above false when descending), then shorter before longer. For input
        // "ma" with names Alma, Malta and Mar the order is Mar, Malta, Alma. Empty input matches
        // and prefix-matches every name, so all names come back sorted by length.
        filteredNames =
            allNames
                .Where(name =>
                    name.ToLower()
                        .Contains(inputText.ToLower()))
                .OrderByDescending(name =>
                    name.ToLower()
                        .StartsWith(inputText.ToLower()))
                .ThenBy(name => name.Length)
                .ToList();
        UpdateDropdownList();
    }

    void OnInputFieldSelected(string _string)
    {
        // Focusing the field shows every name in load order, unfiltered.
        filteredNames = allNames.ToList();
        UpdateDropdownList();
    }

    void UpdateDropdownList()
    {
        // Destroy is deferred to the end of the frame, so this loop can walk content while
        // removing; the old rows disappear after the new ones have been added.
        foreach (Transform child in content)
        {
            Destroy(child.gameObject);
        }

        if (filteredNames.Count == 0)
        {
            scrollRect.gameObject.SetActive(false);
            return;
        }

        scrollRect.gameObject.SetActive(true);

        foreach (string name in filteredNames)
        {
            Button newItem = Instantiate(itemTemplate, content);
            newItem.GetComponentInChildren<TMP_Text>().text = name;
            // name is the foreach variable, which C# captures fresh for each iteration, so each
            // button reports its own text.
            newItem.onClick.AddListener(() => OnItemClicked(name));
            newItem.gameObject.SetActive(true);
        }

        // Actualizar el layout para recalcular el tamaño del contenido
        Canvas.ForceUpdateCanvases();
        // Height is the row count times the template's height; for example, 12 matches with a
        // 30-unit template give 360. A verticalNormalizedPosition of 1 is the top of the scroll
        // range.
        content.sizeDelta = new Vector2(content.sizeDelta.x,
            filteredNames.Count * itemTemplate.GetComponent<RectTransform>().sizeDelta.y);
        scrollRect.verticalNormalizedPosition = 1f; // Ir al inicio de la lista
    }

    void OnItemClicked(string name)
    {
        inputField.text = name;
        scrollRect.gameObject.SetActive(false);
    }

    void LoadExcelData()
    {
        if (!File.Exists(excelFilePath))
        {
            Debug.LogError("El archivo Excel no se encuentra en la ruta especificada: " + excelFilePath);
            return;
        }

        using (var stream = File.Open(excelFilePath, FileMode.Open, FileAccess.Read))
        {
            using (var reader = ExcelReaderFactory.CreateReader(stream))
            {
                // UseHeaderRow makes the sheet's first row the column names, so columnName is
                // matched against header text and data starts on the second row.
                var conf = new ExcelDataSetConfiguration
                {
                    ConfigureDataTable = _ => new ExcelDataTableConfiguration
                    {
                        UseHeaderRow = true
                    }
                };

                var dataSet = reader.AsDataSet(conf);
                var table = dataSet.Tables[0];

                // Encontrar la columna por nombre
                int columnIndex = -1;
                for (int i = 0; i < table.Columns.Count; i++)
                {
                    if (table.Columns[i].ColumnName.Equals(columnName, StringComparison.OrdinalIgnoreCase))
                    {
                        columnIndex = i;
                        break;
                    }
                }

                if (columnIndex == -1)
                {
                    Debug.LogError("La columna '" + columnName + "' no se encontró en el archivo Excel.");
                    return;
                }

                // allNames is cleared only once the column is found, so a missing file or column
                // leaves the previous list in place. Blank or whitespace cells are skipped;
                // duplicates are kept.
                allNames.Clear();
                foreach (DataRow row in table.Rows)
                {
                    string columnValue = row[columnIndex].ToString();
                    if (!string.IsNullOrWhiteSpace(columnValue))
                    {
                        allNames.Add(columnValue);
                    }
                }
            }
        }
    }
}
