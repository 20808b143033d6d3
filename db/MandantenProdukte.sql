-- MandantenProdukte: per client, whether a product counts as sustainable.
CREATE TABLE MandantenProdukte (
    Produkte decimal(18,0) NOT NULL,
    Mandanten decimal(18,0) NOT NULL,
    IstNachhaltig bit,
    PRIMARY KEY (Produkte, Mandanten)
);
