// The game the tests play: started once per test process as the example starts it (the stand-in
// DiVE install, the plug-in loaded as BepInEx does, the title screen), with the player's own
// settings file in place. A run is started as Lorviro's runner starts one, and every move goes
// through the body's input bank.
using System;
using Console = System.Console;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using CopyXExample;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using RoR2;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace CopyXSurvivor.Tests
{
    static class Game
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "copyx-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly string DiveDir = Path.Combine(Root, "DiVE");

        static Game()
        {
            // LocalApplicationData (paths.cfg, Lorviro's launch file) is a fresh folder of its own.
            Directory.CreateDirectory(Path.Combine(Root, "data"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));
            Paths.GameRootPath = Path.Combine(Root, "game");
            Directory.CreateDirectory(Paths.ConfigPath);
            // The player's own settings, read back at the start.
            File.WriteAllText(Path.Combine(Paths.ConfigPath, Plugin.GUID + ".cfg"), "[Model]\nYaw = 90\nScale = 1.2\n[Seraph]\nScale = 1.5\n");
            Program.WriteDiveInstall(DiveDir);
            Environment.SetEnvironmentVariable("COPYX_DIVE_DIR", DiveDir);
            Chainloader.Load<Plugin>();
            // NAudio's output device needs Windows' winmm, so it can't open here and the plug-in
            // mixes nothing: a mixer that nothing reads stands in for an open device.
            typeof(DiveSound).GetField("mixer", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new MixingSampleProvider(WaveFormat.CreateIeeeFloatWaveFormat(48000, 2)) { ReadFully = true });
            StandInGame.Boot();
        }

        public static void Boot() { }

        // A new run with the given body (Copy X by default), standing still on the floor.
        public static CharacterBody Run(GameObject bodyPrefab = null)
        {
            // The monsters of earlier runs go with them.
            foreach (var master in UnityEngine.Object.FindObjectsOfType<CharacterMaster>().Where(m => m.name == "LemurianMaster"))
            {
                if (master.GetBody()) UnityEngine.Object.DestroyImmediate(master.GetBody().gameObject);
                UnityEngine.Object.DestroyImmediate(master.gameObject);
            }
            var body = Player.StartRun(bodyPrefab ?? Content.BodyPrefab);
            Engine.Run(0.6f);
            return body;
        }

        public static CharacterBody Lemurian(Vector3 at) => Player.SpawnLemurian(at);

        public static void Aim(CharacterBody body, Vector3 at) => body.inputBank.aimDirection = (at - body.inputBank.aimOrigin).normalized;

        public static void Hold(ref InputBankTest.ButtonState button, float seconds)
        {
            button.down = true;
            Engine.Run(seconds);
            button.down = false;
        }

        // The console lines written while the action runs.
        public static List<string> Log(Action action)
        {
            var was = Console.Out;
            var lines = new StringWriter();
            Console.SetOut(lines);
            try { action(); }
            finally { Console.SetOut(was); }
            return lines.ToString().Split('\n').Select(l => l.TrimEnd('\r')).ToList();
        }

        // DiveSound's own record of when each id last played.
        public static Dictionary<string, float> LastPlayed =>
            (Dictionary<string, float>)typeof(DiveSound).GetField("lastPlayed", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        // The example, started in a process of its own; its output.
        public static string Example(string args, params (string name, string value)[] environment)
        {
            var start = new ProcessStartInfo("dotnet", "\"" + typeof(Program).Assembly.Location + "\" " + args)
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            foreach (var (name, value) in environment) start.Environment[name] = value;
            using var process = Process.Start(start);
            var error = process.StandardError.ReadToEndAsync();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output + error.Result;
        }
    }
}
