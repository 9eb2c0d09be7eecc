/*
 * Represents one networked player avatar: it walks to clicked points, holds that player's items
 * and score, and drives item sales and random item loss and discovery through Photon RPCs. The
 * owning client turns clicks into a Move RPC, every client walks the avatar in Update, and when
 * walking stops OnReachDestination opens the nearest town's panel for the owner while the master
 * client rolls lost and found items and broadcasts them with LoseItems. The master client also
 * deals starting items and frees sold items through GameManager. For the owner, currentItems is
 * the same list object as PlayerInventory.main's list after SetItems, so inventory animations edit
 * it directly.
 */
using Photon.Pun;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace LostAndFound
{
    class PlayerTrader : MonoBehaviour, IPunObservable
    {
        /// <summary>
        /// Set in Start only on the owning client, so it refers to the local player's trader and
        /// stays null until that runs.
        /// </summary>
        public static PlayerTrader myPlayer = null;
        public PhotonView photonView;
        public string playerName = "Player";

        bool teleport = true;
        Vector3 targetPos;
        Vector3 lastPos;
        Animator anim;

        public float speed = 1;

        bool walking = false;

        public Color playerColor = Color.white;
        public Color otherPlayerColor = Color.black;

        public List<TradeableItem> currentItems = new List<TradeableItem>();

        int score = 0;

        /// <summary>
        /// Where the master client last rolled items for this avatar; a new roll needs the avatar
        /// to stop at least 5 units away from it.
        /// </summary>
        private Vector3 lastLostFoundPos = Vector3.zero;

        public void Start()
        {
            lastPos = transform.position;
            targetPos = transform.position;

            photonView = GetComponent<PhotonView>();
            anim = GetComponent<Animator>();
            // Assigned here, before Update or serialization use it, replacing the field
            // initializer of one.
            baseScale = new Vector3(0.7f, 0.7f, 0.7f);

            // Remote avatars stay invisible until the first serialized position arrives and
            // OnPhotonSerializeView snaps them into place with a visible scale.
            if (!photonView.IsMine)
                transform.localScale = Vector3.zero;

            // Only the master client deals starting items, sending them to every client through
            // the SetItems RPC.
            if (PhotonNetwork.IsMasterClient)
                SetStartItems();

            if (photonView.IsMine)
            {
                UpdateName(GameManager.playerName);
                myPlayer = this;
                SetColor(playerColor);          
            }
            else
                SetColor(otherPlayerColor);
        }

        public void AddScore(int amt)
        {
            // Buffered via the server, so clients that join later replay each score change and
            // reach the same total.
            photonView.RPC("NetAddScore", RpcTarget.AllBufferedViaServer, amt);            
        }

        [PunRPC]
        public void NetAddScore(int amt)
        {
            score += amt;
            StartCoroutine(DelayUpdateScore());
            // Checked on every client after each award, so each client shows the game over screen
            // once this player's total exceeds 1000.
            if (score > 1000)
                GameManager.main.ShowGameOver(playerName);
        }

        IEnumerator DelayUpdateScore()
        {
            yield return new WaitForSeconds(0.6f);
            UpdateName(playerName); 
        }

        private GameObject nameLabel = null;
        private void UpdateName(string newName)
        {
            playerName = newName;
            // The label is created on first use and reused afterwards, showing the name followed
            // by the score.
            if (nameLabel == null) nameLabel = PlayerList.main.AddName(playerName);
            nameLabel.GetComponent<Text>().text = playerName + ": " + score;
            nameLabel.GetComponent<TextHighlighter>().Highlight();
        }

        private void OnDestroy()
        {
            GameManager.main.FreeItems(currentItems);
            if (nameLabel != null) Destroy(nameLabel);
        }

        /// <summary>
        /// Matches by item data name, so holding any one item of that kind is enough.
        /// </summary>
        public bool HasItem(string itemName)
        {
            foreach (var item in currentItems)
            {
                if (item.itemData.name == itemName) return true;
            }
            return false;
        }

        /// <summary>
        /// Takes at most the first held item with this name; the owner animates it out of the
        /// inventory, whose list is this avatar's currentItems, and the master client frees it in
        /// GameManager.
        /// </summary>
        [PunRPC]
        public void SellItems(string itemName)
        {
            List<TradeableItem> items = new List<TradeableItem>();
            
            foreach (var item in currentItems)
            {
                if (itemName == item.itemData.name)
                {
                    items.Add(item);
                    break;
                }
            }


            if (photonView.IsMine)
            {
                if (items.Count > 0)
                {
                    GameManager.main.sfx.Play();
                    PlayerInventory.main.AnimateSellItems(items);
                    // The sale list is refreshed after 0.75 s, once the sold row's 0.55 s destroy
                    // delay has passed.
                    Invoke("UpdateSaleList", 0.75f);
                }
            }
            if (PhotonNetwork.IsMasterClient)
            {
                GameManager.main.FreeItems(items);
            }
        }

        /// <summary>
        /// Array form used by TownUI when several names are sold; for each name only the first held
        /// item with that name is taken.
        /// </summary>
        [PunRPC]
        public void SellItems(string[] itemNames)
        {
            List<TradeableItem> items = new List<TradeableItem>();

            foreach (var t in itemNames)
            {
                foreach (var item in currentItems)
                {
                    if (t == item.itemData.name)
                    {
                        items.Add(item);
                        break;
                    }
                }
            }

            if (photonView.IsMine)
            {
                if (items.Count > 0)
                {
                    GameManager.main.sfx.Play();
                    PlayerInventory.main.AnimateSellItems(items);
                    Invoke("UpdateSaleList", 0.75f);
                }
            }
            if (PhotonNetwork.IsMasterClient)
            {
                GameManager.main.FreeItems(items);
            }
        }

        public void Update()
        {
            // Only the owner reads input; the movement below runs on every client from the shared
            // targetPos.
            if (photonView.IsMine)
                OwnerUpdate();

            if (Vector3.Distance(transform.position, targetPos) > 0.1f)
            {
                walking = true;
                // Flipping the x scale faces the avatar left when the target lies more than 0.01
                // to the left and right when more than 0.01 to the right; nearly vertical moves
                // keep the current facing.
                if (transform.position.x > targetPos.x + 0.01f)
                    transform.localScale = new Vector3(baseScale.x * -1, baseScale.y, baseScale.z);
                else
                if (transform.position.x < targetPos.x - 0.01f)
                    transform.localScale = new Vector3(baseScale.x, baseScale.y, baseScale.z);
                else
                {
                    if (transform.localScale.x < 0)
                        transform.localScale = new Vector3(-baseScale.x, baseScale.y, baseScale.z);
                    else
                        transform.localScale = new Vector3(baseScale.x, baseScale.y, baseScale.z);
                }
                anim.SetBool("walking", true);
                // Steps at most speed units per second, so the 0.1 unit arrival check is reached
                // without overshooting.
                transform.position = Vector3.MoveTowards(transform.position, targetPos, Time.deltaTime * speed);
            }
            else
                if (walking)
            {
                anim.SetBool("walking", false);
                walking = false;

                if (transform.localScale.x < 0)
                    transform.localScale = new Vector3(-baseScale.x, baseScale.y, baseScale.z);
                else
                    transform.localScale = new Vector3(baseScale.x, baseScale.y, baseScale.z);

                // Runs once per arrival on every client because walking is cleared first; the
                // branches inside decide which client acts.
                OnReachDestination();
            }
        }

        private void SetStartItems()
        {
            // Sent through the server to all clients, the master included, so every client
            // resolves the same item IDs.
            photonView.RPC("SetItems", RpcTarget.AllViaServer, GameManager.main.GetRandomStartItems());
        }

        private void OwnerUpdate()
        {
            if (Input.GetMouseButtonDown(0))
            {                  
                // Clicks over UI are ignored so list interactions do not move the avatar.
                if (!Utils.UIUtils.IsPointerOverUIObject(Input.mousePosition))
                {
                    RaycastHit hit;
                    Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                    // Casts up to 500 units against colliders on layer 8 only, as given by the
                    // mask 1 << 8.
                    if (Physics.Raycast(ray, out hit, 500, 1 << 8))
                    {
                        Vector3 target = hit.point;
                        // The move goes through the server to everyone, this client included, so
                        // all copies start walking toward the same point; the town panel closes as
                        // the player leaves.
                        photonView.RPC("Move", RpcTarget.AllViaServer, target);
                        TownUI.main.Hide();
                    }
                }
            }
        }

        void OnReachDestination()
        {
            if (photonView.IsMine)
            {
                // start trading with nearby town if any
                Town foundTown = null;
                // Towns must be within 5 units; the nearest one inside that radius wins because
                // distance shrinks with each closer match.
                float distance = 5f;
                foreach (var town in FindObjectsOfType<Town>())
                {
                    float townDist = Vector3.Distance(town.transform.position, transform.position);
                    if ( townDist < distance)
                    {
                        foundTown = town;
                        distance = townDist;
                    }
                }

                if (foundTown != null)
                {
                    TownUI.main.ShowTownItems(foundTown);
                }
            }

            if (PhotonNetwork.IsMasterClient)
            {
                // find or lose items
                if (Vector3.Distance(transform.position, lastLostFoundPos) < 5) return;
                lastLostFoundPos = transform.position;
                
                // lose items
                int loseAmt = Random.Range((int)(currentItems.Count / 7f), (int)(currentItems.Count / 1.5f));
                // The loss count just drawn uses integer Random.Range, which excludes its maximum:
                // with 9 items it is 1 to 5 (Range(1, 6)), with 3 items 0 or 1, and with no items
                // 0.
                List<int> loseIDs = new List<int>();
                for (int i = 0; i < loseAmt; i++)
                {
                    int idx = 0;
                    int id = 0;
                    // Redraws until it hits an ID not yet chosen; after 60 tries the slot is
                    // skipped, so fewer than loseAmt items can be lost.
                    int sanity = 0;
                    do
                    {
                        idx = Random.Range(0, currentItems.Count);
                        id = currentItems[idx].id;
                        sanity += 1;
                    } 
                    while (loseIDs.Contains(id) && sanity < 60);

                    if(sanity < 60)
                    {
                        loseIDs.Add(id);
                        // Only the master reports the loss to GameManager; the other clients learn
                        // of it through the ID list sent below.
                        GameManager.main.LoseItem(currentItems[idx]);
                    }
                    

                }

                // find items
                int findSpace = 9 - (currentItems.Count - loseIDs.Count);
                // findSpace is the room left under a cap of 9 items after losses; the number found
                // is Random.Range(1, min(findSpace, 4)), so 1 to 3 with room for 4 or more, 1 or 2
                // with room 3, and 1 with room 1 or 2, while no room leaves foundIDs null.
                int[] foundIDs = null;
                if (findSpace > 0)
                    foundIDs = GameManager.main.GetRandomItemIDs(Random.Range(1, Mathf.Min(findSpace, 4)));

                if(foundIDs != null)
                    print("Lost " + loseIDs.Count + "   Found: " + foundIDs.Length);
                else
                    print("Lost " + loseIDs.Count);
                // Sent to all clients with foundIDs possibly null; each client applies it in
                // LoseItems.
                photonView.RPC("LoseItems", RpcTarget.All, loseIDs.ToArray(), foundIDs);


                
            }
        }


        [PunRPC]
        public void SetItems(int[] itemIDs)
        {
            currentItems = GameManager.main.GetItems(itemIDs);
            if (photonView.IsMine)
            {
                // Hands the very same list object to the inventory, so inventory edits change this
                // avatar's currentItems too.
                PlayerInventory.main.SetItems(currentItems);
                Invoke("UpdateSaleList", 0.9f);
            }
        }

        [PunRPC]
        public void LoseItems(int[] lostItems, int[] foundItems)
        {
            if (photonView.IsMine)
            {
                // The owner lets the inventory remove lost items and add found ones, which edits
                // currentItems through the shared list while the rows animate.
                PlayerInventory.main.AnimateSetItems(GameManager.main.GetItems(lostItems), GameManager.main.GetItems(foundItems));
                // Refreshes the sale list several times, because lost rows vanish at about 0.55 s
                // and found rows arrive from about 0.555 s in 0.2 s steps.
                Invoke("UpdateSaleList", 0.6f);
                Invoke("UpdateSaleList", 0.8f);
                Invoke("UpdateSaleList", 1.1f);
            }
            else
            {
                // remove items from this player, server has control of items on all machines to avoid duplication
                foreach (var item in GameManager.main.GetItems(lostItems))
                    currentItems.Remove(item);
                // foundItems is null when the master found no room, so it is checked before use.
                if (foundItems != null)
                {
                    foreach (var item in GameManager.main.GetItems(foundItems))
                        currentItems.Add(item);
                }
            }
        }

        public void UpdateSaleList()
        {
            TownUI.main.UpdateBuyItemList();
        }

        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (stream.IsWriting)
            {
                // Only the owner writes; the order lastPos, targetPos, name must match the reads
                // below.
                stream.SendNext(lastPos);
                stream.SendNext(targetPos);
                stream.SendNext(playerName);
            }
            else
            {
                lastPos = (Vector3)stream.ReceiveNext();
                targetPos =  (Vector3)stream.ReceiveNext();
                playerName =(string)stream.ReceiveNext();
                UpdateName(playerName);

                // The first update places a remote avatar at its target instead of walking it from
                // the spawn point, and gives it the visible scale that Start zeroed.
                if (teleport)
                {
                    transform.position = targetPos;
                    if (transform.localScale.x < 0)
                        transform.localScale = new Vector3(-baseScale.x, baseScale.y, baseScale.z);
                    else
                        transform.localScale = new Vector3(baseScale.x, baseScale.y, baseScale.z);
                    teleport = false;
                }
            }
        }

        [PunRPC]
        public void Move(Vector3 position)
        {
            // lastPos is only stored and serialized; walking uses targetPos alone.
            lastPos = transform.position;
            targetPos = position;
        }

        public void SetColor(Color c)
        {
            // Falls back to the whole avatar when no tint node is set, then tints every child
            // SpriteRenderer.
            if (tintNode == null) tintNode = gameObject;
            foreach (var r in tintNode.GetComponentsInChildren<SpriteRenderer>())
                r.color = c;
        }

        /// <summary>
        /// Replaced with 0.7 on each axis in Start; every facing flip reuses its magnitudes.
        /// </summary>
        private Vector3 baseScale = Vector3.one;

        public GameObject tintNode = null;
    }
}
