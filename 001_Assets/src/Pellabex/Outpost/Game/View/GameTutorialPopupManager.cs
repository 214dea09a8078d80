using System.Collections.Generic;
using BestHTTP.Extensions;
using Pellabex.Outpost.Game.Camera;
using Pellabex.Outpost.Model.Config;
using Pellabex.Outpost.Utils;
using Pellabex.Senso.Math;
using Pellabex.Senso.Model;
using Pellabex.Senso.Model.Config;
using Pellabex.Utils;
using UnityEngine;

namespace Pellabex.Outpost.Game.View
{
    
    /// <summary>
    /// Keeps track of entitiies the player needs to see a tutorial pop for and when its on screen and the player can see it
    /// 
    /// And then handles adding removing tutorial popups for each entitiy it takes care of
    /// 
    /// </summary>
    public static class GameTutorialPopupManager
    {
        private const string PpPrefixItem = "tutorial_popup_item";
        private const string PpCrate = "tutorial_popup_crate";

        private static readonly List<Entity> allEntities = new List<Entity>();
        private static readonly Dictionary<string, bool> itemLocaleCompleteMap = new Dictionary<string, bool>();

        public static Mercenary UserMercenary;
        public static bool Enabled = false;

        private static bool crateComplete;
        private static Entity currentEntity;
        private static Entity entityToShow;

        #region Saving player prefs for the popups a user completed.

        /// <summary>
        /// Has the tutorial popup for this locale id been completed?
        /// </summary>
        /// <param name="localeId"></param>
        /// <returns></returns>
        private static bool IsItemComplete(string localeId)
        {
            // GetInt returns 0 for a key that was never set, so only a stored 1 counts as
            // complete.
            int t = PlayerPrefs.GetInt(ItemPlayerPrefKey(localeId));
            return t == 1;
        }

        private static string ItemPlayerPrefKey(string localeId)
        {
            return $"{PpPrefixItem}:{localeId}";
        }

        /// <summary>
        /// Has a tutorial popup for a crate been completed?
        /// </summary>
        /// <returns></returns>
        private static bool IsCrateComplete()
        {
            int t = PlayerPrefs.GetInt(PpCrate);
            return t == 1;
        }

        /// <summary>
        /// Completion is stored per locale id. Every item sharing that id is treated as done.
        /// </summary>
        private static void SetItemComplete(string localeId)
        {
            PlayerPrefs.SetInt(ItemPlayerPrefKey(localeId), 1);
        }

        /// <summary>
        /// All crates share one completion flag.
        /// </summary>
        private static void SetCrateComplete()
        {
            PlayerPrefs.SetInt(PpCrate, 1);
        }
        #endregion

        public static void AddItem(Item entity)
        {
            string localeId = entity.CmItem.TutorialPopupLocaleId;

            // If this item doesnt have a tutorial popup localeId then ignore it.
            if (string.IsNullOrEmpty(localeId))
            {
                return;
            }

            if (IsItemComplete(localeId))
            {
                return;
            }

            // Update looks up every tracked item in itemLocaleCompleteMap without checking for the
            // key. Adding to allEntities therefore has to go with adding the map entry.
            if (!allEntities.Contains(entity))
            {
                allEntities.Add(entity);
            }

            if (!itemLocaleCompleteMap.ContainsKey(localeId))
            {
                itemLocaleCompleteMap.Add(localeId, false);
            }
        }


        /// <summary>
        /// Adds a crate to the list of tutorial popups we need to watch for only if it hasnt been completed.
        /// </summary>
        /// <param name="entity"></param>
        public static void AddCrate(Crate entity)
        {
            // Dont add the entity if its done.
            if (IsCrateComplete())
            {
                return;
            }

            if (!allEntities.Contains(entity))
            {
                allEntities.Add(entity);
            }
        }

        //remove crate from the list.
        public static void RemoveCrate(Crate entity)
        {
            // If the entity is in the list of all entities remove them.
            if (allEntities.Contains(entity))
            {
                allEntities.Remove(entity);
            }

            // If we are showing it now then remove it now.
            if (currentEntity != null && currentEntity == entity)
            {
                RemovePopupForEntity(currentEntity);

                if (currentEntity == entityToShow)
                {
                    entityToShow = null;
                }

                crateComplete = true;
                currentEntity = null;

                // Set the crate to be completed.
                SetCrateComplete();

                // Remove all crate entities in this list.
                for (int i = allEntities.Count - 1; i >= 0; i--)
                {
                    Entity crate = allEntities[i];

                    if (!(crate is Crate))
                    {
                        continue;
                    }

                    allEntities.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Removes an item from the entities that need tutorial popups.
        /// 
        /// </summary>
        /// <param name="entity"></param>
        public static void RemoveItem(Item entity)
        {
            // Untracked items are ignored entirely, including items that never had a locale id.
            if (allEntities.Contains(entity))
            {
                allEntities.Remove(entity);
            }
            else
            {
                return;
            }

            // If we are showing it now then remove it now.
            if (currentEntity != null && currentEntity == entity)
            {
                RemovePopupForEntity(currentEntity);

                if (currentEntity == entityToShow)
                {
                    entityToShow = null;
                }

                // Completion is recorded under the locale id, and every other tracked item with
                // the same id is dropped as well.
                string localeId = entity.CmItem.TutorialPopupLocaleId;

                itemLocaleCompleteMap[localeId] = true;

                currentEntity = null;

                // Set the item to be completed.
                SetItemComplete(localeId);

                //Loop backwards because removing items could mess up the order of the list.
                for (int i = allEntities.Count - 1; i >= 0; i--)
                {
                    Entity currEntity = allEntities[i];

                    if (!(currEntity is Item currItem))
                    {
                        continue;
                    }

                    if (currItem.CmItem.TutorialPopupLocaleId == localeId)
                    {
                        allEntities.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>The most important logic for the popups</summary>
        public static void Update()
        {
            if (!Enabled) {
                return;
            }

            // If the user is dead or falling then hide the popup and do nothing.
            if (UserMercenary == null || !UserMercenary.Alive || !UserMercenary.Grounded)
            {
                HideActive();
                return;
            }

            // If the entity the popup is attached to is off screen then remove it.
            if (currentEntity != null)
            {
                Vector3 currentItemPos = MathExtensions.ToVector3(currentEntity.Collider.Position);

                if (!GameCamera.IsWorldPositionVisible(currentItemPos))
                {
                    RemovePopupForEntity(currentEntity);
                    currentEntity = null;
                    entityToShow = null;
                }
            }

            //Loop over list to handle showing the correct popup and keeping track of whats complete.
            for (int i = 0; i < allEntities.Count; i++)
            {
                Entity currEntity = allEntities[i];

                // If this is an item check if its complete then continue to the next.
                if (currEntity is Item tt)
                {
                    string itemLocaleId = tt.CmItem.TutorialPopupLocaleId;

                    if (itemLocaleCompleteMap[itemLocaleId])
                    {
                        continue;
                    }

                    switch (tt.ItemType)
                    {
                        // Health and armor popups are skipped while the stat is full, and ammo
                        // popups unless the calibre matches the user's current weapon.
                        case ItemType.Health:

                            if (UserMercenary.Energy >= UserMercenary.MaxEnergy)
                            {
                                continue;
                            }
                            break;
                        case ItemType.Armor:

                            if (UserMercenary.Armor >= UserMercenary.MaxArmor)
                            {
                                continue;
                            }
                            break;
                        case ItemType.Ammo:
                            int calibre = tt.CmItem.Value[0].ToInt32();
                            
                            if (UserMercenary.Weapon.CmWeapon.Calibre != calibre)
                            {
                                continue;
                            }

                            break;
                    }
                } else if (currEntity is Crate && crateComplete)
                {
                    continue;
                }

                Vector3 otherWorldPos = MathExtensions.ToVector3(currEntity.Collider.Position);

                bool isVisible = GameCamera.IsWorldPositionVisible(otherWorldPos);
                bool isTileVisible = GameView.Instance.IsTileVisible(currEntity);

                // After the loop, currentEntity is the visible entity nearest the user in XZ. The
                // first visible candidate is taken, and later ones replace it only when strictly
                // closer.
                if (currentEntity != null)
                {
                    if (currentEntity != currEntity)
                    {
                        // Skip it if it isnt on screen or its tile isnt visible.
                        if (!isTileVisible || !isVisible)
                        {
                            continue;
                        }

                        float distCurr = Point.DistanceXZ(UserMercenary.Collider.Position, currEntity.Collider.Position);
                        float distOldCurr = Point.DistanceXZ(UserMercenary.Collider.Position, currentEntity.Collider.Position);

                        // If the new entity is closer assign it as the current entity to show.
                        if (distCurr < distOldCurr)
                        {
                            // Only the old popup is removed here. The new one is added after the
                            // loop, because entityToShow still points at the old entity.
                            RemovePopupForEntity(currentEntity);
                            currentEntity = currEntity;
                        }
                    }
                    else
                    {
                        // If you swap the weapon the entity is deleted but the item localeid stays the same, so this handles removing it.
                        if (!isTileVisible || !isVisible)
                        {
                            RemovePopupForEntity(currentEntity);
                            currentEntity = null;
                            entityToShow = null;
                        }
                    }
                }
                else
                {
                    // If its on screen and this tile eixsts then set it to show the popup.
                    if (!isTileVisible || !isVisible)
                    {
                        continue;
                    }

                    currentEntity = currEntity;
                }
            }

            // If the entity to show is different show the popup and set the new entity to show.
            if (currentEntity != null && currentEntity != entityToShow)
            {
                AddPopupToEntity(currentEntity);
               
                entityToShow = currentEntity;
            }
        }
        
        private static void AddPopupToEntity(Entity itemEntity)
        {
            EntityView itemView = GameView.Instance.GetEntityView(itemEntity);

            TutorialPopupBoxTracker tt =  itemView.gameObject.AddComponent<TutorialPopupBoxTracker>();

            if (itemEntity is Item asItem)
            {
                if (asItem.ItemType == ItemType.Weapon)
                {
                    CMWeapon cmWeapon = ConfigManager.ConfigModel.GetWeaponById(asItem.CmItem.Value[0]);
                    string rarityId = cmWeapon.RarityId;

                    CMWeaponRarity cmRality = ConfigManager.ConfigModel.GetWeaponRarityById(rarityId);

                    // Weapon popups are tinted with the secondary colour of the weapon's rarity.
                    tt.Init(asItem.CmItem.TutorialPopupLocaleId, cmRality.SecondaryColor.HexToColor());
                }
                else
                {
                    tt.Init(asItem.CmItem.TutorialPopupLocaleId);
                }
                
            } else if (itemEntity is Crate)
            {
                Crate asCrate = itemEntity as Crate;
                // Crates pass the crate config id where items pass their locale id.
                tt.Init(asCrate.CmCrate.Id);
            }
        }

        private static void RemovePopupForEntity(Entity itemEntity)
        {
            EntityView itemView = GameView.Instance.GetEntityView(itemEntity);

            TutorialPopupBoxTracker tt = itemView?.gameObject.GetComponent<TutorialPopupBoxTracker>();

            Object.Destroy(tt);
        }

        #region Helper methods

        public static void HideActive()
        {
            if (currentEntity == null)
            {
                return;
            }

            EntityView itemView = GameView.Instance.GetEntityView(currentEntity);

            TutorialPopupBoxTracker tt = itemView?.gameObject.GetComponent<TutorialPopupBoxTracker>();
            tt?.Hide();
        }

        public static void ShowActive()
        {
            if (currentEntity == null) {
                return;
            }

            EntityView itemView = GameView.Instance.GetEntityView(currentEntity);

            TutorialPopupBoxTracker tt = itemView?.gameObject.GetComponent<TutorialPopupBoxTracker>();
            tt?.Show();
        }

        /// <summary>
        /// Crate completion, the Enabled flag and stored player prefs are left untouched.
        /// </summary>
        public static void RemoveAll()
        {
            allEntities.Clear();
            itemLocaleCompleteMap.Clear();
            currentEntity = null;
            entityToShow = null;
            UserMercenary = null;
        }
        
        #endregion
    }
}
