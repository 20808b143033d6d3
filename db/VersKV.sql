-- VersKV: the private health insurance details of a contract (KV_PoliceRef) for an insured person.
CREATE TABLE VersKV (
    ID decimal(18,0) IDENTITY(1,1) PRIMARY KEY,
    KV_PoliceRef decimal(18,0),
    KV_VerspersonID decimal(18,0)
);
