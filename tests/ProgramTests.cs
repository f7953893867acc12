/*
 * Checks the TMC compiler end to end. Each test writes a Shift_JIS source file into a fresh
 * temporary folder and runs TMC.dll on it through the dotnet host. It then inspects the exit code,
 * the console text and the binary files left beside the source. Header words read with Pointer
 * locate each data block, and every block in these cases begins right after 48 header bytes or,
 * for a second channel, follows the first. The constructor must run before any Shift_JIS write,
 * and Dispose removes the folder afterwards, while the last test calls the character table and
 * short-name helpers in process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace TMC
{
    /// <summary>
    /// Each test runs the built program in a process of its own, since FileOut.gObj is never
    /// cleared, and reads back what it wrote.
    /// </summary>
    public class ProgramTests : IDisposable
    {
        // AR DR SR RR SL TL KS ML DT SSGEG AME for slots 0 to 3.
        const string Slots = "31 5 2 7 1 20 1 0 3 1 1  30 6 3 6 2 21 2 1 4 2 0  "
                           + "29 7 4 5 3 22 3 2 5 3 0  28 8 5 4 4 23 0 3 6 0 0";

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets a folder of its own named
        /// with 32 hex digits.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "tmc-" + Guid.NewGuid().ToString("N"));

        public ProgramTests()
        {
            // Without this provider .NET cannot supply the shift_jis encoding that Compile asks
            // for.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            Directory.CreateDirectory(dir);
        }

        /// <summary>
        /// Deletes recursively, which also removes the outputs and the song.bin directory made by
        /// ErrorsExitWithOne.
        /// </summary>
        public void Dispose() => Directory.Delete(dir, true);

        (int code, string output) Run(params string[] args)
        {
            ProcessStartInfo info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            // ArgumentList quotes each argument by itself, so temporary paths with spaces survive.
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "TMC.dll"));
            foreach (string a in args) info.ArgumentList.Add(a);
            using Process p = Process.Start(info);
            // Output is drained before waiting, so a full pipe cannot stall the child process.
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return (p.ExitCode, output);
        }

        (int code, string output) Compile(string source)
        {
            // Each call overwrites the same song.txt, so song.bin, song_scc.bin and song_fm.bin
            // land in this folder and a later Compile in the same test replaces earlier results.
            File.WriteAllText(Path.Combine(dir, "song.txt"), source, Encoding.GetEncoding("shift_jis"));
            return Run(Path.Combine(dir, "song.txt"));
        }

        byte[] Read(string name = "song.bin") => File.ReadAllBytes(Path.Combine(dir, name));

        /// <summary>
        /// Little-endian 16-bit word: bytes 48 and 0 give 48.
        /// </summary>
        static int Pointer(byte[] bin, int at) => bin[at] | (bin[at + 1] << 8);

        [Fact]
        public void ChannelsArePackedAfterTheHeader()
        {
            Assert.Equal(0, Compile("; two channels\n\nA REST 1\nF VOL 3\nA 2\n").code);
            byte[] bin = Read();
            Assert.Equal(48, Pointer(bin, 0));
            // The first channel's three bytes fill offsets 48 to 50, so the second channel starts
            // at 48 + 3 = 51.
            Assert.Equal(51, Pointer(bin, 2));
            Assert.Equal(new byte[] { 0x82, 1, 2, 0x83, 3 }, bin.Skip(48).ToArray());
        }

        [Fact]
        public void SccWavesGoToTheImageOrTheirOwnFile()
        {
            string wave = "#SCC 7 " + string.Join(" ", Enumerable.Range(-16, 32)) + "\n";
            // The unchecked cast turns -16 to 15 into bytes 240 to 255 and then 0 to 15.
            byte[] samples = Enumerable.Range(-16, 32).Select(v => (byte)v).ToArray();

            Assert.Equal(0, Compile(wave).code);
            byte[] bin = Read();
            Assert.Equal(48, Pointer(bin, 0x2C));
            Assert.Equal(samples, bin.Skip(48).ToArray());

            Assert.Equal(0, Compile("#SCCTONEEXPORT\n" + wave).code);
            Assert.Equal(samples, Read("song_scc.bin"));
            // With export on, the image keeps only its 48-byte header.
            Assert.Equal(48, Read().Length);
        }

        [Fact]
        public void FmTonesAreWrittenInTheirForms()
        {
            string tones = "#FM 9 OPN 4 5 15 " + Slots + "\n#FM 2 OPM 7 0 3 " + Slots + "\n";
            byte[] opn =
            {
                0x2C, 15, 0x30, 0x52, 0x41, 0x63, 20, 22, 21, 23, 95, 221, 158, 28,
                133, 7, 6, 8, 2, 4, 3, 5, 0x17, 0x35, 0x26, 0x44, 1, 3, 2, 0, 0, 0
            };
            byte[] opm =
            {
                7, 3, 0x30, 0x52, 0x41, 0x63, 20, 22, 21, 23, 95, 221, 158, 28,
                133, 7, 6, 8, 66, 196, 131, 5, 0x17, 0x35, 0x26, 0x44, 0, 0, 0, 0, 0, 0
            };

            Assert.Equal(0, Compile(tones).code);
            byte[] bin = Read();
            Assert.Equal(48, Pointer(bin, 0x2A));
            Assert.Equal(opn.Concat(opm).ToArray(), bin.Skip(48).ToArray());

            // The exported set keeps DR and SR raw.
            Assert.Equal(0, Compile("#FMTONEEXPORT\n" + tones).code);
            byte[] fm = Read("song_fm.bin");
            // Two tones of 32 bytes each, as in the image above.
            Assert.Equal(64, fm.Length);
            Assert.Equal(new byte[] { 5, 7, 6, 8, 2, 4, 3, 5 }, fm.Skip(14).Take(8).ToArray());
            // Here too the image shrinks to its bare header.
            Assert.Equal(48, Read().Length);
        }

        [Fact]
        public void TextsAreP6CodesEachEndedByZero()
        {
            Assert.Equal(0, Compile("#TITLE  ガ愛 \n#AUTHOR A\n#COPYRIGHT パ\n").code);
            byte[] bin = Read();
            Assert.Equal(48, Pointer(bin, 0x2E));
            Assert.Equal(new byte[] { 182, 222, 127, 0, 0, 65, 0, 202, 223, 0 }, bin.Skip(48).ToArray());
        }

        [Fact]
        public void PcmTableHoldsCountsShortNameAndEntry()
        {
            Assert.Equal(0, Compile("#PCM 3 4660 22136 7168 5 dir/longfilename.wave\n").code);
            byte[] bin = Read();
            Assert.Equal(48, Pointer(bin, 0x28));
            Assert.Equal(new byte[] { 1, 1 }, bin.Skip(48).Take(2).ToArray());
            Assert.Equal("LONGFILEWAV", Encoding.ASCII.GetString(bin, 50, 11));
            // The name fills offsets 50 to 60, so the entry starts at 61. Its numbers are
            // little-endian: 4660 is 0x1234, 22136 is 0x5678 and 7168 is 0x1C00.
            Assert.Equal(new byte[] { 3, 0x34, 0x12, 0x78, 0x56, 0x00, 0x1C, 5 }, bin.Skip(61).ToArray());
        }

        [Fact]
        public void ErrorsExitWithOne()
        {
            Assert.Equal(1, Run().code);
            Assert.Equal(1, Compile("#NOSUCH 1\n").code);

            (int code, string output) = Compile("A" + string.Concat(Enumerable.Repeat(" 0", 65488)) + "\n");
            // At one byte per value, as "A 2" gave in the first test, 65488 values plus the
            // 48-byte header reach 65536, past what a 16-bit pointer holds.
            Assert.Equal(1, code);
            Assert.Contains("data too large.", output);
            Assert.False(File.Exists(Path.Combine(dir, "song.bin")));

            // A directory in the output's place makes writing fail, which must also exit with 1.
            Directory.CreateDirectory(Path.Combine(dir, "song.bin"));
            Assert.Equal(1, Compile("A 1\n").code);
        }

        [Fact]
        public void CharactersMapToTheirTablePlaces()
        {
            Assert.Equal(new byte[] { 65 }, SJIS2P6.SJIS2P6CODE("A"));
            Assert.Equal(new byte[] { 177 }, SJIS2P6.SJIS2P6CODE("ｱ"));
            Assert.Equal(new byte[] { 221 }, SJIS2P6.SJIS2P6CODE("ﾝ"));
            Assert.Equal(new byte[] { 222 }, SJIS2P6.SJIS2P6CODE("ﾞ"));
            Assert.Equal(new byte[] { 223 }, SJIS2P6.SJIS2P6CODE("ﾟ"));
            Assert.Equal(new byte[] { 32 }, SJIS2P6.SJIS2P6CODE("\u3000"));
            Assert.Equal(new byte[] { 145 }, SJIS2P6.SJIS2P6CODE("あ"));
            Assert.Equal(new byte[] { 17 }, SJIS2P6.SJIS2P6CODE("┴"));
            // Voiced kana take two bytes, with a second byte of 222 or 223.
            Assert.Equal(new byte[] { 150, 222 }, SJIS2P6.SJIS2P6CODE("が"));
            Assert.Equal(new byte[] { 202, 223 }, SJIS2P6.SJIS2P6CODE("パ"));
            Assert.Equal(new byte[] { 127, 0 }, SJIS2P6.SJIS2P6CODE("愛"));
            Assert.Equal(new byte[] { 130, 255 }, SJIS2P6.SJIS2P6CODE("話"));
            // A character with no table place yields a single 0.
            Assert.Equal(new byte[] { 0 }, SJIS2P6.SJIS2P6CODE("Ω"));

            // The folder is dropped, the name cut to eight characters and the extension to three,
            // while a name without an extension stays whole.
            Assert.Equal("longfile.wav", FileOut.GetShortPath("dir/longfilename.wave"));
            Assert.Equal("readme", FileOut.GetShortPath("readme"));
        }
    }
}
