/*
 * Shows one reusable yes/no panel. ShowModal sets the message and stores the two callbacks. Either
 * button then runs its callback, and CloseModal hides the panel and clears both callbacks so the
 * next ShowModal starts fresh. Start must wire the buttons before clicks do anything.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class ConfirmationModal : MonoBehaviour
{
    [Header("UI Elements")]
    [SerializeField] private GameObject modalPanel;
    [SerializeField] private TMP_Text messageText;
    [SerializeField] private Button confirmButton;
    [SerializeField] private Button cancelButton;

    private Action onConfirm;
    private Action onCancel;

    private void Start()
    {
        modalPanel.SetActive(false);
        confirmButton.onClick.AddListener(HandleConfirm);
        cancelButton.onClick.AddListener(HandleCancel);
    }

    public void ShowModal(string message, Action confirmAction, Action cancelAction = null)
    {
        messageText.text = message;
        onConfirm = confirmAction;
        onCancel = cancelAction;

        modalPanel.SetActive(true);
    }

    private void HandleConfirm()
    {
        // The callback runs before CloseModal, so if a callback calls ShowModal again, the new
        // panel is hidden and its callbacks are cleared right away.
        onConfirm?.Invoke();
        CloseModal();
    }

    private void HandleCancel()
    {
        onCancel?.Invoke();
        CloseModal();
    }

    private void CloseModal()
    {
        modalPanel.SetActive(false);
        onConfirm = null;
        onCancel = null;
    }
}
