/*
 * Holds a chat channel name, shows it on a child Text, and on click asks the scene's ChatGui to
 * show that channel.
 */
using UnityEngine;
using UnityEngine.UI;

using Photon.Chat;
using UnityEngine.EventSystems;

public class ChannelSelector : MonoBehaviour, IPointerClickHandler
{
	public string Channel;

	public void SetChannel(string channel)
	{
		Channel = channel;
		Text t = GetComponentInChildren<Text>();
		t.text = Channel;
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		ChatGui chatGui = FindObjectOfType<ChatGui>();
		chatGui.ShowChannel(this.Channel);
	}
}
