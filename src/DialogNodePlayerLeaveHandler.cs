/*
 * When a player leaves the room, zeroes that player's engagement in this node's channel, then has
 * the node's ActionDeleteDialogNode run its emptiness check, so the check runs after the row is
 * cleared.
 */
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

public class DialogNodePlayerLeaveHandler : MonoBehaviourPunCallbacks, IPunInstantiateMagicCallback
{
    private int dialogID;
    private ActionDeleteDialogNode actionDeleteDialogNode;

    public void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        if (photonView.InstantiationData != null && photonView.InstantiationData.Length > 0)
        {
            dialogID = (int)photonView.InstantiationData[0];
        }
    }

    void Start()
    {
        actionDeleteDialogNode = GetComponent<ActionDeleteDialogNode>();
    }

    public override void OnPlayerLeftRoom(Player leftPlayer)
    {
        // The actor number is used directly as the engagement row, so it must be below the table's
        // row count of 21.
        int leftPlayerID = leftPlayer.ActorNumber;

        //エンゲージメントを0:因果ノードから退室とみなす
        Parameter.engagement[leftPlayerID, dialogID] = 0;

        //他に誰も因果会話チャネル参加者がいないなら状態ノードを削除
        actionDeleteDialogNode.CheckChannelEmpty();
    }
}
