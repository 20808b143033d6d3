-- Mitarbeiterstatus: the setup list of employee status.
CREATE TABLE Mitarbeiterstatus (
    Art nvarchar(50)
);
