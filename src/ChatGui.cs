using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;
using Photon.Chat;
using LostAndFound;

/// <summary>
/// The chat panel. Once the game is connected and a Chat AppId is set, it connects as the player,
/// makes a ChannelSelector button for each channel it joins and shows the selected channel.
/// Without an AppId it stays off, and ChatAppIdCheckerUI shows its warning.
/// </summary>
public class ChatGui : MonoBehaviour, IChatClientListener
{
    public string[] ChannelsToJoinOnConnect;
    public ChannelSelector ChannelToggleToInstantiate;
    public Text CurrentChannelText;
    public InputField InputFieldChat;

    ChatClient chatClient;
    string selectedChannelName;

    public void Update()
    {
        string appId = PhotonNetwork.PhotonServerSettings.AppSettings.AppIdChat;
        if (chatClient == null && PhotonNetwork.IsConnected && !string.IsNullOrEmpty(appId))
        {
            chatClient = new ChatClient(this);
            chatClient.Connect(appId, "1.0", new AuthenticationValues(GameManager.playerName));
        }
        chatClient?.Service();
    }

    public void OnClickSend()
    {
        if (chatClient != null)
        {
            chatClient.PublishMessage(selectedChannelName, InputFieldChat.text);
            InputFieldChat.text = "";
        }
    }

    public void ShowChannel(string channelName)
    {
        if (chatClient.TryGetChannel(channelName, out ChatChannel channel))
        {
            selectedChannelName = channelName;
            CurrentChannelText.text = channel.ToStringMessages();
        }
    }

    public void OnConnected()
    {
        chatClient.Subscribe(ChannelsToJoinOnConnect);
    }

    public void OnSubscribed(string[] channels, bool[] results)
    {
        foreach (string channel in channels)
        {
            ChannelSelector selector = Instantiate(ChannelToggleToInstantiate);
            selector.transform.SetParent(ChannelToggleToInstantiate.transform.parent, false);
            selector.gameObject.SetActive(true);
            selector.SetChannel(channel);
        }
        ShowChannel(channels[0]);
    }

    public void OnGetMessages(string channelName, string[] senders, object[] messages)
    {
        if (channelName == selectedChannelName)
            ShowChannel(channelName);
    }
}
