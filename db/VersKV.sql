-- VersKV: the private health insurance details of a contract (KV_PoliceRef) for an insured person; the tariff
-- components (KV_Ambulant ... KV_Zusatz) are filled by the KVP line only.
CREATE TABLE VersKV (
    ID decimal(18,0) IDENTITY(1,1) PRIMARY KEY,
    KV_PoliceRef decimal(18,0),
    KV_VerspersonID decimal(18,0),
    KV_Ambulant bit,
    KV_Stationaer bit,
    KV_Dental bit,
    KV_Kur bit,
    KV_KT bit,
    KV_KHT bit,
    KV_Zusatz bit
);
