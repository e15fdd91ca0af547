/*
 * Turns pointer clicks on this node into single or double clicks, timing the left and right
 * buttons separately with Time.time against Parameter.doubleClickTime. A left double click runs
 * the ActionGenerateDailogNode on the same object, passing whether either Shift key is held. The
 * other kinds of click only log. Clicks arrive through Unity's IPointerClickHandler, so they need
 * the scene's EventSystem and a raycaster to reach this component.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PlayerNodeClickHandler : MonoBehaviour, IPointerClickHandler
{
    // 左クリック・ダブルクリック検出用
    private float lastLeftClickTime = -1f;
    // 右クリック・ダブルクリック検出用
    private float lastRightClickTime = -1f;

    // PlayerNodeに付属しているActionGenerateDailogNode.csを使用する
    ActionGenerateDailogNode actionGenerateDailogNode = null;
    private void Start()
    {
        // The component is looked up once here; if the object has none, this stays null and the
        // null-conditional call in OnDoubleClickLeft skips the dialog.
        actionGenerateDailogNode = GetComponent<ActionGenerateDailogNode>();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // One timestamp serves both branches. Each button keeps its own last-click time, so a left
        // click followed quickly by a right click is not a double click.
        float currentTime = Time.time;

        // クリックボタンによって挙動を変更する
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            // 左クリック検出
            // ダブルクリック有無の検出
            if (currentTime - lastLeftClickTime <= Parameter.doubleClickTime)
            {
                OnDoubleClickLeft();
                // Resetting to -1 after a double click makes a quick third click count as a new
                // single click, so a triple click gives double then single rather than two
                // doubles.
                lastLeftClickTime = -1f;
            }
            else
            {
                OnSingleClickLeft();
                // Only a single click records its time, so the window for a double click is
                // measured from the first click of the pair.
                lastLeftClickTime = currentTime;
            }
        }
        else if (eventData.button == PointerEventData.InputButton.Right)
        {
                // 右クリック検出
                // ダブルクリック有無の検出
            if (currentTime - lastRightClickTime <= Parameter.doubleClickTime)
            {
                OnDoubleClickRight();
                // Same reset as the left button, for the same reason.
                lastRightClickTime = -1f;
            }
            else
            {
                OnSingleClickRight();
                lastRightClickTime = currentTime;
            }
        }
    }

    private void OnSingleClickLeft()
    {
        Debug.Log(gameObject.name + " OnSingleClickLeft");
    }
    private void OnSingleClickRight()
    {
        Debug.Log(gameObject.name + " OnSingleClickRight");
    }
    private void OnDoubleClickLeft()
    {
        Debug.Log(gameObject.name + " OnDoubleClickLeft");

        bool isSecretChannel = false;
        // Shiftが押されているかチェック
        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
        {
            isSecretChannel = true;
        }

        // Holding Shift at the moment of the second click decides the secret-channel flag passed
        // to Run.
        actionGenerateDailogNode?.Run(isSecretChannel);
    }
    private void OnDoubleClickRight()
    {
        Debug.Log(gameObject.name + " OnDoubleClickRight");
    }
}
