/*
 * Holds per-chef album data and turns one of a chef's three flavor talks into tutorial-style
 * pages. GenerateTutorialPages reads every album record from the game's shared album record store
 * and finds the first one whose id equals the chef id. It returns at most one page, which pairs
 * that chef's neutral animation state with the chosen talk text.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Wellador;
using Debug = Wellador.Debug;

namespace ChefWars
{
    public class Album
    {
        public string id;
        public string aspPostcard1;
        public string aspPostcard2;
        public string aspPostcard3;
        public string aspFlavorTalk1;
        public string aspFlavorTalk2;
        public string aspFlavorTalk3;
        public string trinket1;
        public string trinket3;

        public static TutorialPage[] GenerateTutorialPages(string chefId, string talkId)
        {
            // Stays empty when there are no records, so no page is built.
            List<Album> records = new List<Album>();

            Game.instance.albumRecords.GetAllRecords()
                .Match((List<Album> tRecords) =>
                {
                    records = tRecords;
                },
                () =>
                {
                    Debug.LogError("Cannot get records for " + talkId);
                });

            List<TutorialPage> tempPages = new List<TutorialPage>();

            foreach (Album album in records)
            {
                // Album records are keyed by chef id, and only the first match is used because the
                // loop breaks after adding its page.
                if (album.id != chefId)
                    continue;

                string cheftalk = null;
                // Any talkId other than the three flavor-talk names leaves cheftalk null, and a
                // page is still added with that null text.
                if (talkId == "aspFlavorTalk1")
                {
                    cheftalk = album.aspFlavorTalk1;
                }
                else if (talkId == "aspFlavorTalk2")
                {
                    cheftalk = album.aspFlavorTalk2;
                }
                else if (talkId == "aspFlavorTalk3")
                {
                    cheftalk = album.aspFlavorTalk3;
                }

                // For chef id "3" the state name becomes "chef_3_neutral".
                string chefAnimState = "chef_" + chefId + "_neutral";
                tempPages.Add(new TutorialPage(chefAnimState, cheftalk));
                break;
            }

            return tempPages.ToArray();
        }
    }
}
