/*
 * Shows the local player's recording and interest channels on two indicators. Each frame it
 * compares Parameter.recordingChannel and Parameter.interestChannel at the local actor number with
 * the last values drawn, and redraws only the indicator that changed. A nonzero channel gets its
 * palette color (channel modulo palette length) and its number as the label; a channel marked in
 * Parameter.isSecretChannel also gets black inner and outer parts with white text. Channel 0
 * resets the indicator to white with a dash.
 */
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;
using TMPro;

public class SystemChannelIndicatorManager : MonoBehaviourPunCallbacks
{
    // インジケーター操作
    private int playerID;
    public GameObject picRec;
    public GameObject picInt;
    private Image imageRec;
    private Image imageInt;
    public GameObject tagRec;
    public GameObject tagInt;
    private TMP_Text labelRec;
    private TMP_Text labelInt;

    public GameObject picRecInner;
    public GameObject picIntInner;
    private Image imgRecInner;
    private Image imgIntInner;
    public GameObject picRecOuter;
    public GameObject picIntOuter;
    private Image imgRecOuter;
    private Image imgIntOuter;
    /// <summary>
    /// Both previous values start at 0. If a channel is still 0 at the first Update, nothing is
    /// redrawn and the indicator keeps its look from the scene.
    /// </summary>
    private int recordingChannelPrev;
    private int interestChannelPrev;
    
    /// <summary>
    /// playerID stays 0 until the room is joined, so Update reads index 0 of the Parameter arrays
    /// before then.
    /// </summary>
    public override void OnJoinedRoom()
    {
        // 初期化
        playerID = PhotonNetwork.LocalPlayer.ActorNumber;
    }
    
    void Start()
    {
        imageRec = picRec.GetComponent<Image>();
        imageInt = picInt.GetComponent<Image>();
        labelRec = tagRec.GetComponent<TMP_Text>();
        labelInt = tagInt.GetComponent<TMP_Text>();
        imgRecInner = picRecInner.GetComponent<Image>();
        imgIntInner = picIntInner.GetComponent<Image>();
        imgRecOuter = picRecOuter.GetComponent<Image>();
        imgIntOuter = picIntOuter.GetComponent<Image>();
    }

    void Update()
    {
        // 録音設定を更新
        // 録音チャンネルを更新
        if(Parameter.recordingChannel[playerID] != recordingChannelPrev)
        {
            UpdateRecordingChannel();
        }


        // インタレストチャンネルを更新
        if(Parameter.interestChannel[playerID] != interestChannelPrev)
        {
            UpdateInterestChannel();
        }
    }

    private void UpdateRecordingChannel()
    {
        if(Parameter.recordingChannel[playerID] != 0)
        {
            // 録音インジケーターを押しだす
            imageRec.color = Parameter.color[Parameter.recordingChannel[playerID] % Parameter.color.Length];
            labelRec.text = Parameter.recordingChannel[playerID].ToString();
            // シークレットチャンネルであれば、レイヤーを変える
            if(Parameter.isSecretChannel[Parameter.recordingChannel[playerID]])
            {
                // isSecretChannel is indexed by channel number, not by player, so it must cover
                // every channel value in use.
                SetSecretAppearance(imgRecInner, imgRecOuter, labelRec);
            }
            else
            {
                SetDefaultAppearance(imgRecInner, imgRecOuter, labelRec);
            }
        }
        else
        {
            // 録音インジケーターを凹ましてプレイヤーパネルと同じ色にする
            UpdateIndicatorDefault(imageRec, labelRec, imgRecInner, imgRecOuter);
        }
        // Stored after drawing, so each change triggers exactly one redraw.
        recordingChannelPrev = Parameter.recordingChannel[playerID];
    }
    private void UpdateInterestChannel()
    {
        if(Parameter.interestChannel[playerID] != 0)
        {
            // インタレストインジケーターを押し出す
            imageInt.color = Parameter.color[Parameter.interestChannel[playerID] % Parameter.color.Length];
            labelInt.text = Parameter.interestChannel[playerID].ToString();
            // シークレットチャンネルであれば、レイヤーを変える
            if(Parameter.isSecretChannel[Parameter.interestChannel[playerID]])
            {
                SetSecretAppearance(imgIntInner, imgIntOuter, labelInt);
            }
            else
            {
                SetDefaultAppearance(imgIntInner, imgIntOuter, labelInt);
            }
        }
        else
        {
            // インタレストチャンネルインジケーターを凹ましてプレイヤーパネルと同じ色にする
            UpdateIndicatorDefault(imageInt, labelInt, imgIntInner, imgIntOuter);
        }
        interestChannelPrev = Parameter.interestChannel[playerID];
    }

    private void UpdateIndicatorDefault(Image image, TMP_Text label, Image innerImage, Image outerImage)
    {
        // 録音インジケーターを凹ましてプレイヤーパネルと同じ色にする
        image.color = Color.white;
        // The label is reset to black here because a secret channel may have left it white.
        label.color = Color.black;
        label.text = "-";
        innerImage.color = Color.white;
        outerImage.color = Color.white;
    }
    /// <summary>
    /// The counterpart of SetDefaultAppearance: it inverts the same three elements.
    /// </summary>
    private void SetSecretAppearance(Image innerImage, Image outerImage, TMP_Text label)
    {
        // 部分を黒にする
        innerImage.color = Color.black;
        outerImage.color = Color.black;
        label.color = Color.white;
    }
    private void SetDefaultAppearance(Image innerImage, Image outerImage, TMP_Text label)
    {
        innerImage.color = Color.white;
        outerImage.color = Color.white;
        label.color = Color.black;
    }
}
