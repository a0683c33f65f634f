using System.Collections;
using UnityEngine;

public class CanvasGroupFade : MonoBehaviour
{
    [SerializeField]
    private float fadeDuration = 1f; // Duración del fade en segundos
    [SerializeField]
    private CanvasGroup canvasGroup;

    /// <summary>
    /// This replaces whatever was assigned in the inspector with the CanvasGroup on this object.
    /// </summary>
    private void Awake()
    {
        // Obtiene el CanvasGroup de este GameObject
        canvasGroup = GetComponent<CanvasGroup>();
    }

    private void OnEnable()
    {
        // Inicia siempre con alpha = 0 para asegurar un fade en cada activación
        StartCoroutine(FadeIn());
    }

    private IEnumerator FadeIn()
    {

        canvasGroup.alpha = 0f;
        // Input is blocked while fading and restored once alpha reaches 1. With a duration of zero
        // the loop is skipped.
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;
        float elapsedTime = 0f;

        while (elapsedTime < fadeDuration)
        {
            elapsedTime += Time.deltaTime;
            canvasGroup.alpha = Mathf.Clamp01(elapsedTime / fadeDuration);
            yield return null;
        }

        canvasGroup.alpha = 1f; // Asegura que el canvas sea visible completamente al final
        canvasGroup.interactable = true;
        canvasGroup.blocksRaycasts = true;
    }
}
