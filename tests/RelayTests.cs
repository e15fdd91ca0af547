using Xunit;

// The Photon stand-in's rules as the scripts meet them: room objects and buffered RPCs outlive their sender,
// while a leaver's own objects go and the next actor becomes master.
public class RelayTests
{
    [Fact]
    public void Room_objects_stay_after_the_master_quits_and_reach_later_joiners()
    {
        using var room = new Room();
        var a = room.Join();
        var b = room.Join();
        b.Do("press NameEditButton", "type NameInputField Bo", "press NameEditButton", "click P_1 left 2");
        a.Until("D_1", "D_1 x=");
        a.Do("quit");
        b.Until("Clown", "Clown x=");
        b.Gone("P_1");
        var c = room.Join();
        c.Until("D_1", "D_1 x=");
        c.Until("P_2", "text=\"Bo\"");
        Assert.Null(c.Line("P_1"));
        Assert.Null(c.Line("Clown"));
    }
}
