/*
 * Tests the client lookups that read the SAP Business One company databases SAPLIMA and
 * SAPLIMA_SELVA, and the SGA manifests. Rows are seeded straight into those databases with mSql,
 * then read back through the service's list and table methods. mClienteSap derives every stored
 * value from one unique code, so each assertion can predict its answer exactly. Answers with no
 * fixed order are sorted before comparing. The last tests pin down which database each method
 * reads: the plain methods also find clients held only in TB_CLIENTE or SAPLIMA_SELVA, while the
 * V3_1 methods read SAPLIMA for project 1 and SAPLIMA_SELVA for project 2.
 */
using static WebService1.Tests.Soap;

namespace WebService1.Tests
{
    // Clients of the SAP Business One companies and the SGA manifests
    public class SapTests
    {
        // Un cliente con dos direcciones de despacho ('S') y una de facturación, que no se lista
        private static async Task<string> mClienteSap(string sBase, string sNombre)
        {
            string sCodigo = mUnico("C");
            await mSql("INSERT INTO [" + sBase + "].[dbo].[OCRD] (CardCode, CardName, CardType, LicTradNum, U_LANTAVO_CorreoFE, Phone1, Phone2, Cellular) VALUES ('"
                + sCodigo + "', '" + sNombre + "', 'C', 'RUC-" + sCodigo + "', '" + sCodigo + "@lantavo.pe', '01-" + sCodigo + "', '', '9-" + sCodigo + "')");
            // The addresses go into the CRD1 table of the same base, so a SELVA client's addresses
            // live only in SAPLIMA_SELVA.
            await mSql("INSERT INTO [" + sBase + "].[dbo].[CRD1] (CardCode, AdresType, Street) VALUES ('" + sCodigo + "', 'S', 'Av. Uno " + sCodigo
                + "'), ('" + sCodigo + "', 'S', 'Jr. Dos " + sCodigo + "'), ('" + sCodigo + "', 'B', 'Factura " + sCodigo + "')");
            return sCodigo;
        }

        /// <summary>
        /// The two ship-to streets in ordinal order, matching results after .Order(), since "Av."
        /// sorts before "Jr.".
        /// </summary>
        private static List<string> mDirecciones(string sCodigo)
        {
            return new List<string> { "Av. Uno " + sCodigo, "Jr. Dos " + sCodigo };
        }

        [Fact]
        public async Task BusquedaDeClientesPorParteDelNombre()
        {
            // The unique marker sits at the start of one name and the end of the other, so both
            // searches must match anywhere in the name.
            string sMarca = mUnico("Bodega");
            string sAlfa = await mClienteSap("SAPLIMA", sMarca + " Alfa");
            string sBeta = await mClienteSap("SAPLIMA", "Beta " + sMarca);
            // The list methods return "code/name" strings; the _DESA methods elsewhere take that
            // same form as sIdCliente.
            List<string> lEsperada = new List<string> { sAlfa + "/" + sMarca + " Alfa", sBeta + "/Beta " + sMarca };
            Assert.Equal(lEsperada.Order(), (await mLista("mMostrarListaCliente", "sNomCliente", sMarca)).Order());
            Assert.Equal(lEsperada.Order(), (await mLista("mMostrarListaCliente_DESA", "sNomCliente", sMarca)).Order());
            // Each table row joins to code|name|2.
            List<string> lFilas = new List<string> { sAlfa + "|" + sMarca + " Alfa|2", sBeta + "|Beta " + sMarca + "|2" };
            Assert.Equal(lFilas.Order(), (await mTabla("mObtenerClientes", "sNombreCliente", sMarca)).Select(f => string.Join("|", f)).Order());
            Assert.Equal(lFilas.Order(), (await mTabla("mObtenerClientes_V3_1", "sNombreCliente", sMarca, "sIdProyecto", "1")).Select(f => string.Join("|", f)).Order());
        }

        [Fact]
        public async Task DireccionesDeDespacho()
        {
            string sNombre = mUnico("Minimarket ");
            string sCodigo = await mClienteSap("SAPLIMA", sNombre);
            Assert.Equal(mDirecciones(sCodigo), (await mLista("mMostrarDirecciones", "sIdCliente", sCodigo, "sIdProyecto", "1")).Order());
            // The _DESA method takes the code/name form, while the other two take the bare code
            // plus a project.
            Assert.Equal(mDirecciones(sCodigo), (await mLista("mMostrarDirecciones_DESA", "sIdCliente", sCodigo + "/" + sNombre)).Order());
            Assert.Equal(mDirecciones(sCodigo), (await mLista("mMostrarDirecciones_V3_1", "sIdCliente", sCodigo, "sIdProyecto", "1")).Order());
        }

        [Fact]
        public async Task DocumentoTributario()
        {
            string sNombre = mUnico("Ferreteria ");
            string sCodigo = await mClienteSap("SAPLIMA", sNombre);
            // The tax id comes from LicTradNum.
            Assert.Equal(new[] { "RUC-" + sCodigo }, await mLista("mMostrarDocumento", "sIdCliente", sCodigo));
            Assert.Equal(new[] { "RUC-" + sCodigo }, await mLista("mMostrarDocumento_DESA", "sIdCliente", sCodigo + "/" + sNombre));
        }

        [Fact]
        public async Task Correo()
        {
            string sNombre = mUnico("Libreria ");
            string sCodigo = await mClienteSap("SAPLIMA", sNombre);
            // The email comes from U_LANTAVO_CorreoFE.
            Assert.Equal(new[] { sCodigo + "@lantavo.pe" }, await mLista("mMostrarCorreo", "sIdCliente", sCodigo));
            Assert.Equal(new[] { sCodigo + "@lantavo.pe" }, await mLista("mMostrarCorreo_DESA", "sIdCliente", sCodigo + "/" + sNombre));
        }

        [Fact]
        public async Task DocumentoYCorreo()
        {
            string sCodigo = await mClienteSap("SAPLIMA", mUnico("Botica "));
            // One row holding the tax id and then the email.
            string[] aFila = { "RUC-" + sCodigo, sCodigo + "@lantavo.pe" };
            Assert.Equal(aFila, Assert.Single(await mTabla("mObtener_Documento_Correo", "sIdCliente", sCodigo)));
            Assert.Equal(aFila, Assert.Single(await mTabla("mObtener_Documento_Correo_V3_1", "sIdCliente", sCodigo, "sIdProyecto", "1")));
        }

        [Fact]
        public async Task TelefonosSinLosVacios()
        {
            string sNombre = mUnico("Panaderia ");
            string sCodigo = await mClienteSap("SAPLIMA", sNombre);
            string[] aTelefonos = { "01-" + sCodigo, "9-" + sCodigo };
            // Phone2 is seeded empty, so only Phone1 and Cellular come back, in that order.
            Assert.Equal(aTelefonos, await mLista("mMostrarOtros", "sIdCliente", sCodigo));
            Assert.Equal(aTelefonos, await mLista("mMostrarOtros_DESA", "sIdCliente", sCodigo + "/" + sNombre));
            Assert.Equal(aTelefonos, await mLista("mMostrarOtros_V3_1", "sIdCliente", sCodigo, "sIdProyecto", "1"));
        }

        [Fact]
        public async Task ManifiestosDelConductorDeHoy()
        {
            string sConductor = mUnico("D");
            // A random multiple of ten, so base, base+1 and base+2 stay within one block of ten
            // and can't partly overlap another run's block.
            int iBase = Random.Shared.Next(1, 200000) * 10;
            string sHoy = DateTime.Today.ToString("yyyy-MM-dd");
            // Two manifests dated today, at 00:00 and 23:00, and one dated 2016 that must be left
            // out.
            await mSql("INSERT INTO [SAPLIMA_SGA].[dbo].[SGAA_Manifiesto] VALUES (" + iBase + ", '" + sConductor + "', '" + sHoy + " 00:00:00'), ("
                + (iBase + 1) + ", '" + sConductor + "', '" + sHoy + " 23:00:00'), (" + (iBase + 2) + ", '" + sConductor + "', '2016-12-10 08:00:00')");
            // Detail rows: base has 3 and 4, base+1 has 5, and the old manifest has 9.
            await mSql("INSERT INTO [SAPLIMA_SGA].[dbo].[SGAA_ManifiestoDetalle] VALUES (" + iBase + ", 3), (" + iBase + ", 4), (" + (iBase + 1) + ", 5), (" + (iBase + 2) + ", 9)");
            List<string> lFilas = (await mTabla("mObtenerManifiestos", "sIdSGA", sConductor)).Select(f => string.Join("|", f)).Order().ToList();
            // Each row is the manifest id, its detail count and its sum: base gives 2 rows
            // totalling 7, base+1 gives 1 row of 5, and the old manifest is absent.
            Assert.Equal(new[] { iBase + "|2|7", (iBase + 1) + "|1|5" }, lFilas);
        }

        [Fact]
        public async Task Busqueda_SaplimaPrimeroLuegoTbClienteLuegoSelva()
        {
            string sMarca = mUnico("Tienda");
            string sSap = await mClienteSap("SAPLIMA", sMarca + " Sap");
            // Adds a TB_CLIENTE client named marker plus " Nuevo", so the same marker matches
            // clients in both sources.
            Assert.Equal("1", await mTexto("mRegistrarNuevoCiente_V3_1", "sNombre", sMarca, "sApellido", "Nuevo", "sDocumento", "1", "sMovil", "1",
                "sPersona", "N", "sDepartamento", "Lima", "sProvincia", "Lima", "sDistrito", "Rimac", "sDireccion", "Jr. Tres", "sMac", "x", "sCorreo", ""));
            // mMostrarListaCliente suma los de TB_CLIENTE; mObtenerClientes solo busca en TB_CLIENTE si SAPLIMA no tiene ninguno
            List<string> lLista = await mLista("mMostrarListaCliente", "sNomCliente", sMarca);
            // Two matches: the SAP client and the TB_CLIENTE one.
            Assert.Equal(2, lLista.Count);
            Assert.Contains(lLista, s => s.EndsWith("/" + sMarca + " Nuevo"));
            // The bare marker returns only the SAP row; the full TB_CLIENTE name, which SAPLIMA
            // lacks, returns that client, whose column 1 holds name and surname.
            Assert.Equal(sSap, Assert.Single(await mTabla("mObtenerClientes", "sNombreCliente", sMarca))[0]);
            Assert.Equal(sMarca + " Nuevo", Assert.Single(await mTabla("mObtenerClientes", "sNombreCliente", sMarca + " Nuevo"))[1]);

            string sSelvaNombre = mUnico("Selva ");
            string sSelva = await mClienteSap("SAPLIMA_SELVA", sSelvaNombre);
            // A client seeded only in SAPLIMA_SELVA is still found by the plain methods, which
            // also serve its addresses, documents and phones.
            Assert.Equal(sSelva, Assert.Single(await mTabla("mObtenerClientes", "sNombreCliente", sSelvaNombre))[0]);
            Assert.Equal(mDirecciones(sSelva), (await mLista("mMostrarDirecciones", "sIdCliente", sSelva, "sIdProyecto", "1")).Order());
            Assert.Equal(new[] { "RUC-" + sSelva, sSelva + "@lantavo.pe" }, Assert.Single(await mTabla("mObtener_Documento_Correo", "sIdCliente", sSelva)));
            Assert.Equal(new[] { "01-" + sSelva, "9-" + sSelva }, await mLista("mMostrarOtros", "sIdCliente", sSelva));
        }

        [Fact]
        public async Task V3_1_ElProyecto1UsaSaplimaYLosDemasSelva()
        {
            string sNombre = mUnico("Selva ");
            string sSelva = await mClienteSap("SAPLIMA_SELVA", sNombre);
            // For project 1, all four V3_1 methods return nothing for a client that exists only in
            // SAPLIMA_SELVA.
            Assert.Empty(await mTabla("mObtenerClientes_V3_1", "sNombreCliente", sNombre, "sIdProyecto", "1"));
            Assert.Empty(await mLista("mMostrarDirecciones_V3_1", "sIdCliente", sSelva, "sIdProyecto", "1"));
            Assert.Empty(await mTabla("mObtener_Documento_Correo_V3_1", "sIdCliente", sSelva, "sIdProyecto", "1"));
            Assert.Empty(await mLista("mMostrarOtros_V3_1", "sIdCliente", sSelva, "sIdProyecto", "1"));
            // For project 2, the same methods return that client's full data.
            Assert.Equal(sSelva, Assert.Single(await mTabla("mObtenerClientes_V3_1", "sNombreCliente", sNombre, "sIdProyecto", "2"))[0]);
            Assert.Equal(mDirecciones(sSelva), (await mLista("mMostrarDirecciones_V3_1", "sIdCliente", sSelva, "sIdProyecto", "2")).Order());
            Assert.Equal(new[] { "RUC-" + sSelva, sSelva + "@lantavo.pe" }, Assert.Single(await mTabla("mObtener_Documento_Correo_V3_1", "sIdCliente", sSelva, "sIdProyecto", "2")));
            Assert.Equal(new[] { "01-" + sSelva, "9-" + sSelva }, await mLista("mMostrarOtros_V3_1", "sIdCliente", sSelva, "sIdProyecto", "2"));
        }

        [Fact]
        public async Task Error_LaSentenciaRechazadaVuelveComoRespuesta()
        {
            // A rejected statement does not fail the call: the database's error message comes back
            // as the method's text.
            Assert.Contains("TABLA_QUE_NO_EXISTE' doesn't exist", await mTexto("mInsertarBDinfo", "SQuery", "SELECT * FROM TABLA_QUE_NO_EXISTE"));
        }
    }
}
