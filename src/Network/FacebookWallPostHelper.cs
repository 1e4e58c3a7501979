/*
 * Builds WallPostInfo values for social wall posts. Each builder pairs a dialog name, description
 * and message with the share link and share image read from AppManager, and passes an empty final
 * argument. Text helpers supply the names and descriptions by player, item type or reward. A
 * static ad slice is picked at random and cleared through PickNextAdSlice and CleanAdSlice.
 */
using System.Collections.Generic;
using Game;
using Network;

namespace Network {
public partial class FacebookWallPostHelper {
    /// <summary>
    /// Static, so one selection is shared by all callers until it is replaced or cleared.
    /// </summary>
    private static string _selectedAdSlice = string.Empty; 

    public FacebookWallPostHelper() {
    }

    /// <summary>
    /// The name is fixed; only the description depends on the player.
    /// </summary>
    public static WallPostInfo GetPersonalBestPostInfo(InGamePlayer player) {
        string name = "PersonalBestPostingDialog";
        string description = GetPersonalBestPostingDialogDescription(player);
        string message = "UNUSED";
        return new WallPostInfo(name, description, message, AppManager.Get()._shareLink, AppManager.Get()._shareImageLink, string.Empty);
    }

    public static WallPostInfo GetEOGResultPostInfo(bool isCPUMode, KeyValuePair<ScrabbleUser, int> winner, KeyValuePair<ScrabbleUser, int> looser) {
        return null; 
    }

    /// <summary>
    /// Both the name and the description are chosen from the item's type alone.
    /// </summary>
    public static WallPostInfo GetConsumableUsedPostInfo(ConsumableItem item) {
        string name = GetConsumableUsedPostingDialogName(item.Type);
        string description = GetConsumableUsedPostingDialogDescription(item.Type);
        string message = "UNUSED";
        return new WallPostInfo(name, description, message, AppManager.Get()._shareLink, AppManager.Get()._shareImageLink, "");
    }

    public static WallPostInfo GetLightningRewardPostInfo(ScrabbleUser loser) {
        string name = "BeatPlayerPostingDialog";
        string description = GetLightingRewardPostingDialogDescription();
        string message = "UNUSED";
        return new WallPostInfo(name, description, message, AppManager.Get()._shareLink, AppManager.Get()._shareImageLink, "");
    }

    /// <summary>
    /// Each call replaces the stored slice with a random one from the ad slice settings and returns
    /// it.
    /// </summary>
    public static string PickNextAdSlice() {
        _selectedAdSlice = AppManager.Get().AdSlicesSettings.GetRandomSlice();
        return _selectedAdSlice;
    }

    public static void CleanAdSlice() {
        _selectedAdSlice = string.Empty;
    }

    public static string GetPersonalBestPostingDialogName() {
        return "test";
	}

	public static string GetPersonalBestPostingDialogDescription(InGamePlayer player) {
        return "test";
	}

	public static string GetEOGPostingMessage(string gameName, ScrabbleUser winner, ScrabbleUser loser) {
        return "test";
	}

	public static string GetConsumableUsedPostingDialogName(ConsumableType type) {
        return "test";
	}

	public static string GetConsumableUsedPostingDialogDescription(ConsumableType type) {
        return "test";
	}

	public static string GetConsumableUsedPostingMessage(ConsumableItem item) {
        return "test";
	}

	public static string GetLightingRewardPostingDialogDescription() {
        return "test";
	}

}
}
