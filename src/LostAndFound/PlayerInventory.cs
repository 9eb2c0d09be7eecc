/*
 * The local player's item list, reachable through main once Start runs.
 */
using UnityEngine;

namespace LostAndFound
{
    class PlayerInventory : ItemList
    {
        public static PlayerInventory main;
        void Start()
        {
            main = this;
        }

        
    }
}
