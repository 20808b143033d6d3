-- FehlzeitenArten: the setup list of absence types.
CREATE TABLE FehlzeitenArten (
    Art nvarchar(50)
);
