/*
 * Shows a search animation or an OK animation on the capture button, depending on the tracker's
 * current frame quality. The capture button builds a new target and switches to the build state.
 */
using UnityEngine;
using UnityEngine.UI;
using Vuforia;

public class FindTargetState : State {
	public SimpleUDTHandler udtHandler;
	public Image buttonImage;
	public Sprite[] searchIcon;
	public Sprite[] okIcon;

	// Update is called once per frame
	void FixedUpdate () {
		ImageTargetBuilder.FrameQuality frameQuality = udtHandler.GetFrameQuality ();
		// Medium and high quality both count as good enough.
		if (frameQuality == ImageTargetBuilder.FrameQuality.FRAME_QUALITY_MEDIUM || frameQuality == ImageTargetBuilder.FrameQuality.FRAME_QUALITY_HIGH) {
			SetAnimationFrame(okIcon);
		} else {
			SetAnimationFrame(searchIcon);
		}
	}

	private void SetAnimationFrame(Sprite[] frames)
	{
		if (frames.Length < 1)
			return;

		// Advances two frames per second. At Time.time 3.7 with 4 frames, floor(7.4) = 7 and 7 % 4
		// = 3.
		int animationFrame = Mathf.FloorToInt (Time.time * 2f) % frames.Length;
		buttonImage.sprite = frames [animationFrame];
	}

	public void OnCaptureButtonClick()
	{
		udtHandler.BuildNewTarget ();
		SetState (StateManager.BuildState);
	}
}
