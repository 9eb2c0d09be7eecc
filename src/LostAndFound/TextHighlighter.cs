using UnityEngine;
using UnityEngine.UI;

namespace LostAndFound
{
    /// <summary>
    /// Makes a label stand out for a moment, then gives it back its colour.
    /// </summary>
    class TextHighlighter : MonoBehaviour
    {
        public Color highlightColor = Color.yellow;
        public float duration = 1.5f;

        Text text;
        Color baseColor;

        private void Awake()
        {
            text = GetComponent<Text>();
            baseColor = text.color;
        }

        public void Highlight()
        {
            text.color = highlightColor;
            Invoke("EndHighlight", duration);
        }

        void EndHighlight()
        {
            text.color = baseColor;
        }
    }
}
