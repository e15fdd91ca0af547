/*
 * Checks player nodes, names, voice and channel creation as other clients see them, by driving
 * Client processes through the Room harness. Clients join in order, and the first one is master.
 * Most tests act on one client and read another client's display, polling with Until or Wait until
 * the change has crossed the relay, and they read Log for printed messages. Positions are display
 * coordinates: each client's own node sits at (0, -3) by default, and other players' nodes are
 * laid out by actor number.
 */
using System;
using System.Text.RegularExpressions;
using Xunit;
using static Client;

// J1-J9, J29, J30: room, Parameter, player nodes, voice, creating channels. Clients A, B, C are actors 1, 2, 3.
public class PlayerTests
{
    [Fact]
    public void J1_Clients_join_one_room_and_only_the_master_shows_the_clown_until_it_quits()
    {
        using var room = new Room();
        var a = room.Join();
        var b = room.Join();
        // Both clients see each other before the clown checks, so both displays are current.
        a.Until("P_2", "P_2 x=");
        b.Until("P_1", "P_1 x=");
        // Only A, the first to join, shows Clown. After A quits, B shows it and A's P_1 is gone
        // from B.
        Assert.NotNull(a.Line("Clown"));
        Assert.Null(b.Line("Clown"));
        a.Do("quit");
        b.Until("Clown", l => l != null);
        b.Gone("P_1");
    }

    [Fact]
    public void J2_Parameter_fills_empty_settings_names_players_and_sets_the_colour_table()
    {
        using var room = new Room();
        var a = room.Join();
        // Each of these settings is logged as filled. The node label "# 1" is the default name
        // taken from the actor number.
        foreach (var key in new[] { "AppIdRealtime", "AppIdVoice", "FixedRegion" }) Assert.Contains(key + " を設定しました", a.Log);
        Assert.Contains("TagBottom x=0.00 y=-3.80 scale=1.00 text=\"# 1\"", a.Line("P_1"));
        // A double-click on its own node makes D_1 at y -1 on A within five seconds.
        a.Do("click P_1 left 2");
        a.Until("D_1", "y=-1.00", 5);
        Assert.Contains("image=(255,99,71,255)", a.Line("D_1").Split('\n')[0]);
    }

    [Fact]
    public void J3_The_master_sends_engagement_and_channels_to_a_newcomer()
    {
        using var room = new Room();
        var a = room.Join();
        // A alone makes D_1, drags it to x 4 to change engagement and records into it, all before
        // B exists.
        a.Do("click P_1 left 2", "wait 0.3", "drag D_1 4", "wait 1", "click D_1 right");
        var onA = a.Until("P_1", "image=(255,99,71,255)");
        float width = Num(a.Line("D_1"), "width", "Edge_1");
        var b = room.Join();
        // One snapshot must show B receiving the same Edge_1 width, P_1 in the channel colour, and
        // D_1 within 0.05 of P_1's x.
        b.Wait(d => Block(d, "D_1") is { } d1 && Num(d1, "width", "Edge_1") == width
            && Block(d, "P_1") is { } p1 && p1.Contains("image=(255,99,71,255)") && Math.Abs(Num(d1, "x") - Num(p1, "x")) < 0.05);
    }

    [Fact]
    public void J4_Nodes_are_named_by_actor_with_own_name_below_others_above_and_initials_in_the_centre()
    {
        using var room = new Room();
        var a = room.Join();
        room.Join();
        // A's own name goes in TagBottom with TagTop left empty, and another player's name goes in
        // TagTop. TagCenter shows initials: "# 2" becomes "#2", and "Taro Yamada" later becomes
        // "TY".
        var own = a.Until("P_1", "TagCenter");
        var other = a.Until("P_2", "TagCenter");
        Assert.Contains("text=\"# 1\"", Sub(own, "TagBottom"));
        Assert.Contains("text=\"\"", Sub(own, "TagTop"));
        Assert.Contains("text=\"# 2\"", Sub(other, "TagTop"));
        Assert.Contains("text=\"#2\"", Sub(other, "TagCenter"));
        Assert.DoesNotContain("ActorNumber", a.Show());
    }

    [Fact]
    public void J5_An_edited_name_reaches_every_client_and_later_joiners()
    {
        using var room = new Room();
        var a = room.Join();
        var b = room.Join();
        // While the editor is open, the button shows the check sprite in its edit colour and
        // NamePanel is not shown.
        a.Do("press NameEditButton");
        var editing = a.Until("NameEditor", "sprite=check");
        Assert.DoesNotContain("NamePanel", editing);
        Assert.Contains("image=(27,183,120,255)", Sub(editing, "NameEditButton"));
        a.Do("type NameInputField Taro Yamada", "press NameEditButton");
        Assert.Contains("text=\"TY\"", Sub(a.Until("P_1", "Taro Yamada"), "TagCenter"));
        Assert.Contains("text=\"Taro Yamada\"", Sub(a.Line("NameEditor"), "NameLabel"));
        b.Until("P_1", "TagTop x=-5.09 y=3.80 scale=1.00 text=\"Taro Yamada\"");
        // C joins after the edit and still receives the name.
        var c = room.Join();
        c.Until("P_1", "text=\"TY\"");
        // B saves an empty name, A shows B's TagTop empty, and B's log contains no Error.
        b.Do("press NameEditButton", "type NameInputField", "press NameEditButton");
        a.Until("P_2", "TagTop x=-3.64 y=3.80 scale=1.00 text=\"\"");
        Assert.DoesNotContain("Error", b.Log);
    }

    [Fact]
    public void J6_A_node_takes_the_colour_of_the_channel_it_records_into()
    {
        using var room = new Room();
        var a = room.Join();
        var b = room.Join();
        // Nodes start white. A recording into D_1 gives P_1 the channel colour on B, and a second
        // right-click turns it white again.
        Assert.Contains("P_1 x=0.00 y=-3.00 scale=1.00 image=(255,255,255,255)", a.Line("P_1"));
        a.Do("click P_2 left 2", "wait 0.3", "click D_1 right");
        b.Until("P_1", "image=(255,99,71,255)");
        a.Do("wait 0.4", "click D_1 right");
        b.Until("P_1", "image=(255,255,255,255)");
    }

    [Fact]
    public void J7_Own_node_is_pinned_others_sit_by_actor_and_an_unpinned_drag_holds_and_sounds()
    {
        using var room = new Room();
        var a = room.Join();
        room.Join();
        room.Join();
        Assert.Contains("P_1 x=0.00 y=-3.00", a.Line("P_1"));
        // Other players' nodes sit at -8 + 16/11 × k: actor 2 at -8 + 4.364 ≈ -3.64 and actor 3 at
        // ≈ -2.18, checked to two decimals.
        Assert.Equal(-8 + 16f / 11 * 3, Num(a.Until("P_2", "P_2"), "x"), 2);
        Assert.Equal(-8 + 16f / 11 * 4, Num(a.Until("P_3", "P_3"), "x"), 2);
        // While pinned, a drag leaves P_1 at (0, -3).
        a.Do("drag P_1 5", "wait 0.6");
        Assert.Contains("P_1 x=0.00 y=-3.00 scale=1.00", a.Line("P_1"));
        // Once unpinned, P_1 is held at scale 1.5, and a drag toward 20 ends at x 8 with scale 1.
        a.Do("press PinnedButton", "drag P_1 20", "wait 0.3");
        Assert.Contains("scale=1.50", a.Line("P_1"));
        a.Do("wait 0.6");
        Assert.Contains("P_1 x=8.00 y=-3.00 scale=1.00", a.Line("P_1"));
        foreach (var clip in new[] { "seHold", "seDrag", "seRelease" }) Assert.Contains("PlayOneShot P_1/Audio " + clip, a.Log);
        int holds = Regex.Matches(a.Log, "seHold").Count;
        // A plain click followed by a drag adds exactly one seHold. Show returns only after the
        // client answers a command sent after the drag, so Log is read after that reply.
        a.Do("click P_1", "wait 0.4", "drag P_1 8", "wait 0.6");
        a.Show();
        Assert.Equal(holds + 1, Regex.Matches(a.Log, "seHold").Count);
    }

    [Fact]
    public void J8_The_microphone_level_drives_the_meter_the_speaking_ring_and_remote_volume()
    {
        using var room = new Room();
        var a = room.Join();
        var b = room.Join();
        // Mic level 0.04 while recording puts LevelMeter at 0.60, shows A's SpeakingRing, and
        // gives B a volume near 0.11.
        a.Do("click P_2 left 2", "wait 0.3", "click D_1 right", "mic 0.04");
        a.Until("LevelMeter", "value=0.60");
        a.Until("P_1", "SpeakingRing");
        var p1 = b.Until("P_1", l => l != null && l.Contains("SpeakingRing") && Num(l, "volume") > 0);
        Assert.Equal(0.11f, Num(p1, "volume"), 2);
        a.Do("click P_2 left 2");
        b.Until("D_2", "D_2 x=");
        // With D_1 at x 6 and D_2 at x -6 on B, the pan follows the x of A's recording channel: 1
        // for D_1, then -1 once A records into D_2.
        b.Do("wait 1", "drag D_1 6", "wait 1", "drag D_2 -6", "wait 1");
        b.Until("P_1", "pan=1.00");
        a.Do("click D_2 right");
        b.Until("P_1", "pan=-1.00");
        // A switches recording back to D_1 and silences the mic, so the ring goes, the meter reads
        // 0 and A's own node shows audio=off.
        a.Do("wait 0.4", "click D_1 right");
        a.Do("mic 0");
        b.Until("P_1", l => !l.Contains("SpeakingRing"));
        a.Until("LevelMeter", "value=0.00");
        Assert.Contains("audio=off", a.Line("P_1"));
        // Debug echo mode gives A's own node an audio volume while it keeps D_1's colour.
        a.Do("press DebugEchoModeButton");
        a.Until("P_1", "P_1 x=0.00 y=-3.00 scale=1.00 image=(255,99,71,255) audio volume");
        Assert.Contains("Debug Echo Mode が True になりました", a.Log);
        // Once B leaves D_1, where A records, B hears A at volume 0.
        b.Do("click D_1 left 2");
        b.Until("P_1", "audio volume=0.00");
    }

    [Fact]
    public void J9_A_double_click_creates_a_channel_through_the_master_within_the_limit()
    {
        using var room = new Room();
        var a = room.Join();
        var b = room.Join();
        // A's request makes D_1 on B with Edge_2 ending at B's own node at (0, -3) and a white
        // inner circle.
        a.Do("click P_2 left 2");
        var d1 = b.Until("D_1", "D_1 x=");
        Assert.Contains("-(0.00,-3.00)", Sub(d1, "Edge_2"));
        Assert.Contains("image=(255,255,255,255)", Sub(d1, "InnerCircle"));
        b.Do("click P_1 left 2");
        a.Until("D_2", "D_2 x=");
        b.Until("D_2", "D_2 x=");
        a.Do("keys LeftShift", "click P_2 left 2", "keys");
        b.Until("D_3", l => l != null && Sub(l, "InnerCircle").Contains("image=(0,0,0,255)"));
        // Index 1 on the shared dropdown reaches B. B leaves D_1 but is still in D_2 and D_3, so
        // its next creation is refused with the logged message and no D_4 appears on A.
        a.Do("choose ChannelLimitDropdown 1");
        b.Until("ChannelLimitDropdown", "option=1");
        b.Do("click D_1 left 2", "wait 0.5", "click P_1 left 2");
        b.WaitLog("多重参与制限により新しい対話場を生成できません");
        Assert.Null(a.Line("D_4"));
    }

    [Fact]
    public void J29_Each_player_node_gets_one_random_colour_shared_by_all_clients()
    {
        using var room = new Room();
        var a = room.Join();
        var b = room.Join();
        // The renderer token of P_1 on A, whatever its value, must appear unchanged on B and on
        // the later joiner C.
        var colour = System.Text.RegularExpressions.Regex.Match(a.Line("P_1"), @"renderer=\S+").Value;
        Assert.Contains(colour, b.Until("P_1", colour));
        var c = room.Join();
        Assert.Contains(colour, c.Until("P_1", colour));
    }

    [Fact]
    public void J30_Pointers_show_recording_on_the_own_client_and_playing_on_the_others()
    {
        using var room = new Room();
        var a = room.Join();
        var b = room.Join();
        a.Do("mic 0.01");
        // Mic input shows PointerUp without PointerDown on A's own display and PointerDown without
        // PointerUp on B. Silencing the mic removes both.
        Assert.DoesNotContain("PointerDown", a.Until("P_1", "PointerUp"));
        Assert.DoesNotContain("PointerUp", b.Until("P_1", "PointerDown"));
        a.Do("mic 0");
        b.Until("P_1", l => !l.Contains("Pointer"));
        Assert.DoesNotContain("Pointer", a.Line("P_1"));
    }
}
