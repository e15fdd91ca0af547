/*
 * Renames the GameObject after its PhotonView owner's actor number, e.g. "ActorNumber 2".
 */
using Photon.Pun;
using UnityEngine;

/// <summary>オブジェクトのアクターナンバー別名を付けるコンポーネント用クラス</summary>
[RequireComponent(typeof(PhotonView))]
public class ChangeName : MonoBehaviour
{
    private void Start()
    {
        var photonView = GetComponent<PhotonView>();
        name = $"ActorNumber {photonView.OwnerActorNr}";
    }
}
