/*
 * Exposes a public Quit method that exits the application through Application.Quit.
 */
using UnityEngine;


public class UIManager : MonoBehaviour
{
    public void Quit()
    {
        Application.Quit();
    }
}
