/// <summary>
/// Holds backend object ids for filter prices, experience and an achievement, plus a game size of
/// four players.
/// </summary>
public class GameInfoConsts 
{
    public const string PROGID_FILTER_TABLE_PRICES = "domino_filter_table_prices";
    public const string PROGID_POINTS_INGAME = "experience_ingame_DominoFun";
    public const string PROGID_POINTS = "experience_DominoFun";
    public const string PROGID_ACHIEVEMENT_NUMBERONE = "achievement_numberone_nombre_DominoFun";

    public const int GAME_PLAYERS = 4;
}
