/*
 * Lays out dialog nodes evenly between lineLeft and lineRight. Update counts the active children
 * of lineMT and lineMB and watches Parameter.dialogNodeArrangeMode. On any change it schedules a
 * single Arrange after 0.1 seconds, so a burst of changes inside that delay produces one layout
 * pass. Arrange gathers the active nodes of both lines and sorts them by x in mode 1 or by the
 * number in their D_ name in mode 2. It then animates only the lineMT nodes into evenly spaced
 * slots.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class SystemArrangeDialogNodePosition : MonoBehaviour
{
    public Transform lineLeft;
    public Transform lineRight;
    float arrangeDelay = 0.1f; // 遅延時間（秒） 
    bool arrangePending = false;



    /// <summary>
    /// The -1 starting values make the first Update see a change and schedule an initial layout.
    /// </summary>
    int previousCountAll = -1;
    int previousCountMT = -1;
    int previousArrangeMode = -1;
    public Transform lineMT;
    public Transform lineMB;
    void Update()
    {
        // 子ノード数チェック
        int currentCountAll = 0;
        int currentCountMT = 0;
        foreach (Transform child in lineMT)
        {
            if (child.gameObject.activeSelf)
            {
                currentCountAll++;
                currentCountMT++;
            }

        }
        foreach (Transform child in lineMB)
        {
            if (child.gameObject.activeSelf)
            {
                currentCountAll++;
            }
        }
        int currentArrangeMode = Parameter.dialogNodeArrangeMode;
        
        // 変化を検知したら遅延Invoke
        if (currentCountAll != previousCountAll ||
            currentCountMT != previousCountMT ||
            currentArrangeMode != previousArrangeMode)
        {
            // While an arrange is pending, further changes are only recorded. The delayed Arrange
            // reads the latest state when it runs.
            if (!arrangePending)
            {
                arrangePending = true;
                Invoke(nameof(DelayedArrange), arrangeDelay);
            }

            // 値を保存
            previousCountAll = currentCountAll;
            previousCountMT = currentCountMT;
            previousArrangeMode = currentArrangeMode;
        }
    }

    void DelayedArrange()
    {
        Arrange();
        // The flag is cleared after Arrange, so the next detected change can schedule another
        // pass.
        arrangePending = false;
    }

    // 他ノードから呼ばれる
    public void Arrange()
    {
        // lineMT・lineMBが未設定の場合は何もしない
        if (lineLeft == null || lineRight == null || lineMT == null || lineMB == null)
        {
            return;
        }

        // None = 0
        if ( Parameter.dialogNodeArrangeMode == 0 )
        {
            // Mode 0 leaves every node where it is.
            return;
        }

        // Active だが、lineMTの子ノードである、D_{ serial } を収集する
        List<Transform> activeNodes = new List<Transform>();
        foreach (Transform child in lineMT)
        {
            if (child.gameObject.activeSelf)
            {
                activeNodes.Add(child);
            }
        }
        foreach (Transform child in lineMB)
        {
            if (child.gameObject.activeSelf)
            {
                activeNodes.Add(child);
            }
        }
        
        // ソート

        // Location = 1
        // 左から順に整列

        // Serial = 2
        // serial昇順に整列
        if (Parameter.dialogNodeArrangeMode == 1)
        {
            activeNodes = activeNodes.OrderBy(c => c.localPosition.x).ToList();
        }
        else if (Parameter.dialogNodeArrangeMode == 2)
        {
            // Names that do not parse as D_ followed by an integer sort last.
            activeNodes = activeNodes.OrderBy(c => ExtractSerialNumber(c.name)).ToList();
        }

        // Any mode other than 0, 1 or 2 skips sorting and keeps child order.
        int count = activeNodes.Count;
        if (count == 0)
        {
            return;
        }

        // 左端と右端を取得
        float startX = lineLeft.position.x;
        float endX = lineRight.position.x;

        // Animation As Noticing
        // 等間隔に整列させる
        float duration = Parameter.animationMoveDuration;
        for (int i = 0; i < count; i++)
        {
            Transform node = activeNodes[i];
            // lineMB nodes take slots in the ordering but are not moved, which leaves gaps where
            // they fall.
            if (node.parent == lineMT)
            {
                // Lerp補間（中間地点から端へ）
                float t = (float)(i + 1) / (count + 1); // 端には立たないように +1
                // Example: with count 3 and ends at 0 and 8, t is 1/4, 2/4 and 3/4, giving x 2, 4
                // and 6; the ends themselves are never used.
                float newX = Mathf.Lerp(startX, endX, t);
                Vector3 currentPos = node.position;
                Vector3 newPos = new Vector3(newX, currentPos.y, currentPos.z);

                // lineMTの子ノードへの移動、ターゲットノードなどへの移動をコルーチン
                StartCoroutine(MoveOverTime(node, currentPos, newPos, duration));
            }
        }
    }

    /// <summary>
    /// Steps once per frame and snaps to the end point after the loop, because the last Lerp step
    /// stays below 1.
    /// </summary>
    IEnumerator<WaitForEndOfFrame> MoveOverTime(Transform target, Vector3 start, Vector3 end, float duration)
    {
        float elapsed = 0f;

        while (elapsed < duration)
        {
            float t = elapsed / duration;
            target.position = Vector3.Lerp(start, end, t);
            elapsed += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        target.position = end;
    }

    int ExtractSerialNumber(string name)
    {
        // "D_12" gives 12; "D_x" or "P_3" gives int.MaxValue.
        if (name.StartsWith("D_") && int.TryParse(name.Substring(2), out int id))
        {
            return id;
        }
        return int.MaxValue; // マッチしない場合は最後に回す
    }
}
