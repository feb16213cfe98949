/// <summary>
/// A float Steam stat, kept as GameStat keeps an integer one.
/// </summary>
public class GameStatFloat : GameStat<float>
{
    public GameStatFloat(string id) : base(id) { }
}
