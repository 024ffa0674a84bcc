/*
 * Reads and changes the player's chef skins: which skin each chef has equipped, which skins were
 * bought, and the asset ids that depend on the equipped skin. A chef with no entry in
 * equippedChefSkins counts as wearing "default", which is always treated as owned. Changes are
 * made on the Player component in memory, and nothing here saves it.
 */
using UnityEngine;

namespace ChefWars
{
    public class SkinManager : MonoBehaviour
    {
        public static string GetEquippedSkinForChef(string chefId) {
            var player = Game.GetComponent<Player>();

            if (player.equippedChefSkins.ContainsKey(chefId)) {
                return player.equippedChefSkins[chefId];
            }
            // No skin found for this chef -> default
            return "default";
        }

        /// <summary>
        /// Does nothing when the skin is not owned. Otherwise it adds or overwrites the chef's
        /// entry, so a chef holds one equipped skin at a time.
        /// </summary>
        public static void EquipSkinForChef(string chefId, string skinId) {
            // Check if we own that skin in the first place.
            if (! IsSkinPurchased(chefId, skinId)) {
                return;
            }

            var player = Game.GetComponent<Player>();

            if (player.equippedChefSkins.ContainsKey(chefId)) {
                // Override the current skin
                player.equippedChefSkins[chefId] = skinId;
            } else {
                // Register as entry for this chef
                player.equippedChefSkins.Add(chefId, skinId);
            }
        }

        /// <summary>
        /// Owned skins, including "default", are never added again, so this call adds no duplicate
        /// chef and skin pair.
        /// </summary>
        public static void PurchaseSkin(string chefId, string skinId) {
            if (IsSkinPurchased(chefId, skinId)) {
                return;
            }

            var player = Game.GetComponent<Player>();
            player.purchasedChefSkins.Add(new PurchasedSkin(chefId, skinId));
        }

        public static bool IsSkinPurchased(string chefId, string skinId) {
            // default is always available
            if (skinId == "default") {
                return true;
            }

            var player = Game.GetComponent<Player>();
            foreach (var purchasedSkin in player.purchasedChefSkins) {
                if (purchasedSkin.chefId == chefId && purchasedSkin.skinId == skinId) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Chef "x" with skin "red" gives "x_red_SkeletonData"; with the default skin it gives
        /// "x_SkeletonData".
        /// </summary>
        public static string GetSkeletonDataIdForChef(string chefId) {
            var skinId = GetEquippedSkinForChef(chefId);
            if (skinId == "default") {
                return chefId + "_SkeletonData";
            }
            return chefId + "_" + skinId + "_SkeletonData";
        }

        /// <summary>
        /// The skin suffix goes after the pose: chef "x", pose "happy" and skin "red" give
        /// "chef_x_happy_red", and the default skin gives "chef_x_happy".
        /// </summary>
        public static string GetPoseIdForChef(string chefId, string pose = "neutral") {
            var skinId = GetEquippedSkinForChef(chefId);
            if (skinId == "default") skinId = string.Empty;
            else skinId = "_" + skinId;

            return "chef_" + chefId + "_" + pose + skinId;
        }
    }
}
