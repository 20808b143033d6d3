-- Verbindlichkeit: the loan details of a contract (VK_VPRef).
CREATE TABLE Verbindlichkeit (
    ID decimal(18,0) IDENTITY(1,1) PRIMARY KEY,
    VK_VPRef decimal(18,0)
);
