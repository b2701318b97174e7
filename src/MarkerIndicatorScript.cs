/*
 * Shows a sprite for the tracking status of the first TrackableBehaviour found in the scene.
 * Vuforia status changes arrive in OnTrackableStateChanged and map to indices 0 to 3 into
 * indicatorStates, and while the index is 0 the image blinks. The script registers as that
 * trackable's handler in Start and unregisters in OnDestroy, searching the scene again each time.
 */
using UnityEngine;
using UnityEngine.UI;
using Vuforia;

public class MarkerIndicatorScript : MonoBehaviour, ITrackableEventHandler {
    public Sprite[] indicatorStates;
    public Image image;
    public TrackableBehaviour trackableBehaviour;

    private int currentStatus = 0;

    private void Start () {
        if (indicatorStates.Length < 4) {
            Debug.Log ("Not enough images were defined! Need 4.");
        }

        SetIndicatorStatus (0);

        trackableBehaviour = FindObjectOfType<TrackableBehaviour>();
        if (trackableBehaviour) {
            trackableBehaviour.RegisterTrackableEventHandler (this);
        }
    }

    private void OnDestroy () {
        trackableBehaviour = FindObjectOfType<TrackableBehaviour>();
        if (trackableBehaviour) {
            trackableBehaviour.UnregisterTrackableEventHandler (this);
        }
    }

    public void OnTrackableStateChanged (TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus) {
        switch (newStatus) {
            case TrackableBehaviour.Status.DETECTED:
                SetIndicatorStatus (1);
                break;
            case TrackableBehaviour.Status.EXTENDED_TRACKED:
                SetIndicatorStatus (2);
                break;
            case TrackableBehaviour.Status.TRACKED:
                SetIndicatorStatus (3);
                break;
            default:
                SetIndicatorStatus (0);
                break;
        }
    }

    private void FixedUpdate () {
        if (currentStatus == 0) {
            // The floor of the time in seconds decides visibility: 4.3 s gives 4, which is even,
            // so the image is shown; 5.7 s gives 5, so it is hidden. This produces one second on,
            // one second off.
            if (Mathf.FloorToInt (Time.time) % 2 == 0) {
                image.enabled = true;
            } else {
                image.enabled = false;
            }
        } else {
            image.enabled = true;
        }
    }

    private void SetIndicatorStatus (int status) {
        if (status != currentStatus) {
            currentStatus = status;
            // Indices run up to 3, so at most four sprites are read; Start only logs when fewer
            // are set.
            image.sprite = indicatorStates[status];
        }
    }
}
