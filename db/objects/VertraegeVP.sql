-- VertraegeVP: the insured persons (VPID) of each contract (VID).
CREATE VIEW VertraegeVP AS
SELECT LV_PoliceRef AS VID, LV_VersPerson AS VPID FROM VersLV WHERE LV_VersPerson IS NOT NULL
UNION SELECT KV_PoliceRef, KV_VerspersonID FROM VersKV WHERE KV_VerspersonID IS NOT NULL
UNION SELECT UV_PoliceRef, UV_VerspersonID FROM VersUV WHERE UV_VerspersonID IS NOT NULL
UNION SELECT GV_KV_PoliceRef, Person FROM VersGKV WHERE Person IS NOT NULL;
