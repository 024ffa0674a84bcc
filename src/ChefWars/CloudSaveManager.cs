using System;

namespace ChefWars
{
    /// <summary>
    /// What the cloud save managers share with the screens.
    /// </summary>
    public class CloudSaveManager
    {
        /// <summary>
        /// When the newest cloud copy was saved: set by saving to the cloud and by loading a newer
        /// cloud copy; no value until either has happened (or after the cloud saves are cleared).
        /// </summary>
        public static DateTime? lastCloudSaveDate;

        /// <summary>
        /// Takes the dateSaved of a cloud copy; with onlyIfNewer it is kept only when newer than
        /// the date known so far.
        /// </summary>
        internal static void UpdateLastCloudSaveDate(string dateSaved, bool onlyIfNewer)
        {
            DateTime date;
            if (dateSaved == null || !DateTime.TryParse(dateSaved, out date))
            {
                return;
            }

            if (!onlyIfNewer || !lastCloudSaveDate.HasValue || date > lastCloudSaveDate.Value)
            {
                lastCloudSaveDate = date;
            }
        }
    }
}
