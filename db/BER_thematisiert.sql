-- BER_thematisiert: the topics (BilanzThemen) discussed in an appointment (BER_Termin).
CREATE TABLE BER_thematisiert (
    BER_Termin int NOT NULL,
    BilanzThemen decimal(18,0) NOT NULL,
    PRIMARY KEY (BER_Termin, BilanzThemen)
);
