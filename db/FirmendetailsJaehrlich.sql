-- FirmendetailsJaehrlich: the yearly figures of a company customer.
CREATE TABLE FirmendetailsJaehrlich (
    Kunden decimal(18,0) NOT NULL,
    Jahr int NOT NULL,
    MitarbeiterVollzeit int,
    MitarbeiterTeilzeit int,
    MitarbeiterAushilfen int,
    Freelancer int,
    Umsatz money,
    LohnGehaltssumme money,
    PRIMARY KEY (Kunden, Jahr)
);
