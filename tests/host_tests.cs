using UnityEngine;
using Xunit;

// The host's own scenes, started as the host starts them.
public class host_tests
{
    [Fact]
    public void without_a_server_a_new_device_ends_on_busy_whose_retry_appears_after_three_seconds_and_tries_the_start_screen()
    {
        game.fresh();
        host.register_all();
        bs_class.server_url = "http://127.0.0.1:" + game.free_port() + "/";
        bs_class.lobby_port = game.free_port();
        Engine.load_scene("manager");
        game.wait_for_scene("busy", 10);

        host.run_command("button ui_try_again");
        game.run(0.1f);
        Assert.Equal("busy", Engine.scene_name);

        host.run_command("wait 3.1");
        host.run_command("button ui_try_again");
        Assert.True(game.run_until(() => Engine.scene_name == "start", 3), "start");
        Assert.Contains("scene: start", host.screen());
        // The start screen finds no server either and goes back to busy.
        game.wait_for_scene("busy", 5);
    }
}
