-- Fib4Data_Haushaltspersonen: the persons of the customer @KID (KID, KNr: that customer) and, with @InklAg = 1, the
-- employers of these persons: the own person of the company customer that Person.AG names (KID, KNr: that company).
CREATE FUNCTION Fib4Data_Haushaltspersonen(@KID decimal(18,0), @InklAg int)
RETURNS TABLE
AS
RETURN (
    SELECT p.ID AS Id, p.Vorname, p.Name, p.PersonArt, k.Nummer AS KNr, k.ID AS KID
    FROM Person p JOIN Kunden k ON k.ID = p.Kunden
    WHERE p.Kunden = @KID
    UNION
    SELECT ag.ID, ag.Vorname, ag.Name, ag.PersonArt, f.Nummer, f.ID
    FROM Person p JOIN Kunden f ON f.ID = p.AG JOIN Person ag ON ag.ID = f.Person
    WHERE p.Kunden = @KID AND @InklAg = 1
)
