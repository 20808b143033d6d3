-- MitarbZusaetze: the setup list of employee extras.
CREATE TABLE MitarbZusaetze (
    Art nvarchar(50)
);
