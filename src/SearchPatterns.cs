/*
 * Source-generated regular expressions, each reached through a static partial method, describe the
 * shapes a search text can take: letter-and-wildcard name runs, numbers of up to nine digits or
 * wildcards, free-form codes followed by names, a status or a number, fixed code lists, plate-like
 * strings and dotted dates. Patterns between \A and \Z must cover the whole input, while the rest
 * may match inside it. Named groups carry the captured parts.
 */
using System.Text.RegularExpressions;

namespace Alnolin.Agenta.DB
{
    public static partial class SearchPatterns
    {
        /// <summary>
        /// Accepts an optional leading space or hyphen, then two or more letters, umlauts, ß, dots,
        /// accents, hyphens, whitespace or the wildcards %, * and ?. For example, "Meier-Schulz"
        /// matches, but "M" and "Meier2" do not.
        /// </summary>
        [GeneratedRegex(@"(?i)(?<KundeName>\A[\s\-]?[A-ZÄÖÜß.´`\-\%\*\?\s]{2,}\Z)", RegexOptions.IgnoreCase)]
        public static partial Regex KundenNachname();

        /// <summary>
        /// Accepts one to nine digits or %, *, ? and _, and only as the whole input: "12%" matches,
        /// but a ten-digit number does not. Five other number patterns below share this body, so
        /// the pattern alone cannot tell those numbers apart.
        /// </summary>
        [GeneratedRegex(@"(?<KNR>\A[\d\%\*\?_]{1,9}\Z)", RegexOptions.Compiled)]
        public static partial Regex Kundennummer();

        [GeneratedRegex(@"(?<ANR>\A[\d\%\*\?_]{1,9}\Z)", RegexOptions.Compiled)]
        public static partial Regex VertragsnummerANR();
        
        /// <summary>
        /// Because \w together with \W covers every character, any text of four or more characters
        /// matches, even "12345", which the number patterns accept too.
        /// </summary>
        [GeneratedRegex(@"(?<VSNR>\A[\.\w\s\W]{4,}\Z)", RegexOptions.Compiled)]
        public static partial Regex Policenummer();
        
        /// <summary>
        /// This pattern is unanchored, so words sharing a prefix must list the longer one first.
        /// Because "vertragsende" precedes "vertrag", "AB123 vertragsende" captures Status
        /// "vertragsende"; with "vertrag" first, the match would end after those seven letters.
        /// </summary>
        [GeneratedRegex(@"(?i)(?<VSNR>([\d]{4,7})|([\.\w\s\-\/\,\?\\\%_]{3,31}))\s(?<Status>((abgegangen)|(angebot)|(annahme)|(antrag)|(beitragsfrei)|(berechnung)|(fremdvertrag)|(invitatio)|(nzg)|(policiert)|(ruhend)|(spezialistenVorschlag)|(storniert)|(verkauft)|(vertragsende)|(vertrag)|(vorschlag)))", RegexOptions.Compiled)]
        public static partial Regex VSNRMitStatus();

        [GeneratedRegex(@"(?<NR>\A[\d\%\*\?_]{1,9}\Z)", RegexOptions.Compiled)]
        public static partial Regex Gesellschaftsnummer();

        [GeneratedRegex(@"(?i)(?<GSName>\A[\s\-]?[A-ZÄÖÜß.´`\-\%\*\?\s]{2,}\Z)", RegexOptions.Compiled)]
        public static partial Regex Gesellschaftsname();
        
        [GeneratedRegex(@"(?i)(?<Kuerzel>\A[\s\-]?[A-ZÄÖÜß.´`\-\%\*\?\s]{2,}\Z)", RegexOptions.Compiled)]
        public static partial Regex GesellschaftsKuerzel();
        
        [GeneratedRegex(@"(?<ProdNr>\A[\d\%\*\?_]{1,9}\Z)", RegexOptions.Compiled)]
        public static partial Regex Produktnummer();
        
        /// <summary>
        /// GFV is listed before GF so that "GFV ABC" keeps Sparte GFV. If GF were tried first, the
        /// V would fall to the Kuerzel run, giving Kuerzel "V ABC".
        /// </summary>
        [GeneratedRegex(@"(?i)(?<Sparte>\A((041)|(051)|(052)|(053)|(054)|(055)|(059)|(060)|(063)|(065)|(069)|(081)|(082)|(083)|(084)|(089)|(090)|(099)|(100)|(109)|(120)|(123)|(124)|(150)|(160)|(161)|(162)|(169)|(172)|(174)|(175)|(179)|(180)|(181)|(182)|(183)|(184)|(185)|(189)|(192)|(193)|(194)|(197)|(199)|(200)|(201)|(202)|(209)|(230)|(231)|(232)|(233)|(240)|(241)|(242)|(243)|(244)|(249)|(250)|(251)|(252)|(290)|(291)|(293)|(294)|(296)|(510)|(630)|(650)|(684)|(AF)|(AKT)|(ASB)|(BAR)|(BET)|(BH)|(BLV)|(BSD)|(BSV)|(BV)|(CVM)|(DEP)|(DF)|(DL)|(DVM)|(EIG)|(ETF)|(EUV)|(FEU)|(FG)|(FIZ)|(FIZ2)|(FLV)|(FRS)|(FRV)|(FWP)|(GFV)|(GF)|(GKV)|(GL)|(GMF)|(GUV)|(GV)|(HR)|(HW)|(IF)|(IMO)|(IPR)|(KAS)|(KAV)|(KFZ)|(KLV)|(KPZ)|(KRF)|(KTO)|(KVA)|(KVB)|(KVP)|(KVV)|(KVZ)|(MA)|(MF)|(MI)|(MO)|(MV)|(PE)|(PF)|(PH)|(PRH)|(PRS)|(PUV)|(RF)|(RG)|(RLV)|(RO)|(RV)|(SBT)|(SF)|(SG)|(SO)|(SPA)|(SV)|(TG)|(TRA)|(TS)|(TV)|(UR)|(VGV)|(VH)|(VM)|(WPS)|(WS)))\s*(?<Kuerzel>[\s\-]?[A-ZÄÖÜß.´`\-\%\*\?\s]{2,})", RegexOptions.Compiled)]
        public static partial Regex SparteMitKuerzel();
        
        /// <summary>
        /// FIZ2 precedes FIZ so that "FIZ2 5" gives Sparte FIZ2 and GesNr 5, rather than FIZ and 2.
        /// Whitespace here is optional, so "0415" splits into Sparte 041 and GesNr 5.
        /// </summary>
        [GeneratedRegex(@"(?i)(?<Sparte>\A((041)|(051)|(052)|(053)|(054)|(055)|(059)|(060)|(063)|(065)|(069)|(081)|(082)|(083)|(084)|(089)|(090)|(099)|(100)|(109)|(120)|(123)|(124)|(150)|(160)|(161)|(162)|(169)|(172)|(174)|(175)|(179)|(180)|(181)|(182)|(183)|(184)|(185)|(189)|(192)|(193)|(194)|(197)|(199)|(200)|(201)|(202)|(209)|(230)|(231)|(232)|(233)|(240)|(241)|(242)|(243)|(244)|(249)|(250)|(251)|(252)|(290)|(291)|(293)|(294)|(296)|(510)|(630)|(650)|(684)|(AF)|(AKT)|(ASB)|(BAR)|(BET)|(BH)|(BLV)|(BSD)|(BSV)|(BV)|(CVM)|(DEP)|(DF)|(DL)|(DVM)|(EIG)|(ETF)|(EUV)|(FEU)|(FG)|(FIZ2)|(FIZ)|(FLV)|(FRS)|(FRV)|(FWP)|(GF)|(GFV)|(GKV)|(GL)|(GMF)|(GUV)|(GV)|(HR)|(HW)|(IF)|(IMO)|(IPR)|(KAS)|(KAV)|(KFZ)|(KLV)|(KPZ)|(KRF)|(KTO)|(KVA)|(KVB)|(KVP)|(KVV)|(KVZ)|(MA)|(MF)|(MI)|(MO)|(MV)|(PE)|(PF)|(PH)|(PRH)|(PRS)|(PUV)|(RF)|(RG)|(RLV)|(RO)|(RV)|(SBT)|(SF)|(SG)|(SO)|(SPA)|(SV)|(TG)|(TRA)|(TS)|(TV)|(UR)|(VGV)|(VH)|(VM)|(WPS)|(WS)))\s*(?<GesNr>[\d\%\*\?_]{1,9})", RegexOptions.Compiled)]
        public static partial Regex SparteMitGesellschaftsnummer();

        [GeneratedRegex(@"(?i)(?<MAName>\A[\s\-]?[A-ZÄÖÜß.´`\-\%\*\?\s]{2,}\Z)", RegexOptions.Compiled)]
        public static partial Regex MitarbeiterName();

        /// <summary>
        /// Both runs admit whitespace and the first run is greedy, so the split falls at the last
        /// whitespace: "Hans Peter Muster" gives MAVorname "Hans Peter" and MAName "Muster".
        /// </summary>
        [GeneratedRegex(@"(?i)(?<MAVorname>[\s\-]?[A-ZÄÖÜß.´`\-\%\*\?\s]{2,})\s{1,}(?<MAName>[\s\-]?[A-ZÄÖÜß.´`\-\%\*\?\s]{2,})", RegexOptions.Compiled)]
        public static partial Regex MitarbeiterVornameUndName();
        
        /// <summary>
        /// The match is case-insensitive and unanchored; the status word must follow the name after
        /// at least one whitespace.
        /// </summary>
        [GeneratedRegex(@"(?i)(?<MAName>[\s\-]?[A-ZÄÖÜß.´`\-\%\*\?\s]{2,})\s{1,}(?<MAStatus>(aktiv|ausgeschieden|neu|passiv))", RegexOptions.Compiled)]
        public static partial Regex MitarbeiterNameUndStatus();
        
        [GeneratedRegex(@"(?i)(?<MAVorname>[\s\-]?[A-ZÄÖÜß.´`\-\%\*\?\s]{2,})\s{1,}(?<MAName>[\s\-]?[A-ZÄÖÜß.´`\-\%\*\?\s]{2,})\s(?<MAStatus>(Aktiv|ausgeschieden|neu|passiv))", RegexOptions.Compiled)]
        public static partial Regex MitarbeiterVornameNameUndStatus();

        [GeneratedRegex(@"(?<MANummer>\A[\d\%\*\?_]{1,9}\Z)", RegexOptions.Compiled)]
        public static partial Regex MitarbeiterNummer();

        /// <summary>
        /// Because VSNR takes any characters, it extends to the last whitespace whose remainder is
        /// a pure name run: "AB-12 34 Meier" gives VSNR "AB-12 34" and VNName "Meier".
        /// </summary>
        [GeneratedRegex(@"(?i)(?<VSNR>\A[\.\w\s\W]{4,})\s(?<VNName>[\s\-]?[A-ZÄÖÜß.´`\-\%\*\?\s]{2,}\Z)", RegexOptions.Compiled)]
        public static partial Regex VSNRUndVertragsnehmerName();
        
        [GeneratedRegex(@"(?i)(?<VSNR>\A[\.\w\s\W]{4,})\s(?<VNName>[\s\-]?[A-ZÄÖÜß.´`\-\%\*\?\s]{2,})\s(?<VNVorname>[\s\-]?[A-ZÄÖÜß.´`\-\%\*\?\s]{2,}\Z)", RegexOptions.Compiled)]
        public static partial Regex VSNRVornameUndNachnameDesVertragsnehmers();

        /// <summary>
        /// Unlike the name runs before it, Kuerzel excludes whitespace, so it must be a single
        /// final word.
        /// </summary>
        [GeneratedRegex(@"(?i)(?<VSNR>\A[\.\w\s\W]{4,})\s(?<VNName>[\s\-]?[A-ZÄÖÜß.´`\-\%\*\?\s]{2,})\s(?<VNVorname>[\s\-]?[A-ZÄÖÜß.´`\-\%\*\?\s]{2,})\s(?<Kuerzel>[\s\-]?[A-ZÄÖÜß.´`\-\%\*\?]{2,}\Z)", RegexOptions.Compiled)]
        public static partial Regex VSNRVornameNachnameUndGesellschaftsKuerzel();

        [GeneratedRegex(@"(?i)(?<VSNR>\A[\.\w\s\W]{4,})\s(?<VNName>[\s\-]?[A-ZÄÖÜß.´`\-\%\*\?\s]{2,})\s(?<VNVorname>[\s\-]?[A-ZÄÖÜß.´`\-\%\*\?\s]{2,})\s(?<GesNr>[\d\%\*\?_]{1,9}\Z)", RegexOptions.Compiled)]
        public static partial Regex VSNRVornameNachnameUndGesellschaftsnummer();
        
        /// <summary>
        /// Matches the whole input in one of two shapes, using single space, hyphen or dot
        /// separators: 1–3 letters, 1–2 letters and 1–4 digits ("M-AB 123"), or three digits then
        /// three letters ("123 ABC"). The class [A-Z] admits no umlauts.
        /// </summary>
        [GeneratedRegex(@"(?i)(?<KFZ>\A(?:[A-Z]{1,3}[\s\-\.]{1}[A-Z]{1,2}[\s\-\.]{1}[\d]{1,4}|[\d]{3}[\s\.\-]{1}[A-Z]{3})\Z)", RegexOptions.Compiled)]
        public static partial Regex KFZKennzeichen();

        /// <summary>
        /// The parentheses in "Investment (offen)" are literal. The two dates are joined by exactly
        /// one hyphen or whitespace and are checked for shape only, not for valid day or month
        /// values.
        /// </summary>
        [GeneratedRegex(@"(?i)(?<Spartengruppe>Bankprodukte|Beteiligungen|Immobilie|Investment \(offen\)|Krankenversicherung|Sachversicherung|Sonstige|Unfallversicherung|Vermögen|Vorsorge)\s{1,}(?<MNr>[\d]{1,20})\s{1,}(?<Von>\d{1,2}\.\d{1,2}\.\d{4})[\-\s]{1,1}(?<Bis>\d{1,2}\.\d{1,2}\.\d{4})", RegexOptions.Compiled)]
        public static partial Regex SpartengruppeMandantUndZeitraum();

        /// <summary>
        /// The digit run stops at the first whitespace and the rest becomes VSNR: "12 34 5678"
        /// gives MandantNr "12" and VSNR "34 5678".
        /// </summary>
        [GeneratedRegex(@"(?i)\A(?<MandantNr>[\d]{1,20})\s(?<VSNR>[\.\w\s\W]{4,}\Z)", RegexOptions.Compiled)]
        public static partial Regex MandantennummerUndVSNR();
        
        [GeneratedRegex(@"(?i)(?<KundeKennzeichen>\A[0-9A-ZÄÖÜß.´`\-\%\*\?\s]{1,}\Z)", RegexOptions.Compiled)]
        public static partial Regex Kundenkennzeichen();
        
        [GeneratedRegex(@"(?i)(?<KundeKFZ>[A-Z]{1,3}[\s\-\.]{1}[A-Z]{1,2}[\s\-\.]{1}[\d]{1,4}|[\d]{3}[\s\.\-]{1}[A-Z]{3})", RegexOptions.Compiled)]
        public static partial Regex KundenKFZKennzeichen();
        
        /// <summary>
        /// Neither run admits whitespace, so exactly two words match, and "Hans Peter Muster"
        /// fails.
        /// </summary>
        [GeneratedRegex(@"(?i)(?<KundeVorname>\A[\s\-]?[A-ZÄÖÜß.´`\-\%\*\?]{2,})\s{1,}(?<KundeName>[A-ZÄÖÜß.´`\-\%\*\?]{2,}\Z)", RegexOptions.Compiled)]
        public static partial Regex KundenVornameUndNachname();
        
        [GeneratedRegex(@"(?i)(?<KundeVorname>\A[\s\-]?[A-ZÄÖÜß.´`\-\%\*\?]{2,})\s{1,}(?<KundeName>[A-ZÄÖÜß.´`\-\%\*\?]{2,})\s{1,}(?<Geb>\d{1,2}\.\d{1,2}\.\d{4}\Z)", RegexOptions.Compiled)]
        public static partial Regex KundenVornameNachnameUndGeburtsdatum();

        [GeneratedRegex(@"(?i)(?<KundeVorname>\A[\s\-]?[A-ZÄÖÜß.´`\-\%\*\?]{2,})\s{1,}(?<KundeName>[A-ZÄÖÜß.´`\-\%\*\?]{2,})\s{1,}(?<Plz>[0-9]{1,5}\Z)", RegexOptions.Compiled)]
        public static partial Regex KundenVornameNachnameUndPLZ();
        
        [GeneratedRegex(@"(?i)(?<KundeVorname>\A[\s\-]?[A-ZÄÖÜß.´`\-\%\*\?]{2,})\s{1,}(?<KundeName>[A-ZÄÖÜß.´`\-\%\*\?]{2,})\s{1,}(?<Plz>[0-9]{1,5})\s{1,}(?<Geb>\d{1,2}\.\d{1,2}\.\d{4}\Z)", RegexOptions.Compiled)]
        public static partial Regex KundenVornameNachnamePLZUndGeburtsdatum();

        [GeneratedRegex(@"(?i)(?<KundeName>[A-ZÄÖÜß.´`\-\%\*\?]{2,})\s{1,}(?<Geburtsdatum>\d{1,2}\.\d{1,2}\.\d{4})", RegexOptions.Compiled)]
        public static partial Regex KundenNameUndGeburtsdatum();
        
        /// <summary>
        /// The pattern is unanchored and the name run has no whitespace, so the name is the word
        /// just before the digits: "Hans Muster 12345" gives KundeName "Muster".
        /// </summary>
        [GeneratedRegex(@"(?i)(?<KundeName>[A-ZÄÖÜß.´`\-\%\*\?]{2,})\s{1,}(?<Postleitzahl>[0-9]{1,5})", RegexOptions.Compiled)]
        public static partial Regex KundenNameUndPLZ();
        
        [GeneratedRegex(@"(?i)(?<KundeName>[A-ZÄÖÜß.´`\-\%\*\?]{2,})\s{1,}(?<Geburtsdatum>\d{1,2}\.\d{1,2}\.\d{4})\s{1,}(?<Postleitzahl>[0-9]{1,5})", RegexOptions.Compiled)]
        public static partial Regex KundenNameGeburtsdatumUndPLZ();
        
        [GeneratedRegex(@"(?i)(?<Agenturnr>\A[\d\%\*\?_]{1,9}\Z)", RegexOptions.Compiled)]
        public static partial Regex Agenturnummer();
        
        /// <summary>
        /// This has the same shape as MitarbeiterVornameUndName, so the split also falls at the
        /// last whitespace.
        /// </summary>
        [GeneratedRegex(@"(?i)(?<VNVorname>[\s\-]?[A-ZÄÖÜß.´`\-\%\*\?\s]{2,})\s{1,}(?<VNName>[\s\-]?[A-ZÄÖÜß.´`\-\%\*\?\s]{2,})", RegexOptions.Compiled)]
        public static partial Regex PersonVornameUndNachname();
    }
}
