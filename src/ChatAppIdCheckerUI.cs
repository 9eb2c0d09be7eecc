/*
 * Every frame, in edit mode as well as play mode, writes a red rich-text warning into Description
 * while the chat AppId in PhotonServerSettings is null or empty, and clears it otherwise.
 */
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;

using Photon.Chat;

using ExitGames.Client.Photon;

using UnityEngine.EventSystems;


[ExecuteInEditMode]
public class ChatAppIdCheckerUI : MonoBehaviour
{
    public Text Description;

    public void Update()
    {
        if (string.IsNullOrEmpty(PhotonNetwork.PhotonServerSettings.AppSettings.AppIdChat))
        {
            // Description may be left unassigned; then nothing is shown.
            if (this.Description != null)
            {
                this.Description.text = "<Color=Red>WARNING:</Color>\nPlease setup a Chat AppId in the PhotonServerSettings file.";
            }
        }
        else
        {
            if (this.Description != null)
            {
                this.Description.text = string.Empty;
            }
        }
    }
}
