/*
 * Attaches to each two-letter member a currency name through the Description attribute from
 * System.ComponentModel and a display symbol through the Symbol attribute from Common.Attributes.
 * The enum values themselves say nothing about the currency. No member sets an explicit number, so
 * each value is simply its position in the list: 0, 1, 2, and so on. The name and symbol can be
 * reached only by reading the attributes off the member's field. Calling ToString() gives the
 * member name, for example "GB", not the Description "British Pound". Many members repeat the same
 * Description or Symbol, so neither attribute identifies a single member.
 */
using System.ComponentModel;
using Common.Attributes;


namespace Common.Enums
{
    /// <summary>
    /// Because no member has an initializer, each value equals its position here, and the order is
    /// not alphabetical by member name (AX comes before AL, DZ before AS). Inserting, removing or
    /// reordering a member shifts the value of every member after it, so any integer already stored
    /// or passed elsewhere would then refer to a different member. Appending at the end keeps
    /// existing values.
    /// </summary>
    public enum Country
    {
        /// <summary>
        /// First member, so its value is 0, with AX at 1 and AL at 2. This also means
        /// default(Country), and any Country field never assigned, reads as AF.
        /// </summary>
        [Description("Afghan Afghani"), Symbol("؋")]
        AF,

        /// <summary>
        /// The Description "Euro" with Symbol "€" recurs on many members (AX, AD, AT, BE and more
        /// below). Any reverse lookup from a currency name or symbol must therefore expect several
        /// matching members, not one.
        /// </summary>
        [Description("Euro"), Symbol("€")]
        AX,

        [Description("Albanian Lek"), Symbol("Lekë")]
        AL,

        [Description("Algerian Dinar"), Symbol("د.ج.‏")]
        DZ,

        /// <summary>
        /// Same Description as IO and VG further down, but the Symbol here is "$" while those use
        /// "US$". Members that share a currency name do not always share a symbol, so group by
        /// Description, not by Symbol.
        /// </summary>
        [Description("US Dollar"), Symbol("$")]
        AS,

        [Description("Euro"), Symbol("€")]
        AD,

        [Description("Angolan Kwanza"), Symbol("Kz")]
        AO,

        /// <summary>
        /// East Caribbean Dollar is shared with AG, DM, GD, MS, KN, LC and VC, all using the bare
        /// "$". Many unrelated dollar currencies in this list use that same "$".
        /// </summary>
        [Description("East Caribbean Dollar"), Symbol("$")]
        AI,

        [Description("East Caribbean Dollar"), Symbol("$")]
        AG,

        [Description("Argentine Peso"), Symbol("$")]
        AR,

        [Description("Armenian Dram"), Symbol("֏")]
        AM,

        /// <summary>
        /// Not every Symbol is a single sign: here it is the letters "Afl.", and elsewhere codes
        /// such as "CHF" or "ISK" fill the Symbol slot, so display code cannot assume a
        /// one-character symbol.
        /// </summary>
        [Description("Aruban Florin"), Symbol("Afl.")]
        AW,

        [Description("Australian Dollar"), Symbol("$")]
        AU,

        [Description("Euro"), Symbol("€")]
        AT,

        [Description("Azerbaijani Manat"), Symbol("₼")]
        AZ,

        [Description("Bahamian Dollar"), Symbol("$")]
        BS,

        [Description("Bahraini Dinar"), Symbol("د.ب.‏")]
        BH,

        [Description("Bangladeshi Taka"), Symbol("৳")]
        BD,

        [Description("Barbadian Dollar"), Symbol("$")]
        BB,

        /// <summary>
        /// The Symbol "Br" also appears on ET with a different Description, so two distinct
        /// currencies look identical when only the symbol is shown.
        /// </summary>
        [Description("Belarusian Ruble"), Symbol("Br")]
        BY,

        [Description("Euro"), Symbol("€")]
        BE,

        [Description("Belize Dollar"), Symbol("$")]
        BZ,

        /// <summary>
        /// West African CFA Franc uses "CFA", while Central African CFA Franc (CM, CF, TD, CG, GQ,
        /// GA) uses "FCFA". Both the Descriptions and the Symbols differ, so the two groups stay
        /// distinguishable by either attribute.
        /// </summary>
        [Description("West African CFA Franc"), Symbol("CFA")]
        BJ,

        [Description("Bermudan Dollar"), Symbol("$")]
        BM,

        [Description("Bhutanese Ngultrum"), Symbol("Nu.")]
        BT,

        [Description("Bolivian Boliviano"), Symbol("Bs")]
        BO,

        [Description("US Dollar"), Symbol("$")]
        BQ,

        [Description("Bosnia-Herzegovina Convertible Mark"), Symbol("КМ")]
        BA,

        [Description("Botswanan Pula"), Symbol("P")]
        BW,

        [Description("Brazilian Real"), Symbol("R$")]
        BR,

        /// <summary>
        /// First use of "US$" for the US Dollar Description. Together with the "$" entries, this
        /// gives one Description with two symbol spellings.
        /// </summary>
        [Description("US Dollar"), Symbol("US$")]
        IO,

        [Description("US Dollar"), Symbol("US$")]
        VG,

        [Description("Brunei Dollar"), Symbol("$")]
        BN,

        [Description("Bulgarian Lev"), Symbol("лв.")]
        BG,

        [Description("West African CFA Franc"), Symbol("CFA")]
        BF,

        [Description("Burundian Franc"), Symbol("FBu")]
        BI,

        [Description("Cape Verdean Escudo"), Symbol("​")]
        CV,

        [Description("Cambodian Riel"), Symbol("៛")]
        KH,

        [Description("Central African CFA Franc"), Symbol("FCFA")]
        CM,

        [Description("Canadian Dollar"), Symbol("$")]
        CA,

        [Description("Cayman Islands Dollar"), Symbol("$")]
        KY,

        [Description("Central African CFA Franc"), Symbol("FCFA")]
        CF,

        [Description("Central African CFA Franc"), Symbol("FCFA")]
        TD,

        [Description("Chilean Peso"), Symbol("$")]
        CL,

        /// <summary>
        /// The "¥" symbol is shared with JP, whose Description is Japanese Yen, so the symbol alone
        /// does not tell these two currencies apart.
        /// </summary>
        [Description("Chinese Yuan"), Symbol("¥")]
        CN,

        [Description("Australian Dollar"), Symbol("$")]
        CX,

        [Description("Australian Dollar"), Symbol("$")]
        CC,

        [Description("Colombian Peso"), Symbol("$")]
        CO,

        [Description("Comorian Franc"), Symbol("CF")]
        KM,

        [Description("Central African CFA Franc"), Symbol("FCFA")]
        CG,

        [Description("Congolese Franc"), Symbol("FC")]
        CD,

        [Description("New Zealand Dollar"), Symbol("$")]
        CK,

        [Description("Costa Rican Colón"), Symbol("₡")]
        CR,

        [Description("West African CFA Franc"), Symbol("CFA")]
        CI,

        [Description("Croatian Kuna"), Symbol("kn")]
        HR,

        [Description("Cuban Peso"), Symbol("$")]
        CU,

        [Description("Netherlands Antillean Guilder"), Symbol("NAf.")]
        CW,

        [Description("Euro"), Symbol("€")]
        CY,

        [Description("Czech Koruna"), Symbol("Kč")]
        CZ,

        /// <summary>
        /// Danish Krone is written "kr." here and on GL but "kr" without the period on FO. An exact
        /// string comparison of symbols therefore splits this one currency into two groups.
        /// </summary>
        [Description("Danish Krone"), Symbol("kr.")]
        DK,

        [Description("Djiboutian Franc"), Symbol("Fdj")]
        DJ,

        [Description("East Caribbean Dollar"), Symbol("$")]
        DM,

        [Description("Dominican Peso"), Symbol("$")]
        DO,

        [Description("US Dollar"), Symbol("$")]
        EC,

        [Description("Egyptian Pound"), Symbol("ج.م.‏")]
        EG,

        [Description("US Dollar"), Symbol("$")]
        SV,

        [Description("Central African CFA Franc"), Symbol("FCFA")]
        GQ,

        [Description("Eritrean Nakfa"), Symbol("Nfk")]
        ER,

        [Description("Euro"), Symbol("€")]
        EE,

        [Description("Ethiopian Birr"), Symbol("Br")]
        ET,

        [Description("Falkland Islands Pound"), Symbol("£")]
        FK,

        [Description("Danish Krone"), Symbol("kr")]
        FO,

        [Description("Fijian Dollar"), Symbol("$")]
        FJ,

        [Description("Euro"), Symbol("€")]
        FI,

        [Description("Euro"), Symbol("€")]
        FR,

        [Description("Euro"), Symbol("€")]
        GF,

        /// <summary>
        /// CFP Franc with "FCFP" repeats on NC and WF.
        /// </summary>
        [Description("CFP Franc"), Symbol("FCFP")]
        PF,

        [Description("Central African CFA Franc"), Symbol("FCFA")]
        GA,

        [Description("Gambian Dalasi"), Symbol("D")]
        GM,

        [Description("Georgian Lari"), Symbol("₾")]
        GE,

        [Description("Euro"), Symbol("€")]
        DE,

        [Description("Ghanaian Cedi"), Symbol("GH₵")]
        GH,

        [Description("Gibraltar Pound"), Symbol("£")]
        GI,

        [Description("Euro"), Symbol("€")]
        GR,

        [Description("Danish Krone"), Symbol("kr.")]
        GL,

        [Description("East Caribbean Dollar"), Symbol("$")]
        GD,

        [Description("Euro"), Symbol("€")]
        GP,

        [Description("US Dollar"), Symbol("$")]
        GU,

        [Description("Guatemalan Quetzal"), Symbol("Q")]
        GT,

        /// <summary>
        /// British Pound with "£" is shared by GG, IM, JE and GB. FK, GI, SH and SS carry other
        /// pounds that also show "£".
        /// </summary>
        [Description("British Pound"), Symbol("£")]
        GG,

        [Description("Guinean Franc"), Symbol("FG")]
        GN,

        [Description("West African CFA Franc"), Symbol("CFA")]
        GW,

        [Description("Guyanaese Dollar"), Symbol("$")]
        GY,

        [Description("Haitian Gourde"), Symbol("G")]
        HT,

        [Description("Honduran Lempira"), Symbol("L")]
        HN,

        [Description("Hong Kong Dollar"), Symbol("$")]
        HK,

        [Description("Hungarian Forint"), Symbol("Ft")]
        HU,

        [Description("Icelandic Króna"), Symbol("ISK")]
        IS,

        [Description("Indian Rupee"), Symbol("₹")]
        IN,

        [Description("Indonesian Rupiah"), Symbol("Rp")]
        ID,

        [Description("Iranian Rial"), Symbol("ريال")]
        IR,

        [Description("Iraqi Dinar"), Symbol("د.ع.‏")]
        IQ,

        [Description("Euro"), Symbol("€")]
        IE,

        [Description("British Pound"), Symbol("£")]
        IM,

        [Description("Israeli New Shekel"), Symbol("₪")]
        IL,

        [Description("Euro"), Symbol("€")]
        IT,

        [Description("Jamaican Dollar"), Symbol("$")]
        JM,

        [Description("Japanese Yen"), Symbol("¥")]
        JP,

        [Description("British Pound"), Symbol("£")]
        JE,

        [Description("Jordanian Dinar"), Symbol("د.ا.‏")]
        JO,

        [Description("Kazakhstani Tenge"), Symbol("₸")]
        KZ,

        [Description("Kenyan Shilling"), Symbol("Ksh")]
        KE,

        [Description("Australian Dollar"), Symbol("$")]
        KI,

        /// <summary>
        /// The "₩" symbol also appears on KP, whose Description is North Korean Won.
        /// </summary>
        [Description("South Korean Won"), Symbol("₩")]
        KR,

        [Description("Euro"), Symbol("€")]
        XK,

        [Description("Kuwaiti Dinar"), Symbol("د.ك.‏")]
        KW,

        [Description("Kyrgystani Som"), Symbol("сом")]
        KG,

        [Description("Laotian Kip"), Symbol("₭")]
        LA,

        [Description("Euro"), Symbol("€")]
        LV,

        [Description("Lebanese Pound"), Symbol("ل.ل.‏")]
        LB,

        [Description("South African Rand"), Symbol("R")]
        LS,

        [Description("Liberian Dollar"), Symbol("$")]
        LR,

        [Description("Libyan Dinar"), Symbol("د.ل.‏")]
        LY,

        /// <summary>
        /// Swiss Franc with "CHF" is shared with CH. As with other shared currencies, only the
        /// member name separates the two.
        /// </summary>
        [Description("Swiss Franc"), Symbol("CHF")]
        LI,

        [Description("Euro"), Symbol("€")]
        LT,

        [Description("Euro"), Symbol("€")]
        LU,

        [Description("Macanese Pataca"), Symbol("MOP$")]
        MO,

        [Description("Macedonian Denar"), Symbol("ден")]
        MK,

        [Description("Malagasy Ariary"), Symbol("Ar")]
        MG,

        [Description("Malawian Kwacha"), Symbol("MK")]
        MW,

        [Description("Malaysian Ringgit"), Symbol("RM")]
        MY,

        [Description("Maldivian Rufiyaa"), Symbol("ރ.")]
        MV,

        [Description("West African CFA Franc"), Symbol("CFA")]
        ML,

        [Description("Euro"), Symbol("€")]
        MT,

        [Description("US Dollar"), Symbol("$")]
        MH,

        [Description("Euro"), Symbol("€")]
        MQ,

        [Description("Mauritanian Ouguiya"), Symbol("أ.م.‏")]
        MR,

        [Description("Mauritian Rupee"), Symbol("Rs")]
        MU,

        [Description("Euro"), Symbol("€")]
        YT,

        [Description("Mexican Peso"), Symbol("$")]
        MX,

        [Description("US Dollar"), Symbol("US$")]
        FM,

        /// <summary>
        /// The Symbol "L" is also used by HN for Honduran Lempira, another pair of different
        /// currencies with identical symbols.
        /// </summary>
        [Description("Moldovan Leu"), Symbol("L")]
        MD,

        [Description("Euro"), Symbol("€")]
        MC,

        [Description("Mongolian Tugrik"), Symbol("₮")]
        MN,

        [Description("Euro"), Symbol("€")]
        ME,

        [Description("East Caribbean Dollar"), Symbol("$")]
        MS,

        [Description("Moroccan Dirham"), Symbol("د.م.‏")]
        MA,

        [Description("Mozambican Metical"), Symbol("MTn")]
        MZ,

        /// <summary>
        /// The Symbol "K" also appears on PG and ZM, each with a different Description.
        /// </summary>
        [Description("Myanmar Kyat"), Symbol("K")]
        MM,

        [Description("Namibian Dollar"), Symbol("$")]
        NA,

        [Description("Australian Dollar"), Symbol("$")]
        NR,

        [Description("Nepalese Rupee"), Symbol("रु")]
        NP,

        [Description("Euro"), Symbol("€")]
        NL,

        [Description("CFP Franc"), Symbol("FCFP")]
        NC,

        [Description("New Zealand Dollar"), Symbol("$")]
        NZ,

        [Description("Nicaraguan Córdoba"), Symbol("C$")]
        NI,

        [Description("West African CFA Franc"), Symbol("CFA")]
        NE,

        [Description("Nigerian Naira"), Symbol("₦")]
        NG,

        [Description("New Zealand Dollar"), Symbol("$")]
        NU,

        [Description("Australian Dollar"), Symbol("$")]
        NF,

        [Description("North Korean Won"), Symbol("₩")]
        KP,

        [Description("US Dollar"), Symbol("$")]
        MP,

        /// <summary>
        /// The Symbol "kr" is shared with SJ (same Norwegian Krone) and SE (Swedish Krona), and
        /// FO's Danish Krone also uses "kr". This one symbol spans three currencies.
        /// </summary>
        [Description("Norwegian Krone"), Symbol("kr")]
        NO,

        [Description("Omani Rial"), Symbol("ر.ع.‏")]
        OM,

        /// <summary>
        /// The Symbol "Rs" is shared with MU, whose Description is Mauritian Rupee.
        /// </summary>
        [Description("Pakistani Rupee"), Symbol("Rs")]
        PK,

        [Description("US Dollar"), Symbol("US$")]
        PW,

        /// <summary>
        /// Repeats IL's Description and Symbol exactly.
        /// </summary>
        [Description("Israeli New Shekel"), Symbol("₪")]
        PS,

        [Description("Panamanian Balboa"), Symbol("B/.")]
        PA,

        [Description("Papua New Guinean Kina"), Symbol("K")]
        PG,

        [Description("Paraguayan Guarani"), Symbol("₲")]
        PY,

        [Description("Peruvian Sol"), Symbol("S/")]
        PE,

        [Description("Philippine Peso"), Symbol("₱")]
        PH,

        [Description("New Zealand Dollar"), Symbol("$")]
        PN,

        [Description("Polish Zloty"), Symbol("zł")]
        PL,

        [Description("Euro"), Symbol("€")]
        PT,

        [Description("US Dollar"), Symbol("$")]
        PR,

        [Description("Qatari Rial"), Symbol("ر.ق.‏")]
        QA,

        [Description("Euro"), Symbol("€")]
        RE,

        [Description("Romanian Leu"), Symbol("lei")]
        RO,

        [Description("Russian Ruble"), Symbol("₽")]
        RU,

        [Description("Rwandan Franc"), Symbol("RF")]
        RW,

        [Description("Euro"), Symbol("€")]
        BL,

        [Description("East Caribbean Dollar"), Symbol("$")]
        KN,

        [Description("East Caribbean Dollar"), Symbol("$")]
        LC,

        [Description("Euro"), Symbol("€")]
        MF,

        [Description("Euro"), Symbol("€")]
        PM,

        [Description("East Caribbean Dollar"), Symbol("$")]
        VC,

        [Description("Samoan Tala"), Symbol("WS$")]
        WS,

        [Description("Euro"), Symbol("€")]
        SM,

        [Description("São Tomé and Príncipe Dobra"), Symbol("Db")]
        ST,

        [Description("Saudi Riyal"), Symbol("ر.س.‏")]
        SA,

        [Description("West African CFA Franc"), Symbol("CFA")]
        SN,

        [Description("Serbian Dinar"), Symbol("дин.")]
        RS,

        [Description("Seychellois Rupee"), Symbol("SR")]
        SC,

        [Description("Sierra Leonean Leone"), Symbol("Le")]
        SL,

        [Description("Singapore Dollar"), Symbol("$")]
        SG,

        [Description("Netherlands Antillean Guilder"), Symbol("NAf.")]
        SX,

        [Description("Euro"), Symbol("€")]
        SK,

        [Description("Euro"), Symbol("€")]
        SI,

        [Description("Solomon Islands Dollar"), Symbol("$")]
        SB,

        [Description("Somali Shilling"), Symbol("S")]
        SO,

        /// <summary>
        /// Same Description and Symbol as LS, so a reverse lookup on either attribute yields both
        /// members.
        /// </summary>
        [Description("South African Rand"), Symbol("R")]
        ZA,

        [Description("South Sudanese Pound"), Symbol("£")]
        SS,

        [Description("Euro"), Symbol("€")]
        ES,

        [Description("Sri Lankan Rupee"), Symbol("රු.")]
        LK,

        [Description("Saint Helena Pound"), Symbol("£")]
        SH,

        [Description("Sudanese Pound"), Symbol("ج.س.")]
        SD,

        [Description("Surinamese Dollar"), Symbol("$")]
        SR,

        [Description("Norwegian Krone"), Symbol("kr")]
        SJ,

        [Description("Swazi Lilangeni"), Symbol("E")]
        SZ,

        [Description("Swedish Krona"), Symbol("kr")]
        SE,

        [Description("Swiss Franc"), Symbol("CHF")]
        CH,

        [Description("Syrian Pound"), Symbol("ل.س.‏")]
        SY,

        [Description("New Taiwan Dollar"), Symbol("NT$")]
        TW,

        [Description("Tajikistani Somoni"), Symbol("смн")]
        TJ,

        [Description("Tanzanian Shilling"), Symbol("TSh")]
        TZ,

        [Description("Thai Baht"), Symbol("฿")]
        TH,

        [Description("US Dollar"), Symbol("$")]
        TL,

        [Description("West African CFA Franc"), Symbol("CFA")]
        TG,

        [Description("New Zealand Dollar"), Symbol("$")]
        TK,

        [Description("Tongan Paʻanga"), Symbol("T$")]
        TO,

        [Description("Trinidad and Tobago Dollar"), Symbol("$")]
        TT,

        [Description("Tunisian Dinar"), Symbol("د.ت.‏")]
        TN,

        [Description("Turkish Lira"), Symbol("₺")]
        TR,

        [Description("Turkmenistani Manat"), Symbol("m.")]
        TM,

        [Description("US Dollar"), Symbol("US$")]
        TC,

        [Description("Australian Dollar"), Symbol("$")]
        TV,

        [Description("US Dollar"), Symbol("$")]
        UM,

        [Description("US Dollar"), Symbol("$")]
        VI,

        [Description("Ugandan Shilling"), Symbol("USh")]
        UG,

        [Description("Ukrainian Hryvnia"), Symbol("₴")]
        UA,

        [Description("United Arab Emirates Dirham"), Symbol("د.إ.‏")]
        AE,

        /// <summary>
        /// British Pound here matches GG, IM and JE. Country.GB.ToString() returns "GB", so the
        /// currency name has to be read from this Description.
        /// </summary>
        [Description("British Pound"), Symbol("£")]
        GB,

        /// <summary>
        /// US Dollar with "$" matches AS, BQ, EC, SV, GU, MH, MP, PR, TL, UM and VI. The members
        /// using "US$" instead are IO, VG, FM, PW, TC and ZW.
        /// </summary>
        [Description("US Dollar"), Symbol("$")]
        US,

        [Description("Uruguayan Peso"), Symbol("$")]
        UY,

        [Description("Uzbekistani Som"), Symbol("сўм")]
        UZ,

        [Description("Vanuatu Vatu"), Symbol("VT")]
        VU,

        [Description("Euro"), Symbol("€")]
        VA,

        [Description("Venezuelan Bolívar"), Symbol("Bs.")]
        VE,

        [Description("Vietnamese Dong"), Symbol("₫")]
        VN,

        [Description("CFP Franc"), Symbol("FCFP")]
        WF,

        [Description("Yemeni Rial"), Symbol("ر.ي.‏")]
        YE,

        [Description("Zambian Kwacha"), Symbol("K")]
        ZM,

        /// <summary>
        /// Last member, with no trailing comma, so a comma must be added here before appending
        /// another. Appending after ZW is the only place a new member leaves every existing value
        /// unchanged.
        /// </summary>
        [Description("US Dollar"), Symbol("US$")]
        ZW
    }
}
