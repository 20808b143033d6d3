-- versBLV_ImmoAnlagen: the risk locations (ImmoAnlagen) of a BLV detail row (versBLV).
CREATE TABLE versBLV_ImmoAnlagen (
    versBLV int,
    ImmoAnlagen int
);
