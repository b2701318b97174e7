using UnityEngine;

/// <summary>
/// Base for screen states that StateManager shows and hides by activating their GameObjects.
/// OnEnable and OnDisable become the virtual Activate and Deactivate hooks, with isEnabled ensuring
/// the two alternate and never repeat.
/// </summary>
public class State : MonoBehaviour {

    public StateManager stateManager;

    private bool isEnabled = false;

    private void Start () {
    }

    protected void SetState (string name) {
        stateManager.SetState (name);
    }

    private void OnEnable () {
        if (isEnabled) {
            return;
        }
        isEnabled = true;

        Activate ();
    }

    private void OnDisable () {
        if (!isEnabled) {
            return;
        }
        isEnabled = false;

        Deactivate ();
    }

    protected virtual void Activate () {
    }

    protected virtual void Deactivate () {
    }
}
