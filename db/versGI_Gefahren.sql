-- versGI_Gefahren: the insured hazards (Gefahren) of a commercial property detail row (versGI) with their sums.
CREATE TABLE versGI_Gefahren (
    versGI int,
    Gefahren int,
    SB money,
    VS money,
    Betriebsunterbrechung money
);
