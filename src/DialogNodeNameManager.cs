/*
 * Takes the dialog ID and the hidden-channel flag from the Photon instantiation data, then names
 * the object "D_<id>" and shows the ID on its nametag; other components find the node by that name
 * or read dialogID in their own Start.
 */
using Photon.Pun;
using TMPro;
using UnityEngine;

public class DialogNodeNameManager : MonoBehaviourPun, IPunInstantiateMagicCallback
{
    public int dialogID;
    public GameObject nametag;
    private TMP_Text label;

    public void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        if (photonView.InstantiationData != null && photonView.InstantiationData.Length > 0)
        {
            dialogID = (int)photonView.InstantiationData[0];
            // Element 3 must hold a bool; the flag is stored per channel ID in a static table on
            // every client that instantiates the node.
            Parameter.isSecretChannel[dialogID] = (bool)photonView.InstantiationData[3];
        }
    }

    void Start()
    {
        gameObject.name = "D_" + dialogID.ToString();
        label = nametag.GetComponent<TextMeshProUGUI>();
        label.text = dialogID.ToString();
    }
}
