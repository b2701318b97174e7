/*
 * Shows a yes/no prompt as a dialog state over the current StateManager screen and passes the
 * answer to a stored callback. Confirm must be called before OnConfirmed or OnDenied, which hide
 * the dialog and then invoke that callback.
 */
using UnityEngine.UI;
using UnityEngine;

public class ConfirmationDialog : MonoBehaviour {

    public delegate void ConfirmDelegate (bool confirmed);

    public StateManager stateManager;
    public Text caption;

    private ConfirmDelegate confirmHandler;

    public void Confirm (string message, ConfirmDelegate onConfirmed) {
        caption.text = message;

        stateManager.StartDialogState (StateManager.ConfirmState);

        confirmHandler = onConfirmed;
    }

    public void OnConfirmed () {
        stateManager.EndDialogState (StateManager.ConfirmState);

        confirmHandler (true);
    }

    public void OnDenied () {
        stateManager.EndDialogState (StateManager.ConfirmState);

        confirmHandler (false);
    }
}
