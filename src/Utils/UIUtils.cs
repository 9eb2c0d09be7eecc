/*
 * Static helpers that raycast against the UI through the current EventSystem, either to test
 * whether any UI element lies under a screen point or to list the hits under the mouse.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.EventSystems;

namespace Utils
{
    class UIUtils
    {

        public static bool IsPointerOverUIObject(Vector3 screenPos)
        {
            PointerEventData ped = new PointerEventData(EventSystem.current);
            // Only x and y are used; the z of the screen position is dropped.
            ped.position = new Vector2(screenPos.x, screenPos.y);
            List<RaycastResult> results = new List<RaycastResult>();
            EventSystem.current.RaycastAll(ped, results);
            return results.Count > 0;
        }

        public static List<RaycastResult> Raycast()
        {
            PointerEventData ped = new PointerEventData(EventSystem.current);
            ped.position = Input.mousePosition;
            List<RaycastResult> results = new List<RaycastResult>();
            EventSystem.current.RaycastAll(ped, results);
            return results;
        }
    }
}
