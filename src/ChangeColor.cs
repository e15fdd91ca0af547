/*
 * Gives each networked object one random color, chosen by its owner and applied on all clients.
 */
using Photon.Pun;
using UnityEngine;

/// <summary>オブジェクトの色をランダムに変更するコンポーネント用クラス</summary>
[RequireComponent(typeof(Renderer))]
[RequireComponent(typeof(PhotonView))]
public class ChangeColor : MonoBehaviour
{
    private PhotonView photonView;

    /// <summary>Photonで複製されたオブジェクトにのみ付け、生成時に1回だけ色を変更</summary>
    private void Start()
    {
        photonView = GetComponent<PhotonView>();

        if (photonView.IsMine)
        {
            Color rand = Random.ColorHSV();

            // AllBuffered replays the call for clients that join later; the color travels as a
            // Vector3 of r, g and b, and the Color rebuilt on receipt has alpha 1.
            photonView.RPC(nameof(ChangeColour), RpcTarget.AllBuffered,
            new Vector3(rand.r, rand.g, rand.b));
        }
    }

    [PunRPC]

    private void ChangeColour(Vector3 randomColor)
    {
        GetComponent<Renderer>().material.SetColor("_Color",
        new Color(randomColor.x, randomColor.y, randomColor.z));
    }
}
