/*
 * Plain holder of public fields shared by match-loading states; LoadSelectedMatchFSM fills Client,
 * MatchCreatorListener and OnlineMatch in its constructor.
 */
using System.Collections.Generic;
using cyteria.bellevo.framework;
using UnityEngine;
using Network;

namespace Game
{
    public class OnlineMatchCreatorSharedInfo
    {
        public MayhemSocialClient Client;
        public IOnlineMatchCreatorListener MatchCreatorListener;
        public OnlineMatch OnlineMatch;
        public List<string> MatchURIList;
        public Utils.MatchFilter MatchFilter;
        public long LastUpdatedTimeMs;

        public List<MayhemMatch> currentMacthes;
    }

}
