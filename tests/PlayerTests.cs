using Xunit;

public class PlayerTests
{
    [Fact]
    public void J1_Clients_join_one_room_and_only_the_master_shows_the_clown_until_it_quits()
    {
        using var room = new Room();
        var a = room.Join();
        var b = room.Join();
        a.Until("P_2", "y=3.00");
        b.Until("P_1", "y=3.00");
        Assert.NotNull(a.Line("Clown"));
        Assert.Null(b.Line("Clown"));
        a.Do("quit");
        b.Until("Clown", l => l != null);
        b.Gone("P_1");
    }
}
