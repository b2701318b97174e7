// Stand-in for Vuforia, the AR camera SDK, which does not run here. It plays the device's part:
// the camera's frame quality and the status of the target that it tracks are set by the host
// (CameraDevice.SetFrameQuality, CameraDevice.SetTrackingStatus), and a new user-defined target is
// tracked from the moment it is built.
using System.Collections.Generic;
using UnityEngine;

namespace Vuforia
{
    public class CameraDevice
    {
        public enum FocusMode { FOCUS_MODE_NORMAL, FOCUS_MODE_CONTINUOUSAUTO }

        public static CameraDevice Instance { get; } = new CameraDevice();

        internal ImageTargetBuilder.FrameQuality frameQuality;
        List<TrackableBehaviour> tracked = new List<TrackableBehaviour>();

        /// <summary>The stand-in camera takes continuous autofocus.</summary>
        public bool SetFocusMode(FocusMode mode) { return mode == FocusMode.FOCUS_MODE_CONTINUOUSAUTO; }

        public void SetFrameQuality(ImageTargetBuilder.FrameQuality quality) { frameQuality = quality; }

        public void SetTrackingStatus(TrackableBehaviour.Status status)
        {
            tracked.RemoveAll(t => !t);
            foreach (TrackableBehaviour t in tracked.ToArray()) t.SetStatus(status);
        }

        internal void Track(TrackableBehaviour trackable)
        {
            if (!tracked.Contains(trackable)) tracked.Add(trackable);
            trackable.SetStatus(TrackableBehaviour.Status.TRACKED);
        }
    }

    public abstract class ImageTargetBuilder
    {
        public enum FrameQuality { FRAME_QUALITY_NONE, FRAME_QUALITY_LOW, FRAME_QUALITY_MEDIUM, FRAME_QUALITY_HIGH }
    }

    public interface ITrackableEventHandler
    {
        void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus);
    }

    public class TrackableBehaviour : MonoBehaviour
    {
        public enum Status { NOT_FOUND, DETECTED, TRACKED, EXTENDED_TRACKED }

        Status status = Status.NOT_FOUND;
        List<ITrackableEventHandler> handlers = new List<ITrackableEventHandler>();

        /// <summary>The handler hears the current status at once.</summary>
        public void RegisterTrackableEventHandler(ITrackableEventHandler handler)
        {
            handlers.Add(handler);
            handler.OnTrackableStateChanged(status, status);
        }

        public bool UnregisterTrackableEventHandler(ITrackableEventHandler handler) { return handlers.Remove(handler); }

        /// <summary>Makes this the target built from the source; the device then tracks it.</summary>
        public void SetTrackableSource(TrackableSource source)
        {
            name = source.name;
            CameraDevice.Instance.Track(this);
        }

        internal void SetStatus(Status newStatus)
        {
            Status previous = status;
            status = newStatus;
            foreach (ITrackableEventHandler handler in handlers.ToArray()) handler.OnTrackableStateChanged(previous, newStatus);
        }
    }

    /// <summary>A target's source, made from the camera's current frame.</summary>
    public class TrackableSource
    {
        internal string name;
    }

    public interface IUserDefinedTargetEventHandler
    {
        void OnFrameQualityChanged(ImageTargetBuilder.FrameQuality frameQuality);
        void OnNewTrackableSource(TrackableSource trackableSource);
    }

    public class UserDefinedTargetBuildingBehaviour : MonoBehaviour
    {
        List<IUserDefinedTargetEventHandler> handlers = new List<IUserDefinedTargetEventHandler>();
        ImageTargetBuilder.FrameQuality told;

        public void RegisterEventHandler(IUserDefinedTargetEventHandler handler) { handlers.Add(handler); }

        public void BuildNewTarget(string targetName)
        {
            var source = new TrackableSource { name = targetName };
            foreach (IUserDefinedTargetEventHandler handler in handlers.ToArray()) handler.OnNewTrackableSource(source);
        }

        private void Update()
        {
            if (told == CameraDevice.Instance.frameQuality) return;
            told = CameraDevice.Instance.frameQuality;
            foreach (IUserDefinedTargetEventHandler handler in handlers.ToArray()) handler.OnFrameQualityChanged(told);
        }
    }
}
