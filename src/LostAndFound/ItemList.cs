/*
 * Shows a list of TradeableItem entries as TradeableItemUI rows under listRoot and animates their
 * sale, loss and discovery. SetItems stores the given list by reference and UpdateList rebuilds
 * every row from it, so edits made here through currentItems also change the list the caller
 * passed in. Each row is wired to SelectItem through its OnSelected event, which keeps
 * SelectedItem pointing at the last chosen row. The animated paths remove items from currentItems
 * at once but delay destroying old rows and adding found rows with coroutines, so callers that
 * refresh after fixed delays see the list change before the rows do.
 */
using Photon.Pun;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace LostAndFound
{
    /// <summary>
    /// Generic item list that can be used to display the players current items or a towns current items.
    /// </summary>
    class ItemList : MonoBehaviour
    {

        /// <summary>
        /// Shared with whoever called SetItems; adding or removing here changes that caller's list
        /// as well.
        /// </summary>
        public List<TradeableItem> currentItems = new List<TradeableItem>();
        public Transform listRoot;
        public TradeableItemUI uiItemPrefab;
        TradeableItemUI selectedItem;
        public TradeableItemUI SelectedItem { get => selectedItem; }
        /// <summary>
        /// Read by AddItem: when false, new rows get their Animator disabled so a refresh appears
        /// without the row animation.
        /// </summary>
        public bool animateRefresh = true;
        public GameObject sellEffect;
        public GameObject lostEffect;
        public GameObject findEffect;

        private void Awake()
        {
            // Builds rows from whatever list was set in the inspector before any SetItems call.
            UpdateList();
        }

        public void SetItems(List<TradeableItem> items)
        {
            currentItems = items;
            UpdateList();
        }

        void SelectItem(TradeableItemUI item)
        {
            selectedItem = item;
        }

        public void UpdateList()
        {

            // Each row's event is unhooked before it is destroyed so the row no longer holds this
            // list's handler; Destroy is deferred to the end of the frame, so old and new rows
            // briefly coexist.
            foreach (Transform item in listRoot)
            {
                if (item.GetComponent<TradeableItemUI>())
                    item.GetComponent<TradeableItemUI>().OnSelected -= SelectItem;
                Destroy(item.gameObject);
            }

            foreach (var item in currentItems)
            {
                AddItem(item);
            }
        }

        #region Add/Remove
        public void AnimateSellItems(List<TradeableItem> items)
        {
            StartCoroutine(HideSoldItems(items));
        }

        /// <summary>
        /// Walks the rows once; for each row whose item is in soldItems it awards score, plays the
        /// sell effect, removes the item and fades the row out, pausing 0.1 s between matches so
        /// rows leave one after another.
        /// </summary>
        IEnumerator HideSoldItems(List<TradeableItem> soldItems)
        {
            foreach (Transform t in listRoot)
            {
                TradeableItemUI uiItem = t.GetComponent<TradeableItemUI>();
                if (soldItems.Contains(uiItem.item))
                {

                    // The per-item score grows with the size of the batch: basePrice 2 in a sale
                    // of 3 items gives (2 + 1) * 10 * (3 + 1) = 120, the same formula TownUI uses
                    // to show the sale price.
                    int score = (uiItem.item.itemData.basePrice + 1) * 10 * (soldItems.Count + 1);
                    PlayerTrader.myPlayer.AddScore(score);
                                

                    if (sellEffect)
                    {
                        StartCoroutine(DoSellEffect(uiItem.item.itemData.basePrice + 1, uiItem.transform.position));
                    }

                    currentItems.Remove(uiItem.item);
                    uiItem.GetComponent<Animator>().enabled = true;
                    uiItem.GetComponent<Animator>().Play("LoseItem");
                    // 0.55 s leaves time for the LoseItem animation; ShowFoundItems waits slightly
                    // longer than this.
                    Destroy(uiItem.gameObject, 0.55f);

                    yield return new WaitForSeconds(0.1f);
                }
            }
        }

        /// <summary>
        /// Spawns count effects, one per 0.1 s; the random offset is added to pos each time, so the
        /// effects drift away from the row in a random walk of -20 to 19 units per axis per step.
        /// </summary>
        IEnumerator DoSellEffect(int count,Vector3 pos)
        {
            for (int i = 0; i < count; i++)
            {
                pos += new Vector3(Random.Range(-20, 20),Random.Range(-20,20),0);
                GameObject effect = Instantiate(sellEffect, pos, Quaternion.identity);
                // Reparenting keeps the world position, and the scale is then reset to one because
                // reparenting can change it.
                effect.transform.SetParent(transform.parent, true);
                effect.transform.localScale = Vector3.one;
                // give vfx time to build
                yield return new WaitForSeconds(0.1f);
            }
        }

        /// <summary>
        /// Removes and fades out rows whose item is in lostItems straight away, then starts
        /// ShowFoundItems to add foundItems after the fade.
        /// </summary>
        public void AnimateSetItems(List<TradeableItem> lostItems, List<TradeableItem> foundItems)
        {
            foreach (Transform t in listRoot)
            {
                TradeableItemUI uiItem = t.GetComponent<TradeableItemUI>();
                if (lostItems.Contains(uiItem.item))
                {
                    if (lostEffect)
                    {
                        GameObject effect = Instantiate(lostEffect, uiItem.transform.position, uiItem.transform.rotation);
                        effect.transform.SetParent(transform.parent, true);
                        effect.transform.localScale = Vector3.one;
                        Destroy(effect, 1.1f);
                    }

                    currentItems.Remove(uiItem.item);
                    uiItem.GetComponent<Animator>().enabled = true;
                    uiItem.GetComponent<Animator>().Play("LoseItem");
                    Destroy(uiItem.gameObject, 0.55f);
                }
            }

            // Makes sure rows added for found items play their animation even if an earlier
            // refresh turned it off.
            animateRefresh = true;

            StartCoroutine(ShowFoundItems(foundItems));
        }

        IEnumerator ShowFoundItems(List<TradeableItem> foundItems)
        {
            // 0.555 s is just past the 0.55 s destroy delay of lost rows, so new rows appear after
            // the old ones are gone.
            yield return new WaitForSeconds(0.555f);

            foreach (var item in foundItems)
            {
                // Items the list already holds, including repeats within foundItems, add no row,
                // and only added items cost the 0.2 s stagger.
                if (!currentItems.Contains(item))
                {
                    currentItems.Add(item);
                    GameObject newListObject = AddItem(item);
                    if (findEffect)
                    {
                        StartCoroutine(ShowFoundEffect(newListObject, 0.1f));
                    }
                    yield return new WaitForSeconds(0.2f);
                }
            }
        }

        IEnumerator ShowFoundEffect(GameObject newListObject, float delay)
        {
            yield return new WaitForSeconds(delay);
            // The row may have been destroyed during the delay, for example by UpdateList; Unity's
            // overloaded null check catches a destroyed object.
            if(newListObject != null)
            if (findEffect)
            {
                GameObject effect = Instantiate(findEffect, newListObject.transform.position, newListObject.transform.rotation);
                effect.transform.SetParent(transform.parent, true);
                effect.transform.localScale = Vector3.one;
                Destroy(effect, 1.1f);
            }
        }

        GameObject AddItem(TradeableItem item)
        {
            // Rows join this object's ToggleGroup when the prefab has a Toggle, so selecting one
            // deselects the others.
            GameObject newListObject = Instantiate(uiItemPrefab.gameObject);
            Toggle toggle = newListObject.GetComponent<Toggle>();
            if (toggle)
                toggle.group = GetComponent<ToggleGroup>();

            newListObject.GetComponent<TradeableItemUI>().item = item;
            newListObject.GetComponent<TradeableItemUI>().OnSelected += SelectItem;
            if (!animateRefresh)
                newListObject.GetComponent<Animator>().enabled = false;
            newListObject.transform.SetParent(listRoot);
            newListObject.transform.localScale = Vector3.one;
            return newListObject;
        }
        #endregion
    }
}
