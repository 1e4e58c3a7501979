/*
 * Models a full match: board, rack, chat room, properties, users and two play lists. Plays holds
 * plays already merged; NewPlays holds plays that have arrived since. The two-argument constructor
 * builds a full snapshot: it takes plays from the copy, or from a fallback source when the copy
 * has none, appends the copy's new plays while skipping one that repeats the last known play,
 * empties the copy's NewPlays, and deep-copies the other parts.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Network 
{
    public class MayhemMatchProperties
    {
        public TimeSpan LastUpdatedTimeDate = TimeSpan.Zero;
        public long LastUpdatedTimeMs = 0;

        public string Access = string.Empty;
        public string Title = string.Empty;
        public string Description = string.Empty;
        public string State = string.Empty;
        public string ChatRoomURI = string.Empty;
        public string MatchURI = string.Empty;
        public int StartUserCount;

        public MayhemMatchProperties()
        {
        }

        public MayhemMatchProperties(MayhemMatchProperties copy)
        {
            LastUpdatedTimeDate = copy.LastUpdatedTimeDate;
            LastUpdatedTimeMs = copy.LastUpdatedTimeMs;
            Access = string.Copy( copy.Access );
            Title = string.Copy( copy.Title );
            Description = string.Copy( copy.Description );
            State = string.Copy( copy.State );
            ChatRoomURI = string.Copy( copy.ChatRoomURI );
            MatchURI = string.Copy( copy.MatchURI );
            StartUserCount = copy.StartUserCount;
        }
    }

    public class MayhemScrabbleMatchData
    {
        public MayhemMatchBoardData Board = new MayhemMatchBoardData();
        public MayhemMatchRackData Rack = new MayhemMatchRackData();
        public MayhemChatRoomData ChatRoom = new MayhemChatRoomData();
        public MayhemMatchProperties Properties = new MayhemMatchProperties();

        public MatchDataSource MatchDataSrc { get; private set; }
        public bool IsFullData { get; set; }
        public List<MayhemMatchUserData> Users { get; private set; }

        /// <summary>
        /// Plays exposes this live list through IList, so changes made through the property act on
        /// the match's own list.
        /// </summary>
        private List<MatchPlayData> _plays = new List<MatchPlayData>();
        public IList<MatchPlayData> Plays { get { return _plays; } }
        public void PlaysClear() { _plays.Clear(); }
        public void PlaysAdd( MatchPlayData play ) { _plays.Add( play ); }

        /// <summary>
        /// New plays wait here until the merging constructor appends them to Plays and clears this
        /// list.
        /// </summary>
        private List<MatchPlayData> _newPlays = new List<MatchPlayData>();
        public IList<MatchPlayData> NewPlays { get { return _newPlays; } }
        public void NewPlaysClear() { _newPlays.Clear(); }
        public void NewPlaysAdd( MatchPlayData play ) { _newPlays.Add( play ); }

        /// <summary>
        /// IsFullData is not set here, so it stays false; only the merging constructor marks a
        /// match as full.
        /// </summary>
        public MayhemScrabbleMatchData(MatchDataSource _matchDataSrc)
        {
            MatchDataSrc = _matchDataSrc;
            Users = new List<MayhemMatchUserData>();
        }


        public MayhemScrabbleMatchData(MayhemScrabbleMatchData copy, MayhemScrabbleMatchData source)
        {
            MatchDataSrc = copy.MatchDataSrc;
            // Falls back to source's plays only when the copy has none and source is non-null and
            // has some; otherwise the copy's plays are used, even if empty. The play objects are
            // added by reference, not cloned.
            if (copy.Plays.Count == 0 && copy._newPlays.Count >= 0 && source != null && source.Plays.Count > 0)
            {
                _plays.AddRange(source.Plays);
            }
            else
            {
                _plays.AddRange(copy.Plays);
            }
            // Add new plays to the list of already existing plays
            if (copy._newPlays.Count > 0)
            {
                if (_plays.Count > 0 )
                {
                    MatchPlayData lastPlay = _plays.Last();
                    MatchPlayData firstNewPlay = copy._newPlays.First();

                    // Same play has already been added into the full data, no need to re-add it
                    if ( lastPlay.UserID != firstNewPlay.UserID || lastPlay.Type != firstNewPlay.Type || lastPlay.Score != firstNewPlay.Score )
                    {
                        _plays.AddRange( copy._newPlays );
                    }
                    else if ( copy._newPlays.Count > 1 )
                    {
                        _plays.AddRange( copy._newPlays.GetRange(1, copy._newPlays.Count - 1 ) );
                    }
                }
                else
                {
                    _plays.AddRange( copy._newPlays );
                }

                // Clears the copy's own pending list, so the copy passed in is changed by this
                // constructor and the same new plays are not merged twice.
                copy._newPlays.Clear();
            }



            // The merged result counts as a full match whatever the copy's own IsFullData flag
            // was.
            IsFullData = true;

            Board = new MayhemMatchBoardData( copy.Board );
            Rack = new MayhemMatchRackData( copy.Rack );
            ChatRoom = new MayhemChatRoomData( copy.ChatRoom );
            Properties = new MayhemMatchProperties( copy.Properties );

            Users = new List<MayhemMatchUserData>();
            // Each user is cloned so that later score or status changes do not reach the copy's
            // users.
            copy.Users.ForEach((userData) => Users.Add( new MayhemMatchUserData( userData ) ));
        }
    }

    public class HTTPMayhemScrabbleMatchData : HTTPGameData
    {
        /// <summary>
        /// Has no initializer, so it stays null until a match is assigned.
        /// </summary>
        public MayhemScrabbleMatchData Match;
    }

}
