-- versBLV_ImmoAnlagen: the risk locations (ImmoAnlagen) of a BLV detail row (versBLV).
CREATE TABLE versBLV_ImmoAnlagen (
    versBLV decimal(18,0),
    ImmoAnlagen int
);
