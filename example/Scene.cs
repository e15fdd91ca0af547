// The host's part: the scene and the two prefabs that Unity would load, built in code with only the objects and
// fields that the scripts look up or bind, wired as the inspector would. Clips, sprites and materials are blank
// placeholders.
using System.Collections.Generic;
using System.Reflection;
using Photon.Pun;
using Photon.Voice.PUN;
using Photon.Voice.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.CrossPlatformInput;

/// <summary>
/// Build is the only public member. It registers the server settings and the prefab pool, and it
/// wakes every scene script once it finishes.
/// </summary>
public static class Scene
{
    /// <summary>
    /// One Material instance is assigned to the dotlineMaterial field of every EdgeManager in every
    /// dialog node the pool builds, so all those edges start from the same object.
    /// </summary>
    static readonly Material dotline = new Material { name = "dotline" };

    /// <summary>
    /// The connection settings and the prefab pool are registered first. Then each scene root is
    /// built inactive, and all roots are activated at the end, so every field below is wired before
    /// any script's Awake or OnEnable runs.
    /// </summary>
    public static void Build(int port)
    {
        var settings = new ServerSettings { name = "PhotonServerSettings" };
        // The relay is reached on localhost at the port from the command line, the same port
        // Program hands to the Relay in server mode.
        settings.AppSettings.Server = "localhost";
        settings.AppSettings.Port = port;
        // The settings are stored under the exact path that Resources.Load must be called with;
        // the stub Resources gives null for any other path.
        Resources.Add("PhotonServerSettings", settings);
        // Network instantiation of prefabs goes through Pool below, which builds each instance in
        // code since no prefab assets exist.
        PhotonNetwork.PrefabPool = new Pool();

        var roots = new List<GameObject>();
        // Every root is created inactive and recorded. In the stub engine, AddComponent on an
        // active object wakes the new script at once, before this method could assign its fields.
        GameObject Root(string name)
        {
            var g = Obj(name, null);
            g.SetActive(false);
            roots.Add(g);
            return g;
        }

        var camera = Root("Main Camera");
        camera.AddComponent<Camera>();
        camera.AddComponent<AudioListener>();

        var canvas = Root("Canvas");
        canvas.AddComponent<Canvas>();
        var c = canvas.transform;
        var lines = new Dictionary<string, GameObject>();
        // The six frame lines sit at x ±8 and at y ±3 and ±1. They are kept by name in lines so
        // the System scripts below can be handed the same transforms and objects.
        foreach (var (name, x, y) in new[] { ("LineLeft", -8f, 0f), ("LineRight", 8f, 0f), ("LineTop", 0f, 3f),
                     ("LineMiddleTop", 0f, 1f), ("LineMiddleBottom", 0f, -1f), ("LineBottom", 0f, -3f) })
        {
            var line = lines[name] = Obj(name, c, x, y);
            line.AddComponent<Image>();
            line.AddComponent<SystemFrameLineTransparencyManager>();
        }
        Obj("LevelMeter", c, 0, -4.5f).AddComponent<Slider>();
        // Clown is inactive under an active canvas, so the stub GameObject.Find cannot reach it,
        // because Find only returns objects active in the hierarchy; the generator's field holds
        // the only reference.
        var clown = Obj("Clown", c, -7, 4.5f);
        clown.AddComponent<Image>();
        clown.SetActive(false);

        var system = Root("System");
        system.AddComponent<Parameter>();
        // Scene PhotonViews get the fixed ViewIDs 1, 2 and 3, each on a different object; the
        // prefabs' PhotonViews get none here.
        system.AddComponent<PhotonView>().ViewID = 1;
        system.AddComponent<PlayerNodeGenerator>().clown = clown;
        var arrange = system.AddComponent<SystemArrangeDialogNodePosition>();
        arrange.lineLeft = lines["LineLeft"].transform;
        arrange.lineRight = lines["LineRight"].transform;
        arrange.lineMT = lines["LineMiddleTop"].transform;
        arrange.lineMB = lines["LineMiddleBottom"].transform;
        var counter = system.AddComponent<SystemCounterManager>();
        // The counters take the label objects, not the TextMeshProUGUI components that Label
        // returns.
        counter.tagPlayer = Label("PlayerCounter", c, -7, -4.5f).gameObject;
        counter.tagDialog = Label("DialogCounter", c, -6, -4.5f).gameObject;
        counter.lineTop = lines["LineTop"];
        counter.lineBottom = lines["LineBottom"];
        counter.lineMT = lines["LineMiddleTop"];
        counter.lineMB = lines["LineMiddleBottom"];
        var indicator = system.AddComponent<SystemChannelIndicatorManager>();
        // The indicators sit at x 6 and 7 on the bottom row (y -4.5). Indicator returns the outer
        // object for picRec or picInt and fills the inner, outer and label fields through out
        // arguments.
        indicator.picRec = Indicator("RecordingIndicator", c, 6, out indicator.picRecInner, out indicator.picRecOuter, out indicator.tagRec);
        indicator.picInt = Indicator("InterestIndicator", c, 7, out indicator.picIntInner, out indicator.picIntOuter, out indicator.tagInt);
        system.AddComponent<SystemPlayerNameCsvLogger>();

        var nameEditor = Obj("NameEditor", c, -3, -4.5f);
        nameEditor.AddComponent<PhotonView>().ViewID = 2;
        var names = nameEditor.AddComponent<SystemPlayerNameInputFieldManager>();
        names.pen = new Sprite { name = "pen" };
        names.check = new Sprite { name = "check" };
        names.namePanel = Obj("NamePanel", nameEditor.transform);
        names.nameLabel = Label("NameLabel", names.namePanel.transform, 0, 0);
        names.inputField = Obj("NameInputField", nameEditor.transform).AddComponent<TMP_InputField>();
        var edit = Obj("NameEditButton", nameEditor.transform, 1.5f, 0);
        names.image = edit.AddComponent<Image>();
        // The edit button's click calls the name manager's OnClick directly; the stub Button runs
        // it only when onClick.Invoke is called.
        edit.AddComponent<Button>().onClick.AddListener(names.OnClick);

        // The option board starts at x 20, the same spot as anchorOut, while anchorIn lies at x 4.
        var board = Obj("OptionBoard", c, 20, 0);
        var options = board.AddComponent<SystemOptionBoardController>();
        // The open button sits on the canvas rather than on the board, while the close button is a
        // child of the board and moves with it.
        options.openButton = Obj("OptionOpenButton", c, 7.5f, 4.5f).AddComponent<Button>();
        options.closeButton = Obj("OptionCloseButton", board.transform, 3, 4).AddComponent<Button>();
        options.anchorIn = Obj("OptionAnchorIn", c, 4, 0).transform;
        options.anchorOut = Obj("OptionAnchorOut", c, 20, 0).transform;
        // The three bool buttons stack at y 3, 2 and 1 on the board, above the slider at 0 and the
        // dropdowns at -1 and -2.
        BoolButton(board.transform, "CsvLoggingButton", "isCsvLogging", 3);
        BoolButton(board.transform, "DebugEchoModeButton", "isDebugEchoMode", 2);
        BoolButton(board.transform, "PinnedButton", "isLocalPlayerNodePinned", 1);
        var slider = Obj("FrameLineSlider", board.transform, 0, 0);
        var sliderBinder = slider.AddComponent<UtilitySliderValueBinderFloat>();
        // Binder fields are set by reflection, by name. A name with no matching field makes
        // GetField return null and the SetValue call throw, which ends Build.
        Set(sliderBinder, "parameterName", "frameLineTransparency");
        Set(sliderBinder, "targetSlider", slider.AddComponent<Slider>());
        Set(sliderBinder, "valueDisplayText", Label("Label", slider.transform, 1, 0));
        var arrangeMode = Dropdown(board.transform, "ArrangeModeDropdown", -1, "None", "Location", "Serial");
        var arrangeBinder = arrangeMode.gameObject.AddComponent<UtilityDropdownValueBinderInt>();
        Set(arrangeBinder, "parameterName", "dialogNodeArrangeMode");
        Set(arrangeBinder, "tmpDropdown", arrangeMode);
        // The dropdown holds six labels, so its value is an index from 0 to 5, not the number
        // shown; for example, index 3 shows "8".
        var limit = Dropdown(board.transform, "ChannelLimitDropdown", -2, "1", "2", "4", "8", "16", "32");
        // This is the only binder object given its own PhotonView.
        limit.gameObject.AddComponent<PhotonView>().ViewID = 3;
        var limitBinder = limit.gameObject.AddComponent<UtilityDropdownValueBinderIntPhotonRPC>();
        Set(limitBinder, "parameterName", "joinableChannelLimit");
        Set(limitBinder, "tmpDropdown", limit);

        // The developer panel mirrors the option board on the left, starting at its anchorOut x
        // -20 with anchorIn at x -4; it gets no open button here.
        var developer = Obj("DeveloperPanel", c, -20, 0);
        var dev = developer.AddComponent<SystemDeveloperModeController>();
        dev.closeButton = Obj("DeveloperCloseButton", developer.transform, 3, 4).AddComponent<Button>();
        dev.anchorIn = Obj("DeveloperAnchorIn", c, -4, 0).transform;
        dev.anchorOut = Obj("DeveloperAnchorOut", c, -20, 0).transform;

        var rig = Root("MobileControlRig");
        // The joystick child is created before the rig script is added, so it is already in place
        // when that script wakes at activation.
        Obj("MobileJoystick", rig.transform);
        rig.AddComponent<MobileControlRig>();

        // Roots wake in creation order: camera, canvas, System, then the rig. SetActive wakes a
        // subtree parent first, so the name editor, option board and developer panel, being
        // children of Canvas, wake before the System scripts.
        foreach (var root in roots) root.SetActive(true);
    }

    /// <summary>
    /// Every object gets a RectTransform. Because SetParent keeps the local position, x and y are
    /// local to the parent; with the stub's translation-only positions, the close button at (3, 4)
    /// under the board at (20, 0) ends up at world (23, 4).
    /// </summary>
    static GameObject Obj(string name, Transform parent, float x = 0, float y = 0)
    {
        var g = new GameObject(name, typeof(RectTransform));
        if (parent != null) g.transform.SetParent(parent, false);
        g.transform.localPosition = new Vector3(x, y, 0);
        return g;
    }

    static TextMeshProUGUI Label(string name, Transform parent, float x, float y) => Obj(name, parent, x, y).AddComponent<TextMeshProUGUI>();

    /// <summary>
    /// Set searches public and non-public instance fields, so private serialized fields can be
    /// filled.
    /// </summary>
    static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);

    /// <summary>
    /// The outer object gets an Image of its own besides those on its Inner and Outer children, and
    /// all its parts sit at the object's own position.
    /// </summary>
    static GameObject Indicator(string name, Transform parent, float x, out GameObject inner, out GameObject outer, out GameObject label)
    {
        var g = Obj(name, parent, x, -4.5f);
        g.AddComponent<Image>();
        (inner = Obj("Inner", g.transform)).AddComponent<Image>();
        (outer = Obj("Outer", g.transform)).AddComponent<Image>();
        label = Label("Label", g.transform, 0, 0).gameObject;
        return g;
    }

    /// <summary>
    /// Button, Image and label share one object placed at height y on the board, and the binder is
    /// handed each of them by field name.
    /// </summary>
    static void BoolButton(Transform board, string name, string parameter, float y)
    {
        var g = Obj(name, board, 0, y);
        var binder = g.AddComponent<UtilityButtonValueBinder>();
        Set(binder, "parameterName", parameter);
        Set(binder, "toggleButton", g.AddComponent<Button>());
        Set(binder, "targetImage", g.AddComponent<Image>());
        Set(binder, "valueDisplayText", Label("Label", g.transform, 1, 0));
    }

    /// <summary>
    /// Options are appended to the list directly, so the stub dropdown's value stays 0 and no
    /// change event fires while building.
    /// </summary>
    static TMP_Dropdown Dropdown(Transform board, string name, float y, params string[] options)
    {
        var d = Obj(name, board, 0, y).AddComponent<TMP_Dropdown>();
        foreach (var o in options) d.options.Add(new TMP_Dropdown.OptionData(o));
        return d;
    }

    /// <summary>
    /// A blank clip carries only a name, which is what the stub PlayOneShot prints.
    /// </summary>
    static AudioClip Clip(string name) => new AudioClip { name = name };

    /// <summary>
    /// Prefab roots are not added to roots, so they stay inactive when returned. PUN's prefab pool
    /// contract expects an inactive instance, which PUN activates once its PhotonView is set up.
    /// </summary>
    static GameObject Prefab(string name)
    {
        var g = Obj(name, null);
        g.SetActive(false);
        return g;
    }

    /// <summary>
    /// Each call builds a new player node from scratch; nothing is cached between instances.
    /// </summary>
    static GameObject PlayerNode()
    {
        var g = Prefab("PlayerNode");
        ((RectTransform)g.transform).rect = new Rect(0, 0, 1, 1);
        g.AddComponent<PhotonView>();
        g.AddComponent<Image>();
        // Two AudioSources exist: this one on the root, given to the audio manager, and one on the
        // Audio child for the position manager's sound effects. GetComponent<AudioSource> on the
        // root finds this one, since it is the root's only AudioSource.
        var voice = g.AddComponent<AudioSource>();
        var speaker = g.AddComponent<Speaker>();
        var recorder = g.AddComponent<Recorder>();
        g.AddComponent<PhotonVoiceView>();
        var names = g.AddComponent<PlayerNodeNameManager>();
        names.tagTop = Label("TagTop", g.transform, 0, 0.8f).gameObject;
        names.tagBottom = Label("TagBottom", g.transform, 0, -0.8f).gameObject;
        names.tagCenter = Label("TagCenter", g.transform, 0, 0).gameObject;
        g.AddComponent<ChangeName>();
        g.AddComponent<PlayerNodeColorManager>();
        var position = g.AddComponent<PlayerNodePositionManager>();
        position.audioSourceObject = Obj("Audio", g.transform);
        position.audioSourceObject.AddComponent<AudioSource>();
        position.seHold = Clip("seHold");
        position.seDrag = Clip("seDrag");
        position.seRelease = Clip("seRelease");
        var audio = g.AddComponent<PlayerNodeAudioManager>();
        audio.speaker = speaker;
        audio.recorder = recorder;
        audio.audioSource = voice;
        audio.speakingRing = Obj("SpeakingRing", g.transform);
        audio.speakingRing.AddComponent<Image>();
        g.AddComponent<PlayerNodeClickHandler>();
        g.AddComponent<ActionGenerateDailogNode>();
        g.AddComponent<Renderer>();
        g.AddComponent<ChangeColor>();
        var pointers = g.AddComponent<PointersController>();
        // PointersController's fields are set by reflection, by name, like the binders in Build.
        Set(pointers, "pointerUp", Obj("PointerUp", g.transform, 0, 0.5f));
        Set(pointers, "pointerDown", Obj("PointerDown", g.transform, 0, -0.5f));
        return g;
    }

    static GameObject DialogNode()
    {
        var g = Prefab("DialogNode");
        g.AddComponent<PhotonView>();
        g.AddComponent<Image>();
        g.AddComponent<Rigidbody2D>();
        var se = g.AddComponent<AudioSource>();
        // The loop runs for i from 0 to 20, so every dialog node gets 21 edge children, Edge_0 to
        // Edge_20, each with its own LineRenderer.
        for (int i = 0; i <= 20; i++)
        {
            var edge = Obj("Edge_" + i, g.transform);
            edge.AddComponent<LineRenderer>();
            edge.AddComponent<EdgeManager>().dotlineMaterial = dotline;
        }
        var ring = Obj("Ring", g.transform);
        ring.AddComponent<Image>();
        var inner = Obj("InnerCircle", g.transform);
        inner.AddComponent<Image>();
        var outer = Obj("OuterCircle", g.transform);
        outer.AddComponent<Image>();
        var label = Label("Label", g.transform, 0, 0).gameObject;
        // The one label object serves as both the name manager's nametag and the color manager's
        // indexTag.
        g.AddComponent<DialogNodeNameManager>().nametag = label;
        var color = g.AddComponent<DialogNodeColorManager>();
        color.innerCircle = inner;
        color.outerCircle = outer;
        color.indexTag = label;
        var position = g.AddComponent<DialogNodePositionManager>();
        // The root AudioSource plays the position manager's sound effects; unlike the player node,
        // the dialog node has no second AudioSource.
        position.audioSource = se;
        position.seHold = Clip("seHold");
        position.seDrag = Clip("seDrag");
        position.seRelease = Clip("seRelease");
        g.AddComponent<ActionJoinChannel>();
        g.AddComponent<ActionAdjustEngagement>();
        g.AddComponent<ActionActivateMicrophone>();
        g.AddComponent<ActionDeleteDialogNode>();
        g.AddComponent<DialogNodeClickHandler>();
        g.AddComponent<DialogNodeAudioManager>().ring = ring;
        g.AddComponent<DialogNodePlayerLeaveHandler>();
        g.AddComponent<DialogNodeCsvLogger>();
        return g;
    }

    class Pool : IPunPrefabPool
    {
        public GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation)
        {
            // Any prefab id other than "PlayerNode" builds a dialog node. Rotation is not applied,
            // and since the new object has no parent, setting position sets its local position.
            var g = prefabId == "PlayerNode" ? PlayerNode() : DialogNode();
            g.transform.position = position;
            return g;
        }

        /// <summary>
        /// The stub Object.Destroy tears down a GameObject at once, deactivating its subtree and
        /// detaching it from its parent.
        /// </summary>
        public void Destroy(GameObject gameObject) => Object.Destroy(gameObject);
    }
}
