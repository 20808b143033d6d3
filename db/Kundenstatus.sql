-- Kundenstatus: the setup list of customer status.
CREATE TABLE Kundenstatus (
    Art nvarchar(50)
);
