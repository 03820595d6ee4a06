// Stand-in for Unity's ad service, which can't be had here: ads are supported and ready once
// initialized, and every ad shown, with its result, is only said through Debug.Log.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
    }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        private static bool initialized;

        public static bool isSupported => true;

        public static void Initialize(string gameId, bool testMode)
        {
            initialized = true;
        }

        public static bool IsReady() => initialized;

        public static void Show() => Debug.Log("Ad: interstitial shown");

        /// <summary>The rewarded video is always watched to the end.</summary>
        public static void Show(string placementId, ShowOptions options)
        {
            Debug.Log("Ad: " + placementId + " shown, finished");
            options.resultCallback(ShowResult.Finished);
        }
    }
}
