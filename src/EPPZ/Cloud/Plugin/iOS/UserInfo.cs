/*
 * Serializable mirror of NSUbiquitousKeyValueStore change-notification info; the field names match
 * the notification's user-info keys.
 */
using UnityEngine;
using System;

namespace EPPZ.Cloud.Plugin.iOS
{
    [Serializable]
    public class UserInfo
    {
        public NSUbiquitousKeyValueStoreChangeReason NSUbiquitousKeyValueStoreChangeReasonKey;
        public string[] NSUbiquitousKeyValueStoreChangedKeysKey;

        /// <summary>
        /// Implicit numbering gives quota violation 2 and account change 3.
        /// </summary>
        public enum NSUbiquitousKeyValueStoreChangeReason : int
        {
            NSUbiquitousKeyValueStoreServerChange=0,
            NSUbiquitousKeyValueStoreInitialSyncChange=1,
            NSUbiquitousKeyValueStoreQuotaViolationChange,
            NSUbiquitousKeyValueStoreAccountChange
        }
    }

}
