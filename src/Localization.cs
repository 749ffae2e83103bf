/*
 * Turns phrase keys into English display text. The table is built by initialize, which getPhrase
 * also calls on first use, and each lookup falls back to returning the key, so a missing phrase
 * shows its key on screen instead of failing.
 */
using System.Collections.Generic;

/// <summary>
/// The game's phrases by key. languages lists the languages the Settings menu shows (each has an
/// object of that name there); only English is written.
/// </summary>
public static class Localization
{
	public static string language = "English";
	public static string[] languages = { "English" };
	/// <summary>
	/// Stays null until initialize runs; a later initialize call replaces it with a new table
	/// holding the same entries.
	/// </summary>
	private static Dictionary<string, string> phrases;

	public static void initialize()
	{
		// The collection initializer adds each pair with Add, so every key must be unique or
		// initialize throws ArgumentException. Two keys can still share a text, as menu.error and
		// menu.erroroccured do.
		phrases = new Dictionary<string, string>
		{
			{ "game.accuracy", "Accuracy" },
			{ "game.enemies", "Enemies" },
			{ "game.inactivity", "You were disconnected due to inactivity" },
			{ "game.killedby", "Killed by" },
			{ "game.kills", "Kills" },
			{ "game.respawn", "Respawn" },
			{ "game.reward", "Reward" },
			{ "game.wave", "Wave" },
			{ "game.wins", "wins!" },
			{ "game.woncase", "You won a case!" },
			{ "menu.addyourself", "You can't add yourself" },
			{ "menu.alreadyadded", "This player is already your friend" },
			{ "menu.badname", "That name is not allowed" },
			{ "menu.belvl40", "You must be level 40 to prestige" },
			{ "menu.cases", "cases" },
			{ "menu.coinbonus", "coin bonus" },
			{ "menu.coins", "Coins" },
			{ "menu.error", "An error occurred" },
			{ "menu.erroroccured", "An error occurred" },
			{ "menu.finishlvl40", "Finish level 40 to prestige" },
			{ "menu.frienddeleted", "Friend removed" },
			{ "menu.friendsfull", "Your friends list is full" },
			{ "menu.ingame", "In game" },
			{ "menu.invalidrequest", "Invalid request" },
			{ "menu.maxplayers", "Max players" },
			{ "menu.maxprestige", "You have reached the highest prestige" },
			{ "menu.nocases", "You have no cases" },
			{ "menu.noroomname", "Please enter a room name" },
			{ "menu.offline", "Offline" },
			{ "menu.online", "Online" },
			{ "menu.otherfriendsfull", "That player's friends list is full" },
			{ "menu.pending", "Pending" },
			{ "menu.prestige", "You are now prestige" },
			{ "menu.requestaccepted", "Friend request accepted" },
			{ "menu.requestsent", "Friend request sent" },
			{ "menu.roomexists", "A room with that name already exists" },
			{ "menu.roomfail", "Could not create the room" },
			{ "menu.sizelarge", "Large" },
			{ "menu.sizemedium", "Medium" },
			{ "menu.sizesmall", "Small" },
			{ "menu.skin", "skin" },
			{ "menu.tryfewseconds", "Please try again in a few seconds" },
			{ "menu.usernotexist", "That user does not exist" },
			{ "menu.waitaccount", "Please wait a moment before creating an account" },
			{ "menu.youhave", "You have" },
			{ "menu.youwona", "You won a" },
		};
	}

	/// <summary>
	/// An unknown key is returned as it is.
	/// </summary>
	public static string getPhrase(string key)
	{
		// Built on first use, so callers need not call initialize first.
		if (phrases == null)
		{
			initialize();
		}
		string phrase;
		// Keys match case-sensitively: "menu.coins" gives "Coins", while "Menu.Coins" or an
		// unlisted key comes back unchanged. A null key makes TryGetValue throw
		// ArgumentNullException.
		return phrases.TryGetValue(key, out phrase) ? phrase : key;
	}
}
