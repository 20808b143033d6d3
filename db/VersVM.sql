-- VersVM: the consents of a broker's mandate (VM) and of a data-use declaration (DVM) for a contract (VM_PoliceRef).
CREATE TABLE VersVM (
    ID decimal(18,0) IDENTITY(1,1) PRIMARY KEY,
    VM_PoliceRef decimal(18,0),
    VM_Datenverwendung datetime,
    VM_Kommunikation datetime
);
