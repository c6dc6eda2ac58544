// Stand-in for the engine's Social API as the Google Play Games plug-in serves it: never signed in,
// so sign-in and achievement reports call back false.
using System;

namespace UnityEngine
{
    public static class Social
    {
        public static LocalUser localUser { get; } = new LocalUser();

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { callback(false); }

        public static void ShowAchievementsUI() { }

        public class LocalUser
        {
            public void Authenticate(Action<bool> callback) { callback(false); }
        }
    }
}
