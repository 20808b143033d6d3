-- Fib4Data_Vertrag_GKV: the statutory health insurance details (VersGKV) under the names the contract service reads.
CREATE VIEW Fib4Data_Vertrag_GKV AS
SELECT GV_KV_PoliceRef AS PoliceRef, ID AS GKVID, Person, GV_KV_Fam AS Fam, GV_KV_Btr AS KVBtr, GV_KV_LFZ AS LFZ,
       GV_PV_Satz AS PVSatz, GV_PV_Btr AS PVBtr, GV_PV_BtrAn AS BtrAn, GV_KV_Wahltarif AS Wahltarif
FROM VersGKV
