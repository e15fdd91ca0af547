/*
 * Shows a spinning ring on the dialog node the local player is currently speaking into. Every
 * frame, it compares the local player's recordingChannel with this node's dialog ID.
 */
using Photon.Pun;
using UnityEngine;

// PUNのコールバックを使用するので，Interfaceを継承する
public class DialogNodeAudioManager : MonoBehaviourPun, IPunInstantiateMagicCallback
{
    public GameObject ring;

    private Vector3 rotationSpeed = new Vector3(0f, 0f, -90f);
    private int playerID;
    private int dialogID;

    public void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        if (photonView.InstantiationData != null && photonView.InstantiationData.Length > 0)
        {
            dialogID = (int)photonView.InstantiationData[0];
        }
    }

    void Start()
    {
        playerID = PhotonNetwork.LocalPlayer.ActorNumber;
        // The ring starts hidden, and Update turns it on only for the matching channel.
        ring.SetActive(false);
    }

    private void Update()
    {
        // 対話ノードの参加状態を参照して，ring.SetActive()を切り替える
        if (Parameter.recordingChannel[playerID] == dialogID)
        {
            ring.SetActive(true);
            // Scaling by deltaTime turns the ring by -90 degrees per second about z, whatever the
            // frame rate.
            ring.transform.Rotate(rotationSpeed * Time.deltaTime);
        }
        else
        {
            ring.SetActive(false);
        }
    }
}
