/*
 * Places and moves a player node along a UI line. At Start the node is reparented under LineBottom
 * if it is the local player's node, or under LineTop otherwise, and given a starting x from its
 * actor number between the LineLeft and LineRight markers. Each frame it follows along x the
 * dialog node named D_ plus the player's Parameter.targetChannel entry, then clamps x between the
 * markers and pins y and z to the parent line. Mouse press, drag and release give a long-press
 * hold with scaling and sounds, free dragging along the line, and on release a smooth slide to a
 * spot beside the target.
 */
using UnityEngine;
using Photon.Pun;
using System.Collections;

public class PlayerNodePositionManager : MonoBehaviourPun
{
    private int playerID;
    private GameObject lineParent;
    private GameObject lineLeft;
    private GameObject lineRight;

    // ドラッグ操作
    private Vector3 screenPoint;
    private Vector3 offset;
    private RectTransform rectTransform;
    private Canvas canvas;

    // 効果音（デバッグ用に仮置きにしてある）
    public GameObject audioSourceObject;
    /// <summary>
    /// Extra world-space gap added to each node's scaled width when spacing nodes around a shared
    /// target in MoveToAroundTargetX.
    /// </summary>
    private float buffer = 1f;
    /// <summary>
    /// width and scale are captured once at Start. Their product approximates the node's world
    /// width for spacing.
    /// </summary>
    private float width;
    private float scale;

    // 仮置き
    private int targetID;
    // GameObject型のtargetIdentifierでchildのIDを指定することも視野に入れている
    private GameObject targetNode;
    private Vector3 targetPosition;
    // 仮置き
    private bool isTargetMoving;

    // 仮置き
    private Vector3 pos;

    private bool isDragging = false;
    private bool isHolding = false;
    private Vector3 originalScale;

    // 長押ししたときの音
    public AudioSource audioSource;
    public AudioClip seHold;
    public AudioClip seDrag;
    public AudioClip seRelease;
    /// <summary>
    /// The field initializer reads Parameter once, when the component is created, so later changes
    /// to Parameter.animationMoveDuration are not picked up.
    /// </summary>
    private float moveDuration = Parameter.animationMoveDuration;

    /// <summary>
    /// Accumulates time between drag sounds so that they play at most once per
    /// Parameter.seInterval.
    /// </summary>
    float seTimer = 0f;
    /// <summary>
    /// The last dragged position that moved by more than the threshold. It is used both to detect
    /// the start of a drag and to trigger drag sounds.
    /// </summary>
    private Vector3 lastPosition;

    void Start()
    {
        // LineTopかLineBottomを決めて引っ越させる
        playerID = photonView.Owner.ActorNumber;
        lineParent = GetLineParent(playerID, PhotonNetwork.LocalPlayer.ActorNumber);
        lineLeft = GameObject.Find("LineLeft");
        lineRight = GameObject.Find("LineRight");

        // Passing false keeps local values rather than world placement. The next line then sets
        // the world position explicitly.
        transform.SetParent(lineParent.transform, false);
        // This must come after SetParent, because SpawnNodeInitPosition reads transform.parent.
        transform.position = SpawnNodeInitPosition(playerID, PhotonNetwork.LocalPlayer.ActorNumber);

        rectTransform = GetComponent<RectTransform>();
        canvas = GetComponentInParent<Canvas>();
        originalScale = transform.localScale;

        audioSource = audioSourceObject.GetComponent<AudioSource>();

        width = GetComponent<RectTransform>().rect.width;
        scale = transform.lossyScale.x;

        Debug.Log(gameObject.name + " joins!!!!!");
    }

    // indicatorはlineParentに
    private GameObject GetLineParent(int playerID, int localPlayerID)
    {
        GameObject result = default;
        if(playerID == localPlayerID)
        {
            result = GameObject.Find("LineBottom");
        }
        else
        {
            result = GameObject.Find("LineTop");
        }
        return result;
    }

    // 自身のスポーン位置を決定する
    private Vector3 SpawnNodeInitPosition(int playerID, int localPlayerID)
    {
        Vector3 vector;
        if(playerID == localPlayerID)
        {
            // The local player's node starts at its parent's position, which is the LineBottom
            // object.
            vector = transform.parent.position;
        }
        else
        {
            float leftX = lineLeft.transform.position.x;
            float rightX = lineRight.transform.position.x;
            int row = 10;
            int roomX = playerID % row;
            // int 除算は、小数点以下を切り捨てる。
            int roomY = playerID / row;
            float spacing = (rightX-leftX)/(row+1);
            // Example with markers at x -5 and 6: spacing is 11 / 11 = 1. Actor 13 has roomX 3 and
            // roomY 1, so posX = -5 + 1*4 + 1 = 0. Every ten actor numbers, the slot shifts one
            // unit to the right.
            float posX = leftX + spacing * (roomX + 1) + roomY * 1f;
            vector = new Vector3(posX, transform.parent.position.y, transform.parent.position.z);
        }
        Debug.Log(playerID.ToString() + vector.ToString());
        return vector;
    }

    void Update()
    {
        // ターゲットを更新する
        if(targetID != Parameter.targetChannel[playerID])
        {
            // targetID starts at 0, so while the channel stays 0 no lookup happens and targetNode
            // stays null.
            targetID = Parameter.targetChannel[playerID];
            // GameObject.Find returns null when no active object has that name, which turns
            // following off until the channel changes again.
            targetNode = GameObject.Find("D_" + targetID);
        }

        // ターゲットに移動する
        if(targetNode)
        {
            // ノードは左右しか動かないので、これでC#的に更新を検知できる
            if(targetNode.transform.position.x != targetPosition.x)
            {
                // targetPosition holds the target's x from the previous frame, so a difference
                // means the target moved this frame. The node then copies the target's x.
                isTargetMoving = true;
                transform.position = new Vector3(targetNode.transform.position.x, transform.position.y, transform.position.z);
            }
            // ターゲットの移動が終わったら、ノードpibot位置をちょっとずらす
            else
            {
                if(isTargetMoving)
                {
                    isTargetMoving = false;
                    // ローカルプレイヤーノードであればずらさない
                    if(!photonView.IsMine)
                    {
                        // Once the target stops, a node that is not the local player's is nudged
                        // right by actor number times 0.01 (actor 5 moves 0.05), so nodes sharing
                        // a target do not cover each other exactly.
                        transform.position += new Vector3(playerID * 0.01f, 0, 0);
                    }
                }
            }
            // ターゲットの座標を更新
            targetPosition.x = targetNode.transform.position.x;
        }

        // pUpperかpLowerの範囲内に制限する
        Vector3 clampPos = new Vector3(transform.position.x, transform.parent.position.y, transform.parent.position.z);
        // Clamping after following keeps the node between the markers, even if the target lies
        // outside them.
        clampPos.x = Mathf.Clamp(clampPos.x, lineLeft.transform.position.x, lineRight.transform.position.x);
        // Next, a local node pinned by Parameter.isLocalPlayerNodePinned is forced to world x 0 on
        // its line; every other node is clamped again.
        transform.position = clampPos;


        // ローカルプレイヤーのみ描画をこなす
        // ターゲット固定中にドラッグして遊べるのを防ぐ
        if(photonView.IsMine && Parameter.isLocalPlayerNodePinned)
        {
            // ターゲット固定の場合はy座標だけはpUpper座標から動かない
            transform.position = new Vector3(0, transform.parent.position.y, transform.parent.position.z);
        }
        else
        {
            // linePositionの座標に決める
            Vector3 resultPos = new Vector3(transform.position.x, transform.parent.position.y, transform.parent.position.z);
            resultPos.x = Mathf.Clamp(resultPos.x, lineLeft.transform.position.x, lineRight.transform.position.x);
            transform.position = resultPos;
        }
    }

    // ターゲットチャンネルにいるプレイヤー数を数える
    private int NumberOfTargets()
    {
        int count = 0;
        // The count covers every entry of the array, including this player's own, so it is at
        // least 1 whenever playerID is in range.
        for(int i = 0; i < Parameter.targetChannel.Length; i++)
        {
            if(Parameter.targetChannel[i] == Parameter.targetChannel[playerID])
            {
                count++;
            }
        }
        return count;
    }

    // ドラッグ系の処理

    // ここからドラッグ処理
    private void OnMouseDown()
    {
        screenPoint = Camera.main.WorldToScreenPoint(transform.position);
        // The offset keeps the grab point relative to the node, so the node does not jump to the
        // cursor when dragging begins.
        offset = transform.position - Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPoint.z));

        // 長押し処理: ホールド状態に入る
        if(isHolding)
        {
            // A press while a hold is still pending cancels that hold instead of scheduling a
            // second one.
            CancelInvoke("HoldNode");
            isHolding = false;
        }
        else
        {
            isHolding = true;
            isDragging = false;
            // The long-press timer is invoked by method name, so renaming HoldNode stops it from
            // firing without any compile error.
            Invoke("HoldNode", Parameter.longPressTime);
        }
    }

    private void OnMouseDrag()
    {
        // A pinned local node ignores dragging entirely.
        if(photonView.IsMine && Parameter.isLocalPlayerNodePinned)
        {
            return;
        }

        // スクリーン座標を取得し、russエリア内に座標を制限する
        Vector3 currentScreenPoint = new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPoint.z);
        Vector3 newPos = Camera.main.ScreenToWorldPoint(currentScreenPoint) + offset;
        
        // 動かし始めたらすぐにホールド状態に入る
        if(!isDragging && (Mathf.Abs(newPos.x - lastPosition.x)) > 0.001f)
        {
            // Moving more than 0.001 units before the timer fires starts the hold at once.
            // HoldNode sets isDragging, so this happens only once per press.
            CancelInvoke("HoldNode");
            HoldNode();
        }
        
        // newPosの座標を、pUpper内部に制限する
        newPos.x = Mathf.Clamp(newPos.x, lineLeft.transform.position.x, lineRight.transform.position.x);
        // Only x follows the mouse; y and z stay on the parent line.
        newPos.y = transform.parent.position.y;
        newPos.z = transform.parent.position.z;
        transform.position = newPos;


        // ドラッグ中のSE処理
        seTimer += Time.deltaTime;
        // マウスが移動したら、SEを鳴らす
        if((Mathf.Abs(newPos.x - lastPosition.x)) > 0.001f)
        {
            // ある一定時間間隔をおいて連続でならす
            if(seTimer > Parameter.seInterval)
            {
                audioSource.volume = Parameter.volumeSizeSE;
                // Sounds are panned by the node's local x, using CalcPan.
                audioSource.panStereo = CalcPan(transform.localPosition.x);
                audioSource.reverbZoneMix = Parameter.reverbSizeSE;
                audioSource.PlayOneShot(seDrag);
                seTimer = 0f;
            }

            // Updated only on real movement, so small jitter neither plays sounds nor shifts the
            // reference point.
            lastPosition = newPos;
        }
    }

    private void OnMouseUp()
    {
        // A click without a hold or a drag leaves isDragging false, so ReleaseNode returns early
        // and no release sound plays.
        CancelInvoke("HoldNode");
        isHolding = false;
        ReleaseNode();

        // Uppersideにドラッグしたら、ターゲットの周りに移動する
        if(targetNode)
        {
            // A pinned local node stays put and does not slide toward the target.
            if(photonView.IsMine && Parameter.isLocalPlayerNodePinned)
            {
                return;
            }
            else
            {
                MoveToAroundTargetX(transform.position.x, targetNode.transform.position.x);
            }
        }
    }

    // 指定した時間マウスを押しっぱなしにするとここに来る
    private void HoldNode()
    {
        isHolding = false;
        isDragging = true;
        // Enlarged by Parameter.scaleFactor while held; ReleaseNode restores originalScale.
        transform.localScale = originalScale * Parameter.scaleFactor;

        audioSource.volume = Parameter.volumeSizeSE;
        audioSource.panStereo = CalcPan(transform.localPosition.x);
        audioSource.reverbZoneMix = Parameter.reverbSizeSE;
        audioSource.PlayOneShot(seHold);
    }

    // マウスを話すと呼ばれる
    private void ReleaseNode()
    {
        if(!isDragging)
        {
            return;
        }
        isDragging = false;
        transform.localScale = originalScale;

        audioSource.volume = Parameter.volumeSizeSE;
        audioSource.panStereo = CalcPan(transform.localPosition.x);
        audioSource.reverbZoneMix = Parameter.reverbSizeSE;
        audioSource.PlayOneShot(seRelease);
    }
    
    /// <summary>
    /// Maps local x to a stereo pan of slope 2 / (right - left). With markers at local -400 and
    /// 400, the slope is 0.0025, so x 200 pans to 0.5 and x -400 pans to -1. This spans -1 to 1
    /// only when the markers sit symmetrically around the parent's origin.
    /// </summary>
    private float CalcPan(float posX)
    {
        // y=ax+b
        // a = 2/(rightX-leftX)
        // b=1-a * rightX
        float leftX = -1f; // 変更しない
        // localposicion[lineleft] * rightposition[lineleft] == 0になるように調整
        float a = (1f-leftX)/(lineRight.transform.localPosition.x - lineLeft.transform.localPosition.x);
        return a * posX;
    }

    // クリックしたターゲットから、オフセットしてほぼぴったり被らない位置に配置する
    public void MoveToAroundTargetX(float currentX, float targetX)
    {
        // ノードがターゲットに被っていない場合には、移動する必要はないので、処理をスキップ
        if(Mathf.Abs(transform.position.x - targetNode.transform.position.x) > ((width*scale + buffer)/2f) * (NumberOfTargets() - 1))
        {
            // Reached only when the node is farther from the target than half of (width*scale +
            // buffer) times (players on the channel - 1). Example: width 100, scale 0.01 and
            // buffer 1 give 1 per player. With 3 players, a node 3 away slides to 2 from the
            // target, while a node 1.5 away stays.
            float currentScale = transform.lossyScale.x;
            // offsetの値を更新
            float offset = ((width*currentScale + buffer)/2f) * (NumberOfTargets() - 1);
            float resultPosX;
            // 左側から来たらoffsetとは逆のことをする
            if((targetX - currentX) > 0)
            {
                // A node that arrives from the left ends up on the target's left, and one from the
                // right ends up on its right.
                resultPosX = targetX - offset;
            }
            else
            {
                resultPosX = targetX + offset;
            }
            StartCoroutine(SmoothMoveToX(resultPosX, moveDuration));
        }
    }

    // SmoothMoveTox
    private IEnumerator SmoothMoveToX(float targetX, float duration)
    {
        float elapsed = 0f;
        Vector3 startPosition = transform.position;
        Vector3 goalPosition = new Vector3(targetX, startPosition.y, startPosition.z);

        // Lerp's last step stays below 1, so the assignment after the loop lands exactly on the
        // goal.
        while(elapsed < duration)
        {
            transform.position = Vector3.Lerp(startPosition, goalPosition, elapsed / duration);
            elapsed += Time.deltaTime;
            yield return null; // 次のフレームまで待つ
        }

        transform.position = goalPosition;
    }
}
