/// <summary>
/// The result of the last battle, kept for the end screen.
/// </summary>
public class end_manager
{
    public static int winner_team;
    public static int starplayer_id;
    public static int player_rank;
}
