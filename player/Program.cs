// The player: what the Unity player does for one title. It loads the title's home scene with the scene
// builders, then reads typed commands from standard input, one a line, and runs them (see Commands).
//   dotnet run --project player -- <Title> [--rule Key=Value ...] [< commands.txt]
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    public static int Main(string[] args)
    {
        string title = null;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--rule" && i + 1 < args.Length)
            {
                string rule = args[++i];
                int eq = rule.IndexOf('=');
                if (eq <= 0)
                {
                    Console.WriteLine("--rule wants Key=Value, not '" + rule + "'");
                    return 1;
                }
                SkillzCrossPlatform.Rules[rule.Substring(0, eq)] = rule.Substring(eq + 1);
            }
            else if (title == null)
            {
                title = args[i];
            }
            else
            {
                Console.WriteLine("Unexpected argument '" + args[i] + "'");
                return 1;
            }
        }

        AppModel.GameConfig config;
        if (title == null || !Enum.TryParse(title, true, out config) || !Enum.IsDefined(typeof(AppModel.GameConfig), config)
            || char.IsDigit(title[0]) || title[0] == '-')
        {
            Console.WriteLine("Usage: Player <Title> [--rule Key=Value ...] [< commands.txt]");
            Console.WriteLine("Titles: " + string.Join(", ", Enum.GetNames(typeof(AppModel.GameConfig))));
            return 1;
        }

        Boot(config);

        string line;
        while (!Commands.Stopped && !Application.QuitRequested && (line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
            {
                continue;
            }
            Console.WriteLine("> " + line);
            Commands.Run(line);
        }
        return 0;
    }

    // Makes the title active and loads its home scene, as the device does at launch.
    public static void Boot(AppModel.GameConfig config)
    {
        Scenes.RegisterAll();
        AppModel.ActiveConfig = config;
        SceneManager.LoadScene(AppModel.HomeScene);
        Engine.RunFrames(5);
    }
}
