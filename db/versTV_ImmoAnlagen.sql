-- versTV_ImmoAnlagen: the insured locations (ImmoAnlagen) of a technical insurance detail row (versTV).
CREATE TABLE versTV_ImmoAnlagen (
    versTV int,
    ImmoAnlagen int
);
