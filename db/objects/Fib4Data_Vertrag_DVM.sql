-- Fib4Data_Vertrag_DVM: the data-use consents (VersVM, as DVM writes them) under the names the contract service reads.
CREATE VIEW Fib4Data_Vertrag_DVM AS
SELECT VM_PoliceRef AS PoliceRef, VM_Datenverwendung AS Datenverwendung, VM_Kommunikation AS Kommunikation
FROM VersVM
