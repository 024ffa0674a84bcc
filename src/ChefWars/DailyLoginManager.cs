using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace ChefWars
{
    /// <summary>
    /// Decides when the daily login board shows and which day of the week it offers, from the
    /// player's login dates. The login itself is recorded by the quests scene, which the base opens
    /// right after the board closes; recording it here first would make the quests scene's
    /// new-day check see today's login already.
    /// </summary>
    public static class DailyLoginManager
    {
        private const int daysInWeek = 7;

        /// <summary>
        /// True while no login has been recorded on today's date.
        /// </summary>
        public static bool CanShowDailyLogin()
        {
            return !GetLoginDays().Contains(Game.GetCurrentDate().Date);
        }

        /// <summary>
        /// Opens the board on today's day number; toCallOnSceneClosed runs after the reward has
        /// been collected.
        /// </summary>
        public static void ShowDailyLogin(UnityAction toCallOnSceneClosed)
        {
            SceneSwitcher.SwitchToDailyLoginScene(GetCurrentDayNumber(), toCallOnSceneClosed);
        }

        /// <summary>
        /// 1 to 7: one more than the logins on the days in a row before today. A missed day starts
        /// the week again at 1, and so does a full week: six days in a row before today give 7,
        /// seven give 1.
        /// </summary>
        private static int GetCurrentDayNumber()
        {
            HashSet<DateTime> loginDays = GetLoginDays();

            int daysInRow = 0;
            DateTime day = Game.GetCurrentDate().Date.AddDays(-1);
            while (loginDays.Contains(day))
            {
                daysInRow++;
                day = day.AddDays(-1);
            }

            return daysInRow % daysInWeek + 1;
        }

        /// <summary>
        /// The calendar dates of the player's logins. Dates are read back with DateTime.Parse, as
        /// Player.AddLoginDate does.
        /// </summary>
        private static HashSet<DateTime> GetLoginDays()
        {
            Player player = Game.GetComponent<Player>();

            HashSet<DateTime> loginDays = new HashSet<DateTime>();
            foreach (string date in player.loginDateStrings)
            {
                loginDays.Add(DateTime.Parse(date).Date);
            }

            return loginDays;
        }
    }
}
