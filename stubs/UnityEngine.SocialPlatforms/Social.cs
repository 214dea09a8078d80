// Stand-in for UnityEngine.Social and UnityEngine.SocialPlatforms (Unity's social platform API, not rebuilt): no platform
// account exists on this host, so the local user is never signed in and Authenticate answers false (on the next frame,
// as a platform sign-in would answer later).
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string userName { get; }
        string id { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
    }

    // The default platform's local user: nobody signed in.
    internal sealed class LocalUserNotSignedIn : ILocalUser
    {
        public string userName => string.Empty;
        public string id => string.Empty;
        public bool authenticated => false;

        public void Authenticate(Action<bool> callback)
        {
            if (callback != null)
            {
                Host.Post(() => callback(false));
            }
        }
    }

    internal sealed class DefaultSocialPlatform : ISocialPlatform
    {
        public ILocalUser localUser { get; } = new LocalUserNotSignedIn();
    }
}

namespace UnityEngine
{
    public static class Social
    {
        private static ISocialPlatform active;

        public static ISocialPlatform Active
        {
            get => active ?? (active = new DefaultSocialPlatform());
            set => active = value;
        }

        public static ILocalUser localUser => Active.localUser;
    }
}
