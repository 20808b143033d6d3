/*
 * Loads the detail records of four contract kinds (TV, TRA, VH, VGV) for the contract ids held in
 * Ids, one SQL query per detail table through Connection. Each row becomes a typed dto and is
 * stored in the dtos array shared inside DetailsCreator. Each method replaces that array with a
 * new one sized to its own result, so only the last call's output is kept. TV, VH and VGV first
 * read a child table of integer ids into a lookup keyed by contract id and copy each contract's
 * ids into its dto; TRA has no such child list.
 */
using BJ.DB;
using BJ.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using Alnolin.Agenta.Shared;
using Alnolin.Agenta.Vertrag;

namespace Alnolin.Agenta.DB;

public partial class VertragsService : DataService<VertragsDto>, IVertragsService
{
    #region Nested Types

    private partial class DetailsCreator
    {
        #region Methods

        /// <summary>
        /// Builds one TVDto per row of Fib4Data_Vertrag_TV whose Vertraege is among Ids, with that
        /// contract's ImmoAnlagen ids as Risikoorte. The risk-location lookup is filled before the
        /// main table is read, so every dto can take its list straight from it.
        /// </summary>
        private void GetTv()
        {
            //Risikoorte
            var ortQuery = $"SELECT ImmoAnlagen, Vertraege FROM versTV_ImmoAnlagen JOIN Fib4Data_Vertrag_TV ON Fib4Data_Vertrag_TV.TVID = versTV_ImmoAnlagen.versTV WHERE Vertraege IN ({Ids.Concatenate(",")})";
            // The joined rows are grouped by contract id. For example, rows (7, 100), (3, 100) and
            // (9, 101) give orte[100] = {7, 3} and orte[101] = {9}. Duplicate rows stay
            // duplicated. Asking an ILookup for a key it does not have returns an empty sequence,
            // not an exception.
            var orte = Connection.Fill(ortQuery).AsEnumerable().ToLookup(
                    r => r.Get<decimal>("Vertraege"),
                    r => r.Get<int>("ImmoAnlagen"));

            var query = $"SELECT Vertraege, TVID,BuerotechnikVS,BuerotechnikSB,MedizientechnikVS,Medizientechnik,ElektronikVS,ElektronikSB,AussenversicherungWelt,AussenversicherungEuropa,UpdateGarantie,Bedingungswerk,PhotovoltaikanlageLeistung,PhotovoltaikanlageBaujahr,PhotovoltaikanlageVS FROM Fib4Data_Vertrag_TV WHERE Vertraege IN ({Ids.Concatenate(",")})";
            // The row count decides how many dtos result, not the number of ids. A contract
            // without a TV row yields no dto, and two TV rows for one contract yield two dtos with
            // the same Id.
            var table = Connection.Fill(query);

            // The array is replaced, not extended. Anything a previous Get call stored in dtos is
            // dropped here.
            dtos = new VertragsDto[table.Rows.Count];

            for (var i = 0; i < table.Rows.Count; i++)
            {
                var row = table.Rows[i];

                var dto = new TVDto();

                dto.Id = row.Get<decimal>("Vertraege");
                // This is an unboxing cast, so the stored value must be a non-null boxed int.
                // DBNull or another numeric type throws InvalidCastException.
                dto.TVID = (int)row["TVID"];
                dto.BuerotechnikVS = row.Get<decimal?>("BuerotechnikVS");
                dto.BuerotechnikSB = row.Get<decimal?>("BuerotechnikSB");
                dto.MedizintechnikVS = row.Get<decimal?>("MedizientechnikVS");
                dto.MedizintechnikSB = row.Get<decimal?>("Medizientechnik");
                dto.ElektronikVS = row.Get<decimal?>("ElektronikVS");
                dto.ElektronikSB = row.Get<decimal?>("ElektronikSB");
                dto.AussenversicherungWelt = row.Get<decimal?>("AussenversicherungWelt");
                dto.AussenversicherungEuropa = row.Get<decimal?>("AussenversicherungEuropa");
                dto.UpdateGarantie = row.Get<bool>("UpdateGarantie");
                // A database NULL turns into an empty string here, because DBNull.ToString()
                // returns String.Empty. It never becomes null.
                dto.Bedingungswerk = row["Bedingungswerk"].ToString();
                dto.PhotovoltaikanlageBaujahr = row.Get<int?>("PhotovoltaikanlageBaujahr");
                dto.PhotovoltaikanlageLeistung = row.Get<decimal?>("PhotovoltaikanlageLeistung");
                dto.PhotovoltaikanlageVS = row.Get<decimal?>("PhotovoltaikanlageVS");

                // A fresh list for each dto keeps dtos from sharing one collection. A contract
                // with no risk locations ends up with an empty list rather than null.
                dto.Risikoorte = [];
                dto.Risikoorte.AddRange(orte[dto.Id]);

                // The index follows the row order of the DataTable, which is the order the query
                // returned. It is not the order of Ids.
                this.dtos[i] = dto;
            }
        }

        /// <summary>
        /// Builds one TRADto per Fib4Data_Vertrag_TRA row for the ids in Ids. It reads only that
        /// table, since TRA contracts carry no child id list.
        /// </summary>
        private void GetTra()
        {
            var query = $"SELECT Vertraege, TRAID,VersUmfang,WerkversUmsatz,WerkversVSFahrzeuge,WerkversFahrzeuge,WerkversVS,WarentransportUmsatz,WarentransportVS,WarentransportPolice,FrachtHaftungshoehe,FrachtAnzahl35,FrachtAnzahl75,FrachtAnzahl12,FrachtAnzahlUe12,AusAnschrift,AusVS,ReisegepPersonen,ReisegepVS FROM Fib4Data_Vertrag_TRA WHERE Vertraege IN ({Ids.Concatenate(",")})";
            var table = Connection.Fill(query);

            // As in GetTv, the row count sets the array length and replaces any earlier result.
            this.dtos = new VertragsDto[table.Rows.Count];

            for (var i = 0; i < table.Rows.Count; i++)
            {
                var row = table.Rows[i];

                var dto = new TRADto();

                dto.Id = row.Get<decimal>("Vertraege");
                // TRAID is unboxed directly, so a NULL or non-int value throws instead of being
                // converted.
                dto.TRAID = (int)row["TRAID"];
                dto.VersUmfang = row.Get<int?>("VersUmfang");
                dto.WerkversUmsatz = row.Get<decimal?>("WerkversUmsatz");
                dto.WerkversVSFahrzeuge = row.Get<decimal?>("WerkversVSFahrzeuge");
                dto.WerkversFahrzeuge = row.Get<int?>("WerkversFahrzeuge");
                dto.WerkversVS = row.Get<decimal?>("WerkversVS");
                dto.WarentransportUmsatz = row.Get<decimal?>("WarentransportUmsatz");
                dto.WarentransportVS = row.Get<decimal?>("WarentransportVS");
                dto.WarentransportPolice = row.Get<int?>("WarentransportPolice");
                dto.FrachtHaftungshoehe = row.Get<int?>("FrachtHaftungshoehe");
                dto.FrachtAnzahl35 = row.Get<int?>("FrachtAnzahl35");
                dto.FrachtAnzahl75 = row.Get<int?>("FrachtAnzahl75");
                dto.FrachtAnzahl12 = row.Get<int?>("FrachtAnzahl12");
                dto.FrachtAnzahlUe12 = row.Get<int?>("FrachtAnzahlUe12");
                // A NULL address becomes an empty string through DBNull.ToString().
                dto.AusAnschrift = row["AusAnschrift"].ToString();
                dto.AusVS = row.Get<decimal?>("AusVS");
                dto.ReisegepPersonen = row.Get<int?>("ReisegepPersonen");
                dto.ReisegepVS = row.Get<decimal?>("ReisegepVS");

                this.dtos[i] = dto;
            }
        }

        /// <summary>
        /// Builds one VHDto per Fib4Data_Vertrag_VH row, adding the contract's Betriebsarten ids.
        /// These come from versVH_Betriebsarten, joined on VHID.
        /// </summary>
        private void GetVh()
        {
            //Betriebsarten
            var betriebsartenQuery = $"SELECT Betriebsarten, Vertraege FROM versVH_Betriebsarten JOIN Fib4Data_Vertrag_VH ON Fib4Data_Vertrag_VH.VHID = versVH_Betriebsarten.versVH WHERE Vertraege IN ({Ids.Concatenate(",")})";
            // The lookup is built the same way as the TV risk locations, keyed by decimal contract
            // id with Betriebsarten ids as values.
            var betriebsarten = Connection.Fill(betriebsartenQuery).AsEnumerable().ToLookup(
                    r => r.Get<decimal>("Vertraege"),
                    r => r.Get<int>("Betriebsarten"));

            var query = $"SELECT Vertraege, VHID,Versicherungssumme,Personen,Jahresumsatz,Bedingungswerk,UpdateGarantie,VersicherungssummeCyber,SelbstbehaltCyber,DnOVersicherungssumme,DnOSelbstbehalt,DnOUnternehmensdeckung,DnOPersoenlicheDnO,DnOSelbstbehaltsdeckungVorstand,DnOMaximierung,BuergschaftArt,VersUmfang,VertrauensschadenVersicherungssumme,VertrauensschadenMaximierung,WarenkreditVersicherungssumme,SelbstbehaltVermoegenschaden,SelbstbehaltVertrauensschaden,MaximierungVermoegenschaden FROM Fib4Data_Vertrag_VH WHERE Vertraege IN ({Ids.Concatenate(",")})";
            // The ids in Ids are joined with commas straight into the IN list, the same way as in
            // the Betriebsarten query above. Both queries therefore cover the same contracts.
            var table = Connection.Fill(query);

            // The row count sets the array length and replaces any earlier result.
            this.dtos = new VertragsDto[table.Rows.Count];

            for (var i = 0; i < table.Rows.Count; i++)
            {
                var row = table.Rows[i];

                var dto = new VHDto();

                dto.Id = row.Get<decimal>("Vertraege");
                // VHID is unboxed directly and must be a non-null int.
                dto.VHID = (int)row["VHID"];
                dto.Versicherungssumme = row.Get<decimal?>("Versicherungssumme");
                dto.Personen = row.Get<int?>("Personen");
                dto.Jahresumsatz = row.Get<decimal?>("Jahresumsatz");
                // NULL text columns here and in BuergschaftArt become empty strings.
                dto.Bedingungswerk = row["Bedingungswerk"].ToString();
                dto.UpdateGarantie = row.Get<bool?>("UpdateGarantie");
                dto.VersicherungssummeCyber = row.Get<decimal?>("VersicherungssummeCyber");
                dto.SelbstbehaltCyber = row.Get<decimal?>("SelbstbehaltCyber");
                dto.DnOVersicherungssumme = row.Get<decimal?>("DnOVersicherungssumme");
                dto.DnOSelbstbehalt = row.Get<decimal?>("DnOSelbstbehalt");
                dto.DnOUnternehmensdeckung = row.Get<bool?>("DnOUnternehmensdeckung");
                dto.DnOPersoenlicheDnO = row.Get<bool?>("DnOPersoenlicheDnO");
                dto.DnOSelbstbehaltsdeckungVorstand = row.Get<bool?>("DnOSelbstbehaltsdeckungVorstand");
                dto.DnOMaximierung = row.Get<int?>("DnOMaximierung");
                dto.BuergschaftArt = row["BuergschaftArt"].ToString();
                dto.VersUmfang = row.Get<int?>("VersUmfang");
                dto.VertrauensschadenVersicherungssumme = row.Get<decimal?>("VertrauensschadenVersicherungssumme");
                dto.VertrauensschadenMaximierung = row.Get<int?>("VertrauensschadenMaximierung");
                dto.WarenkreditVersicherungssumme = row.Get<decimal?>("WarenkreditVersicherungssumme");
                dto.SelbstbehaltVermoegenschaden = row.Get<decimal?>("SelbstbehaltVermoegenschaden");
                dto.SelbstbehaltVertrauensschaden = row.Get<decimal?>("SelbstbehaltVertrauensschaden");
                dto.MaximierungVermoegenschaden = row.Get<int?>("MaximierungVermoegenschaden");

                // Each dto gets its own list filled from the lookup. A contract with no
                // Betriebsarten rows gets an empty list.
                dto.Betriebsarten = [];
                dto.Betriebsarten.AddRange(betriebsarten[dto.Id]);

                this.dtos[i] = dto;
            }
        }

        /// <summary>
        /// Builds one VGVDto per Fib4Data_Vertrag_WGV row whose PoliceRef is among Ids. The
        /// contract's Betriebsarten ids come from VersWGV_Betriebsarten, joined on VGVID.
        /// </summary>
        private void GetVgv()
        {
            //Betriebsarten
            var betriebsartenQuery = $"SELECT Betriebsarten, PoliceRef AS Vertraege FROM VersWGV_Betriebsarten JOIN Fib4Data_Vertrag_WGV ON Fib4Data_Vertrag_WGV.VGVID = VersWGV_Betriebsarten.VersWGV WHERE PoliceRef IN ({Ids.Concatenate(",")})";
            // PoliceRef is selected under the alias Vertraege. The same key column and decimal
            // type as the other lookups therefore apply, and dto.Id below matches the lookup keys.
            var betriebsarten = Connection.Fill(betriebsartenQuery).AsEnumerable().ToLookup(
                    r => r.Get<decimal>("Vertraege"),
                    r => r.Get<int>("Betriebsarten"));

            // Aliasing PoliceRef as Vertraege lets the dto's Id be read under the same column name
            // as in the other methods.
            var query = $"SELECT PoliceRef AS Vertraege, VGVID,Objekt,VS1914,Neubauwert,Bauart,ObjWert,GVFeuer,GVSturm,GVLWasser,GVElementar,GebBewohn,Berechnungsvorgabe,DurchgehendVV,VorschaedenAnzahl,VorschaedenHoehe,Baujahr,qmWohnflKeller,qmGesamt,GebObjArt,Selbstbeteiligung,Schwimmbad,FussbodenHeizung,Dachform,Wiederaufforstung,Mutwillige,Ableitungsrohre,Waschmaschinen,Rauchmelder,Angebracht,Schwimmbadnutzflaeche,Carports,Garagen,Sonnenkollektoren,SonnenkollektorenWert,Bauausstattung,EinliegerWohnung,Keller,Feuerrohbau,Geschossanzahl,Maengel,Denkmalschutz,Leitungswasserschaeden,VSErmittlung,NGQM,NGBetrag,LWSchaeden,JahrDichtigkeit,VorvertragGekuendigtDurch,Nutzung,Versicherungssumme FROM Fib4Data_Vertrag_WGV WHERE PoliceRef IN ({Ids.Concatenate(",")})";
            var table = Connection.Fill(query);

            // The row count sets the array length and replaces any earlier result.
            this.dtos = new VertragsDto[table.Rows.Count];

            for (var i = 0; i < table.Rows.Count; i++)
            {
                var row = table.Rows[i];

                var dto = new VGVDto();

                dto.Id = row.Get<decimal>("Vertraege");
                // VGVID is unboxed as long, unlike the int ids of the other tables. The column
                // value must therefore be a non-null boxed long.
                dto.VGVID = (long)row["VGVID"];
                dto.Objekt = row["Objekt"].ToString();
                dto.VS1914 = row.Get<int?>("VS1914");
                dto.Neubauwert = row.Get<decimal?>("Neubauwert");
                dto.Bauart = row.Get<int?>("Bauart");
                dto.ObjWert = row.Get<decimal?>("ObjWert");
                dto.GVFeuer = row.Get<bool?>("GVFeuer");
                dto.GVSturm = row.Get<bool?>("GVSturm");
                dto.GVLWasser = row.Get<bool?>("GVLWasser");
                dto.GVElementar = row.Get<bool?>("GVElementar");
                dto.GebBewohn = row.Get<bool?>("GebBewohn");
                dto.Berechnungsvorgabe = row.Get<int?>("Berechnungsvorgabe");
                dto.DurchgehendVV = row.Get<bool?>("DurchgehendVV");
                dto.VorschaedenAnzahl = row.Get<int?>("VorschaedenAnzahl");
                dto.VorschaedenHoehe = row.Get<decimal?>("VorschaedenHoehe");
                dto.Baujahr = row.Get<int?>("Baujahr");
                dto.qmWohnflKeller = row.Get<decimal?>("qmWohnflKeller");
                dto.qmGesamt = row.Get<decimal?>("qmGesamt");
                dto.GebObjArt = row["GebObjArt"].ToString();
                dto.Selbstbeteiligung = row.Get<decimal?>("Selbstbeteiligung");
                dto.Schwimmbad = row.Get<int?>("Schwimmbad");
                dto.Fussbodenheizung = row.Get<bool?>("Fussbodenheizung");
                dto.Dachform = row.Get<int?>("Dachform");
                dto.Wiederaufforstung = row.Get<bool?>("Wiederaufforstung");
                dto.Mutwillige = row.Get<bool?>("Mutwillige");
                dto.Ableitungsrohre = row.Get<bool?>("Ableitungsrohre");
                dto.Waschmaschinen = row.Get<bool?>("Waschmaschinen");
                dto.Rauchmelder = row.Get<bool?>("Rauchmelder");
                dto.Angebracht = row.Get<bool?>("Angebracht");
                dto.SchwimmbadNutzflaeche = row.Get<decimal?>("SchwimmbadNutzflaeche");
                dto.Carports = row.Get<int?>("Carports");
                dto.Garagen = row.Get<int?>("Garagen");
                dto.Sonnenkollektoren = row.Get<bool?>("Sonnenkollektoren");
                dto.SonnenkollektorenWert = row.Get<decimal?>("SonnenkollektorenWert");
                dto.Bauaustattung = row.Get<int?>("Bauausstattung");
                dto.Einliegerwohnung = row.Get<bool?>("Einliegerwohnung");
                dto.Keller = row.Get<bool?>("Keller");
                dto.Feuerrohbau = row.Get<bool?>("Feuerrohbau");
                dto.GeschossAnzahl = row.Get<int?>("GeschossAnzahl");
                dto.Maengel = row.Get<bool?>("Maengel");
                dto.Denkmalschutz = row.Get<bool?>("Denkmalschutz");
                dto.Leitungswasserschaeden = row.Get<int?>("Leitungswasserschaeden");
                dto.VSErmittlung = row.Get<int?>("VSErmittlung");
                dto.NGQM = row.Get<int?>("NGQM");
                dto.NGBetrag = row.Get<int?>("NGBetrag");
                dto.LWSchaeden = row.Get<int?>("LWSchaeden");
                dto.JahrDichtigkeit = row.Get<int?>("JahrDichtigkeit");
                // The property pattern matches only a non-null int and binds it to v, which is
                // then cast to the enum. For example, 2 becomes (VorKuendigung)2 and NULL stays
                // null. C# enum casts do not check that the number is a defined member.
                dto.VorvertragGekuendigtDurch = row.Get<int?>("VorvertragGekuendigtDurch") is { } v ? (VorKuendigung?)v : null;
                dto.Nutzung = row.Get<int?>("Nutzung");
                dto.Versicherungssumme = row.Get<decimal?>("Versicherungssumme");

                // Each dto gets its own list, filled from the lookup keyed by PoliceRef. It is
                // empty when the contract has no Betriebsarten rows.
                dto.Betriebsarten = [];
                dto.Betriebsarten.AddRange(betriebsarten[dto.Id]);

                // Slot i matches row i of the query result, so the array holds the dtos in
                // database row order.
                this.dtos[i] = dto;
            }
        }
        #endregion
    }

    #endregion
}
