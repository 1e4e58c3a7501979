/*
 * Supplies per-language tuning values for rack evaluation: a table of letter scores looked up by
 * index, and a cap on how many rack letters to weigh in a macro play. Each public method switches
 * on LangID over six languages and returns 0 for any other.
 */
using Elements;
using cyteria.bellevo.framework;

namespace AI
{
  //----------------------------------------------------------------------
  //----------------------------------------------------------------------
  //----------------------------------------------------------------------
  public static class AIUtils
  {
    //--------------------------------------
    private static readonly int[] _englishScoreArray = { 1, -15, -7, -23, -1, -15, -2, -14, 8, 14, -6, -18, -7, -27, 1, -11, -3, -23, -5, 0, -3, 0, -3, -15, -1, -13, 0, -11, -5, -21, -3, -15, -23, 0, 2, -16, 15, 17, -2, -14, -9, -32, -13, -25, -8, -24, 7, 0, -5, -25, 6, 0, 49, 73 };
    /// <summary>
    /// The French and Portuguese tables hold the same values.
    /// </summary>
    private static readonly int[] _frenchScoreArray = { 3, -7, -7, -5, 8, -8, -6, -8, 2, -14, -17, -1, -5, 0, 0, -7, -14, 0, 0, 0, 0, -8, -17, -17, -17, -17, 25 };
    private static readonly int[] _germanScoreArray = { -1, -12, -7, -8, -2, 8, -8, -5, -4, 0, -12, -8, -5, -5, 3, -5, -14, -9, -17, 0, 1, 0, 0, -12, -12, -8, -14, -17, -8, 25 };
    private static readonly int[] _italianScoreArray = { 9, -8, -5, -8, 9, -13, -8, -13, 9, 0, 0, -3, -3, 0, 9, -8, -16, 0, 0, 0, -3, -5, 0, 0, 0, -13, 25 };
    private static readonly int[] _spanishScoreArray = { 6, -7, -5, -10, -3, 6, -9, -6, -8, 0, -14, 0, -2, -14, -7, -1, -14, 3, -7, -10, -1, -14, 0, -2, -1, -9, 0, -14, -9, -17, 25 };
    private static readonly int[] _portugueseScoreArray = { 3, -7, -7, -5, 8, -8, -6, -8, 2, -14, -17, -1, -5, 0, 0, -7, -14, 0, 0, 0, 0, -8, -17, -17, -17, -17, 25 };

    //--------------------------------------
    private static int getLetterScore(int[] array, int index)
    {
      // An index past the end of the table yields 0 instead of throwing; a negative index still
      // throws.
      if (array.Length <= index) return 0;

      return array[index];
    }

    //--------------------------------------
    public static int GetRackEvaluatorLetterScore(int letterScoreIdx, LangID language)
    {
      // Stays 0 for a language with no table, so callers get a neutral score rather than an error.
      int score = 0;
      switch (language)
      {
        case LangID.ENG_US:
          // E.g. index 0 returns the English table's first entry, while an index beyond that
          // table's length returns 0.
          score = getLetterScore(_englishScoreArray, letterScoreIdx);
          break;
        case LangID.FRE_FR:
          score = getLetterScore(_frenchScoreArray, letterScoreIdx);
          break;
        case LangID.GER_DE:
          score = getLetterScore(_germanScoreArray, letterScoreIdx);
          break;
        case LangID.ITA_IT:
          score = getLetterScore(_italianScoreArray, letterScoreIdx);
          break;
        case LangID.SPA_ES:
          score = getLetterScore(_spanishScoreArray, letterScoreIdx);
          break;
        case LangID.POR_BR:
          score = getLetterScore(_portugueseScoreArray, letterScoreIdx);
          break;
        default:
          break;
      }
      return score;
    }

    //--------------------------------------
    public static int GetRackEvaluatorMaxNbrToConsider(LangID language)
    {
      // When considering a macro play, we can control the defense by only considering a few letters on the rack, because the number of macro play possibilities has an exponencial form
      // If the rack is FGIJKEI for example, we will consider FGIJK and not EI
      int nbrMaxToConsider = 0;

      // English allows 2 letters, each of the other five listed languages 1, and any other
      // language 0, so nothing is considered.
      switch (language)
      {
        case LangID.ENG_US:
          nbrMaxToConsider = 2;
          break;
        case LangID.FRE_FR:
          nbrMaxToConsider = 1;
          break;
        case LangID.GER_DE:
          nbrMaxToConsider = 1;
          break;
        case LangID.ITA_IT:
          nbrMaxToConsider = 1;
          break;
        case LangID.SPA_ES:
          nbrMaxToConsider = 1;
          break;
        case LangID.POR_BR:
          nbrMaxToConsider = 1;
          break;
        default:
          break;
      }

      return nbrMaxToConsider;
    }
  }
}
