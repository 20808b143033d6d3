-- Fib4Data_Vertrag_BSD: the building-savings loan details (Verbindlichkeit) under the names the contract service reads.
CREATE VIEW Fib4Data_Vertrag_BSD AS
SELECT VK_VPRef AS PoliceRef, VK_Auszahlung AS Auszahlung, VK_KreditSumme AS KreditSumme, VK_Nominal AS Nominal, VK_ZinsFest AS ZinsFest,
       VK_TilgSatz AS TilgSatz, VK_TilgBeginn AS TilgBeginn, VK_TilgPauseVon AS TilgPauseVon, VK_TilgPauseBis AS TilgPauseBis,
       VK_Auszahlungssumme AS Auszahlungssumme, VK_Zinssatz AS Zinssatz, VK_ZinsFestZeit AS ZinsFestZeit, VK_Zum AS Zum,
       VK_TilgVerrechnung AS TilgVerrechnung, VK_Restschuld AS Restschuld, VK_DisagioTyp AS DisagioTyp, VK_Verwendung AS Verwendung,
       VK_KostenKontoSonstige AS KostenKontoSonstige, VK_KostenKonto AS KostenKonto, VK_Disagio AS Disagio, VK_Raten_pa AS RatenPa
FROM Verbindlichkeit
