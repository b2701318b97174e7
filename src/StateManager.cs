/*
 * Switches between screen states, each a direct child GameObject whose name equals the state
 * string, keeping only the current child active. SetState pushes the current state onto a back
 * stack and clears the forward stack; Back and Forward move names between the two stacks. Every
 * switch goes through GotoState, which disables the old child, moves the shared buttons and marker
 * indicator into the new one, and then enables it. Dialog states are shown over the current state
 * without touching either stack. Escape steps back, or asks to quit when there is no history.
 */
using System.Collections.Generic;
using UnityEngine;

public class StateManager : MonoBehaviour {

    /// <summary>
    /// Each name must equal the name of a direct child of this object, since states are found by
    /// comparing child names.
    /// </summary>
    public static string BuildState = "BuildState";
    public static string FindTargetState = "FindTargetState";
    public static string MenuState = "MenuState";
    public static string SnapshotState = "SnapshotState";
    public static string StorageState = "StorageState";
    public static string EmptyState = "EmptyState";
    public static string ConfirmState = "ConfirmState";

    public GameObject backButton;
    public GameObject forwardButton;
    public GameObject menuButton;
    public GameObject markerIndicator;
    public ConfirmationDialog confirmationDialog;
    public WorldScript worldScript;
    public string startState = "";

    private Stack<string> backStates;
    private Stack<string> forwardStates;
    private string currentState = "";
    private bool isInitialized = false;

    private void Start () {
        backStates = new Stack<string>();
        forwardStates = new Stack<string>();

        // Every state child starts inactive, so only the one GotoState enables is shown.
        foreach (Transform child in transform) {
            child.gameObject.SetActive (false);
        }

        // The start state is entered without a push, so backStates starts empty.
        if (startState != "") {
            GotoState (startState);
        }
    }

    public void ReturnToMenu () {
        // For example, starting in FindTargetState and choosing BuildState leaves one back entry,
        // so this calls SetState(MenuState) and the back stack becomes FindTargetState,
        // BuildState. With two or more entries it steps back once instead.
        if (backStates.Count > 1) {
            Back ();
        } else {
            SetState (MenuState);
        }
    }

    public void Back () {
        if (backStates.Count < 1) {
            return;
        }

        forwardStates.Push (currentState);
        string targetState = backStates.Pop ();
        GotoState (targetState);
    }

    public void Forward () {
        if (forwardStates.Count < 1) {
            return;
        }

        backStates.Push (currentState);
        string targetState = forwardStates.Pop ();
        GotoState (targetState);
    }

    public void SetState (string name) {
        // Re-selecting the current state is ignored, so the history gains no duplicate.
        if (currentState == name) {
            return;
        }

        backStates.Push (currentState);
        forwardStates.Clear ();

        GotoState (name);
    }

    /// <summary>
    /// The old child is turned off before the shared buttons move, and the new child is turned on
    /// last, so its State.Activate runs after the buttons are in place.
    /// </summary>
    private void GotoState (string name) {
        SetStateEnabled (currentState, false);
        currentState = name;
        HandleGenericButtons (currentState);
        SetStateEnabled (currentState, true);
    }

    private void SetStateEnabled (string name, bool enabled) {
        foreach (Transform child in transform) {
            if (child.name == name) {
                child.gameObject.SetActive (enabled);
            }
        }
    }

    /// <summary>
    /// currentState is left unchanged and neither stack is touched, so EndDialogState re-enables
    /// the same screen.
    /// </summary>
    public void StartDialogState (string name) {
        SetStateEnabled (currentState, false);
        SetStateEnabled (name, true);
    }

    public void EndDialogState (string name) {
        SetStateEnabled (name, false);
        SetStateEnabled (currentState, true);
    }

    /// <summary>
    /// The shared buttons and marker indicator move under the new state's RectTransform because the
    /// previous state's child is now inactive.
    /// </summary>
    private void HandleGenericButtons (string name) {
        foreach (Transform child in transform) {
            if (child.name == name) {
                RectTransform rectTransform = child.GetComponent<RectTransform>();

                backButton.GetComponent<RectTransform>().SetParent (rectTransform, false);
                forwardButton.GetComponent<RectTransform>().SetParent (rectTransform, false);
                menuButton.GetComponent<RectTransform>().SetParent (rectTransform, false);
                markerIndicator.GetComponent<RectTransform>().SetParent (rectTransform, false);
            }
        }

        markerIndicator.SetActive(isInitialized);
        isInitialized = true;

        backButton.SetActive (backStates.Count > 0);
        // Forward is offered only when there is no back history.
        forwardButton.SetActive (backStates.Count == 0 && forwardStates.Count > 0);
        // Hidden on the menu and target-search screens.
        menuButton.SetActive (name != MenuState && name != FindTargetState);
        markerIndicator.SetActive (currentState != FindTargetState);
    }

    private void Update () {
        if (Input.GetKeyDown (KeyCode.Alpha1)) {
            SetState (FindTargetState);
        }
        if (Input.GetKeyDown (KeyCode.Alpha2)) {
            SetState (BuildState);
        }

        // Escape steps back while history exists and otherwise takes the quit path.
        if (Input.GetKeyDown (KeyCode.Escape)) {
            BackButton ();
        }
    }

    private void BackButton () {
        if (backStates.Count > 0) {
            Back ();
        } else {
            QuitButton ();
        }
    }

    public void FindTargetButton () {
        if (currentState != FindTargetState) {
            GotoFindTargetState ();
        }
    }

    /// <summary>
    /// Clears the back history and stacks the current screen for Forward, then goes to startState
    /// rather than a fixed name. If startState is empty, only the stacks change.
    /// </summary>
    private void GotoFindTargetState () {
        backStates.Clear ();
        forwardStates.Push (currentState);

        if (startState != "") {
            GotoState (startState);
        }
    }

    /// <summary>
    /// Quits at once when the world is saved. Otherwise the dialog decides, and a denial leaves the
    /// app running.
    /// </summary>
    public void QuitButton () {
        if (!worldScript.IsSaved ()) {
            confirmationDialog.Confirm ("Discard changes?", OnQuitConfirm);
        } else {
            OnQuitConfirm (true);
        }
    }

    private void OnQuitConfirm (bool shouldQuit) {
        if (shouldQuit) {
            Application.Quit ();
        }
    }
}
