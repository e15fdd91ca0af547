/*
 * Covers layout, indicators, counters, panels, frame lines, CSV logging and parameter binders
 * through the same process harness, mostly by polling displays until positions, labels or colours
 * settle. Two tests instead build a component inside the test process and reach private members by
 * reflection. X reads one node's x from a full display, so values compared inside a single Wait
 * callback come from the same snapshot. J24 also reads the CSV files that a client writes into the
 * room's working directory.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Client;

// J18-J28, J31: arranging, indicators, counters, panels, frame lines, CSV logging, binders, control rig.
public class SystemTests
{
    /// <summary>
    /// Block returns null for an absent node, and Num then throws, so callers first check that the
    /// node exists.
    /// </summary>
    static float X(string display, string name) => Num(Block(display, name), "x");

    [Fact]
    public void J18_Nodes_on_the_middle_top_line_spread_evenly_by_location_or_serial()
    {
        using var room = new Room();
        var a = room.Join();
        room.Join();
        var c = room.Join();
        // A makes three channels with B. C, outside all of them, sees them spread evenly at -4, 0
        // and 4 in creation order.
        a.Do("click P_2 left 2", "wait 1", "click P_2 left 2", "wait 1", "click P_2 left 2");
        c.Wait(d => Block(d, "D_3") != null && X(d, "D_1") == -4 && X(d, "D_2") == 0 && X(d, "D_3") == 4);
        // C joins D_3, drags it to -7 and leaves. While moving it sits between -7 and -4, and then
        // the spread by location puts D_3 at -4, D_1 at 0 and D_2 at 4.
        c.Do("click D_3 left 2", "wait 1", "drag D_3 -7", "wait 1", "click D_3 left 2", "wait 0.4");
        float moving = X(c.Show(), "D_3");
        Assert.InRange(moving, -6.9f, -4.1f);
        c.Wait(d => X(d, "D_3") == -4 && X(d, "D_1") == 0 && X(d, "D_2") == 4);
        // Index 2 spreads by serial instead, restoring the D_1, D_2, D_3 order.
        c.Do("choose ArrangeModeDropdown 2");
        c.Wait(d => X(d, "D_1") == -4 && X(d, "D_2") == 0 && X(d, "D_3") == 4);
        // On A, a member of all three channels, each stays within 0.05 of x 0.
        var onA = a.Show();
        Assert.All(new[] { "D_1", "D_2", "D_3" }, n => Assert.InRange(X(onA, n), -0.05f, 0.05f));
    }

    [Fact]
    public void J19_Indicators_show_the_recording_and_interest_channels()
    {
        using var room = new Room();
        var a = room.Join();
        room.Join();
        a.Do("click P_2 left 2");
        // Interest shows channel 1 in its colour at (7, -4.5). Recording puts 1 on the recording
        // indicator, a second right-click resets it to "-" and white, and leaving D_1 resets
        // interest the same way.
        Assert.Contains("InterestIndicator x=7.00 y=-4.50 scale=1.00 image=(255,99,71,255)", a.Until("InterestIndicator", "text=\"1\""));
        a.Do("wait 0.4", "click D_1 right");
        Assert.Contains("image=(255,99,71,255)", a.Until("RecordingIndicator", "text=\"1\" textColor=(0,0,0,255)"));
        a.Do("wait 0.4", "click D_1 right");
        Assert.Contains("image=(255,255,255,255)", a.Until("RecordingIndicator", "text=\"-\" textColor=(0,0,0,255)"));
        a.Do("click D_1 left 2");
        Assert.Contains("image=(255,255,255,255)", a.Until("InterestIndicator", "text=\"-\""));
    }

    [Fact]
    public void J20_Counters_follow_players_and_channels()
    {
        using var room = new Room();
        var a = room.Join();
        a.Until("PlayerCounter", "text=\"1\"");
        var b = room.Join();
        a.Until("PlayerCounter", "text=\"2\"");
        a.Do("click P_2 left 2");
        // DialogCounter falls back to 0 once both members leave D_1, and PlayerCounter drops to 1
        // after B quits.
        a.Until("DialogCounter", "text=\"1\"");
        b.Until("DialogCounter", "text=\"1\"");
        a.Do("click D_1 left 2");
        b.Do("click D_1 left 2");
        a.Until("DialogCounter", "text=\"0\"");
        b.Do("quit");
        a.Until("PlayerCounter", "text=\"1\"");
    }

    [Fact]
    public void J21_J22_Panels_slide_in_and_out()
    {
        using var room = new Room();
        var a = room.Join();
        // The held key combination opens DeveloperPanel and the button opens OptionBoard. At 0.25
        // s each is still mid-slide between ±20 and ±4.
        a.Do("keys LeftShift LeftControl LeftAlt Return", "press OptionOpenButton", "wait 0.25");
        var moving = a.Show();
        Assert.InRange(X(moving, "DeveloperPanel"), -19.5f, -4.5f);
        Assert.InRange(X(moving, "OptionBoard"), 4.5f, 19.5f);
        a.Wait(d => X(d, "DeveloperPanel") == -4 && X(d, "OptionBoard") == 4);
        // Releasing the keys and pressing both close buttons slides the panels back to ±20.
        a.Do("keys", "press DeveloperCloseButton", "press OptionCloseButton");
        a.Wait(d => X(d, "DeveloperPanel") == -20 && X(d, "OptionBoard") == 20);
    }

    [Fact]
    public void J23_J28_The_slider_sets_frame_line_transparency_within_its_range()
    {
        using var room = new Room();
        var a = room.Join();
        // The slider starts at 0 with frame lines fully transparent. A value of 0.5 gives alpha
        // 0.5 × 255 = 127.5 → 128 on all six lines, and 3 is held to 1, alpha 255.
        Assert.Contains("text=\"0.00\"", a.Line("FrameLineSlider"));
        Assert.Contains("image=(255,255,255,0)", a.Line("LineTop"));
        a.Do("slide FrameLineSlider 0.5");
        a.Wait(d => Block(d, "FrameLineSlider").Contains("text=\"0.50\"") && new[] { "LineLeft", "LineRight", "LineTop",
            "LineMiddleTop", "LineMiddleBottom", "LineBottom" }.All(line => Block(d, line).Contains("image=(255,255,255,128)")));
        a.Do("slide FrameLineSlider 3");
        a.Until("FrameLineSlider", "value=1.00");
        a.Until("LineLeft", "image=(255,255,255,255)");
    }

    [Fact]
    public void J24_CSV_logging_writes_engagement_and_names_while_on()
    {
        using var room = new Room();
        var a = room.Join();
        room.Join();
        // The comma in the name becomes a space in playername.csv, so "Taro, Yamada" is stored as
        // "Taro  Yamada".
        a.Do("press NameEditButton", "type NameInputField Taro, Yamada", "press NameEditButton");
        a.Do("click P_2 left 2", "wait 0.4", "click D_1 right", "mic 0.04", "wait 0.5", "press CsvLoggingButton", "wait 2.2", "press CsvLoggingButton");
        a.Until("CsvLoggingButton", "text=\"OFF\"");
        // Exactly one CSV_ folder exists, named with fourteen digits.
        var dir = Directory.GetDirectories(room.Dir, "CSV_*").Single();
        Assert.Matches(@"CSV_\d{14}$", dir);
        var rows = File.ReadAllLines(Path.Combine(dir, "d_1.csv"));
        // The header is time followed by columns 1 to 20. Three or four lines mean two or three
        // rows in about 2.2 s, and the first row starts with a millisecond time and then 2.250,
        // 0.250 and 0.000.
        Assert.Equal("time," + string.Join(",", Enumerable.Range(1, 20)), rows[0]);
        Assert.InRange(rows.Length, 3, 4);
        Assert.Matches(@"^\d\d:\d\d:\d\d\.\d{3},2\.250,0\.250,0\.000,", rows[1]);
        var names = File.ReadAllBytes(Path.Combine(dir, "playername.csv"));
        // playername.csv starts with the UTF-8 byte order mark.
        Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, names[..3]);
        Assert.Contains(",Taro  Yamada,# 2,", Encoding.UTF8.GetString(names));
        // No rows are added while logging is off.
        System.Threading.Thread.Sleep(1500);
        Assert.Equal(rows.Length, File.ReadAllLines(Path.Combine(dir, "d_1.csv")).Length);
        int nameRows = File.ReadAllLines(Path.Combine(dir, "playername.csv")).Length;
        // Turning logging on again appends to the same files: earlier rows stay as they were and
        // both files grow.
        a.Do("press CsvLoggingButton", "wait 0.5", "press CsvLoggingButton");
        a.Show();
        var again = File.ReadAllLines(Path.Combine(dir, "d_1.csv"));
        Assert.Equal(rows, again[..rows.Length]);
        Assert.True(again.Length > rows.Length && File.ReadAllLines(Path.Combine(dir, "playername.csv")).Length > nameRows);
    }

    [Fact]
    public void J25_The_bool_button_flips_its_parameter_with_label_and_colour()
    {
        using var room = new Room();
        var a = room.Join();
        // PinnedButton starts ON in its on colour. Pressing it shows OFF in black, and A's own
        // node then follows a drag to x 4.
        Assert.Contains("image=(27,183,120,255)", a.Until("PinnedButton", "text=\"ON\""));
        a.Do("press PinnedButton");
        Assert.Contains("image=(0,0,0,255)", a.Until("PinnedButton", "text=\"OFF\""));
        a.Do("drag P_1 4", "wait 1");
        a.Until("P_1", "P_1 x=4.00");
    }

    [Fact]
    public void J25_A_binder_without_a_bool_parameter_logs_the_error_and_does_nothing()
    {
        // joinableChannelLimit is not a bool field and noSuchParameter is not a field at all, so
        // both must produce the same error.
        foreach (var name in new[] { "joinableChannelLimit", "noSuchParameter" })
        {
            var g = new GameObject("Binder", typeof(RectTransform));
            var button = g.AddComponent<Button>();
            var binder = g.AddComponent<UtilityButtonValueBinder>();
            // Private fields are set by reflection before Start runs.
            var set = (string field, object value) => typeof(UtilityButtonValueBinder)
                .GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(binder, value);
            set("parameterName", name);
            set("toggleButton", button);
            var log = new StringWriter();
            var console = Console.Out;
            // Output is captured and restored in finally, so later code prints to the real console
            // even if Start throws.
            Console.SetOut(log);
            try
            {
                typeof(UtilityButtonValueBinder).GetMethod("Start", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(binder, null);
                button.onClick.Invoke();
            }
            finally { Console.SetOut(console); }
            // The whole capture must equal one error line, so Start and the click together print
            // nothing else.
            Assert.Equal($"Error: Static bool field '{name}' not found in Parameter.cs", log.ToString().Trim());
        }
    }

    [Fact]
    public void J26_The_int_dropdown_stores_the_chosen_index()
    {
        using var room = new Room();
        var a = room.Join();
        room.Join();
        // A leaves D_1, so it returns to A's top line, and under the default arrange mode a drag
        // to -6 springs back to x 0. Index 0 keeps it at -6, and index 1 brings it back to 0.
        a.Do("click P_2 left 2", "wait 0.4", "click D_1 left 2", "wait 1", "drag D_1 -6", "wait 1");
        a.Until("D_1", "D_1 x=0.00 y=1.00");
        a.Do("choose ArrangeModeDropdown 0", "drag D_1 -6", "wait 1");
        a.Until("D_1", "D_1 x=-6.00 y=1.00");
        a.Do("choose ArrangeModeDropdown 1");
        a.Until("D_1", "D_1 x=0.00 y=1.00");
    }

    [Fact]
    public void J27_The_shared_dropdown_stores_the_label_number_on_every_client()
    {
        using var room = new Room();
        var a = room.Join();
        var b = room.Join();
        // The default label is 5. Index 2 shows option=2 on B and on the later joiner C, so the
        // value is shared through the room.
        Assert.Contains("option=5", a.Line("ChannelLimitDropdown"));
        a.Do("choose ChannelLimitDropdown 2");
        b.Until("ChannelLimitDropdown", "option=2");
        var c = room.Join();
        c.Until("ChannelLimitDropdown", "option=2");
    }

    [Fact]
    public void J31_The_control_rig_hides_its_children_and_an_event_system_is_made()
    {
        using var room = new Room();
        var shown = room.Join().Show();
        Assert.Contains("MobileControlRig", shown);
        Assert.DoesNotContain("MobileJoystick", shown);
        // The leading newline with no indent means EventSystem is a root object and not the first
        // display line.
        Assert.Contains("\nEventSystem x=", shown);
    }
}
