/*
 * Creates a new dialog node when a player node is clicked, with the clicked node's owner as
 * addressee. Run refuses if the local player already sits in joinableChannelLimit channels, or if
 * the active nodes under the two middle lines have reached dialogNodeDisplayLimit. Creation
 * happens only on the master client. It instantiates a room-owned "DialogNode" whose instantiation
 * data carries the dialog ID, creator, addressee and secret flag, which the node's components read
 * back by index.
 */
using Photon.Pun;
using UnityEngine;

public class ActionGenerateDailogNode : MonoBehaviourPun
{
    private GameObject LineMT;
    private GameObject LineMB;

    private void Start()
    {
        LineMT = GameObject.Find("LineMiddleTop");
        LineMB = GameObject.Find("LineMiddleBottom");
    }
    // 生成されているDialogNodeの中で表示されている対話ノードの数
    private bool IsUnderDisplayLimit()
    {
        int displayDialogNodeCount = 0;

        // Only active children count toward the display limit, so nodes hidden by deletion free up
        // room; e.g. with a limit of 6 and 6 visible nodes, creation is refused.
        foreach (Transform dialogNode in LineMT.transform)
        {
            if (dialogNode.gameObject.activeSelf)
            {
                displayDialogNodeCount++;
            }
        }

        foreach (Transform dialogNode in LineMB.transform)
        {
            if (dialogNode.gameObject.activeSelf)
            {
                displayDialogNodeCount++;
            }
        }

        if (displayDialogNodeCount < Parameter.dialogNodeDisplayLimit)
        {
            return true;
        }

        return false;
    }

    // 指定したプレイヤーが参加しているチャンネルの数
    private int GetJoinedChannelCount(int playerID)
    {
        int joinedChannelCount = 0;

        for (int i = 0; i < Parameter.engagement.GetLength(1); i++)
        {
            // A channel counts as joined whenever the player's engagement there is above 0.
            if (Parameter.engagement[playerID, i] > 0)
            {
                joinedChannelCount++;
            }
        }
        return joinedChannelCount;
    }

    // 指定した対話場（チャンネル）に参加しているプレイヤーの数
    private int GetJoinedPlayerCount(int dialogID)
    {
        int joinedPlayerCount = 0;

        for (int i = 0; i < Parameter.engagement.GetLength(0); i++)
        {
            if (Parameter.engagement[i, dialogID] > 0)
            {
                joinedPlayerCount++;
            }
        }
        return joinedPlayerCount;
    }
    public void Run(bool isSecretChannel)
    {
        int localPlayerID = PhotonNetwork.LocalPlayer.ActorNumber;
        // The addressee is the owner of this object's PhotonView, not the local player.
        int addresseeID = this.photonView.Owner.ActorNumber; // クリックされたプレイヤーノードの持ち主

        if (GetJoinedChannelCount(localPlayerID) >= Parameter.joinableChannelLimit)
        {
            Debug.Log("多重参与制限により新しい対話場を生成できません");
            return;
        }

        if (IsUnderDisplayLimit())
        {
            // MasterClientが処理する。競合処理を防ぐため
            if (PhotonNetwork.IsMasterClient)
            {
                // Every creation request goes through the master client, so the next ID is chosen
                // in a single place rather than by each client.
                GenerateDialogNode(localPlayerID, addresseeID, isSecretChannel);
            }
            else
            {
                photonView.RPC(nameof(RequestGenerateDialogNode), PhotonNetwork.MasterClient, localPlayerID,
                    addresseeID, isSecretChannel);
            }
        }
    }

    [PunRPC]
    private void RequestGenerateDialogNode(int creatorID, int addresseeID, bool isSecretChannel)
    {
        GenerateDialogNode(creatorID, addresseeID, isSecretChannel);
    }

    // DialogNodeの生成メソッド
    private void GenerateDialogNode(int creatorID, int addresseeID, bool isSecretChannel)
    {
        // IDs continue from the count of all children under both lines, hidden ones included; e.g.
        // 4 visible and 1 hidden node give the new node ID 6.
        int newDialogID = CountDialogNode() + 1;
        // InstantiateRoomObject makes the room rather than the creator the owner, and this array
        // order is what OnPhotonInstantiate reads as indices 0 to 3.
        PhotonNetwork.InstantiateRoomObject("DialogNode", Vector3.zero
        , Quaternion.identity, 0,
        new object[] { newDialogID, creatorID, addresseeID, isSecretChannel });
    }

    private int CountDialogNode()
    {
        int dialogNodeCount = 0;

        foreach (Transform dialogNode in LineMT.transform)
        {
            dialogNodeCount++;
        }

        foreach (Transform dialogNode in LineMB.transform)
        {
            dialogNodeCount++;
        }

        return dialogNodeCount;
    }
}
