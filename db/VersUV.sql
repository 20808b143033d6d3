-- VersUV: the accident insurance details of a contract (UV_PoliceRef) for an insured person.
CREATE TABLE VersUV (
    ID decimal(18,0) IDENTITY(1,1) PRIMARY KEY,
    UV_PoliceRef decimal(18,0),
    UV_VerspersonID decimal(18,0),
    UV_Progression decimal(9,2),
    UV_BasisInv money
);
