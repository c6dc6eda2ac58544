// Stand-in for the engine's advertisement package: it initializes, never has an ad ready and shows nothing.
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
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        public static bool isInitialized { get; private set; }

        public static void Initialize(string gameId) { isInitialized = true; }

        public static bool IsReady(string placementId) { return false; }

        public static void Show(string placementId) { }

        public static void Show(string placementId, ShowOptions showOptions) { }
    }
}
