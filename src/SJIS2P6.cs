/*
 * Converts one character into a one- or two-byte code by trying, in order, a table of ASCII and
 * half-width katakana, a table of full-width symbols and kana, thin box-drawing lines, voiced and
 * semi-voiced kana, and a fixed kanji list. Table hits give one byte, while voiced kana and kanji
 * give two, so callers must check the returned length. Full-width ASCII and katakana get the same
 * codes as their half-width forms: 'ア' at index 177 of the second table equals 'ｱ' at index 145
 * plus 32. A character found nowhere comes back as a single zero byte.
 */
namespace TMC {
    class SJIS2P6 {
        public static byte[] SJIS2P6CODE(string s) {
            byte[] code = new byte[2];
            // Fresh arrays start zeroed, and hankana is written only just before a successful
            // return, so on the fall-through path it still holds the single zero byte.
            byte[] hankana = new byte[1];
            byte[] hankanaNotation = new byte[2];

            string hankanaStr;
            // Fourteen rows of 16 give 224 entries, and the index is shifted by 32, so codes run
            // from 32 to 255 and ASCII keeps its own values: '!' at index 1 gives 33. The padding
            // spaces are never returned, because IndexOf stops at the first space, at index 0,
            // which gives 32.
            hankanaStr =  " !\"#$%&'()*+,-./";
            hankanaStr += "0123456789:;<=>?";
            hankanaStr += "@ABCDEFGHIJKLMNO";
            hankanaStr += "PQRSTUVWXYZ[\\]^_";
            hankanaStr += "`abcdefghijklmno";
            hankanaStr += "pqrstuvwxyz{|}~ ";
            hankanaStr += "                ";
            hankanaStr += "                ";
            hankanaStr += " ｡｢｣､･ｦｧｨｩｪｫｬｭｮｯ"; //半角カタカナ
            hankanaStr += "ｰｱｲｳｴｵｶｷｸｹｺｻｼｽｾｿ";
            hankanaStr += "ﾀﾁﾂﾃﾄﾅﾆﾇﾈﾉﾊﾋﾌﾍﾎﾏ";
            hankanaStr += "ﾐﾑﾒﾓﾔﾕﾖﾗﾘﾙﾚﾛﾜﾝﾞﾟ";
            hankanaStr += "                ";
            hankanaStr += "                ";

            string s_thinline;
            string s_dakuon;
            string s_plosive;
            int tmpID = hankanaStr.IndexOf(s);
            if (tmpID != -1) {
                hankana[0] = (byte)(tmpID + 32);
                return hankana;
            }
            else {
                // In this second table the index itself is the code, over 16 rows of 16 entries,
                // so full-width '！' at index 33 gets the same code as ASCII '!'.
                hankanaStr = "\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000";
                hankanaStr += "π┻┳┫┣╋┃━┏┓┗┛×\u3000\u3000\u3000";
                hankanaStr += "\u3000！”＃＄％＆’（）＊＋、－．／";
                hankanaStr += "０１２３４５６７８９：；＜＝＞？";
                hankanaStr += "＠ＡＢＣＤＥＦＧＨＩＪＫＬＭＮＯ";
                hankanaStr += "ＰＱＲＳＴＵＶＷＸＹＺ［￥］＾＿";
                hankanaStr += "\u3000ａｂｃｄｅｆｇｈｉｊｋｌｍｎｏ";
                hankanaStr += "ｐｑｒｓｔｕｖｗｘｙｚ｛｜｝～\u3000";
                hankanaStr += "\u3000\u3000\u3000◆○●をぁぃぅぇぉゃゅょっ";
                hankanaStr += "\u3000あいうえおかきくけこさしすせそ";
                hankanaStr += "\u3000。「」、・ヲァィゥェォャュョッ";
                hankanaStr += "ーアイウエオカキクケコサシスセソ";
                hankanaStr += "タチツテトナニヌネノハヒフヘホマ";
                hankanaStr += "ミムメモヤユヨラリルレロワン゛゜";
                hankanaStr += "たちつてとなにぬねのはひふへほま";
                hankanaStr += "みむめもやゆよらりるれろわん\u3000\u3000";

                tmpID = hankanaStr.IndexOf(s);
                // Row 0 is all ideographic spaces, so that character is found at index 0 and is
                // mapped to 32, the code of the ASCII space.
                if (tmpID == 0) {
                    tmpID = 32;
                }
                if (tmpID != -1) {
                    hankana[0] = (byte)(tmpID);
                    return hankana;
                }

                // Each thin line takes the code of its heavy counterpart in row 1 of the table:
                // '┴' at offset 0 becomes 17, like '┻', and '─' at offset 6 becomes 23, like '━'.
                s_thinline = "┴┬┤├┼│─┌┐└┘";
                if (s_thinline.IndexOf(s) != -1) {
                    hankana[0] = (byte)(17 + s_thinline.IndexOf(s));
                    return hankana;
                }

                // A voiced kana is split into its unvoiced base and a trailing 222, which is where
                // the dakuten mark sits in both tables. For 'が', offset 0 selects 'か', found at
                // index 150, so the result is {150, 222}. This step relies on hankanaStr already
                // holding the second table.
                s_dakuon = "がぎぐげござじずぜぞだぢづでどばびぶべぼ";
                if (s_dakuon.IndexOf(s) != -1) {
                    s = "かきくけこさしすせそたちつてとはひふへほ"[s_dakuon.IndexOf(s)].ToString();
                    hankanaNotation[0] = (byte)(hankanaStr.IndexOf(s));
                    hankanaNotation[1] = 222;
                    return hankanaNotation;
                }

                s_dakuon = "ガギグゲゴザジズゼゾダヂヅデドバビブベボ";
                if (s_dakuon.IndexOf(s) != -1) {
                    s = "カキクケコサシスセソタチツテトハヒフヘホ"[s_dakuon.IndexOf(s)].ToString();
                    hankanaNotation[0] = (byte)(hankanaStr.IndexOf(s));
                    hankanaNotation[1] = 222;
                    return hankanaNotation;
                }

                // Semi-voiced kana are split the same way but end in 223, the handakuten code. For
                // example, 'ぱ' selects 'は' at index 250 and returns {250, 223}.
                s_plosive = "ぱぴぷぺぽ";
                if (s_plosive.IndexOf(s) != -1) {
                    s = "はひふへほ"[s_plosive.IndexOf(s)].ToString();
                    hankanaNotation[0] = (byte)(hankanaStr.IndexOf(s));
                    hankanaNotation[1] = 223;
                    return hankanaNotation;
                }

                s_plosive = "パピプペポ";
                if (s_plosive.IndexOf(s) != -1) {
                    s = "ハヒフヘホ"[s_plosive.IndexOf(s)].ToString();
                    hankanaNotation[0] = (byte)(hankanaStr.IndexOf(s));
                    hankanaNotation[1] = 223;
                    return hankanaNotation;
                }


                string kanjiStr;



                // Sixty-four rows of 16 give kanji indices 0 to 1023. IndexOf returns the first
                // match, so a character listed twice gets its earlier index.
                kanjiStr  = "愛悪圧安暗案以位囲委意易異移胃衣";
                kanjiStr += "遺医域育一壱茨印員因引飲院右宇羽";
                kanjiStr += "雨運雲営映栄永泳英衛液益駅円園延";
                kanjiStr += "沿演遠塩央往応横王黄岡沖億屋恩温";
                kanjiStr += "音下化仮何価加可夏家科果歌河火花";
                kanjiStr += "荷課貸過我画芽賀会解回快改械海灰";
                kanjiStr += "界絵開階貝外害街各拡格確覚角閣革";
                kanjiStr += "学楽額潟割活株寒刊勧巻完官干幹感";
                kanjiStr += "慣歓漢看管簡観間関館丸岸眼岩顔願";
                kanjiStr += "危喜器基寄岐希揮机旗期機帰気汽季";
                kanjiStr += "紀規記貴起技疑義議客逆久休吸宮弓";
                kanjiStr += "急救求泣球究級給旧牛去居挙許漁魚";
                kanjiStr += "京供競共協境強教橋胸興郷鏡業局曲";
                kanjiStr += "極玉勤均禁筋近金銀九句区苦具空熊";
                kanjiStr += "君訓群軍郡係兄啓型形径敬景系経計";
                kanjiStr += "警軽芸劇欠決潔穴結血月件健兼券建";
                kanjiStr += "憲検権犬研絹県見険験元原厳減源現";
                kanjiStr += "言限個古呼固己庫戸故湖五午後語誤";
                kanjiStr += "護交候光公功効厚口向后好孝工幸広";
                kanjiStr += "康校構港甲皇紅耕考航行講鉱鋼降香";
                kanjiStr += "高号合刻告国穀黒骨今困根混佐左差";
                kanjiStr += "査砂座再最妻才採済災祭細菜栽際在";
                kanjiStr += "材罪財坂阪崎埼作昨策冊刷察札殺雑";
                kanjiStr += "三参山散産算蚕賛酸残仕使司史四士";
                kanjiStr += "始姉姿子市師志思指支止死氏私糸紙";
                kanjiStr += "至視詞詩試誌資歯事似児字寺持時次";
                kanjiStr += "滋治磁示耳自辞鹿式識七失室質実舎";
                kanjiStr += "写射捨社者謝車借尺釈若弱主取守手"; 
                kanjiStr += "種酒首受授樹需収周宗就州修拾秋終";
                kanjiStr += "習衆週集住十従縦重宿祝縮熟出術述";
                kanjiStr += "春準純順処初所暑署書諸助女序除傷";
                kanjiStr += "勝商唱将小少承招昭消焼照省称章笑";
                kanjiStr += "証象賞障上乗城場常情条状蒸植織職";
                kanjiStr += "色食信心新森深申真神臣親身進針人";
                kanjiStr += "仁図垂推水数寸世是制勢性成政整星";
                kanjiStr += "晴正清生盛精聖声製西誠青静税席石";
                kanjiStr += "積績責赤切接折設節説雪絶舌仙先千";
                kanjiStr += "宣専川戦泉浅洗染線船選銭前善然全";
                kanjiStr += "祖素組創倉奏層想操早争相窓総草走";
                kanjiStr += "送像増臓蔵造側則息測足速俗属族続";
                kanjiStr += "卒存孫尊損村他多太打体対帯待態貸";
                kanjiStr += "退隊代台大第題宅達谷単担探炭短団";
                kanjiStr += "断暖段男談値知地池置築竹茶着中仲";
                kanjiStr += "宙忠昼柱注虫著貯丁兆帳庁張朝潮町";
                kanjiStr += "腸調長頂鳥直賃津追痛通低停提定底";
                kanjiStr += "庭弟程敵的適鉄典天展店転点伝田電";
                kanjiStr += "徒登都努度土党冬刀島投東湯燈当等";
                kanjiStr += "答糖統討頭働動同堂導童道銅得徳特";
                kanjiStr += "毒独読栃届奈那内縄南難二弐肉日乳";
                kanjiStr += "入任認熱年念燃納能脳農覇波派破馬";
                kanjiStr += "俳拝敗背肺配倍買売博白麦畑八発判";
                kanjiStr += "半反板版犯班飯晩番否悲批比皮秘肥";
                kanjiStr += "費非飛備美鼻必筆媛百俵標氷票表評";
                kanjiStr += "病秒品貧不付夫婦富布府父負阜武部";
                kanjiStr += "風副復服福腹複仏物分奮粉文聞兵平";
                kanjiStr += "閉陛米別変片編辺返便勉弁保歩補墓";
                kanjiStr += "母包報宝放方法訪豊亡忘暴望棒貿防";
                kanjiStr += "北牧幌本妹枚毎幕末万満味未密脈民";
                kanjiStr += "務無名命明盟迷鳴綿面模毛木目問門";
                kanjiStr += "夜野矢役約薬訳油輸優勇友有由遊郵";
                kanjiStr += "夕予余預幼容曜様洋用羊葉要陽養欲";
                kanjiStr += "浴翌来落乱卵覧利梨理裏里陸律率立";
                kanjiStr += "略流留旅両料良量領力緑林臨輪類令";
                kanjiStr += "例冷礼歴列練連路労朗老六録論和話";

                if (kanjiStr.IndexOf(s) != -1) {
                    // The bits above the low eight, plus 127, form the first byte, and the low
                    // eight bits form the second. '愛' at index 0 gives {127, 0}, and index 256
                    // gives {128, 0}, so first bytes run from 127 to 130. None of the tables above
                    // returns those four values as one-byte codes, because their positions hold
                    // spaces that resolve to 32.
                    code[0] = (byte)((kanjiStr.IndexOf(s) >> 8) + 127);
                    code[1] = (byte)(kanjiStr.IndexOf(s) & 255);
                    return code;
                }

            }

            /// 文字を変換できませんでした(●_●)
            return hankana;
        }
    }
}
