-- Fib4Data_Vertrag_VM: the broker's mandate consents (VersVM) under the names the contract service reads.
CREATE VIEW Fib4Data_Vertrag_VM AS
SELECT VM_PoliceRef AS PoliceRef, ID AS VMID, VM_Datenverwendung AS Datenverwendung, VM_Kommunikation AS Kommunikation
FROM VersVM
