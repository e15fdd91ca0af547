/*
 * Lets the local player edit their displayed name and shares it with all clients over Photon.
 * OnClick switches between editing and display mode and swaps the button icon and colour. Leaving
 * edit mode saves the text, updates the local labels and sends a buffered RPC. Each client that
 * receives it stores the name in Parameter.playerName under the sender's actor number and
 * refreshes that player's object.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Photon.Pun;

public class SystemPlayerNameInputFieldManager : MonoBehaviourPunCallbacks
{
    public Sprite pen;
    public Sprite check;
    public GameObject namePanel;
    public TMP_Text nameLabel;
    public TMP_InputField inputField;
    public Image image;

    private bool isEditing = false;
    private int playerID;

    public override void OnJoinedRoom()
    {
        // The actor number is also the index into Parameter.playerName.
        playerID = PhotonNetwork.LocalPlayer.ActorNumber;
        DisplayPlayerName(Parameter.playerName[playerID]);
    }

    private void DisplayPlayerName(string newName)
    {
        nameLabel.text = newName;
        inputField.text = newName;
    }

    public void OnClick()
    {
        if (!isEditing)
        {
            ShowInputField();
            image.sprite = check;
            image.color = new Color32(27, 183, 120, 255);
            isEditing = true;
        }
        else
        {
            SaveInputField();
            HideInputField();
            image.sprite = pen;
            image.color = new Color32(150, 150, 150, 255);
            isEditing = false;
        }
    }

    private void ShowInputField()
    {
        namePanel.SetActive(false);
    }

    private void HideInputField()
    {
        namePanel.SetActive(true);
    }

    private void SaveInputField()
    {
        string newName = inputField.text;
        DisplayPlayerName(newName);

        // 全クライアントにプレイヤー名を共有
        photonView.RPC("UpdatePlayerName", RpcTarget.AllBuffered, playerID, newName);
    }

    [PunRPC]
    private void UpdatePlayerName(int playerID, string playerName)
    {
        if (playerID < 0 || playerID >= Parameter.playerName.Length)
        {
            return;
        }

        // プレイヤー情報を更新
        Parameter.playerName[playerID] = playerName;

        // 特定のプレイヤーのスクリプトのUpdatePlayerName()を呼ぶ
        GameObject targetPlayer = GameObject.Find($"P_{playerID.ToString()}");
        if(targetPlayer)
        {
            targetPlayer.GetComponent<PlayerNodeNameManager>().UpdatePlayerName();
        }
    }
}
