/*
 * Displays one item as a selectable row and lets the player drag it onto a row in another list to
 * trade. The row's look comes from the item data in Start and selection is reported through
 * OnSelected. Dragging moves dragChild under a shared container until the mouse is released, when
 * a UI raycast looks for a target row and hands it to TownUI.DoTrade.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace LostAndFound
{
    class TradeableItemUI : MonoBehaviour
    {
        public Image background;
        public Image image;
        public Image rarityIcon;
        public TradeableItem item;
        public List<Color> typeColors;
        public List<Sprite> rarityIcons;
        /// <summary>
        /// Reparented out of this row while dragging, which is why OnDestroy removes it explicitly.
        /// </summary>
        public Transform dragChild;

        public Vector3 oldPos = Vector3.zero;

        public event UnityAction<TradeableItemUI> OnSelected;

        private void Start()
        {
            image.sprite = item.itemData.sprite;

            // Type and base price index the colour and icon lists; values outside those lists
            // leave the prefab's defaults.
            if (item.itemData.type >= 0 && item.itemData.type < typeColors.Count)
                background.color = typeColors[item.itemData.type];
            if (rarityIcon)
            {
                if (item.itemData.basePrice >= 0 && item.itemData.basePrice < rarityIcons.Count)
                    rarityIcon.sprite = rarityIcons[item.itemData.basePrice];
            }
            
            // Disabled items are drawn at 40 % opacity through the CanvasGroup.
            if (item.disabled)
                GetComponent<CanvasGroup>().alpha = 0.4f;
        }

        private void OnDestroy()
        {
            // delete the drag object
            Destroy(dragChild.gameObject);
        }

        public void SelectItem(bool selected)
        {
            if (selected)
            {
                // Raised only on selection, not deselection; ItemList.AddItem subscribes
                // SelectItem to it.
                OnSelected.Invoke(this);
            }
        }

        bool dragging = false;
        public void StartDrag()
        {
            // Ignores a second start while a drag is in progress; the Toggle is forced on so the
            // row shows as selected.
            if (!dragging)
            {
                SelectItem(true);
                dragChild.transform.SetParent(GameManager.main.dragContainer);
                GetComponent<Toggle>().interactable = true;
                GetComponent<Toggle>().isOn = true;
                oldPos = dragChild.transform.position;
                dragging = true;
            }
        }

        private void Update()
        {
            if (dragging)
            {
                // Releasing the button ends the drag: the visual snaps back under this row before
                // the raycast runs.
                if (!Input.GetMouseButton(0))
                {
                    dragging = false;
                    dragChild.transform.position = oldPos;
                    dragChild.transform.SetParent(transform);
                    var hitObjects = Utils.UIUtils.Raycast();
                    foreach (var hit in hitObjects)
                    {
                        if (hit.gameObject != null && hit.gameObject.transform.parent != null)
                        {
                            GameObject result = hit.gameObject.transform.parent.gameObject;
                            if (result.GetComponent<TradeableItemUI>())
                            {
                                // The hit graphic's parent is the candidate row; rows in this
                                // row's own list are ignored, and the first row from another list
                                // starts the trade.
                                if (result.transform.parent != transform.parent)
                                {
                                    TownUI.main.DoTrade(result.GetComponent<TradeableItemUI>());
                                    break;
                                }
                            }
                        }
                    }

                    // After every drop the row is deselected and its Toggle left non-interactable.
                    GetComponent<Toggle>().interactable = false;
                    GetComponent<Toggle>().isOn = false;

                }
                else
                {
                    Vector3 pos = Input.mousePosition;
                    // While the button is held, the visual follows the mouse in screen
                    // coordinates.
                    dragChild.transform.position = pos;
                }
            }
        }
    }
}
