/*
 * Each test resets shared state with game.fresh, registers scenes by name with factories that
 * build their objects, loads one, advances time with game.run and then checks Engine.scene_name or
 * object state.
 */
using UnityEngine;
using Xunit;

// Scene changes of the first-commit scripts on the engine stand-in, with scenes the test registers.
public class scene_flow_tests
{
    static void register(string name)
    {
        Engine.register_scene(name, () => new GameObject(name));
    }

    [Fact]
    public void loading_turns_mode_and_scene_id_into_the_battle_scene()
    {
        game.fresh();
        register("bf_gem_2");
        register("bf_fire_0");
        Engine.register_scene("loading", () => new GameObject("loading").AddComponent<loading>());
        loading.scenename = "battle";
        scene_manager.game_mode = 0;
        scene_manager.scene_id = 2;
        Engine.load_scene("loading");
        // At 0.4 seconds the loading scene is still showing, and by 0.6 seconds it has switched,
        // so the switch happens between the two.
        game.run(0.4f);
        Assert.Equal("loading", Engine.scene_name);
        game.run(0.2f);
        // Mode 0 with scene_id 2 resolves to bf_gem_2.
        Assert.Equal("bf_gem_2", Engine.scene_name);

        loading.scenename = "battle";
        scene_manager.game_mode = 2;
        Engine.load_scene("loading");
        game.run(0.6f);
        // Mode 2 resolves to bf_fire_0 here, even though scene_id is still 2.
        Assert.Equal("bf_fire_0", Engine.scene_name);
    }

    [Fact]
    public void fix_load_without_a_name_goes_to_login_for_a_new_device_and_to_start_for_a_known_one()
    {
        game.fresh();
        register("login");
        register("start");
        // A waittime of 0.1 lets the 0.2 second run finish the wait.
        Engine.register_scene("splash", () => new GameObject("fix").AddComponent<fix_load>().waittime = 0.1f);
        Engine.load_scene("splash");
        game.run(0.2f);
        // After game.fresh no account_id is stored, so the device counts as new.
        Assert.Equal("login", Engine.scene_name);

        PlayerPrefs.SetInt("account_id", 5);
        Engine.load_scene("splash");
        game.run(0.2f);
        Assert.Equal("start", Engine.scene_name);
    }

    [Fact]
    public void server_busy_shows_retry_after_three_seconds_and_retries_through_loading()
    {
        game.fresh();
        register("start");
        Engine.register_scene("loading", () => new GameObject("loading").AddComponent<loading>());
        server_busy busy = null;
        Engine.register_scene("busy", () =>
        {
            busy = new GameObject("busy").AddComponent<server_busy>();
            busy.tryagain_button = new GameObject("tryagain_button");
            // Parenting the button to the busy object keeps it under the scene's script.
            busy.tryagain_button.transform.parent = busy.transform;
        });
        Engine.load_scene("busy");
        game.run(2.9f);
        // At 2.9 and 3.1 seconds the checks bracket the three-second delay.
        Assert.False(busy.tryagain_button.activeSelf);
        game.run(0.2f);
        Assert.True(busy.tryagain_button.activeSelf);

        // SendMessage calls ui_try_again by name, the way a button handler would be called.
        busy.SendMessage("ui_try_again");
        game.run(0.1f);
        Assert.Equal("loading", Engine.scene_name);
        game.run(0.5f);
        Assert.Equal("start", Engine.scene_name);
    }
}
