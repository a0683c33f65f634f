/*
 * Defines a component whose Start and Update bodies are both empty.
 */
using ExcelDataReader;
using UnityEngine;
using static System.Windows.Forms.VisualStyles.VisualStyleElement;

public class ModalConfirmacion : MonoBehaviour
{

    private void Start()
    {

    }

    private void Update()
    {

    }

}
