/*
 * Menu screen whose buttons switch states directly or pass exit and target search to the state
 * manager. Its activation hooks do nothing.
 */
using UnityEngine;
using Vuforia;

public class MenuState : State {
	public MenuState()
	{
	}

	protected override void Activate()
	{
	}

	protected override void Deactivate()
	{
	}

    public void OnFindTargetButton()
    {
        stateManager.FindTargetButton();
    }

	public void OnBuildButton()
	{
		SetState (StateManager.BuildState);
	}

	public void OnExitButton()
	{
		stateManager.QuitButton ();
	}

	public void OnFileButton()
	{
		SetState (StateManager.StorageState);
	}

	public void OnSnapshotButton()
	{
		SetState (StateManager.SnapshotState);
	}
		
}
