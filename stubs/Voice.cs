// Stand-in for Photon Voice 2 (Photon.Voice.Unity, Photon.Voice.PUN) and the microphone device. No sound is
// captured or played: the level that the runner's `mic` command sets stands for the microphone, a Recorder
// sends its level through the relay to the same view on the other clients, and their Speaker "plays" it.
using Photon.Pun;
using UnityEngine;

namespace StandIn
{
    public static class Devices
    {
        // The microphone's average amplitude (the runner's `mic` command).
        public static float MicLevel;
    }
}

namespace Photon.Voice.Unity
{
    public class LevelMeter
    {
        public float CurrentAvgAmp { get; internal set; }
    }

    public class Recorder : MonoBehaviour
    {
        float sent;
        public bool DebugEchoMode { get; set; }
        public LevelMeter LevelMeter { get; } = new LevelMeter();
        public bool IsCurrentlyTransmitting => enabled && LevelMeter.CurrentAvgAmp > 0;

        void Update() => Transmit(StandIn.Devices.MicLevel);
        void OnDisable() => Transmit(0f);

        void Transmit(float level)
        {
            LevelMeter.CurrentAvgAmp = level;
            if (GetComponent<Speaker>() is { } speaker) speaker.level = DebugEchoMode ? level : 0f;
            if (level == sent || GetComponent<PhotonView>() is not { } view || PhotonNetwork.LocalPlayer == null) return;
            sent = level;
            PhotonNetwork.SendVoice(view, level);
        }
    }

    public class Speaker : MonoBehaviour
    {
        internal float level;
        public bool IsPlaying => enabled && level > 0;
    }
}

namespace Photon.Voice.PUN
{
    using Photon.Voice.Unity;

    public class PhotonVoiceView : MonoBehaviour
    {
        public bool IsRecording => GetComponent<Recorder>() is { } r && r.IsCurrentlyTransmitting;
        public bool IsSpeaking => GetComponent<Speaker>() is { } s && s.IsPlaying;
    }
}
