using UnityEngine;
using Vuforia;

/// <summary>
/// Listens to the user-defined target builder on the same object: keeps the last frame quality it
/// was told and turns each new trackable source into the image target that carries the world.
/// </summary>
public class SimpleUDTHandler : MonoBehaviour, IUserDefinedTargetEventHandler {
    public TrackableBehaviour imageTarget;

    private UserDefinedTargetBuildingBehaviour targetBuilder;
    private ImageTargetBuilder.FrameQuality frameQuality = ImageTargetBuilder.FrameQuality.FRAME_QUALITY_NONE;
    private int targetCounter = 0;

    private void Start () {
        targetBuilder = GetComponent<UserDefinedTargetBuildingBehaviour> ();
        if (targetBuilder) {
            targetBuilder.RegisterEventHandler (this);
        }
    }

    public void OnFrameQualityChanged (ImageTargetBuilder.FrameQuality frameQuality) {
        this.frameQuality = frameQuality;
    }

    public void OnNewTrackableSource (TrackableSource trackableSource) {
        targetCounter++;
        imageTarget.SetTrackableSource (trackableSource);
    }

    public ImageTargetBuilder.FrameQuality GetFrameQuality () {
        return frameQuality;
    }

    public void BuildNewTarget () {
        targetBuilder.BuildNewTarget ("UserTarget-" + targetCounter);
    }
}
