/*
 * Keeps two fixed tables of per-title build and store settings, one for iOS and one for Android,
 * both keyed by the GameConfig enum, and offers static lookups over them. Some lookups take an
 * explicit GameConfig. Others use the active one, which is read from and written to
 * TetherBuildConfig.Instance rather than held here. Only bundle id, tracking link, icon and
 * service config file are picked per platform. Every other value, including scenes, game id, theme
 * and orientation, comes from the iOS table whatever the build target. Both tables are filled once
 * during static initialization, and nothing here adds to or changes them afterward, so every
 * lookup is a plain read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Apart from the lazily created Instance and its one instance method, everything is static.
/// Callers reach every value through the static members without creating an object.
/// </summary>
public class AppModel
{
    /// <summary>
    /// Keys for both tables. Every member here has exactly one entry in the iOS table and one in
    /// the Android table, so a lookup by a declared member does not miss. A value cast from an
    /// out-of-range integer would make the dictionary indexer throw KeyNotFoundException. The
    /// member name need not match the stored title: Blitz21 maps to the title "Blitz" and MatchGame
    /// to "Match".
    /// </summary>
    public enum GameConfig
    {
        /// <summary>
        /// As the first member, Klondike has the value 0, so it is also default(GameConfig). Its
        /// theme file name is the one ThemeFile returns for titles that define no theme.
        /// </summary>
        Klondike,
        Spider,
        Pyramid,
        Freecell,
        CubeCube,
        /// <summary>
        /// CubeArena's scene list pairs a plain "homeScene" with the same "cubeCubeGameScene" that
        /// CubeCube uses behind its own home scene.
        /// </summary>
        CubeArena,
        Question,
        ThreeSQ,
        /// <summary>
        /// In both tables TwoSQ has an empty app id, bundle id, entitlements file and tracking
        /// link. It reuses the tsq-theme.json theme file that ThreeSQ also names.
        /// </summary>
        TwoSQ,
        Bubble,
        Word,
        WordMatch,
        Golf,
        Pipe,
        GolfSolitaire,
        /// <summary>
        /// In both tables TriPeaks is one of only two entries marked landscape, the other being
        /// Golf. Its home scene is "homeScene-landscape". Its theme is empty, so ThemeFile falls
        /// back for it.
        /// </summary>
        TriPeaks,
        Blitz21,
        Basketball,
        /// <summary>
        /// In both tables Football and Gunswinger store a game id of 0. They also store an empty
        /// Facebook id, theme file and service file.
        /// </summary>
        Football,
        Gunswinger,
        Poker,
        Backgammon,
        Cribbage,
        MatchGame,
        /// <summary>
        /// Marble's app id, tracking link, icon, theme, service file and analytics key are empty in
        /// both tables. FacebookAppID therefore returns its default for Marble, ThemeFile falls
        /// back, and the other lookups return the empty value unchanged.
        /// </summary>
        Marble,
        Sweeper,
        Chessy,
        ChessBlitz,
        MergeGame,
        OneSolitaire,
    }

    /// <summary>
    /// Holds one title's settings for one store platform. Because this is a struct, each dictionary
    /// read returns a copy, so assigning to a field of the result leaves the table unchanged. The
    /// _sceneList array inside is still shared by reference across copies, which is why SceneList
    /// clones it before handing it out.
    /// </summary>
    public struct GameConfigData
    {
        /// <summary>
        /// Short internal title. GetAppTitles and GetGameConfigForAppTitle treat it as a key back
        /// to the enum, so it must stay unique across the iOS table; every current iOS entry has a
        /// distinct one.
        /// </summary>
        public string _appTitle;
        /// <summary>
        /// Store-facing name, which can differ between the two tables for the same title. Spider is
        /// "Spider" in the iOS table and "Spider Solitaire Cube" in the Android table, but
        /// ProductName only ever reads the iOS value.
        /// </summary>
        public string _productName;
        /// <summary>
        /// Integer id that GameID returns for the active title. Each title carries the same number
        /// in both tables.
        /// </summary>
        public int _gameId;
        /// <summary>
        /// Numeric string. In iOS entries the tracking link ends with "id" followed by this same
        /// number. Marble and TwoSQ leave it empty.
        /// </summary>
        public string _appId;
        /// <summary>
        /// An empty value here makes FacebookAppID return its default constant instead.
        /// </summary>
        public string _facebookAppId;
        /// <summary>
        /// Records which table the entry belongs to. No lookup in this class reads it; the platform
        /// is chosen by which dictionary is indexed.
        /// </summary>
        public RuntimePlatform _platform;
        /// <summary>
        /// Differs between the iOS and Android entries of the same title. It is read only through
        /// BundleID, which is the one lookup that takes an explicit platform for it.
        /// </summary>
        public string _bundleId;
        /// <summary>
        /// Bare file name rather than a path. EntitlementsFile reads it from the iOS table for the
        /// active title.
        /// </summary>
        public string _entitlementsFile;
        /// <summary>
        /// Read only through MerchantID, from the iOS table. Chessy and ChessBlitz leave it empty
        /// in both tables.
        /// </summary>
        public string _merchantId;
        /// <summary>
        /// True only for Golf and TriPeaks in both tables. OrientationLandscape reads it from the
        /// iOS table.
        /// </summary>
        public bool _isLandscape;
        /// <summary>
        /// Store or landing link. AppTrackingLink returns it from the table chosen by its iOS flag.
        /// </summary>
        public string _appTrackingLink;
        /// <summary>
        /// Asset path without a file extension. Several titles leave it empty, and AppIcon returns
        /// that empty value without any fallback.
        /// </summary>
        public string _appIcon;
        /// <summary>
        /// Bare JSON file name. An empty value triggers the warning and fallback in ThemeFile.
        /// </summary>
        public string _themeFile;
        /// <summary>
        /// iOS entries name a plist file and Android entries a JSON file. GoogleServices picks
        /// between them by platform.
        /// </summary>
        public string _googleServices;
        /// <summary>
        /// Index 0 is read as the home scene and index 1 as the game scene, so every list needs at
        /// least two entries. Current lists hold either two or five names; any extra names appear
        /// only through SceneList.
        /// </summary>
        public string[] _sceneList;
        /// <summary>
        /// Analytics key that AmplitudeId returns for the active title. It is empty for several
        /// titles, and no fallback is applied to it.
        /// </summary>
        public string _amplitudeId;

        /// <summary>
        /// Arguments are positional and most of them are strings, so swapping two string arguments
        /// in a table entry compiles silently and puts values into the wrong fields. The order is:
        /// title, product name, game id, app id, Facebook id, platform, bundle id, entitlements
        /// file, merchant id, landscape flag, tracking link, icon, theme, service file, scenes,
        /// analytics key.
        /// </summary>
        public GameConfigData(string appTitle, string productName, int gameId, string appId, string facebookAppId, RuntimePlatform platform, string bundleId, string entitlementsFile, string merchantId, bool isLandscape, string appTrackingLink, string appIcon, string themeFile, string google_services, string[] sceneList, string amplitudeId)
        {
            // In the C# versions Unity uses, a struct constructor must assign every field before
            // it returns. A new field therefore needs a parameter and an assignment here, or the
            // struct will not compile. The order of the assignments themselves does not matter.
            _gameId = gameId;
            _appId = appId;
            _facebookAppId = facebookAppId;
            _platform = platform;
            _bundleId = bundleId;
            _entitlementsFile = entitlementsFile;
            _merchantId = merchantId;
            _isLandscape = isLandscape;
            _appTrackingLink = appTrackingLink;
            _appTitle = appTitle;
            _productName = productName;
            _appIcon = appIcon;
            _themeFile = themeFile;
            // The parameter google_services is stored under the field name _googleServices.
            _googleServices = google_services;
            // Stores the caller's array reference, not a copy, so the table entry and anything
            // that reads this field share one array.
            _sceneList = sceneList;
            _amplitudeId = amplitudeId;
        }
    }

    /// <summary>
    /// This is the main table. Besides the iOS-only values, it supplies title, product name, game
    /// id, scenes, theme, entitlements, merchant id, orientation, Facebook id and analytics key for
    /// every platform, and its keys are what GameConfigs returns. The collection initializer calls
    /// Add, so a repeated key throws ArgumentException during static initialization. That surfaces
    /// as a TypeInitializationException on first use of any static member of the class.
    /// </summary>
    private static readonly Dictionary<GameConfig, GameConfigData> _iosGameConfigData = new Dictionary<GameConfig, GameConfigData>()
	{
        {
            GameConfig.Klondike,
            new GameConfigData(
				"Klondike",
				"Solitaire Cube",
                1801,
                "1114214294",
                "FACEBOOK_APP_ID",
                RuntimePlatform.IPhonePlayer,
                "com.tether.solitaire.klondike",
                "klondike.entitlements",
                "merchant.com.tether.solitaire.klondike",
                false,
                "https://itunes.apple.com/us/app/id1114214294",
                "Assets/Textures/AppIcon/appicon-klondike-1024",
				"klo-theme.json",
				"klo-GoogleService-Info.plist",
				new string[]{ "homeScene", "solitaireScene" },
				"AMPLITUDE_API_KEY"
			)
        },
		{
			GameConfig.Spider,
			new GameConfigData(
				"Spider",
				"Spider",
                1853,
				"1121451929",
				"FACEBOOK_APP_ID",
				RuntimePlatform.IPhonePlayer,
                "com.tether.solitaire.spider",
				"spider.entitlements",
                "merchant.com.tether.solitaire.spider",
                false,
				"https://itunes.apple.com/us/app/id1121451929",
				"Assets/Textures/AppIcon/appicon-spider-1024",
				"spider-theme.json",
				"spider-GoogleService-Info.plist",
				new string[]{ "homeScene", "spiderSolitaireScene" },
				"AMPLITUDE_API_KEY"
			)
		},
		{
			GameConfig.Pyramid,
			new GameConfigData(
				"Pyramid",
				"Pyramid",
                1877,
				"1121451936",
				"FACEBOOK_APP_ID",
				RuntimePlatform.IPhonePlayer,
                "com.tether.solitaire.pyramid",
				"pyramid.entitlements",
                "merchant.com.tether.solitaire.pyramid",
                false,
				"https://itunes.apple.com/us/app/id1121451936",
				"Assets/Textures/AppIcon/appicon-pyramid-1024",
				"pyr-theme.json",
				"pyr-GoogleService-Info.plist",
				new string[]{ "homeScene", "pyramidSolitaireScene" },
				"AMPLITUDE_API_KEY"
			)
		},
		{
			GameConfig.Freecell,
			new GameConfigData(
				"Freecell",
				"Freecell",
                1917,
				"1131510239",
				"FACEBOOK_APP_ID",
				RuntimePlatform.IPhonePlayer,
                "com.tether.solitaire.freecell",
				"freecell.entitlements",
                "merchant.com.tether.solitaire.freecell",
                false,
				"https://itunes.apple.com/us/app/id1131510239",
				"Assets/Textures/AppIcon/appicon-freecell-1024",
				"free-theme.json",
				"free-GoogleService-Info.plist",
				new string[]{ "homeSceneShared", "freecellSolitaireScene" },
				"AMPLITUDE_API_KEY"
			)
		},
		{
			GameConfig.CubeCube,
			new GameConfigData(
				"CubeCube",
				"Cube Cube",
                1894,
				"1125555270",
				"FACEBOOK_APP_ID",
				RuntimePlatform.IPhonePlayer,
                "com.tether.cubecube",
				"cubecube.entitlements",
                "merchant.com.tether.cubecube",
                false,
				"https://itunes.apple.com/us/app/id1125555270",
				"Assets/Textures/AppIcon/appicon-cubecube-v2",
				"cube-theme.json",
				"cube-GoogleService-Info.plist",
				new string[]{ "homeSceneCube", "cubeCubeGameScene" },
                "AMPLITUDE_API_KEY"
			)
		},
		{
			GameConfig.Question,
			new GameConfigData(
				"Question",
				"Question Cube",
                1579,
				"1080026981",
				"FACEBOOK_APP_ID",
				RuntimePlatform.IPhonePlayer,
                "com.tether.PicksixTrivia",
				"QuestionCube.entitlements",
                "merchant.com.tether.QuestionCube",
                false,
				"https://itunes.apple.com/us/app/id1080026981",
				"Assets/Textures/AppIcon/Seasonal/QuestionCube_Fall_1024",
				"triv-theme.json",
				"triv-GoogleService-Info.plist",
				new string[]{ "homeScene", "pickBanScene", "gameScene", "reviewScene", "summaryScene" },
                "AMPLITUDE_API_KEY"
			)
		},
        {
			GameConfig.ThreeSQ,
			new GameConfigData(
				"Threesquare",
				"Threesquare",
                1964,
				"1138067539",
				"FACEBOOK_APP_ID",
				RuntimePlatform.IPhonePlayer,
                "com.tether.threesq",
				"threesq.entitlements",
                "merchant.com.tether.threesq",
                false,
				"https://itunes.apple.com/us/app/id1138067539",
				"Assets/Textures/AppIcon/Seasonal/ThreeSQ/threeSQ_Fall_1024",
				"tsq-theme.json",
				"tsq-GoogleService-Info.plist",
				new string[]{ "homeScene", "threeSquareGameScene" },
                "AMPLITUDE_API_KEY"
			)
		},
        {
			GameConfig.Bubble,
			new GameConfigData(
				"Bubble",
				"Bubble Cube",
                2026,
				"1141756722",
				"FACEBOOK_APP_ID",
				RuntimePlatform.IPhonePlayer,
				"com.tether.bubble",
				"bubble.entitlements",
                "merchant.com.tether.bubble",
                false,
				"https://itunes.apple.com/us/app/id1141756722",
				"Assets/Textures/AppIcon/appicon-bubble2-1024",
				"bub-theme.json",
				"bub-GoogleService-Info.plist",
				new string[]{ "homeSceneBubble2", "bubbleCubeGameScene" },
                "AMPLITUDE_API_KEY"
			)
		},
		{
			GameConfig.Word,
			new GameConfigData(
				"Word",
				"Word Cube",
                2306,
				"1172450391",
				"FACEBOOK_APP_ID",
				RuntimePlatform.IPhonePlayer,
                "com.tether.word",
				"word.entitlements",
                "merchant.com.tether.word",
                false,
				"https://itunes.apple.com/us/app/id1172450391",
				"Assets/Textures/AppIcon/Seasonal/WordCube/WordCube_Fall_1024",
				"word-theme.json",
				"word-GoogleService-Info.plist",
				new string[]{ "homeSceneWord-light", "wordCubeGameScene" },
                "AMPLITUDE_API_KEY"
			)
		},
		{
			GameConfig.WordMatch,
			new GameConfigData(
				"WordMatch",
				"Word Race",
                2763,
				"1199652148",
				"FACEBOOK_APP_ID",
				RuntimePlatform.IPhonePlayer,
                "com.tether.wordmatch",
				"wordmatch.entitlements",
                "merchant.com.tether.wordmatch",
                false,
				"https://itunes.apple.com/us/app/id1199652148",
				"Assets/Textures/AppIcon/Seasonal/WordRace/WordRace_Fall_1024",
				"race-theme.json",
				"race-GoogleService-Info.plist",
				new string[]{ "homeSceneWordRace", "wordRaceGameScene" },
                "AMPLITUDE_API_KEY"
			)
		},
		{
			GameConfig.Golf,
			new GameConfigData(
				"Golf",
				"Mini Golf King",
                3060,
				"1223275295",
                "FACEBOOK_APP_ID",
                RuntimePlatform.IPhonePlayer,
				"com.tether.golf",
				"golf.entitlements",
                "merchant.com.tether.golf",
                true,
				"https://itunes.apple.com/us/app/id1223275295",
                "Assets/Textures/AppIcon/Seasonal/MiniGolf/MiniGolf_Fall_1024",
				"gol-theme.json",
				"gol-GoogleService-Info.plist",
				new string[]{ "homeSceneGolf", "golfCubeGameScene" },
                "AMPLITUDE_API_KEY"
			)
		},
		{
			GameConfig.Pipe,
			new GameConfigData(
				"Pipe",
				"Pipe Cube",
                3396,
				"1241546247",
				"FACEBOOK_APP_ID",
				RuntimePlatform.IPhonePlayer,
				"com.tether.pipe",
				"pipe.entitlements",
                "merchant.com.tether.pipe",
                false,
				"https://itunes.apple.com/us/app/id1241546247",
				"Assets/Textures/AppIcon/Seasonal/Pipe/PipeCube_Fall_1024",
				"pipe-theme.json",
				"pipe-GoogleService-Info.plist",
				new string[]{ "homeScenePipe", "pipeCubeGameScene", "pipeCubeIntroScene", "homeScenePipeTraining", "pipeCubeTrainingGameScene" },
                "AMPLITUDE_API_KEY"
			)
		},
		{
			GameConfig.GolfSolitaire,
			new GameConfigData(
				"Golf Solitaire",
				"Golf Solitaire Cube",
                3888,
				"1269671913",
				"FACEBOOK_APP_ID",
				RuntimePlatform.IPhonePlayer,
				"com.tether.solitaire.golf",
				"golf.entitlements",
                "merchant.com.tether.solitaire.golf",
                false,
				"https://itunes.apple.com/us/app/id1269671913",
                "Assets/Textures/AppIcon/appicon-golfsolitaire-1024",
				"solgol-theme.json",
				"solgol-GoogleService-Info.plist",
				new string[]{ "homeScene", "golfSolitaireScene" },
                "AMPLITUDE_API_KEY"
			)
		},
		{
			GameConfig.Blitz21,
			new GameConfigData(
				"Blitz",
				"Blitz",
                4428,
				"1330011201",
				"FACEBOOK_APP_ID",
				RuntimePlatform.IPhonePlayer,
				"com.tether.blitz21",
				"blitz21.entitlements",
                "merchant.com.tether.blitz21",
                false,
				"https://itunes.apple.com/us/app/id1330011201",
				"Assets/Textures/AppIcon/Seasonal/fall/fall-21",
				"blitz-theme.json",
				"blitz-GoogleService-Info.plist",
				new string[]{ "homeSceneBlitz", "blitz21GameScene" },
                "AMPLITUDE_API_KEY"
			)
		},
		{
			GameConfig.Basketball,
			new GameConfigData(
				"Basketball",
				"Moneyball",
                4721,
				"1363768760",
				"FACEBOOK_APP_ID",
				RuntimePlatform.IPhonePlayer,
				"com.tether.basketball",
				"basketball.entitlements",
                "merchant.com.tether.basketball",
                false,
				"https://itunes.apple.com/us/app/id1363768760",
				"Assets/Textures/AppIcon/icon-bball-v2",
				"basketball-theme.json",
				"basketball-GoogleService-Info.plist",
				new string[]{ "homeSceneBasketball", "basketballGameScene" },
                "AMPLITUDE_API_KEY"
			)
		},
		{
			GameConfig.Poker,
			new GameConfigData(
				"Poker",
				"Texas Solitaire",
                4615,
				"1399627778",
				"FACEBOOK_APP_ID",
				RuntimePlatform.IPhonePlayer,
				"com.tether.pokerblitz",
				"pokerblitz.entitlements",
                "merchant.com.tether.pokerblitz",
                false,
				"https://itunes.apple.com/us/app/id1399627778",
				"Assets/Textures/AppIcon/Seasonal/fall/fall-poker",
				"poker-theme.json",
				"poker-GoogleService-Info.plist",
				new string[]{ "homeScenePoker", "pokerGameScene" },
                "AMPLITUDE_API_KEY"
			)
		},
		{
			GameConfig.Backgammon,
			new GameConfigData(
				"Backgammon",
				"Backgammon Blitz",
                5384,
				"1447839111",
				"FACEBOOK_APP_ID",
				RuntimePlatform.IPhonePlayer,
				"com.tether.backgammon",
				"backgammon.entitlements",
                "merchant.com.tether.backgammon",
                false,
				"https://itunes.apple.com/us/app/id1447839111",
				"Assets/Textures/AppIcon/appicon-backgammon-1024",
				"backgammon-theme.json",
				"backgammon-GoogleService-Info.plist",
				new string[]{ "homeSceneBackgammon", "backgammonGameScene" },
                "AMPLITUDE_API_KEY"
			)
		},
		{
			GameConfig.Cribbage,
			new GameConfigData(
				"Cribbage",
				"Cribbage Blitz",
                5434,
				"1447919543",
				"FACEBOOK_APP_ID",
				RuntimePlatform.IPhonePlayer,
				"com.tether.cribbage",
				"cribbage.entitlements",
                "merchant.com.tether.cribbage",
                false,
				"https://itunes.apple.com/us/app/id1447919543",
				"Assets/Textures/AppIcon/appicon-cribbage-1024",
				"cribbage-theme.json",
				"cribbage-GoogleService-Info.plist",
				new string[]{ "homeSceneCribbage", "cribbageGameScene" },
                "AMPLITUDE_API_KEY"
			)
		},
		{
			GameConfig.MatchGame,
			new GameConfigData(
				"Match",
				"Mixmaster Showdown",
                3889,
				"1454584249",
				"FACEBOOK_APP_ID",
				RuntimePlatform.IPhonePlayer,
				"com.tether.match",
				"match.entitlements",
                "merchant.com.tether.match",
                false,
				"https://itunes.apple.com/us/app/id1454584249",
				"Assets/Textures/AppIcon/appicon-match-1024",
				"match-theme.json",
				"match-GoogleService-Info.plist",
				new string[]{ "homeSceneMatch", "matchGameScene" },
                "AMPLITUDE_API_KEY"
			)
		},
		{
			GameConfig.Marble,
			new GameConfigData(
				"Marble",
				"Marble Loop",
                5679,
				"",
				"",
				RuntimePlatform.IPhonePlayer,
				"com.tether.marble",
				"marble.entitlements",
                "merchant.com.tether.marble",
                false,
				"",
				"",
				"",
				"",
				new string[]{ "homeScene", "marbleGameScene" },
                ""
            )
        },
		{
			GameConfig.Sweeper,
			new GameConfigData(
				"Sweeper",
				"Sweeper Cube",
				5961,
				"1476761873",
				"",
				RuntimePlatform.IPhonePlayer,
				"com.tether.sweeper",
				"sweeper.entitlements",
                "merchant.com.tether.sweeper",
                false,
				"https://itunes.apple.com/us/app/id1476761873",
				"",
				"",
				"",
				new string[]{ "homeScene", "sweeperGameScene" },
                ""
			)
		},
		{
			GameConfig.Chessy,
			new GameConfigData(
				"Chessy",
				"Chessy Cube",
				6100,
				"1478012516",
				"",
				RuntimePlatform.IPhonePlayer,
				"com.tether.chess",
				"chess.entitlements",
				"",
				false,
				"https://itunes.apple.com/us/app/id1478012516",
				"",
				"",
				"",
				new string[]{ "homeScene", "chessyGameScene" },
				""
			)
		},
        {
			GameConfig.ChessBlitz,
			new GameConfigData(
				"ChessBlitz",
				"Chess Blitz",
				6306,
				"1480877628",
				"",
				RuntimePlatform.IPhonePlayer,
				"com.tether.chessBlitz",
				"chessBlitz.entitlements",
				"",
				false,
				"https://itunes.apple.com/us/app/id1480877628",
				"",
				"",
				"",
				new string[]{ "homeScene", "chessBlitzGameScene" },
				""
			)
		},
        {
            GameConfig.CubeArena,
            new GameConfigData(
                "CubeArena",
                "Cube Cube Arena",
                2461,   //GameID
                "1177283683",   //AppID used for share link
                "",   //AppID used for facebook
                RuntimePlatform.IPhonePlayer,   //iPhone or Android
                "com.tether.cubearena", //BundleID
                "cubearena.entitlements",   //Needs to be included in Assets in order for SKAlternateAccounts to build in app
                "merchant.com.tether.cubearena",
                false,
                "https://itunes.apple.com/us/app/id1177283683", //AppTrackingLink
                "Assets/Textures/AppIcon/iTunesArtwork-cubeArena2",  //AppIcon
				"",
				"",
				new string[]{ "homeScene", "cubeCubeGameScene" },
                "AMPLITUDE_API_KEY" //AmplitudeID
            )
        },
        {
            GameConfig.TwoSQ,
            new GameConfigData(
                "Twosquare",
                "Twosquare",
                1987,       //GameID
                "",         //AppID used for share link
                "",         //AppID used for facebook
                RuntimePlatform.IPhonePlayer,   //iPhone or Android
                "",   //BundleID needs to be included in Assets in order for SKAlternateAccounts to build in app
                "",       //Entitlements Files under Assets/Plugins/iOS/SKAlternateAccounts/SKAlternateAccoutntsResources.bundle/AlternateAccountsEntitlements/
                "",
                false,
                "",     //AppTrackingLink
                "Assets/Textures/AppIcon/iTunesArtwork-3sqv10",  //AppIcon
				"tsq-theme.json",
                "",  //GoogleService Info.plist
				new string[]{ "homeScene", "twoSquareGameScene" },
                "" //AmplitudeID
            )
        },
        {
            GameConfig.TriPeaks,
            new GameConfigData(
                "TriPeaks",
                "TriPeaks Solitaire", 
                3889,       //GameID
                "1269673887",         //AppID used for share link
                "",         //AppID used for facebook
                RuntimePlatform.IPhonePlayer,   //iPhone or Android
                "com.tether.solitaire.tripeaks",   //BundleID needs to be included in Assets in order for SKAlternateAccounts to build in app
                "tripeaks.entitlements",       //Entitlements Files under Assets/Plugins/iOS/SKAlternateAccounts/SKAlternateAccoutntsResources.bundle/AlternateAccountsEntitlements/
                "merchant.com.tether.solitaire.tripeaks",
                true,
                "https://itunes.apple.com/us/app/id1269673887",     //AppTrackingLink
                "Assets/Textures/AppIcon/Seasonal/Spring/spring-kl",  //AppIcon
                "",
                "",  //GoogleService Info.plist
				new string[]{ "homeScene-landscape", "triPeaksSolitaireScene" },
                "AMPLITUDE_API_KEY" //AmplitudeID
            )
        },
		{
			GameConfig.Football,
			new GameConfigData(
				"Football",
				"Football",
				0,
				"1363768165",
				"",
				RuntimePlatform.IPhonePlayer,
				"com.tether.football",
				"",
				"",
				false,
				"https://itunes.apple.com/us/app/id1363768165",
				"Assets/Textures/AppIcon/icon-bball",
				"",
				"",
				new string[]{ "homeSceneFootball", "footballGameScene" },
				""
			)
		},
        {
            GameConfig.Gunswinger,
            new GameConfigData(
                "Gunswinger",
                "Gunswinger",
                0,
                "1244874961",
                "",
                RuntimePlatform.IPhonePlayer,
                "com.tether.gunswinger",
                "",
                "",
				false,
                "https://itunes.apple.com/us/app/id1244874961",
                "",
				"",
				"",
				new string[]{ "homeSceneGunswinger", "gunswingerGameScene" },
                ""
            )
        },
		{
			GameConfig.MergeGame,
			new GameConfigData(
				"Merge",
				"Merge Champions",
				6334,
				"1472276611",
				"FACEBOOK_APP_ID",
				RuntimePlatform.IPhonePlayer,
				"com.tether.merge",
				"merge.entitlements",
				"merchant.com.tether.merge",
				false,
				"https://itunes.apple.com/us/app/id1472276611",
				"Assets/Textures/AppIcon/appicon-merge",
				"merge-theme.json",
				"merge-GoogleService-Info.plist",
				new string[]{ "homeSceneMerge", "mergeGameScene" },
				"AMPLITUDE_API_KEY"
			)
		},
		{
			GameConfig.OneSolitaire,
			new GameConfigData(
				"One Solitaire",
				"One Solitaire",
				6301,
				"1480765821",
				"FACEBOOK_APP_ID",
				RuntimePlatform.IPhonePlayer,
				"com.tether.solitaire.one",
				"onesol.entitlements",
				"merchant.com.tether.solitaire.one",
				false,
				"https://itunes.apple.com/us/app/id1480765821",
				"Assets/Textures/AppIcon/appicon-onesolitaire-1024",
				"one-theme.json",
				"one-GoogleService-Info.plist",
				new string[]{ "homeScene", "oneSolitaireScene" },
				"AMPLITUDE_API_KEY"
			)
		}
	};

    /// <summary>
    /// Read only by BundleID and GoogleServices for any platform other than IPhonePlayer, and by
    /// AppTrackingLink and AppIcon when their iOS flag is false. The other fields in these entries
    /// are stored but no lookup here reads them. Each key of the iOS table needs a matching entry
    /// here, or those platform-specific lookups throw KeyNotFoundException for the missing title.
    /// </summary>
    private static readonly Dictionary<GameConfig, GameConfigData> _androidGameConfigData = new Dictionary<GameConfig, GameConfigData>()
	{
        {
            GameConfig.Klondike,
            new GameConfigData(
				"Klondike",
				"Solitaire Cube",
                1801,
                "1114214294",
                "FACEBOOK_APP_ID",
                RuntimePlatform.Android,
                "com.garmedex.solitaire.klondike",
                "klondike.entitlements",
                "merchant.com.tether.solitaire.klondike",
                false,
				"http://www.studio.example/welcome/solitaire?app=id1114214294",
				"Assets/Textures/AppIcon/klondike-android-1024",
				"klo-theme.json",
				"klo-google-services.json",
				new string[]{ "homeScene", "solitaireScene" },
				"AMPLITUDE_API_KEY"
			)
        },
		{
			GameConfig.Spider,
			new GameConfigData(
				"Spider",
				"Spider Solitaire Cube",
                1853,
				"1121451929",
				"FACEBOOK_APP_ID",
				RuntimePlatform.Android,
                "com.garmedex.solitaire.spider",
				"spider.entitlements",
                "merchant.com.tether.solitaire.spider",
                false,
				"http://www.studio.example/welcome/solitaire?app=id1121451929",
				"Assets/Textures/AppIcon/baseicon-sp",
				"spider-theme.json",
				"spider-google-services.json",
				new string[]{ "homeScene", "spiderSolitaireScene" },
				"AMPLITUDE_API_KEY"
			)
		},
		{
			GameConfig.Pyramid,
			new GameConfigData(
				"Pyramid",
				"Pyramid Solitaire Cube",
                1877,
				"1121451936",
				"FACEBOOK_APP_ID",
				RuntimePlatform.Android,
                "com.garmedex.solitaire.pyramid",
				"pyramid.entitlements",
                "merchant.com.tether.solitaire.pyramid",
                false,
				"http://www.studio.example/welcome/solitaire?app=id1121451936",
				"Assets/Textures/AppIcon/baseicon-py",
				"pyr-theme.json",
				"pyr-google-services.json",
				new string[]{ "homeScene", "pyramidSolitaireScene" },
				"AMPLITUDE_API_KEY"
			)
		},
		{
			GameConfig.Freecell,
			new GameConfigData(
				"Freecell",
				"Freecell Solitaire Cube",
                1917,
				"1131510239",
				"FACEBOOK_APP_ID",
				RuntimePlatform.Android,
                "com.garmedex.solitaire.freecell",
				"freecell.entitlements",
                "merchant.com.tether.solitaire.freecell",
                false,
				"http://www.studio.example/welcome/solitaire?app=id1131510239",
				"Assets/Textures/AppIcon/baseicon-fc",
				"free-theme.json",
				"free-google-services.json",
				new string[]{ "homeScene", "freecellSolitaireScene" },
				"AMPLITUDE_API_KEY"
			)
		},
		{
			GameConfig.CubeCube,
			new GameConfigData(
				"CubeCube",
				"Cube Cube",
                1894,
				"1125555270",
				"FACEBOOK_APP_ID",
				RuntimePlatform.Android,
                "com.garmedex.cubecube",
				"cubecube.entitlements",
                "merchant.com.tether.cubecube",
                false,
				"http://www.studio.example/welcome/cubecube?app=id1125555270",
				"Assets/Textures/AppIcon/appicon-cubecube-v2",
				"cube-theme.json",
				"cube-google-services.json",
				new string[]{ "homeSceneCube", "cubeCubeGameScene" },
                "AMPLITUDE_API_KEY"
			)
		},
		{
			GameConfig.Question,
			new GameConfigData(
				"Question",
				"Question Cube",
                1579,
				"1080026981",
				"FACEBOOK_APP_ID",
				RuntimePlatform.Android,
                "com.garmedex.QuestionCube",
				"QuestionCube.entitlements",
                "merchant.com.tether.QuestionCube",
                false,
				"http://www.studio.example/welcome/questioncube?app=id1080026981",
				"Assets/Textures/AppIcon/iTunesArtwork-questioncube",
				"triv-theme.json",
				"triv-google-services.json",
				new string[]{ "homeScene", "pickBanScene", "gameScene", "reviewScene", "summaryScene" },
                "AMPLITUDE_API_KEY"
			)
		},
        {
			GameConfig.ThreeSQ,
			new GameConfigData(
				"Threesquare",
				"Threesquare",
                1964,
				"1138067539",
				"FACEBOOK_APP_ID",
				RuntimePlatform.Android,
                "com.garmedex.threesq",
				"threesq.entitlements",
                "merchant.com.tether.threesq",
                false,
				"http://www.studio.example/welcome/threesquare?app=id1138067539",
				"Assets/Textures/AppIcon/iTunesArtwork-3sqv10",
				"tsq-theme.json",
				"tsq-google-services.json",
				new string[]{ "homeScene", "threeSquareGameScene" },
                "AMPLITUDE_API_KEY"
			)
		},
        {
			GameConfig.Bubble,
			new GameConfigData(
				"Bubble",
				"Bubble Cube",
                2026,
				"1141756722",
				"FACEBOOK_APP_ID",
				RuntimePlatform.Android,
				"com.garmedex.bubble",
				"bubble.entitlements",
                "merchant.com.tether.bubble",
                false,
				"http://www.studio.example/welcome/bubble?app=id1141756722",
				"Assets/Textures/AppIcon/appicon-bubble2-1024",
				"bub-theme.json",
				"bub-google-services.json",
				new string[]{ "homeSceneBubble2", "bubbleCubeGameScene" },
                "AMPLITUDE_API_KEY"
			)
		},
		{
			GameConfig.Word,
			new GameConfigData(
				"Word",
				"Word Cube",
                2306,
				"1172450391",
				"FACEBOOK_APP_ID",
				RuntimePlatform.Android,
                "com.garmedex.wordCube",
				"word.entitlements",
                "merchant.com.tether.word",
                false,
				"http://www.studio.example/welcome/word?app=id1172450391",
				"Assets/Textures/AppIcon/Seasonal/WordCube/WordCube_Standard_1024",
				"word-theme.json",
				"word-google-services.json",
				new string[]{ "homeSceneWord-light", "wordCubeGameScene" },
                "AMPLITUDE_API_KEY"
			)
		},
		{
			GameConfig.WordMatch,
			new GameConfigData(
				"WordMatch",
				"Word Race",
                2763,
				"1199652148",
				"FACEBOOK_APP_ID",
				RuntimePlatform.Android,
                "com.garmedex.wordmatch",
				"wordmatch.entitlements",
                "merchant.com.tether.wordmatch",
                false,
				"http://www.studio.example/welcome/race?app=id1199652148",
				"Assets/Textures/AppIcon/Seasonal/WordRace/WordRace_Standard_1024",
				"race-theme.json",
				"race-google-services.json",
				new string[]{ "homeSceneWordRace", "wordRaceGameScene" },
                "AMPLITUDE_API_KEY"
			)
		},
		{
			GameConfig.Golf,
			new GameConfigData(
				"Golf",
				"Mini Golf King",
                3060,
				"1223275295",
                "FACEBOOK_APP_ID",
                RuntimePlatform.Android,
				"com.garmedex.golf",
				"golf.entitlements",
                "merchant.com.tether.golf",
                true,
				"http://www.studio.example/welcome/golf?app=id1223275295",
				"Assets/Textures/AppIcon/golf-simple-icon-512",
				"gol-theme.json",
				"gol-google-services.json",
				new string[]{ "homeSceneGolf", "golfCubeGameScene" },
                "AMPLITUDE_API_KEY"
			)
		},
		{
			GameConfig.Pipe,
			new GameConfigData(
				"Pipe",
				"Pipe Cube",
                3396,
				"1241546247",
				"FACEBOOK_APP_ID",
				RuntimePlatform.Android,
				"com.garmedex.pipe",
				"pipe.entitlements",
                "merchant.com.tether.pipe",
                false,
				"http://www.studio.example/welcome/pipe?app=id1241546247",
				"Assets/Textures/AppIcon/pipe-cube-512",
				"pipe-theme.json",
				"pipe-google-services.json",
				new string[]{ "homeScenePipe", "pipeCubeGameScene", "pipeCubeIntroScene", "homeScenePipeTraining", "pipeCubeTrainingGameScene" },
                "AMPLITUDE_API_KEY"
			)
		},
		{
			GameConfig.GolfSolitaire,
			new GameConfigData(
				"Golf Solitaire",
				"Golf Solitaire Cube",
                3888,
				"1269671913",
				"FACEBOOK_APP_ID",
				RuntimePlatform.Android,
				"com.garmedex.solitaire.golf",
				"golf.entitlements",
                "merchant.com.tether.solitaire.golf",
                false,
				"http://www.studio.example/welcome/solitaire?app=id1269671913",
				"Assets/Textures/AppIcon/baseicon-go",
				"solgol-theme.json",
				"solgol-google-services.json",
				new string[]{ "homeScene", "golfSolitaireScene" },
                "AMPLITUDE_API_KEY"
			)
		},
		{
			GameConfig.Blitz21,
			new GameConfigData(
				"Blitz",
				"Blitz",
                4428,
				"1330011201",
				"FACEBOOK_APP_ID",
				RuntimePlatform.Android,
				"com.garmedex.blitz21",
				"blitz21.entitlements",
                "merchant.com.tether.blitz21",
                false,
				"http://www.studio.example/welcome/blitz21?app=id1330011201",
				"Assets/Textures/AppIcon/21Blitz-1024",
				"blitz-theme.json",
				"blitz-google-services.json",
				new string[]{ "homeSceneBlitz", "blitz21GameScene" },
                "AMPLITUDE_API_KEY"
			)
		},
		{
			GameConfig.Basketball,
			new GameConfigData(
				"Basketball",
				"Moneyball",
                4721,
				"1363768760",
				"FACEBOOK_APP_ID",
				RuntimePlatform.Android,
				"com.garmedex.basketball",
				"basketball.entitlements",
                "merchant.com.tether.basketball",
                false,
				"http://www.studio.example/welcome/moneyball?app=id1363768760",
				"Assets/Textures/AppIcon/icon-bball-v2",
				"basketball-theme.json",
				"basketball-google-services.json",
				new string[]{ "homeSceneBasketball", "basketballGameScene" },
                "AMPLITUDE_API_KEY"
			)
		},
		{
			GameConfig.Poker,
			new GameConfigData(
				"Poker",
				"Texas Solitaire",
                4615,
				"1399627778",
				"FACEBOOK_APP_ID",
				RuntimePlatform.Android,
				"com.garmedex.tetherpoker",
				"pokerblitz.entitlements",
                "merchant.com.tether.pokerblitz",
                false,
				"http://www.studio.example/welcome/poker?app=id1399627778",
				"Assets/Textures/AppIcon/TetherPoker_1024_android",
				"poker-theme.json",
				"poker-google-services.json",
				new string[]{ "homeScenePoker", "pokerGameScene" },
                "AMPLITUDE_API_KEY"
			)
		},
		{
			GameConfig.Backgammon,
			new GameConfigData(
				"Backgammon",
				"Backgammon Blitz",
                5384,
				"1447839111",
				"FACEBOOK_APP_ID",
				RuntimePlatform.Android,
				"com.garmedex.backgammon",
				"backgammon.entitlements",
                "merchant.com.tether.backgammon",
                false,
				"http://www.studio.example/welcome/backgammon?app=id1447839111",
				"Assets/Textures/AppIcon/appicon-backgammon-1024",
				"backgammon-theme.json",
				"backgammon-google-services.json",
				new string[]{ "homeSceneBackgammon", "backgammonGameScene" },
                "AMPLITUDE_API_KEY"
			)
		},
		{
			GameConfig.Cribbage,
			new GameConfigData(
				"Cribbage",
				"Cribbage Blitz",
                5434,
				"1447919543",
				"FACEBOOK_APP_ID",
				RuntimePlatform.Android,
				"com.garmedex.cribbage",
				"cribbage.entitlements",
                "merchant.com.tether.cribbage",
                false,
				"http://www.studio.example/welcome/cribbage?app=id1447919543",
				"Assets/Textures/AppIcon/appicon-cribbage-1024",
				"cribbage-theme.json",
				"cribbage-google-services.json",
				new string[]{ "homeSceneCribbage", "cribbageGameScene" },
                "AMPLITUDE_API_KEY"
			)
		},
		{
			GameConfig.MatchGame,
			new GameConfigData(
				"Match",
				"Mixmaster Showdown",
                3889,
				"1454584249",
				"FACEBOOK_APP_ID",
				RuntimePlatform.Android,
				"com.garmedex.match",
				"match.entitlements",
                "merchant.com.tether.match",
                false,
				"http://www.studio.example/welcome/match?app=id1454584249",
				"Assets/Textures/AppIcon/appicon-match-1024",
				"match-theme.json",
				"match-google-services.json",
				new string[]{ "homeSceneMatch", "matchGameScene" },
                "AMPLITUDE_API_KEY"
			)
		},
		{
			GameConfig.Marble,
			new GameConfigData(
				"Marble",
				"Marble Loop",
                5679,
				"",
				"",
				RuntimePlatform.Android,
				"com.garmedex.marble",
				"marble.entitlements",
                "merchant.com.tether.marble",
                false,
				"",
				"",
				"",
				"",
				new string[]{ "homeScene", "marbleGameScene" },
                ""
            )
        },
		{
			GameConfig.Sweeper,
			new GameConfigData(
				"Sweeper",
				"Sweeper Cube",
				5961,
				"1476761873",
				"",
				RuntimePlatform.Android,
				"com.garmedex.sweeper",
				"sweeper.entitlements",
                "merchant.com.tether.sweeper",
                false,
				"http://www.studio.example/welcome?app=id1476761873",
				"",
				"",
				"",
				new string[]{ "homeScene", "sweeperGameScene" },
                ""
			)
		},
		{
			GameConfig.Chessy,
			new GameConfigData(
				"Chessy",
				"Chessy Cube",
				6100,
				"1478012516",
				"",
				RuntimePlatform.Android,
				"com.garmedex.chess",
				"chess.entitlements",
				"",
				false,
				"http://www.studio.example/welcome?app=id1478012516",
				"",
				"",
				"",
				new string[]{ "homeScene", "chessyGameScene" },
				""
			)
		},
        {
			GameConfig.ChessBlitz,
			new GameConfigData(
				"ChessBlitz",
				"Chess Blitz",
				6306,
				"1480877628",
				"",
				RuntimePlatform.Android,
				"com.garmedex.chessBlitz",
				"chessBlitz.entitlements",
				"",
				false,
				"https://itunes.apple.com/us/app/id1480877628",
				"",
				"",
				"",
				new string[]{ "homeScene", "chessBlitzGameScene" },
				""
			)
		},
        {
            GameConfig.CubeArena,
            new GameConfigData(
                "CubeArena",
                "Cube Cube Arena",
                2461,   //GameID
                "1177283683",   //AppID used for share link
                "",   //AppID used for facebook
                RuntimePlatform.Android,   //iPhone or Android
                "com.garmedex.cubearena", //BundleID
                "cubearena.entitlements",   //Needs to be included in Assets in order for SKAlternateAccounts to build in app
                "merchant.com.tether.cubearena",
                false,
                "http://www.studio.example/welcome/cubecube?app=id1177283683", //AppTrackingLink
                "Assets/Textures/AppIcon/iTunesArtwork-cubeArena2",  //AppIcon
				"",
				"",
				new string[]{ "homeScene", "cubeCubeGameScene" },
                "AMPLITUDE_API_KEY" //AmplitudeID
            )
        },
        {
            GameConfig.TwoSQ,
            new GameConfigData(
                "Twosquare",
                "Twosquare",
                1987,       //GameID
                "",         //AppID used for share link
                "",         //AppID used for facebook
                RuntimePlatform.Android,   //iPhone or Android
                "",   //BundleID needs to be included in Assets in order for SKAlternateAccounts to build in app
                "",       //Entitlements Files under Assets/Plugins/iOS/SKAlternateAccounts/SKAlternateAccoutntsResources.bundle/AlternateAccountsEntitlements/
                "",
                false,
                "", //AppTrackingLink
                "Assets/Textures/AppIcon/iTunesArtwork-3sqv10",  //AppIcon
				"tsq-theme.json",
                "", //GoogleService Info.plist
				new string[]{ "homeScene", "twoSquareGameScene" },
                "" //AmplitudeID
            )
        },
        {
            GameConfig.TriPeaks,
            new GameConfigData(
                "TriPeaks",
                "TriPeaks Solitaire", 
                3889,       //GameID
                "1269673887",         //AppID used for share link
                "",         //AppID used for facebook
                RuntimePlatform.Android,   //iPhone or Android
                "com.garmedex.solitaire.tripeaks",   //BundleID needs to be included in Assets in order for SKAlternateAccounts to build in app
                "tripeaks.entitlements",       //Entitlements Files under Assets/Plugins/iOS/SKAlternateAccounts/SKAlternateAccoutntsResources.bundle/AlternateAccountsEntitlements/
                "merchant.com.tether.solitaire.tripeaks",
                true,
                "http://www.studio.example/welcome/solitaire?app=id1269673887", //AppTrackingLink
                "Assets/Textures/AppIcon/Seasonal/Spring/spring-kl",  //AppIcon
                "", //Theme file
                "",  //GoogleService Info.plist
				new string[]{ "homeScene-landscape", "triPeaksSolitaireScene" },
                "AMPLITUDE_API_KEY" //AmplitudeID
            )
        },
		{
			GameConfig.Football,
			new GameConfigData(
				"Football",
				"Football",
				0,
				"1363768165",
				"",
				RuntimePlatform.Android,
				"com.garmedex.football",
				"",
				"",
				false,
				"http://www.studio.example/welcome?app=id1363768165",
				"Assets/Textures/AppIcon/icon-bball",
				"", //Theme file
				"",  //GoogleService Info.plist
				new string[]{ "homeSceneFootball", "footballGameScene" },
				""
			)
		},
        {
            GameConfig.Gunswinger,
            new GameConfigData(
                "Gunswinger",
                "Gunswinger",
                0,
                "1244874961",
                "",
                RuntimePlatform.Android,
                "com.garmedex.gunswinger",
                "",
                "",
				false,
                "http://www.studio.example/welcome?app=id1244874961",
                "",
				"",
				"",
				new string[]{ "homeSceneGunswinger", "gunswingerGameScene" },
                ""
            )
        },
		{
			GameConfig.MergeGame,
			new GameConfigData(
				"Merge",
				"Merge Champions",
				6334,
				"1472276611",
				"FACEBOOK_APP_ID",
				RuntimePlatform.Android,
				"com.garmedex.merge",
				"merge.entitlements",
				"merchant.com.tether.merge",
				false,
				"http://www.studio.example/welcome/merge",
				"Assets/Textures/AppIcon/appicon-merge",
				"merge-theme.json",
				"merge-google-services.json",
				new string[]{ "homeSceneMerge", "mergeGameScene" },
				"AMPLITUDE_API_KEY"
			)
		},
		{
			GameConfig.OneSolitaire,
			new GameConfigData(
				"One Solitaire",
				"One Solitaire",
				6301,
				"1480765821",
				"FACEBOOK_APP_ID",
				RuntimePlatform.Android,
				"com.garmedex.solitaire.one",
				"onesol.entitlements",
				"merchant.com.tether.solitaire.one",
				false,
				"http://www.studio.example/welcome/solitaire",
				"Assets/Textures/AppIcon/appicon-onesolitaire-1024",
				"one-theme.json",
				"one-google-services.json",
				new string[]{ "homeScene", "oneSolitaireScene" },
				"AMPLITUDE_API_KEY"
			)
		}
	};

    /// <summary>
    /// Backing field for Instance. It stays null until Instance is first read.
    /// </summary>
    private static AppModel instance;

    /// <summary>
    /// Builds a new list on every call, so callers may sort or change it without touching the
    /// table. The order follows the iOS dictionary's enumeration order.
    /// </summary>
    public static List<GameConfig> GameConfigs()
    {
        // Keys are taken from the iOS table only. A title present only in the Android table would
        // never be listed.
        return new List<GameConfig>(_iosGameConfigData.Keys);
    }

	/// <summary>
	/// Holds no value of its own. Reads and writes go to TetherBuildConfig.Instance, so assigning a
	/// new config changes what every active-title lookup returns: GameID, FacebookAppID,
	/// EntitlementsFile, MerchantID, GoogleServices, HomeScene and AmplitudeId.
	/// </summary>
	public static GameConfig ActiveConfig
    {
        get { return TetherBuildConfig.Instance.ActiveConfig; }   //<- Do not change! Use TetherBuildConfig to change the App Config as needed
        set { TetherBuildConfig.Instance.ActiveConfig = value; }   //<- Do not change! Use TetherBuildConfig to change the App Config as needed
    }

    /// <summary>
    /// Plain pass-through to TetherBuildConfig.Instance; neither table is consulted.
    /// </summary>
    public static bool SkillzEnabled
    {
        get { return TetherBuildConfig.Instance.SkillzEnabled; }
    }

    /// <summary>
    /// Plain pass-through of the Skillz SDK environment value held by TetherBuildConfig.Instance;
    /// neither table is consulted.
    /// </summary>
    public static SkillzSDK.Environment SkillzEnvironment
    {
        get { return TetherBuildConfig.Instance.SkillzEnvironment; }
    }

    public static int GameID
    {
		// Reads the iOS table even on Android builds. This gives the same result there because
		// each title stores the same game id in both tables.
		get { return _iosGameConfigData[ActiveConfig]._gameId; }
    }

    public static string FacebookAppID
    {
        // Falls back only when the stored id equals string.Empty. A null value would fail the ==
        // test and be returned as is. Example: Sweeper stores an empty id, so it gets the default
        // constant, while Klondike returns its own stored value.
        get {
            if (_iosGameConfigData[ActiveConfig]._facebookAppId == string.Empty)
            {
                return "DEFAULT_FACEBOOK_APP_ID";
            }
            return _iosGameConfigData[ActiveConfig]._facebookAppId;
        }
    }

    /// <summary>
    /// Example: Klondike with IPhonePlayer returns the iOS entry's bundle id, and Klondike with
    /// Android returns the Android entry's. Any other RuntimePlatform value, including editor
    /// platforms, also takes the Android branch.
    /// </summary>
    public static string BundleID(GameConfig config, RuntimePlatform platform)
    {
        // The dictionary indexer is the only call in this block that can throw, and it does so
        // with KeyNotFoundException when the config has no entry in the chosen table.
        try
        {
            if (platform == RuntimePlatform.IPhonePlayer)
                return _iosGameConfigData[config]._bundleId;
            else
                return _androidGameConfigData[config]._bundleId;
        }
        catch(Exception e)
        {
            // Logs the config and platform names so the missing pair can be identified from the
            // log, then lets the exception propagate, so callers still see the failure.
            Debug.LogError("No config data found for " + config.ToString() + " for platform " + platform.ToString());
            throw e;
        }
    }

    public static string EntitlementsFile
    {
		// Active title, iOS table. Returns only the file name, and an empty string for titles that
		// define none, such as Football.
		get { return _iosGameConfigData[ActiveConfig]._entitlementsFile; }
    }

    public static string MerchantID
    {
		// Active title, iOS table. Returns an empty string for Chessy and ChessBlitz.
		get { return _iosGameConfigData[ActiveConfig]._merchantId; }
    }

    public static bool OrientationLandscape(GameConfig config)
    {
        // Takes an explicit config instead of the active one and reads the iOS table. It returns
        // true only for Golf and TriPeaks.
        return _iosGameConfigData[config]._isLandscape;
    }

    /// <summary>
    /// Because iOS defaults to true, a one-argument call always returns the iOS link. Passing false
    /// reads the Android table instead. Example: Klondike with false gives the Android landing
    /// link, and without it the iOS link ending in its app id.
    /// </summary>
    public static string AppTrackingLink(GameConfig config, bool iOS = true)
    {
        if(iOS)
            return _iosGameConfigData[config]._appTrackingLink;
        else
            return _androidGameConfigData[config]._appTrackingLink;
    }

    public static string AppTitle(GameConfig config)
    {
        // Takes an explicit config and reads the iOS table. Every title stores the same title text
        // in both tables.
        return _iosGameConfigData[config]._appTitle;
    }

    public static string ProductName(GameConfig config)
    {
        // iOS table only. The Android product names for Spider, Pyramid and Freecell differ from
        // the iOS ones, but they are never returned here.
        return _iosGameConfigData[config]._productName;
    }

    public static string AppIcon(GameConfig config, bool iOS = true)
    {
        // Same selection rule as AppTrackingLink: the default flag gives the iOS icon path, and
        // false gives the Android one. Empty paths are returned unchanged, with no fallback.
        if(iOS)
            return _iosGameConfigData[config]._appIcon;
        else
            return _androidGameConfigData[config]._appIcon;
    }

    public static string ThemeFile(GameConfig config)
    {
        // Only an exact empty string triggers the fallback. Example: TriPeaks and CubeArena store
        // an empty theme, so each call for them logs a warning and returns Klondike's theme file
        // name. Spider returns its own spider-theme.json.
        if (_iosGameConfigData[config]._themeFile != string.Empty)
        {
            return _iosGameConfigData[config]._themeFile;
        }
        else
        {
            Debug.LogWarning("No theme file defined in appmodel for " + config.ToString());
            // This literal matches the theme file stored in Klondike's entry. If that entry is
            // renamed, this default must be changed to match.
            return "klo-theme.json";
        }
    }

    public static string GoogleServices(RuntimePlatform platform)
    {
        // The platform picks the table, but the title is always the active one. Example: with Golf
        // active, IPhonePlayer gives its plist name and Android gives its JSON name. Titles with
        // an empty value, such as Sweeper, return the empty string.
        if (platform == RuntimePlatform.IPhonePlayer)
            return _iosGameConfigData[ActiveConfig]._googleServices;
        else
            return _androidGameConfigData[ActiveConfig]._googleServices;
    }

	public static string HomeScene
	{
		// Index 0 of the active title's iOS scene list. The Android list is never read, so
		// Freecell's home scene is "homeSceneShared" on every platform even though its Android
		// entry names "homeScene".
		get { return _iosGameConfigData[ActiveConfig]._sceneList[0]; }
	}

    public static string GameScene(GameConfig config)
    {
        // Index 1 of the given title's iOS scene list. A list with fewer than two names would
        // throw IndexOutOfRangeException here; every current list has at least two.
        return _iosGameConfigData[config]._sceneList[1];
    }

    public static string[] SceneList(GameConfig config)
    {
        // Clone returns object, hence the cast. The copy keeps callers from changing the shared
        // array stored in the table, which every later read of this title would otherwise see. A
        // shallow copy is enough because strings are immutable.
        return (string[]) _iosGameConfigData[config]._sceneList.Clone();
    }

	public static string AmplitudeId
	{
		// Active title, iOS table. Empty strings are returned as is.
		get { return _iosGameConfigData[ActiveConfig]._amplitudeId; }
	}

    public static AppModel Instance
    {
        // Creates the instance on first read and returns the cached one after that. The object
        // holds no state of its own, because all data lives in the static tables.
        get { return instance ?? (instance = new AppModel()); }
    }

	/// <summary>
	/// Returns the title of every app associated with this project.
	/// </summary>
	public static List<string> GetAppTitles()
	{
		// A new list on each call, holding one title per iOS entry, so its count matches
		// GameConfigs().Count.
		List<string> titles = new List<string>();

		// Iterates the iOS table in the dictionary's enumeration order. Titles come out in the
		// same order as the keys from GameConfigs.
		foreach(var config in _iosGameConfigData.Values)
		{
			titles.Add(config._appTitle);
		}

		return titles;
	}

	/// <summary>
	/// Reverse of AppTitle. It compares with ordinal, case-sensitive string equality and returns
	/// the first match, and titles are unique, so any title from GetAppTitles maps back to exactly
	/// one key. Example: "Blitz" gives Blitz21, "Golf Solitaire" gives GolfSolitaire, and "golf"
	/// matches nothing.
	/// </summary>
	public static GameConfig GetGameConfigForAppTitle(string appTitle)
	{
		foreach(KeyValuePair<GameConfig, GameConfigData> entry in _iosGameConfigData)
		{
			// A null appTitle compares unequal to every stored title, so it also ends in the
			// exception below.
			if(entry.Value._appTitle == appTitle)
			{
				return entry.Key;
			}
		}
		// Throws a plain System.Exception, so callers must catch Exception itself to handle an
		// unknown title. The message begins with the title that was looked up.
		throw new System.Exception(appTitle + " not found in AppModel.GameConfigs. Later Bro");
	}

	public void loadFromJson(Dictionary<string,object> apiData)
	{
    }
}
