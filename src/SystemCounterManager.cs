/*
 * Shows player and dialog totals by counting active children: dialogs under lineMT and lineMB,
 * players under lineTop and lineBottom. CheckCounts runs every checkInterval seconds via
 * InvokeRepeating instead of every frame. The labels are rewritten only when either total differs
 * from the value last shown.
 */
using UnityEngine;
using TMPro;

public class SystemCounterManager : MonoBehaviour
{
    /// <summary>
    /// Starting at -1 guarantees that the first check writes both labels, even when both counts are
    /// 0.
    /// </summary>
    int dialogCountPrev = -1;
    int dialogCountCurr = -1;
    int playerCountPrev = -1;
    int playerCountCurr = -1;

    public GameObject tagPlayer;
    public GameObject tagDialog;
    private TMP_Text labelPlayer;
    private TMP_Text labelDialog;



    public float checkInterval = 0.5f; // 0.5秒ごとにチェック

    public GameObject lineTop;
    public GameObject lineBottom;
    public GameObject lineMT;
    public GameObject lineMB;
    void Start()
    {
        labelPlayer = tagPlayer.GetComponent<TMP_Text>();
        labelDialog = tagDialog.GetComponent<TMP_Text>();

        // checkInterval is read once, here; changing it later has no effect on the running repeat.
        InvokeRepeating(nameof(CheckCounts), 0f, checkInterval);
    }

    void CheckCounts()
    {
        dialogCountCurr = GetActiveChildCount(lineMT.transform) + GetActiveChildCount(lineMB.transform);
        playerCountCurr = GetActiveChildCount(lineTop.transform) + GetActiveChildCount(lineBottom.transform);

        if (dialogCountCurr != dialogCountPrev || playerCountCurr != playerCountPrev)
        {
            UpdateCount();
        }
    }

    void UpdateCount()
    {
        labelPlayer.text = playerCountCurr.ToString();
        labelDialog.text = dialogCountCurr.ToString();

        dialogCountPrev = dialogCountCurr;
        playerCountPrev = playerCountCurr;
    }

    int GetActiveChildCount(Transform parent)
    {
        int count = 0;
        foreach (Transform child in parent)
        {
            // activeSelf counts a child whose own flag is on, even when its parent is inactive.
            if (child.gameObject.activeSelf)
            {
                count++;
            }
        }
        return count;
    }
}
