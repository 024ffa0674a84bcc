/*
 * Records one chef's trip that is tied to a postcard. The constructor picks a random travel time
 * from the postcard's fame tier and stamps the start, postcard and arrival moments as DateTime
 * values. The other methods measure those stored moments against DateTime.Now, and all durations
 * are in minutes.
 */
using UnityEngine;
using System;

namespace ChefWars
{
    [Serializable]
    public class TravelingChef
    {
        public string chefId;
        public string postcardId;
        public float  travelTime;
        public bool   isPostcardReceived;
        public DateTime timeStartedTravel;
        public DateTime timeToEndTravel;
        public DateTime timeToSendPostcard;

        public TravelingChef(string chefId, Postcard postcard)
        {
            this.chefId = chefId;
            this.postcardId = postcard.id;

            float minTravelTime = 3;
            float minTimeToSendPostcard = 2;

            float averageDeliveryTime = 0;

            // A fame value with no case leaves the average at 0. The random range is then 0 to 0,
            // and the clamps below raise travel to 3 minutes and the postcard time to 2 minutes.
            switch (postcard.fame)
            {
                case 5:
                    averageDeliveryTime = Game.instance.globalConfig.gone5;
                    break;
                case 10:
                    averageDeliveryTime = Game.instance.globalConfig.gone10;
                    break;
                case 20:
                    averageDeliveryTime = Game.instance.globalConfig.gone20;
                    break;
                case 50:
                    averageDeliveryTime = Game.instance.globalConfig.gone50;
                    break;
                case 100:
                    averageDeliveryTime = Game.instance.globalConfig.gone50;
                    break;
            }

            // Travel time falls between half and one and a half times the average; an average of
            // 60 gives 30 to 90 minutes.
            travelTime = UnityEngine.Random.Range(averageDeliveryTime * 0.5f, averageDeliveryTime * 1.5f);
            // The postcard moment falls between halfway and the end of the trip; a travel time of
            // 80 gives 40 to 80 minutes.
            float timeToSendPostcardRand = travelTime / 2 + (travelTime / 2) * UnityEngine.Random.value;

            // The speed-up divides both times by 120 before clamping, so the minimums still apply;
            // 80 minutes becomes about 0.67 and is then raised to 3.
            if (Game.GetComponent<DebugConfig>().speedUpTime)
            {
                travelTime = travelTime / 120f;
                timeToSendPostcardRand = timeToSendPostcardRand / 120f;
            }


            if(travelTime < minTravelTime)
            {
                travelTime = minTravelTime;
            }

            if(timeToSendPostcardRand < minTimeToSendPostcard)
            {
                timeToSendPostcardRand = minTimeToSendPostcard;
            }
            // This cap runs after the 2-minute floor, so the postcard time never exceeds the
            // arrival time. Travel is at least 3 minutes at this point, so the floor and the cap
            // cannot conflict.
            if(timeToSendPostcardRand > travelTime)
            {
                timeToSendPostcardRand = travelTime;
            }

            // Both end times are offsets from one captured start value, so their gap is exact.
            this.timeStartedTravel = DateTime.Now;
            this.timeToSendPostcard = timeStartedTravel.AddMinutes(timeToSendPostcardRand);
            this.timeToEndTravel= timeStartedTravel.AddMinutes(travelTime);
        }

        /// <summary>
        /// If no record matches postcardId, postcard stays null and is still passed into the new
        /// PlayerPostcard.
        /// </summary>
        public PlayerPostcard GetPlayerPostcard(Wellador.JsonRecord<Postcard> postcardRecords)
        {
            Postcard postcard = null;
            postcardRecords.GetRecordById(this.postcardId).MatchSome (
                tPostcard => {
                    postcard = tPostcard;
                }
            );

            return new PlayerPostcard(postcard, this.chefId, this.timeToSendPostcard);
        }

        /// <summary>
        /// Only the Hours and Minutes parts are combined, so seconds are truncated; 1 h 5 m 30 s
        /// gives 65. Once the moment has passed, the result is negative.
        /// </summary>
        public int GetPostcardRemainingTime()
        {
            TimeSpan span = timeToSendPostcard - DateTime.Now;
            return ((span.Hours*60) + span.Minutes);
        }

        public int GetArrivalRemainingTime()
        {
            TimeSpan span = timeToEndTravel - DateTime.Now;
            return ((span.Hours*60)+span.Minutes);
        }

        /// <summary>
        /// The result is zero-padded to two digits, so 1 h 5 m gives "01:05".
        /// </summary>
        public string GetArrivalRemainingTimeFormatted()
        {
            TimeSpan span = timeToEndTravel - DateTime.Now;
            return span.Hours.ToString("D2") + ":" + span.Minutes.ToString("D2");
        }

        /// <summary>
        /// Sets both moments to now, so the remaining-time methods return 0 right away.
        /// </summary>
        public void ZeroOutTimes()
        {
            timeToEndTravel = DateTime.Now;
            timeToSendPostcard = DateTime.Now;
        }

    }
}
