-- VersGKV: the statutory health insurance of a person, with its contribution (GV_KV_Btr) and contract (GV_KV_PoliceRef).
CREATE TABLE VersGKV (
    ID decimal(18,0) IDENTITY(1,1) PRIMARY KEY,
    Person decimal(18,0),
    GV_KV_PoliceRef decimal(18,0),
    GV_KV_Btr money
);
