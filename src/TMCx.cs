/*
 * Defines the byte values of intermediate commands and the device kinds, plus plain structs that
 * group channel, note, LFO, delay, gate, modulation, PCM and FM tone settings. The structs hold
 * only public fields and no logic, so assigning one copies its fields. List and array fields
 * inside still point to one shared object, though.
 */
using System;
using System.Collections.Generic;

namespace TMC {
    /// <summary>
    /// TMCの中間コマンドの定義
    /// 
    /// </summary>
    enum CMD : byte {
        AND       = 0x80,
        TIE       ,
        REST      ,
        VOL       ,
        SETTEMPO  ,
        ENVELOPEs ,
        ENVELOPEm ,
        NOISE     ,
        MIXER     ,
        DETUNE    ,
        MACROPUSH ,
        MACROPOP  ,
        SONGLOOP  ,
        MODPITCH  ,
        MODVOLUME ,
        MODVOLUME2,
        GATETIME1 ,
        GATETIME2 ,
        GATETIMEQ ,
        SETLOOP   ,
        NOP ,

        YOUT,
        YREG,
        YREG2,
        YADR,

        SETPORT,

        SETSCCWAVE,
        SETFMTONE,
        SETOPFLAG,
        SETOPTL,
        PCMOUT,
        SETARPG,
        PANPOT,
        HWLFO,

        RHYTHMVOL,
        RHYTHMVOLT,
        ADPCMVOL,
        SPECIAL1,
    }

    struct ChannelProperty {
        public int Ch;
        public DEVICE Type;
        public int Count;
        public bool Use;
    }

    struct SmallNote {
        public bool Enable;
        public int  Diff;
        public int  Leng;
        public bool AndFlag;
    }

    struct LFOParam {
        public int PMS;
        public int AMS;
        public int DELAY;
    }

    struct LFOMaster {
        public int Enable;
        public int WF;
        public int FRQ;
        public int PMD;
        public int AMD;
    }

    /// <summary>
    /// A default value leaves DelayBuffer null. Copying the struct copies only the list reference,
    /// so the copies share one buffer.
    /// </summary>
    struct DelayStatus {
        public bool EnableDelay;
        public bool SetDelay;
        public int DelayGate;
        public int BackNote;
        public int RelativeVol;
        public List<string> DelayBuffer;
    }

    struct GateParam {
        public int P1;
        public int P2;
        public int P3;
    }

    struct ModParam {
        public int P1;
        public int P2;
        public int P3;
        public int P4;
    }

    struct PCMdef {
        public int pDefNum;
        public int pNum;
        public int pStart;
        public int pLength;
        public int pDeltaN;
        public int pRepeat;
    }

    struct FMSlot {
        public int AR;
        public int DR;
        public int SR;
        public int RR;
        public int SL;
        public int TL;
        public int KS;
        public int ML;
        public int DT;
        public int SSGEG;
        public int AME;
    }

    /// <summary>
    /// Slot is an array reference that is null by default, and copies of the struct share the same
    /// slot array.
    /// </summary>
    struct FMToneForm {
        public int AL;
        public int FB;
        public int OpFlag;
        public FMSlot[] Slot;
        public string FormType;
    }
    /// <summary>
    /// Numbering starts at 1, so a default DEVICE, such as the Type of a new ChannelProperty, is 0
    /// and matches no named member.
    /// </summary>
    enum DEVICE       { AY8910 = 1, SCC, FM2203, FM2151, RHYTHMA, ADPCM }
}
