using UnityEngine;
using Xunit;

// Start, login and the hub's jobs, through the host's scenes and the server stand-in.
public class hub_tests
{
    [Fact]
    public void a_new_device_gets_an_account_a_name_and_the_hub()
    {
        server s = game.online();
        try
        {
            game.enter_hub();
            Assert.NotEqual(0, PlayerPrefs.GetInt("account_id"));
            Assert.Contains("PLAYER" + bs_class.player_id, bs_class.player_name);
        }
        finally
        {
            s.stop();
        }
    }
}
