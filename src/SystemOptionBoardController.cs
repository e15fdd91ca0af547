/*
 * Slides this object between two anchor positions when the open or close button is clicked, moving
 * at an even rate over slideDuration seconds. Each click records the current position as the
 * start, so a click during a slide turns back from wherever the object is instead of jumping.
 */
using UnityEngine;
using UnityEngine.UI;

public class SystemOptionBoardController : MonoBehaviour
{
    public Button openButton;       // 開くボタン
    public Button closeButton;      // 閉じるボタン

    public Transform anchorIn;      // 開いたときの位置アンカー
    public Transform anchorOut;     // 閉じたときの位置アンカー

    public float slideDuration = 0.5f; // アニメーション時間（秒）

    private Vector3 targetPosition;
    private bool isMoving = false;
    private float moveTimer = 0f;
    private Vector3 startPosition;

    void Start()
    {
        if (openButton != null)
        {
            openButton.onClick.AddListener(() =>
            {
                StartSliding(anchorIn.position);
            });
        }

        if (closeButton != null)
        {
            closeButton.onClick.AddListener(() =>
            {
                StartSliding(anchorOut.position);
            });
        }
    }

    void StartSliding(Vector3 destination)
    {
        startPosition = transform.position;
        targetPosition = destination;
        moveTimer = 0f;
        isMoving = true;
    }

    void Update()
    {
        if (isMoving)
        {
            moveTimer += Time.deltaTime;
            // Progress from 0 to 1 by elapsed time; with slideDuration 0.5, after 0.25 s t is 0.5
            // and the object sits halfway.
            float t = Mathf.Clamp01(moveTimer / slideDuration);
            transform.position = Vector3.Lerp(startPosition, targetPosition, t);

            if (t >= 1f)
            {
                isMoving = false;
            }
        }
    }
}
