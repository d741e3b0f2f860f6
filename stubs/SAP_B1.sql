-- Stand-in for a SAP Business One company database (SAPLIMA, SAPLIMA_SELVA): only the tables and
-- columns that src/Service1.asmx.cs reads, no rows. The start command loads it into both companies.
CREATE TABLE OCRD (
    CardCode VARCHAR(15) NOT NULL PRIMARY KEY,
    CardName VARCHAR(100),
    CardType CHAR(1),
    LicTradNum VARCHAR(32),
    U_LANTAVO_CorreoFE VARCHAR(100),
    Phone1 VARCHAR(20),
    Phone2 VARCHAR(20),
    Cellular VARCHAR(50)
);

CREATE TABLE CRD1 (
    CardCode VARCHAR(15) NOT NULL,
    AdresType CHAR(1),
    Street VARCHAR(100)
);
