// Stand-in for GooglePlayGames (Google Play Games plug-in for Unity, old 0.9/0.10 API, not served on NuGet): there is no
// Play Games account on this host, so the local user is never signed in; Authenticate answers false on the next frame.
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames.BasicApi
{
    public struct PlayGamesClientConfiguration
    {
        public class Builder
        {
            public PlayGamesClientConfiguration Build()
            {
                return new PlayGamesClientConfiguration();
            }
        }
    }
}

namespace GooglePlayGames
{
    public sealed class PlayGamesLocalUser : ILocalUser
    {
        public string userName => string.Empty;
        public string id => string.Empty;
        public bool authenticated => false;

        public void Authenticate(Action<bool> callback)
        {
            Authenticate(callback, false);
        }

        public void Authenticate(Action<bool> callback, bool silent)
        {
            if (PlayGamesPlatform.DebugLogEnabled)
            {
                Debug.Log("[PlayGamesLocalUser.Authenticate] no Play Games account on this device (silent " + silent + ")");
            }

            if (callback != null)
            {
                Host.Post(() => callback(false));
            }
        }
    }

    public sealed class PlayGamesPlatform : ISocialPlatform
    {
        private static PlayGamesPlatform instance;

        public static bool DebugLogEnabled { get; set; }

        public static PlayGamesPlatform Instance => instance ?? (instance = new PlayGamesPlatform());

        public ILocalUser localUser { get; } = new PlayGamesLocalUser();

        public static void InitializeInstance(BasicApi.PlayGamesClientConfiguration configuration)
        {
            // the configuration only names services (saved games, server auth code...) that have no account to serve here
            instance = new PlayGamesPlatform();
        }

        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }
    }
}
