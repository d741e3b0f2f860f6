-- Stand-in for the SGA database (SAPLIMA_SGA): only the tables and columns that
-- src/Service1.asmx.cs reads, no rows. The start command loads it.
CREATE TABLE SGAA_Manifiesto (
    Id_Manifiesto INT NOT NULL PRIMARY KEY,
    Id_Conductor VARCHAR(20),
    FechaHoraInicio DATETIME(3)
);

CREATE TABLE SGAA_ManifiestoDetalle (
    Id_Manifiesto INT NOT NULL,
    CantidadBulto INT
);
