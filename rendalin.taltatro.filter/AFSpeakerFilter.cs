namespace rendalin.taltatro.filter
{
    /// <summary>
    /// A fixed 256-tap FIR filter. This class only supplies the coefficients, and the base class
    /// does the filtering, so every instance is given the same coefficient table.
    /// </summary>
    public class AFSpeakerFilter : global::rendalin.taltatro.filter.Filter
    {
        /// <summary>
        /// Runs once per application domain, before the first instance is created or the static
        /// field is read, so the table is built a single time and then shared.
        /// </summary>
        static AFSpeakerFilter()
        {
            // 255 + 1 gives 256 taps with indices 0 to 255. The mirroring below depends on this
            // length, because index i pairs with 255 - i.
            double[] t = new double[255 + 1];
            // Only the first half, t[0] to t[127], is written out; the second half is copied from
            // it below. Editing a tap here also changes its partner, so t[0] also sets t[255].
            t[0] = unchecked((double)-0.0001579419622430578);
            t[1] = 9.107936421060003e-06;
            t[2] = 4.3591287976596504e-05;
            t[3] = 3.829136858257698e-06;
            t[4] = unchecked((double)-5.276937008602545e-05);
            t[5] = unchecked((double)-2.3014372345642187e-05);
            t[6] = 5.6646327720955014e-05;
            t[7] = 4.752691165776923e-05;
            t[8] = unchecked((double)-5.2211194997653365e-05);
            t[9] = unchecked((double)-7.511472358601168e-05);
            t[10] = 3.685759656946175e-05;
            t[11] = 0.00010216427472187206;
            t[12] = unchecked((double)-8.974299817054998e-06);
            t[13] = unchecked((double)-0.00012389889161568135);
            t[14] = unchecked((double)-3.146679591736756e-05);
            t[15] = 0.0001348317164229229;
            t[16] = 8.24252565507777e-05;
            t[17] = unchecked((double)-0.00012946240894962102);
            t[18] = unchecked((double)-0.00013951583241578192);
            t[19] = 0.00010316433326806873;
            t[20] = 0.00019603813416324556;
            t[21] = unchecked((double)-5.3165633289609104e-05);
            t[22] = unchecked((double)-0.00024338223738595843);
            t[23] = unchecked((double)-2.0508905436145142e-05);
            t[24] = 0.0002718354808166623;
            t[25] = 0.0001142917899414897;
            t[26] = unchecked((double)-0.0002717597526498139);
            t[27] = unchecked((double)-0.00022068253019824624);
            t[28] = 0.00023504349519498646;
            t[29] = 0.0003283530240878463;
            t[30] = unchecked((double)-0.00015667207480873913);
            t[31] = unchecked((double)-0.00042284277151338756);
            t[32] = 3.6209094105288386e-05;
            t[33] = 0.000487869925564155;
            t[34] = 0.00012104749475838616;
            t[35] = unchecked((double)-0.0005071981577202678);
            t[36] = unchecked((double)-0.00030347000574693084);
            t[37] = 0.00046690789167769253;
            t[38] = 0.0004932674928568304;
            t[39] = unchecked((double)-0.0003578317700885236);
            t[40] = unchecked((double)-0.0006675446638837457);
            t[41] = 0.00017784613010007888;
            t[42] = 0.0008002832182683051;
            t[43] = 6.632733129663393e-05;
            t[44] = unchecked((double)-0.0008651517564430833);
            t[45] = unchecked((double)-0.0003581512428354472);
            t[46] = 0.0008389196009375155;
            t[47] = 0.0006714219925925136;
            t[48] = unchecked((double)-0.0007051278953440487);
            t[49] = unchecked((double)-0.0009717264911159873);
            t[50] = 0.00045757449697703123;
            t[51] = 0.0012192510766908526;
            t[52] = unchecked((double)-0.00010312080121366307);
            t[53] = unchecked((double)-0.0013728139456361532);
            t[54] = unchecked((double)-0.00033666787203401327);
            t[55] = 0.0013948132982477546;
            t[56] = 0.0008254610584117472;
            t[57] = unchecked((double)-0.0012566091027110815);
            t[58] = unchecked((double)-0.0013139586662873626);
            t[59] = 0.0009437285480089486;
            t[60] = 0.0017436258494853973;
            t[61] = unchecked((double)-0.0004602090921252966);
            t[62] = unchecked((double)-0.0020522158592939377);
            t[63] = unchecked((double)-0.00016860444156918675);
            t[64] = 0.0021806848235428333;
            t[65] = 0.0008953989599831402;
            t[66] = unchecked((double)-0.0020808663684874773);
            t[67] = unchecked((double)-0.001652784994803369);
            t[68] = 0.0017230912344530225;
            t[69] = 0.002357904799282551;
            t[70] = unchecked((double)-0.0011028285371139646);
            t[71] = unchecked((double)-0.002919614315032959);
            t[72] = 0.00024540736922062933;
            t[73] = 0.0032477707136422396;
            t[74] = 0.000792012782767415;
            t[75] = unchecked((double)-0.003263843012973666);
            t[76] = unchecked((double)-0.0019218516536056995);
            t[77] = 0.0029118095990270376;
            t[78] = 0.0030312081798911095;
            t[79] = unchecked((double)-0.00216813781298697);
            t[80] = unchecked((double)-0.0039905826561152935);
            t[81] = 0.0010495969327166677;
            t[82] = 0.004665731452405453;
            t[83] = 0.00038224735180847347;
            t[84] = unchecked((double)-0.00493175582960248);
            t[85] = unchecked((double)-0.0020207769703119993);
            t[86] = 0.004688189830631018;
            t[87] = 0.0037188574206084013;
            t[88] = unchecked((double)-0.003873593872413039);
            t[89] = unchecked((double)-0.005298263859003782);
            t[90] = 0.002478078007698059;
            t[91] = 0.006563577335327864;
            t[92] = unchecked((double)-0.0005522436113096774);
            t[93] = unchecked((double)-0.007319627795368433);
            t[94] = unchecked((double)-0.001788722351193428);
            t[95] = 0.0073911044746637344;
            t[96] = 0.004366655834019184;
            t[97] = unchecked((double)-0.006642631720751524);
            t[98] = unchecked((double)-0.00694803474470973);
            t[99] = 0.004997437819838524;
            t[100] = 0.009257291443645954;
            t[101] = unchecked((double)-0.002452793065458536);
            t[102] = unchecked((double)-0.010994807817041874);
            t[103] = unchecked((double)-0.000909328053239733);
            t[104] = 0.0118579575791955;
            t[105] = 0.004917393904179335;
            t[106] = unchecked((double)-0.011562884785234928);
            t[107] = unchecked((double)-0.009311514906585217);
            t[108] = 0.00986417941749096;
            t[109] = 0.013749836012721062;
            t[110] = unchecked((double)-0.00656884117051959);
            t[111] = unchecked((double)-0.017817644402384758);
            t[112] = 0.0015397921670228243;
            t[113] = 0.021034011617302895;
            t[114] = 0.0053185829892754555;
            t[115] = unchecked((double)-0.02284528687596321);
            t[116] = unchecked((double)-0.01410779170691967);
            t[117] = 0.022580962628126144;
            t[118] = 0.025052830576896667;
            t[119] = unchecked((double)-0.01930563896894455);
            t[120] = unchecked((double)-0.038805197924375534);
            t[121] = 0.011343847028911114;
            t[122] = 0.05738159641623497;
            t[123] = 0.005530059337615967;
            t[124] = unchecked((double)-0.08825120329856873);
            t[125] = unchecked((double)-0.04867997393012047);
            t[126] = 0.1809065043926239;
            // t[127] and t[128] form the centre pair and hold the largest value. With an even tap
            // count there is no single middle tap.
            t[127] = 0.4135409891605377;
            // This copying must come after every literal above has been set, or it would copy
            // default zeros. It sets t[128 + k] = t[127 - k] for k from 0 to 127. Even symmetry
            // gives a linear phase response with a constant delay of 255 / 2 = 127.5 samples. With
            // an even length, the response is always zero at the Nyquist frequency.
            t[128] = t[127];
            t[129] = t[126];
            t[130] = t[125];
            t[131] = t[124];
            t[132] = t[123];
            t[133] = t[122];
            t[134] = t[121];
            t[135] = t[120];
            t[136] = t[119];
            t[137] = t[118];
            t[138] = t[117];
            t[139] = t[116];
            t[140] = t[115];
            t[141] = t[114];
            t[142] = t[113];
            t[143] = t[112];
            t[144] = t[111];
            t[145] = t[110];
            t[146] = t[109];
            t[147] = t[108];
            t[148] = t[107];
            t[149] = t[106];
            t[150] = t[105];
            t[151] = t[104];
            t[152] = t[103];
            t[153] = t[102];
            t[154] = t[101];
            t[155] = t[100];
            t[156] = t[99];
            t[157] = t[98];
            t[158] = t[97];
            t[159] = t[96];
            t[160] = t[95];
            t[161] = t[94];
            t[162] = t[93];
            t[163] = t[92];
            t[164] = t[91];
            t[165] = t[90];
            t[166] = t[89];
            t[167] = t[88];
            t[168] = t[87];
            t[169] = t[86];
            t[170] = t[85];
            t[171] = t[84];
            t[172] = t[83];
            t[173] = t[82];
            t[174] = t[81];
            t[175] = t[80];
            t[176] = t[79];
            t[177] = t[78];
            t[178] = t[77];
            t[179] = t[76];
            t[180] = t[75];
            t[181] = t[74];
            t[182] = t[73];
            t[183] = t[72];
            t[184] = t[71];
            t[185] = t[70];
            t[186] = t[69];
            t[187] = t[68];
            t[188] = t[67];
            t[189] = t[66];
            t[190] = t[65];
            t[191] = t[64];
            t[192] = t[63];
            t[193] = t[62];
            t[194] = t[61];
            t[195] = t[60];
            t[196] = t[59];
            t[197] = t[58];
            t[198] = t[57];
            t[199] = t[56];
            t[200] = t[55];
            t[201] = t[54];
            t[202] = t[53];
            t[203] = t[52];
            t[204] = t[51];
            t[205] = t[50];
            t[206] = t[49];
            t[207] = t[48];
            t[208] = t[47];
            t[209] = t[46];
            t[210] = t[45];
            t[211] = t[44];
            t[212] = t[43];
            t[213] = t[42];
            t[214] = t[41];
            t[215] = t[40];
            t[216] = t[39];
            t[217] = t[38];
            t[218] = t[37];
            t[219] = t[36];
            t[220] = t[35];
            t[221] = t[34];
            t[222] = t[33];
            t[223] = t[32];
            t[224] = t[31];
            t[225] = t[30];
            t[226] = t[29];
            t[227] = t[28];
            t[228] = t[27];
            t[229] = t[26];
            t[230] = t[25];
            t[231] = t[24];
            t[232] = t[23];
            t[233] = t[22];
            t[234] = t[21];
            t[235] = t[20];
            t[236] = t[19];
            t[237] = t[18];
            t[238] = t[17];
            t[239] = t[16];
            t[240] = t[15];
            t[241] = t[14];
            t[242] = t[13];
            t[243] = t[12];
            t[244] = t[11];
            t[245] = t[10];
            t[246] = t[9];
            t[247] = t[8];
            t[248] = t[7];
            t[249] = t[6];
            t[250] = t[5];
            t[251] = t[4];
            t[252] = t[3];
            t[253] = t[2];
            t[254] = t[1];
            t[255] = t[0];
            // The field is assigned only after the whole table is filled, so code reading it sees
            // the complete, symmetric set.
            rendalin.taltatro.filter.AFSpeakerFilter.FILTER_COEFICIENTS = t;
        }

        /// <summary>
        /// Every instance passes the same shared array to the base constructor rather than a fresh
        /// copy.
        /// </summary>
        public AFSpeakerFilter() : base(rendalin.taltatro.filter.AFSpeakerFilter.FILTER_COEFICIENTS)
        {
        }

        /// <summary>
        /// Set only by the static constructor. readonly stops the array from being replaced, but
        /// not its entries from being written.
        /// </summary>
        public static readonly double[] FILTER_COEFICIENTS;
    }
}
