using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using RoR2;
using UnityEngine;

namespace CopyXSurvivor;

// DiVE's voice and effect sounds, decoded from the game's sound banks and played
// through NAudio's own mixer on an output device opened once the sounds are loaded.
public static partial class DiveSound {
    /// <summary>
    /// The bank file of the "snd_voice" source; sounds from this bank skip the effects volume in
    /// Play.
    /// </summary>
    static readonly string VoiceBank = Array.Find(Sheets.DiveSources, r => r.id == "snd_voice")?.bundleFile;

    static readonly Dictionary<string, List<float[]>> clips = [];       // id -> variations
    static readonly Dictionary<string, float> lastPlayed = [];
    static readonly Dictionary<string, Handle> interruptible = [];          // id -> its last sound that a replay cuts off
    static readonly System.Random rng = new();
    const int Rate = 48000;
    static readonly WaveFormat Format = WaveFormat.CreateIeeeFloatWaveFormat(Rate, 2);
    static WaveOutEvent output;
    static MixingSampleProvider mixer;

    public static int Loaded => clips.Count;

    // only the ids the sheet names are kept
    public static void Load() {
        if (!Plugin.SoundOn.Value) return;
        try {
            var banks = new Dictionary<string, List<float[]>>();
            foreach (var s in Sheets.Sounds) {
                // Each bank file is read and decoded once, however many sound ids share it.
                if (!banks.ContainsKey(s.bank))
                    banks[s.bank] = ReadBank(Path.Combine(DiveAssets.DataDir, s.bank));
                var all = banks[s.bank];
                // awbIndex is a comma list of entries in the bank, e.g. "3, 7" gives two
                // variations. Out-of-range and undecoded entries are dropped, but a non-number
                // makes int.Parse throw and abandons the whole load.
                var vars = s.awbIndex.Split(',').Select(x => int.Parse(x.Trim()))
                    .Where(i => i >= 0 && i < all.Count && all[i] != null).Select(i => all[i]).ToList();
                // An id with no usable variation is left out, so Play returns null for it.
                if (vars.Count > 0) clips[s.id] = vars;
            }
            if (clips.Count == 0) { Plugin.Log.LogWarning("No DiVE sounds could be read; Copy X stays silent."); return; }
            var m = new MixingSampleProvider(Format) { ReadFully = true };   // read through silence, so the device never stops
            output = new WaveOutEvent { DesiredLatency = 120, NumberOfBuffers = 3 };
            output.Init(m);
            output.Play();
            // Kept only once a device reads it; without one Play returns null instead of piling up inputs.
            mixer = m;
            // Registered only once a device is open, so Shutdown has something to release.
            Application.quitting += Shutdown;
            Plugin.Log.LogInfo($"DiVE sounds loaded: {clips.Count} of {Sheets.Sounds.Length}");
        } catch (Exception e) { Plugin.Log.LogWarning("Copy X's voice couldn't load, he'll stay silent: " + e.Message); }
    }
    // Run when the application quits: stop the device, waiting briefly for it if a
    // sound's still playing, then release it.
    public static void Shutdown() {
        try {
            var o = output;
            // Cleared first, so a second Shutdown call returns at once.
            output = null;
            if (o == null) return;
            using (var done = new System.Threading.ManualResetEvent(false)) {
                o.PlaybackStopped += (_, _) => { try { done.Set(); } catch { } };
                // Waits at most 1.5s for PlaybackStopped; a device that is already stopped is
                // disposed directly.
                if (o.PlaybackState != PlaybackState.Stopped) { o.Stop(); done.WaitOne(1500); }
            }
            o.Dispose();
            mixer = null;
        } catch { }                                                            // it's noise during a crash or a quit
    }

    static List<float[]> ReadBank(string path) {
        var b = File.ReadAllBytes(path);
        var at = IndexOf(b, [0x41, 0x46, 0x53, 0x32]);                          // "AFS2"
        if (at < 0) throw new Exception("no sound data in " + Path.GetFileName(path));
        // Offset width sits at +5 and the per-entry id width at +6. The offset table follows the
        // 16-byte header and count ids of w bytes each, e.g. count 10 and w 2 put it at at + 36.
        var offSize = b[at + 5]; var w = b[at + 6];
        int count = BitConverter.ToInt32(b, at + 8);
        int align = BitConverter.ToInt32(b, at + 12) & 0xFFFF;
        int offTable = at + 16 + count * w;
        // Offsets count from the marker and are 16-bit when offSize is 2, otherwise 32-bit.
        long Off(int i) => offSize == 2 ? BitConverter.ToUInt16(b, offTable + i * 2) : BitConverter.ToUInt32(b, offTable + i * 4);
        var sounds = new List<float[]>();
        for (int i = 0; i < count; i++) {
            // Entry i ends where entry i + 1 starts, so the table holds count + 1 offsets.
            long start = Off(i), end = Off(i + 1);
            // Rounds start up to the next multiple of align, e.g. 100 with align 32 becomes 128.
            if (align > 0 && start % align != 0) start += align - start % align;
            // A failed entry is kept as null, so later indices still match awbIndex.
            try { var wav = new byte[end - start]; Array.Copy(b, at + start, wav, 0, wav.Length); sounds.Add(Decode(wav)); }
            catch (Exception e) { Plugin.Log.LogWarning($"sound {i} of {Path.GetFileName(path)}: {e.Message}"); sounds.Add(null); }
        }
        return sounds;
    }
    static int IndexOf(byte[] b, byte[] pat) {
        for (int i = 0; i + pat.Length <= b.Length; i++) {
            int j = 0;
            while (j < pat.Length && b[i + j] == pat[j]) j++;
            if (j == pat.Length) return i;
        }
        return -1;
    }

    // full volume for the owner's own body, fading to nothing at 45m from the camera
    static float Distance01(GameObject source) {
        if (!source) return 1f;
        var body = source.GetComponent<CharacterBody>();
        if (body && body.hasEffectiveAuthority) return 1f;
        var cam = Camera.main;
        // With no camera there is no distance to measure, so a fixed half volume is used.
        if (!cam) return 0.5f;
        // Linear falloff, e.g. 9m away gives 0.8.
        return Mathf.Clamp01(1f - Vector3.Distance(cam.transform.position, source.transform.position) / 45f);
    }

    // sounds on cooldown, losing their chance roll or too quiet are skipped
    public static Handle Play(string id, GameObject source = null, bool loop = false, bool allowInterrupt = true) {
        if (mixer == null || !clips.TryGetValue(id, out var vars)) return null;
        var row = Array.Find(Sheets.Sounds, r => r.id == id);
        if (row == null) return null;
        // The cooldown is per id and measured in Time.time.
        if (row.cooldown > 0f && lastPlayed.TryGetValue(id, out var last) && Time.time - last < row.cooldown) return null;
        if (row.chance < 1f && rng.NextDouble() > row.chance) return null;
        bool voice = row.bank == VoiceBank;
        // Example: volume 0.8, sound 0.5, effects 0.5 and distance 1 give 0.2; a voice sound would
        // get 0.4.
        float v = row.volume * Plugin.SoundVolume.Value * (voice ? 1f : Plugin.EffectsVolume.Value) * Distance01(source);
        if (v <= 0.01f) return null;
        // The cooldown starts only once a sound actually plays, not when it is skipped.
        lastPlayed[id] = Time.time;
        var h = new Handle(vars[rng.Next(vars.Count)], v, loop);
        // Playing an id again cuts off its last sound, unless that one was played with allowInterrupt false.
        if (interruptible.TryGetValue(id, out var previous)) previous.Stop();
        if (allowInterrupt) interruptible[id] = h; else interruptible.Remove(id);
        // Play runs on the game thread while the output pulls from the mixer on its own thread.
        lock (mixer) mixer.AddMixerInput(h);
        return h;
    }

    // One playing sound behind the mixer; NAudio pulls from its thread:
    // Stop marks it done and the mixer drops it on the next read.
    public class Handle : ISampleProvider {
        readonly float[] data;
        readonly float vol;
        readonly bool loop;
        int pos;
        volatile bool stopped;
        public WaveFormat WaveFormat => Format;
        public Handle(float[] d, float v, bool l) { data = d; vol = v; loop = l; }
        public void Stop() => stopped = true;
        public int Read(float[] buffer, int offset, int count) {
            if (stopped) return 0;
            int n = 0;
            while (n < count) {
                // A looping sound wraps to its start. A non-looping one returns fewer samples than
                // asked, which ends it.
                if (pos >= data.Length) { if (!loop) break; pos = 0; }
                int c = Math.Min(count - n, data.Length - pos);
                // Samples are stored already interleaved in Format, so each one is only scaled.
                for (int i = 0; i < c; i++) buffer[offset + n + i] = data[pos + i] * vol;
                pos += c;
                n += c;
            }
            return n;
        }
    }
}
