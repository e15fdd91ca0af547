/*
 * Drives several client processes in one relay room through typed commands and checks the text
 * display each client returns, following channel nodes from creation through joining, recording,
 * dragging and deletion. Each test builds a Room, joins clients in order, sends command scripts
 * with Do, and then polls with Until, Wait or Gone, because an action on one client reaches the
 * others asynchronously. The second J16 test works differently: it builds a node inside the test
 * process, invokes the private Delete by reflection, and sets the static Parameter limit it
 * depends on.
 */
using System;
using System.Reflection;
using Photon.Pun;
using UnityEngine;
using Xunit;
using static Client;

// J10-J17: dialog nodes, joining, microphone channel, engagement, deletion, edges. D_1 is made by A double-clicking P_2.
public class ChannelTests
{
    [Fact]
    public void J10_A_channel_node_shows_its_number_palette_colour_and_secret_look()
    {
        // Disposing the room quits every client process, stops the relay and deletes the shared
        // working directory, so each test starts from an empty room.
        using var room = new Room();
        var a = room.Join();
        var b = room.Join();
        // Holding LeftShift during the first double-click makes D_1 secret. The bare keys command
        // releases the keys, so the second double-click, spaced 0.4 s after the first, makes an
        // open D_2.
        a.Do("keys LeftShift", "click P_2 left 2", "keys", "wait 0.4", "click P_2 left 2");
        // B reads the nodes, so the asserted look is what another member sees. Until polls for up
        // to ten seconds until D_1's block appears.
        var secret = b.Until("D_1", "D_1 x=");
        // The node's own first line carries its channel colour. Sub picks a named child line such
        // as Label or InnerCircle out of the block.
        Assert.Contains("image=(255,99,71,255)", secret.Split('\n')[0]);
        Assert.Contains("text=\"1\" textColor=(255,255,255,255)", Sub(secret, "Label"));
        Assert.Contains("image=(0,0,0,255)", Sub(secret, "InnerCircle"));
        Assert.Contains("image=(0,0,0,255)", Sub(secret, "OuterCircle"));
        // Unlike the secret D_1, the open D_2 shows a different colour and a white inner circle.
        var open = b.Until("D_2", "D_2 x=");
        Assert.Contains("image=(66,111,213,255)", open.Split('\n')[0]);
        Assert.Contains("image=(255,255,255,255)", Sub(open, "InnerCircle"));
        Assert.Contains("image=(0,0,0,255)", Sub(b.Until("InterestIndicator", "text=\"1\""), "Inner"));
    }

    [Fact]
    public void J11_A_secret_channel_is_hidden_from_others_unless_they_log_CSV()
    {
        using var room = new Room();
        var a = room.Join();
        var b = room.Join();
        var c = room.Join();
        // Only the secret D_1 is made here. B, a member, sees it, while C sees nothing.
        a.Do("keys LeftShift", "click P_2 left 2", "keys");
        b.Until("D_1", "D_1 x=");
        Assert.Null(c.Line("D_1"));
        c.Do("press CsvLoggingButton");
        c.Until("CsvLoggingButton", "text=\"ON\"");
        // D_2 reaching C shows that C's display is current, so the null check that follows reads
        // fresh state: with CSV logging on, C still sees no secret D_1.
        a.Do("keys LeftShift", "wait 0.4", "click P_2 left 2", "keys");
        c.Until("D_2", "D_2 x=");
        Assert.Null(c.Line("D_1"));
    }

    [Fact]
    public void J12_A_double_click_joins_and_leaves_within_the_limits()
    {
        using var room = new Room();
        var a = room.Join();
        var b = room.Join();
        var c = room.Join();
        // Members A and B show D_1 at y -1, while C, who is outside it, shows it at y 1.
        a.Do("click P_2 left 2");
        Assert.Equal(-1f, Num(a.Until("D_1", "D_1 x="), "y"));
        Assert.Equal(-1f, Num(b.Until("D_1", "D_1 x="), "y"));
        Assert.Equal(1f, Num(c.Until("D_1", "D_1 x="), "y"));
        // After C joins by double-clicking, A's display gains an Edge_3 line of width 0.31 ending
        // at y 3.00.
        c.Do("wait 1", "click D_1 left 2");
        a.Until("D_1", l => Sub(l, "Edge_3").Contains(",3.00) width=0.31"));
        Assert.Equal(-1f, Num(c.Until("D_1", "D_1 x="), "y"));
        // Wait tests a single snapshot, so both x values come from the same display.
        a.Wait(d => Math.Abs(Num(Block(d, "D_1"), "x") - Num(Block(d, "P_3"), "x")) < 0.05);
        // C's right-click makes D_1 C's recording channel, so A shows P_3 in the channel colour.
        // Leaving D_1 afterwards turns P_3 white, removes Edge_3's line and moves D_1 back to (0,
        // 1) on C.
        c.Do("wait 0.4", "click D_1 right", "wait 0.4");
        a.Until("P_3", "image=(255,99,71,255)");
        c.Do("click D_1 left 2");
        a.Until("P_3", "image=(255,255,255,255)");
        Assert.DoesNotContain(",3.00) width", Sub(a.Line("D_1"), "Edge_3"));
        c.Until("D_1", "D_1 x=0.00 y=1.00");
        a.Do("wait 0.4", "click P_2 left 2");
        c.Until("D_2", "D_2 x=");
        // With ChannelLimitDropdown at index 0, C can join D_1, but its double-click on D_2 does
        // not make it a member, so D_2 stays at y 1.
        c.Do("wait 1", "choose ChannelLimitDropdown 0", "click D_1 left 2", "wait 1", "click D_2 left 2", "wait 1");
        var shown = c.Wait(d => Block(d, "D_1").Contains("y=-1.00"));
        Assert.Contains("y=1.00", Block(shown, "D_2").Split('\n')[0]);
        c.Do("click D_1 left 2");
        c.Until("D_1", "y=1.00");
    }

    [Fact]
    public void J13_A_right_click_on_a_joined_channel_toggles_the_recording_channel()
    {
        using var room = new Room();
        var a = room.Join();
        var b = room.Join();
        var c = room.Join();
        // A's right-click on D_1, which A has just made, makes it the recording channel, and a
        // Ring child appears.
        a.Do("click P_2 left 2", "wait 0.4", "click D_1 right");
        var ring = a.Until("D_1", "Ring x=");
        // Two separate reads of the Ring's rot give different values, so the ring turns.
        Assert.NotEqual(Num(Sub(ring, "Ring"), "rot"), Num(Sub(a.Line("D_1"), "Ring"), "rot"));
        b.Until("P_1", "image=(255,99,71,255)");
        // C is not a member, so its right-click adds no ring, and A's display keeps C's P_3 white.
        c.Do("click D_1 right", "wait 0.5");
        Assert.DoesNotContain("Ring x=", c.Line("D_1"));
        a.Until("P_3", "image=(255,255,255,255)");
        // A second right-click on the same channel turns recording off: the ring goes and P_1
        // returns to white on B.
        a.Do("wait 0.4", "click D_1 right");
        a.Until("D_1", l => !l.Contains("Ring x="));
        b.Until("P_1", "image=(255,255,255,255)");
    }

    [Fact]
    public void J14_Dragging_a_joined_channel_sets_engagement_interest_and_target()
    {
        using var room = new Room();
        var a = room.Join();
        var b = room.Join();
        // The drag argument is the target x. Dragging D_2 to x 0, where A's pinned node sits,
        // widens B's Edge_1 for A to 4.10 and moves A's interest to channel 2.
        a.Do("click P_2 left 2", "wait 0.4", "click P_2 left 2", "wait 0.4", "drag D_2 0", "wait 1");
        Assert.Equal(4.1f, Num(b.Until("D_2", "width=4.10"), "width", "Edge_1"));
        a.Until("InterestIndicator", "text=\"2\"");
        // On B, the channel holding A's interest settles at P_1's x: D_2 first, then D_1 once D_2
        // is dragged to x 8, where the width falls to 0.10.
        b.Wait(d => Math.Abs(Num(Block(d, "D_2"), "x") - Num(Block(d, "P_1"), "x")) < 0.05);
        a.Do("drag D_2 8", "wait 1");
        b.Until("D_2", l => Sub(l, "Edge_1").Contains("width=0.10"));
        a.Until("InterestIndicator", "text=\"1\"");
        b.Wait(d => Math.Abs(Num(Block(d, "D_1"), "x") - Num(Block(d, "P_1"), "x")) < 0.05);
    }

    [Fact]
    public void J15_Channel_nodes_spawn_by_the_creator_drag_between_the_lines_and_scale_with_engagement()
    {
        using var room = new Room();
        var a = room.Join();
        var b = room.Join();
        var c = room.Join();
        b.Do("click P_1 left 2");
        // The channel spawns at x 0, the x of creator B's own node, with the check made to one
        // decimal.
        Assert.Equal(0f, Num(b.Until("D_1", "D_1 x="), "x"), 1);
        b.Do("wait 1.2", "drag D_1 -20", "wait 0.3");
        var held = b.Line("D_1");
        // While held, the node is kinematic and scaled 1.5 × 1.05 = 1.575.
        Assert.Equal(1.05f * 1.5f, Num(held, "scale"), 1);
        Assert.Contains("kinematic", held.Split('\n')[0]);
        b.Do("wait 1.5", "drag D_1 -8", "wait 0.8");
        // Released at x -8, it stays at y -1 and settles at scale 1.03 instead of 1.05.
        Assert.Contains("D_1 x=-8.00 y=-1.00 scale=1.03", b.Line("D_1"));
        // Log holds every output line of the client, so this checks that all three clips played
        // through D_1, not the order they played in.
        foreach (var clip in new[] { "seHold", "seDrag", "seRelease" }) Assert.Contains("PlayOneShot LineMiddleBottom/D_1 " + clip, b.Log);
        float x = Num(c.Until("D_1", "D_1 x="), "x");
        // C never joined D_1, so its drag leaves the x it read unchanged.
        c.Do("drag D_1 -5", "wait 1");
        Assert.Equal(x, Num(c.Line("D_1"), "x"));
    }

    [Fact]
    public void J16_Empty_channels_disappear_for_everyone_and_later_joiners()
    {
        using var room = new Room();
        var a = room.Join();
        var b = room.Join();
        // D_1 is shared by A and B. D_2 comes from A's own node and D_3 from B's own node.
        a.Do("click P_2 left 2", "wait 0.4", "click P_1 left 2");
        b.Do("wait 1", "click P_2 left 2");
        b.Until("D_3", "D_3 x=");
        // D_1 disappears only after both of its members leave.
        a.Do("click D_1 left 2");
        b.Do("click D_1 left 2");
        a.Gone("D_1");
        b.Gone("D_1");
        var c = room.Join();
        // The D_2 poll ensures the late joiner C has caught up before the null check shows that
        // the deleted D_1 is not sent to it.
        c.Until("D_2", "D_2 x=");
        Assert.Null(c.Line("D_1"));
        // When B quits, D_3 goes for both remaining clients while D_2 stays.
        b.Do("quit");
        a.Gone("D_3");
        c.Gone("D_3");
        Assert.NotNull(c.Line("D_2"));
    }

    [Fact]
    public void J16_Channels_up_to_the_undeletable_limit_stay_unless_secret()
    {
        new GameObject("LineLeft", typeof(RectTransform));
        // Delete is non-public, so it is fetched by reflection and invoked with the node id.
        var delete = typeof(ActionDeleteDialogNode).GetMethod("Delete", BindingFlags.Instance | BindingFlags.NonPublic);
        // The limit is a static value shared with other in-process code and is set to 1 for all
        // three cases.
        Parameter.dialogNodeUndeletableLimit = 1;
        // Id 1 open stays because it is within the limit, id 1 secret is removed anyway, and id 2
        // is past the limit and removed.
        foreach (var (id, secret, stays) in new[] { (1, false, true), (1, true, false), (2, false, false) })
        {
            var node = new GameObject("D_" + id, typeof(RectTransform));
            var view = node.AddComponent<PhotonView>();
            // The id and the secret flag go in the first and fourth slots of InstantiationData,
            // which is set by reflection before OnPhotonInstantiate reads it.
            typeof(PhotonView).GetProperty("InstantiationData").SetValue(view, new object[] { id, 1, 2, secret });
            var action = node.AddComponent<ActionDeleteDialogNode>();
            action.OnPhotonInstantiate(default);
            delete.Invoke(action, new object[] { id });
            // A removed node shows as inactive.
            Assert.Equal(stays, node.activeSelf);
        }
    }

    [Fact]
    public void J17_Edges_link_members_with_engagement_width_channel_colour_scroll_and_alpha()
    {
        using var room = new Room();
        var a = room.Join();
        var b = room.Join();
        a.Do("click P_2 left 2");
        var d1 = a.Until("D_1", "D_1 x=");
        // The spawn x is read back so the expected Edge_1 line can start at D_1 and end at A's
        // node at (0, -3).
        var x = System.Text.RegularExpressions.Regex.Match(d1, @"x=(\S+)").Groups[1].Value;
        Assert.Contains($"line=({x},-1.00)-(0.00,-3.00) width=0.31 color=(255,99,71,255) _Alpha=0.30 _SpeedX=-0.50", Sub(d1, "Edge_1"));
        // Recording into D_1 with microphone input raises _Alpha from 0.30 to 1.00 and reverses
        // _SpeedX from -0.50 to 0.50 on B's display.
        a.Do("wait 0.4", "click D_1 right", "mic 0.04");
        b.Until("D_1", "width=0.31 color=(255,99,71,255) _Alpha=1.00 _SpeedX=0.50");
        // Dragging to x -8 moves the line's start and narrows it to 0.10.
        a.Do("drag D_1 -8", "wait 1");
        a.Until("D_1", "line=(-8.00,-1.00)-(0.00,-3.00) width=0.10");
        // After B leaves, an edge on A's display collapses to zero length at D_1's position.
        b.Do("click D_1 left 2");
        a.Until("D_1", "line=(-8.00,-1.00)-(-8.00,-1.00)");
    }
}
