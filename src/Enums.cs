/*
 * Declares enumerations for game phases, terrain kinds, technology grades, pause and menu screens,
 * and research prospects; each member takes its zero-based integer value from its declaration
 * order.
 */
namespace Alternex
{
    public enum GameState
    {
        Regular,
        Building,
        Connecting,
        Selling,
        EndGame,
    }

    public enum TerrainType
    {
        River,
        Mountain,
        Regular,
        Invalid,
    }

    public enum TechType
    {
        Dirty,
        Efficient,
        Clean,
    }
    public enum PauseState
    {
        StartGame,
        Recapitalizing,
        Unpaused,
    }
    public enum MenuState
    {
        Playing,
        Title,
        Credits,
        LevelSelection,
        Scoreboard,
        MainMenu,
    }
    public enum ResearchProspects
    {
        Bad,
        Average,
        Good,
    }
}
