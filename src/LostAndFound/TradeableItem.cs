using UnityEngine;

namespace LostAndFound
{
    /// <summary>
    /// Component for tradable items between trader and town npcs.
    /// Used by the server to make sure status stays in sync with both.
    /// </summary>
    class TradeableItem
    {
        public TradeableItemData itemData;
        public int id = 0;

        /// <summary>
        /// This only affects display: TradeableItemUI fades a disabled row to 40% alpha.
        /// </summary>
        public bool disabled = false;

        public TradeableItem(TradeableItemData template, int id)
        {
            this.itemData = template;
            this.id = id;            
        }
    }

    [CreateAssetMenu]
    class TradeableItemData : ScriptableObject
    {
        [HideInInspector]
        public int id = 0;
        public int type = 0;
        /// <summary>
        /// basePrice also picks the rarity icon, and as basePrice+1 it weights sale scores.
        /// </summary>
        public int basePrice;
        public Sprite sprite;
    }
}
