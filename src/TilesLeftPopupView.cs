/*
 * Popup that shows, for each opponent, a name and a localized count of the tiles left on that
 * opponent's rack. Create shows the popup and fills its rows at once, and destroying it posts
 * TilesLeftPopupClosed so other code can react.
 */
using System;
using System.Collections.Generic;
using cyteria.bellevo.framework;
using Game;
using Game.Extensions;

public class TilesLeftPopupView : ResizablePopupView
{
  public override string PrefabName { get { return "Popup/TilesLeftPopup"; } }
	public TilesLeftPopupHandler Handler { get { return ViewHandler as TilesLeftPopupHandler; } }


  public void Configure(List<ScrabbleUser> opponents)
  {
    var stringManager = StringManager.Instance;
    var engineAPI = cyteria.bellevo.framework.Singleton<Engine.EngineAPI>.Instance;
    using (var pendingOpponent = opponents.GetEnumerator())
    {
      var playersViews = Handler.PlayerViews.GetEnumerator();
      // Opponents and row views are walked in step, so the loop stops at whichever runs out first;
      // a forfeited opponent still uses up a row, which is neither activated nor filled.
      while (pendingOpponent.MoveNext() && playersViews.MoveNext())
      {
        var opponent = pendingOpponent.Current;
        var playerView = playersViews.Current as TilesLeftPopupPlayer;
        if (false == opponent.HasForfeited)
        {
          playerView.gameObject.SetActive(true);
          var playerId = opponent.PlayerId;
          // [#_TILES] becomes the rack size the engine reports for this player.
          var message = stringManager.Localize("GSCNPP_TXT_TLSLFT_MSG_STRID").Replace("[#_TILES]", engineAPI.GetRackSize(playerId).ToString());
          string name = opponent.Username;
          if (opponent.IsAI)
          {
            int index = opponent.Index;
            // In a match with multiple CPU players, the AI at index 1 takes the name for index 0.
            if (index == 1 && cyteria.bellevo.framework.Singleton<MatchSessionManager>.Instance.CurrentMatch.IsMultipleCPU)
              index = 0;
            name = opponent.AvatarAiUserText(index);
          }
          playerView.Configure(opponent, name, message);
        }
      }
    }
  }

	public static TilesLeftPopupView Create(List<ScrabbleUser> opponents)
	{
    var view = PopupView.ShowPopup<TilesLeftPopupView>();
    view.Configure(opponents);
    return view;
	}

	public override void OnDestroy()
	{
    // The close signal is posted before the base teardown runs.
    Singleton<GameSignals>.Instance.TilesLeftPopupClosed.Post();
		base.OnDestroy();
	}

}
