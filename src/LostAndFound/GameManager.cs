/*
 * Runs a trading game session: the instance stored in main builds item instances from the item
 * definitions, checks the player name, connects through Photon, joins or creates a room and spawns
 * the networked player. It also keeps a pool of item instances that nobody holds; random picks
 * take instances out of it and FreeItems or LoseItem put them back. Items travel as integer IDs
 * that index worldItemInstances or worldItems, so those lists must keep the order Awake gave them.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using Photon.Pun;
using Photon.Realtime;

namespace LostAndFound
{
    class GameManager : MonoBehaviourPunCallbacks
    {
        /// <summary>
        /// Assigned at the end of Awake, so code running before that sees null.
        /// </summary>
        public static GameManager main;

        public GameObject mainMenu;
        public InputField nameField;
        public Text errorMessageText;
        public GameObject gameOverScreen;
        public Text gameOverText;
        public GameObject loadingSpinner;
        public Transform dragContainer;

        public AudioSource sfx;


        /// <summary>
        /// Static, so the chosen name outlives the scene reload done by PlayAgain.
        /// </summary>
        public static string playerName = "Player";

        public List<Town> towns = new List<Town>();

        public List<TradeableItemData> worldItems = new List<TradeableItemData>();
        public List<TradeableItem> worldItemInstances = new List<TradeableItem>();

        //items that arn't in stores
        private List<TradeableItem> availableItems = new List<TradeableItem>();

        public void ToggleAudio(bool on)
        {
            this.sfx.transform.parent.gameObject.SetActive(!on);
        }

        void Awake()
        {
            int instanceCount = 0; //used to ensure unque id's for all items
            for (int i = 0; i < worldItems.Count; i++)
            {
                worldItems[i].id = i;

                // Cheaper definitions get more copies: basePrice 1 gives 3 instances, basePrice 3
                // gives 1, and basePrice 4 or more gives none.
                for (int j =0; j < 4 - worldItems[i].basePrice; j++)
                {
                    // The counter starts at 0 and rises once per added instance, so the number
                    // passed in matches the instance's index in worldItemInstances, which GetItems
                    // uses for lookup.
                    worldItemInstances.Add(new TradeableItem(worldItems[i], instanceCount++));
                    availableItems.Add(worldItemInstances[worldItemInstances.Count-1]);
                }
            }

            for (int i =0; i < towns.Count; i++)
            {
                towns[i].id = i;
            }
            main = this;
        }
        

        public void PlayAgain()
        {
            StartCoroutine(DoSwitchLevel());
        }

        IEnumerator DoSwitchLevel()
        {
            PhotonNetwork.Disconnect();
            // Polls once per frame until the disconnect completes, so the scene is not reloaded
            // while the old connection is still up.
            while (PhotonNetwork.IsConnected) { yield return null; }
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        }

        public void ShowGameOver(string playerName)
        {
            gameOverScreen.SetActive(true);
            gameOverText.text = playerName + " Wins!";
        }

        public void StartGame()
        { 
            // Accepted names are 2 to 26 characters inclusive; for example "Al" passes and "A"
            // gets the too-short message.
            if (nameField.text.Length < 2)
            {
                errorMessageText.text = "Name is too short!";
                return;
            }

            if (nameField.text.Length > 26)
            {
                errorMessageText.text = "Name is too long!";
                return;
            }

            errorMessageText.text = "";

            playerName = nameField.text;
            gameObject.SetActive(true);
            loadingSpinner.gameObject.SetActive(true);
            PhotonNetwork.ConnectUsingSettings();
        }

        public override void OnConnectedToMaster()
        {
            PhotonNetwork.JoinRandomOrCreateRoom();
        }

        public override void OnJoinedRoom()
        {
            mainMenu.SetActive(false);
            EnterGame();

            // Only the master client draws town stock, taking those instances out of its own pool.
            if (PhotonNetwork.IsMasterClient)
            {
                foreach (Town t in towns) t.currentItems = GetRandomTownItems(t);
            }
        }

        public override void OnMasterClientSwitched(Player newMasterClient)
        {
        }

        void EnterGame()
        {
            // Unity's integer Random.Range excludes the upper bound, so each coordinate is -1 or 0
            // and the player spawns at one of four points with z at 0.
            Vector3 spawnPos = new Vector3(UnityEngine.Random.Range(-1, 1), UnityEngine.Random.Range(-1, 1));

            PhotonNetwork.Instantiate("PlayerTrader", spawnPos, Quaternion.identity, 0);


        }

        public List<TradeableItem> GetRandomTownItems(Town town)
        {
            // Four items, rerolling up to four times per pick to land on something the town sells.
            return GetRandomItems(4, town.soldItems, 4);
        }
        //item instances randomly selected from av pool
        public int[] GetRandomStartItems()
        {
            return GetRandomItemIDs(3);
        }

        public int[] GetRandomItemIDs(int count)
        {
            List<TradeableItem> items = GetRandomItems(count);
            return GetItemIDs(items);
        }

        private List<TradeableItem> GetRandomItems(int itemCount, List<TradeableItemData> preferedItems = null, int tryCount = 4)
        {
            List<TradeableItem> ret = new List<TradeableItem>();

            //get item of chosen count, picking at random from the available items
            for (int i = 0; i < itemCount; i++)
            {
                // Once the pool is empty the remaining picks are skipped, so the result can be
                // shorter than itemCount; asking for 4 with 2 free returns 2.
                if (availableItems.Count > 0)
                {
                    TradeableItem candid = availableItems[Random.Range(0, availableItems.Count)];

                    //first we try to find the prefered items
                    int tries = 0;
                    // Rerolls at most tryCount times; if no draw is preferred, the last one is
                    // kept anyway. Without a preferred list the first draw is used.
                    while (preferedItems != null && !preferedItems.Contains(candid.itemData) && tries < tryCount)
                    {
                        candid = availableItems[Random.Range(0, availableItems.Count)];
                        tries++;
                    }

                    ret.Add(candid);
                    // Removing the pick keeps an instance from being handed out twice until it is
                    // freed.
                    availableItems.Remove(candid);
                }
            }
            Debug.Log(availableItems.Count + " items still available");

            return ret;
        }

        public void FreeItems(List<TradeableItem> items)
        {
            foreach (TradeableItem t in items)
            {
                // The Contains check means freeing an item that is already in the pool has no
                // effect.
                if (!availableItems.Contains(t)) availableItems.Add(t);
            }

            print(string.Format("Freed {0} items -> {1} available", items.Count, availableItems.Count));
        }

        public void LoseItems(List<TradeableItem> items)
        {
            FreeItems(items);
        }

        public void LoseItem(TradeableItem item)
        {
            // Unlike FreeItems, this adds without checking whether the item is already in the
            // pool.
            availableItems.Add(item);
        }

        public List<TradeableItem> FindLostItems(int itemCount)
        {
            return GetRandomItems(itemCount); //default try.
        }

        public string[] GetItemNames(List<TradeableItemData> itemData)
        {
            string[] ret = new string[itemData.Count];

            for (int i = 0; i < ret.Length; i++) ret[i] = itemData[i].name;

            return ret;
        }

        public List<TradeableItem> GetItems(int[] itemIDs)
        {
            List<TradeableItem> ret = new List<TradeableItem>();

            if (itemIDs != null)
            {
                // IDs are indexes into worldItemInstances; an ID outside its range makes the list
                // indexer throw, and a null array yields an empty list.
                foreach (int i in itemIDs) ret.Add(worldItemInstances[i]);
            }

            return ret;
        }

        public int[] GetItemIDs(List<TradeableItem> items)
        {
            int[] ret = new int[items.Count];

            for (int i = 0; i < items.Count; i++) ret[i] = items[i].id;

            return ret;
        }

        public int[] GetItemDeffIds(List<TradeableItemData> items)
        {
            int[] ret = new int[items.Count];

            // These IDs are the indexes set in Awake, so GetItemDeffs turns them back into the
            // same definitions.
            for (int i = 0; i < items.Count; i++) ret[i] = items[i].id;

            return ret;
        }

        public List<TradeableItemData> GetItemDeffs(int[] itemIDs)
        {
            List<TradeableItemData> ret = new List<TradeableItemData>();

            if (itemIDs != null)
            {
                foreach (int i in itemIDs) ret.Add(worldItems[i]);
            }

            return ret;
        }

    }
}
