-- VersGKV: the statutory health insurance of a person, with its contribution (GV_KV_Btr) and contract (GV_KV_PoliceRef).
CREATE TABLE VersGKV (
    ID decimal(18,0) IDENTITY(1,1) PRIMARY KEY,
    Person decimal(18,0),
    GV_KV_PoliceRef decimal(18,0),
    GV_KV_Btr money,
    GV_KV_Fam bit,
    GV_PV_Btr money,
    GV_PV_BtrAn money,
    GV_KV_Wahltarif bit,
    GV_KV_LFZ int,
    GV_PV_Satz decimal(5,2)
);
