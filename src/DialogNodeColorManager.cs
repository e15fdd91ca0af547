/*
 * Colors a dialog node from a palette by its dialog ID and gives secret channels black circles
 * with a white index label. Start relies on dialogID and isSecretChannel having been filled from
 * the instantiation data beforehand.
 */
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

// PUNのコールバックを使用するので，Interfaceを継承する
public class DialogNodeColorManager : MonoBehaviourPun, IPunInstantiateMagicCallback
{
    private Image image;

    public GameObject innerCircle;
    private Image innerImage;

    public GameObject outerCircle;
    private Image outerImage;

    public GameObject indexTag;
    private TMP_Text indexLabel;

    private int dialogID;
    private int creatorID;
    private int addresseeID;
    private bool isSecretChannel;

    // PUNコールバック
    public void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        if (photonView.InstantiationData != null && photonView.InstantiationData.Length > 0)
        {
            dialogID = (int)photonView.InstantiationData[0];
            creatorID = (int)photonView.InstantiationData[1];
            addresseeID = (int)photonView.InstantiationData[2];
            isSecretChannel = (bool)photonView.InstantiationData[3];
        }
    }

    void Start()
    {
        image = GetComponent<Image>();
        // The modulo cycles through the palette; e.g. with 5 colors, dialog 7 gets color index 2.
        image.color = Parameter.color[dialogID % Parameter.color.Length];

        // 秘匿チャンネル生成
        if (isSecretChannel)
        {
            SetSecretAppearance();
        }
    }

    public void SetSecretAppearance()
    {
        // Only the inner and outer circles and the label change, so the node's own image keeps its
        // palette color.
        innerImage = innerCircle.GetComponent<Image>();
        outerImage = outerCircle.GetComponent<Image>();
        indexLabel = indexTag.GetComponent<TMP_Text>();

        innerImage.color = Color.black;
        outerImage.color = Color.black;
        indexLabel.color = Color.white;
    }
}
