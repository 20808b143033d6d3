-- Fib4Data_Vertrag_VH: the financial loss details (VersVH) under the names the contract service reads.
CREATE VIEW Fib4Data_Vertrag_VH AS
SELECT Vertraege, ID AS VHID, Versicherungssumme, Personen, Jahresumsatz, Bedingungswerk, UpdateGarantie, VersicherungssummeCyber, SelbstbehaltCyber,
       DnO_Versicherungssumme AS DnOVersicherungssumme, DnO_Selbstbehalt AS DnOSelbstbehalt, DnO_Unternehmensdeckung AS DnOUnternehmensdeckung,
       DnO_PersoenlicheDnO AS DnOPersoenlicheDnO, DnO_SelbstbehaltsdeckungVorstand AS DnOSelbstbehaltsdeckungVorstand, DnO_Maximierung AS DnOMaximierung,
       Buergschaft_Art AS BuergschaftArt, VersUmfang, VertrauensschadenVersicherungssumme, VertrauensschadenMaximierung, WarenkreditVersicherungssumme,
       SelbstbehaltVermoegenschaden, SelbstbehaltVertrauensschaden, MaximierungVermoegenschaden
FROM VersVH
