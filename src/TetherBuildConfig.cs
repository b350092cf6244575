using UnityEngine;
using Sirenix.OdinInspector;

#if UNITY_EDITOR
using UnityEditor;
#endif

[CreateAssetMenu(fileName = "New Config", menuName = "Tether/New Build Config")]
public class TetherBuildConfig : ScriptableObject
{
    public bool SkillzEnabled = true;
    public SkillzSDK.Environment SkillzEnvironment = SkillzSDK.Environment.Production;


    public AppModel.GameConfig ActiveConfig = AppModel.GameConfig.Poker;

    [Header("App versions: Major, Minor, Build")]
    public Vector3Int versionBubble = new Vector3Int(1, 15, 62);
    public Vector3Int versionCubeCube = new Vector3Int(1, 16, 79);
    public Vector3Int versionGolf = new Vector3Int(1, 8, 38);
    public Vector3Int versionPipe = new Vector3Int(1, 11, 50);
    public Vector3Int versionThreeSquare = new Vector3Int(1, 8, 25);
    public Vector3Int versionBackgammon = new Vector3Int(1, 0, 1);
    public Vector3Int versionMatchGame = new Vector3Int(1, 0, 1);
    public Vector3Int versionCribbage = new Vector3Int(1, 0, 1);
    public Vector3Int versionMarble = new Vector3Int(0, 0, 1);
    public Vector3Int versionSweeper = new Vector3Int(0, 0, 1);
    public Vector3Int versionChess = new Vector3Int(0, 0, 1);
    public Vector3Int versionMergeGame = new Vector3Int(1, 0, 1);

    [HideInInspector]
    public Vector3Int version21Blitz = new Vector3Int(1, 6, 37);
    [HideInInspector]
    public Vector3Int versionFreecell = new Vector3Int(1, 20, 48);
    [HideInInspector]
    public Vector3Int versionKlondike = new Vector3Int(1, 18, 65);
    [HideInInspector]
    public Vector3Int versionGolfSolitaire = new Vector3Int(1, 7, 27);
    [HideInInspector]
    public Vector3Int versionPoker = new Vector3Int(1, 4, 34);
    [HideInInspector]
    public Vector3Int versionPyramid = new Vector3Int(1, 17, 47);
    [HideInInspector]
    public Vector3Int versionSpider = new Vector3Int(1, 20, 44);
    [HideInInspector]
    public Vector3Int versionBasketball = new Vector3Int(1, 1, 36);
    [HideInInspector]
    public Vector3Int versionQuestion = new Vector3Int(1, 23, 91);
    [HideInInspector]
    public Vector3Int versionWord = new Vector3Int(1, 11, 60);
    [HideInInspector]
    public Vector3Int versionWordRace = new Vector3Int(1, 7, 35);

    [Title("Splash Screens")]
    [LabelText("Bubble")]
    [LabelWidth(100)]
    public SplashScreenConfig splashConfigBubble;
    [LabelText("CubeCube")]
    [LabelWidth(100)]
    public SplashScreenConfig splashConfigCubeCube;
    [LabelText("Golf")]
    [LabelWidth(100)]
    public SplashScreenConfig splashConfigGolf;
    [LabelText("Pipe")]
    [LabelWidth(100)]
    public SplashScreenConfig splashConfigPipe;
    [LabelText("ThreeSQ")]
    [LabelWidth(100)]
    public SplashScreenConfig splashConfigThreeSquare;
    [LabelText("Backgammon")]
    [LabelWidth(100)]
    public SplashScreenConfig splashConfigBackgammon;
    [LabelText("Match")]
    [LabelWidth(100)]
    public SplashScreenConfig splashConfigMatchGame;
    [LabelText("Marble")]
    [LabelWidth(100)]
    public SplashScreenConfig splashConfigMarble;
    [LabelText("Sweeper")]
    [LabelWidth(100)]
    public SplashScreenConfig splashConfigSweeper;
    [LabelText("Chessy")]
    [LabelWidth(100)]
    public SplashScreenConfig splashConfigChessy;
    [LabelText("Merge")]
    [LabelWidth(100)]
    public SplashScreenConfig splashConfigMergeGame;

    [HideInInspector]
    public SplashScreenConfig splashConfig21Blitz;
    [HideInInspector]
    public SplashScreenConfig splashConfigFreecell;
    [HideInInspector]
    public SplashScreenConfig splashConfigGolfSolitaire;
    [HideInInspector]
    public SplashScreenConfig splashConfigKlondike;
    [HideInInspector]
    public SplashScreenConfig splashConfigPyramid;
    [HideInInspector]
    public SplashScreenConfig splashConfigSpider;
    [HideInInspector]
    public SplashScreenConfig splashConfigCribbage;
    [HideInInspector]
    public SplashScreenConfig splashConfigPoker;
    [HideInInspector]
    public SplashScreenConfig splashConfigBasketball;
    [HideInInspector]
    public SplashScreenConfig splashConfigQuestion;
    [HideInInspector]
    public SplashScreenConfig splashConfigWord;
    [HideInInspector]
    public SplashScreenConfig splashConfigWordRace;

    static TetherBuildConfig _instance;
    public static TetherBuildConfig Instance
    {
        get
        {
            if (_instance == null)
            {
                var configs = Resources.LoadAll<TetherBuildConfig>("");
                if (configs.Length > 0)
                {
                    _instance = configs[0];
                }
            }
            return _instance;
        }
    }

    public Vector3Int getVersion(AppModel.GameConfig which)
    {
        switch (which)
        {
            case AppModel.GameConfig.Backgammon: return versionBackgammon;
            case AppModel.GameConfig.Basketball: return versionBasketball;
            case AppModel.GameConfig.Blitz21: return version21Blitz;
            case AppModel.GameConfig.Bubble: return versionBubble;
            case AppModel.GameConfig.Cribbage: return versionCribbage;
            case AppModel.GameConfig.CubeCube: return versionCubeCube;
            case AppModel.GameConfig.Freecell: return versionFreecell;
            case AppModel.GameConfig.Golf: return versionGolf;
            case AppModel.GameConfig.GolfSolitaire: return versionGolfSolitaire;
            case AppModel.GameConfig.Klondike: return versionKlondike;
            case AppModel.GameConfig.MatchGame: return versionMatchGame;
            case AppModel.GameConfig.Pipe: return versionPipe;
            case AppModel.GameConfig.Poker: return versionPoker;
            case AppModel.GameConfig.Pyramid: return versionPyramid;
            case AppModel.GameConfig.Question: return versionQuestion;
            case AppModel.GameConfig.Spider: return versionSpider;
            case AppModel.GameConfig.ThreeSQ: return versionThreeSquare;
            case AppModel.GameConfig.Word: return versionWord;
            case AppModel.GameConfig.WordMatch: return versionWordRace;
            case AppModel.GameConfig.Marble: return versionMarble;
            case AppModel.GameConfig.Sweeper: return versionSweeper;
            case AppModel.GameConfig.Chessy: return versionChess;
            case AppModel.GameConfig.MergeGame: return versionMergeGame;
            default: return Vector3Int.zero;
        }
    }

    public void setVersion(AppModel.GameConfig which, Vector3Int vers)
    {
        switch (which)
        {
            case AppModel.GameConfig.Backgammon: versionBackgammon = vers; break;
            case AppModel.GameConfig.Basketball: versionBasketball = vers; break;
            case AppModel.GameConfig.Blitz21: version21Blitz = vers; break;
            case AppModel.GameConfig.Bubble: versionBubble = vers; break;
            case AppModel.GameConfig.Cribbage: versionCribbage = vers; break;
            case AppModel.GameConfig.CubeCube: versionCubeCube = vers; break;
            case AppModel.GameConfig.Freecell: versionFreecell = vers; break;
            case AppModel.GameConfig.Golf: versionGolf = vers; break;
            case AppModel.GameConfig.GolfSolitaire: versionGolfSolitaire = vers; break;
            case AppModel.GameConfig.Klondike: versionKlondike = vers; break;
            case AppModel.GameConfig.MatchGame: versionMatchGame = vers; break;
            case AppModel.GameConfig.Pipe: versionPipe = vers; break;
            case AppModel.GameConfig.Poker: versionPoker = vers; break;
            case AppModel.GameConfig.Pyramid: versionPyramid = vers; break;
            case AppModel.GameConfig.Question: versionQuestion = vers; break;
            case AppModel.GameConfig.Spider: versionSpider = vers; break;
            case AppModel.GameConfig.ThreeSQ: versionThreeSquare = vers; break;
            case AppModel.GameConfig.Word: versionWord = vers; break;
            case AppModel.GameConfig.WordMatch: versionWordRace = vers; break;
            case AppModel.GameConfig.Marble: versionMarble = vers; break;
            case AppModel.GameConfig.Sweeper: versionSweeper = vers; break;
            case AppModel.GameConfig.Chessy: versionChess = vers; break;
            case AppModel.GameConfig.MergeGame: versionMergeGame = vers; break;
        }
    }

    public SplashScreenConfig getSplashScreenConfig(AppModel.GameConfig which)
    {
        switch (which)
        {
            case AppModel.GameConfig.Backgammon: return splashConfigBackgammon;
            case AppModel.GameConfig.Blitz21: return splashConfig21Blitz;
            case AppModel.GameConfig.Freecell: return splashConfigFreecell;
            case AppModel.GameConfig.GolfSolitaire: return splashConfigGolfSolitaire;
            case AppModel.GameConfig.Klondike: return splashConfigKlondike;
            case AppModel.GameConfig.MatchGame: return splashConfigMatchGame;
            case AppModel.GameConfig.Poker: return splashConfigPoker;
            case AppModel.GameConfig.Pyramid: return splashConfigPyramid;
            case AppModel.GameConfig.Spider: return splashConfigSpider;
            case AppModel.GameConfig.Cribbage: return splashConfigCribbage;
            case AppModel.GameConfig.Basketball: return splashConfigBasketball;
            case AppModel.GameConfig.Bubble: return splashConfigBubble;
            case AppModel.GameConfig.CubeCube: return splashConfigCubeCube;
            case AppModel.GameConfig.Golf: return splashConfigGolf;
            case AppModel.GameConfig.Pipe: return splashConfigPipe;
            case AppModel.GameConfig.Question: return splashConfigQuestion;
            case AppModel.GameConfig.ThreeSQ: return splashConfigThreeSquare;
            case AppModel.GameConfig.Word: return splashConfigWord;
            case AppModel.GameConfig.WordMatch: return splashConfigWordRace;
            case AppModel.GameConfig.Marble: return splashConfigMarble;
            case AppModel.GameConfig.Sweeper: return splashConfigSweeper;
            case AppModel.GameConfig.Chessy: return splashConfigChessy;
            case AppModel.GameConfig.MergeGame: return splashConfigMergeGame;
            default: return null;
        }
    }
}
