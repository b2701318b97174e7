using UnityEngine;

namespace Vuforia
{
    /// <summary>
    /// Forwards Vuforia tracking changes to found/lost hooks, which show or hide everything that
    /// the target carries.
    /// </summary>
    public class CustomTrackableEventHandler : MonoBehaviour, ITrackableEventHandler
    {
        #region PRIVATE_MEMBER_VARIABLES
    
        private TrackableBehaviour mTrackableBehaviour;

        #endregion PRIVATE_MEMBER_VARIABLES


        #region UNTIY_MONOBEHAVIOUR_METHODS
    
        void Start()
        {
            mTrackableBehaviour = GetComponent<TrackableBehaviour>();
            // Registration happens only when a TrackableBehaviour sits on the same object;
            // otherwise no callbacks arrive.
            if (mTrackableBehaviour)
            {
                mTrackableBehaviour.RegisterTrackableEventHandler(this);
            }
        }

        #endregion // UNTIY_MONOBEHAVIOUR_METHODS


        #region PUBLIC_METHODS

        /// <summary>
        /// Implementation of the ITrackableEventHandler function called when the
        /// tracking state changes.
        /// </summary>
        public void OnTrackableStateChanged(
                                        TrackableBehaviour.Status previousStatus,
                                        TrackableBehaviour.Status newStatus)
        {
            // Extended tracking counts as found, so the model stays up when the target leaves view
            // but its pose is still estimated.
            if (newStatus == TrackableBehaviour.Status.DETECTED ||
                newStatus == TrackableBehaviour.Status.TRACKED ||
                newStatus == TrackableBehaviour.Status.EXTENDED_TRACKED)
            {
                OnTrackingFound();
            }
            else
            {                
                // Every other status, including NOT_FOUND, is treated as lost.
                OnTrackingLost();
            }
        }  

        #endregion // PUBLIC_METHODS



        #region PRIVATE_METHODS

        private void OnTrackingFound()
        {
            SetComponentsEnabled(true);
        }
    

        private void OnTrackingLost()
        {
            SetComponentsEnabled(false);
        }

        // Inactive children are included, so nothing stays up or down when it is shown later.
        private void SetComponentsEnabled(bool enabled)
        {
            foreach (Renderer component in GetComponentsInChildren<Renderer>(true))
            {
                component.enabled = enabled;
            }

            foreach (Collider component in GetComponentsInChildren<Collider>(true))
            {
                component.enabled = enabled;
            }
        }

        #endregion
    }
}
