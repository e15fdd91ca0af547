/*
 * Hides dialog nodes on clients that should not see them and removes channels that have emptied.
 * Start hides a secret channel on every client except those of its creator and addressee, unless
 * CSV logging is on. CheckChannelEmpty is called after a player leaves and sums the channel's
 * engagement over all players. At zero, it sends a buffered Delete RPC. Deletion only moves the
 * node to LineLeft and deactivates it, so the object remains and keeps its ID.
 */
using Photon.Pun;
using UnityEngine;
// PUNのコールバックを使用するので，Interfaceを継承する
public class ActionDeleteDialogNode : MonoBehaviourPun, IPunInstantiateMagicCallback
{
    // PUNコールバックの利用あり
    // 保存時の追跡用に，自身のIDや属性情報を持つ
    private int playerID;
    private int dialogID;
    private int creatorID;
    private int addresseeID;
    private bool isSecretChannel;
    private GameObject lineLeft;

    // PUNコールバック
    // 生成時にオブジェクトに渡された情報を格納
    public void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        // 対話ノードの生成時
        // dialogId, creatorID, addresseeIDなどの情報を対話ノードに渡して初期化する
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
        playerID = PhotonNetwork.LocalPlayer.ActorNumber;

        lineLeft = GameObject.Find("LineLeft");

        // Hiding here is local only: no RPC is sent, so each client decides for itself from its
        // own actor number.
        if (isSecretChannel && creatorID != playerID && addresseeID != playerID && !Parameter.isCsvLogging)
        {
            DeleteDialogNode();
            return;
        }
    }

    // チャンネルに全プレイヤーがいないことを確認する
    public void CheckChannelEmpty()
    {
        float dialogNodeEngagement = 0;
        for (int i = 0; i < Parameter.engagement.GetLength(0); i++)
        {
            dialogNodeEngagement += Parameter.engagement[i, dialogID];
        }

        // すべてのプレイヤーのエンゲージメントが0であることを確認したら，ノードを削除する
        if (dialogNodeEngagement == 0)
        {
            // AllBuffered keeps the call in the room, so clients that join later hide the node
            // too.
            photonView.RPC(nameof(Delete), RpcTarget.AllBuffered, dialogID);
        }
    }

    [PunRPC]
    private void Delete(int dialogID)
    {
        // 開始時に生成したDialogNodeは削除しない（mainChとは異なる）
        // 最初に作った対話場はmainChなので，連番になっているはずの番号で判定を行う
        if (dialogID <= Parameter.dialogNodeUndeletableLimit && !isSecretChannel)
        {
            // Nodes with IDs up to dialogNodeUndeletableLimit stay unless they are secret; e.g.
            // with a limit of 3, node 3 survives being emptied, but a secret node 3 is hidden.
            return;
        }
        DeleteDialogNode();
    }

    // 対話場ノードの削除関数
    public void DeleteDialogNode()
    {
        // Delete can arrive before Start has looked up LineLeft, so the line is fetched here when
        // it is still unset.
        if (lineLeft == null)
        {
            lineLeft = GameObject.Find("LineLeft");
        }

        // 設定ファイルから消さないように，見えなくするだけの処理
        gameObject.transform.localPosition = lineLeft.transform.localPosition;
        gameObject.SetActive(false);
    }
}
