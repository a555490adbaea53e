/// <summary>
/// Whether the player is matching or fighting, so screens know a battle is under way.
/// </summary>
public class battle_check
{
    public static bool inbattle;
}
