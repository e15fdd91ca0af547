/*
 * Shows two indicator objects that follow this player's Photon Voice state: pointerDown mirrors
 * IsSpeaking and pointerUp mirrors IsRecording. Both start hidden in Awake and are updated every
 * frame.
 */
using Photon.Voice.PUN;
using UnityEngine;

/// <summary>ダイアログシーンでオブジェクトにアタッチされているスピーカー、マイク、を
/// 操作するクラス</summary>
[RequireComponent(typeof(PhotonVoiceView))]
public class PointersController : MonoBehaviour
{
    // インスペクターから指定
    [SerializeField] private GameObject pointerDown;
    [SerializeField] private GameObject pointerUp;

    private PhotonVoiceView photonVoiceView;

    /// <summary>Start() より前に呼び出される初期化メソッド</summary>
    private void Awake()
    {
        photonVoiceView = GetComponent<PhotonVoiceView>(); // PhotonVoiceViewを取得
        SetActiveSafe(pointerUp, false); // 参照されているオブジェクトを非表示に
        SetActiveSafe(pointerDown, false);
    }

    /// <summary>1フレーム毎に発話相を判定する</summary>
    private void Update()
    {
        SetActiveSafe(pointerDown, photonVoiceView.IsSpeaking);
        SetActiveSafe(pointerUp, photonVoiceView.IsRecording);
    }

    /// <summary>正しくオブジェクトが参照されているか否かを確認後に，active状態を1つ前と比較し
    /// 切り替える．(冗長的な処理)</summary>
    /// <param name="go">オブジェクトの指定</param>
    /// <param name="active">active状態</param>
    private void SetActiveSafe(GameObject go, bool active)
    {
        // References left unset in the inspector are skipped, and SetActive is called only when
        // the state actually changes.
        if (go != null && go.activeSelf != active)
        {
            go.SetActive(active);
        }
    }
}
