-- Fib4Data_Vertrag_BH: the business liability details (versBH) under the names the contract service reads.
CREATE VIEW Fib4Data_Vertrag_BH AS
SELECT Vertraege AS VID, ID AS BHID, Personenschaeden, Auszubildende, Sachschaeden, Vermoegensschaeden, Versicherungssumme, Taetigkeitsschaeden,
       Selbstbehalt, Maximierung, Privathaftpflicht, Tierhaftpflicht, Hundehaftpflicht, Pferdehaftpflicht, Gewaesserschadenhaftpflicht, Jahresumsatz,
       LohnGehaltssumme, VollzeitMitarbeiter, TeilzeitMitarbieter AS TeilzeitMitarbeiter, Aushilfen,
       ErweiterteProdukthaftpflicht AS ErweiterteProduktionshaftpflicht, Bedingungswerk, UpdateGarantie, BesondereEinschluesse
FROM versBH
