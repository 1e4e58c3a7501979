/*
 * Holds one level's AI settings as public fields with no behaviour; Filters and CustomDistribution
 * start as empty strings, AIDifficulty at 1, the rest at type defaults.
 */
using Elements;


namespace AI
{
  //----------------------------------------------------------------------
  //----------------------------------------------------------------------
  //----------------------------------------------------------------------
  public class LevelInfo
  {
    public int WordMultiplier;
    public int UnMatchedMultiplier;
    public string Filters = string.Empty;
    public string CustomDistribution = string.Empty;
    public int AIDifficulty = 1;
    public bool MatchAll;
    public bool Repeats;

    public bool BenjaminMode;
  }
}
