-- versMA_ImmoAnlagen: the insured locations (ImmoAnlagen) of a machinery detail row (versMA).
CREATE TABLE versMA_ImmoAnlagen (
    versMA int,
    ImmoAnlagen int
);
