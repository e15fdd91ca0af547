/*
 * Draws one edge between a dialog node and one player's node with a LineRenderer, driven each
 * frame by the shared Parameter tables. The edge is a child of the dialog node: its sibling index
 * is taken as the player ID, and the dialog ID comes from the parent's DialogNodeNameManager.
 * Engagement changes link, resize or collapse the line, and node movement redraws it. The player's
 * recording channel sets the dash scroll direction, and speaking into this channel raises the
 * alpha.
 */
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

public class EdgeManager : MonoBehaviour
{
    private int playerID;
    private int dialogID;
    private GameObject dialogNode;
    
    private GameObject playerNode;
    //前フレームのノードの位置
    private Vector3 playerNodePrevPos;
    private Vector3 dialogNodePrevPos;

    private LineRenderer lr;
    public Material dotlineMaterial;

    private DialogNodeNameManager dialogNodeNameManager;

    private float engagementPrev;
    private float engagementCurr;

    private int recordingChannelPrev;
    private int recordingChannelCurr;

    void Start()
    {
        dialogNode = transform.parent.gameObject;
        dialogNodeNameManager = dialogNode.GetComponent<DialogNodeNameManager>();
        dialogID = dialogNodeNameManager.dialogID;
        // Child order must match actor numbers: the edge at sibling index 3 serves player 3.
        playerID = transform.GetSiblingIndex();

        lr = GetComponent<LineRenderer>();

        lr.material = dotlineMaterial;
        // Reading lr.material gives this renderer its own material instance, so colour and alpha
        // changes affect only this edge; channel ID modulo the palette size picks the colour, so
        // with 32 colours channel 33 uses entry 1.
        lr.material.color = Parameter.color[dialogID % Parameter.color.Length];
        lr.material.SetFloat("_Alpha", 0.3f);
        lr.material.SetFloat("_SpeedX", -0.5f);
        lr.useWorldSpace = true;
        lr.positionCount = 2;

        // Starts collapsed; because engagementPrev begins at 0, an engagement already set makes
        // the first Update link the edge.
        Unlink();
    }

    void Update()
    {
        engagementCurr = Parameter.engagement[playerID, dialogID];
        if(engagementCurr != engagementPrev)
        {
            // 0 to nonzero looks up "P_<id>" and links, nonzero to 0 collapses the edge, and any
            // other change only resizes it.
            if(engagementPrev == 0)
            {
                FindPlayerNode();
                Link();
                UpdateEdgeWidth();
            }
            else if(engagementCurr == 0)
            {
                UpdateEdgeWidth();
                Unlink();
            }
            else
            {
                UpdateEdgeWidth();
            }
            engagementPrev = engagementCurr;
        }

        if(playerNode != null)
        {
            // Redraws only when either end moved since the last draw.
            if(playerNodePrevPos != playerNode.transform.position || dialogNodePrevPos != dialogNode.transform.position)
            {
                Link();
                playerNodePrevPos = playerNode.transform.position;
                dialogNodePrevPos = dialogNode.transform.position;
            }
        }

        recordingChannelCurr = Parameter.recordingChannel[playerID];
        // recordingChannelPrev starts at 0, so a player recording into channel 0 triggers no
        // initial scroll change.
        if(recordingChannelCurr != recordingChannelPrev)
        {
            if(recordingChannelCurr == dialogID)
            {
                ScrollPlayerToDialog();
            }
            else
            {
                ScrollDialogToPlayer();
            }
            recordingChannelPrev = recordingChannelCurr;
        }
        
        if (Parameter.recordingChannel[playerID] == dialogID && Parameter.isSpeaking[playerID])
        {
            lr.material.SetFloat("_Alpha", 1f);
        }
        else
        {
            lr.material.SetFloat("_Alpha", 0.3f);
        }
    }

    private void Unlink()
    {
        // Putting both ends at the dialog node makes the line zero length; clearing playerNode
        // stops the movement redraw.
        lr.SetPosition(0, dialogNode.transform.position);
        lr.SetPosition(1, dialogNode.transform.position);

        playerNode = null;
    }

    private void Link()
    {
        lr.SetPosition(0, dialogNode.transform.position);
        lr.SetPosition(1, playerNode.transform.position);
    }

    private void ScrollDialogToPlayer()
    {
        lr.material.SetFloat("_SpeedX", -0.5f);
    }

    private void ScrollPlayerToDialog()
    {
        lr.material.SetFloat("_SpeedX", 0.5f);
    }

    private void UpdateEdgeWidth()
    {
        //engagementが
        //1のとき4.1f，
        //0のとき0.1f，
        //その間は割合

        // _MaxmまたはMinmの範囲内に正規化
        float engagementNormalized = Parameter.engagement[playerID, dialogID];
        float widthRange = Parameter.widthMaxm - Parameter.widthMinm;

        // 線形補間後の値を累乗補間して滑らかにする
        float widthRate = (widthRange * engagementNormalized + Parameter.widthMinm - Parameter.widthMinm) / widthRange;//リニア
        float curveAmount = 1.75f; // 数値を大きくすることで、smooth→quick→shortの順で変化が大きくなる
        // widthRate equals the raw engagement e, and the curve is 1-(1-e^1.75)^(1/1.75); e 0.25
        // gives about 0.051 and a width of 4.0*0.051+0.1 ≈ 0.31, while e 0 and 1 give 0.1 and 4.1.
        float widthRateCurved = 1 - Mathf.Pow(1 - Mathf.Pow(widthRate, curveAmount), 1 / curveAmount);//累乗根
        float width = widthRange * widthRateCurved + Parameter.widthMinm;

        // _MaxmまたはMinmの範囲内に正規化したのを戻して変更
        lr.startWidth = width;
        lr.endWidth = width;
    }
    

    private void FindPlayerNode()
    {
        playerNode = GameObject.Find("P_" + playerID.ToString());
    }
}
