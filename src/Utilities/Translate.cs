/*
 * Translates text by posting a form request, which holds JSON nested inside JSON, to a web
 * translation endpoint, then pulls the result out of the reply with regular expressions. The
 * static constructor builds a static language table once, from the level-3 list, and the name and
 * code lookups read it. A static cache, shared by every instance, keys results by target language
 * and source text. For plain text, GetTransText wraps GetTransText1: it escapes the text, calls
 * GetTransTextA (GetTransResult, then GetTransList), unescapes the reply, and SpeclProcs sets the
 * translated middle between the source's first and last lines. GetTransText2 instead translates
 * each ●-marked block through GetTransTextB, and Escape, GetJsonQuery and Unescape must stay in
 * step, since each undoes the others' escaping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace Utilities
{
    /// <summary>
    /// Each instance carries its own language pair and its last source and result text, while the
    /// cache and the language table are static and shared.
    /// </summary>
    public class Translate
    {
        /// <summary>
        /// The request itself always names the source as "auto" (see GetJsonQuery).
        /// </summary>
        public string SrcLang { get; set; } = "ja";
        /// <summary>
        /// Target language code, sent with every request and used in the cache key; defaults to
        /// English.
        /// </summary>
        public string DstLang { get; set; } = "en";
        /// <summary>
        /// Set by GetTransText1 to the trimmed input before escaping; SpeclProcs reads it, so it
        /// must be set before that call.
        /// </summary>
        public string SrcText { get; set; } = string.Empty;
        /// <summary>
        /// Set by GetTransText1 to its final result.
        /// </summary>
        public string DstText { get; set; } = string.Empty;
        /// <summary>
        /// Returns the live static dictionary, not a copy, so callers that read or clear it affect
        /// every instance.
        /// </summary>
        public static Dictionary<string, string> Cache
        {
            get
            {
                return cacheDict;
            }
        }

        /// <summary>
        /// The translation service's address, which GetUrl posts to.
        /// </summary>
        public static string Domain { get; set; } = "https://translate.google.co.jp";

        /// <summary>
        /// Maps "DstLang:source text" to translated text; written only when GetTransText is called
        /// with useCache true.
        /// </summary>
        private static Dictionary<string, string> cacheDict;
        /// <summary>
        /// Code-to-English-name table behind GetLangArray, GetLangCode and GetLangName; built once
        /// by the static constructor.
        /// </summary>
        private static Dictionary<string, string> langDict;

        /// <summary>
        /// Runs once before the class is first used, so the cache starts empty and the lookups see
        /// the level-3 list.
        /// </summary>
        static Translate()
        {
            cacheDict = new Dictionary<string, string>();
            langDict = GetLangDict();
        }

        /// <summary>
        /// Returns the names only, as objects, in the table's enumeration order; GetLangCode maps a
        /// name back to its code.
        /// </summary>
        public static object[] GetLangArray()
        {
            return langDict.Values.ToArray();
        }

        /// <summary>
        /// Finds a code by a case-sensitive prefix of its name, compared under the invariant
        /// culture, and returns the first entry that matches in enumeration order. Example: "Span"
        /// matches "Spanish; Castilian" and gives "es"; "Klingon" matches nothing and gives "en".
        /// An empty name matches whichever entry enumerates first, and a null name makes StartsWith
        /// throw.
        /// </summary>
        public static string GetLangCode(string name)
        {
            foreach (var key in langDict.Keys)
            {
                if (langDict[key].StartsWith(name, StringComparison.InvariantCulture))
                {
                    return key;
                }
            }
            return "en";
        }

        /// <summary>
        /// Null, empty or unknown codes fall back to "English"; e.g. "xx" gives "English", while
        /// "ar" gives "Arabic".
        /// </summary>
        public static string GetLangName(string code)
        {
            if (string.IsNullOrEmpty(code) || !langDict.ContainsKey(code))
            {
                return "English";
            }
            return langDict[code];
        }

        /// <summary>
        /// Chooses the list behind the lookups: level 3, the fourteen codes whose entries need a
        /// flag of 3 or less.
        /// </summary>
        public static Dictionary<string, string> GetLangDict()
        {
            return GetLangDictEng(3);
        }

        /// <summary>
        /// Same codes as the full English list, with Japanese display names; if it backed the
        /// lookups, GetLangCode would have to be given Japanese name prefixes.
        /// </summary>
        public static Dictionary<string, string> GetLangDictJpn()
        {
            return new Dictionary<string, string>()
            {
                ["en"] = "英語",
                ["ja"] = "日本語",
                ["es"] = "スペイン語",
                ["zh"] = "中国語 (簡体)",
                ["ko"] = "韓国語",
                ["fr"] = "フランス語",
                ["de"] = "ドイツ語",
                ["pt"] = "ポルトガル語",
                ["ru"] = "ロシア語",
                ["ab"] = "アプハジア語",
                ["aa"] = "アファル語",
                ["af"] = "アフリカーンス語",
                ["sq"] = "アルバニア語",
                ["am"] = "アムハラ語",
                ["ar"] = "アラビア語",
                ["hy"] = "アルメニア語",
                ["as"] = "アッサム語",
                ["ay"] = "アイマラ語",
                ["az"] = "アゼルバイジェン語",
                ["ba"] = "バシキール語",
                ["eu"] = "バスク語",
                ["be"] = "白ロシア語 (ベラルーシ語)",
                ["bn"] = "ベンガル語",
                ["bh"] = "ビハール語",
                ["bi"] = "ビスラマ語",
                ["br"] = "ブルターニュ語",
                ["bg"] = "ブルガリア語",
                ["my"] = "ビルマ語",
                ["ca"] = "カタラン語",
                ["km"] = "カンボジア語",
                ["zh-TW"] = "中国語 (繁体)",
                ["co"] = "コルシカ語",
                ["hr"] = "クロアチア語",
                ["cs"] = "チェコ語",
                ["da"] = "デンマーク語",
                ["nl"] = "オランダ語",
                ["dz"] = "ブータン語",
                ["eo"] = "エスペラント語",
                ["et"] = "エストニア語",
                ["fo"] = "フェロー語",
                ["fj"] = "フィジー語",
                ["fi"] = "フィンランド語",
                ["gd"] = "ゲーリック語 (スコットランド語)",
                ["gl"] = "ガリシア語",
                ["ka"] = "ジョージア語",
                ["el"] = "ギリシャ語",
                ["gn"] = "グアラニー語",
                ["gu"] = "グジャラト語",
                ["ha"] = "ハウサ語",
                ["he"] = "ヘブライ語",
                ["hi"] = "ヒンディー語",
                ["hu"] = "ハンガリー語",
                ["is"] = "アイスランド語",
                ["id"] = "インドネシア語",
                ["ia"] = "インターリングア (国際語)",
                ["ie"] = "インターリング語",
                ["iu"] = "イヌクティトット語",
                ["ik"] = "イヌピア語",
                ["ga"] = "アイルランド語",
                ["it"] = "イタリア語",
                ["jv"] = "ジャワ語",
                ["kl"] = "グリーンランド語",
                ["kn"] = "カンナダ語",
                ["ks"] = "カシミール語",
                ["kk"] = "カザフ語",
                ["rw"] = "キヤーワンダ語 (ルアンダ語)",
                ["ky"] = "キルギス語",
                ["ku"] = "クルド語",
                ["lo"] = "ラオタ語",
                ["la"] = "ラテン語",
                ["lv"] = "ラトビア語 (レット語)",
                ["li"] = "リンブルク語",
                ["ln"] = "リンガラ語",
                ["lt"] = "リトアニア語",
                ["mk"] = "マカドニア語",
                ["mg"] = "マダガスカル語",
                ["ms"] = "マレー語",
                ["ml"] = "マラヤーラム語",
                ["mt"] = "マルタ語",
                ["gv"] = "ゲーリック語 (マン島語)",
                ["mi"] = "マオリ語",
                ["mr"] = "マラッタ語",
                ["mo"] = "モルダビア語",
                ["mn"] = "モンゴル語",
                ["na"] = "ナウル語",
                ["ne"] = "ネパール語",
                ["no"] = "ノルウェー語",
                ["oc"] = "オキタン語",
                ["or"] = "オーリア語",
                ["om"] = "オロモ語 (ガラ語)",
                ["pa"] = "パンジャビ語",
                ["fa"] = "ペルシャ語",
                ["pl"] = "ポーランド語",
                ["ps"] = "パシト語 (パシュトー語)",
                ["qu"] = "クエチュア語",
                ["rm"] = "レートロマンス語",
                ["ro"] = "ルーマニア語",
                ["rn"] = "キルンディ語 (ルンディ語)",
                ["sm"] = "サモア語",
                ["sg"] = "サングホ語",
                ["sa"] = "サンスクリット語",
                ["sr"] = "セルビア語",
                ["sh"] = "セルボクロアチア語",
                ["sn"] = "ショナ語",
                ["sd"] = "シンド語",
                ["si"] = "シンハラ語",
                ["sk"] = "スロヴァキア語",
                ["sl"] = "スロヴェニア語",
                ["so"] = "ソマリ語",
                ["st"] = "セト語",
                ["su"] = "スーダン語",
                ["sw"] = "スワヒリ語 (キスワヒリ語)",
                ["ss"] = "シスワティ語",
                ["sv"] = "スウェーデン語",
                ["tl"] = "タガログ語",
                ["tg"] = "タジク語",
                ["ta"] = "タミル語",
                ["tt"] = "タタール語",
                ["te"] = "テルグ語",
                ["th"] = "タイ語",
                ["bo"] = "チベット語",
                ["ti"] = "チグリニャ語",
                ["to"] = "トンガ語",
                ["ts"] = "ヅォンガ語",
                ["tn"] = "セツワナ語",
                ["tr"] = "トルコ語",
                ["tk"] = "トルクメン語",
                ["tw"] = "トウィ語",
                ["ug"] = "ウイグル語",
                ["uk"] = "ウクライナ語",
                ["ur"] = "ウルドゥー語",
                ["uz"] = "ウズベク語",
                ["vi"] = "ベトナム語",
                ["vo"] = "ヴォラピュック語",
                ["cy"] = "ウェールズ語",
                ["fy"] = "フリジア語",
                ["wo"] = "ウォロフ語",
                ["xh"] = "コーサ語",
                ["yi"] = "イディッシュ語",
                ["yo"] = "ヨルバ語",
                ["zu"] = "ズールー語",
            };
        }

        /// <summary>
        /// Full, unfiltered list; a call with no arguments binds to this overload rather than to
        /// the one with an optional parameter, because C# prefers the candidate that needs no
        /// default filled in.
        /// </summary>
        public static Dictionary<string, string> GetLangDictEng()
        {
            return new Dictionary<string, string>()
            {
                ["en"] = "English",
                ["ja"] = "Japanese",
                ["es"] = "Spanish; Castilian",
                ["zh"] = "Chinese",
                ["ko"] = "Korean",
                ["fr"] = "French",
                ["de"] = "German",
                ["pt"] = "Portuguese",
                ["ru"] = "Russian",
                ["ab"] = "Abkhazian",
                ["aa"] = "Afar",
                ["af"] = "Afrikaans",
                ["sq"] = "Albanian",
                ["am"] = "Amharic",
                ["ar"] = "Arabic",
                ["hy"] = "Armenian",
                ["as"] = "Assamese",
                ["ay"] = "Aymara",
                ["az"] = "Azerbaijani",
                ["ba"] = "Bashkir",
                ["eu"] = "Basque",
                ["be"] = "Belarusian",
                ["bn"] = "Bengali",
                ["bh"] = "Bihari languages",
                ["bi"] = "Bislama",
                ["br"] = "Breton",
                ["bg"] = "Bulgarian",
                ["my"] = "Burmese",
                ["ca"] = "Catalan; Valencian",
                ["km"] = "Central Khmer",
                ["zh"] = "Chinese",
                ["co"] = "Corsican",
                ["hr"] = "Croatian",
                ["cs"] = "Czech",
                ["da"] = "Danish",
                ["nl"] = "Dutch; Flemish",
                ["dz"] = "Dzongkha",
                ["eo"] = "Esperanto",
                ["et"] = "Estonian",
                ["fo"] = "Faroese",
                ["fj"] = "Fijian",
                ["fi"] = "Finnish",
                ["gd"] = "Gaelic; Scottish Gaelic",
                ["gl"] = "Galician",
                ["ka"] = "Georgian",
                ["el"] = "Greek, Modern (1453-)",
                ["gn"] = "Guarani",
                ["gu"] = "Gujarati",
                ["ha"] = "Hausa",
                ["he"] = "Hebrew",
                ["hi"] = "Hindi",
                ["hu"] = "Hungarian",
                ["is"] = "Icelandic",
                ["id"] = "Indonesian",
                ["ia"] = "Interlingua (International Auxiliary Language Association)",
                ["ie"] = "Interlingue; Occidental",
                ["iu"] = "Inuktitut",
                ["ik"] = "Inupiaq",
                ["ga"] = "Irish",
                ["it"] = "Italian",
                ["jv"] = "Javanese",
                ["kl"] = "Kalaallisut; Greenlandic",
                ["kn"] = "Kannada",
                ["ks"] = "Kashmiri",
                ["kk"] = "Kazakh",
                ["rw"] = "Kinyarwanda",
                ["ky"] = "Kirghiz; Kyrgyz",
                ["ku"] = "Kurdish",
                ["lo"] = "Lao",
                ["la"] = "Latin",
                ["lv"] = "Latvian",
                ["li"] = "Limburgan; Limburger; Limburgish",
                ["ln"] = "Lingala",
                ["lt"] = "Lithuanian",
                ["mk"] = "Macedonian",
                ["mg"] = "Malagasy",
                ["ms"] = "Malay",
                ["ml"] = "Malayalam",
                ["mt"] = "Maltese",
                ["gv"] = "Manx",
                ["mi"] = "Maori",
                ["mr"] = "Marathi",
                ["mo"] = "Moldovan",
                ["mn"] = "Mongolian",
                ["na"] = "Nauru",
                ["ne"] = "Nepali",
                ["no"] = "Norwegian",
                ["oc"] = "Occitan (post 1500)",
                ["or"] = "Oriya",
                ["om"] = "Oromo",
                ["pa"] = "Panjabi; Punjabi",
                ["fa"] = "Persian",
                ["pl"] = "Polish",
                ["ps"] = "Pushto; Pashto",
                ["qu"] = "Quechua",
                ["rm"] = "Rhaeto-Romance",
                ["ro"] = "Romanian; Moldavian; Moldovan",
                ["rn"] = "Rundi",
                ["sm"] = "Samoan",
                ["sg"] = "Sango",
                ["sa"] = "Sanskrit",
                ["sr"] = "Serbian",
                ["sh"] = "Serbo Croatian",
                ["sn"] = "Shona",
                ["sd"] = "Sindhi",
                ["si"] = "Sinhala; Sinhalese",
                ["sk"] = "Slovak",
                ["sl"] = "Slovenian",
                ["so"] = "Somali",
                ["st"] = "Sotho, Southern",
                ["su"] = "Sundanese",
                ["sw"] = "Swahili",
                ["ss"] = "Swati",
                ["sv"] = "Swedish",
                ["tl"] = "Tagalog",
                ["tg"] = "Tajik",
                ["ta"] = "Tamil",
                ["tt"] = "Tatar",
                ["te"] = "Telugu",
                ["th"] = "Thai",
                ["bo"] = "Tibetan",
                ["ti"] = "Tigrinya",
                ["to"] = "Tonga (Tonga Islands)",
                ["ts"] = "Tsonga",
                ["tn"] = "Tswana",
                ["tr"] = "Turkish",
                ["tk"] = "Turkmen",
                ["tw"] = "Twi",
                ["ug"] = "Uighur; Uyghur",
                ["uk"] = "Ukrainian",
                ["ur"] = "Urdu",
                ["uz"] = "Uzbek",
                ["vi"] = "Vietnamese",
                ["vo"] = "Volapük",
                ["cy"] = "Welsh",
                ["fy"] = "Western Frisian",
                ["wo"] = "Wolof",
                ["xh"] = "Xhosa",
                ["yi"] = "Yiddish",
                ["yo"] = "Yoruba",
                ["zu"] = "Zulu",
            };
        }

        /// <summary>
        /// Builds a filtered list: each entry is added only when flag reaches its threshold of 1,
        /// 2, 3 or 9. Levels add up, so flag 1 gives 3 entries, 2 gives 9, 3 gives 14, and 9 or
        /// more gives the full list; 0 or less gives an empty dictionary. Entries go in through the
        /// indexer, so a repeated code overwrites the earlier one rather than throwing.
        /// </summary>
        public static Dictionary<string, string> GetLangDictEng(int flag = 9)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            // Level 1: the first three entries.
            if (flag >= 1)
            {
                dict["en"] = "English";
            }
            if (flag >= 1)
            {
                dict["ja"] = "Japanese";
            }
            if (flag >= 1)
            {
                dict["es"] = "Spanish; Castilian";
            }
            // Level 2 adds six more codes.
            if (flag >= 2)
            {
                dict["zh"] = "Chinese";
            }
            if (flag >= 2)
            {
                dict["ko"] = "Korean";
            }
            if (flag >= 2)
            {
                dict["fr"] = "French";
            }
            if (flag >= 2)
            {
                dict["de"] = "German";
            }
            if (flag >= 2)
            {
                dict["pt"] = "Portuguese";
            }
            if (flag >= 2)
            {
                dict["ru"] = "Russian";
            }
            if (flag >= 9)
            {
                dict["ab"] = "Abkhazian";
            }
            if (flag >= 9)
            {
                dict["aa"] = "Afar";
            }
            if (flag >= 9)
            {
                dict["af"] = "Afrikaans";
            }
            if (flag >= 9)
            {
                dict["sq"] = "Albanian";
            }
            if (flag >= 9)
            {
                dict["am"] = "Amharic";
            }
            // Level-3 entries sit among the level-9 ones in alphabetical order of name, so look
            // for ">= 3" to see the whole level.
            if (flag >= 3)
            {
                dict["ar"] = "Arabic";
            }
            if (flag >= 9)
            {
                dict["hy"] = "Armenian";
            }
            if (flag >= 9)
            {
                dict["as"] = "Assamese";
            }
            if (flag >= 9)
            {
                dict["ay"] = "Aymara";
            }
            if (flag >= 9)
            {
                dict["az"] = "Azerbaijani";
            }
            if (flag >= 9)
            {
                dict["ba"] = "Bashkir";
            }
            if (flag >= 9)
            {
                dict["eu"] = "Basque";
            }
            if (flag >= 9)
            {
                dict["be"] = "Belarusian";
            }
            if (flag >= 3)
            {
                dict["bn"] = "Bengali";
            }
            if (flag >= 9)
            {
                dict["bh"] = "Bihari languages";
            }
            if (flag >= 9)
            {
                dict["bi"] = "Bislama";
            }
            if (flag >= 9)
            {
                dict["br"] = "Breton";
            }
            if (flag >= 9)
            {
                dict["bg"] = "Bulgarian";
            }
            if (flag >= 9)
            {
                dict["my"] = "Burmese";
            }
            if (flag >= 9)
            {
                dict["ca"] = "Catalan; Valencian";
            }
            if (flag >= 9)
            {
                dict["km"] = "Central Khmer";
            }
            // Same key as the level-2 entry; at level 9 the indexer overwrites it with the same
            // value.
            if (flag >= 9)
            {
                dict["zh"] = "Chinese";
            }
            if (flag >= 9)
            {
                dict["co"] = "Corsican";
            }
            if (flag >= 9)
            {
                dict["hr"] = "Croatian";
            }
            if (flag >= 9)
            {
                dict["cs"] = "Czech";
            }
            if (flag >= 9)
            {
                dict["da"] = "Danish";
            }
            if (flag >= 9)
            {
                dict["nl"] = "Dutch; Flemish";
            }
            if (flag >= 9)
            {
                dict["dz"] = "Dzongkha";
            }
            if (flag >= 9)
            {
                dict["eo"] = "Esperanto";
            }
            if (flag >= 9)
            {
                dict["et"] = "Estonian";
            }
            if (flag >= 9)
            {
                dict["fo"] = "Faroese";
            }
            if (flag >= 9)
            {
                dict["fj"] = "Fijian";
            }
            if (flag >= 9)
            {
                dict["fi"] = "Finnish";
            }
            if (flag >= 9)
            {
                dict["gd"] = "Gaelic; Scottish Gaelic";
            }
            if (flag >= 9)
            {
                dict["gl"] = "Galician";
            }
            if (flag >= 9)
            {
                dict["ka"] = "Georgian";
            }
            if (flag >= 9)
            {
                dict["el"] = "Greek, Modern (1453-)";
            }
            if (flag >= 9)
            {
                dict["gn"] = "Guarani";
            }
            if (flag >= 9)
            {
                dict["gu"] = "Gujarati";
            }
            if (flag >= 9)
            {
                dict["ha"] = "Hausa";
            }
            if (flag >= 9)
            {
                dict["he"] = "Hebrew";
            }
            if (flag >= 3)
            {
                dict["hi"] = "Hindi";
            }
            if (flag >= 9)
            {
                dict["hu"] = "Hungarian";
            }
            if (flag >= 9)
            {
                dict["is"] = "Icelandic";
            }
            if (flag >= 3)
            {
                dict["id"] = "Indonesian";
            }
            if (flag >= 9)
            {
                dict["ia"] = "Interlingua (International Auxiliary Language Association)";
            }
            if (flag >= 9)
            {
                dict["ie"] = "Interlingue; Occidental";
            }
            if (flag >= 9)
            {
                dict["iu"] = "Inuktitut";
            }
            if (flag >= 9)
            {
                dict["ik"] = "Inupiaq";
            }
            if (flag >= 9)
            {
                dict["ga"] = "Irish";
            }
            if (flag >= 9)
            {
                dict["it"] = "Italian";
            }
            if (flag >= 9)
            {
                dict["jv"] = "Javanese";
            }
            if (flag >= 9)
            {
                dict["kl"] = "Kalaallisut; Greenlandic";
            }
            if (flag >= 9)
            {
                dict["kn"] = "Kannada";
            }
            if (flag >= 9)
            {
                dict["ks"] = "Kashmiri";
            }
            if (flag >= 9)
            {
                dict["kk"] = "Kazakh";
            }
            if (flag >= 9)
            {
                dict["rw"] = "Kinyarwanda";
            }
            if (flag >= 9)
            {
                dict["ky"] = "Kirghiz; Kyrgyz";
            }
            if (flag >= 9)
            {
                dict["ku"] = "Kurdish";
            }
            if (flag >= 9)
            {
                dict["lo"] = "Lao";
            }
            if (flag >= 9)
            {
                dict["la"] = "Latin";
            }
            if (flag >= 9)
            {
                dict["lv"] = "Latvian";
            }
            if (flag >= 9)
            {
                dict["li"] = "Limburgan; Limburger; Limburgish";
            }
            if (flag >= 9)
            {
                dict["ln"] = "Lingala";
            }
            if (flag >= 9)
            {
                dict["lt"] = "Lithuanian";
            }
            if (flag >= 9)
            {
                dict["mk"] = "Macedonian";
            }
            if (flag >= 9)
            {
                dict["mg"] = "Malagasy";
            }
            if (flag >= 9)
            {
                dict["ms"] = "Malay";
            }
            if (flag >= 9)
            {
                dict["ml"] = "Malayalam";
            }
            if (flag >= 9)
            {
                dict["mt"] = "Maltese";
            }
            if (flag >= 9)
            {
                dict["gv"] = "Manx";
            }
            if (flag >= 9)
            {
                dict["mi"] = "Maori";
            }
            if (flag >= 9)
            {
                dict["mr"] = "Marathi";
            }
            if (flag >= 9)
            {
                dict["mo"] = "Moldovan";
            }
            if (flag >= 9)
            {
                dict["mn"] = "Mongolian";
            }
            if (flag >= 9)
            {
                dict["na"] = "Nauru";
            }
            if (flag >= 9)
            {
                dict["ne"] = "Nepali";
            }
            if (flag >= 9)
            {
                dict["no"] = "Norwegian";
            }
            if (flag >= 9)
            {
                dict["oc"] = "Occitan (post 1500)";
            }
            if (flag >= 9)
            {
                dict["or"] = "Oriya";
            }
            if (flag >= 9)
            {
                dict["om"] = "Oromo";
            }
            if (flag >= 9)
            {
                dict["pa"] = "Panjabi; Punjabi";
            }
            if (flag >= 9)
            {
                dict["fa"] = "Persian";
            }
            if (flag >= 9)
            {
                dict["pl"] = "Polish";
            }
            if (flag >= 9)
            {
                dict["ps"] = "Pushto; Pashto";
            }
            if (flag >= 9)
            {
                dict["qu"] = "Quechua";
            }
            if (flag >= 9)
            {
                dict["rm"] = "Rhaeto-Romance";
            }
            if (flag >= 9)
            {
                dict["ro"] = "Romanian; Moldavian; Moldovan";
            }
            if (flag >= 9)
            {
                dict["rn"] = "Rundi";
            }
            if (flag >= 9)
            {
                dict["sm"] = "Samoan";
            }
            if (flag >= 9)
            {
                dict["sg"] = "Sango";
            }
            if (flag >= 9)
            {
                dict["sa"] = "Sanskrit";
            }
            if (flag >= 9)
            {
                dict["sr"] = "Serbian";
            }
            if (flag >= 9)
            {
                dict["sh"] = "Serbo Croatian";
            }
            if (flag >= 9)
            {
                dict["sn"] = "Shona";
            }
            if (flag >= 9)
            {
                dict["sd"] = "Sindhi";
            }
            if (flag >= 9)
            {
                dict["si"] = "Sinhala; Sinhalese";
            }
            if (flag >= 9)
            {
                dict["sk"] = "Slovak";
            }
            if (flag >= 9)
            {
                dict["sl"] = "Slovenian";
            }
            if (flag >= 9)
            {
                dict["so"] = "Somali";
            }
            if (flag >= 9)
            {
                dict["st"] = "Sotho, Southern";
            }
            if (flag >= 9)
            {
                dict["su"] = "Sundanese";
            }
            if (flag >= 9)
            {
                dict["sw"] = "Swahili";
            }
            if (flag >= 9)
            {
                dict["ss"] = "Swati";
            }
            if (flag >= 9)
            {
                dict["sv"] = "Swedish";
            }
            if (flag >= 9)
            {
                dict["tl"] = "Tagalog";
            }
            if (flag >= 9)
            {
                dict["tg"] = "Tajik";
            }
            if (flag >= 9)
            {
                dict["ta"] = "Tamil";
            }
            if (flag >= 9)
            {
                dict["tt"] = "Tatar";
            }
            if (flag >= 9)
            {
                dict["te"] = "Telugu";
            }
            if (flag >= 9)
            {
                dict["th"] = "Thai";
            }
            if (flag >= 9)
            {
                dict["bo"] = "Tibetan";
            }
            if (flag >= 9)
            {
                dict["ti"] = "Tigrinya";
            }
            if (flag >= 9)
            {
                dict["to"] = "Tonga (Tonga Islands)";
            }
            if (flag >= 9)
            {
                dict["ts"] = "Tsonga";
            }
            if (flag >= 9)
            {
                dict["tn"] = "Tswana";
            }
            if (flag >= 9)
            {
                dict["tr"] = "Turkish";
            }
            if (flag >= 9)
            {
                dict["tk"] = "Turkmen";
            }
            if (flag >= 9)
            {
                dict["tw"] = "Twi";
            }
            if (flag >= 9)
            {
                dict["ug"] = "Uighur; Uyghur";
            }
            if (flag >= 9)
            {
                dict["uk"] = "Ukrainian";
            }
            if (flag >= 3)
            {
                dict["ur"] = "Urdu";
            }
            if (flag >= 9)
            {
                dict["uz"] = "Uzbek";
            }
            if (flag >= 9)
            {
                dict["vi"] = "Vietnamese";
            }
            if (flag >= 9)
            {
                dict["vo"] = "Volapük";
            }
            if (flag >= 9)
            {
                dict["cy"] = "Welsh";
            }
            if (flag >= 9)
            {
                dict["fy"] = "Western Frisian";
            }
            if (flag >= 9)
            {
                dict["wo"] = "Wolof";
            }
            if (flag >= 9)
            {
                dict["xh"] = "Xhosa";
            }
            if (flag >= 9)
            {
                dict["yi"] = "Yiddish";
            }
            if (flag >= 9)
            {
                dict["yo"] = "Yoruba";
            }
            if (flag >= 9)
            {
                dict["zu"] = "Zulu";
            }
            return dict;
        }

        /// <summary>
        /// Entry point for a single text that never lets an exception out: on any failure in the
        /// request, parsing or unescaping it returns src itself. With useCache false the cache is
        /// neither read nor written.
        /// </summary>
        public string GetTransText(string src, bool useCache = false)
        {
            try
            {
                // The cache keeps each text's translation per target language.
                string key = $"{DstLang}:{src}";
                // A hit is used only when useCache is set; otherwise the text is fetched again
                // even if cached. Example: DstLang "en" and src "abc" give the key "en:abc".
                if (cacheDict.ContainsKey(key))
                {
                    if (useCache)
                    {
                        return cacheDict[key];
                    }
                }
                string dst = GetTransText1(src);
                // Empty results are not cached, so a reply that parsed to nothing is fetched again
                // next time instead of being served from the cache.
                if (!string.IsNullOrEmpty(dst))
                {
                    if (useCache)
                    {
                        cacheDict[key] = dst;
                    }
                }
                return dst;
            }
            catch (Exception)
            {
                // Example causes are a WebException from the post or an ArgumentException from
                // Regex.Unescape; the cache is left as it was.
                return src;
            }
        }

        /// <summary>
        /// Translates one text as a whole, in a fixed order: trim, escape, record SrcText, fetch
        /// and join the pieces, unescape, then SpeclProcs, which reads SrcText. Unlike GetTransText
        /// it lets exceptions out, and a null text throws on Trim.
        /// </summary>
        public string GetTransText1(string text)
        {
            text = text.Trim('\r', '\n');
            string src = Escape(text);
            // SrcText holds the text before escaping, since SpeclProcs splices the translation
            // into it.
            SrcText = text;
            string dst = GetTransTextA(src, DstLang);
            dst = Unescape(dst);
            dst = SpeclProcs(dst);
            DstText = dst;
            return dst;
        }

        /// <summary>
        /// Translates only the blocks that start with ● and run up to, but not including, the next
        /// ● or ■; everything else keeps its source wording. A block needs a marker after it to
        /// match at all. Example: "●a\n●b\n■" yields the blocks "●a\n" and "●b\n".
        /// </summary>
        public string GetTransText2(string text)
        {
            // (?:.|\n) is used because '.' does not match a newline without
            // RegexOptions.Singleline; the lazy +? stops each block at the next marker instead of
            // running to the last one.
            var matches = Regex.Matches(text, @"●(?:.|\n)+?(?=[●■])");
            foreach (Match match in matches)
            {
                string src = Escape(match.Value);
                string dst = GetTransTextB(src, DstLang);
                dst = Unescape(dst);
                // The block is trimmed of line breaks before the search, so the newline after it
                // stays in place; every occurrence of the same block is replaced.
                text = text.Replace(match.Value.Trim('\r', '\n'), dst);
            }
            return text;
        }

        /// <summary>
        /// Posts the text and joins the first captured string of every matched reply entry, in
        /// reply order, with no separator; a reply that is not recognised gives an empty string.
        /// </summary>
        public string GetTransTextA(string src, string lang)
        {
            string res = GetTransResult(src, lang);
            List<string> dst = GetTransList(res);
            return string.Join(string.Empty, dst);
        }

        /// <summary>
        /// Posts the text and then maps pieces of the reply back into the escaped request text,
        /// instead of joining them, so parts of src not found in the reply keep their source
        /// wording.
        /// </summary>
        public string GetTransTextB(string src, string lang)
        {
            string res = GetTransResult(src, lang);
            Dictionary<string, string> dict = GetTransDict(res);
            return GetTransText(src, dict);
        }

        /// <summary>
        /// Posts one form-encoded request and returns the raw reply body decoded as UTF-8;
        /// WebClient errors such as WebException are not caught here.
        /// </summary>
        public string GetTransResult(string src, string lang)
        {
            string url = GetUrl();
            var enc = Encoding.UTF8;
            // A new WebClient per call, disposed by using, so no headers or other state carry over
            // between requests.
            using (WebClient client = new WebClient())
            {
                client.Headers.Add(HttpRequestHeader.Accept, "*/*");
                client.Headers.Add(HttpRequestHeader.UserAgent, "Mozilla/5.0 (Windows NT 10.0; Win64; x64; rv:144.0) Gecko/20100101 Firefox/144.0");
                client.Headers.Add(HttpRequestHeader.Referer, "https://translate.google.co.jp/");
                client.Headers.Add(HttpRequestHeader.Te, "trailers");
                client.Headers.Add(HttpRequestHeader.ContentType, "application/x-www-form-urlencoded;charset=utf-8");
                // The JSON is URL-encoded as UTF-8 and sent as the single form field f.req, in
                // line with the form content type set above.
                string json = GetJsonQuery(src, lang);
                string para = "f.req=" + HttpUtility.UrlEncode(json, enc);
                byte[] byteArray = enc.GetBytes(para);
                // UploadData sends a POST when no method is given.
                byte[] responseArray = client.UploadData(url, byteArray);
                return enc.GetString(responseArray);
            }
        }

        /// <summary>
        /// Builds num characters, each from Random.Next(min, max), whose upper bound is exclusive,
        /// so the codes run from min up to max - 1.
        /// </summary>
        internal static string GetRandomString(int num, int min, int max)
        {
            var rand = new Random();
            string result = string.Empty;
            for (int i = 0; i < num; i++)
            {
                result += ((char)rand.Next(min, max)).ToString();
            }
            return result;
        }

        /// <summary>
        /// Builds the post address from Domain plus query values, most of which are random and made
        /// fresh on each call: a 19-digit f.sid, six characters for rpcids, a build label and an
        /// 8-digit _reqid. Only hl, rt and the fixed path and names stay the same.
        /// </summary>
        public string GetUrl()
        {
            // Same as GetRandomString: max is exclusive, so each character code lies between min
            // and max - 1.
            string getString(int num, int min, int max)
            {
                var rand = new Random();
                string result = string.Empty;
                for (int i = 0; i < num; i++)
                {
                    result += ((char)rand.Next(min, max)).ToString();
                }
                return result;
            }
            string getTxt(int num)
            {
                // Character codes 65 through 121.
                return getString(num, 65, 122);
            }
            string getNum(int num)
            {
                // Character codes 48 through 56.
                return getString(num, 48, 57);
            }
            string getDate()
            {
                // Gives today's date as yyyyMMdd, then a dot, two digits, an underscore, one
                // character and one digit.
                return string.Format("{0:yyyyMMdd}.{1}_{2}{3}", DateTime.Today, getNum(2), getTxt(1), getNum(1));
            }
            string sid = getNum(19);
            string rt = "c";
            // hl is fixed to "ja" whatever SrcLang or DstLang hold.
            string hl = "ja";
            string code = getTxt(6);
            string domain = Domain;
            string bld = getDate();
            string reqid = getNum(8);
            // The path and the parameter names are fixed strings; only the values built above
            // vary.
            return $"{domain}/_/TranslateWebserverUi/data/batchexecute" +
                $"?rpcids={code}&source-path=%2Fdetails&f.sid={sid}" +
                $"&bl=boq_translate-webserver_{bld}&hl={hl}&soc-app=1&soc-platform=1&soc-device=1" +
                $"&_reqid={reqid}&rt={rt}";
        }

        /// <summary>
        /// Prepares text for the request, where it sits in a JSON string that is itself inside
        /// another JSON string. Each backslash becomes four, escaped once for each level, and each
        /// double quote becomes three backslashes plus the quote. Backslashes must be doubled
        /// before quotes are escaped, or the backslashes added for the quotes would be doubled
        /// again. Line breaks are normalised to \n here and escaped later by GetJsonQuery.
        /// </summary>
        public string Escape(string text)
        {
            text = text.Trim('\r', '\n');
            text = text.Replace("\r\n", "\n");
            text = text.Replace("\\", "\\\\\\\\");
            // Tabs travel as the @TAB@ marker and Unescape turns them back, so an @TAB@ already in
            // the text also comes back as a tab.
            text = text.Replace("\t", "@TAB@");
            text = text.Replace("\"", "\\\\\\\"");
            return text;
        }

        public string Unescape(string text)
        {
            // A newline arrives as two backslashes and n and comes back as CRLF, so the output
            // uses CRLF line ends even though the request used \n.
            text = text.Replace("\\\\n", "\r\n");
            text = text.Replace("\\\\\\\"", "\"");
            text = text.Replace("\\\\\\\\", "\\\\");
            text = text.Replace("@TAB@", "\t");
            text = text.Replace("\\\\u", "\\u");
            text = Regex.Unescape(text);
            return text;
        }

        /// <summary>
        /// Keeps the source's first and last lines and puts only the translation's middle lines
        /// between them. Example: the translation "A\r\nB\r\nC" gives the middle "B", and with
        /// SrcText "X\nY\nZ" the result is "X\nB\nZ".
        /// </summary>
        public string SpeclProcs(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            // Without Multiline, ^ and $ anchor to the whole string, and since '.' cannot cross a
            // line break, the lazy middle group ends at the last line break before the final line.
            Match match = Regex.Match(text, "^.+?\r?\n((?:.|\n)+?)\r?\n.+?$");
            // A text of one or two lines has no middle to set between the source's first and
            // last lines, so its translation is kept whole.
            if (!match.Success)
            {
                return text;
            }
            string s = match.Groups[1].Value;
            // Each $ in the translated middle is doubled so that Regex.Replace takes it literally
            // rather than as a group reference; ${1} and ${2} put back the source's first line
            // with its break and its last line with its break.
            return Regex.Replace(SrcText, "^(.+?\r?\n)(?:.|\n)+?(\r?\n.+?)[\r\n]*$", "${1}" + s.Replace("$", "$$") + "${2}");
        }
        /// <summary>
        /// Builds the request body: an outer JSON array whose second element is a JSON string that
        /// holds the inner array of text, source "auto", target code and fixed trailing values.
        /// Quotes and backslashes are not escaped here, so the text must already have passed
        /// through Escape. Example: text "a\nb" with lang "en" gives an inner string that starts
        /// [[\"a\\nb\",\"auto\",\"en\".
        /// </summary>
        public string GetJsonQuery(string text, string lang)
        {
            // Two backslashes and n: an escaped newline in the inner JSON, whose backslash is
            // escaped once more for the outer string.
            text = text.Replace("\n", "\\\\n");
            return "[[[\"MkEWBc\","
            + "\"[[\\\"" + text + "\\\",\\\"auto\\\",\\\"" + lang + "\\\",1,null,2],[]]\","
            + " null, \"generic\"]]]";
        }

        /// <summary>
        /// Pulls the translated pieces out of the raw reply. The first regex drops everything up to
        /// the first run of five nulls; if the reply has no such run, the capture is empty and so
        /// is the list. Each entry of the form [\"X\",…\"Y\",1] then gives X, in reply order.
        /// </summary>
        public List<string> GetTransList(string text)
        {
            List<string> list = new List<string>();
            text = Regex.Match(text, "^(?:.|\n)+?null,null,null,null,null,((?:.|\n)+?)$").Groups[1].Value;
            // Matches a literal [\"…\",…\"…\",1]: the reply's strings are themselves escaped
            // inside a JSON string, so each quote shows up as \" in the raw text.
            var matches = Regex.Matches(text, @"\[\\""(.+?)\\"",.+?\\""(.+?)\\"",1\]");
            foreach (Match match in matches)
            {
                string t = match.Groups[2].Value;
                string s = match.Groups[1].Value;
                if (string.IsNullOrEmpty(t) || string.IsNullOrEmpty(s))
                {
                    continue;
                }
                // Only the first captured string is kept; the second only has to be present for
                // the entry to match.
                list.Add(s);
            }
            return list;
        }

        /// <summary>
        /// Same parsing as GetTransList, but builds a map from each entry's second string to its
        /// first, after stripping leading and trailing backslash and n characters from both.
        /// Example: an entry with the strings \\nB and \\nA is stored as "A" mapped to "B".
        /// </summary>
        public Dictionary<string, string> GetTransDict(string text)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            text = Regex.Match(text, "^(?:.|\n)+?null,null,null,null,null,((?:.|\n)+?)$").Groups[1].Value;
            var matches = Regex.Matches(text, @"\[\\""(.+?)\\"",.+?\\""(.+?)\\"",1\]");
            foreach (Match match in matches)
            {
                string t = Regex.Match(match.Groups[2].Value, "^[\\\\n]*((?:.|\n)+?)[\\\\n]*$").Groups[1].Value;
                string s = Regex.Match(match.Groups[1].Value, "^[\\\\n]*((?:.|\n)+?)[\\\\n]*$").Groups[1].Value;
                if (string.IsNullOrEmpty(t) || string.IsNullOrEmpty(s))
                {
                    continue;
                }
                // If a key repeats, the later entry's value replaces the earlier one.
                dict[t] = s;
            }
            return dict;
        }

        /// <summary>
        /// Applies each pair as a plain replacement of every occurrence, in dictionary order and
        /// each on the output of the one before, so a later key can match text that an earlier pair
        /// has already replaced.
        /// </summary>
        public string GetTransText(string text, Dictionary<string, string> dict)
        {
            foreach (string k in dict.Keys)
            {
                // Each double backslash in a key is halved before the key is searched for; values
                // go in unchanged.
                string s = k.Replace("\\\\", "\\");
                string t = dict[k];
                text = text.Replace(s, t);
            }
            return text;
        }
    }
}
