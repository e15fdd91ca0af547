/*
 * Connects to Photon at startup and joins any open room. If no room can be joined, it creates a
 * new one for up to 20 players. Once in a room it spawns this client's networked PlayerNode from
 * the resource of that name. Whenever the local client is, or becomes, the master client, it shows
 * the clown object and sets Parameter.isMasterClient.
 */
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;

public class PlayerNodeGenerator : MonoBehaviourPunCallbacks
{
    public GameObject clown;

    void Start()
    {
        PhotonNetwork.ConnectUsingSettings();
    }

    // サーバへの接続が成功した時に呼ばれるコールバック
    public override void OnConnectedToMaster()
    {
        // マッチング処理を実行
        PhotonNetwork.JoinRandomRoom();
    }

    // ロビーに参加した時に呼ばれるコールバック
    public override void OnJoinedLobby()
    {
        // マッチング処理を実行
        PhotonNetwork.JoinRandomRoom();
    }

    // マッチングが失敗した場合に呼ばれる
    public override void OnJoinRandomFailed(short returnCode, string message)
    {
        RoomOptions ro = new RoomOptions();
        ro.MaxPlayers = 20;           // 最大で20人が入れるように
        // A null room name lets the server generate a unique name. The creating client then
        // receives OnJoinedRoom like any joiner.
        PhotonNetwork.CreateRoom(null, ro);    // ルーム名をnullに指定し、新規にルームを立てることで、入室可能なルームを見つける
    }

    // ゲームサーバーへの接続が成功した時に呼ばれる
    public override void OnJoinedRoom()
    {
        // ロビー兼ゲーム部屋にPlayerNodeを生成
        PhotonNetwork.Instantiate("PlayerNode", Vector3.zero, Quaternion.identity);

        // リーダーだったらTrueにしておく
        if (PhotonNetwork.IsMasterClient)
        {
            SetClown();
        }
    }

    // OnMasterClientSwitched関数
    public override void OnMasterClientSwitched(Player newMasterClient)
    {
        if (newMasterClient.IsLocal)
        {
            // Only the client that has just become master runs this. The flag and the clown are
            // turned on here and are not turned off anywhere in this class.
            SetClown();
        }
    }

    private void SetClown()
    {
        clown.SetActive(true);
        // Sets the shared static flag that other code can read to check whether this client leads
        // the room.
        Parameter.isMasterClient = true;
    }
}
