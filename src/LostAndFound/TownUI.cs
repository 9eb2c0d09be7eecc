/*
 * Runs the town visit panel for the local player: it shows the visited town's items and the items
 * it wants, prices a sale, sends sales through RPCs and swaps items by drag and drop.
 * ShowTownItems binds the town and subscribes to its OnItemsUpdated, and Hide unsubscribes.
 * tradeItemList is given the town's own item list, so a swap in DoTrade edits the town's list and
 * the player's list in place before the town is pushed to the network.
 */
using Photon.Pun;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace LostAndFound
{
    class TownUI : MonoBehaviour
    {
        public static TownUI main;

        public ItemList tradeItemList;
        public GameObject visitiorUI;
        public ItemList buyItemList;
        public Text saleInfoText;

        Town currentTown;

        private void Awake()
        {
            main = this;
            // The panel starts hidden, and UpdateBuyItemList does nothing until it is shown.
            visitiorUI.SetActive(false);
        }

        public void ShowTownItems(Town town)
        {
            currentTown = town;
            town.OnItemsUpdated += UpdateItemList;
            tradeItemList.animateRefresh = true;
            if (currentTown)
                tradeItemList.SetItems(currentTown.currentItems);
            visitiorUI.SetActive(true);
            UpdateBuyItemList();
        }

        public void UpdateBuyItemList()
        {
            // Skipped while hidden, so timed refreshes from PlayerTrader after leaving a town do
            // nothing.
            if (visitiorUI.activeSelf)
            {
                int count = 0;
                int pay = 0;
                List<TradeableItem> wantedItems = new List<TradeableItem>();
                for (int i = 0; i < currentTown.wantedItems.Count; i++)
                {
                    // Display-only items with ID 0, greyed out when the local player holds none of
                    // that kind.
                    TradeableItem item = new TradeableItem(currentTown.wantedItems[i], 0);
                    if (PlayerTrader.myPlayer)
                    {
                        item.disabled = !PlayerTrader.myPlayer.HasItem(currentTown.wantedItems[i].name);
                        if (!item.disabled) { count++; pay += item.itemData.basePrice + 1; }
                    }
                    wantedItems.Add(item);
                }
                // Same formula as the score in ItemList.HideSoldItems: held wanted items priced 0
                // and 2 give (1 + 3) * 10 * (2 + 1) = 120.
                pay *= 10 * (count + 1);
                if (count > 0)
                {
                    // The text sits on a button, which is enabled only when something can be sold.
                    saleInfoText.transform.parent.GetComponent<Button>().interactable = true;
                    saleInfoText.text = string.Format("Sell for {0}", pay, count);
                }
                else
                {
                    saleInfoText.transform.parent.GetComponent<Button>().interactable = false;
                    saleInfoText.text = string.Format("Please find us these!");
                }
                buyItemList.SetItems(wantedItems);
            }
        }

        public void SellItems()
        {
            // Collects the wanted entries the player holds at least one of; only these are removed
            // from the town's wants below.
            List<TradeableItemData> sellingItems = new List<TradeableItemData>();

            foreach (var item in currentTown.wantedItems)
            {
                foreach (var playItem in PlayerTrader.myPlayer.currentItems)
                {
                    if (item.name == playItem.itemData.name)
                    {
                        sellingItems.Add(item);
                        break;
                    }
                }
            }

            string[] wanted = GameManager.main.GetItemNames(currentTown.wantedItems);

            // Two or more names go as one string[] argument wrapped in object[], since the bare
            // array would be spread over the RPC's parameter list; a single name uses the string
            // overload.
            if (wanted.Length > 1)
                PlayerTrader.myPlayer.photonView.RPC("SellItems", RpcTarget.AllViaServer, new object[] { wanted });
            else
            if (wanted.Length == 1)
                PlayerTrader.myPlayer.photonView.RPC("SellItems", RpcTarget.AllViaServer, wanted[0]);

            if (sellingItems.Count > 0)
            {
                foreach (var item in sellingItems)
                {
                    currentTown.wantedItems.Remove(item);
                }
                // A town with no wants left chooses a new set before its wants are broadcast as
                // definition IDs.
                if (currentTown.wantedItems.Count == 0)
                    currentTown.GenerateWantedItems();
                currentTown.photonView.RPC("UpdateWantedItems", RpcTarget.AllViaServer, GameManager.main.GetItemDeffIds(currentTown.wantedItems));
            }
        }

        public void UpdateItemList()
        {
            // Rows rebuilt from a network update appear without animation; the flag is restored
            // right after.
            tradeItemList.animateRefresh = false;
            if (currentTown)
                tradeItemList.SetItems(currentTown.currentItems);
            tradeItemList.animateRefresh = true;
            UpdateBuyItemList();
        }

        public void Hide()
        {
            visitiorUI.SetActive(false);
            if (currentTown)
                currentTown.OnItemsUpdated -= UpdateItemList;
        }

        public void DoTrade(TradeableItemUI dropIcon)
        {
            TradeableItemUI toTown = tradeItemList.SelectedItem;
            TradeableItemUI toMe = PlayerInventory.main.SelectedItem;

            // A drop target counts as the town item only when nothing is selected there and it
            // sits directly under the trade list; the same rule applies to the inventory below.
            if (dropIcon != null && toTown == null && dropIcon.transform.parent == tradeItemList.transform)
                toTown = dropIcon;

            if (dropIcon != null && toMe == null && dropIcon.transform.parent == PlayerInventory.main.transform)
                toMe = dropIcon;

            if (toTown != null && toMe != null)
            {
                dropIcon.GetComponent<Toggle>().interactable = true;
                dropIcon.GetComponent<Toggle>().isOn = true;
                // swap items
                TradeableItem townItem = toTown.item;
                TradeableItem playerItem = toMe.item;
                // Each item takes the other's index, so both lists keep their order and length.
                int townListIdx = tradeItemList.currentItems.IndexOf(townItem);
                int playerListIdx = PlayerInventory.main.currentItems.IndexOf(playerItem);

                tradeItemList.currentItems.Remove(townItem);
                PlayerInventory.main.currentItems.Remove(playerItem);

                tradeItemList.currentItems.Insert(townListIdx, playerItem);
                PlayerInventory.main.currentItems.Insert(playerListIdx, townItem);

                // update server
                PlayerInventory.main.animateRefresh = false;
                // The inventory is rebuilt without animation; PushUpdate then sends the town's
                // edited list, which is the same list tradeItemList holds.
                PlayerInventory.main.UpdateList();
                currentTown.PushUpdate();
                PlayerInventory.main.animateRefresh = true;
                PlayerTrader.myPlayer.UpdateSaleList();
            }
        }
    }
}
