using UnityEngine;
using UnityEngine.UI;

namespace LostAndFound
{
    /// <summary>
    /// The on-screen list of the players' names and scores.
    /// </summary>
    class PlayerList : MonoBehaviour
    {
        public static PlayerList main;

        // a label holding a Text and a TextHighlighter
        public GameObject namePrefab;

        private void Awake()
        {
            main = this;
        }

        public GameObject AddName(string playerName)
        {
            GameObject label = Instantiate(namePrefab);
            label.transform.SetParent(transform);
            label.GetComponent<Text>().text = playerName;
            return label;
        }
    }
}
