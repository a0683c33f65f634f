/*
 * Moves keyboard focus between TMP input fields with Tab and Shift+Tab, following the order of the
 * inputFields array and wrapping at both ends. The array comes from the inspector, or from child
 * fields found at Start if the inspector left it empty. It can be grown or shrunk at runtime
 * through methods that rebuild it and keep the order.
 */
using TMPro;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class TabNavigation : MonoBehaviour
{

    [SerializeField] private TMP_InputField[] inputFields;

    void Start()
    {
        if (inputFields == null || inputFields.Length == 0)
        {
            // GetComponentsInChildren without arguments skips inactive objects, so fields that are
            // inactive at Start are left out.
            inputFields = GetComponentsInChildren<TMP_InputField>();
        }
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            NavigateToNextField(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift));
        }
    }

    private void NavigateToNextField(bool isShiftPressed)
    {
        GameObject currentSelectedGameObject = EventSystem.current.currentSelectedGameObject;

        // Nothing happens if focus isn't on an input field, or if it is on one that isn't in the
        // array.
        if (currentSelectedGameObject != null && currentSelectedGameObject.GetComponent<TMP_InputField>() != null)
        {
            TMP_InputField currentInputField = currentSelectedGameObject.GetComponent<TMP_InputField>();
            int currentIndex = Array.IndexOf(inputFields, currentInputField);

            if (currentIndex != -1)
            {
                int nextIndex = isShiftPressed ? currentIndex - 1 : currentIndex + 1;

                // With three fields, Shift+Tab at index 0 wraps to 2 and Tab at index 2 wraps to
                // 0.
                if (nextIndex < 0)
                {
                    nextIndex = inputFields.Length - 1;
                }
                else if (nextIndex >= inputFields.Length)
                {
                    nextIndex = 0;
                }

                // Cambiar el foco al siguiente (o anterior) input field
                EventSystem.current.SetSelectedGameObject(inputFields[nextIndex].gameObject);
                inputFields[nextIndex].ActivateInputField(); // Activar el input field seleccionado
            }
        }
    }

    public void AgregarInputField(TMP_InputField inputField)
    {
        // Null and already-listed fields are ignored; new fields go to the end of the tab order.
        if (inputField != null && Array.IndexOf(inputFields, inputField) == -1)
        {
            var tempArray = new TMP_InputField[inputFields.Length + 1];
            inputFields.CopyTo(tempArray, 0);
            tempArray[inputFields.Length] = inputField;
            inputFields = tempArray;
        }
    }
    
    public void QuitarInputField(TMP_InputField inputField)
    {
        if (inputField != null && Array.IndexOf(inputFields, inputField) != -1)
        {
            // The new array is one shorter, and the remaining fields keep their relative order.
            var tempArray = new TMP_InputField[inputFields.Length - 1];
            int index = 0;

            foreach (var field in inputFields)
            {
                if (field != inputField)
                {
                    tempArray[index++] = field;
                }
            }

            inputFields = tempArray;
        }
    }

    public void AgregarInputFields(TMP_InputField[] nuevosInputFields)
    {
        foreach (var inputField in nuevosInputFields)
        {
            AgregarInputField(inputField);
        }
    }

    public void QuitarInputFields(TMP_InputField[] inputFieldsAQuitar)
    {
        foreach (var inputField in inputFieldsAQuitar)
        {
            QuitarInputField(inputField);
        }
    }

    
}
