/*
 * Places a dialog node on one of two horizontal lines and lets the user drag it along x between
 * the left and right lines. Start reparents it, picks a spawn x, starts a coroutine that keeps a
 * target scale from the channel's total engagement, and runs a muted simulated click to settle the
 * position. A press schedules HoldNode after a long-press delay, or calls it at once when the
 * pointer moves. The hold enlarges the node and the release restores it, each with a sound panned
 * by the node's x.
 */
using Photon.Pun;
using Photon.Realtime;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DialogNodePositionManager : MonoBehaviourPun, IPunInstantiateMagicCallback
{
    /// <summary>
    /// Set from instantiation data elements 0 and 1; creatorID decides which spawn rule
    /// SpawnNodeInitPosition uses.
    /// </summary>
    private int dialogID;
    private int creatorID;
    
    /// <summary>
    /// Found by name in Start: the node sits on LineMiddleTop or LineMiddleBottom, and LineLeft and
    /// LineRight bound its x.
    /// </summary>
    private GameObject lineParentMT, lineParentMB, lineLeft, lineRight;

    private Vector3 screenPoint;
    private Vector3 offset;
    private RectTransform rectTransform;
    private Canvas canvas;

    private bool isDragging;
    private bool isHolding;
    private Vector3 originalScale;

    public AudioSource audioSource;
    public AudioClip seHold, seDrag, seRelease;

    private float seTimer;
    private Vector3 lastPosition;


    public void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        if (photonView.InstantiationData != null && photonView.InstantiationData.Length > 0)
        {
            dialogID = (int)photonView.InstantiationData[0];
            creatorID = (int)photonView.InstantiationData[1];
        }
    }

    void Start()
    {
        lineParentMT = GameObject.Find("LineMiddleTop");
        lineParentMB = GameObject.Find("LineMiddleBottom");
        lineLeft = GameObject.Find("LineLeft");
        lineRight = GameObject.Find("LineRight");

        // Parents the node under LineMiddleTop first; SpawnNodeInitPosition reads
        // transform.parent, and for non-creators the node itself is then among the children it
        // scans.
        UpdateNodePosition(false);

        //フィールド開放 OnChannelPropertiesChanged で Join をしてから InstantiationData による Spawn
        gameObject.transform.position = SpawnNodeInitPosition(creatorID);

        // StartCoroutine runs the first UpdateOriginalScale immediately, so originalScale is set
        // before the simulated release restores the scale.
        StartCoroutine(RepeatUpdateOriginalScale());
        
        ClickInitialSetup();

        Debug.Log(dialogID.ToString() + this.transform.position.ToString());
    }

    private void ClickInitialSetup()
    {
        //フィールド開放 OnChannelPropertiesChanged で Join をしてから InstantiationData による Spawn
        //エンゲージメントさえ出来てない時に音鳴らしても分からないので消した
        float volumeSizeSE = Parameter.volumeSizeSE;
        // Zeroing the shared SE volume keeps the simulated hold and release silent; the saved
        // value is put back afterwards.
        Parameter.volumeSizeSE = 0;
        // Since offset comes from the same mouse position, the drag target equals the current
        // position; when the drag guard lets it through, the effect is clamping x, aligning y and
        // z to the parent line, and setting lastPosition.
        OnMouseDown();
        OnMouseDrag();
        OnMouseUp();
        Parameter.volumeSizeSE = volumeSizeSE;
    }

    private void SetDialogNodePositionOnJoin()
    {
    }

    public void UpdateNodePosition(bool isParticipating)
    {
        // worldPositionStays is false, so the local offset is kept under the new parent; the lines
        // below then rebuild the world position.
        if(isParticipating)
        {
            this.transform.SetParent(lineParentMB.transform, false);
            SetDialogNodePositionOnJoin();
        }
        else
        {
            this.transform.SetParent(lineParentMT.transform, false);
        }
        Vector3 vec = new Vector3(transform.position.x, transform.parent.position.y, transform.parent.position.z);
        // A jitter of up to ±0.01 is added before clamping so nodes at the same x do not coincide
        // exactly; for example, x 7 with lines at -5 and 5 ends at 5.
        vec.x = Mathf.Clamp(vec.x + Random.Range(-0.01f, 0.01f), lineLeft.transform.position.x, lineRight.transform.position.x);
        transform.position = vec;
    }

    private Vector3 SpawnNodeInitPosition(int creatorID)
    {
        GameObject obj;
        float posX;

        // The creator puts the node at its own player node "P_<id>" (x 0 if none is found); other
        // clients place it halfway between the rightmost active node on the top line and the right
        // line.
        if (PhotonNetwork.LocalPlayer.ActorNumber == creatorID)
        {
            obj = GameObject.Find("P_" + creatorID.ToString());
            
            posX = 0;
            if (obj)
            {
                posX = obj.transform.position.x;
            }
                        
            return new Vector3(posX + Random.Range(-0.01f, 0.01f), transform.parent.position.y, transform.parent.position.z);
        }
        else
        {
            float maxX = float.MinValue;

            foreach (Transform child in lineParentMT.transform)
            {
                if (child.gameObject.activeSelf && child.position.x > maxX)
                {
                    maxX = child.position.x;
                }
            }

            if(maxX == float.MinValue)
            {
                maxX = lineLeft.transform.position.x;
            }

            // For example, the rightmost node at 2 and the right line at 6 give 4; with no active
            // child, maxX falls back to the left line, giving the midpoint of both lines.
            posX = (maxX + lineRight.transform.position.x) / 2;

            return new Vector3(posX, transform.parent.position.y, transform.parent.position.z);
        }
    }

    private IEnumerator RepeatUpdateOriginalScale()
    {
        while (true)
        {
            UpdateOriginalScale();
            yield return new WaitForSeconds(Parameter.rescaleInterval);
        }
    }

    public void UpdateOriginalScale()
    {
        float totalEngagement = 0;
        // Sums the channel's column over all player rows; rate is 10% of the total, capped at 2,
        // so a total of 1.75 gives scale 1.175 and any total of 20 or more gives 3.
        for (int r = 0; r < Parameter.engagement.GetLength(0); r++)
        {
            totalEngagement = totalEngagement + Parameter.engagement[r, dialogID];
        }

        float rate = Mathf.Clamp(totalEngagement * 0.1f, 0f, 2f);
        originalScale = new Vector3(1f + rate, 1f + rate, 1f + rate);
    }

    private void OnMouseDown()
    {
        Debug.Log("OnMouseDown");

        screenPoint = Camera.main.WorldToScreenPoint(transform.position);
        offset = transform.position - Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPoint.z));
        
        //ダブルクリックではドラッグしない
        if (isHolding)
        {
            // A press while a hold is still pending cancels it and starts nothing, so a quick
            // second press does not enter a drag.
            CancelInvoke("HoldNode");
            isHolding = false;

            return;
        }
        
        isHolding = true;
        isDragging = false;
        // HoldNode is invoked by name, so renaming the method breaks the delayed hold and every
        // CancelInvoke call.
        Invoke("HoldNode", Parameter.longPressTime);

    }

    private void OnMouseDrag()
    {
        //自分で選択したチャネルでないなら移動不可
        if (Parameter.engagement[PhotonNetwork.LocalPlayer.ActorNumber, dialogID] == 0 && Parameter.dialogNodeArrangeMode != 0) return;
        
        Vector3 mousePos = new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPoint.z);
        Vector3 targetPos = Camera.main.ScreenToWorldPoint(mousePos) + offset;
        //ドラッグ判定の追加
        if (!isDragging && Mathf.Abs(targetPos.x - lastPosition.x) > 0.005f)
        {
            // Moving more than 0.005 in x before the long press fires starts the hold at once and
            // turns the press into a drag.
            CancelInvoke("HoldNode");
            HoldNode();
        }

        // Only x follows the pointer, clamped between the lines; y and z stay on the parent line.
        targetPos.x = Mathf.Clamp(targetPos.x, lineLeft.transform.position.x, lineRight.transform.position.x);
        targetPos.y = transform.parent.position.y;
        targetPos.z = transform.parent.position.z;
        transform.position = targetPos;

        //効果音
        seTimer += Time.deltaTime;
        // The drag sound needs both a move past 0.005 since lastPosition and seInterval elapsed;
        // lastPosition only updates on such moves, so small motion builds up until it crosses the
        // threshold.
        if (Mathf.Abs(targetPos.x - lastPosition.x) > 0.005f && seTimer > Parameter.seInterval)
        {
            audioSource.volume = Parameter.volumeSizeSE;
            audioSource.panStereo = CalcPan(transform.localPosition.x);
            audioSource.reverbZoneMix = Parameter.reverbSizeSE;
            audioSource.PlayOneShot(seDrag);

            seTimer = 0f;
        }
        if(Mathf.Abs(targetPos.x - lastPosition.x) > 0.005f)
        {
            lastPosition = targetPos;
        }
    }

    private void OnMouseUp()
    {
        CancelInvoke("HoldNode");
        isHolding = false;

        ReleaseNode();
    }

    private void HoldNode()
    {
        isHolding = false;
        isDragging = true;
        // Enlarges from originalScale, which the coroutine recomputes every rescaleInterval;
        // ReleaseNode returns to whatever originalScale is current then.
        transform.localScale = originalScale * Parameter.scaleFactor;

        //効果音
        audioSource.volume = Parameter.volumeSizeSE;
        audioSource.panStereo = CalcPan(transform.localPosition.x);
        audioSource.reverbZoneMix = Parameter.reverbSizeSE;
        audioSource.PlayOneShot(seHold);
    }

    private void ReleaseNode()
    {
        // A release with no hold fired, such as a short click, leaves the scale and sound
        // untouched.
        if (!isDragging) return;

        isDragging = false;
        transform.localScale = originalScale;

        //効果音
        audioSource.volume = Parameter.volumeSizeSE;
        audioSource.panStereo = CalcPan(transform.localPosition.x);
        audioSource.reverbZoneMix = Parameter.reverbSizeSE;
        audioSource.PlayOneShot(seRelease);
    }

    private float CalcPan(float posX)
    {
        float startX = -1;
        float endX = 1;
        float leftBound = lineLeft.transform.localPosition.x;
        float rightBound = lineRight.transform.localPosition.x;

        // Maps x linearly so the line span covers a pan width of 2 around 0; lines at -5 and 5
        // give slope 0.2, so x 2.5 pans to 0.5, and the result is passed on unclamped.
        return (endX - startX) / (rightBound - leftBound) * posX;
    }
}
