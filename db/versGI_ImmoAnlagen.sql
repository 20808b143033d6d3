-- versGI_ImmoAnlagen: the insured locations (ImmoAnlagen) of a commercial property detail row (versGI).
CREATE TABLE versGI_ImmoAnlagen (
    versGI int,
    ImmoAnlagen int
);
