/*
 * Holds application-wide state as static fields: the engagement table indexed by actor number and
 * channel ID, per-player channel and speaking arrays, per-channel flags, and tuning values read by
 * the node, edge, logger and audio components. The instance's Awake fills player names, fills
 * empty Photon server settings from static defaults and builds the colour palette. When someone
 * joins, the master client sends that player its engagement table row by row and then its channel
 * arrays. The RPC handlers copy them into the statics within the receiving arrays' bounds.
 */
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

public class Parameter : MonoBehaviourPunCallbacks
{
    private void Awake()
    {
        // Done in Awake so names, server settings and palette exist before any scene component's
        // Start uses them.
        SetInitialPlayerName();
        CheckPhotonServerSettings();
        SetColor();
    }

    //各プレイヤー固有のIDをセット
    private void SetInitialPlayerName()
    {
        for (int i = 0; i < playerName.Length; i++)
        {
            // Spells the index digit by digit, so i 12 becomes "# 1 2"; there is one name per
            // player row, 21 in all.
            playerName[i] = "# " + string.Join(" ", i.ToString().ToCharArray());
        }
        Debug.Log("SetInitialPlayerName done!");
    }

    private void CheckPhotonServerSettings()
    {
        var settings = Resources.Load<ServerSettings>("PhotonServerSettings");
        if (settings == null)
        {
            Debug.LogError("PhotonServerSettings が Resources に見つかりません．");
            return;
        }

        // Each of the three settings is filled only when empty, so values already in the settings
        // asset take precedence over the static defaults.
        if (string.IsNullOrEmpty(settings.AppSettings.AppIdRealtime))
        {
            settings.AppSettings.AppIdRealtime = appIdPun;
            Debug.Log("AppIdRealtime を設定しました: " + appIdPun);
        }
        else
        {
            Debug.Log("AppIdRealtime は既に設定されています: " + settings.AppSettings.AppIdRealtime);
        }

        if (string.IsNullOrEmpty(settings.AppSettings.AppIdVoice))
        {
            settings.AppSettings.AppIdVoice = appIdVoice;
            Debug.Log("AppIdVoice を設定しました: " + appIdVoice);
        }
        else
        {
            Debug.Log("AppIdVoice は既に設定されています: " + settings.AppSettings.AppIdVoice);
        }

        if (string.IsNullOrEmpty(settings.AppSettings.FixedRegion))
        {
            settings.AppSettings.FixedRegion = fixedRegion;
            Debug.Log("FixedRegion を設定しました: " + fixedRegion);
        }
        else
        {
            Debug.Log("FixedRegion は既に設定されています: " + settings.AppSettings.FixedRegion);
        }
    }

    /// <summary>
    /// Replaces the 32-slot array with exactly 32 colours; EdgeManager picks one by channel ID
    /// modulo this length.
    /// </summary>
    private void SetColor()
    {
        //色のセットを変えようとしてる場合ここでconstを変えるのとプレハブを見た目・名前次第で追加する必要
        //この色はEdgeManagerにも登場する
        color = new Color32[]
        {
            new Color32(74, 102, 220, 255),    // ブルー
            new Color32(255, 99, 71, 255),     // レッド
            new Color32(66, 111, 213, 255),    // ディープブルー
            new Color32(163, 60, 206, 255),    // パープル
            new Color32(125, 236, 48, 255),    // グリーン
            new Color32(54, 147, 187, 255),    // フレッシュブルー
            new Color32(255, 210, 0, 255),     // ゴールド
            new Color32(181, 251, 42, 255),    // ライムグリーン
            new Color32(8, 243, 137, 255),     // ミントグリーン
            new Color32(226, 21, 140, 255),    // パッションピンク
            new Color32(115, 82, 205, 255),    // ダークバイオレット
            new Color32(0, 236, 172, 255),     // ターコイズ
            new Color32(195, 90, 210, 255),    // パープルピンク
            new Color32(32, 221, 87, 255),     // グリーンアップル
            new Color32(240, 128, 232, 255),   // ピンクライラック
            new Color32(138, 63, 204, 255),    // バイオレットブルー
            new Color32(230, 123, 229, 255),   // モーブピンク
            new Color32(94, 94, 211, 255),     // ネイビーブルー
            new Color32(255, 58, 162, 255),    // フューシャ
            new Color32(248, 115, 204, 255),   // コーラルピンク
            new Color32(0, 215, 198, 255),     // アクアマリン
            new Color32(199, 21, 133, 255),    // プラム
            new Color32(20, 184, 201, 255),    // スカイブルー
            new Color32(255, 119, 37, 255),    // サンオレンジ
            new Color32(253, 20, 147, 255),    // フューシャピンク
            new Color32(221, 114, 217, 255),   // オーキッドピンク
            new Color32(255, 139, 2, 255),     // ヴィヴィッドオレンジ
            new Color32(255, 174, 0, 255),     // アンバー
            new Color32(69, 124, 192, 255),    // アイスブルー
            new Color32(255, 100, 178, 255),   // ローズピンク
            new Color32(221, 232, 20, 255),    // チャートルースイエロー
            new Color32(255, 182, 193, 255),   // ライトピンク
        };
    }

    //マスタークライアントが新規参加者へエンゲージメントとチャネル情報を送る
    public override void OnPlayerEnteredRoom(Player newPlayer)
    {
        if (PhotonNetwork.IsMasterClient)
        {
            // Sends each of the 21 rows as its own RPC of 129 floats, addressed only to the new
            // player, then the three channel arrays in one RPC.
            float[] rowArray = new float[engagement.GetLength(1)];
            for (int row = 0; row < engagement.GetLength(0); row++)
            {
                for (int c = 0; c < rowArray.Length; c++)
                {
                    rowArray[c] = engagement[row, c];
                }
                photonView.RPC(nameof(SyncEngagement), newPlayer, row, rowArray);
            }
            photonView.RPC(nameof(SyncChannelInfo), newPlayer, recordingChannel, interestChannel, targetChannel);
        }
    }

    [PunRPC]
    private void SyncEngagement(int row, float[] rowArray)
    {
        // Ignores a missing array or a row outside the local table and copies only as many columns
        // as both sides have, so differing table sizes cannot overrun.
        if (rowArray == null || row < 0 || row >= engagement.GetLength(0)) return;

        int columnCount = Mathf.Min(rowArray.Length, engagement.GetLength(1));
        for (int c = 0; c < columnCount; c++)
        {
            engagement[row, c] = rowArray[c];
        }
    }

    [PunRPC]
    private void SyncChannelInfo(int[] recArray, int[] intArray, int[] tarArray)
    {
        if (recArray == null || intArray == null || tarArray == null) return;

        // Copies only the player count that all six arrays share, which is 21 when every array has
        // its default size.
        int playerCount = Mathf.Min(recArray.Length, intArray.Length, tarArray.Length,
            recordingChannel.Length, interestChannel.Length, targetChannel.Length);
        for (int p = 0; p < playerCount; p++)
        {
            recordingChannel[p] = recArray[p];
            interestChannel[p] = intArray[p];
            targetChannel[p] = tarArray[p];
        }
    }

    public static string appIdPun = "YOUR_PUN_APP_ID";
    public static string appIdVoice = "YOUR_VOICE_APP_ID";
    public static string fixedRegion = "jp";
    
    /// <summary>
    /// Zero means not in the channel: edges collapse and voices are muted at 0, and any nonzero
    /// value counts as joined.
    /// </summary>
    public static float[,] engagement = new float[21, 129];//行エンゲージメント(プレイヤー数[+更新時]，チャネル数)
    public static string[] playerName = new string[21];//プレイヤー名
    public static bool[] isSecretChannel = new bool[129];//チャネルをプレイヤーたちに見えないようにするかのフラグ
    public static int[] interestChannel = new int[21];//初期値は-1，各プレイヤーが現在興味のあるチャネル(プレイヤー数[+更新時])
    public static int[] recordingChannel = new int[21];//初期値は0，各プレイヤーが現在発話しているチャネル(プレイヤー数[+更新時])
    public static int[] targetChannel = new int[21];//初期値は-1，各プレイヤーが注視しているチャネル(プレイヤー数[+更新時])
    public static bool[] isSpeaking = new bool[21];//初期値はfalse，各プレイヤーが発話中かどうか(プレイヤー数[+更新時])

    public static int dialogNodeDisplayLimit = 32;//表示できるチャネルノードの最大数
    public static int dialogNodeUndeletableLimit = 0;//削除しないチャネルノードの上限数
    public static int joinableChannelLimit = 32;//各プレイヤーが同時に参加できるチャネルの最大数
    public static int joinablePlayerLimitPerChannel = 32;//1つのチャネルに参加できるプレイヤーの最大数

    public static bool isCsvLogging = false;//CSVをロギングするかのフラグ．trueでロギング
    public static bool isDebugEchoMode = false;//発話時に自分の声をエコーバックするかのフラグ．trueでエコーバック

    public static float engagementMinm = 0.001f;//エンゲージメント値を0～1に正規化したとき"0"となる元の範囲で用いる最小値
    public static float engagementMaxm = 1f;//エンゲージメント値を0～1に正規化したとき"1"となる元の範囲で用いる最大値

    /// <summary>
    /// With these defaults EdgeManager's widths run from 0.1 at engagement 0 to 4.1 at 1.
    /// </summary>
    public static float widthMaxm = 4.1f;//エンゲージメント値で線の太さを正規化したとき"1"となる元の範囲で用いる最大値
    public static float widthMinm = 0.1f;//エンゲージメント値で線の太さを正規化したとき"0"となる元の範囲で用いる最小値
    
    public static Color32[] color = new Color32[32];//色のリスト

    /// <summary>
    /// Read on each logger pass, so changes apply from the next row.
    /// </summary>
    public static float logIntervalSeconds = 1f;//エンゲージメントCSVのログ記録インターバル(秒)
    public static float voiceLogSplitSecond = 20f;//会話L音声CSVのログ記録の分割区切り(秒)
    
    public static float doubleClickTime = 0.3f;//ダブルクリック判定の時間

    /// <summary>
    /// Used as the delay of DialogNodePositionManager's scheduled HoldNode; pointer movement can
    /// start the hold sooner.
    /// </summary>
    public static float longPressTime = 0.3f;//ドラッグのために必要は長押し時間

    public static float scaleFactor = 1.5f;//ドラッグ中のスケール倍率

    /// <summary>
    /// Also the interval at which node scale is recomputed; the new scale shows only at the next
    /// hold or release.
    /// </summary>
    public static float rescaleInterval = 1f;//再リスケールするためのインターバル

    public static float seInterval = 0.1f;//効果音の発生インターバル

    public static bool isMasterClient = false;//今いる端末がマスタークライアントか否か，trueはマスタークライアント，falseはそれ以外(フルーエンシーなどが確実に同期されるマスタークライアントを定義するため)

    public static float engagementInit = 0.25f;//発話を一度でも行うとチャネルエンゲージメントは，このエンゲージメント値を初期値として上書きされる

    /// <summary>
    /// Compared with the level meter value in 0..1; a value exactly at the threshold leaves the
    /// speaking state unchanged.
    /// </summary>
    public static float speakingThreshold = 0.25f;//発話判定の閾値

    /// <summary>
    /// Nodes closer to the centre than this fraction of the right line's x get proportional pan;
    /// farther ones pan fully left or right.
    /// </summary>
    public static float realisticPanRange = 0.1f;//擬似的な左右定位効果の範囲

    public static float volumeMaxm = 1.0f;//最大音量

    public static float volumeMinm = 0.25f;//最小音量

    /// <summary>
    /// With volume 0.25 to 1.0 and this threshold, engagement 0.25 yields about 0.11, and
    /// engagement above about 0.934 maps past 0.95 and plays at full volume.
    /// </summary>
    public static float volumeMaxmThreshold = 0.95f;//音量が最大になる閾値

    /// <summary>
    /// DialogNodePositionManager sets this to 0 during its simulated click and then restores it.
    /// </summary>
    public static float volumeSizeSE = 0.25f;//SEが鳴る大きさ

    public static float reverbSizeSE = 1.0f;//SEにリバーブが適用される大きさ

    public static float reverbSizeVoice = 0.1f;//音声にリバーブが適用される大きさ

    public static bool isLocalPlayerNodePinned = true;//自分のプレイヤーノードを自分の画面に固定するかどうか

    public static float frameLineTransparency = 0f;//因果ノードフレームラインの[不透明度]

    /// <summary>
    /// 0 lets anyone drag any dialog node; any other value allows dragging only in a channel where
    /// the local player has nonzero engagement.
    /// </summary>
    public static int dialogNodeArrangeMode = 1;//因果ノードの表示モード

    public static float animationMoveDuration = 0.5f;//因果ノードをフレームラインに戻す際のスムーズな移動速度
}
