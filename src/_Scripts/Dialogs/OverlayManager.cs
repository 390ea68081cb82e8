/*
 * Shows one shared modal window as either a text prompt or a yes/no confirmation. Both public
 * methods activate the overlay first, then wire the modal's confirm and cancel listeners, text and
 * buttons inside the coroutine from Functions.NextFrame. Each call replaces all earlier listeners,
 * so only the latest caller's callbacks fire. Escape hides the overlay only while canCancel is
 * true, and only Confirm sets that flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Michsky.UI.ModernUIPack;
using TMPro;
using UnityEngine.Events;
using UnityEngine.UI;

public class OverlayManager : Singleton<OverlayManager> {
    [Header("Confirm settings")]
    public ModalWindowManager ModalWindowManager;
    public GameObject PromptGameObject;
    public TMP_InputField PromptInput;

    /// <summary>
    /// Set only by Confirm, as true when at least one button is shown; Prompt leaves whatever the
    /// last Confirm stored.
    /// </summary>
    bool canCancel = false;

    // Update is called once per frame
    public void Update() {
        // Escape deactivates the overlay directly without invoking onCancel, so cancelAction and
        // finalAction do not run on this path.
        if (Input.GetKeyDown(KeyCode.Escape) && canCancel) {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The action gets the input's text on confirm; finalAction runs after either confirm or
    /// cancel.
    /// </summary>
    public void Prompt(string title, string description, string defaultValue, UnityAction<string> action, UnityAction cancelAction = null, UnityAction finalAction = null) {
        PromptInput.text = defaultValue;
        PromptGameObject.SetActive(true);
        // The overlay must be active before StartCoroutine below, because Unity cannot start a
        // coroutine on an inactive GameObject.
        gameObject.SetActive(true);
        ModalWindowManager.gameObject.SetActive(true);

        StartCoroutine(Functions.NextFrame(() => {
            // Clearing first stops callbacks from an earlier Prompt or Confirm from firing as
            // well.
            ModalWindowManager.onConfirm.RemoveAllListeners();
            ModalWindowManager.onConfirm.AddListener(() => {
                ModalWindowManager.CloseWindow();
                // The text is read at click time, so edits made while the window is open are
                // passed on.
                action(PromptInput.text);
                if (finalAction != null) finalAction();
            });

            ModalWindowManager.onCancel.RemoveAllListeners();
            ModalWindowManager.onCancel.AddListener(() => {
                ModalWindowManager.CloseWindow();
                if (cancelAction != null) cancelAction();
                if (finalAction != null) finalAction();
            });

            ModalWindowManager.titleText = title;
            ModalWindowManager.descriptionText = description;
            ModalWindowManager.UpdateUI();
            // Both buttons are forced visible because a previous Confirm may have hidden one.
            ModalWindowManager.cancelButton.gameObject.SetActive(true);
            ModalWindowManager.confirmButton.gameObject.SetActive(true);
            ModalWindowManager.OpenWindow();
            PromptInput.Select();
        }));
    }

    public void Confirm(string title, string description, UnityAction action, bool showOK = true, bool showCancel = true, UnityAction cancelAction = null) {
        // With showOK and showCancel both false, canCancel is false and both buttons are hidden,
        // so neither Escape nor a button can close the window.
        canCancel = showOK || showCancel;

        // Hides the input panel so the same modal shows only text.
        PromptGameObject.SetActive(false);
        gameObject.SetActive(true);
        ModalWindowManager.gameObject.SetActive(true);

        StartCoroutine(Functions.NextFrame(() => {
            ModalWindowManager.onConfirm.RemoveAllListeners();
            ModalWindowManager.onConfirm.AddListener(() => {
                ModalWindowManager.CloseWindow();
                if (action != null) action();
            });

            ModalWindowManager.onCancel.RemoveAllListeners();
            ModalWindowManager.onCancel.AddListener(() => {
                ModalWindowManager.CloseWindow();
                if (cancelAction != null) cancelAction();
            });

            ModalWindowManager.titleText = title;
            ModalWindowManager.descriptionText = description;
            ModalWindowManager.UpdateUI();
            ModalWindowManager.cancelButton.gameObject.SetActive(showCancel);
            ModalWindowManager.confirmButton.gameObject.SetActive(showOK);
            ModalWindowManager.OpenWindow();

            // Started after OpenWindow so the layout passes see the opened window.
            StartCoroutine(FixLayout());
        }));
    }

    /// <summary>
    /// Calls Functions.FixLayout once right away and again after each of the next four frames, five
    /// calls in total.
    /// </summary>
    IEnumerator FixLayout() {
        for (int i = 0; i < 5; i++) {
            Functions.FixLayout();
            yield return null;
        }
    }
}
