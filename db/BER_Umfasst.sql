-- BER_Umfasst: the topics (BilanzThemen) a consultation covers.
CREATE TABLE BER_Umfasst (
    Beratung int NOT NULL,
    Thema decimal(18,0) NOT NULL,
    PRIMARY KEY (Beratung, Thema)
);
