// Part of the Google Mobile Ads stand-in (no plug-in counterpart): runs an ad's callbacks at the next
// frame of the engine stand-in, as the device would answer after the call returns.
using System;
using UnityEngine;

namespace GoogleMobileAds
{
    internal static class AdFrames
    {
        /// <summary>
        /// The action runs when the next frame starts, with the async operations that finish then.
        /// </summary>
        internal static void RunNextFrame(Action action)
        {
            AsyncOperation operation = new AsyncOperation();
            operation.completed += delegate (AsyncOperation done)
            {
                action();
            };
        }
    }
}
