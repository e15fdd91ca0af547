/*
 * Slides this object between the anchorIn and anchorOut positions. Holding left Shift, left Ctrl
 * and left Alt while pressing Return slides it in; the optional close button slides it out. Each
 * slide starts from the current position and is interpolated over slideDuration seconds in Update.
 */
using UnityEngine;
using UnityEngine.UI;

public class SystemDeveloperModeController : MonoBehaviour
{
    public Button closeButton;         // Inspectorで割り当て可能
    public Transform anchorIn;
    public Transform anchorOut;

    public float slideDuration = 0.5f;
    private Vector3 targetPosition;
    private bool isMoving = false;
    private float moveTimer = 0f;
    private Vector3 startPosition;

    void Start()
    {
        // 閉じるボタンが指定されていればクリックイベントを登録
        if (closeButton != null)
        {
            // The lambda reads anchorOut.position at click time, not at Start.
            closeButton.onClick.AddListener(() => StartSliding(anchorOut.position));
        }
    }

    // アニメーション開始
    void StartSliding(Vector3 destination)
    {
        // Starting from the current position lets a new slide interrupt a running one without a
        // jump.
        startPosition = transform.position;
        targetPosition = destination;
        moveTimer = 0f;
        isMoving = true;
    }

    void Update()
    {
        // ショートカットキー ShiftCtrlAltEnter
        if (Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.LeftControl) && Input.GetKey(KeyCode.LeftAlt) && Input.GetKeyDown(KeyCode.Return))
        {
            StartSliding(anchorIn.position);
        }

        // アニメーション反映
        if (isMoving)
        {
            moveTimer += Time.deltaTime;
            // Clamp01 caps t at 1 when the timer overshoots, so the last frame lands exactly on
            // the target and ends the move.
            float t = Mathf.Clamp01(moveTimer / slideDuration);
            transform.position = Vector3.Lerp(startPosition, targetPosition, t);

            if (t >= 1f)
            {
                isMoving = false;
            }
        }
    }
}
