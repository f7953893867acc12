/*
 * Serializes the compiled song held in Program's static fields into one 64 KB image, gObj, and
 * writes it to FileName.bin. FileOutput builds the image in a fixed order: a 48-byte header, then
 * channel data for each used channel, SCC waves, FM tone records, song text, and the PCM name
 * table and records built by PCMNameTable and PCMArray. Header words are little-endian offsets
 * into the image, each written when its section is placed. When their export flags are set, SCC
 * waves and FM tones go to separate _scc.bin and _fm.bin files instead. Each embedded section is
 * checked against the 0xFFFF limit, and an overflow or failed write returns false.
 */
using System;
using System.Text;
using System.IO;

namespace TMC
{
    class FileOut
    {
        /// <summary>
        /// Shared output image: offsets 0x00 to 0x2F are the header and body data starts at 0x30.
        /// It is static, so its contents persist between calls.
        /// </summary>
        public static byte[] gObj = new byte[65536];
        /// <summary>
        /// End offset of the last copied channel data, set during the channel loop; later sections
        /// do not update it.
        /// </summary>
        public static int DataSize = 0;

        /// <summary>
        /// Returns true only once FileName.bin has been written. Any overflow or write failure
        /// prints a message and returns false, possibly after a side file was already written.
        /// </summary>
        public static bool FileOutput(string FileName)
        {
            //ＦＭ音源用データのタイプ変換用配列
            int[] SlotOrder = { 0, 2, 1, 3 };

            // place is the next free byte in gObj, starting just after the 48-byte header; ch
            // counts used channels and picks the header slot for each pointer.
            int place = 48, ch = 0;

            for (int i = 0; i < 26; i++)
            {
                //使われているＣｈのみ出力する
                if (Program.gCHP[i].Use == true)
                {
                    // Pointers are packed in order of use, not by channel number: if only channels
                    // 0 and 3 are used, channel 3's offset goes to bytes 2 and 3. Low byte first,
                    // so place 0x0130 stores 0x30 then 0x01.
                    gObj[(ch * 2) + 0] = (byte)(place & 0xFF);
                    gObj[(ch * 2) + 1] = (byte)(place >> 8);
                    ch++;
                    // The check runs before the copy, so data that would pass byte 0xFFFF is never
                    // copied into the 65536-byte buffer.
                    if (place + Program.gDatP[i] > 0xFFFF) { Console.WriteLine("data too large."); return false; }
                    Array.Copy(Program.gData[i], 0, gObj, place, Program.gDatP[i]);
                    place = place + Program.gDatP[i];
                    DataSize = place;
                }
            }

            //SCC＋音源用・定義＆出力
            if (Program.gSCCnum.Count != 0)
            {
                // With SCC export off, waves are embedded and header word 0x2C points at the first
                // one.
                if (!Program.gSCCToneExport)
                {
                    gObj[0x2C] = (byte)(place & 0xFF);
                    gObj[0x2D] = (byte)(place >> 8);

                    // Each wave is 0x20 bytes taken from row i of gSCCWav, so the first
                    // gSCCnum.Count rows are written in row order.
                    for (int i = 0; i < Program.gSCCnum.Count; i++)
                    {
                        if (place + 0x20 > 0xFFFF) { Console.WriteLine("data too large."); return false; }

                        for (int j = 0; j < 0x20; j++)
                        {
                            gObj[place++] = Program.gSCCWav[i, j];
                        }

                    }

                    ch++;
                }
                else
                {
                    // Export mode: the same 0x20-byte rows go to a separate file, and nothing is
                    // written to 0x2C.
                    byte[] gSCC_SndBin = new byte[Program.gSCCnum.Count * 0x20];
                    for (int i = 0; i < Program.gSCCnum.Count; i++)
                    {
                        for (int j = 0; j < 0x20; j++)
                        {
                            gSCC_SndBin[i * 0x20 + j] = Program.gSCCWav[i, j];
                        }
                    }

                    try
                    {
                        File.WriteAllBytes(FileName + "_scc.bin", gSCC_SndBin);
                    }
                    catch
                    {
                        Console.WriteLine("{0}_scc.bin を書き出せませんでした。", FileName);
                        return false;
                    }

                }
            }

            //ＦＭ音源用・定義＆出力
            if (Program.gFMnum.Count != 0)
            {
                // Embedded FM tones; header word 0x2A points at the first 0x20-byte record.
                if (!Program.gFMToneExport)
                {
                    gObj[0x2A] = (byte)(place & 0xFF);
                    gObj[0x2B] = (byte)(place >> 8);

                    for (int i = 0; i < Program.gFMnum.Count; i++)
                    {
                        // A record is 2 + 7×4 + 2 = 32 bytes, matching the 0x20 checked here.
                        if (place + 0x20 > 0xFFFF) { Console.WriteLine("data too large."); return false; }

                        // gFMnum maps the i-th used tone to its index in gFMTone.
                        int j = Program.gFMnum[i];
                        if (Program.gFMTone[j].FormType == "OPN" || Program.gFMTone[j].FormType == "OPNA")
                        {
                            // FB fills bits 3 and up and AL the low three bits; FB 7 with AL 4
                            // gives 0x3C.
                            gObj[place++] = (byte)((Program.gFMTone[j].FB << 3) | Program.gFMTone[j].AL);
                            gObj[place++] = (byte)Program.gFMTone[j].OpFlag;

                            // SlotOrder reorders slots 0,2,1,3, so the second byte in each group
                            // comes from slot 2.
                            for (int k = 0; k < 4; k++) gObj[place++] = (byte)((Program.gFMTone[j].Slot[SlotOrder[k]].DT << 4) | Program.gFMTone[j].Slot[SlotOrder[k]].ML);
                            // Each four-byte group holds one parameter for all four slots, taken
                            // in SlotOrder order.
                            for (int k = 0; k < 4; k++) gObj[place++] = (byte)Program.gFMTone[j].Slot[SlotOrder[k]].TL;
                            for (int k = 0; k < 4; k++) gObj[place++] = (byte)((Program.gFMTone[j].Slot[SlotOrder[k]].KS << 6) | Program.gFMTone[j].Slot[SlotOrder[k]].AR);
                            // AME sets bit 7 of the DR byte by multiplying it by 0x80.
                            for (int k = 0; k < 4; k++) gObj[place++] = (byte)(Program.gFMTone[j].Slot[SlotOrder[k]].DR | (Program.gFMTone[j].Slot[SlotOrder[k]].AME * 0x80));//Ver.1.52Â→DRの上位bitにより修正
                            for (int k = 0; k < 4; k++) gObj[place++] = (byte)Program.gFMTone[j].Slot[SlotOrder[k]].SR;
                            for (int k = 0; k < 4; k++) gObj[place++] = (byte)((Program.gFMTone[j].Slot[SlotOrder[k]].SL << 4) | Program.gFMTone[j].Slot[SlotOrder[k]].RR);
                            for (int k = 0; k < 4; k++) gObj[place++] = (byte)Program.gFMTone[j].Slot[SlotOrder[k]].SSGEG;

                            //ＦＭ音色情報２Byte（Ver.1.46default仕様に変更し、設定は保留）
                            gObj[place++] = 0x00;
                            gObj[place++] = 0x00;
                        }

                        // A tone whose FormType is none of OPN, OPNA or OPM writes no record, so
                        // the tones after it move up by 0x20 bytes.
                        if (Program.gFMTone[j].FormType == "OPM")
                        {
                            gObj[place++] = (byte)((Program.gFMTone[j].FB << 3) | Program.gFMTone[j].AL);
                            gObj[place++] = (byte)Program.gFMTone[j].OpFlag;

                            for (int k = 0; k < 4; k++) gObj[place++] = (byte)((Program.gFMTone[j].Slot[SlotOrder[k]].DT << 4) | Program.gFMTone[j].Slot[SlotOrder[k]].ML);
                            for (int k = 0; k < 4; k++) gObj[place++] = (byte)Program.gFMTone[j].Slot[SlotOrder[k]].TL;
                            for (int k = 0; k < 4; k++) gObj[place++] = (byte)((Program.gFMTone[j].Slot[SlotOrder[k]].KS << 6) | Program.gFMTone[j].Slot[SlotOrder[k]].AR);
                            for (int k = 0; k < 4; k++) gObj[place++] = (byte)(Program.gFMTone[j].Slot[SlotOrder[k]].DR | (Program.gFMTone[j].Slot[SlotOrder[k]].AME * 0x80));//Ver.1.52Â→DRの上位bitにより修正
                            // The OPM layout packs SSGEG into bit 6 of the SR byte, so SR 5 with
                            // SSGEG 1 gives 0x45. It then zero-fills the last four-byte group.
                            for (int k = 0; k < 4; k++) gObj[place++] = (byte)(Program.gFMTone[j].Slot[SlotOrder[k]].SR | (Program.gFMTone[j].Slot[SlotOrder[k]].SSGEG * 0x40));
                            for (int k = 0; k < 4; k++) gObj[place++] = (byte)((Program.gFMTone[j].Slot[SlotOrder[k]].SL << 4) | Program.gFMTone[j].Slot[SlotOrder[k]].RR);
                            for (int k = 0; k < 4; k++) gObj[place++] = 0;//OPMにSSGEGは無いので、０ｆｉｌｌ

                            //ＦＭ音色情報２Byte（Ver.1.46default仕様に変更し、設定は保留）
                            gObj[place++] = 0x00;
                            gObj[place++] = 0x00;
                        }
                    }

                    ch++;
                }
                else
                {
                    // Export mode writes every tone in the OPN layout regardless of FormType. DR
                    // is not combined with AME, SSGEG keeps its own group, and 0x2A is not set.
                    byte[] gFM_ToneBin = new byte[Program.gFMnum.Count * 0x20];
                    int cc = 0;

                    for (int i = 0; i < Program.gFMnum.Count; i++)
                    {
                        int j = Program.gFMnum[i];
                        gFM_ToneBin[cc++] = (byte)((Program.gFMTone[j].FB << 3) | Program.gFMTone[j].AL);
                        gFM_ToneBin[cc++] = (byte)Program.gFMTone[j].OpFlag;

                        for (int k = 0; k < 4; k++) gFM_ToneBin[cc++] = (byte)((Program.gFMTone[j].Slot[SlotOrder[k]].DT << 4) | Program.gFMTone[j].Slot[SlotOrder[k]].ML);
                        for (int k = 0; k < 4; k++) gFM_ToneBin[cc++] = (byte)Program.gFMTone[j].Slot[SlotOrder[k]].TL;
                        for (int k = 0; k < 4; k++) gFM_ToneBin[cc++] = (byte)((Program.gFMTone[j].Slot[SlotOrder[k]].KS << 6) | Program.gFMTone[j].Slot[SlotOrder[k]].AR);
                        for (int k = 0; k < 4; k++) gFM_ToneBin[cc++] = (byte)Program.gFMTone[j].Slot[SlotOrder[k]].DR;
                        for (int k = 0; k < 4; k++) gFM_ToneBin[cc++] = (byte)Program.gFMTone[j].Slot[SlotOrder[k]].SR;
                        for (int k = 0; k < 4; k++) gFM_ToneBin[cc++] = (byte)((Program.gFMTone[j].Slot[SlotOrder[k]].SL << 4) | Program.gFMTone[j].Slot[SlotOrder[k]].RR);
                        for (int k = 0; k < 4; k++) gFM_ToneBin[cc++] = (byte)Program.gFMTone[j].Slot[SlotOrder[k]].SSGEG;

                        //ＦＭ音色情報２Byte（Ver.1.46default仕様に変更し、設定は保留）
                        gFM_ToneBin[cc++] = 0x00;
                        gFM_ToneBin[cc++] = 0x00;

                    }

                    try
                    {
                        File.WriteAllBytes(FileName + "_fm.bin", gFM_ToneBin);
                    }
                    catch
                    {
                        Console.WriteLine("{0}_fm.bin を書き出せませんでした。", FileName);
                        return false;
                    }

                }
            }

            //各種テキスト情報
            if (Program.SongInfoTitle.Count != 0 || Program.SongInfoAuthor.Count != 0 || Program.SongInfoCopyright.Count != 0)
            {
                // A single header word at 0x2E marks where the text block starts. It is written if
                // any of the three lists has bytes.
                gObj[0x2E] = (byte)(place & 0xFF);
                gObj[0x2F] = (byte)(place >> 8);
            }

            if (Program.SongInfoTitle.Count != 0)
            {
                if (Program.SongInfoTitle.Count + place > 0xFFFF) { Console.WriteLine("data too large."); return false; }

                for (int i = 0; i < Program.SongInfoTitle.Count; i++)
                {
                    gObj[place++] = Program.SongInfoTitle[i];
                }
            }

            if (Program.SongInfoAuthor.Count != 0)
            {
                if (Program.SongInfoAuthor.Count + place > 0xFFFF) { Console.WriteLine("data too large."); return false; }

                for (int i = 0; i < Program.SongInfoAuthor.Count; i++)
                {
                    gObj[place++] = Program.SongInfoAuthor[i];
                }
            }

            if (Program.SongInfoCopyright.Count != 0)
            {
                if (Program.SongInfoCopyright.Count + place > 0xFFFF) { Console.WriteLine("data too large."); return false; }

                for (int i = 0; i < Program.SongInfoCopyright.Count; i++)
                {
                    gObj[place++] = Program.SongInfoCopyright[i];
                }
            }

            //各種ＰＣＭ用データ生成＆出力
            if (Program.PCMList.Count != 0 && Program.PCMNameTable.Count != 0)
            {
                //テーブルの場所と個数情報
                gObj[0x28] = (byte)(place & 0xFF);
                // Header word 0x28 points at the PCM block: two count bytes, then 11 bytes per
                // name, then 8 bytes per record. The block is written only when both lists are
                // non-empty.
                gObj[0x29] = (byte)(place >> 8);

				byte[] TableBin = PCMNameTable();
                // The +2 covers the two count bytes written ahead of the names.
                if (place + TableBin.Length + 2 > 0xFFFF) { Console.WriteLine("data too large."); return false; }

                // Both counts are cast to byte, so only values up to 255 are kept intact.
                gObj[place++] = (byte)Program.PCMNameTable.Count;
                gObj[place++] = (byte)Program.PCMList.Count;
				Array.Copy(TableBin, 0, gObj, place, TableBin.Length);
				place += TableBin.Length;


                //各ＰＣＭ情報テーブル＋実データ
                byte[] ArrayBin = PCMArray();
                // PCM records follow the name table directly.
                if (place + ArrayBin.Length > 0xFFFF) { Console.WriteLine("data too large."); return false; }                
                Array.Copy(ArrayBin, 0, gObj, place, ArrayBin.Length);
                place += ArrayBin.Length;
            }

            //途中出力（同名ファイルがあれば上書きしてしまうので注意）
            try
            {
                using FileStream outfn = new FileStream(FileName + ".bin", FileMode.Create, FileAccess.Write);
                // Only the first place bytes of gObj are written, and FileMode.Create replaces any
                // existing file of the same name.
                for (int i = 0; i < place; i++)
                {
                    outfn.WriteByte(gObj[i]);
                }
                outfn.Close();
            }
            catch
            {
                Console.WriteLine("{0}.bin の出力に失敗しました。", FileName);
                return false;
            }

            return true;
        }

        //PMW環境では、パス名が８＋３規格じゃないとエラーでるらしいので、
        //８＋３にパス名を切断して返すメソッドを追加しておきます。
        //（ファイル名じゃなくて、パス名だから、マルチで無い範囲で）
        public static string GetShortPath(string pathname)
        {
            //パスが無いものに使われる事を想定しておらず、何でもパスとみなす
            string fn = Path.GetFileNameWithoutExtension(pathname);
            // Path.GetExtension keeps the leading dot, so the 4-character limit below keeps the
            // dot plus three characters.
            string  ext = Path.GetExtension(pathname);
            //拡張子を含まないパス名
            //拡張子
            
            //ファイル名とパスを８＋３規格へ切断
            if (fn.Length > 8) fn = fn.Substring(0, 8);
            // The directory part is dropped. For example, "C:\snd\LongSampleName.wave" becomes
            // "LongSamp.wav", and "DRUMSOUND" becomes "DRUMSOUN" with no extension.
            if (ext.Length == 0) return fn;
            if (ext.Length > 4) ext = ext.Substring(0, 4);//拡張子の長さの違法性は無視
            return fn + ext;
        }

        /// <summary>
        /// PCM情報ネーム部を生成
        /// Brank=0xFF
        /// 通常char[8]+char[3]       8.3名書出
        /// ISVar/USE=0x80+ *****     可変長Char
        /// 0xA*単一/PCM1,2共通等     新規に導入
        /// 0xC*専用 /PCM3,4共通等    新規に導入
        /// 0xE*PCM1,2かつPCM3,4共通  新規に導入
        /// Var/UNDEF=0x00+ *****     可変長Char
        /// </summary>
        /// <returns></returns>
        private static byte[] PCMNameTable()
        {
            // Each entry takes 11 bytes, 8 for the name and 3 for the extension, in the order
            // PCMNameTable.Keys enumerates.
            byte[] gPCMTableBin = new byte[Program.PCMNameTable.Count * 11];

            int count = 0;
            foreach (int i in Program.PCMNameTable.Keys)
            {
                //８＋３の形にして書き出す
                string name = string.Format("{0,-8}", Path.GetFileNameWithoutExtension(GetShortPath(Program.PCMNameTable[i])).ToUpper());//日本語名はまだ対応しない
                // The extension loses its dot and is right-padded with spaces to three characters,
                // so a name without an extension yields three spaces.
                string ext  = string.Format("{0,-3}", Path.GetExtension(GetShortPath(Program.PCMNameTable[i])).Replace(".", "").ToUpper());

                // Exactly 8 and 3 encoded bytes are copied. Padding fills these widths for an
                // ASCII name, and any longer encoding is cut off.
                Array.Copy(Encoding.GetEncoding("shift_jis").GetBytes(name), 0, gPCMTableBin, (count * 11) + 0, 8);
                Array.Copy(Encoding.GetEncoding("shift_jis").GetBytes(ext),  0, gPCMTableBin, (count * 11) + 8, 3);

                count++;
            }

            return gPCMTableBin;
        }

        /// <summary>
        /// PCM情報文頭～を生成
        /// int;各ＰＣＭの音色Ｎｏ（Ｎｏ省略分を前詰め）
        /// short;各ＰＣＭファイルの開始アドレス（＆本ドライバ内の動作に必要なＰＣＭ情報メモリアドレス）
        /// short;各ＰＣＭファイルのバイト数（全容量）
        /// short;各ＰＣＭファイルの再生周波数（3.58を1,024倍した値）
        /// char;各ＰＣＭファイルのリピート指定効果適用の有無（4bit単位で、b0=4ch,b1=3ch,b2=2ch,b3=1ch 0=OFF,1=ON）
        /// </summary>
        /// <returns></returns>
        private static byte[] PCMArray()
        {
            // Each record is 8 bytes, in PCMList.Keys order: a number byte, then start, length and
            // DeltaN as little-endian 16-bit words, then the repeat byte.
            byte[] gPCMArrayBin = new byte[Program.PCMList.Count * 8];

            int count = 0;
            foreach (int i in Program.PCMList.Keys)
            {
                gPCMArrayBin[(count * 8) + 0] = (byte)Program.PCMList[i].pNum;
                // For example, a pStart of 0x1234 stores 0x34 at record offset 1 and 0x12 at
                // offset 2.
                gPCMArrayBin[(count * 8) + 1] = (byte)(Program.PCMList[i].pStart & 0xFF);
                gPCMArrayBin[(count * 8) + 2] = (byte)(Program.PCMList[i].pStart >> 8);
                gPCMArrayBin[(count * 8) + 3] = (byte)(Program.PCMList[i].pLength & 0xFF);
                gPCMArrayBin[(count * 8) + 4] = (byte)(Program.PCMList[i].pLength >> 8);
                gPCMArrayBin[(count * 8) + 5] = (byte)(Program.PCMList[i].pDeltaN & 0xFF);
                gPCMArrayBin[(count * 8) + 6] = (byte)(Program.PCMList[i].pDeltaN >> 8);
                gPCMArrayBin[(count * 8) + 7] = (byte)Program.PCMList[i].pRepeat;

                count++;
            }

            return gPCMArrayBin;
        }

    }
}
