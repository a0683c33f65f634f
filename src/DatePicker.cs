using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

/// <summary>
/// Date selector that reads either three dropdowns or three typed fields, chosen by
/// usarInputFields; every getter follows the same flag, so the unused set of controls may be left
/// unassigned.
/// </summary>
public class DatePicker : MonoBehaviour
{
    [Header("Modo de selección")]
    public bool usarInputFields = false;

    [Header("Dropdowns")]
    public TMP_Dropdown dayDropdown, monthDropdown, yearDropdown;

    [Header("InputFields")]
    public TMP_InputField dayInput, monthInput, yearInput;

    /// <summary>
    /// Captured once when the component is created, so a picker kept alive past midnight still
    /// preloads the earlier date.
    /// </summary>
    private int currentYear = DateTime.Now.Year;
    private int currentMonth = DateTime.Now.Month;
    private int currentDay = DateTime.Now.Day;

    /// <summary>
    /// Dropdown years are limited to this list, from 2024 to the current year; SetDate only logs a
    /// warning for a year outside it.
    /// </summary>
    private List<int> years = Enumerable.Range(2024, DateTime.Now.Year - 2023).ToList(); // Definir los años disponibles
    public bool preselectCurrentDay = true;
    public bool preselectFirstDayCurrentMonth = false;
    /// <summary>
    /// In dropdown mode both preselect flags may be true; the first-day preload then runs last and
    /// wins, leaving day index 0.
    /// </summary>
    void OnEnable()
    {
        if (usarInputFields)
        {
            PreloadInputFields();
        }
        else
        {
            // If neither flag is set the dropdowns are never populated here and must be filled
            // elsewhere before values are read.
            if (preselectCurrentDay) PreloadCurrentDate(); // Precarga toda la fecha actual
            if (preselectFirstDayCurrentMonth) PreloadFirstDayOfCurrentMonth(); // Precarga el primer día del mes actual
        }
    }

    #region Dropdown Methods

    // Método para precargar los dropdowns con la fecha actual
    public void PreloadCurrentDate()
    {
        PopulateYearDropdown(); // Llena solo los años permitidos
        PopulateMonthDropdown();
        PopulateDayDropdown(currentYear, currentMonth);

        // Selecciona los valores actuales en los dropdowns
        yearDropdown.value = years.IndexOf(currentYear); // Buscar el índice del año actual en la lista de años
        // Dropdown index = month - 1, e.g. March (3) is option index 2; the options are built as
        // "01".."12" in that order.
        monthDropdown.value = currentMonth - 1; // Los meses se indexan desde 0 en los dropdowns
        dayDropdown.value = currentDay - 1; // Los días también comienzan desde 0
    }



    // Método para precargar el primer día del mes actual
    public void PreloadFirstDayOfCurrentMonth()
    {
        PopulateYearDropdown(); // Llena solo los años permitidos
        PopulateMonthDropdown();
        PopulateDayDropdown(currentYear, currentMonth);

        // Selecciona el mes actual y el primer día del mes en los dropdowns
        yearDropdown.value = years.IndexOf(currentYear); // Buscar el índice del año actual en la lista de años
        monthDropdown.value = currentMonth - 1; // Mes actual en los dropdowns
        dayDropdown.value = 0; // Primer día del mes
    }


    // Método para llenar el dropdown de años (solo los años permitidos)
    private void PopulateYearDropdown()
    {
        yearDropdown.ClearOptions(); // Limpiar opciones previas
        // Convertir la lista de años a una lista de cadenas para que ToString() funcione correctamente
        List<string> yearStrings = years.ConvertAll(y => y.ToString());
        yearDropdown.AddOptions(yearStrings); // Agregar los años a los dropdowns
    }


    // Método para llenar el dropdown de meses (todos los meses del año)
    private void PopulateMonthDropdown()
    {
        monthDropdown.ClearOptions(); // Limpiar opciones previas
        List<string> monthOptions = new List<string>();
        for (int i = 1; i <= 12; i++)
        {
            monthOptions.Add(i.ToString("D2")); // Formato de dos dígitos
        }
        monthDropdown.AddOptions(monthOptions); // Agregar los meses a los dropdowns
    }

    // Método para llenar el dropdown de días basado en el mes y año seleccionados
    private void PopulateDayDropdown( int selectedYear,  int selectedMonth)
    {
        dayDropdown.ClearOptions(); // Limpiar opciones previas
        // Day options depend on year and month, e.g. February 2024 gives 29 entries and February
        // 2025 gives 28.
        int daysInMonth = DateTime.DaysInMonth(selectedYear, selectedMonth); // Obtener días del mes seleccionado

        List<string> dayOptions = new List<string>();
        for (int i = 1; i <= daysInMonth; i++)
        {
            dayOptions.Add(i.ToString("D2")); // Formato de dos dígitos
        }
        dayDropdown.AddOptions(dayOptions); // Agregar los días al dropdown
    }

    // Cuando se cambia el mes o el año, actualizar los días disponibles en el mes
    public void OnMonthOrYearChanged()
    {
        int selectedYear = years[yearDropdown.value]; // Usar la lista de años para obtener el año seleccionado
        int selectedMonth = monthDropdown.value + 1; // Los meses en los dropdowns se indexan desde 0
        int selectedDayIndex = dayDropdown.value;
        PopulateDayDropdown(selectedYear, selectedMonth); // Actualizar los días del mes seleccionado

        // Verificar que la selección del día sea válida
        // After a month shrinks, e.g. from day 31 to a 30-day month, the old index would point
        // past the list, so it is clamped to the last day.
        if (selectedDayIndex >= dayDropdown.options.Count)
        {
            dayDropdown.value = dayDropdown.options.Count - 1; // Seleccionar el último día disponible
        }
        else
        {
            dayDropdown.value = selectedDayIndex;
        }
    }
    #endregion

    #region InputField Methods

    // Método para precargar los InputFields con la fecha actual
    private void PreloadInputFields()
    {
        dayInput.text = currentDay.ToString("D2");
        monthInput.text = currentMonth.ToString("D2");
        yearInput.text = currentYear.ToString();
    }

    // Intentar analizar la entrada del usuario en los InputFields
    private bool TryParseInput(out int day, out int month, out int year)
    {
        // Each field is parsed on its own; range checks happen later, so "45" passes here.
        bool isDayValid = int.TryParse(dayInput.text, out day);
        bool isMonthValid = int.TryParse(monthInput.text, out month);
        bool isYearValid = int.TryParse(yearInput.text, out year);

        return isDayValid && isMonthValid && isYearValid;
    }

    // Obtener la fecha seleccionada por el usuario desde los InputFields
    private DateTime GetDateFromInputs()
    {
        int day, month, year;

        if (!TryParseInput(out day, out month, out year))
            throw new System.Exception("Fecha inválida: valores no numéricos.");

        // Comprobar si la combinación día, mes y año es válida
        if (!IsValidDate(year, month, day))
            throw new System.Exception("Fecha inválida: combinación de día, mes y año no válida.");

        // Crear la fecha a partir de los valores ingresados
        DateTime selectedDate = new DateTime(year, month, day);

        // Comprobar que la fecha no sea futura
        if (selectedDate > DateTime.Now)
            throw new System.Exception("La fecha no puede ser futura.");

        return selectedDate;
    }

    #endregion

    #region Bidirectional Methods

    // Método para obtener el año seleccionado
    public int GetSelectedYear()
    {
        if (usarInputFields)
        {
            // In typed mode the year is returned as parsed, without checking it against the years
            // list.
            if (int.TryParse(yearInput.text, out int year))
                return year;
            else
                throw new System.Exception("Año inválido en input.");
        }
        else
        {
            return years[yearDropdown.value]; // Usar la lista de años permitidos
        }
    }

    // Método para obtener el mes seleccionado
    public int GetSelectedMonth()
    {
        if (usarInputFields)
        {
            if (int.TryParse(monthInput.text, out int month))
                return month;
            else
                throw new System.Exception("Mes inválido en input.");
        }
        else
        {
            return monthDropdown.value + 1; // Los meses en los dropdowns se indexan desde 0
        }
    }

    // Método para obtener la fecha seleccionada completa (día, mes y año)
    public DateTime GetSelectedDate()
    {
        if (usarInputFields)
        {
            return GetDateFromInputs();
        }
        else
        {
            int selectedYear = years[yearDropdown.value]; // Usar la lista de años permitidos
            int selectedMonth = monthDropdown.value + 1;
            int selectedDay = dayDropdown.value + 1;

            // Validar que la combinación de día, mes y año sea válida
            DateTime selectedDate;
            try
            {
                // Days come from the options index plus one, so a stale list not refreshed after a
                // month change can yield an out-of-range day and land in the catch.
                selectedDate = new DateTime(selectedYear, selectedMonth, selectedDay);
            }
            catch
            {
                throw new System.Exception("Fecha seleccionada no válida.");
            }

            // Comprobar que la fecha no sea futura
            if (selectedDate > DateTime.Now)
                throw new System.Exception("La fecha no puede ser futura.");

            return selectedDate;
        }
    }

    // Método auxiliar para validar si una fecha es válida
    private bool IsValidDate(int year, int month, int day)
    {
        try
        {
            new DateTime(year, month, day);
            return true;
        }
        catch
        {
            return false;
        }
    }

    #endregion
    /// <summary>
    /// Método para establecer la fecha del DatePicker.
    /// </summary>
    public void SetDate(DateTime date)
    {
        if (usarInputFields)
        {
            // Si está en modo InputField
            dayInput.text = date.Day.ToString("D2");
            monthInput.text = date.Month.ToString("D2");
            yearInput.text = date.Year.ToString();
        }
        else
        {
            // Si está en modo Dropdown
            if (years.Contains(date.Year))
            {
                yearDropdown.value = years.IndexOf(date.Year); // Buscar el índice del año en la lista de años
                monthDropdown.value = date.Month - 1; // Los meses en el dropdown se indexan desde 0
                // Days must be repopulated before setting the day index, otherwise a day beyond
                // the previous month's count would be out of range.
                PopulateDayDropdown(date.Year, date.Month); // Actualizar los días del mes seleccionado
                dayDropdown.value = date.Day - 1; // Ajustar el dropdown al día seleccionado
            }
            else
            {
                Debug.LogWarning($"Year {date.Year} is not in the list of years.");
            }
        }
    }

    /// <summary>
    /// Metodo para activar o desactivar los Dropdowns o Inputfields del DatePicker, según el modo de selección
    /// </summary>
    /// <param name="isEnabled">True para activar false para desactivar</param>
    public void SetDatePickerEnabled(bool isEnabled)
    {
        if (usarInputFields)
        {
            dayInput.interactable = isEnabled;
            monthInput.interactable = isEnabled;
            yearInput.interactable = isEnabled;
        }
        else
        {
            dayDropdown.interactable = isEnabled;
            monthDropdown.interactable = isEnabled;
            yearDropdown.interactable = isEnabled;
        }
    }
}
