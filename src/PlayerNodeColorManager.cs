/*
 * Tints this player node's Image by the owner's recording channel. Each frame it reads
 * Parameter.recordingChannel at the owner's actor number and repaints only when the value differs
 * from the last one painted. Channel 0 is white; any other channel takes a palette color.
 */
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;

public class PlayerNodeColorManager : MonoBehaviourPun
{
    private Image image;
    private int playerID;
    private int recordingChannelPrev;
    private int recordingChannelCurr;

    void Start()
    {
        this.image = GetComponent<Image>();
        image.color = Color.white;
        // The array index is the Photon actor number of the node's owner, not the local player's
        // number, so every client colors each node by that node's own player.
        playerID = photonView.Owner.ActorNumber;
    }

    void Update()
    {
        recordingChannelCurr = Parameter.recordingChannel[playerID];
        if(recordingChannelCurr != recordingChannelPrev)
        {
            SetColor(recordingChannelCurr);
            recordingChannelPrev = recordingChannelCurr;
        }
    }

    public void SetColor(int dialogID)
    {
        if(dialogID == 0)
        {
            image.color = Color.white;
        }
        else
        {
            // The palette wraps: with 8 colors, channel 10 uses index 2.
            image.color = Parameter.color[dialogID % Parameter.color.Length];
        }
    }
}
