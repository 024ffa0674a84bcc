/*
 * Sets up Google Play Games as the Social platform and wraps sign-in checks. Initialize must run
 * first: it builds a configuration with saved games enabled, initializes the platform with it and
 * activates it. After that, Social.localUser refers to the Play Games user. Authenticate,
 * IsLoggedIn and VerifyLoggedUser then read that user.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SocialPlatforms;
using GooglePlayGames;
using GooglePlayGames.BasicApi;

namespace Wellador
{
    public class SocialManager : MonoBehaviour
    {
        public static void Initialize()
        {
            PlayGamesClientConfiguration config = new
                PlayGamesClientConfiguration.Builder()
                    .EnableSavedGames()
                    .Build();

            PlayGamesPlatform.InitializeInstance(config);

            // recommended for debugging:
            PlayGamesPlatform.DebugLogEnabled = true;

            // Activate the Google Play Games platform
            PlayGamesPlatform.Activate();
        }

        /// <summary>
        /// toCallOnDone is invoked with the result in both cases, after the success or failure line
        /// is logged.
        /// </summary>
        public static void Authenticate(UnityAction<bool> toCallOnDone)
        {
            DebugOverlay.Log("SocialManager: Initializing Social Manager.", true);
            Social.localUser.Authenticate(result =>             
            {
                if (result)
                {
                    DebugOverlay.Log("SocialManager: Authentication Status: " + result, true);
                }
                else
                {
                    DebugOverlay.LogError("SocialManager: Authentication Failed!", true);
                }

                toCallOnDone(result);
            });
        }

        /// <summary>
        /// Returns true only when a local user exists and is authenticated.
        /// </summary>
        public static bool IsLoggedIn()
        {
            if (Social.localUser == null)
            {
                return false;
            }

            if (! Social.localUser.authenticated)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Logs the user's name, id and underage flag, then the active platform. When there is no
        /// user, or it is not authenticated, it logs one error line and nothing else.
        /// </summary>
        public static void VerifyLoggedUser()
        {
            if (Social.localUser == null) 
            {
                DebugOverlay.LogError("SocialManager: There is no localUser yet!", true);
                return;
            }
            
            if (Social.localUser.authenticated == false)
            {
                DebugOverlay.LogError("SocialManager: User is not yet authenticated.", true);
                return;
            }

            var status = "Username: " + Social.localUser.userName + "\nUser ID: " + Social.localUser.id + "\nIsUnderage: " + Social.localUser.underage;
            DebugOverlay.Log(status, true);
            DebugOverlay.Log("SocialManager: Active platform: " + Social.Active.ToString(), true);
        }
    }
}
