-- BER_analysiert: the topics (BilanzThemen) a consultation has analysed.
CREATE TABLE BER_analysiert (
    Beratung int NOT NULL,
    Thema decimal(18,0) NOT NULL,
    PRIMARY KEY (Beratung, Thema)
);
