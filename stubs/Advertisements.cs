// Stand-in for Unity Ads (UnityEngine.Advertisements): no ad service is reached. It is
// initialized, has an ad ready after the first second of play, and Show plays a stand-in video
// that lasts three seconds of engine time.
namespace UnityEngine.Advertisements
{
    public static class Advertisement
    {
        const float VideoSeconds = 3f;
        static float showingUntil = -1f;

        public static bool isInitialized { get { return true; } }
        public static bool isShowing { get { return Time.time < showingUntil; } }

        public static bool IsReady() { return Time.time >= 1f; }

        public static void Show()
        {
            Debug.Log("Advertisement: showing a stand-in video of " + VideoSeconds + " s");
            showingUntil = Time.time + VideoSeconds;
        }
    }
}
