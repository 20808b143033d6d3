-- BeruflicheGefahren: the setup list of occupational hazards.
CREATE TABLE BeruflicheGefahren (
    Bezeichnung nvarchar(100)
);
