/*
 * Turns a dragged dialog node's horizontal position into the local player's engagement in that
 * channel. While dragging, Run maps the node's local x to an engagement value and broadcasts
 * Adjust. On every client, Adjust clamps the value into the configured range and recomputes the
 * player's most interesting channel. If the player is not speaking anywhere, it also points
 * targetChannel at that channel. Dragging only has an effect on channels the player has already
 * joined.
 */
using Photon.Pun;
using UnityEngine;

// PUNのコールバックを使用するので，Interfaceを継承する
public class ActionAdjustEngagement : MonoBehaviourPun, IPunInstantiateMagicCallback
{
    // 目標のドラッグ位置を記録する
    private GameObject lineRight;
    private DialogNodePositionManager dialogNodePositionManager;

    // 保存時の追跡用に，自身のIDや属性情報を持つ
    private int playerID;
    private int dialogID;
    private bool isSecretChannel;

    // 対話ノードの生成時にも利用するため, 情報を受け取る必要がある
    public void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        if (photonView.InstantiationData != null && photonView.InstantiationData.Length > 0)
        {
            dialogID = (int)photonView.InstantiationData[0];
            isSecretChannel = (bool)photonView.InstantiationData[3];
        }
    }

    // プレイヤーの情報を取得
    private void Start()
    {
        playerID = PhotonNetwork.LocalPlayer.ActorNumber;
        lineRight = GameObject.Find("LineRight");
        dialogNodePositionManager = GetComponent<DialogNodePositionManager>();
    }

    public void Run()
    {
        // ドラッグ対象が参加していない対話の場合は処理を実行しない
        if (Parameter.engagement[playerID, dialogID] == 0)
        {
            return;
        }

        // 数値処理
        // 対話ノードの x 座標から熱意度を計算
        float engagement = CalcEngagement(transform.localPosition.x);

        // The value is computed on the dragging client and sent as a number, so every client
        // stores the same engagement whatever its own layout.
        photonView.RPC(nameof(Adjust), RpcTarget.All, playerID, dialogID, engagement);
    }

    private float CalcEngagement(float dialogNodePosX)
    {
        // Linear map from x = 0 (engagementMaxm) down to LineRight's x (engagementMinm), using the
        // absolute x so distance from 0 counts on either side; e.g. with a range of 0 to 1 and
        // LineRight at 200, x = -50 gives (1 - 0) / (0 - 200) * 50 + 1 = 0.75.
        float maxX = lineRight.transform.localPosition.x;
        float minX = 0f;

        // 比例式： (engagementMaxm - engagementMinm)/(minX - maxX) * X + engagementMaxm
        float engagement = (Parameter.engagementMaxm - Parameter.engagementMinm) / (minX - maxX)
            * Mathf.Abs(dialogNodePosX) + Parameter.engagementMaxm;

        return engagement;
    }

    [PunRPC]
    private void Adjust(int playerID, int dialogID, float engagement)
    {
        if (!IsInRange(playerID, dialogID))
        {
            return;
        }

        // Positions beyond LineRight give values below the minimum and positions on the other side
        // give values above the maximum, so the clamp keeps the stored engagement inside the
        // configured range.
        Parameter.engagement[playerID, dialogID] = Mathf.Clamp(engagement,
            Parameter.engagementMinm, Parameter.engagementMaxm);

        Parameter.interestChannel[playerID] = GetMostInterestingChannel(playerID);
        // targetChannel の変更
        if (Parameter.recordingChannel[playerID] == 0)
        {
            // Only when the player is not speaking (recordingChannel 0) does the listening target
            // follow interest; while speaking, the target stays on the speaking channel.
            Parameter.targetChannel[playerID] = Parameter.interestChannel[playerID];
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

        // Same strictly-greater scan from channel 0: ties keep the lower channel, and an all-zero
        // row yields channel 0.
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
