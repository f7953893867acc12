/*
 * Parses a line-based song source, read as Shift_JIS, into the public static tables below and then
 * passes control to FileOut.FileOutput. Main skips blank and semicolon lines and hands each other
 * trimmed line to ReadLine, which dispatches on its first whitespace-separated word. The #
 * keywords fill the song text, SCC wave, FM tone and PCM tables, and a single capital letter
 * appends bytes to that channel's buffer. The first unrecognised line ends the run with exit code
 * 1, so FileOut runs only after every line has been read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace TMC
{
    /// <summary>
    /// Reads a song source into the static fields that FileOut writes out.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Indexed by channel letter, with A as 0 through Z as 25. gDatP is the next write position
        /// in each gData buffer and is kept across lines, so later lines for the same channel
        /// append to it.
        /// </summary>
        public static ChannelProperty[] gCHP = new ChannelProperty[26];
        public static byte[][] gData = new byte[26][];
        public static int[] gDatP = new int[26];

        // Row i of gSCCWav is the i-th wave defined.
        public static List<int> gSCCnum = new List<int>();
        /// <summary>
        /// Starts with no rows, and each #SCC line replaces it with a copy that is one row larger.
        /// </summary>
        public static byte[,] gSCCWav = new byte[0, 0x20];
        public static bool gSCCToneExport = false;

        // gFMnum holds the tone numbers in the order defined.
        public static List<int> gFMnum = new List<int>();
        /// <summary>
        /// A repeated tone number replaces the earlier tone here, while gFMnum gains a second
        /// entry.
        /// </summary>
        public static Dictionary<int, FMToneForm> gFMTone = new Dictionary<int, FMToneForm>();
        public static bool gFMToneExport = false;

        public static List<byte> SongInfoTitle = new List<byte>();
        public static List<byte> SongInfoAuthor = new List<byte>();
        public static List<byte> SongInfoCopyright = new List<byte>();

        public static Dictionary<int, PCMdef> PCMList = new Dictionary<int, PCMdef>();
        public static Dictionary<int, string> PCMNameTable = new Dictionary<int, string>();

        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: TMC <song source>");
                return 1;
            }

            // FileOut and the source need Shift_JIS, which .NET has only from this provider.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            foreach (string raw in File.ReadAllLines(args[0], Encoding.GetEncoding("shift_jis")))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith(";")) continue;
                // Any line that ReadLine rejects stops the run before anything is written.
                if (!ReadLine(line))
                {
                    Console.WriteLine("unknown line: {0}", line);
                    return 1;
                }
            }

            // song.txt gives song.bin beside it.
            return FileOut.FileOutput(Path.ChangeExtension(args[0], null)) ? 0 : 1;
        }

        /// <summary>
        /// Takes one item of the source; false when the line names none.
        /// </summary>
        static bool ReadLine(string line)
        {
            // The line is split on any whitespace with empty entries dropped. text is the rest of
            // the line after the first word, so spaces inside a title are kept.
            string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            string text = line.Substring(w[0].Length).Trim();

            switch (w[0])
            {
                case "#TITLE": AddText(SongInfoTitle, text); return true;
                case "#AUTHOR": AddText(SongInfoAuthor, text); return true;
                case "#COPYRIGHT": AddText(SongInfoCopyright, text); return true;
                case "#SCCTONEEXPORT": gSCCToneExport = true; return true;
                case "#FMTONEEXPORT": gFMToneExport = true; return true;

                case "#SCC":
                {
                    int n = gSCCnum.Count;
                    byte[,] wav = new byte[n + 1, 0x20];
                    // Multidimensional arrays copy in row-major order, so the n existing rows of
                    // 32 fill rows 0 to n-1 of the new array.
                    Array.Copy(gSCCWav, wav, gSCCWav.Length);
                    // Signed samples are stored as bytes, so -16 gives 240.
                    for (int j = 0; j < 0x20; j++) wav[n, j] = (byte)int.Parse(w[2 + j]);
                    gSCCWav = wav;
                    // The index in gSCCnum matches the row just filled, and a wave number seen
                    // twice is stored twice.
                    gSCCnum.Add(int.Parse(w[1]));
                    return true;
                }

                case "#FM":
                {
                    FMToneForm tone = new FMToneForm();
                    tone.FormType = w[2];
                    tone.AL = int.Parse(w[3]);
                    tone.FB = int.Parse(w[4]);
                    tone.OpFlag = int.Parse(w[5]);
                    tone.Slot = new FMSlot[4];
                    for (int s = 0; s < 4; s++)
                    {
                        // 11 values a slot, in FMSlot's field order.
                        int[] v = new int[11];
                        // Slot s reads from w[6 + s*11] onward, so slot 2 starts at w[28] and a
                        // full #FM line has 50 words. A shorter line makes the indexing throw.
                        for (int k = 0; k < 11; k++) v[k] = int.Parse(w[6 + s * 11 + k]);
                        tone.Slot[s] = new FMSlot
                        {
                            AR = v[0], DR = v[1], SR = v[2], RR = v[3], SL = v[4], TL = v[5],
                            KS = v[6], ML = v[7], DT = v[8], SSGEG = v[9], AME = v[10]
                        };
                    }
                    int num = int.Parse(w[1]);
                    gFMTone[num] = tone;
                    gFMnum.Add(num);
                    return true;
                }

                case "#PCM":
                {
                    PCMdef pcm = new PCMdef();
                    pcm.pNum = int.Parse(w[1]);
                    pcm.pStart = int.Parse(w[2]);
                    pcm.pLength = int.Parse(w[3]);
                    pcm.pDeltaN = int.Parse(w[4]);
                    pcm.pRepeat = int.Parse(w[5]);
                    PCMList[pcm.pNum] = pcm;
                    // Word 6 is kept as the sample's name. Both tables are keyed by number, so a
                    // repeated number replaces the earlier entry.
                    PCMNameTable[pcm.pNum] = w[6];
                    return true;
                }
            }

            // A channel line: its letter, then CMD names or numbers 0 to 255.
            if (w[0].Length != 1 || w[0][0] < 'A' || w[0][0] > 'Z') return false;
            int ch = w[0][0] - 'A';
            // The buffer is created on first use and holds 65536 bytes for all of that channel's
            // lines together.
            if (gData[ch] == null) gData[ch] = new byte[0x10000];
            gCHP[ch].Use = true;
            for (int i = 1; i < w.Length; i++)
            {
                // A word that is not a number from 0 to 255 must name a CMD member, whose value is
                // stored as one byte. Enum.Parse throws on any other word.
                gData[ch][gDatP[ch]++] = byte.TryParse(w[i], out byte b) ? b : (byte)Enum.Parse<CMD>(w[i]);
            }
            return true;
        }

        /// <summary>
        /// Appends the P6 codes of each character, then the 0 that ends the text.
        /// </summary>
        static void AddText(List<byte> info, string text)
        {
            foreach (char c in text) info.AddRange(SJIS2P6.SJIS2P6CODE(c.ToString()));
            // Empty text still adds the terminating 0, and a repeated keyword appends a second
            // terminated string.
            info.Add(0);
        }
    }
}
