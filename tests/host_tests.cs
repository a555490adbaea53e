using UnityEngine;
using Xunit;

// The host's own scenes, started as the host starts them.
public class host_tests
{
    [Fact]
    public void without_a_server_a_new_device_ends_on_busy_whose_retry_appears_after_three_seconds()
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
        game.wait_for_scene("start", 3);
        Assert.Contains("scene: start", host.screen());
    }
}
