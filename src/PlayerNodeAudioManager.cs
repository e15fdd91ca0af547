/*
 * Runs on each player node and handles that player's voice. On the owner's client it enables the
 * camera's AudioListener and the Recorder, turns the recorded level into the LevelMeter slider
 * value, and broadcasts speaking start and stop by RPC. Its own Speaker plays there only in debug
 * echo mode. On other clients it plays the owner's voice, with pan from the position of the dialog
 * node the owner records into and volume from the local player's engagement in that channel.
 */
using Photon.Pun;
using Photon.Voice.Unity;
using UnityEngine;
using UnityEngine.UI;



public class PlayerNodeAudioManager : MonoBehaviourPun
{
    private AudioListener audioListener;
    public Speaker speaker;
    public Recorder recorder;
    public AudioSource audioSource;
    private Slider levelMeter;
    public GameObject speakingRing;

    private GameObject lineRight;

    private GameObject dialogNode;

    private int ownerPlayerID;
    private int localPlayerID;

    private bool prevDebugEchoMode;

    void Awake()
    {
        // Both IDs are actor numbers, used as indices into the Parameter tables.
        ownerPlayerID = photonView.Owner.ActorNumber;
        localPlayerID = PhotonNetwork.LocalPlayer.ActorNumber;

        AudioComponentInitSetup(photonView.IsMine);
    }

    private void AudioComponentInitSetup(bool isMine)
    {
        if (isMine)
        {
            GameObject camera = GameObject.Find("Main Camera");
            if (camera)
            {
                audioListener = camera.GetComponent<AudioListener>();
            }
            audioListener.enabled = true;
            recorder.enabled = true;

            prevDebugEchoMode = Parameter.isDebugEchoMode;

            speaker.enabled = Parameter.isDebugEchoMode;
            audioSource.enabled = Parameter.isDebugEchoMode;

        }
        else
        {
            recorder.enabled = false;
            speaker.enabled = true;
            audioSource.enabled = true;
        }
        // Fully 2D, so the panStereo set by hand in OnReceiving alone places the voice.
        audioSource.spatialBlend = 0f;
        SetReverbSize();

        GameObject levelMeterObj = GameObject.Find("LevelMeter");
        levelMeter = levelMeterObj.GetComponent<Slider>();

        speakingRing.SetActive(false);

        lineRight = GameObject.Find("LineRight");
    }

    public void SetReverbSize()
    {
        audioSource.reverbZoneMix = Parameter.reverbSizeVoice;
    }

    void Update()
    {
        if (photonView.IsMine)
        {
            OnSending();

            // Echo toggles are applied before the receiving step, so Speaker and AudioSource state
            // match the flag within the same frame.
            CheckDebugEchoModeSwitch();
            
            if(Parameter.isDebugEchoMode)
            {
                OnReceiving();
            }
        }
        else
        {
            OnReceiving();           
        }    
    }

    private void CheckDebugEchoModeSwitch()
    {
        if (Parameter.isDebugEchoMode != prevDebugEchoMode)
        {
            recorder.DebugEchoMode = Parameter.isDebugEchoMode;

            speaker.enabled = Parameter.isDebugEchoMode;
            audioSource.enabled = Parameter.isDebugEchoMode;

            Debug.Log("Debug Echo Mode が " + Parameter.isDebugEchoMode + " になりました");
            prevDebugEchoMode = Parameter.isDebugEchoMode;
        }
    }

    private void OnSending()
    {
        float amplitude = recorder.LevelMeter.CurrentAvgAmp;

        levelMeter.value = CalcRecorderVolume(amplitude);
        CheckSpeakingStatus(levelMeter.value);
    }

    private float CalcRecorderVolume(float amplitude)
    {
        // The square root lifts quiet amplitudes: 0.01 gives 0.3, above the default speaking
        // threshold, and anything from about 0.111 up saturates at 1.
        return Mathf.Clamp01(Mathf.Sqrt(amplitude) * 3f);
    }

    private void CheckSpeakingStatus(float volume)
    {      
        //発話開始
        if (volume > Parameter.speakingThreshold && !Parameter.isSpeaking[localPlayerID])
        {
            // RPCs go out only on a state change, not every frame; the shared isSpeaking entry is
            // set by the RPC itself on all clients, this one included.
            photonView.RPC(nameof(UpdateSpeakingStatus), RpcTarget.All, localPlayerID, true);
        }
        //発話終了
        else if(volume < Parameter.speakingThreshold && Parameter.isSpeaking[localPlayerID])
        {
            photonView.RPC(nameof(UpdateSpeakingStatus), RpcTarget.All, localPlayerID, false);
        }       
    }

    [PunRPC]
    private void UpdateSpeakingStatus(int playerID, bool isSpeaking)
    {
        // Ignores IDs outside the table; the ring toggled is the one on this player node on each
        // client.
        if (playerID < 0 || playerID >= Parameter.isSpeaking.Length) return;

        Parameter.isSpeaking[playerID] = isSpeaking;
        if (Parameter.isSpeaking[playerID])
        {
            speakingRing.SetActive(true);
        }
        else
        {
            speakingRing.SetActive(false);
        }
    }

    private void OnReceiving()
    {
        // Plays the owner's voice only if the local player has nonzero engagement in the owner's
        // recording channel; otherwise mutes it and drops the cached node so it is looked up
        // again.
        if (Parameter.engagement[localPlayerID, Parameter.recordingChannel[ownerPlayerID]] != 0)
        {
            audioSource.panStereo = CalcPan(Parameter.recordingChannel[ownerPlayerID]);
            audioSource.volume = CalcVolume(Parameter.recordingChannel[ownerPlayerID]);
        }
        else
        {
            audioSource.panStereo = 0f;
            audioSource.volume = 0f;
            dialogNode = null;
        }
    }

    private float CalcPan(int dialogID)
    {
        // The cached node is replaced by a name lookup only when the owner's recording channel no
        // longer matches it.
        if (!dialogNode || dialogNode.name != "D_" + dialogID.ToString())
        {
            dialogNode = GameObject.Find("D_" + dialogID.ToString());
        }

        float startX = 0;
        float endX = lineRight.transform.localPosition.x;

        float localX = dialogNode.transform.localPosition.x;
        
        // Distance from the centre as a fraction of the right line's x: with the right line at 5,
        // x -0.3 gives 0.06 and pans -0.06, while x 2 gives 0.4, beyond realisticPanRange, and
        // pans to 1.
        float toMiddleLength = CalcInnerPointRate(startX, endX, Mathf.Abs(localX));

        float ret = 0;

        if (toMiddleLength < Parameter.realisticPanRange)
        {
            if (localX < 0)
            {
                ret = -toMiddleLength;
            }
            else
            {
                ret = toMiddleLength;
            }
        }
        else
        {
            if (localX < 0)
            {
                ret = -1;
            }
            else
            {
                ret = 1;
            }
        }

        return ret;
    }

    private float CalcInnerPointRate(float startX, float endX, float innerX)
    {
        return (innerX - startX) / (endX - startX);
    }

    private float CalcVolume(int dialogID)
    {
        float engagement = Parameter.engagement[localPlayerID, dialogID];
        float range = Parameter.volumeMaxm - Parameter.volumeMinm;
        float min = Parameter.volumeMinm;
        // Maps engagement to 0.25..1.0, then eases it along 1-sqrt(1-v^2) with v =
        // volume/threshold; engagement 0.25 gives 0.4375, v ≈ 0.46 and a result ≈ 0.11, and above
        // the threshold the maximum is used.
        float clampVolume = Mathf.Clamp(range * engagement + min, 0f, 1f);
        float threshold = Parameter.volumeMaxmThreshold;
        float ret;
        if (clampVolume <= threshold)
        {
            float normalVolume = clampVolume / threshold;
            ret = 1f - Mathf.Sqrt(1f - Mathf.Pow(normalVolume, 2f));
        }
        else
        {
            ret = Parameter.volumeMaxm;
        }

        return ret;        
    }
}
