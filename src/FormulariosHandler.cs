/*
 * Manages a container of form panels. BringToFront makes a form the last child of its parent so it
 * draws on top. CerrarFormulario hides a form, and also hides the container once none of its
 * direct children is still active.
 */
using UnityEngine;

public class FormulariosHandler : MonoBehaviour
{
    public void BringToFront(GameObject objectToMove)
    {      
        if (objectToMove != null)
        {
            objectToMove.transform.SetAsLastSibling();
        }
    }

    public void CerrarFormulario(GameObject formularioToClose)
    {
        if (formularioToClose == null) return;

        formularioToClose.SetActive(false);

        bool anyOtherForm = false;
        foreach (Transform child in transform)
        {
            if (child.gameObject != formularioToClose && child.gameObject.activeSelf)
            {
                anyOtherForm = true;
                break;
            }
        }

        if (!anyOtherForm)
        {
            gameObject.SetActive(false);
        }
    }
}
