-- ImmoEigentuemer: the owners (Person) of a property (ImmoAnlagen) and their share in percent.
CREATE TABLE ImmoEigentuemer (
    ImmoAnlagen bigint NOT NULL,
    Person decimal(18,0) NOT NULL,
    Anteil decimal(5,2),
    PRIMARY KEY (ImmoAnlagen, Person)
);
