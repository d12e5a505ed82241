// The start of the plug-in on the stand-ins. It does BepInEx's and the game's part and no more:
// it writes a stand-in DiVE install (unless COPYX_DIVE_DIR already names a folder), loads the
// plug-in as BepInEx does, lets the game collect and load its content and reach the title screen
// with one local user, runs the engine's frames for a while, prints the log and quits.
//   CopyXExample             the title screen for 5 s of game time
//   CopyXExample --lorviro   as Lorviro's test runner starts the game: the launch file in place, then
//                            the check lines LorviroTest writes beside it, printed at the end
//   CopyXExample --play      a run with Copy X, played through his input bank
using System;
using Console = System.Console;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using CopyXSurvivor;
using RoR2;
using Stubs.Dive;
using UnityEngine;

namespace CopyXExample
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string game = Path.Combine(AppContext.BaseDirectory, "game");
            Paths.GameRootPath = game;
            if (Environment.GetEnvironmentVariable("COPYX_DIVE_DIR") == null)
            {
                string dive = Path.Combine(game, "DiVE");
                WriteDiveInstall(dive);
                Environment.SetEnvironmentVariable("COPYX_DIVE_DIR", dive);
            }
            string checks = args.Contains("--lorviro") ? PlaceLaunchFile() : null;

            Chainloader.Load<Plugin>();
            StandInGame.Boot();
            if (checks != null)
            {
                Engine.RunUntil(() => File.Exists(checks) && File.ReadAllText(checks).Contains("etank-works"), 600f);
                Console.WriteLine("--- " + checks);
                Console.Write(File.Exists(checks) ? File.ReadAllText(checks) : "(no check lines)\n");
                // The runner takes its launch file away when it is done, so the next start is a plain one.
                File.Delete(Path.Combine(Path.GetDirectoryName(checks), LorviroTest.Slug + ".json"));
            }
            else if (args.Contains("--play")) Player.Play();
            else Engine.Run(5f);
            Engine.Quit();
            return 0;
        }

        // One file per DiveSources row, named by its bundleFile, holding what the plug-in reads from it.
        public static void WriteDiveInstall(string dir)
        {
            Directory.CreateDirectory(dir);
            foreach (var row in Sheets.DiveSources)
            {
                string path = Path.Combine(dir, row.bundleFile);
                if (row.id == "model")
                    DiveInstall.WriteModel(path, row.asset, Sheets.Colors.Select(c => c.texture));
                else if (row.asset == "*")
                    DiveInstall.WriteClips(path, Sheets.Animations.Where(a => a.source == row.id).Select(a => a.clip),
                        clip => Sheets.Animations.Any(a => a.clip == clip && a.loop));
                else if (row.id.StartsWith("snd_"))
                    DiveInstall.WriteBank(path, Sheets.Sounds.Where(s => s.bank == row.bundleFile)
                        .SelectMany(s => s.awbIndex.Split(',')).Select(i => int.Parse(i.Trim())));
                else
                    DiveInstall.WriteIcon(path, row.asset);
            }
        }

        // Lorviro's runner leaves its launch file where LorviroTest reads it; the old check lines go.
        public static string PlaceLaunchFile()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Lorviro", "test");
            Directory.CreateDirectory(folder);
            string checks = Path.Combine(folder, "checks.txt");
            File.Delete(checks);
            File.WriteAllText(Path.Combine(folder, LorviroTest.Slug + ".json"), "{ \"checks\": \"checks.txt\" }");
            return checks;
        }
    }
}
