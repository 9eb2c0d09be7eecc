/*
 * Holds a town's items and the item kinds it wants, and keeps the item list in step across
 * clients. PushUpdate sends item IDs to the master client, OnPhotonSerializeView streams the
 * current IDs and rebuilds the list when the received ones differ, and any change raises
 * OnItemsUpdated for TownUI. Wanted items change through UpdateWantedItems, with
 * GenerateWantedItems choosing a new set when a town runs out.
 */
using Photon.Pun;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace LostAndFound
{
    class Town : MonoBehaviour, IPunObservable
    {
        public int id = 0;

        public List<TradeableItem> currentItems = new List<TradeableItem>();
        public List<TradeableItemData> wantedItems = new List<TradeableItemData>();
        public List<TradeableItemData> soldItems = new List<TradeableItemData>();
        /// <summary>
        /// Copied from the inspector wanted list in Start, so a town can later go back to its
        /// original wants.
        /// </summary>
        List<TradeableItemData> prefferedItems = new List<TradeableItemData>();

        public PhotonView photonView;

        public event UnityAction OnItemsUpdated = null;

        void Start()
        {
            photonView = GetComponent<PhotonView>();

            foreach (var item in wantedItems)
                prefferedItems.Add(item);
        }

        public void PushUpdate()
        {
            // Only the master client receives this SetItems call.
            photonView.RPC("SetItems", RpcTarget.MasterClient, GameManager.main.GetItemIDs(currentItems));
        }


        public void GenerateWantedItems()
        {
            wantedItems.Clear();

            // Random wants in 40 % of cases (values above 0.6), the original preferences
            // otherwise.
            if (Random.Range(0f, 1f) > 0.6f)
            {
                // wants random
                for (int i = 0; i < 3; i++)
                {
                    TradeableItemData data = null;
                    // Up to three draws per slot try to avoid the type of the first entry in
                    // soldItems; if all three match, the last draw is kept, and the same item can
                    // fill more than one slot.
                    for (int y = 0; y < 3 && (data == null || data.type == soldItems[0].type); y++)
                    {
                        data = GameManager.main.worldItems[Random.Range(0, GameManager.main.worldItems.Count)];
                    }
                    wantedItems.Add(data);
                }
            }
            else
            {
                // wants pref - recommend selling to npc
                foreach (var item in prefferedItems)
                    wantedItems.Add(item);
            }
        }

        [PunRPC]
        void SetItems(int[] itemIDs)
        {
            currentItems = GameManager.main.GetItems(itemIDs);
            UpdateItems();
        }

        [PunRPC]
        void UpdateWantedItems(int[] itemIDs)
        {
            wantedItems = GameManager.main.GetItemDeffs(itemIDs);
            UpdateItems();
        }


        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (stream.IsWriting)
            {
                stream.SendNext(GameManager.main.GetItemIDs(currentItems));
            }
            else
            {
                int[] ids = (int[])stream.ReceiveNext();
                // Rebuilds when the count differs or any ID differs at the same index; after a
                // rebuild the IDs match, so the remaining checks pass.
                if (ids.Length != currentItems.Count)
                {
                    currentItems = GameManager.main.GetItems(ids);
                    UpdateItems();
                }
                for (int i = 0; i < currentItems.Count; i++)
                {
                    if (ids[i] != currentItems[i].id)
                    {
                        currentItems = GameManager.main.GetItems(ids);
                        UpdateItems();
                    }
                }
            }
        }

        public void UpdateItems()
        {
            // TownUI subscribes while a town is being visited; with no subscriber nothing happens.
            OnItemsUpdated?.Invoke();
        }
    }
}
