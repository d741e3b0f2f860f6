/*
 * Runs the service's operations against its own database over SOAP: registering devices and
 * clients, recording visits and route events, then reading them back. Helpers build the repeated
 * name-value argument arrays, and each test makes fresh identifiers with mUnico so its rows can be
 * told apart from earlier runs. Some tests depend on call order: a device is registered first,
 * then its session state moves through 0, 1, 2 and 3 as route and visit start and end events are
 * recorded. Seed rows go in through mSql, and a row's existence is checked by sending a SELECT to
 * mInsertarBDinfo, which answers "1" when a row matches and "0" when none does.
 */
using static WebService1.Tests.Soap;

namespace WebService1.Tests
{
    // The service's own database LANTAVO_WEB
    public class LantavoTests
    {
        /// <summary>
        /// Extra name-value pairs taken by the _V3_1 route events on top of mGps; the sVersion
        /// value 3.1 is what EventosV3_1 later looks for in the SEGUIMIENTO row.
        /// </summary>
        private static readonly string[] aExtras = { "iTipoUbicacion", "1", "bStatusGPS", "1", "iTipoConexionInternet", "2", "bStatusInternet", "1", "sVersion", "3.1" };

        /// <summary>
        /// Fixed GPS arguments for a device, with any further pairs appended; the coordinates never
        /// change, so a test can find its tracking row by LATITUD '-12.0464'.
        /// </summary>
        private static string[] mGps(string sMac, params string[] aMas)
        {
            return new[] { "sLatitud", "-12.0464", "sLongitud", "-77.0428", "sUbicacion", "Lima", "sMac", sMac, "sNivelBateria", "80" }.Concat(aMas).ToArray();
        }

        /// <summary>
        /// Visit form fields in which only sMovil varies, so visits of one client can be told
        /// apart; the client signature is a 6000-character string of 'F'.
        /// </summary>
        private static string[] mVisita(string sMovil)
        {
            return new[] { "sTipo", "Bodega", "sDireccion", "Av. Uno 1", "sContacto", "Rosa", "sMovil", sMovil, "sPedido", "SI",
                "sSolicitudCredito", "NO", "sObservacion", "conforme", "sFirmaCliente", new string('F', 6000) };
        }

        /// <summary>
        /// Registers a fresh MAC and expects "1" for a first registration (UsuarioDelDispositivo
        /// shows that a repeat answers "2"); the MAC is returned for the test's later calls.
        /// </summary>
        private static async Task<string> mDispositivo()
        {
            string sMac = mUnico("MAC");
            Assert.Equal("1", await mTexto("mRegistrarNuevoUuario", "sIdMac", sMac));
            return sMac;
        }

        /// <summary>
        /// Registers the client through the V3_1 method, looks it up by first name with
        /// mObtenerClientes and returns column 0 of the one matching row as its id. The name must
        /// be unique, or Assert.Single fails.
        /// </summary>
        private static async Task<string> mClienteNuevo(string sNombre)
        {
            Assert.Equal("1", await mTexto("mRegistrarNuevoCiente_V3_1", "sNombre", sNombre, "sApellido", "Quispe", "sDocumento", "45678912", "sMovil", "987654321",
                "sPersona", "N", "sDepartamento", "Lima", "sProvincia", "Lima", "sDistrito", "Surco", "sDireccion", "Jr. Sol 5", "sMac", "x", "sCorreo", "q@lantavo.pe"));
            return Assert.Single(await mTabla("mObtenerClientes", "sNombreCliente", sNombre))[0];
        }

        /// <summary>
        /// Both session-state methods must report the same state; the tests expect 0 before a route
        /// and after it ends, 1 after route start, 2 during a visit and 3 after a visit ends.
        /// </summary>
        private static async Task mEstado(string sMac, string sEstado)
        {
            Assert.Equal(sEstado, await mTexto("mValidacionSesion", "sMac", sMac));
            Assert.Equal(sEstado, await mTexto("mValStatus", "sMac", sMac));
        }

        [Fact]
        public async Task SumaGrabaSuResultado()
        {
            // Random six-digit operand, so a row left by an earlier run is unlikely to match; with
            // iA = 123456 the expected sum is "123463".
            int iA = Random.Shared.Next(100000, 999999);
            Assert.Equal((iA + 7).ToString(), await mTexto("mSuma", "a", iA.ToString(), "b", "7"));
            // The SELECT answering "1" shows that mSuma stored its result in TBWS.
            Assert.Equal("1", await mTexto("mInsertarBDinfo", "SQuery", "SELECT * FROM [TBWS] WHERE WS='" + (iA + 7) + "'"));
        }

        [Fact]
        public async Task DepartamentosProvinciasDistritos()
        {
            string sDep = mUnico("Dep");
            // Seeds a unique department with province P1 (districts D1, D2) and P2 (D3); P1
            // appears twice, yet the expected province list holds it once, in order P1 then P2.
            await mSql("INSERT INTO TB_UBIGEO VALUES ('" + sDep + "', '" + sDep + "-P1', 'D1'), ('" + sDep + "', '" + sDep + "-P1', 'D2'), ('" + sDep + "', '" + sDep + "-P2', 'D3')");
            // Contains rather than Equal, since other departments already exist in the table.
            Assert.Contains(sDep, await mLista("mMostrarDepatamentos"));
            Assert.Equal(new[] { sDep + "-P1", sDep + "-P2" }, await mLista("mMostrarProvincias", "sDepartamento", sDep));
            Assert.Equal(new[] { "D1", "D2" }, await mLista("mMostrarDistritos", "sProvincia", sDep + "-P1"));
        }

        [Fact]
        public async Task ReporteWebDeVisitasPorCliente()
        {
            string sMac = await mDispositivo();
            string sNombre = mUnico("Reporte");
            string sId = await mClienteNuevo(sNombre);
            // mRegistroVenta takes the client id, the visit fields, email, document and a visit
            // id, all appended after the GPS pairs.
            Assert.Equal("1", await mTexto("mRegistroVenta", mGps(sMac, new[] { "sIdCliente", sId }.Concat(mVisita("911")).Concat(new[] { "sCorreo", "r@x.pe", "sDocumento", "1", "sIdVisita", "5" }).ToArray())));
            string sHoy = DateTime.Now.ToString("yyyy-MM-dd");
            // Filtering by today's date range, this device and project 1 must return exactly the
            // one visit just recorded.
            List<string> lFila = Assert.Single(await mTabla("mConsultarVisitaXcliente", "sNomCliente", sNombre, "sFchDesde", sHoy, "sFchHasta", sHoy, "sImei", sMac, "sIdProyecto", "1"));
            // Row layout: name plus surname, client id, a timestamp beginning with today's date,
            // then the visit fields and email; the signature, document and visit id are not in it.
            Assert.Equal(new[] { sNombre + " Quispe", sId }, lFila.Take(2));
            Assert.StartsWith(sHoy + " ", lFila[2]);
            Assert.Equal(new[] { "Bodega", "Av. Uno 1", "Rosa", "911", "SI", "NO", "conforme", "r@x.pe" }, lFila.Skip(3));
            // A date range in the past gives no rows for the same client.
            Assert.Empty(await mTabla("mConsultarVisitaXcliente", "sNomCliente", sNombre, "sFchDesde", "2020-01-01", "sFchHasta", "2020-01-02", "sImei", sMac, "sIdProyecto", "1"));
            // The timestamp read from the report is passed back as sFchDetalle and finds that same
            // visit's detail row, which ends with the timestamp.
            List<string> lDetalle = Assert.Single(await mTabla("mConsultarDetalleXcliente", "sIdCliente", sId, "sFchDetalle", lFila[2]));
            Assert.Equal(new[] { sId, "Bodega", "Av. Uno 1", "Rosa", "911", "SI", "NO", "conforme", "r@x.pe", lFila[2] }, lDetalle);
        }

        [Fact]
        public async Task RegistrarVisitaPorNombreOPorCodigo()
        {
            string sMac = await mDispositivo();
            string sSap = mUnico("C");
            string sSapNombre = mUnico("Sap ");
            // Seeds a business partner directly in SAPLIMA, so visits given its name resolve to
            // its CardCode.
            await mSql("INSERT INTO [SAPLIMA].[dbo].[OCRD] (CardCode, CardName, CardType) VALUES ('" + sSap + "', '" + sSapNombre + "', 'C')");
            string sNuevo = mUnico("Nuevo");
            string sId = await mClienteNuevo(sNuevo);
            string[] aDesa = { "sCorreo", "c@x.pe", "sDocumento", "20100" };
            // mRegistrarVisitaCliente and its _DESA form resolve the client from sNomCliente: the
            // SAP name maps to sSap, and the new client's name plus surname maps to its id (see
            // column 2 of mConsultarVisitas below).
            Assert.Equal("1", await mTexto("mRegistrarVisitaCliente", mGps(sMac, new[] { "sNomCliente", sSapNombre }.Concat(mVisita("901")).ToArray())));
            Assert.Equal("1", await mTexto("mRegistrarVisitaCliente_DESA", mGps(sMac, new[] { "sNomCliente", sSapNombre }.Concat(mVisita("902")).Concat(aDesa).ToArray())));
            Assert.Equal("1", await mTexto("mRegistrarVisitaCliente_DESA", mGps(sMac, new[] { "sNomCliente", sNuevo + " Quispe" }.Concat(mVisita("903")).Concat(aDesa).ToArray())));
            // un cliente que no esta en ninguna tabla no se registra ni se da por registrado
            Assert.Equal("", await mTexto("mRegistrarVisitaCliente", mGps(sMac, new[] { "sNomCliente", mUnico("Nadie ") }.Concat(mVisita("906")).ToArray())));
            // The _PROD method and mRegistroVenta take sIdCliente directly instead of a name.
            Assert.Equal("1", await mTexto("mRegistrarVisitaCliente_PROD", mGps(sMac, new[] { "sIdCliente", sId }.Concat(mVisita("904")).Concat(aDesa).ToArray())));
            Assert.Equal("1", await mTexto("mRegistroVenta", mGps(sMac, new[] { "sIdCliente", sId }.Concat(mVisita("905")).Concat(aDesa).Concat(new[] { "sIdVisita", "V5" }).ToArray())));
            // The unmatched 906 visit is absent, so the five rows come back in registration order;
            // column 2 holds the client and column 1 the visit id given to mRegistroVenta.
            List<List<string>> lVisitas = await mTabla("mConsultarVisitas", "sMac", sMac);
            Assert.Equal(new[] { sSap, sSap, sId, sId, sId }, lVisitas.Select(f => f[2]));
            Assert.Equal("V5", lVisitas[4][1]);
            // el movil de una visita se suma a los telefonos del cliente, una sola vez
            Assert.Equal(new[] { "987654321", "903", "904", "905" }, await mLista("mMostrarOtros", "sIdCliente", sId));
        }

        [Fact]
        public async Task UsuarioDelDispositivo()
        {
            string sMac = await mDispositivo();
            // Registering the same MAC again answers "2" instead of "1".
            Assert.Equal("2", await mTexto("mRegistrarNuevoUuario", "sIdMac", sMac));
            // Sets a name directly so the lookups below have one to return.
            await mSql("UPDATE TB_USUARIO SET NOMB_AP='Ana Diaz' WHERE MAC='" + sMac + "'");
            // For a known device mValUsuario joins the flag "1" and the name with no separator; an
            // unknown device gets "0" alone.
            Assert.Equal("1Ana Diaz", await mTexto("mValUsuario", "sMac", sMac));
            Assert.Equal("0", await mTexto("mValUsuario", "sMac", "desconocido"));
            Assert.Equal("Ana Diaz", await mTexto("mInfoUsuario", "sMac", sMac));
            Assert.Equal(new[] { sMac, "Ana Diaz", "1" }, Assert.Single(await mTabla("mObtenerUsuarioMovil", "sIdMac", sMac)));
            // The V3_1 row has five columns: the first three match the older method, column 3 is
            // the route id and column 4 the session state, "0" before any route.
            List<string> lV3 = Assert.Single(await mTabla("mObtenerUsuarioMovil_V3_1", "sIdMac", sMac));
            Assert.Equal(new[] { sMac, "Ana Diaz", "1" }, lV3.Take(3));
            Assert.Equal("0", lV3[4]);
            Assert.Equal(new[] { "True", "1" }, Assert.Single(await mTabla("mObtenerEstadoSeguimiento", "sIdMac", sMac)));
            // An unknown device still yields one row, made of five "--" placeholders.
            Assert.Equal(new[] { "--", "--", "--", "--", "--" }, Assert.Single(await mTabla("mObtenerUsuarioMovil_V3_1", "sIdMac", "desconocido")));
        }

        [Fact]
        public async Task UnDiaDeRecorridoConDosVisitas()
        {
            string sMac = await mDispositivo();
            await mEstado(sMac, "0");
            // The route id is read before the route starts; it stays the same through the visits
            // and changes once the route ends.
            string sRuta = Assert.Single(await mTabla("mObtenerUsuarioMovil_V3_1", "sIdMac", sMac))[3];
            Assert.Equal("1", await mTexto("mGrabarInicioRecorrido", mGps(sMac)));
            await mEstado(sMac, "1");
            Assert.Equal("1", await mTexto("mGrabarRutaSeguimiento", mGps(sMac)));
            string sIdCliente = await mClienteNuevo(mUnico("Ruta"));
            // Each pass records one visit within the route; visits accumulate, so
            // mConsultarVisitas lists 1 row after the first pass and 2 after the second.
            for (int iVisita = 1; iVisita <= 2; iVisita++)
            {
                Assert.Equal("1", await mTexto("mGrabarInicioVisita", mGps(sMac)));
                await mEstado(sMac, "2");
                // sMovil becomes "91" then "92"; email and document are sent empty.
                Assert.Equal("1", await mTexto("mRegistrarVisitaCliente_PROD", mGps(sMac, new[] { "sIdCliente", sIdCliente }.Concat(mVisita("9" + iVisita)).Concat(new[] { "sCorreo", "", "sDocumento", "" }).ToArray())));
                Assert.Equal("1", await mTexto("mGrabarFinVisita", mGps(sMac)));
                await mEstado(sMac, "3");
                Assert.Equal(iVisita, (await mTabla("mConsultarVisitas", "sMac", sMac)).Count);
                // Columns 2 to 4 must stay at flag "1", the same route id and state "3".
                Assert.Equal(new[] { "1", sRuta, "3" }, Assert.Single(await mTabla("mObtenerUsuarioMovil_V3_1", "sIdMac", sMac)).Skip(2));
            }
            // The tracking point recorded earlier must be stored under this route id with the
            // fixed latitude.
            Assert.Equal("1", await mTexto("mInsertarBDinfo", "SQuery", "SELECT * FROM TB_DET_REGVEN WHERE ID_REGVEN=" + sRuta + " AND EVENTO='SEGUIMIENTO' AND LATITUD='-12.0464'"));
            Assert.Equal("1", await mTexto("mGrabarFinRecorrido", mGps(sMac)));
            await mEstado(sMac, "0");
            // Ending the route issues a new route id and empties the device's visit list.
            Assert.NotEqual(sRuta, Assert.Single(await mTabla("mObtenerUsuarioMovil_V3_1", "sIdMac", sMac))[3]);
            Assert.Empty(await mTabla("mConsultarVisitas", "sMac", sMac));
        }

        [Fact]
        public async Task EventosV3_1()
        {
            string sMac = await mDispositivo();
            // The V3_1 route start answers with a table row: columns 0 and 2 are "1", and column 1
            // is the route id used by the SELECT below.
            List<string> lInicio = Assert.Single(await mTabla("mGrabarInicioRecorrido_V3_1", mGps(sMac, aExtras)));
            Assert.Equal("1", lInicio[0]);
            Assert.Equal("1", lInicio[2]);
            await mEstado(sMac, "1");
            Assert.Equal("1", await mTexto("mGrabarRutaSeguimiento_V3_1", mGps(sMac, aExtras)));
            Assert.Equal("1", await mTexto("mGrabarInicioVisita_V3_1", mGps(sMac, aExtras)));
            await mEstado(sMac, "2");
            Assert.Equal("1", await mTexto("mGrabarFinVisita_V3_1", mGps(sMac, aExtras)));
            await mEstado(sMac, "3");
            // The tracking row for this route must carry the version sent in aExtras.
            Assert.Equal("1", await mTexto("mInsertarBDinfo", "SQuery", "SELECT * FROM TB_DET_REGVEN WHERE ID_REGVEN=" + lInicio[1] + " AND EVENTO='SEGUIMIENTO' AND VERSION='3.1'"));
            Assert.Equal("1", await mTexto("mGrabarFinRecorrido_V3_1", mGps(sMac, aExtras)));
            await mEstado(sMac, "0");
        }

        [Fact]
        public async Task DispositivoDesconocido()
        {
            // An unknown device gets "-1" from mValStatus but empty text from mValidacionSesion,
            // whereas for a registered device both methods agree.
            Assert.Equal("-1", await mTexto("mValStatus", "sMac", "desconocido"));
            Assert.Equal("", await mTexto("mValidacionSesion", "sMac", "desconocido"));
        }

        [Fact]
        public async Task ProgramacionDeSeguimiento()
        {
            // Random project id, so only this test's rows match the filter.
            string sProyecto = Random.Shared.Next(1000, 999999).ToString();
            // Three slots: two on day '2', inserted afternoon first, and one on day '3' that must
            // be left out.
            await mSql("INSERT INTO TB_PROGRAMACION_SEGUIMIENTO VALUES ('" + sProyecto + "', '2', '14:00', '18:00', 10), ('" + sProyecto + "', '2', '08:00', '12:00', 15), ('" + sProyecto + "', '3', '08:00', '12:00', 5)");
            List<List<string>> lFilas = await mTabla("mActualizar_ProgramacionSeguimiento", "sDiaSemana", "2", "sIdProyecto", sProyecto);
            // Only day-2 rows come back, ordered by start time with times widened to hh:mm:ss, so
            // the 08:00 row, inserted second, comes first.
            Assert.Equal(new[] { "08:00:00|12:00:00|15", "14:00:00|18:00:00|10" }, lFilas.Select(f => string.Join("|", f)));
        }

        [Fact]
        public async Task ClienteNuevoConNombreYDireccionCompletos()
        {
            string sNombre = mUnico("Jose");
            // The older registration method takes no sCorreo; the client is then found under name
            // and surname joined by a space.
            Assert.Equal("1", await mTexto("mRegistrarNuevoCiente", "sNombre", sNombre, "sApellido", "Rojas", "sDocumento", "10203040", "sMovil", "955",
                "sPersona", "N", "sDepartamento", "Cusco", "sProvincia", "Urubamba", "sDistrito", "Ollantaytambo", "sDireccion", "Calle Real 3", "sMac", "x"));
            string sId = Assert.Single(await mTabla("mObtenerClientes", "sNombreCliente", sNombre + " Rojas"))[0];
            // The address is built as street, district, province, department.
            Assert.Equal(new[] { "Calle Real 3, Ollantaytambo, Urubamba, Cusco" }, await mLista("mMostrarDirecciones", "sIdCliente", sId, "sIdProyecto", "1"));
            // With no email stored, the second column is empty text.
            Assert.Equal(new[] { "10203040", "" }, Assert.Single(await mTabla("mObtener_Documento_Correo", "sIdCliente", sId)));
            string sIdV3 = await mClienteNuevo(mUnico("Maria"));
            Assert.Equal(new[] { "Jr. Sol 5, Surco, Lima, Lima" }, await mLista("mMostrarDirecciones_V3_1", "sIdCliente", sIdV3, "sIdProyecto", "1"));
            Assert.Equal(new[] { "45678912", "q@lantavo.pe" }, Assert.Single(await mTabla("mObtener_Documento_Correo_V3_1", "sIdCliente", sIdV3, "sIdProyecto", "1")));
        }

        [Fact]
        public async Task SentenciaDelDispositivo()
        {
            string sValor = mUnico("ws");
            // mInsertarBDinfo answers "0" for the INSERT, then "1" for a SELECT that finds the row
            // and "0" for one that finds none.
            Assert.Equal("0", await mTexto("mInsertarBDinfo", "SQuery", "INSERT [TBWS] (WS) VALUES ('" + sValor + "')"));
            Assert.Equal("1", await mTexto("mInsertarBDinfo", "SQuery", "SELECT WS FROM [TBWS] WHERE WS='" + sValor + "'"));
            Assert.Equal("0", await mTexto("mInsertarBDinfo", "SQuery", "SELECT WS FROM [TBWS] WHERE WS='otro" + sValor + "'"));
        }
    }
}
