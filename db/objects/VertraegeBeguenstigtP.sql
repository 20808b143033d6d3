-- VertraegeBeguenstigtP: the beneficiaries (BeguenstigtID) of each contract (VID).
CREATE VIEW VertraegeBeguenstigtP AS
SELECT LV_PoliceRef AS VID, LV_BeguenstigtLeben AS BeguenstigtID FROM VersLV WHERE LV_BeguenstigtLeben IS NOT NULL
UNION SELECT LV_PoliceRef, LV_BeguenstigtTod FROM VersLV WHERE LV_BeguenstigtTod IS NOT NULL;
