using UnityEngine;
using Vuforia;

public class AutoFocusScript : MonoBehaviour {

    private void Start () {

        // enable the continuous auto focus function..
        CameraDevice cam = CameraDevice.Instance;
        // Logs whether the camera accepted continuous auto focus.
        Debug.Log (cam.SetFocusMode(CameraDevice.FocusMode.FOCUS_MODE_CONTINUOUSAUTO));
    }
}
