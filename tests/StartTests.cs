// Start-up (job 1), finding the install (DiveAssets) and Lorviro's checks (job 18), each from the
// example's start in a process of its own where a fresh start is needed.
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace CopyXSurvivor.Tests
{
    public class StartTests
    {
        static string Temp(string name)
        {
            // A GUID in N format adds 32 hex digits with no dashes, so every call makes a new
            // empty folder and runs never share one.
            string dir = Path.Combine(Game.Root, name + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void StartsFromTheInstallAndRegistersHim()
        {
            string data = Temp("data");
            string output = Game.Example("", ("XDG_DATA_HOME", data), ("COPYX_DIVE_DIR", null));
            Assert.Contains("Seraph model loaded", output);
            Assert.Contains("DiVE assets loaded from", output);
            Assert.Contains("Copy X built: 7 skills, 9 states", output);
            Assert.Contains("SurvivorCatalog: Commando, CopyX", output);
            Assert.DoesNotContain("Error", output);
            // The settings file is written with every entry, and no run checks without the launch file.
            string config = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "game", "BepInEx", "config", Plugin.GUID + ".cfg"));
            // Each entry line has the form name = value, so counting lines that contain " = "
            // counts the entries written.
            Assert.Equal(11, config.Split('\n').Count(l => l.Contains(" = ")));
            Assert.False(Directory.Exists(Path.Combine(data, "Lorviro")));
        }

        [Fact]
        public void WithoutAnInstallNothingIsRegisteredOrPatched()
        {
            string home = Temp("home");
            string output = Game.Example("", ("COPYX_DIVE_DIR", Path.Combine(home, "nowhere")), ("HOME", home), ("XDG_DATA_HOME", home));
            Assert.Contains("MEGA MAN X DiVE Offline was not found", output);
            Assert.Contains("[test] fail dive-assets-loaded: MEGA MAN X DiVE Offline not found", output);
            // The newline after Commando shows that no other survivor follows in the list;
            // removing \r makes the check the same for both kinds of line endings.
            Assert.Contains("SurvivorCatalog: Commando\n", output.Replace("\r", ""));
            Assert.DoesNotContain("Copy X built", output);
        }

        [Fact]
        public void LorviroChecksAllPass()
        {
            string output = Game.Example("--lorviro", ("XDG_DATA_HOME", Temp("data")), ("COPYX_DIVE_DIR", null));
            // Only the part from the first "--- " onwards is checked, and each check must be on a
            // line of its own reading pass and its name.
            string checks = output.Substring(output.IndexOf("--- ", StringComparison.Ordinal));
            foreach (var check in new[] { "dive-assets-loaded", "survivor-registered", "voice-loaded", "copyx-spawned", "animations-playing", "skills-fire", "seraph-form", "seraph-ends", "etank-works" })
                Assert.Contains("\npass " + check + "\n", checks.Replace("\r", ""));
            Assert.DoesNotContain("fail", checks);
        }

        // The env setting, then paths.cfg, then the DiveFolder setting; null when none holds the install.
        [Fact]
        public void FindsTheInstallInOrderOfPrecedence()
        {
            Game.Boot();
            string a = Temp("a"), b = Temp("b");
            ExampleInstall(a);
            ExampleInstall(b);
            string paths = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CopyXSurvivor", "paths.cfg");
            Directory.CreateDirectory(Path.GetDirectoryName(paths));
            File.WriteAllText(paths, "/no/such/folder\n" + b + "\n");
            try
            {
                // The environment variable is set to Game.DiveDir (the finally restores that
                // value), so it wins over both the paths file and the argument.
                Assert.Equal(Game.DiveDir, DiveAssets.FindDiveDir(a));
                Environment.SetEnvironmentVariable("COPYX_DIVE_DIR", Path.Combine(a, "missing"));
                // The variable now points to a missing folder, so the search moves on to the paths
                // file, skips its first line (also a missing folder) and takes b.
                Assert.Equal(b, DiveAssets.FindDiveDir(a));
                File.Delete(paths);
                // With no paths file left, the folder passed in, which stands for the DiveFolder
                // setting, is the one used.
                Assert.Equal(a, DiveAssets.FindDiveDir(a));
                Assert.Null(DiveAssets.FindDiveDir(Temp("empty")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("COPYX_DIVE_DIR", Game.DiveDir);
                File.Delete(paths);
            }
        }

        /// <summary>
        /// The example program writes an install into the folder, so each one can be found as a
        /// real install.
        /// </summary>
        static void ExampleInstall(string dir) => CopyXExample.Program.WriteDiveInstall(dir);

        [Fact]
        public void LoadSaysWhichBundleIsMissing()
        {
            Game.Boot();
            // DataDir is saved first and put back in the finally, so the failed load below leaves
            // later tests using the same data folder.
            string dataDir = DiveAssets.DataDir;
            string dir = Temp("broken");
            try
            {
                // An empty folder has no bundles, so Load returns false and its error names both
                // the model bundle and the folder.
                Assert.False(DiveAssets.Load(dir));
                Assert.Contains("the model bundle", DiveAssets.Error);
                Assert.Contains(dir, DiveAssets.Error);
            }
            finally { DiveAssets.DataDir = dataDir; }
        }
    }
}
