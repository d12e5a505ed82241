// Stand-in: writes the HCA streams of the DiVE install's CRI sound banks (see Awb), for the
// stand-in DiVE install. A real HCA v2.0 encoder, kept to what a test tone needs.
using System;
using System.Collections.Generic;

namespace Stubs.Dive
{
    public static class Hca
    {
        // HCA's MDCT window, first half (the second mirrors it); shared by every HCA decoder.
        static readonly float[] Window =
        {
            0.00069053378f, 0.00197623484f, 0.00367386453f, 0.00572424009f, 0.00809670333f, 0.0107731819f, 0.0137425177f, 0.016997857f,
            0.0205352642f, 0.0243529025f, 0.0284505188f, 0.0328290947f, 0.0374906212f, 0.0424378961f, 0.0476744287f, 0.0532043017f,
            0.0590321124f, 0.0651628822f, 0.0716020092f, 0.0783552229f, 0.0854284912f, 0.0928280205f, 0.100560151f, 0.10863135f,
            0.117048122f, 0.125816986f, 0.13494435f, 0.144436508f, 0.154299513f, 0.164539129f, 0.175160721f, 0.186169162f,
            0.19756873f, 0.209362969f, 0.221554622f, 0.234145418f, 0.247135997f, 0.260525763f, 0.274312705f, 0.288493186f,
            0.303061932f, 0.318011731f, 0.333333343f, 0.349015296f, 0.365043819f, 0.381402701f, 0.398073107f, 0.415033519f,
            0.432259798f, 0.449725032f, 0.467399567f, 0.485251158f, 0.503244936f, 0.521343827f, 0.539508522f, 0.557697773f,
            0.575868905f, 0.593978047f, 0.611980557f, 0.629831433f, 0.647486031f, 0.664900243f, 0.682031155f, 0.698837578f,
            0.715280414f, 0.731323123f, 0.746932149f, 0.762077332f, 0.776731849f, 0.790872812f, 0.804481268f, 0.817542017f,
            0.830044091f, 0.841980159f, 0.853346705f, 0.864143789f, 0.874374807f, 0.884046197f, 0.893167078f, 0.901749134f,
            0.909806132f, 0.91735369f, 0.924408972f, 0.930990338f, 0.93711704f, 0.942809045f, 0.948086798f, 0.952970862f,
            0.957481921f, 0.961640537f, 0.965466917f, 0.968980789f, 0.972201586f, 0.975147963f, 0.97783798f, 0.980289042f,
            0.982517719f, 0.984539866f, 0.986370564f, 0.988024116f, 0.989514053f, 0.99085319f, 0.992053449f, 0.993126273f,
            0.994082093f, 0.994930983f, 0.99568218f, 0.996344328f, 0.996925533f, 0.997433305f, 0.997874618f, 0.998256087f,
            0.998583674f, 0.998862922f, 0.999099135f, 0.999296963f, 0.999460995f, 0.999595225f, 0.999703407f, 0.999789119f,
            0.999855518f, 0.999905586f, 0.999941945f, 0.999967217f, 0.999983609f, 0.999993265f, 0.999998033f, 0.999999762f
        };
        // The decoder's first half-block has nothing to overlap, so the tone starts one subframe in;
        // the header's encoder delay tells the decoder to cut it.
        const int Delay = 128;
        // cos(pi/128 (n + 1/2 + 64)(k + 1/2)), the MDCT's kernel
        static double[,] kernel;

        // A sine tone, the same in every channel. Each 256-sample block is windowed and MDCT'd into
        // 128 coefficients. Every band that matters in a frame gets the smallest scale factor that
        // holds its peak and the finest resolution (15: 12-bit sign-magnitude values); the rest
        // are left out (scale factor 0). No high-frequency or stereo coding.
        public static byte[] Tone(float hz, float seconds, int sampleRate, int channels, float amplitude)
        {
            if (kernel == null)
            {
                var k = new double[128, 256];
                for (int i = 0; i < 128; i++)
                    for (int n = 0; n < 256; n++) k[i, n] = Math.Cos(Math.PI / 128 * (n + 0.5 + 64) * (i + 0.5));
                kernel = k;
            }
            int length = (int)Math.Round(seconds * sampleRate);
            int frames = (Delay + length + 1023) / 1024;
            var x = new double[frames * 1024 + 128];
            // 5 ms fades: a hard start or stop would spread over every band and bloat all frames.
            int fade = Math.Max(1, sampleRate / 200);
            for (int i = 0; i < length; i++)
                x[Delay + i] = amplitude * Math.Min(1.0, Math.Min(i, length - 1 - i) / (double)fade) * Math.Sin(2 * Math.PI * hz * i / sampleRate);

            var bodies = new List<byte[]>();
            int frameSize = 8;
            var coef = new double[8, 128];
            for (int f = 0; f < frames; f++)
            {
                // Block g covers x[128g, 128g + 256). The decoder's IMDCT is -1/8 of the usual one
                // (scale 2/N), so the coefficients are scaled by -1/8 to undo it.
                for (int t = 0; t < 8; t++)
                {
                    int g = (f * 8 + t) * 128;
                    for (int k = 0; k < 128; k++)
                    {
                        double sum = 0;
                        for (int n = 0; n < 256; n++) sum += (n < 128 ? Window[n] : Window[255 - n]) * x[g + n] * kernel[k, n];
                        coef[t, k] = -sum / 8;
                    }
                }
                var sf = new int[128];
                var q = new int[8, 128];
                for (int k = 0; k < 128; k++)
                {
                    double peak = 0;
                    for (int t = 0; t < 8; t++) peak = Math.Max(peak, Math.Abs(coef[t, k]));
                    // Bands 60 dB under the tone are dropped.
                    if (peak <= 1e-3 * amplitude) continue;
                    sf[k] = 1;
                    while (sf[k] < 63 && Gain(sf[k]) * 2047 < peak) sf[k]++;
                    for (int t = 0; t < 8; t++)
                        q[t, k] = (int)Math.Max(-2047, Math.Min(2047, Math.Round(coef[t, k] / Gain(sf[k]))));
                }

                var w = new BitWriter();
                w.Put(0xFFFF, 16);
                // Noise level 0: every scale factor from 1 up then gets resolution 15.
                w.Put(0, 9);
                w.Put(0, 7);
                bool any = Array.Exists(sf, s => s > 0);
                for (int c = 0; c < channels; c++)
                {
                    // 6+ delta bits: each scale factor as a plain 6-bit value; 0: none sent, all 0.
                    w.Put(any ? 6 : 0, 3);
                    if (any) foreach (var s in sf) w.Put(s, 6);
                }
                for (int t = 0; t < 8; t++)
                    for (int c = 0; c < channels; c++)
                        for (int k = 0; k < 128; k++)
                        {
                            if (sf[k] == 0) continue;
                            int v = q[t, k];
                            // Sign in the lowest bit; a zero has no sign bit.
                            if (v == 0) w.Put(0, 11);
                            else w.Put(Math.Abs(v) << 1 | (v < 0 ? 1 : 0), 12);
                        }
                bodies.Add(w.ToArray());
                frameSize = Math.Max(frameSize, w.Length + 2);
            }

            var o = new List<byte>();
            const int headerSize = 8 + 16 + 16 + 2;
            Ascii(o, "HCA\0"); Be(o, 0x0200, 2); Be(o, headerSize, 2);
            Ascii(o, "fmt\0"); o.Add((byte)channels); Be(o, sampleRate, 3); Be(o, frames, 4);
            Be(o, Delay, 2); Be(o, frames * 1024 - Delay - length, 2);
            // Frame size, resolutions 1 to 15, 1 track, 128 bands all coded, no stereo or HFR bands.
            Ascii(o, "comp"); Be(o, frameSize, 2);
            o.AddRange(new byte[] { 1, 15, 1, 0, 128, 128, 0, 0, 0, 0 });
            Be(o, Crc16(o, 0, o.Count), 2);
            foreach (var body in bodies)
            {
                int at = o.Count;
                o.AddRange(body);
                o.AddRange(new byte[frameSize - 2 - body.Length]);
                Be(o, Crc16(o, at, frameSize - 2), 2);
            }
            return o.ToArray();
        }

        // A resolution-15 step at scale factor s, as the decoder computes it.
        static float Gain(int s) => (float)(Math.Sqrt(128) * Math.Pow(2, 53.0 / 128 * (s - 63))) * (float)(2.0 / 4095);

        static void Ascii(List<byte> o, string s) { foreach (var ch in s) o.Add((byte)ch); }

        static void Be(List<byte> o, int v, int bytes)
        {
            for (int i = bytes - 1; i >= 0; i--) o.Add((byte)(v >> (8 * i)));
        }

        // CRC-16, polynomial 0x8005, no reflection: appended big-endian, the whole sums to 0.
        static int Crc16(List<byte> b, int start, int length)
        {
            int crc = 0;
            for (int i = start; i < start + length; i++)
            {
                crc ^= b[i] << 8;
                for (int k = 0; k < 8; k++) crc = (crc & 0x8000) != 0 ? (crc << 1 ^ 0x8005) & 0xFFFF : crc << 1 & 0xFFFF;
            }
            return crc;
        }

        // MSB first, as HCA reads its frames.
        class BitWriter
        {
            readonly List<byte> bytes = new List<byte>();
            int bits;
            public int Length => bytes.Count;

            public void Put(int value, int count)
            {
                for (int i = count - 1; i >= 0; i--, bits++)
                {
                    if ((bits & 7) == 0) bytes.Add(0);
                    bytes[bytes.Count - 1] |= (byte)((value >> i & 1) << (7 - (bits & 7)));
                }
            }

            public byte[] ToArray() => bytes.ToArray();
        }
    }
}
