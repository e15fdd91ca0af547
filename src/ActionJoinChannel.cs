/*
 * Toggles the local player's membership in this node's dialog channel, both on a double click and
 * automatically at creation for the node's creator and addressee. Run chooses between joining with
 * engagementInit and leaving with 0. It broadcasts JoinLeave, so every client writes the same
 * value into the shared engagement table and recomputes interestChannel and targetChannel. The
 * acting player's own client also moves the node, and a leave triggers ActionDeleteDialogNode's
 * empty-channel check. Sibling components on the same object are fetched in Start.
 */
using Photon.Pun;
using UnityEngine;

// PUNのコールバックを使用するので，Interfaceを継承する
public class ActionJoinChannel : MonoBehaviourPun, IPunInstantiateMagicCallback
{
    private DialogNodePositionManager dialogNodePositionManager;
    private ActionActivateMicrophone actionActivateMicrophone;
    private ActionDeleteDialogNode actionDeleteDialogNode;
    private DialogNodeColorManager dialogNodeColorManager;

    // 保存時の追跡用に，自身のIDや属性情報を持つ（動的に生成されたオブジェクトにのみもたせる）
    private int localPlayerID;
    private int dialogID;
    private int creatorID;
    private int addresseeID;
    private bool isSecretChannel;
    // 対話ノードのドローを判定するラインの位置座標を記録する
    private GameObject lineRight;

    // 対話ノードの生成時にも利用するため, 情報を受け取る必要がある
    public void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        if (photonView.InstantiationData != null && photonView.InstantiationData.Length > 0)
        {
            dialogID = (int)photonView.InstantiationData[0];
            creatorID = (int)photonView.InstantiationData[1];
            addresseeID = (int)photonView.InstantiationData[2];
            isSecretChannel = (bool)photonView.InstantiationData[3];
        }
    }

    // プレイヤーの情報を取得
    void Start()
    {
        localPlayerID = PhotonNetwork.LocalPlayer.ActorNumber;
        lineRight = GameObject.Find("LineRight");
        dialogNodePositionManager = GetComponent<DialogNodePositionManager>();
        actionActivateMicrophone = GetComponent<ActionActivateMicrophone>();
        actionDeleteDialogNode = GetComponent<ActionDeleteDialogNode>();
        dialogNodeColorManager = GetComponent<DialogNodeColorManager>();
        // InitialJoin runs after the component lookups because Run and JoinLeave use them; the
        // creator and the addressee each join on their own client, which then broadcasts the join.
        InitialJoin();
    }

    private void InitialJoin()
    {
        if (creatorID == localPlayerID || addresseeID == localPlayerID)
        {
            Run();
        }
    }

    private float CalcEngagement(float dialogNodePosX)
    {
        if (!lineRight)
        {
            Start();
        }

        // Same mapping as in ActionAdjustEngagement: x = 0 gives engagementMaxm and an absolute x
        // equal to LineRight's x gives engagementMinm, without clamping.
        float maxX = lineRight.transform.localPosition.x;
        float minX = 0f;

        // 比例式： (engagementMaxm - engagementMinm)/(minX - maxX) * X + engagementMaxm
        float engagement = (Parameter.engagementMaxm - Parameter.engagementMinm) / (minX - maxX)
            * Mathf.Abs(dialogNodePosX) + Parameter.engagementMaxm;

        return engagement;
    }

    // 指定したプレイヤーが参加しているチャンネルの数
    private int GetJoinedChannelCount(int playerID)
    {
        int joinedChannelCount = 0;

        for (int i = 0; i < Parameter.engagement.GetLength(1); i++)
        {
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
            // A player is counted as in the channel whenever their engagement there is above 0.
            if (Parameter.engagement[i, dialogID] > 0)
            {
                joinedPlayerCount++;
            }
        }
        return joinedPlayerCount;
    }

    public void Run()
    {
        int joinedChannelCount = GetJoinedChannelCount(localPlayerID);
        int joinedPlayerCount = GetJoinedPlayerCount(dialogID);
        float engagement = Parameter.engagement[localPlayerID, dialogID];

        // The limits only block joining: a player already in this channel (engagement not 0) can
        // always leave; e.g. with a limit of 3 channels and 3 joined, a new join is refused.
        if (joinedChannelCount >= Parameter.joinableChannelLimit || joinedPlayerCount >= Parameter.joinablePlayerLimitPerChannel)
        {
            if (engagement == 0)
            {
                return;
            }
        }

        if (engagement == 0)
        {
            photonView.RPC(nameof(JoinLeave), RpcTarget.All, localPlayerID, dialogID, Parameter.engagementInit);
        }
        else
        {
            // Speaking is switched off before leaving, while engagement is still nonzero, because
            // ActionActivateMicrophone.Run does nothing once engagement is 0; on the recording
            // channel it sends recordingChannel 0.
            if (Parameter.recordingChannel[localPlayerID] == dialogID)
            {
                actionActivateMicrophone.Run();
            }
            photonView.RPC(nameof(JoinLeave), RpcTarget.All, localPlayerID, dialogID, 0f);
        }
    }

    [PunRPC]
    private void JoinLeave(int playerID, int dialogID, float engagement)
    {
        if (!IsInRange(playerID, dialogID))
        {
            return;
        }

        Parameter.engagement[playerID, dialogID] = engagement;

        // Only the client of the player who joined or left moves the node, so each viewer sees the
        // node placed by their own membership.
        if (playerID == localPlayerID)
        {
            dialogNodePositionManager.UpdateNodePosition((engagement != 0));
        }

        // 興味が1番の場合はチャンネル1（==0）に変化する
        Parameter.interestChannel[playerID] = GetMostInterestingChannel(playerID);

        // targetChannel（対話相手が聞いているチャンネル）の変更
        if (Parameter.recordingChannel[playerID] == 0)
        {
            // The listening target follows interest only while the player is not speaking; a
            // speaker keeps hearing their speaking channel.
            Parameter.targetChannel[playerID] = Parameter.interestChannel[playerID];
        }

        // Every client runs this check after a leave, so the node can be removed once the last
        // player's engagement has dropped to 0.
        if (engagement == 0)
        {
            actionDeleteDialogNode.CheckChannelEmpty();
        }
    }

    // プレイヤー番号とチャンネル番号が engagement の範囲内か確認する
    private bool IsInRange(int playerID, int channelID)
    {
        return playerID >= 0 && playerID < Parameter.engagement.GetLength(0)
            && channelID >= 0 && channelID < Parameter.engagement.GetLength(1);
    }

    // 最も興味のあるチャンネルを返す関数
    private int GetMostInterestingChannel(int playerID)
    {
        int mostInterestID = 0; // １番のチャンネルはデフォで参加
        float mostInterestIDEngagement = 0;

        // Strictly-greater scan from channel 0: ties keep the lower channel, and an all-zero row
        // gives channel 0.
        for (int i = 0; i < Parameter.engagement.GetLength(1); i++)
        {
            float currentEngagement = Parameter.engagement[playerID, i];
            if (currentEngagement > mostInterestIDEngagement)
            {
                mostInterestIDEngagement = currentEngagement;
                mostInterestID = i;
            }
        }

        return mostInterestID;
    }
}
