/*
 * Serves a customer's consultation protocol. It loads a BER_Beratung record into a
 * GespraechsprotokollDto, together with the persons, topics, appointments, selectable advisers,
 * document packages and a short financial analysis. It saves edits back in one transaction, files
 * a generated PDF in the DMS tables, and builds a flat field dictionary for print templates. Where
 * a mandant is passed in, the login mandant is checked against the current user's roles, and
 * customer data needs the customer's read or change right first. All database access goes through
 * the Command, Query, Scalar and Execute helpers, which share the inherited connection. Save calls
 * Load before writing, to get the stored state Validate compares against, and again afterwards to
 * return the refreshed protocol.
 */
using Alnolin.Agenta.DB;
using Alnolin.Agenta.Kunde;
using Alnolin.DBSpecial.Helper;
using Alnolin.Fib4.Shared;
using Alnolin.Shared;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Net;
using System.Security;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Alnolin.Agenta.DB;

public class GPService : ApiService, IGPService
{
    private static readonly string[] Druckabfragen =
    [
        """
        DECLARE @RentenBeginn INT SET @RentenBeginn = 67
        SELECT TOP 1 p2.Titel As PartnerTitel, ISNULL(p2.Vorname, '') As PartnerVorname, p2.Name As PartnerNachname,
        LTRIM(ISNULL(p2.Titel, '') + ' ' + ISNULL(p2.Vorname, '')) AS PartnerTitelVorname,
        LTRIM(ISNULL(p2.Titel, '') + ' ' + p2.Name) AS PartnerTitelNachname,
        LTRIM(ISNULL(p2.Titel, '') + ' ' + LTRIM(ISNULL(p2.Vorname, '') + ' ' + p2.Name)) AS PartnerTitelVornameName,
        p1.Titel As Titel, ISNULL(p1.Vorname, '') AS Vorname, ISNULL(p1.Vorname, '') HaushaltsvorstandVorname,
        p1.Name AS Nachname, p1.Name AS HaushaltsvorstandNachname,
        LTRIM(ISNULL(p1.Titel, '') + ' ' + ISNULL(p1.Vorname, '')) AS HaushaltsvorstandTitelVorname,
        LTRIM(ISNULL(p1.Titel, '') + ' ' + p1.Name) AS HaushaltsvorstandTitelNachname,
        LTRIM(ISNULL(p1.Titel, '') + ' ' + LTRIM(ISNULL(p1.Vorname, '') + ' ' + p1.Name)) AS HaushaltsvorstandTitelVornameName,
        CASE WHEN p2.ID IS NULL THEN NULL ELSE k.Strasse END AS PartnerStrasse,
        CASE WHEN p2.ID IS NULL THEN NULL ELSE RTRIM(k.Strasse + ' ' + k.Hausnummer) END AS PartnerStrasseHausnummer,
        CASE WHEN p2.ID IS NULL THEN NULL ELSE k.Hausnummer END AS PartnerHausnummer,
        CASE WHEN p2.ID IS NULL THEN NULL ELSE k.Postleitzahl END AS PartnerPostleitzahl,
        CASE WHEN p2.ID IS NULL THEN NULL ELSE RTRIM(k.Postleitzahl + ' ' + k.Ort) END AS PartnerPostleitzahlOrt,
        CASE WHEN p2.ID IS NULL THEN NULL ELSE k.Ort END AS PartnerOrt,
        k.Strasse AS HaushaltsvorstandStrasse,
        RTRIM(k.Strasse + ' ' + k.Hausnummer) AS HaushaltsvorstandStrasseHausnummer,
        k.Hausnummer AS HaushaltsvorstandHausnummer,
        k.Postleitzahl AS HaushaltsvorstandPostleitzahl,
        RTRIM(k.Postleitzahl + ' ' + k.Ort) AS HaushaltsvorstandPostleitzahlOrt,
        k.Ort As HaushaltsvorstandOrt,
        ISNULL(tgesP1.Nummer, '') AS HaushaltsvorstandTelefonnummerGeschaeftlich,
        tgesP2.Nummer AS PartnerTelefonnummerGeschaeftlich,
        CONVERT(VARCHAR, ISNULL(p1.Geburtsdatum, ''), 104) As HaushaltsvorstandGeburtsdatum,
        (CASE WHEN p2.Geburtsdatum IS NULL THEN NULL ELSE CONVERT(VARCHAR(10), p2.Geburtsdatum, 104) END) As PartnerGeburtsdatum,
        ISNULL(ttelP1.Nummer, '') AS HaushaltsvorstandTelefonnummer,
        ISNULL(tfaxP1.Nummer, '') AS HaushaltsvorstandFax, tfaxP2.Nummer AS PartnerFax,
        ttelP2.Nummer AS PartnerTelefonnummer, ISNULL(tmailP1.Nummer, '') AS HaushaltsvorstandEmail, tmailP2.Nummer AS PartnerEmail,
        ISNULL(p1.Beruf, '') AS HaushaltsvorstandBeruf, ISNULL(p1.Geburtsort, '') AS HaushaltsvorstandGeburtsort,
        ISNULL(p1.Ausweisnummer, '') AS HaushaltsvorstandAusweisnummer, CONVERT(VARCHAR(1),ISNULL(p1.Familienstand, 1)) AS HaushaltsvorstandFamilienstand,
        p2.Beruf AS PartnerBeruf, p2.Geburtsort AS PartnerGeburtsort, p2.Ausweisnummer AS PartnerAusweisnummer,
        p2.Familienstand AS PartnerFamilienstand, k.Nummer AS KundenNummer,
        ISNULL(p1.AusweisAussteller, '') AS HaushaltsvorstandAusweisAussteller, p2.AusweisAussteller AS PartnerAusweisAussteller,
        ISNULL(p1.Sozialversicherungsnummer, '') AS HaushaltsvorstandSozialversicherungsnummer,
        p2.Sozialversicherungsnummer AS PartnerSozialversicherungsnummer,
        CONVERT(VARCHAR, ISNULL(p1.AusweisAusstellungsdatum, ''), 104) AS HaushaltsvorstandAusweisAusgestellt,
        (CASE WHEN p2.AusweisAusstellungsdatum IS NULL THEN NULL ELSE CONVERT(VARCHAR(10), p2.AusweisAusstellungsdatum, 104) END) AS PartnerAusweisAusgestellt,
        CONVERT(VARCHAR, p1.AusweisGueltigBis, 104) AS HaushaltsvorstandGueltigBis,
        (CASE WHEN p2.AusweisGueltigBis IS NULL THEN NULL ELSE CONVERT(VARCHAR(10), p2.AusweisGueltigBis, 104) END) AS PartnerGueltigBis,
        ISNULL(s1.Finanzamt, '') AS HaushaltsvorstandFinanzamt,
        s2.Finanzamt AS PartnerFinanzamt,
        ISNULL(s1.TIN, '') AS HaushaltsvorstandSteuerID,
        s2.TIN AS PartnerSteuerID,
        s1.Veranlagung AS HaushaltsvorstandSteuerVeranlagung,
        s2.Veranlagung AS PartnerSteuerVeranlagung,
        fd1.VL AS HaushaltsvorstandVWL,
        fd2.VL AS PartnerVWL,
        fd1.VLZuschuss AS HaushaltsvorstandVWLArbeitgeberzuschuss,
        fd2.VLZuschuss AS PartnerVWLArbeitgeberzuschuss,
        ISNULL(bank.BIC, '') AS HaushaltsvorstandBIC, ISNULL(bank.IBAN, '') AS HaushaltsvorstandIBAN,
        ISNULL(bank.Kreditinstitut, '') AS HaushaltsvorstandKreditinstitut,
        CONVERT(VARCHAR,ISNULL(p1.Gueterstand, 0)) AS HaushaltsvorstandGueterstand,
        p2.Gueterstand AS PartnerGueterstand,
        CASE ISNULL(p1.Gueterstand, 0)
        WHEN 1 THEN 'zugewinn (gesetzl.)'
        WHEN 2 THEN 'Gütertrennung'
        WHEN 3 THEN 'Gemeinschaft'
        WHEN 4 THEN 'mod. zugewinngemeinschaft'
        ELSE 'unbekannt'
        END AS HaushaltsvorstandGueterstandText,
        CASE p2.Gueterstand
        WHEN 1 THEN 'zugewinn (gesetzl.)'
        WHEN 2 THEN 'Gütertrennung'
        WHEN 3 THEN 'Gemeinschaft'
        WHEN 4 THEN 'mod. zugewinngemeinschaft'
        ELSE NULL
        END AS PartnerGueterstandText,
        CONVERT(VARCHAR, p1.Berufsstatus) AS HaushaltsvorstandBerufsstatus,
        p2.Berufsstatus AS PartnerBerufsstatus,
        CASE p1.Berufsstatus
        WHEN 1 THEN 'Arbeitnehmer'
        WHEN 2 THEN 'Arbeitnehmer Öff. Dienst'
        WHEN 3 THEN 'Beamter'
        WHEN 4 THEN 'Heilfürsorgeberechtigte'
        WHEN 5 THEN 'Landwirt'
        WHEN 6 THEN 'Selbständige: Gewerbe'
        WHEN 7 THEN 'Selbständige: Freiberufler'
        WHEN 8 THEN 'Auszubildende'
        WHEN 9 THEN 'Student'
        WHEN 10 THEN 'Arbeitslose/r'
        WHEN 11 THEN 'Hausfrau/-mann'
        WHEN 12 THEN 'Kind: nicht berufstätig'
        WHEN 13 THEN 'Kind: berufstätig'
        WHEN 14 THEN 'Rentner'
        WHEN 15 THEN 'Pensionär'
        WHEN 16 THEN 'GF (sozialvers.-befreit)'
        WHEN 17 THEN 'ltd. Angestellte'
        WHEN 19 THEN 'GF'
        WHEN 20 THEN 'geringf. beschäftigt'
        WHEN 21 THEN 'geringf. beschäftigt (+ RV)'
        ELSE 'Unbekannt'
        END AS HaushaltsvorstandBerufsstatusText,
        CASE p2.Berufsstatus
        WHEN 1 THEN 'Arbeitnehmer'
        WHEN 2 THEN 'Arbeitnehmer Öff. Dienst'
        WHEN 3 THEN 'Beamter'
        WHEN 4 THEN 'Heilfürsorgeberechtigte'
        WHEN 5 THEN 'Landwirt'
        WHEN 6 THEN 'Selbständige: Gewerbe'
        WHEN 7 THEN 'Selbständige: Freiberufler'
        WHEN 8 THEN 'Auszubildende'
        WHEN 9 THEN 'Student'
        WHEN 10 THEN 'Arbeitslose/r'
        WHEN 11 THEN 'Hausfrau/-mann'
        WHEN 12 THEN 'Kind: nicht berufstätig'
        WHEN 13 THEN 'Kind: berufstätig'
        WHEN 14 THEN 'Rentner'
        WHEN 15 THEN 'Pensionär'
        WHEN 16 THEN 'GF (sozialvers.-befreit)'
        WHEN 17 THEN 'ltd. Angestellte'
        WHEN 19 THEN 'GF'
        WHEN 20 THEN 'geringf. beschäftigt'
        WHEN 21 THEN 'geringf. beschäftigt (+ RV)'
        ELSE NULL
        END AS PartnerBerufsstatusText,
        ISNULL(p1.Nationalitaet, '') AS HaushaltsvorstandStaatsangehoerigkeit, p2.Nationalitaet AS PartnerStaatsangehoerigkeit,
        ISNULL(p1.Geburtsname, '') AS HaushaltsvorstandGeburtsname, p2.Geburtsname AS PartnerGeburtsname,
        ISNULL(p1.Steuernummer, '') AS HaushaltsvorstandSteuerNr, p2.Steuernummer AS PartnerSteuerNr,
        ISNULL(agp1.Name, '') AS HaushaltsvorstandArbeitgeber, ISNULL(agp2.Name, '') AS PartnerArbeitgeber,
        ISNULL(fd1.Ansprechpartner, '') AS HaushaltsvorstandArbeitgeberAnsprechpartner, ISNULL(fd2.Ansprechpartner, '') AS PartnerAnsprechpartner,
        CONVERT(VARCHAR, ISNULL(s1.Steuerklasse, 0)) AS HaushaltsvorstandSteuerklasse,
        s2.Steuerklasse AS PartnerSteuerklasse,
        CONVERT(VARCHAR, p1.Reisetaetigkeit) AS HaushaltsvorstandAnteilReisetaetigkeit, p2.Reisetaetigkeit AS PartnerAnteilReisetaetigkeit,
        CONVERT(VARCHAR, r1.Raucher) AS HaushaltsvorstandRaucher, r2.Raucher AS PartnerRaucher,
        p1.Geschlecht AS HaushaltsvorstandGeschlecht, p2.Geschlecht AS PartnerGeschlecht,
        (YEAR(GETDATE()-p1.Geburtsdatum)-1900) AS HaushaltsvorstandAlter,
        (YEAR(GETDATE()-p2.Geburtsdatum)-1900) AS PartnerAlter,
        ISNULL(e1.EI_EinkNetto_pm, 0) * 0.9 AS HaushaltsvorstandNetto_pm90,
        ISNULL(e2.EI_EinkNetto_pm, 0) * 0.9 AS PartnerNetto_pm90,
        ISNULL(e1.EI_EinkBrutto_pm, 0) * 0.7 AS HaushaltsvorstandBrutto_pm70,
        ISNULL(e2.EI_EinkBrutto_pm, 0) * 0.7 AS PartnerBrutto_pm70,
        ISNULL(e1.EI_AnzahlGehalt, 12) AS HaushaltsvorstandAnzahlG,
        ISNULL(e2.EI_AnzahlGehalt, 12) AS PartnerAnzahlG,
        ISNULL(e1.EI_EinkBrutto_pm, 0) * ISNULL(e1.EI_AnzahlGehalt, 12) AS HaushaltsvorstandBrutto_pa,
        ISNULL(e2.EI_EinkBrutto_pm, 0) * ISNULL(e2.EI_AnzahlGehalt, 12) AS PartnerBrutto_pa,
        ISNULL(e1.EI_EinkBrutto_pm, 0) * ISNULL(e1.EI_AnzahlGehalt, 12) * 10 AS HaushaltsvorstandBrutto_paX10,
        ISNULL(e2.EI_EinkBrutto_pm, 0) * ISNULL(e2.EI_AnzahlGehalt, 12) * 10 AS PartnerBrutto_paX10,
        ISNULL(e1.EI_EinkNetto_pm, 0) * ISNULL(e1.EI_AnzahlGehalt, 12) AS HaushaltsvorstandNetto_pa,
        ISNULL(e2.EI_EinkNetto_pm, 0) * ISNULL(e2.EI_AnzahlGehalt, 12) AS PartnerNetto_pa,
        ISNULL(vz1.RentenJahr, YEAR(DATEADD(YEAR, @RentenBeginn, ISNULL(p1.Geburtsdatum, GETDATE())))) AS HaushaltsvorstandRentenjahr,
        ISNULL(vz2.RentenJahr, YEAR(DATEADD(YEAR, @RentenBeginn, ISNULL(p2.Geburtsdatum, GETDATE())))) AS PartnerRentenjahr,
        ISNULL(vz1.RentenJahr,
        YEAR(DATEADD(YEAR, @RentenBeginn, ISNULL(p1.Geburtsdatum, GETDATE())))) - YEAR(ISNULL(p1.Geburtsdatum,GETDATE())) AS HaushaltsvorstandRentenAlter,
        ISNULL(vz2.RentenJahr,
        YEAR(DATEADD(YEAR, @RentenBeginn, ISNULL(p2.Geburtsdatum, GETDATE())))) - YEAR(ISNULL(p2.Geburtsdatum,GETDATE())) AS PartnerRentenAlter,
        ISNULL(vz1.RentenJahr,
        YEAR(DATEADD(YEAR, @RentenBeginn, ISNULL(p1.Geburtsdatum, GETDATE())))) - YEAR(ISNULL(p1.Geburtsdatum,GETDATE()))-(YEAR(GETDATE()-p1.Geburtsdatum)-1900) AS [HaushaltsvorstandRentenbeginnJahre],
        ISNULL(vz2.RentenJahr,
        YEAR(DATEADD(YEAR, @RentenBeginn, ISNULL(p2.Geburtsdatum, GETDATE())))) - YEAR(ISNULL(p2.Geburtsdatum,GETDATE()))-(YEAR(GETDATE()-p2.Geburtsdatum)-1900) AS [PartnerRentenbeginnJahre],
        CASE WHEN ISNULL(vz1.ZieleinkommenBU, 0) = 0 THEN 0.9 * ISNULL(e1.EI_EinkNetto_pm, 0) ELSE vz1.ZieleinkommenBU END AS HaushaltsvorstandbuZieleinkommen,
        CASE WHEN ISNULL(vz2.ZieleinkommenBU, 0) = 0 THEN 0.9 * ISNULL(e2.EI_EinkNetto_pm, 0) ELSE vz2.ZieleinkommenBU END AS PartnerbuZieleinkommen,
        ISNULL(vz1.Inflation, 0) AS HaushaltsvorstandInflation,
        ISNULL(vz2.Inflation, 0) AS PartnerInflation,
        -- Es wird derzeit davon ausgegangen, dass EMR parallel aus Versorgungswerken und aus gesetzlichen Renten gezahlt werden können.
        ISNULL(vw1.Volle_Erwerbsminderungsrente, 0) + ISNULL(ra1.Volle_Erwerbsminderungsrente, 0) HaushaltsvorstandEMRVoll,
        ISNULL(vw2.Volle_Erwerbsminderungsrente, 0) + ISNULL(ra2.Volle_Erwerbsminderungsrente, 0) PartnerEMRVoll,
        ISNULL(vw1.Halbe_Erwerbsminderungsrente, 0) + ISNULL(ra1.Halbe_Erwerbsminderungsrente, 0) HaushaltsvorstandEMRHalb,
        ISNULL(vw2.Halbe_Erwerbsminderungsrente, 0) + ISNULL(ra2.Halbe_Erwerbsminderungsrente, 0) PartnerEMRHalb,
        -- Es wird derzeit davon ausgegangen, dass Witwenrente parallel aus Versorgungswerken und aus gesetzlichen Renten gezahlt werden können.
        ISNULL(vw1.Kleine_Witwenrente, 0) + ISNULL(ra1.Kleine_Witwenrente, 0) HaushaltsvorstandWitwenrenteKlein,
        ISNULL(vw2.Kleine_Witwenrente, 0) + ISNULL(ra2.Kleine_Witwenrente, 0) PartnerWitwenrenteKlein,
        ISNULL(vw1.Grosse_Witwenrente, 0) + ISNULL(ra1.Grosse_Witwenrente, 0) HaushaltsvorstandWitwenrenteGross,
        ISNULL(vw2.Grosse_Witwenrente, 0) + ISNULL(ra2.Grosse_Witwenrente, 0) PartnerWitwenrenteGross,
        ISNULL(e1.EI_EinkNetto_pm, 0) * ISNULL(e1.EI_AnzahlGehalt, 12) *
        (ISNULL(vz1.RentenJahr, YEAR(DATEADD(YEAR, @RentenBeginn, ISNULL(p1.Geburtsdatum, GETDATE())))) - YEAR(ISNULL(p1.Geburtsdatum,GETDATE()))-(YEAR(GETDATE()-p1.Geburtsdatum)-1900)) AS HaushaltsvorstandWertArbeitskraft,
        ISNULL(vz1.ZieleinkommenUnfallEinmalig, 0) AS HaushaltsvorstandZieleinkommenUnfallEinmalig,
        ISNULL(e2.EI_EinkNetto_pm, 0) * ISNULL(e2.EI_AnzahlGehalt, 12) *
        (ISNULL(vz2.RentenJahr, YEAR(DATEADD(YEAR, @RentenBeginn, ISNULL(p2.Geburtsdatum, GETDATE())))) - YEAR(ISNULL(p2.Geburtsdatum,GETDATE()))-(YEAR(GETDATE()-p2.Geburtsdatum)-1900)) AS PartnerWertArbeitskraft,
        ISNULL(vz2.ZieleinkommenUnfallEinmalig, 0) AS PartnerZieleinkommenUnfallEinmalig
        FROM Kunden k
        LEFT JOIN Person p1 ON p1.Kunden=k.ID AND p1.PersonArt=1
        LEFT JOIN Person p2 ON p2.Kunden=k.ID AND p2.PersonArt=2
        AND (p2.Sterbedatum IS NULL OR @Termin <= ISNULL(p2.Sterbedatum, '01.01.1900'))
        LEFT JOIN Firmendetails AS fd1 ON fd1.Kunden = p1.AG
        LEFT JOIN Kunden AS agk1 ON agk1.ID = fd1.Kunden
        LEFT JOIN Person AS agp1 ON agp1.Kunden = agk1.ID
        AND agp1.PersonArt = 1
        LEFT JOIN Firmendetails AS fd2 ON fd2.Kunden = p2.AG
        LEFT JOIN Kunden AS agk2 ON agk2.ID = fd2.Kunden
        LEFT JOIN Person AS agp2 ON agp2.Kunden = agk2.ID
        AND agp2.PersonArt = 1
        LEFT JOIN KUKommunikation tgesP1 ON tgesP1.Person=p1.ID AND tgesP1.Art='Telefon geschäftlich'
        LEFT JOIN KUKommunikation tgesP2 ON tgesP2.Person=p2.ID AND tgesP2.Art='Telefon geschäftlich'
        LEFT JOIN KUKommunikation ttelP1 ON ttelP1.Person=p1.ID AND ttelP1.Art='Telefon privat'
        LEFT JOIN KUKommunikation ttelP2 ON ttelP2.Person=p2.ID AND ttelP2.Art='Telefon privat'
        LEFT JOIN KUKommunikation tmailP1 ON tmailP1.Person=p1.ID AND tmailP1.Art='E-Mail privat'
        LEFT JOIN KUKommunikation tmailP2 ON tmailP2.Person=p2.ID AND tmailP2.Art='E-Mail privat'
        LEFT JOIN KUKommunikation tfaxP1 ON tfaxP1.Person=p1.ID AND tfaxP1.Art='Fax privat'
        LEFT JOIN KUKommunikation tfaxP2 ON tfaxP2.Person=p2.ID AND tfaxP2.Art='Fax privat'
        LEFT JOIN KUBankverbindung AS bank ON bank.Kunden = k.ID
        LEFT JOIN Steuern AS s1 ON s1.Person = p1.ID
        LEFT JOIN Steuern AS s2 ON s2.Person = p2.ID
        LEFT JOIN Risiken AS r1 ON r1.ID = p1.Risiken
        LEFT JOIN Risiken AS r2 ON r2.ID = p2.Risiken
        LEFT JOIN Einnahmen AS e1 ON e1.Person = p1.ID
        LEFT JOIN Einnahmen AS e2 ON e2.Person = p2.ID
        LEFT JOIN Versorgungsziele AS vz1 ON vz1.Person = p1.ID
        LEFT JOIN Versorgungsziele AS vz2 ON vz2.Person = p2.ID
        LEFT JOIN Versorgungswerk AS vw1 ON vw1.Person = p1.ID
        AND DATEDIFF(DAY, vw1.AbDatum, GETDATE()) > 0
        AND vw1.AbDatum IS NOT NULL
        AND vw1.AbDatum != '01.01.1900'
        LEFT JOIN Versorgungswerk AS vw2 ON vw2.Person = p2.ID
        AND DATEDIFF(DAY, vw2.AbDatum, GETDATE()) > 0
        AND vw2.AbDatum IS NOT NULL
        AND vw2.AbDatum != '01.01.1900'
        LEFT JOIN RentAnspruch AS ra1 ON ra1.Person = p1.ID
        LEFT JOIN RentAnspruch AS ra2 ON ra2.Person = p2.ID
        WHERE k.ID=@KID
        """,
        """
        SELECT
        ISNULL((
        SELECT SUM(ISNULL(lv.LV_BUZ_Rente, 0)) AS buRente
        FROM Vertraege AS v
        JOIN VersLV AS lv ON lv.LV_PoliceRef = v.ID
        JOIN Vertragsstatus AS vs ON vs.Vertraege = v.ID
        AND GETDATE() BETWEEN vs.Datum AND vs.Gueltigbis
        AND vs.Status IN ('Vertrag', 'Fremdvertrag', 'Beitragsfrei')
        WHERE lv.LV_VersPerson = p1.ID
        ), 0) AS HaushaltsvorstandbuRente,
        ISNULL((
        SELECT SUM(ISNULL(lv.LV_BUZ_Rente, 0)) AS buRente
        FROM Vertraege AS v
        JOIN VersLV AS lv ON lv.LV_PoliceRef = v.ID
        JOIN Vertragsstatus AS vs ON vs.Vertraege = v.ID
        AND GETDATE() BETWEEN vs.Datum AND vs.Gueltigbis
        AND vs.Status IN ('Vertrag', 'Fremdvertrag', 'Beitragsfrei')
        WHERE lv.LV_VersPerson = p2.ID
        ), 0) AS PartnerbuRente,
        ISNULL((
        SELECT ISNULL(SUM(LV_BUZ_Rente), 0) AS buRente
        FROM Vertraege AS v
        JOIN VersLV AS lv ON lv.LV_PoliceRef = v.ID
        JOIN Vertragsstatus AS vs ON vs.Vertraege = v.ID
        AND GETDATE() BETWEEN vs.Datum AND vs.Gueltigbis
        WHERE lv.LV_Versperson = p1.ID
        AND vs.Status IN ('Vertrag', 'Fremdvertrag', 'Beitragsfrei')
        ), 0) AS HaushaltsvorstandbuAbsicherung,
        ISNULL((
        SELECT ISNULL(SUM(LV_BUZ_Rente), 0) AS buRente
        FROM Vertraege AS v
        JOIN VersLV AS lv ON lv.LV_PoliceRef = v.ID
        JOIN Vertragsstatus AS vs ON vs.Vertraege = v.ID
        AND GETDATE() BETWEEN vs.Datum AND vs.Gueltigbis
        WHERE lv.LV_Versperson = p2.ID
        AND vs.Status IN ('Vertrag', 'Fremdvertrag', 'Beitragsfrei')
        ), 0) AS PartnerbuAbsicherung,
        ISNULL((
        SELECT ISNULL(SUM(ISNULL(uv.UV_Progression, 100) / 100 * ISNULL(uv.UV_BasisInv, 1)), 0) AS Unfall
        FROM Vertraege AS v
        JOIN VersUV AS uv ON uv.UV_PoliceRef = v.ID
        JOIN Vertragsstatus AS vs ON vs.Vertraege = v.ID
        AND GETDATE() BETWEEN vs.Datum AND vs.Gueltigbis
        WHERE uv.UV_VerspersonID = p1.ID
        AND vs.Status IN ('Vertrag', 'Fremdvertrag')
        ), 0) AS HaushaltsvorstanduvAbsicherung,
        ISNULL((
        SELECT ISNULL(SUM(ISNULL(uv.UV_Progression, 100) / 100 * ISNULL(uv.UV_BasisInv, 1)), 0) AS Unfall
        FROM Vertraege AS v
        JOIN VersUV AS uv ON uv.UV_PoliceRef = v.ID
        JOIN Vertragsstatus AS vs ON vs.Vertraege = v.ID
        AND GETDATE() BETWEEN vs.Datum AND vs.Gueltigbis
        WHERE uv.UV_VerspersonID = p2.ID
        AND vs.Status IN ('Vertrag', 'Fremdvertrag')
        ), 0) AS PartneruvAbsicherung
        FROM Kunden AS k
        LEFT JOIN Person p1 ON p1.Kunden = k.ID AND p1.PersonArt=1
        LEFT JOIN Person p2 ON p2.Kunden = k.ID AND p2.PersonArt=2
        WHERE k.ID = @KID
        """,
        """
        SELECT TOP 1 m.Titel As FDLTitel, n.Name As MandantName, b.Strasse As BueroFDLStrasse, 	b.Hausnummer As BueroFDLHausnummer, b.Postleitzahl As BueroFDLPostleitzahl, 	b.Ort As BueroFDLOrt, mkTel.Nummer As FDLTelefonGeschaeftlich, 	mkFax.Nummer As FDLTelefaxGeschaeftlich, mkEml.Nummer As FDLEmailGeschaeftlich, 	mkNet.Nummer As FDLInternet, mkHan.Nummer As FDLHandyGeschaeftlich, reg34D.Nummer AS FDLParagraphD,  regF1.Nummer AS FDLParagraphF1,  CASE LEN(n.Nummer) WHEN 0 THEN '000' WHEN 1 THEN '00' + n.Nummer WHEN 2 THEN '0' + n.Nummer ELSE n.Nummer END AS MandantNummer FROM Mitarbeiter m  	INNER JOIN Mitarbeitermandant mm ON mm.Mitarbeiter=m.ID 	INNER JOIN Mandanten n ON n.ID=mm.Mandant 	LEFT JOIN Mitarbeiterbuero mb ON mb.Mitarbeiter=m.ID 	LEFT JOIN Bueros b ON b.ID=mb.Bueros 	LEFT JOIN MAKommunikation mkTel ON mkTel.MITARBEITER=m.ID AND mkTel.Art='Telefon geschäftlich' 	LEFT JOIN MAKommunikation mkFax ON mkFax.MITARBEITER=m.ID AND mkFax.Art='Telefax geschäftlich' 	LEFT JOIN MAKommunikation mkEml ON mkEml.MITARBEITER=m.ID AND mkEml.Art='E-Mail geschäftlich' 	LEFT JOIN MAKommunikation mkNet ON mkNet.MITARBEITER=m.ID AND mkNet.Art='web-Seite' 	LEFT JOIN MAKommunikation mkHan ON mkHan.MITARBEITER=m.ID AND mkHan.Art='Handy geschäftlich'  LEFT JOIN RegMitarbeiter AS reg34D ON reg34D.Mitarbeiter = m.ID AND reg34D.Paragraph = '§ 34d GewO' AND GETDATE() BETWEEN reg34D.Von AND reg34D.Bis AND reg34D.Typ = 0  LEFT JOIN RegMitarbeiter AS regF1 ON regF1.Mitarbeiter = m.ID AND regF1.Paragraph = '§ 34f.1 GewO' AND GETDATE() BETWEEN regF1.Von AND regF1.Bis AND regF1.Typ = 0 WHERE m.ID=@MID AND GETDATE() BETWEEN mm.eintritt AND mm.austritt AND mm.Mandant=@Mandant AND GETDATE() BETWEEN mb.beginn AND mb.ende AND b.Nummer <> '0'
        """,
        """

        SELECT p.Name AS FirmaName, ISNULL(CASE fd.Gesellschaftsform
        WHEN 1 THEN 'AG' WHEN 2 THEN 'AG & Co. KG' WHEN 3 THEN 'AG & Co. KGaA' WHEN 4 THEN 'AG & Co. OHG'
        WHEN 5 THEN 'AöR' WHEN 6 THEN 'e. V.' WHEN 7 THEN 'eG' WHEN 8 THEN 'Eigenbetrieb' WHEN 9 THEN 'Einzelunternehmen'
        WHEN 10 THEN 'EWIV' WHEN 11 THEN 'gAG'  WHEN 12 THEN 'GbR' WHEN 13 THEN 'gGmbH' WHEN 14 THEN 'GmbH'
        WHEN 15 THEN 'GmbH & Co. KG' WHEN 16 THEN 'GmbH & Co. KGaA' WHEN 17 THEN 'GmbH & Co. OHG'
        WHEN 18 THEN 'InvAG' WHEN 19 THEN 'KG' WHEN 20 THEN 'KGaA' WHEN 21 THEN 'KöR' WHEN 22 THEN 'Limited & Co. KG'
        WHEN 23 THEN 'OHG' WHEN 24 THEN 'Partenreederei' WHEN 25 THEN 'PartG' WHEN 26 THEN 'PartG mbB' WHEN 27 THEN 'Regiebetrieb'
        WHEN 28 THEN 'REIT-AG' WHEN 29 THEN 'SCE' WHEN 30 THEN 'SE' WHEN 31 THEN 'SE & Co. KGaA' WHEN 32 THEN 'Stiftung'
        WHEN 33 THEN 'Stiftung & Co. KG' WHEN 34 THEN 'Stiftung & Co. KGaA' WHEN 35 THEN 'Stiftung GmbH & Co. KG'
        WHEN 36 THEN 'Stille Gesellschaft' WHEN 37 THEN 'SUP' WHEN 38 THEN 'UG (haftungsbeschränkt)'
        WHEN 39 THEN 'UG (haftungsbeschränkt) & Co. KG' WHEN 40 THEN 'VVaG' END, '') AS FirmaRechtsform,
        ISNULL(tgesP.Nummer, '') AS FirmaTelefonnummerGeschaeftlich,
        ISNULL(tmailP.Nummer, '') AS FirmaEmailGeschaeftlich,
        ISNULL(tfaxP.Nummer, '') AS FirmaFaxGeschaeftlich,
        ISNULL(fd.Gruendungsdatum, '') AS FirmaGruendungsdatum,
        ISNULL(CASE fd.Gewerbebilanztyp
        WHEN 1 THEN 'Dienstleistung' WHEN 5 THEN 'Handel' WHEN 2 THEN 'Handwerk' WHEN 3 THEN 'IT'
        WHEN 4 THEN 'Produktion' WHEN 6 THEN 'Restaurant/Hotel' WHEN 8 THEN 'WEG/ETG' WHEN 7 THEN 'Wohnungsverwalter'
        END, '') AS FirmaBranche,
        ISNULL(fd.Taetigkeit, '') AS FirmaTaetigkeit,
        ISNULL(fd.Absatzschwerpunkt, '') AS FirmaAbsatzschwerpunkt,
        ISNULL(fd.Dienstleistung, '') AS FirmaDienstleistung,
        ISNULL(fd.Ansprechpartner, '') AS FirmaAnsprechpartner,
        ISNULL(fd.Absatzschwerpunkt, '') AS FirmaAbsatzschwerpunkt,
        CASE fd.Tarifgebunden WHEN 1 THEN 'Ja' WHEN 0 THEN 'Nein' ELSE '' END AS FirmaTarifgebunden,
        ISNULL(fd.Tarifvertrag, '') AS FirmaTarifvertrag,
        ISNULL(ISNULL(m.Vorname + ' ', '') + m.Name, '')  AS FirmaSpezialist,
        ISNULL(fj.MitarbeiterVollzeit, 0) AS FirmaMitarbeiterVollzeit,
        ISNULL(fj.MitarbeiterTeilzeit, 0) AS FirmaMitarbeiterTeilzeit,
        ISNULL(fj.MitarbeiterAushilfen, 0) AS FirmaMitarbeiterAushilfen,
        ISNULL(fj.Freelancer, 0) AS FirmaFreelancer,
        ISNULL(fj.Umsatz, 0) AS FirmaUmsatz,
        ISNULL(fj.LohnGehaltssumme, 0) AS FirmaLohnGehaltssumme
        FROM Kunden AS k
        JOIN Person AS p ON  p.id = k.Person
        LEFT JOIN KUKommunikation AS tgesP ON tgesP.ID = (
        SELECT TOP 1 kuk.ID
        FROM KUKommunikation AS kuk
        WHERE kuk.Person=p.ID
        AND kuk.Art='Telefon geschäftlich'
        )
        LEFT JOIN KUKommunikation AS tmailP ON tmailP.ID = (
        SELECT TOP 1 kuk.ID
        FROM KUKommunikation AS kuk
        WHERE kuk.Person=p.ID
        AND kuk.Art='E-Mail geschäftlich'
        )
        LEFT JOIN KUKommunikation AS tfaxP ON tfaxP.ID = (
        SELECT TOP 1 kuk.ID
        FROM KUKommunikation AS kuk
        WHERE kuk.Person=p.ID
        AND kuk.Art='Fax geschäftlich'
        )
        LEFT JOIN Firmendetails AS fd ON fd.Kunden = k.ID
        LEFT JOIN FirmendetailsJaehrlich AS fj ON fj.Kunden = k.ID AND fj.Jahr = (
        SELECT TOP 1 fj1.Jahr
        FROM FirmendetailsJaehrlich AS fj1
        WHERE fj1.Kunden = k.ID
        ORDER BY fj1.Jahr DESC
        )
        LEFT JOIN Mitarbeiter AS m ON m.ID = fd.Spezialist
        WHERE k.ID = @KID
        """,
        """
        SELECT TOP 1
        p3.Vorname AS KindVorname1, p3.Name AS KindName1, CONVERT(VARCHAR(10), p3.Geburtsdatum, 104) AS KinderGeburtsdatum1, p3.Geburtsort AS KinderGeburtsort1, ISNULL(p3.Nationalitaet, '') AS KindStaatsangehoerigkeit1, ISNULL(p3.Steuernummer, '') AS KindSteuernummer1,
        p4.Vorname AS KindVorname2, p4.Name AS KindName2, CONVERT(VARCHAR(10), p4.Geburtsdatum, 104) AS KinderGeburtsdatum2, p4.Geburtsort AS KinderGeburtsort2, ISNULL(p4.Nationalitaet, '') AS KindStaatsangehoerigkeit2, ISNULL(p4.Steuernummer, '') AS KindSteuernummer2,
        p5.Vorname AS KindVorname3, p5.Name AS KindName3, CONVERT(VARCHAR(10), p5.Geburtsdatum, 104) AS KinderGeburtsdatum3, p5.Geburtsort AS KinderGeburtsort3, ISNULL(p5.Nationalitaet, '') AS KindStaatsangehoerigkeit3, ISNULL(p5.Steuernummer, '') AS KindSteuernummer3,
        p6.Vorname AS KindVorname4, p6.Name AS KindName4, CONVERT(VARCHAR(10), p6.Geburtsdatum, 104) AS KinderGeburtsdatum4, p6.Geburtsort AS KinderGeburtsort4, ISNULL(p6.Nationalitaet, '') AS KindStaatsangehoerigkeit4, ISNULL(p6.Steuernummer, '') AS KindSteuernummer4
        FROM Kunden AS k
        LEFT JOIN Person AS p3 ON p3.Kunden = k.ID AND p3.PersonArt = 3
        LEFT JOIN Person AS p4 ON p4.Kunden = k.ID AND p4.PersonArt = 4
        LEFT JOIN Person AS p5 ON p5.Kunden = k.ID AND p5.PersonArt = 5
        LEFT JOIN Person AS p6 ON p6.Kunden = k.ID AND p6.PersonArt = 6
        WHERE k.ID = @KID
        """
    ];

    private static readonly Dictionary<string, string> AusgabenSql = new()
    {
        ["Wohnen"] = "SELECT ISNULL(AU_WohnenSum,0) FROM Ausgaben WHERE Kunden = @KID OR Person IN(SELECT ID FROM Person WHERE Kunden=@KID)",
        ["Kinder"] = "SELECT ISNULL(AU_KinderSum,0) FROM Ausgaben WHERE Kunden = @KID OR Person IN(SELECT ID FROM Person WHERE Kunden=@KID)",
        ["Lebenshaltung"] = "SELECT CONVERT(MONEY, ISNULL(AU_Nahrung, 0) + ISNULL(AU_Shopping,0)) AS Lebenserhaltung FROM Ausgaben WHERE Kunden = @KID OR Person IN(SELECT ID FROM Person WHERE Kunden=@KID)",
        ["Mobilitaet"] = "SELECT ISNULL(AU_MobilitaetSum,0) FROM Ausgaben WHERE Kunden = @KID OR Person IN(SELECT ID FROM Person WHERE Kunden=@KID)",
        ["Freizeit"] = "SELECT CONVERT(MONEY, ISNULL(AU_LifestyleSum, 0) - ISNULL(AU_Nahrung, 0) - ISNULL(AU_Shopping,0)) AS Freizeit FROM Ausgaben WHERE Kunden = @KID OR Person IN(SELECT ID FROM Person WHERE Kunden=@KID)",
        ["Immobilien"] = """
        SELECT
        ISNULL(SUM(case Zahlweise when 'J' then v.beitrag/12 when 'H' then v.Beitrag/6 when 'V' then v.Beitrag/3 when 'm' then v.Beitrag end),0)
        FROM Vertraege v
        JOIN Produkte p ON p.ID = v.Produkte
        JOIN Vertragsstatus vs ON vs.Vertraege = v.ID
        JOIN Vertragsstati vi ON vi.Art = vs.Status
        LEFT JOIN Verbindlichkeit vb ON vb.VK_VPRef = v.ID
        WHERE v.produkte = p.id
        AND vs.Gueltigbis > GETDATE()
        AND (vi.Gruppe = 'Vertrag' Or vs.Status = 'Fremdvertrag')
        AND p.sparte = 'FIZ'
        AND v.Kunden = @KID
        """,
        ["Versicherungen"] = """
        SELECT
        ISNULL(SUM(CASE Zahlweise WHEN 'J' THEN v.beitrag/12 WHEN 'H' THEN v.Beitrag/6 WHEN 'V' THEN v.Beitrag/3 WHEN 'm' THEN v.Beitrag WHEN 'E' THEN 0 END),0)
        FROM vertraege v
        JOIN Produkte p ON p.ID = v.Produkte
        WHERE v.produkte = p.id
        AND p.sparte IN ('BV', 'EUV', 'FEU', 'FLV', 'FRV', 'GFV', 'GL', 'HR', 'IPR', 'KFZ', 'KLV', 'KPZ', 'KVA', 'KVB', 'KVP', 'KVZ', 'MI', 'MO', 'PH', 'PRS', 'PUV', 'RG', 'RLV', 'RV', 'SG', 'UR', 'VGV', 'WS', 'KVV', 'GKV')
        AND v.Kunden = @KID
        AND v.ID IN
        (
        SELECT vertraege
        FROM vertragsstatus vs
        JOIN Vertragsstati vi ON vi.Art = vs.Status
        WHERE gueltigbis = '31.12.9999'
        AND vs.vertraege = v.id
        AND (vi.Gruppe = 'Vertrag' OR vs.status in ('Fremdvertrag'))
        )
        AND NOT v.id IN
        (
        SELECT LV_PoliceRef FROM Verslv WHERE LV_Foerderungsart = 'BAV'
        )
        UNION ALL
        SELECT
        ISNULL(SUM(CASE v.Zahlweise WHEN 'J' THEN gkv.GV_KV_Btr/12 WHEN 'H' THEN gkv.GV_KV_Btr/6 WHEN 'V' THEN gkv.GV_KV_Btr/3 WHEN 'm' THEN gkv.GV_KV_Btr WHEN 'E' THEN 0 END),0)
        FROM Person p
        JOIN VersGKV gkv ON gkv.Person = p.ID
        JOIN Vertragsstatus vs ON vs.Vertraege = gkv.GV_KV_PoliceRef
        JOIN Vertragsstati vi ON vi.Art = vs.Status
        JOIN Vertraege v ON v.ID = gkv.GV_KV_PoliceRef
        WHERE p.Berufsstatus IN (5,6,7,16)
        AND p.Kunden = @KID
        AND vs.Gueltigbis = '31.12.9999'
        AND (vi.Gruppe = 'Vertrag' OR vs.status in ('Fremdvertrag'))
        """,
        ["Sparen"] = """
        SELECT
        ISNULL(sum(case Zahlweise
        when 'J' then vertraege.beitrag/12
        when 'H' then vertraege.Beitrag/6
        when 'V' then vertraege.Beitrag/3
        when 'm' then vertraege.Beitrag
        when 'E' then 0
        end),0)
        from vertraege JOIN produkte ON produkte.id = produkte where sparte in ('AF', 'BSV', 'DF', 'GF', 'GMF', 'IF', 'KRF', 'MF', 'RF', 'SF', 'SPA', 'TG')
        and Kunden = @KID
        and vertraege.id in
        (select vertraege from vertragsstatus where gueltigbis = '31.12.9999' and vertraege = vertraege.id and status in
        ('Vertrag','Fremdvertrag'))
        """
    };

    /// <summary>
    /// Maps one goal kind (Art) to its Soll, Ist, Beitrag, Prio, Analyse, Hinweis and Mentalitaet
    /// column names in Versorgungsziele. A null name means that kind has no such column, and both
    /// reading in Kurzanalyse and the generated UPDATE in SaveKurzanalyse leave it out.
    /// </summary>
    private record Zielspalte(string Art, string Name, string Soll, string? Ist, string Beitrag, string Prio, string? Analyse, string? Hinweis, string? Mentalitaet = null);

    /// <summary>
    /// The six goal kinds, in the order Kurzanalyse creates them for each person. Validate accepts
    /// only these Art codes, and SaveKurzanalyse takes the column names it puts into SQL solely
    /// from this table, never from request data.
    /// </summary>
    private static readonly Zielspalte[] Zielspalten =
    [
        new("ktg","Krankentagegeld","ZieleinkommenKV","IstKV","WertKV","Prio_Krankheit","SpezialanalyseKV","BemerkungKV"),
        new("bu","Berufsunfähigkeit","ZieleinkommenBU","IstBU","WertBU","Prio_Berufsunfaehigkeit","SpezialanalyseBU","BemerkungBU"),
        new("uv","Unfall","ZieleinkommenUnfallEinmalig","IstUnfall","WertUnfall","Prio_Unfall","SpezialanalyseUnfall","BemerkungUnfall"),
        new("hb","Hinterbliebene","ZieleinkommenHinterbliebeneEinmalig","IstHinterbliebene","WertHinterbliebene","Prio_Hinterbliebenenabsicherung",null,"BemerkungHinterbliebene"),
        new("rs","Ruhestand","ZieleinkommenRente","IstRuhestand","WertRuhestand","Prio_Ruhestand",null,"BemerkungRuhestand","AnlagementalitaetRuhestand"),
        new("pf","Pflege","ZieleinkommenPflege",null,"WertPflege","Prio_Pflegefallabsicherung","SpezialanalysePflege",null)
    ];

    public GPService(IDbConnection connection, IOptions<RepOptions> options, IUserService usvc) : base(connection, options, usvc) { }

    /// <summary>
    /// Passes when the current user holds a Mandanten-type role that is either unrestricted (M is
    /// null) or bound to the requested mandant; otherwise throws SecurityException.
    /// </summary>
    private void CheckMandant(decimal mandant)
    {
        if (!usvc.Current.Rollen.Any(r => r.T == Rolle.Typen.Mandanten && (r.M is null || r.M == mandant)))
            throw new SecurityException("Der Anmeldemandant ist nicht zulässig.");
    }

    /// <summary>
    /// Looks up the current employee's rights on one Kunden record. If the returned dictionary has
    /// no entry for that customer, the enum's default value is used for the flag checks.
    /// </summary>
    private Berechtigungen Rechte(decimal kunde) =>
        GetBerechtigungen(usvc.Current.MAID, "Kunden", kunde)
            .GetValueOrDefault(kunde);

    private void CheckLesen(decimal kunde)
    {
        if (!Rechte(kunde).HasFlag(Berechtigungen.Lesen))
            throw new SecurityException("Der Kunde ist nicht lesbar.");
    }

    private void CheckAendern(decimal kunde)
    {
        if (!Rechte(kunde).HasFlag(Berechtigungen.Aendern))
            throw new SecurityException("Der Kunde ist nicht änderbar.");
    }

    /// <summary>
    /// Shared factory for every statement. It opens the inherited connection if it is closed,
    /// enlists the command in the given transaction, and binds each (name, value) pair as a
    /// parameter. A C# null becomes DBNull.Value, so it is sent as SQL NULL. Parameters the SQL
    /// text never references are still added, which lets Druckdaten and SaveKurzanalyse always pass
    /// one fixed set.
    /// </summary>
    private IDbCommand Command(string sql, IDbTransaction? trans = null, params (string name, object? value)[] values)
    {
        if (Connection.State == ConnectionState.Closed)
            Connection.Open();

        IDbCommand cmd = Connection.CreateCommand();
        cmd.CommandText = sql;
        cmd.Transaction = trans;

        foreach ((string name, object? value) in values)
        {
            IDbDataParameter par = cmd.CreateParameter();
            par.ParameterName = name;
            par.Value = value ?? DBNull.Value;
            cmd.Parameters.Add(par);
        }

        return cmd;
    }

    /// <summary>
    /// Runs a read outside any transaction and loads the whole result into a DataTable. The reader
    /// and command are disposed before the caller iterates the rows, and the connection stays open
    /// for the next call.
    /// </summary>
    private DataTable Query(string sql, params (string name, object? value)[] values)
    {
        using IDbCommand cmd = Command(sql, null, values);
        using IDataReader reader = cmd.ExecuteReader();
        DataTable table = new();
        table.Load(reader);
        return table;
    }

    /// <summary>
    /// Returns the first column of the first row: null when there are no rows, and DBNull.Value
    /// when that cell is NULL. Callers convert with both cases in mind, as FuerKunde and
    /// KurzanalyseDruckdaten do.
    /// </summary>
    private object? Scalar(string sql, IDbTransaction? trans = null, params (string name, object? value)[] values)
    {
        using IDbCommand cmd = Command(sql, trans, values);
        return cmd.ExecuteScalar();
    }

    /// <summary>
    /// Write helper whose transaction parameter is not optional, so every change made through it
    /// belongs to a transaction the caller commits or rolls back.
    /// </summary>
    private void Execute(string sql, IDbTransaction trans, params (string name, object? value)[] values)
    {
        using IDbCommand cmd = Command(sql, trans, values);
        cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// Null-tolerant column readers: a database NULL becomes an empty string, 0 or null
    /// respectively, so DTO fields never hold DBNull.
    /// </summary>
    private static string Text(DataRow row, string field) => row.IsNull(field) ? "" : Convert.ToString(row[field])!;
    private static decimal Number(DataRow row, string field) => row.IsNull(field) ? 0 : Convert.ToDecimal(row[field]);
    private static DateTime? Date(DataRow row, string field) => row.IsNull(field) ? null : Convert.ToDateTime(row[field]);

    /// <summary>
    /// Loads one protocol. The login mandant is checked before any query, and the read right once
    /// the customer is known; an unknown ID returns null instead of throwing. The DTO is filled
    /// step by step, and later steps use earlier ones: appointments decode their participants from
    /// Personen, and Kurzanalyse needs the persons, customer and mandant.
    /// </summary>
    public Task<GespraechsprotokollDto?> Load(int id, decimal mandant)
    {
        CheckMandant(mandant);
        DataTable table = Query("SELECT * FROM BER_Beratung WHERE ID=@ID", ("@ID", id));
        if (table.Rows.Count == 0) return Task.FromResult<GespraechsprotokollDto?>(null);

        DataRow beratung = table.Rows[0];
        // The customer is taken from the stored record, not from the caller, so rights are checked
        // for the customer the protocol really belongs to.
        decimal kunde = Number(beratung, "Kunde");
        CheckLesen(kunde);

        // KannAendern tells the client whether Save would pass CheckAendern. It only mirrors the
        // right, and Save checks it again.
        GespraechsprotokollDto dto = new()
        {
            BeratungsID = id,
            KundenID = kunde,
            MandantenID = mandant,
            MitarbeiterID = Number(beratung, "Mitarbeiter"),
            KannAendern = Rechte(kunde).HasFlag(Berechtigungen.Aendern),
            Notizen = Text(beratung, "Notizen"),
            AufgabenFDL = Text(beratung, "AufgabenFDL"),
            AufgabenKunde = Text(beratung, "AufgabenKunde"),
            AufgabenAssistenz = Text(beratung, "AufgabenAssistenz"),
            AufgabenSpezialist = Text(beratung, "AufgabenSpezialist"),
            Folgetermin = Date(beratung, "Folgetermin")
        };

        // The customer's formatted address becomes the first suggested meeting place in
        // BesondereOrte; the current employee's own addresses are appended further down.
        DataRow kundeRow = Query("SELECT Nummer,Name,Vorname,Strasse,Hausnummer,Postleitzahl,Ort FROM Kunden WHERE ID=@KID", ("@KID", kunde)).Rows[0];
        dto.Kundennummer = Text(kundeRow, "Nummer");
        dto.VollerName = (Text(kundeRow, "Vorname") + " " + Text(kundeRow, "Name")).Trim();
        dto.BesondereOrte.Add((Text(kundeRow, "Strasse") + " " + Text(kundeRow, "Hausnummer") + ", " + Text(kundeRow, "Postleitzahl") + " " + Text(kundeRow, "Ort")).Trim());

        // Persons come ordered by PersonArt and then ID, so the household head (PersonArt 1) comes
        // before partner and children, and the order is the same on every load.
        foreach (DataRow row in Query("SELECT ID,Vorname,Name,PersonArt,Geburtsdatum FROM BER_Personen WHERE Kunden=@KID ORDER BY PersonArt,ID", ("@KID", kunde)).Rows)
            dto.Personen.Add(new(Number(row, "ID"), (Text(row, "Vorname") + " " + Text(row, "Name")).Trim(), row.IsNull("PersonArt") ? null : Convert.ToInt32(row["PersonArt"]), Date(row, "Geburtsdatum")));

        // All topics are listed, grouped by the Reihenfolge of their balance sheet. Sparte is kept
        // so Druckdaten can tell whether the customer already holds a contract in that line.
        foreach (DataRow row in Query("SELECT t.ID,t.Bezeichnung,t.Bilanzen,b.Bezeichnung Bilanz,t.Abkuerzung,t.Sparte FROM BilanzThemen t JOIN Bilanzen b ON b.ID=t.Bilanzen ORDER BY b.Reihenfolge,t.ID").Rows)
            dto.Themen.Add(new(Number(row, "ID"), Text(row, "Bezeichnung"), Number(row, "Bilanzen"), Text(row, "Bilanz"), Text(row, "Abkuerzung"), row.IsNull("Sparte") ? null : Convert.ToInt32(row["Sparte"])));

        // Topic status is built in layers: every topic starts as Frei, a BER_Umfasst row raises it
        // to Ausgewaehlt, and a BER_analysiert row raises it to Analysiert. The analysed pass must
        // run last to win. Save writes rows in both tables for an analysed topic, so the status
        // survives a round trip.
        foreach (GPThemaDto thema in dto.Themen) dto.Themenstatus[thema.ID] = GPThemenstatus.Frei;
        foreach (DataRow row in Query("SELECT Thema FROM BER_Umfasst WHERE Beratung=@ID", ("@ID", id)).Rows)
            dto.Themenstatus[Number(row, "Thema")] = GPThemenstatus.Ausgewaehlt;
        foreach (DataRow row in Query("SELECT Thema FROM BER_analysiert WHERE Beratung=@ID", ("@ID", id)).Rows)
            dto.Themenstatus[Number(row, "Thema")] = GPThemenstatus.Analysiert;

        // The topic links of all appointments in the protocol are read with one query and matched
        // to each appointment in memory below.
        DataTable verknuepfungen = Query("SELECT x.BER_Termin,x.BilanzThemen FROM BER_thematisiert x JOIN BER_Termin t ON t.ID=x.BER_Termin WHERE t.Beratung=@ID", ("@ID", id));
        // Appointments arrive newest first, with ID as the tie-breaker for equal times.
        foreach (DataRow row in Query("SELECT * FROM BER_Termin WHERE Beratung=@ID ORDER BY Zeit DESC,ID DESC", ("@ID", id)).Rows)
        {
            // Teilnehmer is a bit mask over PersonArt, where bit (PersonArt - 1) marks a
            // participant. Mask 5 (bits 0 and 2) selects the persons with PersonArt 1 and 3.
            // Persons outside PersonArt 1 to 31 are never decoded as participants.
            int mask = Convert.ToInt32(row["Teilnehmer"]);
            GPTerminDto termin = new()
            {
                ID = Convert.ToInt32(row["ID"]),
                Zeit = Convert.ToDateTime(row["Zeit"]),
                Ort = Text(row, "Ort"),
                Berater = Number(row, "Berater"),
                Beisitzer = row.IsNull("Beisitzer") ? null : Number(row, "Beisitzer"),
                Anlass = Convert.ToByte(row["Anlass"]),
                Kontaktart = Convert.ToByte(row["Kontaktart"]),
                SonstigerAnlass = Text(row, "SonstigerAnlass"),
                Weitere = Text(row, "Weitere"),
                SMS = row.IsNull("SMS") ? null : Text(row, "SMS"),
                TeilnehmerIDs = dto.Personen.Where(p => p.PersonArt is > 0 and <= 31 && (mask & (1 << (p.PersonArt!.Value - 1))) != 0).Select(p => p.ID).ToList(),
                ThemenIDs = verknuepfungen.AsEnumerable().Where(r => Convert.ToInt32(r["BER_Termin"]) == Convert.ToInt32(row["ID"])).Select(r => Number(r, "BilanzThemen")).ToList()
            };
            dto.Termine.Add(termin);
        }

        // Builds the list of allowed mandants. If the login mandant's Art is not 'Extern', it is
        // every mandant of Art 'Vertrieb' plus the login mandant itself; otherwise only the login
        // mandant. A NULL Art behaves like 'Extern', because the comparison yields unknown. The
        // list filters assessors below and document packages in Pakete. It travels to SQL as a
        // comma-separated string that STRING_SPLIT and TRY_CAST turn back into decimals.
        List<decimal> mandanten = Query("SELECT ID FROM Mandanten WHERE ((SELECT Art FROM Mandanten WHERE ID=@MID)<>'Extern' AND Art='Vertrieb') OR ID=@MID ORDER BY Name", ("@MID", mandant)).AsEnumerable().Select(r => Number(r, "ID")).ToList();
        // Here @MID is the current employee's MAID, not the mandant. A row whose BID is the
        // current employee feeds the adviser list, and a row whose Mandant is allowed feeds the
        // assessor list; one row can feed both. TryAdd keeps the first name seen per employee.
        // Addresses on the current employee's own rows are added as meeting places, without
        // duplicates.
        foreach (DataRow row in Query("SELECT DISTINCT MID,Name,Vorname,Nummer,Mandant,BID,Adresse FROM BER_Berater WHERE BID=@MID OR Mandant IN (SELECT TRY_CAST(value AS decimal(18,0)) FROM STRING_SPLIT(@Mandanten,',')) ORDER BY Name,Vorname", ("@MID", usvc.Current.MAID), ("@Mandanten", string.Join(',', mandanten))).Rows)
        {
            decimal mid = Number(row, "MID");
            string name = (Text(row, "Name") + ", " + Text(row, "Vorname") + " (" + Text(row, "Nummer") + ")").Trim();
            if (Number(row, "BID") == usvc.Current.MAID) dto.Berater.TryAdd(mid, name);
            if (mandanten.Contains(Number(row, "Mandant"))) dto.Beisitzer.TryAdd(mid, name);
            if (mid == usvc.Current.MAID && Text(row, "Adresse").Length > 0 && !dto.BesondereOrte.Contains(Text(row, "Adresse"))) dto.BesondereOrte.Add(Text(row, "Adresse"));
        }
        // Der bisher gespeicherte Berater darf nicht durch einen Mandantenfilter aus dem Protokoll verschwinden.
        foreach (GPTerminDto termin in dto.Termine)
        {
            // Null assessors are skipped. Validate checks submitted Berater and Beisitzer against
            // these two dictionaries. Without this step, saving an unchanged appointment whose
            // employee the filters no longer return would fail.
            foreach (decimal mitarbeiter in new[] { termin.Berater, termin.Beisitzer }.Where(v => v != null).Select(v => v!.Value))
            {
                if (!dto.Beisitzer.ContainsKey(mitarbeiter))
                {
                    DataRow person = Query("SELECT Name,Vorname,Nummer FROM Mitarbeiter WHERE ID=@MID", ("@MID", mitarbeiter)).Rows[0];
                    string name = (Text(person, "Vorname") + " " + Text(person, "Name") + " (" + Text(person, "Nummer") + ")").Trim();
                    dto.Beisitzer[mitarbeiter] = name;
                    dto.Berater.TryAdd(mitarbeiter, name);
                }
                // A stored adviser from the allowed mandants is already an assessor, but must be an adviser too.
                if (mitarbeiter == termin.Berater) dto.Berater.TryAdd(mitarbeiter, dto.Beisitzer[mitarbeiter]);
            }
        }
        // Business e-mail addresses for the adviser list. Rows come newest ID first and TryAdd
        // keeps the first one, so each adviser gets their most recent address.
        foreach (DataRow row in Query("SELECT Mitarbeiter,Nummer FROM MAKommunikation WHERE Art='E-Mail geschäftlich' AND Mitarbeiter IN(SELECT TRY_CAST(value AS decimal(18,0)) FROM STRING_SPLIT(@IDs,',')) ORDER BY ID DESC", ("@IDs", string.Join(',', dto.Berater.Keys))).Rows)
            dto.BeraterEmails.TryAdd(Number(row, "Mitarbeiter"), Text(row, "Nummer"));

        // Text blocks of the login mandant and of mandant 624 are merged by Name. For equal names,
        // ABS(Mandanten-@MID) sorts the login mandant's own block first (distance 0), and the
        // first-wins check keeps it. Blocks with an empty name are excluded.
        foreach (DataRow row in Query("SELECT ID,Name,HTMLBaustein FROM HTMLBausteine WHERE Mandanten IN(624,@MID) AND Name<>'' ORDER BY Name,ABS(Mandanten-@MID)", ("@MID", mandant)).Rows)
            if (!dto.Textbausteine.Any(b => b.Name == Text(row, "Name")))
                dto.Textbausteine.Add(new(Number(row, "ID"), Text(row, "Name"), Text(row, "HTMLBaustein")));

        // Proposals come from this customer's BER_Vertraege rows. Vorschlag later accepts status
        // changes only for VIDs found there.
        foreach (DataRow row in Query("SELECT VID,Sparte,VP,Gesellschaft,Beitrag,Zahlweise,Beginndatum,Endedatum FROM BER_Vertraege WHERE Kunden=@KID", ("@KID", kunde)).Rows)
            dto.Vorschlaege.Add(new(Number(row, "VID"), Text(row, "Sparte"), Text(row, "Gesellschaft"), Text(row, "VP"), Number(row, "Beitrag"), Text(row, "Zahlweise"), Date(row, "Beginndatum"), Date(row, "Endedatum")));

        // Mobile and e-mail contacts of the customer; Person is 0 when an entry is not tied to a
        // person. Validate accepts a new SMS number only if it equals one of the Handy entries
        // collected here.
        foreach (DataRow row in Query("SELECT ISNULL(k.Person,0) Person,ISNULL(p.Vorname,'')+' '+ISNULL(p.Name,'') Name,k.Art,k.Nummer FROM KUKommunikation k LEFT JOIN Person p ON p.ID=k.Person WHERE k.Kunden=@KID AND (k.Art LIKE 'Handy%' OR k.Art LIKE 'E-Mail%') ORDER BY k.Art,k.ID", ("@KID", kunde)).Rows)
            dto.Kontakte.Add(new(Number(row, "Person"), Text(row, "Name").Trim(), Text(row, "Art"), Text(row, "Nummer")));

        // Both derived parts need the finished DTO: Pakete uses the allowed mandants, and
        // Kurzanalyse uses the persons, customer and mandant. All work runs synchronously and the
        // result comes back as a completed task.
        dto.Dokumentpakete = Pakete(mandanten);
        dto.Kurzanalyse = Kurzanalyse(dto);
        return Task.FromResult<GespraechsprotokollDto?>(dto);
    }

    /// <summary>
    /// Returns the customer's latest protocol and creates an empty one when none exists. The plain
    /// lookup needs no transaction when a record exists. Creating requires the change right and
    /// repeats the lookup under a serializable transaction with UPDLOCK and HOLDLOCK, so two
    /// concurrent first calls for the same customer yield a single record.
    /// </summary>
    public async Task<GespraechsprotokollDto> FuerKunde(decimal kunde, decimal mandant)
    {
        CheckMandant(mandant);
        CheckLesen(kunde);
        var vorhanden = Query("SELECT TOP 1 ID FROM BER_Beratung WHERE Kunde=@KID ORDER BY ID DESC", ("@KID", kunde));
        int id;
        if (vorhanden.Rows.Count != 0)
        {
            id = Convert.ToInt32(vorhanden.Rows[0][0]);
        }
        else
        {
            CheckAendern(kunde);
            using IDbTransaction trans = Connection.BeginTransaction(IsolationLevel.Serializable);
            try
            {
                // With no row, Scalar returns null and Convert.ToInt32 makes it 0, which selects
                // the insert branch. SCOPE_IDENTITY returns the new ID as a decimal, which is
                // converted the same way.
                id = Convert.ToInt32(Scalar("SELECT TOP 1 ID FROM BER_Beratung WITH(UPDLOCK,HOLDLOCK) WHERE Kunde=@KID ORDER BY ID DESC", trans, ("@KID", kunde)));
                if (id == 0) id = Convert.ToInt32(Scalar("INSERT BER_Beratung(Kunde,Mitarbeiter,Username,Updatedatum) VALUES(@KID,@MID,@User,GETDATE()); SELECT SCOPE_IDENTITY()", trans,
                    ("@KID", kunde), ("@MID", usvc.Current.MAID), ("@User", usvc.Current.Username)));
                trans.Commit();
            }
            catch { trans.Rollback(); throw; }
        }
        // Load repeats the mandant and read checks. The record exists at this point, so Load does
        // not return null here.
        return (await Load(id, mandant))!;
    }

    /// <summary>
    /// Saves a protocol in a fixed order. First it loads the stored state, which also checks
    /// mandant and read right. It then checks the change right, confirms the customer ID is
    /// unchanged, and validates the DTO against the stored state. Everything is then written in one
    /// transaction; on any exception the transaction is rolled back and the exception rethrown, so
    /// no partial protocol is stored.
    /// </summary>
    public async Task<GespraechsprotokollDto> Save(GespraechsprotokollDto dto)
    {
        GespraechsprotokollDto saved = await Load(dto.BeratungsID, dto.MandantenID) ?? throw new ValidationException(nameof(dto.BeratungsID), "Diese Beratung existiert nicht.");
        CheckAendern(saved.KundenID);
        if (dto.KundenID != saved.KundenID) throw new ValidationException(nameof(dto.KundenID), "Die Beratung gehört zu einem anderen Kunden.");
        Validate(dto, saved);

        using IDbTransaction trans = Connection.BeginTransaction();
        try
        {
            Execute("UPDATE BER_Beratung SET Notizen=@Notizen,AufgabenFDL=@FDL,AufgabenKunde=@Kunde,AufgabenAssistenz=@Assistenz,AufgabenSpezialist=@Spezialist,Folgetermin=@Folge,Username=@User,Updatedatum=GETDATE() WHERE ID=@ID", trans,
                ("@ID", dto.BeratungsID), ("@Notizen", dto.Notizen), ("@FDL", dto.AufgabenFDL), ("@Kunde", dto.AufgabenKunde), ("@Assistenz", dto.AufgabenAssistenz),
                ("@Spezialist", dto.AufgabenSpezialist), ("@Folge", dto.Folgetermin), ("@User", usvc.Current.Username));

            // Topic state is replaced as a whole: both link tables are cleared and rebuilt. An
            // Ausgewaehlt topic gets one BER_Umfasst row, and an Analysiert topic gets a row in
            // each table. Topics missing from the DTO end up Frei.
            Execute("DELETE FROM BER_Umfasst WHERE Beratung=@ID; DELETE FROM BER_analysiert WHERE Beratung=@ID", trans, ("@ID", dto.BeratungsID));
            foreach (var thema in dto.Themenstatus)
            {
                if (thema.Value != GPThemenstatus.Frei)
                    Execute("INSERT BER_Umfasst(Beratung,Thema) VALUES(@ID,@Thema)", trans, ("@ID", dto.BeratungsID), ("@Thema", thema.Key));
                if (thema.Value == GPThemenstatus.Analysiert)
                    Execute("INSERT BER_analysiert(Beratung,Thema) VALUES(@ID,@Thema)", trans, ("@ID", dto.BeratungsID), ("@Thema", thema.Key));
            }

            // Appointments are inserted or updated but never deleted here, so an appointment
            // missing from the DTO stays in the database.
            foreach (GPTerminDto termin in dto.Termine)
            {
                // Encodes participants as the inverse of Load: each person adds bit (PersonArt -
                // 1), so PersonArt 1 and 2 give 1 | 2 = 3. Distinct and the OR make duplicate IDs
                // harmless. Single finds exactly one person, because Validate has already required
                // each ID to be a saved person with PersonArt 1 to 31.
                int maske = termin.TeilnehmerIDs.Distinct().Select(id => saved.Personen.Single(p => p.ID == id).PersonArt!.Value).Aggregate(0, (sum, art) => sum | (1 << (art - 1)));
                (string name, object? value)[] parameter = [("@ID", termin.ID), ("@Beratung", dto.BeratungsID), ("@Zeit", termin.Zeit), ("@Ort", termin.Ort), ("@Berater", termin.Berater), ("@Beisitzer", termin.Beisitzer), ("@Teilnehmer", maske), ("@Anlass", termin.Anlass), ("@Kontaktart", termin.Kontaktart), ("@SonstigerAnlass", termin.SonstigerAnlass), ("@Weitere", termin.Weitere), ("@SMS", termin.SMS), ("@User", usvc.Current.Username)];
                // An ID of 0 or less marks a new appointment. The inserted identity is written
                // back into the DTO, so the topic links below and the caller see the real ID. The
                // update also filters by Beratung, so it only ever touches appointments of this
                // protocol.
                if (termin.ID <= 0)
                    termin.ID = Convert.ToInt32(Scalar("INSERT BER_Termin(Beratung,Zeit,Ort,Berater,Beisitzer,Teilnehmer,Anlass,Kontaktart,SonstigerAnlass,Weitere,SMS,Username,Updatedatum) VALUES(@Beratung,@Zeit,@Ort,@Berater,@Beisitzer,@Teilnehmer,@Anlass,@Kontaktart,@SonstigerAnlass,@Weitere,@SMS,@User,GETDATE()); SELECT SCOPE_IDENTITY()", trans, parameter));
                else Execute("UPDATE BER_Termin SET Zeit=@Zeit,Ort=@Ort,Berater=@Berater,Beisitzer=@Beisitzer,Teilnehmer=@Teilnehmer,Anlass=@Anlass,Kontaktart=@Kontaktart,SonstigerAnlass=@SonstigerAnlass,Weitere=@Weitere,SMS=@SMS,Username=@User,Updatedatum=GETDATE() WHERE ID=@ID AND Beratung=@Beratung", trans, parameter);

                // An appointment's topic links are replaced, not merged, and Distinct keeps the
                // same pair from being inserted twice.
                Execute("DELETE BER_thematisiert WHERE BER_Termin=@ID", trans, ("@ID", termin.ID));
                foreach (decimal th in termin.ThemenIDs.Distinct())
                    Execute("INSERT BER_thematisiert(BER_Termin,BilanzThemen) VALUES(@ID,@Thema)", trans, ("@ID", termin.ID), ("@Thema", th));
            }

            // The short analysis is written in the same transaction, so a failure there also rolls
            // back the protocol changes.
            SaveKurzanalyse(dto, trans);
            trans.Commit();
        }
        catch { trans.Rollback(); throw; }

        // The protocol is reloaded to return new IDs and current lists, but its Kurzanalyse is
        // then replaced by the submitted one. SaveKurzanalyse stores only wishes, retirement year
        // and goals, and Kurzanalyse does not read asset and liability values from the database. A
        // reloaded analysis would therefore lose them.
        GespraechsprotokollDto result = (await Load(dto.BeratungsID, dto.MandantenID))!;
        result.Kurzanalyse = dto.Kurzanalyse;
        return result;
    }

    /// <summary>
    /// Checks a submitted DTO against the stored state Save loaded. Every referenced topic,
    /// appointment, employee, person, wish kind, analysed person and goal kind must exist in that
    /// state. The first violation throws a ValidationException.
    /// </summary>
    private static void Validate(GespraechsprotokollDto dto, GespraechsprotokollDto saved)
    {
        if (dto.Themenstatus.Any(thema => !saved.Themen.Any(t => t.ID == thema.Key) || !Enum.IsDefined(thema.Value)))
            throw new ValidationException("Themenstatus", "Unbekanntes Thema oder unbekannter Themenstatus.");
        // Duplicate IDs are rejected. This allows only one new appointment with ID 0 per save;
        // several new ones need distinct non-positive IDs.
        if (dto.Termine.Select(t => t.ID).Distinct().Count() != dto.Termine.Count)
            throw new ValidationException("Termine", "Ein Termin wurde mehrfach übermittelt.");
        foreach (GPTerminDto termin in dto.Termine)
        {
            if (termin.ID > 0 && !saved.Termine.Any(s => s.ID == termin.ID)) throw new ValidationException("Termine", "Dieser Termin gehört nicht zur Beratung.");
            // Anlass and Kontaktart are indexes into GPTerminDto's name arrays, so each must be
            // below its array's length; both are bytes and cannot be negative.
            if (termin.Ort.Length > 200 || termin.SonstigerAnlass.Length > 200 || termin.Anlass >= GPTerminDto.Anlassnamen.Length || termin.Kontaktart >= GPTerminDto.Kontaktarten.Length)
                throw new ValidationException("Termine", "Bitte die Terminangaben prüfen (Ort und Anlass höchstens 200 Zeichen).");
            // Advisers and assessors must come from the lists Load built, including the stored
            // employees added there.
            if (!saved.Berater.ContainsKey(termin.Berater) || (termin.Beisitzer is not null && !saved.Beisitzer.ContainsKey(termin.Beisitzer.Value))) throw new ValidationException("Termine", "Bitte einen zulässigen Berater und Beisitzer auswählen.");
            if (termin.TeilnehmerIDs.Any(id => !saved.Personen.Any(p => p.ID == id && p.PersonArt is > 0 and <= 31)) || termin.ThemenIDs.Any(id => !saved.Themen.Any(p => p.ID == id)))
                throw new ValidationException("Termine", "Teilnehmer oder Thema gehört nicht zu dieser Beratung.");
            // An SMS reminder is only checked when it is new or changed for this appointment, so
            // an unchanged value passes even for a past appointment. A new value needs an
            // appointment more than one day ahead and must equal the number of one of the
            // customer's Handy contacts.
            if (!string.IsNullOrEmpty(termin.SMS) && !saved.Termine.Any(s => s.ID == termin.ID && s.SMS == termin.SMS) && (termin.Zeit.AddDays(-1) <= DateTime.Now || !saved.Kontakte.Any(k => k.Art.StartsWith("Handy") && k.Wert == termin.SMS)))
                throw new ValidationException("SMS", "Eine SMS-Erinnerung benötigt eine vorhandene Mobilnummer und einen Termin mindestens einen Tag in der Zukunft.");
        }
        // Each wish must reference a kind Load offered, and priorities must lie between 0 and 6,
        // the same range used for goals.
        foreach (GPWunsch wunsch in dto.Kurzanalyse.Wuensche)
            if (!saved.Kurzanalyse.Wuensche.Any(w => w.ArtID == wunsch.ArtID) || wunsch.Prioritaet is < 0 or > 6) throw new ValidationException("Kurzanalyse", "Bitte Wunsch und Priorität prüfen.");
        foreach (GPVersorgungPerson person in dto.Kurzanalyse.Personen)
        {
            // Goal kinds must be in Zielspalten, because SaveKurzanalyse looks up each kind with
            // Single and builds column names from the entry it finds.
            if (!saved.Kurzanalyse.Personen.Any(s => s.PersonID == person.PersonID) || person.Ziele.Any(z => !Zielspalten.Any(s => s.Art == z.Art) || z.Prioritaet is < 0 or > 6))
                throw new ValidationException("Kurzanalyse", "Unbekannte Person, unbekanntes Versorgungsziel oder ungültige Priorität.");
        }
    }

    /// <summary>
    /// Changes the status of one proposal through the stored procedure NeuerStatus, effective
    /// today. Only the statuses 'Berechnung' and 'nzg' are accepted, and the VID must belong to the
    /// protocol customer's BER_Vertraege rows. The call runs outside any transaction.
    /// </summary>
    public Task Vorschlag(int beratung, GPVorschlagsaenderung aenderung)
    {
        // The customer is read from the protocol record, so the change right is checked for the
        // customer the proposal must belong to.
        decimal kunde = Number(Query("SELECT Kunde FROM BER_Beratung WHERE ID=@ID", ("@ID", beratung)).Rows[0], "Kunde");
        CheckAendern(kunde);
        if (aenderung.Status is not ("Berechnung" or "nzg") || Query("SELECT VID FROM BER_Vertraege WHERE Kunden=@KID AND VID=@VID", ("@KID", kunde), ("@VID", aenderung.VertragsID)).Rows.Count == 0)
            throw new ValidationException("Vorschlag", "Dieser Vorschlag kann hier nicht geändert werden.");
        using IDbCommand cmd = Command("NeuerStatus", null, ("@VID", aenderung.VertragsID), ("@NeuerStatus", aenderung.Status), ("@GueltigAb", DateTime.Today));
        cmd.CommandType = CommandType.StoredProcedure;
        cmd.ExecuteNonQuery();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Builds the document packages of the allowed mandants with three queries rather than one per
    /// package. The packages, their templates and the templates' graphics are joined in memory by
    /// DP_DokPack and DP_Vorlage IDs. Where keeps row order, so the SQL ordering carries over into
    /// the lists: Reihenfolge and Bezeichnung, then Position, then graphic ID.
    /// </summary>
    private List<GPDokumentpaket> Pakete(List<decimal> mandanten)
    {
        (string name, object? value) parameter = ("@Mandanten", string.Join(',', mandanten));
        DataTable pakete = Query("SELECT * FROM DP_DokPack WHERE Mandanten IN(SELECT TRY_CAST(value AS decimal(18,0)) FROM STRING_SPLIT(@Mandanten,',')) ORDER BY Reihenfolge,Bezeichnung", parameter);
        DataTable vorlagen = Query("SELECT p.DP_DokPack,v.ID,v.Bezeichnung,v.Dateiname,v.ExklusivDrucken,p.optional,p.fuellen,p.fuellen_optional FROM DP_DokPackVorlagen p JOIN DP_Vorlage v ON v.ID=p.DP_Vorlage JOIN DP_DokPack d ON d.ID=p.DP_DokPack WHERE d.Mandanten IN(SELECT TRY_CAST(value AS decimal(18,0)) FROM STRING_SPLIT(@Mandanten,',')) ORDER BY p.Position,v.ID", parameter);
        DataTable grafiken = Query("SELECT DISTINCT x.DP_Vorlage,g.ID,g.Bezeichnung FROM DP_VorlagenGrafiken x JOIN DP_Grafik g ON g.ID=x.DP_Grafik JOIN DP_DokPackVorlagen p ON p.DP_Vorlage=x.DP_Vorlage JOIN DP_DokPack d ON d.ID=p.DP_DokPack WHERE d.Mandanten IN(SELECT TRY_CAST(value AS decimal(18,0)) FROM STRING_SPLIT(@Mandanten,',')) ORDER BY g.ID", parameter);
        List<GPDokumentpaket> result = new();
        foreach (DataRow row in pakete.Rows)
        {
            GPDokumentpaket paket = new() { ID = Convert.ToInt32(row["ID"]), Bezeichnung = Text(row, "Bezeichnung"), Beschreibung = Text(row, "Beschreibung"), HtmlFooter = Text(row, "HtmlFooter") };
            foreach (DataRow vorlageRow in vorlagen.AsEnumerable().Where(v => Convert.ToInt32(v["DP_DokPack"]) == paket.ID))
            {
                GPVorlage vorlage = new()
                {
                    ID = Convert.ToInt32(vorlageRow["ID"]),
                    Bezeichnung = Text(vorlageRow, "Bezeichnung"),
                    Dateiname = Text(vorlageRow, "Dateiname"),
                    Optional = Convert.ToBoolean(vorlageRow["optional"]),
                    Fuellen = Convert.ToBoolean(vorlageRow["fuellen"]),
                    FuellenOptional = Convert.ToBoolean(vorlageRow["fuellen_optional"]),
                    ExklusivDrucken = Convert.ToBoolean(vorlageRow["ExklusivDrucken"])
                };
                // A graphic linked to a template through several packages is listed only once per
                // template, because the graphics query is DISTINCT over template and graphic.
                vorlage.Grafiken = grafiken.AsEnumerable().Where(g => Convert.ToInt32(g["DP_Vorlage"]) == vorlage.ID).Select(g => Text(g, "Bezeichnung")).ToList();
                paket.Vorlagen.Add(vorlage);
            }
            result.Add(paket);
        }
        return result;
    }

    /// <summary>
    /// Stores a PDF as a DMS document linked to the protocol. The stored protocol's customer must
    /// match the DTO's, and the change right is required. The document row gets a SHA-512 hash of
    /// the bytes and a new GUID, and the relation row pointing at BER_Beratung gets its own GUID.
    /// Both inserts share one transaction and become visible together at Commit.
    /// </summary>
    public Task<decimal> DmsSpeichern(GespraechsprotokollDto dto, string titel, byte[] pdf)
    {
        CheckMandant(dto.MandantenID);
        decimal kunde = Convert.ToDecimal(Scalar("SELECT Kunde FROM BER_Beratung WHERE ID=@ID", null, ("@ID", dto.BeratungsID)));
        if (kunde != dto.KundenID) throw new SecurityException("Diese Beratung gehört zu einem anderen Kunden.");
        CheckAendern(kunde);

        using DbTransaction trans = Connection.BeginTransaction();
        decimal did = Convert.ToDecimal(Scalar("INSERT INTO DMS_Dokument(Bezeichnung,Content,Hash,Username,Updatedatum,Mimetyp,Extension,Signiert,Kennzeichen) VALUES(@Titel,@Content,@Hash,@User,GETDATE(),'application/pdf','pdf',0,@Kz); SELECT SCOPE_IDENTITY()", trans,
            ("@Titel", titel), ("@Content", pdf), ("@Hash", SHA512.HashData(pdf)), ("@User", usvc.Current.Username), ("@Kz", Guid.NewGuid())));
        Execute("INSERT INTO DMS_Relation(Dokument,Relation,Pointer,UpdateDatum,Bezeichnung,Erstellt,Autor,Dokumenttyp,Kennzeichen) VALUES(@DID,'BER_Beratung',@ID,GETDATE(),@Titel,GETDATE(),@User,0,@Kz)", trans,
            ("@DID", did), ("@ID", dto.BeratungsID), ("@Titel", titel), ("@User", usvc.Current.Username), ("@Kz", Guid.NewGuid()));
        trans.Commit();
        return Task.FromResult(did);
    }

    /// <summary>
    /// Builds the flat field dictionary for printing one appointment of the protocol. Keys are
    /// case-insensitive and later writes overwrite earlier ones, so the order of the steps decides
    /// which value a shared name ends with. Database NULLs are stored as empty strings. The
    /// appointment ID must exist in the DTO, or Single throws.
    /// </summary>
    public Dictionary<string, object?> Druckdaten(GespraechsprotokollDto dto, int termin)
    {
        CheckMandant(dto.MandantenID);
        // Every query below uses dto.KundenID, so it must match the customer stored for the
        // protocol before anything is read.
        if (Number(Query("SELECT Kunde FROM BER_Beratung WHERE ID=@ID", ("@ID", dto.BeratungsID)).Rows[0], "Kunde") != dto.KundenID) throw new SecurityException("Diese Beratung gehört zu einem anderen Kunden.");
        CheckLesen(dto.KundenID);
        GPTerminDto t = dto.Termine.Single(dt => dt.ID == termin);
        Dictionary<string, object?> d = new(StringComparer.OrdinalIgnoreCase);
        // Each print query adds the columns of its first row, with the appointment's date as
        // @Termin and its adviser as @MID. MandantName from the adviser query is overwritten by
        // the Mandanten query that follows.
        foreach (string sql in Druckabfragen) FillDruckdaten(d, Query(sql, ("@KID", dto.KundenID), ("@Termin", t.Zeit.Date), ("@MID", t.Berater), ("@Mandant", dto.MandantenID)));

        FillDruckdaten(d, Query("SELECT Name Mandant,Name MandantName,Logoname LogoName FROM Mandanten WHERE ID=@MID", ("@MID", dto.MandantenID)));
        FillDruckdaten(d, Query("SELECT Name FDLNachname,Vorname FDLVorname FROM Mitarbeiter WHERE ID=@MID", ("@MID", t.Berater)));
        DataRow k = Query("SELECT Strasse,Hausnummer,Postleitzahl,Ort,Typ FROM Kunden WHERE ID=@KID", ("@KID", dto.KundenID)).Rows[0];
        foreach (string feld in new[] { "Strasse", "Hausnummer", "Postleitzahl", "Ort" }) d["Kunde" + feld] = Text(k, feld);
        // The customer type decides the wording: households print 'Kunde' and 'Kunden', every
        // other type 'Firma' and 'Firmen'.
        d["KundenBezeichnung"] = d["KundenBezeichnungE"] = (KundenTyp)Convert.ToInt32(k["Typ"]) == KundenTyp.Haushalt ? "Kunde" : "Firma";
        d["KundenBezeichnungM"] = (KundenTyp)Convert.ToInt32(k["Typ"]) == KundenTyp.Haushalt ? "Kunden" : "Firmen";
        // 'und' is set only when the first print query produced a non-empty partner surname;
        // otherwise the field is empty.
        d["Und"] = (d.GetValueOrDefault("PartnerNachname") is { } partner && partner.ToString()?.Length > 0) ? "und" : "";
        d["TerminID"] = t.ID;
        d["BeratungsID"] = dto.BeratungsID;
        d["Kundennummer"] = dto.Kundennummer;
        d["GPTyp"] = "Termin";
        d["AufgabenFDL"] = dto.AufgabenFDL;
        d["AufgabenKunde"] = dto.AufgabenKunde;
        d["AufgabenAssistenz"] = dto.AufgabenAssistenz;
        d["AufgabenSpezialist"] = dto.AufgabenSpezialist;
        d["Inhalt"] = d["ThemenFolgegespraech"] = dto.Notizen;
        // BI holds HTML: the notes under a fixed heading, then one h3 section per non-blank task
        // text, in the order FDL, Kunde, Assistenz, Spezialist.
        d["BI"] = "<h2>Gesprächsinhalt</h2>" + dto.Notizen + string.Concat(new[] { ("Aufgaben FDL", dto.AufgabenFDL), ("Aufgaben Kunde", dto.AufgabenKunde), ("Aufgaben Assistenz", dto.AufgabenAssistenz), ("Aufgaben Spezialist", dto.AufgabenSpezialist) }.Where(a => !string.IsNullOrWhiteSpace(a.Item2)).Select(a => $"<h3>{a.Item1}</h3>{a.Item2}"));
        d["Folgetermin"] = dto.Folgetermin ?? (object)"";
        d["ProtokollDatum"] = t.Zeit;
        d["ProtokollUhrzeitVon"] = t.Zeit;
        // The end time is always one hour after the start, because an appointment stores only its
        // start.
        d["ProtokollUhrzeitBis"] = d["Uhrbis"] = t.Zeit.AddHours(1);
        // An Anlass of 7 prints the free text SonstigerAnlass; any other value indexes
        // Anlassnamen, and Validate keeps it within that array.
        d["Anlass"] = d["ProtokollGespraechsAnlass"] = t.Anlass == 7 ? t.SonstigerAnlass : GPTerminDto.Anlassnamen[t.Anlass];
        d["ProtokollOrtBeratung"] = d["Adresse"] = t.Ort;
        // ProtokollOrt keeps only the place name: the text after the first comma, without a
        // leading 4- or 5-digit postcode, so 'A 1, 12345 B' becomes 'B'. Without a comma the whole
        // Ort is used.
        var ort = Regex.Match(t.Ort, @"^.*?,\s*(?:\d{4,5}\s+)?(.+)$");
        d["ProtokollOrt"] = ort.Success ? ort.Groups[1].Value : t.Ort;
        // Participants in print order: the selected persons, then the adviser from the FDL name
        // fields set above, then the assessor, then the free-text further participants. The PDF
        // field is a plain comma list. The HTML field encodes each name and separates them with
        // line breaks.
        List<string> teilnehmer = dto.Personen.Where(p => t.TeilnehmerIDs.Contains(p.ID)).Select(p => p.Name).ToList();
        teilnehmer.Add((d.GetValueOrDefault("FDLVorname")?.ToString() + " " + d.GetValueOrDefault("FDLNachname")?.ToString()).Trim());
        if (t.Beisitzer is { } mitarbeiter)
        {
            DataRow person = Query("SELECT Name,Vorname FROM Mitarbeiter WHERE ID=@MID", ("@MID", mitarbeiter)).Rows[0];
            string name = (Text(person, "Vorname") + " " + Text(person, "Name")).Trim();
            teilnehmer.Add(name);
            d["Teamleiter"] = name;
        }
        if (t.Weitere.Length > 0) teilnehmer.Add(t.Weitere);
        d["ProtokollGespraechsteilnehmerPdf"] = string.Join(", ", teilnehmer);
        d["ProtokollGespraechsteilnehmer"] = string.Join(", <br />", teilnehmer.Select(WebUtility.HtmlEncode));

        // Goal settings for the household head and partner. Here the head's prefix is
        // 'Interessent', not 'Haushaltsvorstand', and every column of the row becomes a field.
        // With several rows for one PersonArt, the last row wins.
        foreach (DataRow row in Query("SELECT v.Verfuegbarkeit,v.Kapitalwahl Kapitalwahlrecht,v.Flexibilitaet Zugriffsschutz,v.Todesfallleistung_Leistung Bezugsberechtigte,v.Steuervorteil Steuervorteile,v.TopPrioritaet,p.PersonArt FROM Versorgungsziele v JOIN Person p ON p.ID=v.Person WHERE p.Kunden=@KID AND p.PersonArt IN(1,2)", ("@KID", dto.KundenID)).Rows)
        {
            string praefix = Number(row, "PersonArt") == 2 ? "Partner" : "Interessent";
            foreach (DataColumn feld in row.Table.Columns) d[praefix + feld.ColumnName] = row.IsNull(feld) ? "" : row[feld];
        }
        // Current third-party contracts are numbered from 0 in ID order, as
        // Fremdvertrag0Beschreibung, Fremdvertrag0VSNR, Fremdvertrag1Beschreibung and so on.
        DataTable fremdvertraege = Query("SELECT v.Policenummer VSNR,p.Langbezeichnung+' / '+ISNULL(g.Kurzbezeichnung,'') Beschreibung FROM Vertraege v JOIN Produkte p ON p.ID=v.Produkte LEFT JOIN Gesellschaften g ON g.ID=p.Gesellschaften WHERE v.Kunden=@KID AND EXISTS(SELECT 1 FROM Vertragsstatus s WHERE s.Vertraege=v.ID AND s.Status='Fremdvertrag' AND GETDATE() BETWEEN s.Datum AND s.Gueltigbis) ORDER BY v.ID", ("@KID", dto.KundenID));
        for (int i = 0; i < fremdvertraege.Rows.Count; i++)
        {
            d[$"Fremdvertrag{i}Beschreibung"] = Text(fremdvertraege.Rows[i], "Beschreibung");
            d[$"Fremdvertrag{i}VSNR"] = Text(fremdvertraege.Rows[i], "VSNR");
        }
        // Sparten IDs in which the customer holds at least one contract whose current status is in
        // the 'Vertrag' group or is 'Fremdvertrag'; these feed each topic's Vorhanden field.
        HashSet<int> vorhandeneSparten = Query("SELECT DISTINCT s.ID FROM Vertraege v JOIN Produkte p ON p.ID=v.Produkte JOIN Sparten s ON s.Art=p.Sparte WHERE v.Kunden=@KID AND EXISTS(SELECT 1 FROM Vertragsstatus x JOIN Vertragsstati a ON a.Art=x.Status WHERE x.Vertraege=v.ID AND GETDATE() BETWEEN x.Datum AND x.Gueltigbis AND (a.Gruppe='Vertrag' OR x.Status='Fremdvertrag'))", ("@KID", dto.KundenID)).AsEnumerable().Select(r => Convert.ToInt32(r[0])).ToHashSet();
        foreach (GPThemaDto thema in dto.Themen)
        {
            // Topic names become field prefixes: umlauts and ß are transliterated, spaces become
            // underscores, and slashes and hyphens are dropped, so 'Ä b/c-d' becomes 'Ae_bcd'.
            // Each topic then gets Beratung (not Frei), SA (analysed) and Vorhanden fields set to
            // 'Ja' or 'Nein'.
            string ersetzung = thema.Bezeichnung.Replace("ä", "ae").Replace("ö", "oe").Replace("ü", "ue").Replace("Ä", "Ae").Replace("Ö", "Oe").Replace("Ü", "Ue").Replace("ß", "ss").Replace(" ", "_").Replace("/", "").Replace("-", "");
            var status = dto.Themenstatus.GetValueOrDefault(thema.ID);
            d[ersetzung + "Beratung"] = status == GPThemenstatus.Frei ? "Nein" : "Ja";
            d[ersetzung + "SA"] = status == GPThemenstatus.Analysiert ? "Ja" : "Nein";
            d[ersetzung + "Vorhanden"] = thema.Sparte is { } sparte && vorhandeneSparten.Contains(sparte) ? "Ja" : "Nein";
        }
        foreach (GPPersonDto person in dto.Personen.Where(p => p.PersonArt is 1 or 2))
        {
            // Retirement investment profile of the household head and partner. Bitwise AND splits
            // the Prioritaet and SPRI flag sets into one column per bit, holding the bit value or
            // 0. SPRI 5, for example, gives Risikoklasse1 = 1, Risikoklasse3 = 4 and 0 elsewhere.
            // Only the first row is used.
            string praefix = person.PersonArt == 2 ? "Partner" : "Haushaltsvorstand";
            DataTable rows = Query("""
            SELECT
            ar.Frage1 As Leistung,
            ar.Frage2 As Anlage,
            ar.Frage3 As Schwankung,
            ar.Prioritaet&1 AS PrioritaetRuhestand1,
            ar.Prioritaet&2 AS PrioritaetRuhestand2,
            ar.Prioritaet&4 AS PrioritaetRuhestand3,
            ar.Prioritaet&8 AS PrioritaetRuhestand4,
            ar.Frage4 AS Anlagementalitaet,
            CASE WHEN ar.Frage4 = 1 AND ar.Anlageart&1 = 1 THEN 1 END AS AnlageartKlassisch,
            CASE WHEN ar.Frage4 = 1 AND ar.Anlageart&2 = 2 THEN 2 END AS AnlageartNachhaltig,

            CASE
            WHEN ar.Frage4 = 2 AND ar.Anlageart&4 = 4 THEN 1
            WHEN ar.Frage4 = 3 AND ar.Anlageart&4 = 4  THEN 2
            WHEN ar.Frage4 = 4 AND ar.Anlageart&4 = 4  THEN 3
            END AS AnlageartEmpfehlung,
            CASE
            WHEN ar.Frage4 = 2 AND ar.Anlageart&8 = 8 THEN 1
            WHEN ar.Frage4 = 3 AND ar.Anlageart&8 = 8  THEN 2
            WHEN ar.Frage4 = 4 AND ar.Anlageart&8 = 8  THEN 3
            END AS AnlageartIndividuell,
            ar.SPRI&1 AS Risikoklasse1,
            ar.SPRI&2 AS Risikoklasse2,
            ar.SPRI&4 AS Risikoklasse3,
            ar.SPRI&8 AS Risikoklasse4,
            ar.SPRI&16 AS Risikoklasse5,
            ar.SPRI&32 AS Risikoklasse6,
            ar.SPRI&64 AS Risikoklasse7,
            ISNULL(ar.Bemerkung, '') AS RuhestandBemerkung
            FROM AnlagementalitaetRuhestand AS ar
            WHERE ar.Person = @PID
            """, ("@PID", person.ID));
            if (rows.Rows.Count > 0) foreach (DataColumn feld in rows.Columns) d[praefix + feld.ColumnName] = rows.Rows[0].IsNull(feld) ? "" : rows.Rows[0][feld];
            // Each investment focus row yields a key pair with the focus value inside the key.
            // Focus 3 for the head gives HaushaltsvorstandAnlageschwerpunkt3 and
            // HaushaltsvorstandAnlageschwerpunktAufteilung3.
            foreach (DataRow row in Query("SELECT ara.Anlageschwerpunkte,ara.Aufteilung FROM AnlagementalitaetRuhestand ar JOIN AnlagementalitaetRuhestand_Anlageschwerpunkt ara ON ara.AnlagementalitaetRuhestand=ar.ID WHERE ar.Person=@PID", ("@PID", person.ID)).Rows)
            {
                string schwerpunkt = row["Anlageschwerpunkte"].ToString()!;
                d[praefix + "Anlageschwerpunkt" + schwerpunkt] = schwerpunkt;
                d[praefix + "AnlageschwerpunktAufteilung" + schwerpunkt] = row["Aufteilung"];
            }
        }
        // The short analysis is added last, so its values replace earlier fields of the same name,
        // such as HaushaltsvorstandBrutto_pa and HaushaltsvorstandbuZieleinkommen from the first
        // print query.
        KurzanalyseDruckdaten(d, dto);
        return d;
    }

    /// <summary>
    /// Copies the first row of a result into the dictionary, with the column name as key and NULL
    /// stored as an empty string. An empty result leaves the dictionary untouched, so earlier
    /// values with the same names survive.
    /// </summary>
    private static void FillDruckdaten(Dictionary<string, object?> d, DataTable table)
    {
        if (table.Rows.Count == 0) return;
        foreach (DataColumn feld in table.Columns) d[feld.ColumnName] = table.Rows[0].IsNull(feld) ? "" : table.Rows[0][feld];
    }

    /// <summary>
    /// Turns the short analysis into print fields: wishes by kind name, each amount under its Feld
    /// key, totals, and per-person income, sick-pay, labour-value and goal fields. Per-person keys
    /// carry either a prefix (Haushaltsvorstand or Partner) or a number suffix. The suffix is
    /// PersonArt minus 1, so 0 for the head and 1 for the partner.
    /// </summary>
    private void KurzanalyseDruckdaten(Dictionary<string, object?> d, GespraechsprotokollDto dto)
    {
        GPKurzanalyse kurz = dto.Kurzanalyse;
        string[] algorithmischeNamen = ["", "Immobilie", "Familie", "Reiseziele", "Steuerrueckzahlung",
            "Konsum", "Karriere", "Nachhaltigkeit"];
        // A wish's Typ indexes the name list, so it has to lie between 0 and 7; each wish is
        // written under several key spellings.
        foreach (GPWunsch wunsch in kurz.Wuensche)
        {
            string spalte = algorithmischeNamen[wunsch.Typ];
            d[spalte] = wunsch.Beschreibung;
            d[spalte + "Beschreibung"] = wunsch.Beschreibung;
            d[spalte + "Prioritaet"] = wunsch.Prioritaet;
            d["zw" + spalte] = wunsch.Beschreibung;
            d["Name" + spalte] = wunsch.Name;
            d["Prioritaet" + spalte] = wunsch.Prioritaet;
        }
        // Each amount line is written under the Feld name Kurzanalyse gave it, for example
        // EinnahmenKapital or AusgabenWohnen.
        foreach (GPBetrag betrag in kurz.Haushaltseinnahmen.Concat(kurz.Ausgaben).Concat(kurz.Vermoegen).Concat(kurz.Verbindlichkeiten)) d[betrag.Feld] = betrag.Wert;
        d["EinnahmenSumme"] = d["Nettoeinkommen"] = d["GesamtNetto"] = kurz.Einnahmensumme;
        d["AusgabenSumme"] = d["Ausgaben"] = kurz.Ausgabensumme;
        d["VermoegenSumme"] = kurz.Vermoegen.Sum(b => b.Wert);
        d["VerbindlichkeitenSumme"] = kurz.Verbindlichkeiten.Sum(b => b.Wert);
        d["Liquiditaet"] = kurz.Liquiditaet;
        d["Nettovermoegen"] = kurz.Nettovermoegen;
        d["GesamtBrutto"] = d["Bruttoeinkommen"] = kurz.Personen.Sum(p => p.Bruttoeinkommen);
        // The insurance obligation limit is converted with German number formatting and divided by
        // 12 for a monthly value, so 60000 becomes 5000. A missing or NULL setting gives 0, which
        // disables the cap below.
        object? sozialversicherungsgrenze = Scalar("SELECT Wert FROM Einstellungen WHERE Art='Versicherungspflichtgrenze'");
        decimal pflichtversichertenGrenze = sozialversicherungsgrenze is null || sozialversicherungsgrenze is DBNull
            ? 0 : Convert.ToDecimal(sozialversicherungsgrenze, System.Globalization.CultureInfo.GetCultureInfo("de-DE")) / 12M;
        d["VersicherungspflichtgrenzeMtl"] = pflichtversichertenGrenze;
        for (int i = 0; i < kurz.Personen.Count; i++)
        {
            GPVersorgungPerson person = kurz.Personen[i];
            // Each analysed person has a matching entry in dto.Personen with a PersonArt, because
            // Kurzanalyse builds its list from those persons.
            int art = dto.Personen.Single(s => s.ID == person.PersonID).PersonArt!.Value;
            string praefix = art == 2 ? "Partner" : "Haushaltsvorstand";
            int nummer = art - 1;
            d[praefix + "Brutto"] = person.Bruttoeinkommen;
            d[praefix + "Netto"] = person.Nettoeinkommen;
            d[praefix + "Brutto_pa"] = person.Bruttoeinkommen * person.AnzahlGehaelter;
            d[praefix + "Brutto_paX10"] = person.Bruttoeinkommen * person.AnzahlGehaelter * 10;
            d[praefix + "Netto_pa"] = person.Nettoeinkommen * person.AnzahlGehaelter;
            d["Nettoeinkommen" + nummer] = d["EinnahmenMonatlichNetto" + nummer] = person.Nettoeinkommen;
            d["EinkommenMonatlichBrutto" + nummer] = person.Bruttoeinkommen;
            d["EinnahmenJaehrlichBrutto" + nummer] = person.Bruttoeinkommen * person.AnzahlGehaelter;
            d["AnzahlGehalt" + nummer] = person.AnzahlGehaelter;
            d["Kindergeld" + nummer] = person.Kindergeld;
            d["Unterhaltszahlungen" + nummer] = person.Unterhalt;
            d["VermoegenswirksameLeistungen" + nummer] = person.VermoegenswirksameLeistungen;
            // Age in whole years is the year difference, minus one while this year's birthday is
            // still ahead: born 40 years ago with the birthday next month gives 39. Retirement age
            // is Rentenjahr minus birth year; either field prints empty when a date is missing.
            d["Alter" + nummer] = person.Geburtsdatum is null ? "" : DateTime.Today.Year - person.Geburtsdatum.Value.Year - (person.Geburtsdatum.Value.Date.AddYears(DateTime.Today.Year - person.Geburtsdatum.Value.Year) > DateTime.Today ? 1 : 0);
            d["Renteneintrittsalter" + nummer] = person.Geburtsdatum is null || person.Rentenjahr is null ? "" : person.Rentenjahr.Value - person.Geburtsdatum.Value.Year;

            // Sick-pay estimate: the lower of 70 % of gross and 90 % of net, capped at 70 % of the
            // monthly limit when one is set. With gross 4000, net 2600 and limit 5000: min(2800,
            // 2340) = 2340, and the 3500 cap leaves it at 2340. 11.98 % of that is 280.332; the
            // 88.02 % net share is 2059.668, so the gap is 2600 - 2059.668 = 540.332.
            decimal ktg = Math.Min(person.Bruttoeinkommen * 0.7M, person.Nettoeinkommen * 0.9M);
            if (pflichtversichertenGrenze > decimal.Zero) ktg = Math.Min(ktg, pflichtversichertenGrenze * 0.7M);
            d[praefix + "ktgBrutto_pm"] = ktg;
            d[praefix + "ktgPflichtversichertAnteil"] = ktg * 0.1198M;
            decimal ktgNetto = ktg * 0.8802M;
            d[praefix + "NettoPflichtversichertAnteil"] = ktgNetto;
            d[praefix + "ktgLueckeNetto_pa"] = person.Nettoeinkommen - ktgNetto;

            // Remaining years until retirement, never negative. Without a Rentenjahr the current
            // year is used, which makes it 0.
            int rentenjahr = person.Rentenjahr ?? DateTime.Today.Year;
            int restzeitInJahren = Math.Max(0, rentenjahr - DateTime.Today.Year);
            // Labour value with 2 % yearly growth: the sum over remaining years j of annual net
            // income times 1.02^j. Net 2000 with 12 salaries over 3 years gives 24000 × (1 + 1.02
            // + 1.0404) = 73449.6; with 0 remaining years it is 0.
            d[praefix + "WertArbeitskraftDyn"] = Enumerable.Range(0, restzeitInJahren).Sum(j => person.Nettoeinkommen * person.AnzahlGehaelter * (decimal)Math.Pow(1.02, j));
            foreach (GPVersorgungsziel ziel in person.Ziele)
            {
                // Goal fields are keyed by kind, field name and person number, for example
                // buLuecke0; the Pflege kind uses 'pflege' instead of 'pf'.
                string tabellenVariable = ziel.Art == "pf" ? "pflege" : ziel.Art;
                // LueckeBisRente is the monthly gap times the remaining months. Grad is the gap as
                // a share of the target in German format without decimals, so a gap of 250 on a
                // target of 1000 gives '25%'; it is empty when the target is 0. Priority 6, the
                // default Kurzanalyse assigns when none is stored, switches both colour strings to
                // the same alternative value.
                Dictionary<string, object?> spalten = new()
                {
                    ["Ziel"] = ziel.Soll,
                    ["Ist"] = ziel.Ist,
                    ["Luecke"] = ziel.Luecke,
                    ["Prioritaet"] = ziel.Prioritaet,
                    ["Spezialanalyse"] = ziel.Spezialanalyse,
                    ["Mentalitaet"] = ziel.Mentalitaet,
                    ["Hinweis"] = ziel.Hinweis,
                    ["SparBeitrag"] = ziel.Beitrag,
                    ["LueckeBisRente"] = restzeitInJahren * 12 * ziel.Luecke,
                    ["Grad"] = ziel.Soll == 0 ? "" : (ziel.Luecke / ziel.Soll * 100).ToString("N0", System.Globalization.CultureInfo.GetCultureInfo("de-DE")) + "%",
                    ["ColorHigh"] = ziel.Prioritaet == 6 ? "128,128,128,128" : "236,145,116,1",
                    ["ColorLow"] = ziel.Prioritaet == 6 ? "128,128,128,128" : "160,199,128,1"
                };
                foreach ((string feld, object? wert) in spalten) d[tabellenVariable + feld + nummer] = wert;
                // Kind-specific extras: for ktg, the target minus the net sick pay computed above;
                // for bu and uv, the prefixed names the first print query also sets, now
                // overwritten with the analysis values.
                if (ziel.Art == "ktg") d["ktgLueckeZiel" + nummer] = ziel.Soll - ktgNetto;
                if (ziel.Art == "bu") { d[praefix + "buZieleinkommen"] = ziel.Soll; d["buLueckeRente" + nummer] = ziel.Soll - ziel.Ist; }
                if (ziel.Art == "uv") { d[praefix + "ZieleinkommenUnfallEinmalig"] = ziel.Soll; d[praefix + "LueckeUV"] = ziel.Luecke; }
            }
            d["EinkommenBudget" + nummer] = person.Budget;
        }
    }

    /// <summary>
    /// Builds the short analysis from the database. It holds one wish per wish kind, income and
    /// goals for the household head and partner, household income by kind, and expenses from
    /// AusgabenSql. Asset and liability lines are created with names only and get their values from
    /// the client.
    /// </summary>
    private GPKurzanalyse Kurzanalyse(GespraechsprotokollDto dto)
    {
        GPKurzanalyse result = new();
        // ROW_NUMBER per Typ keeps one kind for each Typ. The login mandant's own kind is
        // preferred over mandant 624's, then lower Reihenfolge and ID. OUTER APPLY attaches the
        // customer's oldest wish of that kind, or priority 0 and no text when there is none.
        foreach (DataRow row in Query("WITH Arten AS(SELECT a.*,ROW_NUMBER() OVER(PARTITION BY a.Typ ORDER BY CASE WHEN a.Mandanten=@MID THEN 0 ELSE 1 END,a.Reihenfolge,a.ID) Nr FROM ZieleWuenscheArten a WHERE a.Mandanten IN(624,@MID)) SELECT a.ID,a.Typ,a.Name,ISNULL(w.Prioritaet,0) Prioritaet,w.Wunsch FROM Arten a OUTER APPLY(SELECT TOP 1 w.Prioritaet,w.Wunsch FROM ZieleWuensche w WHERE w.Kunden=@KID AND w.ZieleWuenscheArten=a.ID ORDER BY w.ID) w WHERE a.Nr=1 ORDER BY a.Reihenfolge,a.ID", ("@MID", dto.MandantenID), ("@KID", dto.KundenID)).Rows)
            result.Wuensche.Add(new() { ArtID = Number(row, "ID"), Typ = Convert.ToInt32(row["Typ"]), Name = Text(row, "Name"), Beschreibung = Text(row, "Wunsch"), Prioritaet = Convert.ToInt32(row["Prioritaet"]) });

        foreach (GPPersonDto person in dto.Personen.Where(p => p.PersonArt is >= 1 and <= 2))
        {
            GPVersorgungPerson p = new() { PersonID = person.ID, Name = person.Name, Geburtsdatum = person.Geburtsdatum };
            // Base income data for one person. The LEFT JOINs give one row even without income or
            // employer data, and a missing salary count defaults to 12.
            DataRow e = Query("SELECT e.EI_EinkBrutto_pm,e.EI_EinkNetto_pm,e.EI_AnzahlGehalt,fd.VLZuschuss FROM Person p LEFT JOIN Einnahmen e ON e.Person=p.ID LEFT JOIN Firmendetails fd ON fd.Kunden=p.AG WHERE p.ID=@PID", ("@PID", p.PersonID)).Rows[0];
            p.Bruttoeinkommen = Number(e, "EI_EinkBrutto_pm");
            p.Nettoeinkommen = Number(e, "EI_EinkNetto_pm");
            p.AnzahlGehaelter = e.IsNull("EI_AnzahlGehalt") ? 12 : Number(e, "EI_AnzahlGehalt");
            p.VermoegenswirksameLeistungen = Number(e, "VLZuschuss");
            // Current monthly detail incomes of kinds 1 and 3 are summed per kind: kind 1 goes to
            // Kindergeld, the other to Unterhalt. An ED_DatumBis of '19000101' counts as
            // open-ended, like NULL.
            foreach (DataRow b in Query("SELECT Einkunftsart,SUM(ISNULL(ED_Betrag,0)) Betrag FROM EinnahmDet WHERE Person=@PID AND Einkunftsart IN(1,3) AND ED_Zahlweise1='M' AND (ED_DatumVon IS NULL OR ED_DatumVon<=GETDATE()) AND (ED_DatumBis IS NULL OR ED_DatumBis='19000101' OR ED_DatumBis>=GETDATE()) GROUP BY Einkunftsart", ("@PID", p.PersonID)).Rows)
            {
                if (Number(b, "Einkunftsart") == 1) p.Kindergeld = Number(b, "Betrag");
                else p.Unterhalt = Number(b, "Betrag");
            }
            DataTable ziele = Query("SELECT * FROM Versorgungsziele WHERE Person=@PID", ("@PID", p.PersonID));
            DataRow? ziel = ziele.Rows.Count == 0 ? null : ziele.Rows[0];
            // The retirement year is the stored RentenJahr, else birth year plus 67, else null
            // when the birth date is unknown. Only the first Versorgungsziele row is read.
            p.Rentenjahr = ziel is not null && !ziel.IsNull("RentenJahr") ? Convert.ToInt32(ziel["RentenJahr"]) : (p.Geburtsdatum?.Year + 67);
            // One goal is created per Zielspalten entry even without a Versorgungsziele row;
            // amounts are then 0, priority 6 and both flags false. Goals of kind uv and hb are
            // marked 'einmalig', all others 'mtl.'.
            foreach (Zielspalte spalte in Zielspalten)
                p.Ziele.Add(new() { Art = spalte.Art, Name = spalte.Name, Einheit = spalte.Art is "uv" or "hb" ? "einmalig" : "mtl.", Soll = ziel is null ? 0 : Number(ziel, spalte.Soll), Ist = ziel is null || spalte.Ist is null ? 0 : Number(ziel, spalte.Ist), Beitrag = ziel is null ? 0 : Number(ziel, spalte.Beitrag), Prioritaet = ziel is null || ziel.IsNull(spalte.Prio) ? 6 : Convert.ToInt32(ziel[spalte.Prio]), Spezialanalyse = ziel is not null && spalte.Analyse is not null && !ziel.IsNull(spalte.Analyse) && Convert.ToBoolean(ziel[spalte.Analyse]), Hinweis = ziel is null || spalte.Hinweis is null ? "" : Text(ziel, spalte.Hinweis), Mentalitaet = ziel is not null && spalte.Mentalitaet is not null && !ziel.IsNull(spalte.Mentalitaet) && Convert.ToBoolean(ziel[spalte.Mentalitaet]) });
            result.Personen.Add(p);
        }

        // One household income line per income kind number, summed over all persons of the
        // customer with the same current-monthly filter as above; NULL or no rows yields 0.
        foreach ((string feld, string name, int art) in new[] { ("LandUndForstwirtschaft", "Land- und Forstwirtschaft", 10), ("Gewerbebetrieb", "Gewerbebetrieb", 9), ("Selbststaendig", "Selbständige Arbeit / Freiberufler", 8), ("NichtSelbststaendig", "Weitere nichtselbständige Arbeit", 5), ("VermietungVerpachtung", "Vermietung und Verpachtung", 7), ("Kapital", "Kapitalvermögen", 6), ("Sonstige", "Sonstige Einnahmen", 4) })
        {
            object? wert = Scalar("SELECT SUM(ISNULL(ed.ED_Betrag,0)) FROM EinnahmDet ed JOIN Person p ON p.ID=ed.Person WHERE p.Kunden=@KID AND ed.Einkunftsart=@Art AND ed.ED_Zahlweise1='M' AND (ed.ED_DatumVon IS NULL OR ed.ED_DatumVon<=GETDATE()) AND (ed.ED_DatumBis IS NULL OR ed.ED_DatumBis='19000101' OR ed.ED_DatumBis>=GETDATE())", null, ("@KID", dto.KundenID), ("@Art", art));
            result.Haushaltseinnahmen.Add(new() { Feld = "Einnahmen" + feld, Name = name, Wert = wert is null or DBNull ? 0 : Convert.ToDecimal(wert) });
        }
        // Each expense category runs its AusgabenSql query and adds up all returned rows. This
        // covers several Ausgaben rows and both UNION ALL parts of the insurance query.
        foreach ((string feld, string name) in new[] { ("Wohnen", "Wohnen"), ("Kinder", "Kinder"), ("Lebenshaltung", "Lebenshaltung"), ("Mobilitaet", "Mobilität"), ("Freizeit", "Freizeit"), ("Immobilien", "Immobilienfinanzierung"), ("Versicherungen", "Versicherungen"), ("Sparen", "Sparen") })
            result.Ausgaben.Add(new() { Feld = "Ausgaben" + feld, Name = name, Wert = Query(AusgabenSql[feld], ("@KID", dto.KundenID)).AsEnumerable().Sum(r => r.IsNull(0) ? decimal.Zero : Convert.ToDecimal(r[0])) });
        foreach ((string feld, string name) in new[] { ("Immobilien", "Immobilien"), ("Investmentfonds", "Investmentfonds"), ("Bankprodukte", "Bankprodukte"), ("Beteiligungen", "Beteiligungen"), ("Sonstige", "Sonstiges Vermögen") })
            result.Vermoegen.Add(new() { Feld = "vm" + feld, Name = name });
        foreach ((string feld, string name) in new[] { ("Immobilien", "Immobilien"), ("Privat", "Privat / Konsumdarlehen"), ("Sonstige", "Sonstige Verbindlichkeiten") })
            result.Verbindlichkeiten.Add(new() { Feld = "vbl" + feld, Name = name });
        return result;
    }

    /// <summary>
    /// Writes the short analysis inside Save's transaction: wishes, retirement year and goals.
    /// Income, expense, asset and liability lines are not stored.
    /// </summary>
    private void SaveKurzanalyse(GespraechsprotokollDto dto, IDbTransaction trans)
    {
        // Update-then-insert per wish kind. If no row was updated, a row is inserted only when
        // there is text or a nonzero priority, so untouched empty wishes create nothing.
        foreach (GPWunsch wunsch in dto.Kurzanalyse.Wuensche)
            Execute("UPDATE ZieleWuensche SET Wunsch=@Text,Prioritaet=@Prio,Usernamen=@User,Updatedatum=GETDATE() WHERE Kunden=@KID AND ZieleWuenscheArten=@Art; IF @@ROWCOUNT=0 AND (@Text<>'' OR @Prio<>0) INSERT ZieleWuensche(Kunden,ZieleWuenscheArten,Wunsch,Prioritaet,Usernamen,Updatedatum) VALUES(@KID,@Art,@Text,@Prio,@User,GETDATE())", trans,
                ("@KID", dto.KundenID), ("@Art", wunsch.ArtID), ("@Text", wunsch.Beschreibung), ("@Prio", wunsch.Prioritaet), ("@User", usvc.Current.Username));
        foreach (GPVersorgungPerson person in dto.Kurzanalyse.Personen)
        {
            // Ensures the person has a Versorgungsziele row before the UPDATE; a null Rentenjahr
            // is stored as NULL.
            Execute("IF NOT EXISTS(SELECT 1 FROM Versorgungsziele WHERE Person=@PID) INSERT Versorgungsziele(Person) VALUES(@PID); UPDATE Versorgungsziele SET RentenJahr=@Jahr,Username=@User,Updatedatum=GETDATE() WHERE Person=@PID", trans, ("@PID", person.PersonID), ("@Jahr", person.Rentenjahr), ("@User", usvc.Current.Username));
            foreach (GPVersorgungsziel ziel in person.Ziele)
            {
                // Column names come from the Zielspalten entry found by kind, and Validate has
                // already restricted kinds to that table. Optional columns join the SET list only
                // where the entry names them. All parameters are bound every time, and the
                // statement ignores those it does not reference.
                Zielspalte spalte = Zielspalten.Single(s => s.Art == ziel.Art);
                string sql = $"UPDATE Versorgungsziele SET {spalte.Soll}=@Soll,{spalte.Beitrag}=@Beitrag,{spalte.Prio}=@Prio";
                if (spalte.Ist is not null) sql += "," + spalte.Ist + "=@Ist";
                if (spalte.Analyse is not null) sql += "," + spalte.Analyse + "=@Analyse";
                if (spalte.Hinweis is not null) sql += "," + spalte.Hinweis + "=@Hinweis";
                if (spalte.Mentalitaet is not null) sql += "," + spalte.Mentalitaet + "=@Mentalitaet";
                Execute(sql + " WHERE Person=@PID", trans, ("@PID", person.PersonID), ("@Soll", ziel.Soll), ("@Ist", ziel.Ist), ("@Beitrag", ziel.Beitrag), ("@Prio", ziel.Prioritaet), ("@Analyse", ziel.Spezialanalyse), ("@Hinweis", ziel.Hinweis), ("@Mentalitaet", ziel.Mentalitaet));
            }
        }
    }
}
