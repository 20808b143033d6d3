-- vLru: the recent-use list as SearchService reads it.
CREATE VIEW vLru AS
SELECT Relation, RelationsID, Mitarbeiter, Updatedatum
FROM LRU;
