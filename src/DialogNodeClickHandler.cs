/*
 * Turns pointer input on a dialog node into channel actions. A double left click toggles joining,
 * a single right click toggles speaking, and dragging adjusts engagement. Clicks are timed against
 * lastClickTime, and holding the left mouse button makes the Rigidbody2D kinematic.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DialogNodeClickHandler : MonoBehaviour, IPointerClickHandler
{
    private ActionJoinChannel actionJoinChannel;
    private ActionAdjustEngagement actionAdjustEngagement;
    private ActionActivateMicrophone actionActivateMicrophone;

    // リジットボディの取得
    public Rigidbody2D rb;
    private float lastClickTime = -1f;
    void Start()
    {
        actionJoinChannel = GetComponent<ActionJoinChannel>();
        actionAdjustEngagement = GetComponent<ActionAdjustEngagement>();
        actionActivateMicrophone = GetComponent<ActionActivateMicrophone>();
        rb = GetComponent<Rigidbody2D>();
    }

    private void Update()
    {
        // リジットボディのon/offを切り替え
        bool mouseButton = Input.GetMouseButton(0);
        // This reads the global mouse state every frame: while the left button is held anywhere,
        // the body is kinematic and not moved by physics, and on release it becomes dynamic again.
        if (rb.isKinematic != mouseButton)
        {
            rb.isKinematic = mouseButton;
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // A click within doubleClickTime of the previous one counts as a double click. The first
        // click of a pair has already run its single-click action, so a right double click also
        // toggles the microphone once, and the button of the earlier click is not compared.
        float nowTime = Time.time;
        // ダブルクリック
        if (nowTime - lastClickTime <= Parameter.doubleClickTime)
        {
            // 左クリック
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                OnDoubleClickLeft();

            }
            // 右クリック
            else if (eventData.button == PointerEventData.InputButton.Right)
            {
                OnDoubleClickRight();
            }
            // ダブルクリック判定のためにリセットする
            lastClickTime = -1f;
            // Resetting to -1 makes a third quick click start a new pair instead of chaining
            // another double click.
            return;
        }

        // シングルクリック
        // 左クリック
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            OnSingleClickLeft();
        }
        // 右クリック
        else if (eventData.button == PointerEventData.InputButton.Right)
        {
            OnSingleClickRight();
        }

        lastClickTime = nowTime;
    }

    private void OnSingleClickLeft()
    {
        Debug.Log($"{gameObject.name} OnSingleClickLeft");
    }

    private void OnSingleClickRight()
    {
        Debug.Log($"{gameObject.name} OnSingleClickRight");
        actionActivateMicrophone.Run();
    }

    private void OnDoubleClickLeft()
    {
        Debug.Log($"{gameObject.name} OnDoubleClickLeft");
        actionJoinChannel.Run();
    }

    private void OnDoubleClickRight()
    {
        Debug.Log($"{gameObject.name} OnDoubleClickRight");
    }

    private void OnMouseDrag()
    {
        // Unity calls this every frame while the pointer drags on the collider, so engagement is
        // recomputed and broadcast on each of those frames.
        actionAdjustEngagement.Run();
    }
}
