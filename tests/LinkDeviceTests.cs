using System;
using System.Linq;
using System.Text.Json.Nodes;
using Sfs2X;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using UnityEngine;
using Xunit;

// Job 49, Link Device, as a player signed in to Google Play (the account of the test's google_account.json, signed in
// from Settings): the old device shows the code of the GET_LINK_CODE reply, the new device loads a village by that code;
// Settings' Account loads the village of an e-mail.
public class LinkDeviceTests : IDisposable
{
	/// <summary>
	/// Full scene paths, so that GameObject.Find and the lines of Launcher.Screen match them; Link
	/// is the root of the Link Device popup.
	/// </summary>
	const string Popups = "MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/PanelPopup/Popup/UIPopup/";
	const string Link = Popups + "PopupLinkDevice/";

	readonly GameRun game = new GameRun();

	public void Dispose()
	{
		game.Dispose();
	}

	// The player starts the game, puts off the sign-in reminder and opens Settings.
	void OpenSettings()
	{
		game.Play();
		GameRun.Tap("BtnCancel");   // the sign-in reminder: later
		EngineHost.RunFrames(30);
		GameRun.Tap("BtnSetting");
		EngineHost.RunFrames(20);
	}

	// The player starts the game, signs in to Google Play from Settings, ties the account, and opens Settings again.
	void OpenSettingsSignedIn()
	{
		// Written before the game starts. Its playerId "g-1" is what the later account ties send
		// as "acc" and "gameServiceId".
		game.Reply("google_account.json", JsonNode.Parse("{\"playerId\": \"g-1\", \"name\": \"Chief\", \"account\": \"chief@example.com\"}"));
		OpenSettings();
		GameRun.TapPopup("PopupSettings/ContentSetting/GooglePlay/BtnGooglePlay", 20);
		GameRun.Tap("BtnConfirm");
		EngineHost.RunFrames(30);
		GameRun.Tap("BtnSetting");
		EngineHost.RunFrames(20);
	}

	// The player signed in to Google Play opens Settings' Link Device.
	void OpenLinkDeviceSignedIn()
	{
		OpenSettingsSignedIn();
		GameRun.TapPopup("PopupSettings/ContentSetting/Account/BtnLinkDevice", 20);
	}

	// The player types the code into the new device's input and taps Load.
	static void LoadByCode(string code)
	{
		// Starts from the popup's main panel; a caller deeper in the popup must go back first.
		GameRun.TapPopup("PopupLinkDevice/MainPanel/BtnNewDevice", 20);
		// The result is asserted so that text which did not go in fails here, not at the load.
		Assert.True(UICamera.Type(GameObject.Find(Link + "NewDevice/Input/CodeInput"), code));
		EngineHost.RunFrames(5);
		GameRun.TapPopup("PopupLinkDevice/NewDevice/Input/BtnLoad", 20);
	}

	// The old device shows the code and how long it lasts; the new device sends the typed code, shows the village of the
	// LOAD_ACCOUNT_BY_CODE reply to confirm, and on Yes and OK ties it to the Google account and restarts as its player.
	[Fact]
	public void LinkDeviceShowsTheCodeAndLoadsTheVillageOfACode()
	{
		OpenLinkDeviceSignedIn();
		GameRun.TapPopup("PopupLinkDevice/MainPanel/BtnOldDevice", 20);
		GameRun.TapPopup("PopupLinkDevice/OldDevice/Selection/BtnAnother", 20);
		string screen = Launcher.Screen();
		// One tap of Another asks for exactly one code.
		Assert.Single(GameRun.Sent(Command.GET_LINK_CODE));
		// The code is shown in groups of four; the same twelve digits typed without spaces
		// ("482139570615") are what is sent.
		Assert.Contains(Link + "OldDevice/Valid/Code \"4821 3957 0615\"", screen);
		Assert.Contains(Link + "OldDevice/Valid/Time \"9m 59s\"", screen);

		// Two Backs: from the shown code to the old-device choice, then to the main panel that
		// LoadByCode needs.
		GameRun.TapPopup("PopupLinkDevice/BtnBack", 20);
		GameRun.TapPopup("PopupLinkDevice/BtnBack", 20);
		LoadByCode("482139570615");
		ISFSObject ask = GameRun.Sent(Command.LOAD_ACCOUNT_BY_CODE).Single();
		Assert.Equal("482139570615", ask.GetUtfString("code"));
		// This first send only looks the code up; the send after the confirm carries
		// shouldAddGameService and the account id.
		Assert.False(ask.GetBool("shouldAddGameService"));
		screen = Launcher.Screen();
		Assert.Contains(Link + "ConfirmReplace/Username \"Old Device Chief\"", screen);
		Assert.Contains(Link + "ConfirmReplace/TownHall \"Town Hall level 3\"", screen);
		Assert.Contains(Link + "ConfirmReplace/LevelIcon/Level \"7\"", screen);

		GameRun.TapPopup("PopupLinkDevice/ConfirmReplace/BtnOK", 20);
		Assert.Contains(Link + "MessagePanel/Title \"Linked!\"", Launcher.Screen());
		// The restart's village load must already answer with the new name when OK is tapped
		// below, so the reply is changed before that tap.
		JsonNode village = game.Reply("user_service.80.json");
		village["name"] = "Old Device Chief";
		game.Reply("user_service.80.json", village);   // the server's village of that player
		GameRun.TapPopup("PopupLinkDevice/MessagePanel/BtnOK", 20);
		EngineHost.RunFrames(300);

		// Last: the first send was the lookup, and this one follows the confirm.
		ISFSObject load = GameRun.Sent(Command.LOAD_ACCOUNT_BY_CODE).Last();
		Assert.True(load.GetBool("shouldAddGameService"));
		Assert.Equal("g-1", load.GetUtfString("acc"));
		// The restart loads the linked player, not the device's own.
		Assert.Equal("other-9", GameRun.Sent(Command.LOAD).Last().GetUtfString("userId"));
		screen = Launcher.Screen();
		Assert.Contains("MainUI/TopLeft/Level/UsernameTable/01_Username \"Old Device Chief\"", screen);
		Assert.DoesNotContain("PopupLinkDevice/", screen);
		Assert.Empty(EngineHost.Exceptions);
	}

	// A code the server does not know (error 110) shows the game's "Invalid code" message, whose Back returns to the
	// code input; the village stays.
	[Fact]
	public void AWrongCodeShowsTheInvalidCodeMessage()
	{
		game.Reply("user_service.90.json", JsonNode.Parse("{\"errorCode\": 110, \"ServerTime\": \"2026/01/01 12:00:05\"}"));
		OpenLinkDeviceSignedIn();
		LoadByCode("000011112222");
		Assert.Equal("000011112222", GameRun.Sent(Command.LOAD_ACCOUNT_BY_CODE).Single().GetUtfString("code"));
		string screen = Launcher.Screen();
		Assert.Contains(Link + "MessagePanel/Title \"Invalid code\"", screen);
		Assert.Contains(Link + "MessagePanel/Description \"This code is not valid. Please check it and try again.\"", screen);
		// An unknown code never reaches the confirmation.
		Assert.DoesNotContain(Link + "ConfirmReplace", screen);

		GameRun.TapPopup("PopupLinkDevice/BtnBack", 20);
		Assert.Contains(Link + "NewDevice/Input/BtnLoad/Label \"Load\"", Launcher.Screen());
		// Still only the start's village load: the error caused no restart.
		Assert.Single(GameRun.Sent(Command.LOAD));
		Assert.Empty(EngineHost.Exceptions);
	}

	// Settings' Account, signed in to Google Play, opens the load-by-e-mail screen: the typed e-mail and password go with
	// the Google account (user_service LOAD_ACCOUNT_BY_EMAIL_WITH_GAME_SERVICE_ID), and the game restarts as the player
	// of the reply's userId.
	[Fact]
	public void AccountLoadsTheVillageOfAnEmail()
	{
		OpenSettingsSignedIn();
		GameRun.TapPopup("PopupSettings/ContentSetting/Account/BtnAccount", 20);
		const string ByEmail = Popups + "PopupLoadVillageByEmail/";
		Assert.True(UICamera.Type(GameObject.Find(ByEmail + "EmailInput"), "Chief@Example.com "));
		Assert.True(UICamera.Type(GameObject.Find(ByEmail + "PasswordInput"), "secret"));
		// Changed before Load, which starts the restart whose village load shows this name.
		JsonNode village = game.Reply("user_service.80.json");
		village["name"] = "Email Chief";
		game.Reply("user_service.80.json", village);   // the server's village of that player
		GameRun.TapPopup("PopupLoadVillageByEmail/BtnLoad", 20);
		EngineHost.RunFrames(300);

		ISFSObject ask = GameRun.Sent(Command.LOAD_ACCOUNT_BY_EMAIL_WITH_GAME_SERVICE_ID).Single();
		Assert.Equal("chief@example.com", ask.GetUtfString("email"));
		Assert.Equal("secret", ask.GetUtfString("password"));
		Assert.Equal("g-1", ask.GetUtfString("gameServiceId"));
		Assert.Equal("other-9", GameRun.Sent(Command.LOAD).Last().GetUtfString("userId"));
		string screen = Launcher.Screen();
		Assert.Contains("MainUI/TopLeft/Level/UsernameTable/01_Username \"Email Chief\"", screen);
		Assert.DoesNotContain("PopupLoadVillageByEmail/", screen);
		Assert.Empty(EngineHost.Exceptions);
	}

	// Job 49's e-mail guard: Settings' Sign In opens the profile form; passwords that differ are refused on the spot;
	// the e-mail typed twice and the password twice go to the server (ADD_ACCOUNT_TO_EMAIL), whose reply ties the
	// e-mail to the player, as the screen says, and Settings open again on the news.
	[Fact]
	public void SignInGuardsTheVillageWithAnEmail()
	{
		OpenSettings();
		GameRun.TapPopup("PopupSettings/ContentSetting/Account/BtnSignIn", 20);
		string form = Link + "CreateProfileArabic/NoLinkDevice/";
		// The e-mails differ only in case and pass; the passwords differ ("secret", "secrets") and
		// stop the submit.
		foreach ((string input, string text) in new[] { ("EmailInput", "Chief@Example.com"), ("ConfirmEmailInput", "chief@example.com"), ("PasswordInput", "secret"), ("ConfirmPasswordInput", "secrets") })
			Assert.True(UICamera.Type(GameObject.Find(form + input), text));
		GameRun.TapPopup("PopupLinkDevice/CreateProfileArabic/NoLinkDevice/BtnSubmit", 20);
		Assert.Contains("\"The passwords do not match.\"", Launcher.Screen());
		// The refusal happens on the device: nothing goes to the server.
		Assert.Empty(GameRun.Sent(Command.ADD_ACCOUNT_TO_EMAIL));

		// Only the confirm password is retyped; the other inputs keep their text.
		Assert.True(UICamera.Type(GameObject.Find(form + "ConfirmPasswordInput"), "secret"));
		GameRun.TapPopup("PopupLinkDevice/CreateProfileArabic/NoLinkDevice/BtnSubmit", 20);
		ISFSObject sent = GameRun.Sent(Command.ADD_ACCOUNT_TO_EMAIL).Single();
		Assert.Equal(("chief@example.com", "secret"), (sent.GetUtfString("email"), sent.GetUtfString("password")));
		Assert.Contains("\"Your email has been added.\"", Launcher.Screen());
		// The e-mail is kept on the account in lower case.
		Assert.Equal("chief@example.com", AccountManager.email);
		Assert.Contains(Popups + "PopupSettings/ContentNews/Table/000/Title \"New season\"", Launcher.Screen());
		Assert.Empty(EngineHost.Exceptions);
	}

	// Job 49 in a development build (its settings file): Settings' link-by-e-mail opens the e-mail screen on the
	// player's account (name, e-mail); its password
	// reset sends the e-mail typed (REQUEST_RESET_EMAIL_PASSWORD) and says where the mail went; its load sends e-mail
	// and password (LOAD_ACCOUNT_BY_EMAIL), warns, and once confirmed restarts the game as the reply's player.
	[Fact]
	public void DevelopmentBuildLoadsAVillageByEmailAndResetsItsPassword()
	{
		game.DevelopmentBuild();
		// The village's e-mail is what the link screen shows as "Linked to ...".
		JsonNode load = game.Reply("user_service.80.json");
		load["email"] = "chief@example.com";
		game.Reply("user_service.80.json", load);
		OpenSettings();
		GameRun.TapPopup("PopupSettings/ContentSetting/Account/BtnLinkByEmail", 20);
		Assert.Contains(Link + "MainScene/HadLinkInfo/Account \"Chief\"", Launcher.Screen());
		Assert.Contains(Link + "MainScene/HadLinkInfo/Email \"Linked to chief@example.com\"", Launcher.Screen());
		GameRun.TapPopup("PopupLinkDevice/MainScene/BtnLoadProfile", 20);
		GameRun.TapPopup("PopupLinkDevice/LoadProfile/Content/BtnResetPassword", 20);
		Assert.True(UICamera.Type(GameObject.Find(Link + "LoadProfile/ResetPasswordPanel/EmailInput"), "chief@example.com"));
		GameRun.TapPopup("PopupLinkDevice/LoadProfile/ResetPasswordPanel/BtnOk", 30);
		Assert.Equal("chief@example.com", GameRun.Sent(Command.REQUEST_RESET_EMAIL_PASSWORD).Single().GetUtfString("email"));
		Assert.Contains(Link + "LoadProfile/ResetPasswordPanel/ResetPasswordSucceededPopup/Email \"chief@example.com\"", Launcher.Screen());
		GameRun.TapPopup("PopupLinkDevice/LoadProfile/ResetPasswordPanel/ResetPasswordSucceededPopup/BtnOk", 20);

		// Lowercased before sending, as the check below expects.
		Assert.True(UICamera.Type(GameObject.Find(Link + "LoadProfile/Content/EmailInput"), "Chief@Example.com"));
		Assert.True(UICamera.Type(GameObject.Find(Link + "LoadProfile/Content/PasswordInput"), "secret"));
		GameRun.TapPopup("PopupLinkDevice/LoadProfile/Content/BtnLoad", 60);
		ISFSObject ask = GameRun.Sent(Command.LOAD_ACCOUNT_BY_EMAIL).Single();
		Assert.Equal(("chief@example.com", "secret"), (ask.GetUtfString("email"), ask.GetUtfString("password")));
		// The load was already sent above; this OK on the warning only starts the restart.
		GameRun.TapPopup("PopupLinkDevice/LoadProfile/Warning/BtnOk", 20);
		EngineHost.RunFrames(300);

		Assert.Equal("other-9", GameRun.Sent(Command.LOAD).Last().GetUtfString("userId"));
		Assert.DoesNotContain("PopupLinkDevice/", Launcher.Screen());
		Assert.Empty(EngineHost.Exceptions);
	}

	// The mailed code's form takes the e-mail as the player types it, capitals and a trailing space too, and sends the
	// new password for it (UPDATE_EMAIL_PASSWORD).
	[Fact]
	public void ResetCodeFormTakesAnEmailWithCapitals()
	{
		game.DevelopmentBuild();
		OpenSettings();
		GameRun.TapPopup("PopupSettings/ContentSetting/Account/BtnLinkByEmail", 20);
		GameRun.TapPopup("PopupLinkDevice/MainScene/BtnLoadProfile", 20);
		GameRun.TapPopup("PopupLinkDevice/LoadProfile/Content/BtnResetPassword", 20);
		GameRun.TapPopup("PopupLinkDevice/LoadProfile/ResetPasswordPanel/BtnEnterResetPassword", 20);
		string form = Link + "LoadProfile/EnterResetPasswordPanel/";
		Assert.True(UICamera.Type(GameObject.Find(form + "EmailInput"), "Chief@Example.com "));
		Assert.True(UICamera.Type(GameObject.Find(form + "CodeInput"), "5521"));
		Assert.True(UICamera.Type(GameObject.Find(form + "PasswordInput"), "secret2"));
		Assert.True(UICamera.Type(GameObject.Find(form + "ConfirmPasswordInput"), "secret2"));
		GameRun.TapPopup("PopupLinkDevice/LoadProfile/EnterResetPasswordPanel/BtnOk", 30);
		ISFSObject reset = GameRun.Sent(Command.UPDATE_EMAIL_PASSWORD).Single();
		Assert.Equal(("chief@example.com", "5521"), (reset.GetUtfString("email"), reset.GetUtfString("code")));
		Assert.Empty(EngineHost.Exceptions);
	}

	// Signed out of Google Play, Settings' Account asks the player to sign in first and opens no screen.
	[Fact]
	public void AccountSignedOutAsksForGooglePlay()
	{
		OpenSettings();
		// Signed out, Account shows only a fly text and sends nothing.
		GameRun.TapPopup("PopupSettings/ContentSetting/Account/BtnAccount", 20);
		string screen = Launcher.Screen();
		Assert.Contains("FlyText(Clone)/UILabel \"Sign in to Google Play first.\"", screen);
		Assert.DoesNotContain("PopupLoadVillageByEmail", screen);
		Assert.Empty(GameRun.Sent(Command.LOAD_ACCOUNT_BY_EMAIL_WITH_GAME_SERVICE_ID));
		Assert.Empty(EngineHost.Exceptions);
	}
}
