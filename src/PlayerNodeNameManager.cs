/*
 * Labels a player node with its owner's name from Parameter.playerName, indexed by actor number.
 * On the local player's own node the name goes in the bottom label; on other players' nodes it
 * goes in the top label. The center label always shows the initials. The object is named P_ plus
 * the actor number at Start, and once more in Update if the name was changed afterwards.
 */
using UnityEngine;
using Photon.Pun;
using TMPro;

public class PlayerNodeNameManager : MonoBehaviourPun
{
    private int playerID;
    public GameObject tagTop;
    public GameObject tagBottom;
    public GameObject tagCenter;
    private TextMeshProUGUI labelTop;
    private TextMeshProUGUI labelBottom;
    private TextMeshProUGUI labelCenter;
    
    private bool isRenamed;

    void Awake()
    {

    }
    
    void Start()
    {
        labelTop = tagTop.GetComponent<TextMeshProUGUI>();
        labelBottom = tagBottom.GetComponent<TextMeshProUGUI>();
        labelCenter = tagCenter.GetComponent<TextMeshProUGUI>();
        // Start must run before UpdatePlayerName, since the labels and playerID are set only here.
        playerID = photonView.Owner.ActorNumber;
        gameObject.name = "P_" + playerID;
        UpdatePlayerName();
    }

    void Update()
    {
        // isRenamed limits the correction to one time. A rename after that is left in place.
        if(!isRenamed && gameObject.name != "P_" + playerID)
        {
            gameObject.name = "P_" + playerID;
            isRenamed = true;
        }
    }

    public void UpdatePlayerName()
    {
        // Comparing the owner with the local actor number decides which label holds the name.
        if(playerID == PhotonNetwork.LocalPlayer.ActorNumber)
        {
            labelTop.text = string.Empty;
            labelBottom.text = Parameter.playerName[playerID];
        }
        else
        {
            labelTop.text = Parameter.playerName[playerID];
            labelBottom.text = string.Empty;
        }
        labelCenter.text = GetInitial(Parameter.playerName[playerID]);
    }

    private string GetInitial(string name)
    {
        // Example: "ada lovelace" splits into ada and lovelace, giving "al" and then "AL". Empty
        // pieces from repeated spaces are skipped, and an empty or blank name returns "".
        string[] initials = name.Split(' ');
        string result = "";
        foreach (string s in initials)
        {
            if(!string.IsNullOrWhiteSpace(s))
            {
                result += s[0];
            }
        }
        return result.ToUpper();
    }
}
