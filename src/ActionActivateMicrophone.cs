/*
 * Toggles which dialog channel the local player records (speaks) into. Run first checks that the
 * player has joined this node's channel. It then broadcasts ActivateDeactivate to every client, so
 * each updates the shared Parameter arrays recordingChannel and targetChannel the same way. A
 * recordingChannel of 0 means no speaking channel; when speaking stops, the listening target falls
 * back to the joined channel with the highest engagement.
 */
using Photon.Pun;
using UnityEngine;

// PUNのコールバックを使用するので，Interfaceを継承する
public class ActionActivateMicrophone : MonoBehaviourPun, IPunInstantiateMagicCallback
{
    // 保存時の追跡用に，自身のIDや属性情報を持つ
    private int playerID;
    private int dialogID;

    // 対話ノードの生成時にも利用するため, 情報を受け取る必要がある
    public void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        // dialogID comes from the first instantiation-data element and stays 0 when no data was
        // passed.
        if (photonView.InstantiationData != null && photonView.InstantiationData.Length > 0)
        {
            dialogID = (int)photonView.InstantiationData[0];
        }
    }

    // プレイヤーの情報を取得
    private void Start()
    {
        playerID = PhotonNetwork.LocalPlayer.ActorNumber;
    }

    public void Run()
    {
        // A player whose engagement in this channel is 0 has not joined it and so cannot speak
        // into it.
        if (Parameter.engagement[playerID, dialogID] == 0)
        {
            return;
        }

        // マイクをすでにチャンネルに設定されている場合はチャンネル切り替え，そうでない場合は
        // チャンネルの設定を行う
        if (Parameter.recordingChannel[playerID] == dialogID)
        {
            // Pressing again on the channel already being recorded sends 0, which turns speaking
            // off; on any other channel it switches recording to this one.
            photonView.RPC(nameof(ActivateDeactivate), RpcTarget.All, playerID, 0);
        }
        else
        {
            photonView.RPC(nameof(ActivateDeactivate), RpcTarget.All, playerID, dialogID);
        }
    }

    [PunRPC]
    private void ActivateDeactivate(int playerID, int newSpeakingChannelID)
    {
        // The IDs arrive from another client, so they are checked against the engagement table's
        // size before anything is written.
        if (!IsInRange(playerID, newSpeakingChannelID))
        {
            return;
        }

        // チャンネルの番号を記録
        Parameter.recordingChannel[playerID] = newSpeakingChannelID;

        if (Parameter.recordingChannel[playerID] != 0)
        {
            // targetChannelも一緒に変更する. 対話相手が聞き取れるように
            Parameter.targetChannel[playerID] = newSpeakingChannelID;
        }
        else // 発話権限を失ったら
        {
            // targetChannel（対話相手が聞いているチャンネル）を最も興味のあるチャンネルに変更する
            Parameter.targetChannel[playerID] = GetMostInterestingChannel(playerID);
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

        // The scan starts at channel 0 with a threshold of 0 and only replaces on strictly greater
        // engagement, so ties keep the lower index and a player with no engagement anywhere gets
        // 0; e.g. a row of [0, 0.5, 0.8, 0.8] returns 2.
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
