// His voice and sounds (job 15): the DiVE banks decoded, Play's rules (interrupts, cooldown,
// volume settings, distance), the body's voice calls and the game sounds that stand in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using NAudio.Wave.SampleProviders;
using RoR2;
using Stubs.Dive;
using UnityEngine;
using Xunit;

namespace CopyXSurvivor.Tests
{
    public class SoundTests
    {
        public SoundTests() => Game.Boot();

        /// <summary>
        /// Every private member reached here is static, so one set of flags serves them all.
        /// </summary>
        static readonly BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Static;

        /// <summary>
        /// Reflection calls the private bank reader, which returns one entry per slot in the bank,
        /// so a broken slot comes back as null instead of being skipped.
        /// </summary>
        static List<float[]> ReadBank(string path) => (List<float[]>)typeof(DiveSound).GetMethod("ReadBank", Private).Invoke(null, new object[] { path });

        static MixingSampleProvider Mixer => (MixingSampleProvider)typeof(DiveSound).GetField("mixer", Private).GetValue(null);

        /// <summary>
        /// The sum is taken in double so that squaring and averaging thousands of samples loses
        /// less precision.
        /// </summary>
        static float Rms(float[] samples) => (float)Math.Sqrt(samples.Average(s => (double)s * s));

        [Fact]
        public void BankDecodesToStereo48kAndABrokenEntryKeepsItsPlace()
        {
            string path = Path.Combine(Game.Root, "bank.awb");
            // The asserts below treat the first tone as half a second at amplitude 0.5 and the
            // third as a quarter second at 0.25, with an empty slot between them.
            File.WriteAllBytes(path, Awb.Bank(new[] { Hca.Tone(440f, 0.5f, 44100, 1, 0.5f), null, Hca.Tone(660f, 0.25f, 48000, 2, 0.25f) }));
            var clips = ReadBank(path);
            Assert.Equal(3, clips.Count);
            Assert.Null(clips[1]);
            // Interleaved stereo at 48 kHz: two samples per frame; a sine's RMS is its amplitude / sqrt 2.
            Assert.Equal(48000.0, clips[0].Length, 0.02 * 48000);
            Assert.Equal(0.5f / MathF.Sqrt(2f), Rms(clips[0]), 0.02f);
            Assert.Equal(24000.0, clips[2].Length, 0.02 * 24000);
            Assert.Equal(0.25f / MathF.Sqrt(2f), Rms(clips[2]), 0.01f);
            // Index 1000 is the left sample of frame 500 and 1001 its right one, so a one-channel
            // source must come out as the same value on both sides.
            Assert.Equal(clips[0][1000], clips[0][1001]);
            // The test bank is read on its own, so the count of loaded sounds still matches the
            // sheet's rows.
            Assert.Equal(Sheets.Sounds.Length, DiveSound.Loaded);
        }

        [Fact]
        public void PlayingAnIdAgainCutsOffOnlyAnInterruptibleSound()
        {
            // Playing the same id again cut off the first handle, so it reads nothing; the second
            // was started with allowInterrupt false, so the third leaves it playing.
            var first = DiveSound.Play("death_voice");
            var second = DiveSound.Play("death_voice", null, false, allowInterrupt: false);
            var third = DiveSound.Play("death_voice");
            var buffer = new float[64];
            Assert.Equal(0, first.Read(buffer, 0, 64));
            Assert.Equal(64, second.Read(buffer, 0, 64));
            Assert.Equal(64, third.Read(buffer, 0, 64));
            // Both live handles are stopped so they don't keep playing into the mixer while later
            // tests run.
            third.Stop();
            second.Stop();
        }

        [Fact]
        public void WithoutAnOutputDeviceNothingIsMixed()
        {
            // The mixer field is set to null and put back in the finally, so the other tests still
            // find the real one afterwards.
            var field = typeof(DiveSound).GetField("mixer", Private);
            var device = Mixer;
            field.SetValue(null, null);
            try
            {
                // Loaded again on this machine, where the output device can't open.
                DiveSound.Load();
                Assert.Null(DiveSound.Play("death_voice"));
            }
            finally { field.SetValue(null, device); }
        }

        [Fact]
        public void PlayKeepsTheRowsCooldownAndTheVolumeSettings()
        {
            // Playing the same id again right away gives null because of the row's cooldown, and
            // an unknown id gives null as well.
            Assert.NotNull(DiveSound.Play("rain_voice"));
            Assert.Null(DiveSound.Play("rain_voice"));
            Assert.Null(DiveSound.Play("no_such_sound"));
            // Effects at 0 silence the effect sounds but not his voice.
            Plugin.EffectsVolume.Value = 0f;
            try
            {
                Assert.Null(DiveSound.Play("seraph_sound"));
                Assert.NotNull(DiveSound.Play("seraph_voice"));
            }
            finally { Plugin.EffectsVolume.Value = 0.7f; }
            // The volume is the row's times the settings: 0.9 x 0.8 x 0.7 for seraph_sound.
            var sound = DiveSound.Play("seraph_sound");
            // Reflection reads the handle's private sample data, so its own peak can be compared
            // with what Read returns.
            var clip = (float[])typeof(DiveSound.Handle).GetField("data", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sound);
            var buffer = new float[4000];
            sound.Read(buffer, 0, buffer.Length);
            // Worked example: 0.9 × 0.8 × 0.7 = 0.504, so the output peak over the first 4000
            // values must be about half the clip's peak, to three places.
            Assert.Equal(clip.Take(4000).Max(Math.Abs) * 0.9f * 0.8f * 0.7f, buffer.Max(Math.Abs), 3);
            sound.Stop();
        }

        [Fact]
        public void HisBodyCallsOutAndGameSoundsStandInForMissingClips()
        {
            var body = Game.Run();
            Engine.Run(0.5f);
            Assert.True(Game.LastPlayed["spawn_voice"] > Time.time - 1.2f);
            // These entries are removed first so the checks below see plays caused by this hit,
            // not plays left over from earlier.
            Game.LastPlayed.Remove("hurt_voice");
            Game.LastPlayed.Remove("pinch_voice");
            // A hit of 80 percent of full health leaves him at a fifth, which is low enough to
            // trigger both the hurt and the pinch voice.
            body.healthComponent.TakeDamage(new DamageInfo { damage = body.healthComponent.fullHealth * 0.8f });
            Engine.Run(0.1f);
            Assert.True(Game.LastPlayed["hurt_voice"] > Time.time - 0.2f);
            Assert.True(Game.LastPlayed["pinch_voice"] > Time.time - 0.2f);
            Hold(body, 0.05f);
            Engine.Run(0.3f);
            Assert.True(Game.LastPlayed["jump_sound"] > Time.time - 0.4f);
            Engine.Run(1.5f);
            Assert.True(Game.LastPlayed["land_sound"] > Time.time - 1.5f);

            // With the dash clip taken out of the private clip table, the dash has to fall back on
            // the game's own sound, which is logged below.
            var clips = (Dictionary<string, List<float[]>>)typeof(DiveSound).GetField("clips", Private).GetValue(null);
            var dash = clips["dash_sound"];
            clips.Remove("dash_sound");
            List<string> log;
            try { log = Game.Log(() => { Game.Hold(ref body.inputBank.skill3, 0.05f); Engine.Run(0.4f); }); }
            finally { clips["dash_sound"] = dash; }
            Assert.Contains("[sound] Play_commando_shift on CopyXBody(Clone)", log);
            // Even with that fallback, some of his own sound handles are still in the mixer's
            // inputs.
            Assert.Contains(Mixer.MixerInputs, input => input is DiveSound.Handle);
        }

        static void Hold(CharacterBody body, float seconds) => Game.Hold(ref body.inputBank.jump, seconds);
    }
}
