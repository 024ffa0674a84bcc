// Stand-in for UnityEngine.Social and UnityEngine.SocialPlatforms (ISocialPlatform, ILocalUser, the
// Local platform): there is no network; authenticating succeeds at once with a local player.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public static class Social
    {
        private static ISocialPlatform _active = new Local();

        public static ISocialPlatform Active
        {
            get { return _active; }
            set { _active = value; }
        }

        public static ILocalUser localUser
        {
            get { return _active.localUser; }
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string userName { get; }
        string id { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        void Authenticate(Action<bool> callback);
        bool authenticated { get; }
        bool underage { get; }
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
    }

    /// <summary>
    /// The platform active until another is activated.
    /// </summary>
    public class Local : ISocialPlatform
    {
        private readonly ILocalUser _localUser = new StandInLocalUser();

        public ILocalUser localUser
        {
            get { return _localUser; }
        }
    }

    /// <summary>
    /// The player of this machine: Authenticate succeeds at once, with name and id "local".
    /// </summary>
    internal class StandInLocalUser : ILocalUser
    {
        private bool _authenticated;

        public string userName
        {
            get { return _authenticated ? "local" : ""; }
        }

        public string id
        {
            get { return _authenticated ? "local" : "0"; }
        }

        public bool authenticated
        {
            get { return _authenticated; }
        }

        public bool underage
        {
            get { return false; }
        }

        public void Authenticate(Action<bool> callback)
        {
            _authenticated = true;
            Debug.Log("Social: local user authenticated");
            callback(true);
        }
    }
}
