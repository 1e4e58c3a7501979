/*
 * Holds a list of matches and an HTTPGameData wrapper that also carries a set of match ids.
 */
using System.Collections.Generic;

namespace Network
{
    public class MayhemScrabbleMatchesData
    {
        public List<MayhemScrabbleMatchData> List { get; private set; }

        public MayhemScrabbleMatchesData()
        {
            List = new List<MayhemScrabbleMatchData>();
        }

        public MayhemScrabbleMatchesData(MayhemScrabbleMatchesData copy)
        {
            List = new List<MayhemScrabbleMatchData>();
            // Copies each match with a null fallback source, so its plays come from that match
            // alone. That constructor also clears each listed match's NewPlays, so this copy
            // changes the original list's matches.
            copy.List.ForEach((matchData) => List.Add(new MayhemScrabbleMatchData(matchData, null)));
        }
    }

    public class HTTPMayhemScrabbleMatchesData : HTTPGameData
    {
        public MayhemScrabbleMatchesData Matches = new MayhemScrabbleMatchesData();

        public HashSet< string > existingMatches;
    }
}
