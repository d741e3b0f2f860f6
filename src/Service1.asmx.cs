/*
 * An ASMX web service that a mobile client calls to find clients and read their addresses, phones,
 * documents and e-mail, and to record route and visit events keyed by a device MAC or IMEI. Data
 * methods read a connection string from appSettings by key and run SQL through mExeCmdBD, or
 * mExeCmdBD_MT when several result sets are needed. These helpers bind values as @p0, @p1, … and
 * return "" on success or the exception message. Client lookups usually start in OCRD/CRD1 on
 * DirSAPLIMA, fall back to TB_CLIENTE on DirSQLLIM1, and in some methods then try
 * DirSAPLIMA_SELVA. Results come back as an ArrayList of strings or as List<List<string>> with one
 * inner list per row, and write methods return "1" on success.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Data.SqlClient;
using System.Web.Configuration;

namespace WebService1
{
    /// <summary>
    /// Descripción breve de Service1
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class Service1 : System.Web.Services.WebService
    {

        /// <summary>
        /// Returns a fixed string without touching any database, so a caller can use it to check
        /// that the service answers at all.
        /// </summary>
        [WebMethod]
        public string HelloWorld()
        {
            return "Hello World";
        }

        /// <summary>
        /// Echoes the given name behind a fixed prefix. A null name just yields the prefix, because
        /// C# string concatenation treats null as empty.
        /// </summary>
        [WebMethod]
        public string mprueba(string nombre)
        {
            return "conectados como "+nombre;
        }

        /// <summary>
        /// Returns a + b and also stores that sum as one row in TBWS on DirSQLLIM1. The status
        /// string from mExeCmdBD is ignored, so the sum is returned whether or not the row was
        /// written.
        /// </summary>
        [WebMethod]
        public int mSuma(int a, int b)
        {
            int c = 0;
            // Under the default unchecked context, an overflowing sum wraps instead of throwing:
            // int.MaxValue + 1 becomes int.MinValue, and that value is both stored and returned.
            c = a + b;
            string sSQL = "";
            // The insert returns no rows. The table exists only because mExeCmdBD needs one to
            // fill.
            System.Data.DataTable dt = new System.Data.DataTable();
            sSQL = "INSERT [TBWS] (WS) VALUES ('" + c.ToString() + "') ";
            // AppSettings returns null for a key that is not configured, so ToString() throws
            // NullReferenceException here. The same holds for every settings read in this class,
            // and where no try surrounds the read, the caller receives an error response.
            string sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSQLLIM1"].ToString();
            mExeCmdBD(sConn, sSQL, dt);
            return c;
        }

        /// <summary>
        /// Builds the client pick list for a name fragment in two stages. First come up to 15
        /// matches from OCRD on DirSAPLIMA, then TB_CLIENTE matches whose ID is not a CardCode in
        /// OCRD. Each entry is "code/name", the form that the _DESA detail methods split on "/". If
        /// the first query fails, the list comes back empty and the local table is not searched.
        /// </summary>
        [WebMethod]
        public ArrayList mMostrarListaCliente_DESA(String sNomCliente)
        {
            string sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSAPLIMA"].ToString();
            ArrayList Listas = new ArrayList();
            System.Data.DataTable dt = new System.Data.DataTable();
            // The pattern '%' + @p0 + '%' matches the fragment anywhere in CardName, and % or _
            // inside the fragment still act as wildcards. The WHERE condition on AdresType='S'
            // drops clients that have no such CRD1 row despite the LEFT JOIN. GROUP BY collapses a
            // client's several addresses into one row; CONTA counts them but is not read below.
            string sSQL = "SELECT TOP(15) TCLIENTE.CardCode,CardName, COUNT(*) AS 'CONTA' FROM OCRD AS TCLIENTE LEFT JOIN CRD1 AS TDETCLIENTE ON TCLIENTE.CardCode=TDETCLIENTE.CardCode WHERE TCLIENTE.CardName LIKE '%' + @p0 + '%' AND TCLIENTE.CardType='C' AND TDETCLIENTE.AdresType='S' GROUP BY TCLIENTE.CardCode,CardName ";
            string errMsj = "";
            dt = new System.Data.DataTable();
            errMsj = mExeCmdBD(sConn, sSQL, dt, sNomCliente);
            if (errMsj == "")
            {
                if (dt.Rows.Count > 0)
                {
                    foreach (System.Data.DataRow r in dt.Rows)
                    {
                        // Only the code and name are joined. A name that contains "/" adds a
                        // second separator, but the _DESA methods cut at the first one, so the
                        // code part still comes out whole as long as the code itself has no "/".
                        Listas.Add(r[0].ToString() + "/" + r[1].ToString());
                    }
                }

                // Codigo buscar en tabla TB_Cliente
                sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSQLLIM1"].ToString();
                dt = new System.Data.DataTable();
                // The local search uses the same substring pattern on CLIENTE, with no row limit.
                sSQL = "SELECT [ID],[CLIENTE] FROM [TB_CLIENTE] WHERE [CLIENTE] LIKE '%' + @p0 + '%' ";
                errMsj = mExeCmdBD(sConn, sSQL, dt, sNomCliente);
                if (errMsj == "")
                {
                    // Validacion si la lista no esta vacia
                    if (dt.Rows.Count > 0)
                    {
                        // Switches back to DirSAPLIMA because each local match is checked against
                        // OCRD in the loop below.
                        sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSAPLIMA"].ToString();
                        string codigo = "";
                        string nombre = "";
                        foreach (System.Data.DataRow r in dt.Rows)
                        {
                            codigo = r[0].ToString();
                            nombre = r[1].ToString();
                            System.Data.DataTable dtBuscar = new System.Data.DataTable();
                            // One OCRD query runs per local match. The check is by exact CardCode
                            // and has no CardType filter, so an OCRD row of any CardType with that
                            // code suppresses the local entry.
                            sSQL = "SELECT * FROM OCRD WHERE CardCode=@p0";
                            errMsj = mExeCmdBD(sConn, sSQL, dtBuscar, codigo);
                            // A failed check skips the local row rather than adding it.
                            if (errMsj == "")
                            {
                                // The local entry is added only when OCRD has no row with its
                                // code. A local client whose ID exists in OCRD is therefore left
                                // out even when its OCRD name did not match the fragment in the
                                // first stage.
                                if (dtBuscar.Rows.Count <= 0)
                                {
                                    Listas.Add(codigo + "/" + nombre);
                                }
                            }
                        }
                    }
                }
            }
            return Listas;
        }

        /// <summary>
        /// Takes a "code/name" entry from mMostrarListaCliente_DESA and lists the client's Street
        /// values for CRD1 rows with AdresType 'S' on DirSAPLIMA. Only when that query succeeds
        /// with no rows does it read DIRECCION_TOTAL from TB_CLIENTE instead. A failed query ends
        /// the method with whatever was collected so far.
        /// </summary>
        [WebMethod]
        public ArrayList mMostrarDirecciones_DESA(String sIdCliente)
        {
            // The part before the first "/" is the code: "C0001/Name" gives "C0001". Input without
            // "/" makes IndexOf return -1, and Substring(0, -1) throws
            // ArgumentOutOfRangeException. A null argument throws NullReferenceException. Neither
            // exception is caught here.
            int iPos = sIdCliente.IndexOf("/");
            sIdCliente = sIdCliente.Substring(0, iPos);

            string sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSAPLIMA"].ToString();
            ArrayList Listas = new ArrayList();
            System.Data.DataTable dt = new System.Data.DataTable();
            // Uses the same join and AdresType filter as the list query. A client offered by the
            // list from OCRD therefore yields at least one Street row here, which becomes "" when
            // Street is NULL.
            string sSQL = "SELECT TDIREC.Street FROM OCRD AS TCLIE " +
                " LEFT JOIN CRD1 AS TDIREC ON TCLIE.CardCode=TDIREC.CardCode " +
                " WHERE TCLIE.CardCode=@p0 AND TCLIE.CardType='C' AND TDIREC.AdresType='S'";
            string errMsj = mExeCmdBD(sConn, sSQL, dt, sIdCliente);
            if (errMsj == "")
            {
                if (dt.Rows.Count > 0)
                {
                    foreach (System.Data.DataRow r in dt.Rows)
                    {
                        Listas.Add(r[0].ToString());
                    }
                }
                else
                {
                    // Codigo buscar en tabla TB_Cliente
                    sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSQLLIM1"].ToString();
                    dt = new System.Data.DataTable();
                    // TB_CLIENTE holds one combined address string per row. [ID] is compared with
                    // the code cut from the entry, which for local entries is the TB_CLIENTE ID
                    // itself.
                    sSQL = "SELECT [DIRECCION_TOTAL] FROM [TB_CLIENTE] WHERE [ID]=@p0 ";
                    errMsj = mExeCmdBD(sConn, sSQL, dt, sIdCliente);
                    if (errMsj == "")
                    {
                        // Validacion si la lista no esta vacia
                        if (dt.Rows.Count > 0)
                        {
                            foreach (System.Data.DataRow r in dt.Rows)
                            {
                                Listas.Add(r[0].ToString());
                            }
                        }
                    }
                }
            }
            return Listas;
        }

        /// <summary>
        /// Returns the LicTradNum of the OCRD row with this CardCode and CardType 'C'. When that
        /// query succeeds with no match, it falls back to DOCUMENTO in TB_CLIENTE. The argument is
        /// used as given, so it must already be a bare code, not a "code/name" entry.
        /// </summary>
        [WebMethod]
        public ArrayList mMostrarDocumento(String sIdCliente)
        {   
            string sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSAPLIMA"].ToString();
            ArrayList Listas = new ArrayList();
            System.Data.DataTable dt = new System.Data.DataTable();
            string sSQL = "SELECT LicTradNum FROM OCRD WHERE CardCode=@p0 AND CardType='C' ";
            string errMsj = mExeCmdBD(sConn, sSQL, dt, sIdCliente);
            if (errMsj == "")
            {
                // Validacion si la lista no esta vacia
                if (dt.Rows.Count > 0)
                {
                    foreach (System.Data.DataRow r in dt.Rows)
                    {
                        Listas.Add(r[0].ToString());
                    }
                }
                else
                {
                    // Codigo buscar en tabla TB_Cliente
                    sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSQLLIM1"].ToString();
                    dt = new System.Data.DataTable();
                    // This fallback runs only when OCRD returned no rows. An OCRD error skips it
                    // and returns an empty list, so an empty result does not say which case
                    // happened.
                    sSQL = "SELECT [DOCUMENTO] FROM [TB_CLIENTE] WHERE [ID]=@p0 ";
                    errMsj = mExeCmdBD(sConn, sSQL, dt, sIdCliente);
                    if (errMsj == "")
                    {
                        // Validacion si la lista no esta vacia
                        if (dt.Rows.Count > 0)
                        {
                            foreach (System.Data.DataRow r in dt.Rows)
                            {
                                Listas.Add(r[0].ToString());
                            }
                        }
                    }
                }

            }
            return Listas;
        }

        /// <summary>
        /// Does the same lookup as mMostrarDocumento after cutting a "code/name" entry down to its
        /// code. Input without "/" throws in the same way as in mMostrarDirecciones_DESA.
        /// </summary>
        [WebMethod]
        public ArrayList mMostrarDocumento_DESA(String sIdCliente)
        {
            int iPos = sIdCliente.IndexOf("/");
            sIdCliente = sIdCliente.Substring(0, iPos);
            string sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSAPLIMA"].ToString();
            ArrayList Listas = new ArrayList();
            System.Data.DataTable dt = new System.Data.DataTable();
            string sSQL = "SELECT LicTradNum FROM OCRD WHERE CardCode=@p0 AND CardType='C' ";
            string errMsj = mExeCmdBD(sConn, sSQL, dt, sIdCliente);
            if (errMsj == "")
            {
                // Validacion si la lista no esta vacia
                if (dt.Rows.Count > 0)
                {
                    foreach (System.Data.DataRow r in dt.Rows)
                    {
                        Listas.Add(r[0].ToString());
                    }
                }
                else
                {
                    // Codigo buscar en tabla TB_Cliente
                    sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSQLLIM1"].ToString();
                    dt = new System.Data.DataTable();
                    sSQL = "SELECT [DOCUMENTO] FROM [TB_CLIENTE] WHERE [ID]=@p0 ";
                    errMsj = mExeCmdBD(sConn, sSQL, dt, sIdCliente);
                    if (errMsj == "")
                    {
                        // Validacion si la lista no esta vacia
                        if (dt.Rows.Count > 0)
                        {
                            foreach (System.Data.DataRow r in dt.Rows)
                            {
                                Listas.Add(r[0].ToString());
                            }
                        }
                    }
                }

            }
            return Listas;
        }

        /// <summary>
        /// Returns the client's e-mail from the OCRD e-mail column. When OCRD succeeds with no
        /// matching row, it returns CORREO from TB_CLIENTE instead. An empty list means that
        /// neither source had the id or that a query failed.
        /// </summary>
        [WebMethod]
        public ArrayList mMostrarCorreo(String sIdCliente)
        {
            string sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSAPLIMA"].ToString();
            ArrayList Listas = new ArrayList();
            System.Data.DataTable dt = new System.Data.DataTable();
            string sSQL = "SELECT U_LANTAVO_CorreoFE FROM OCRD WHERE CardCode=@p0 AND CardType='C'";
            string errMsj = mExeCmdBD(sConn, sSQL, dt, sIdCliente);
            if (errMsj == "")
            {
                // Validacion si la lista no esta vacia
                if (dt.Rows.Count > 0)
                {
                    foreach (System.Data.DataRow r in dt.Rows)
                    {
                        Listas.Add(r[0].ToString());
                    }
                }
                else
                {
                    // Codigo buscar en tabla TB_Cliente
                    sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSQLLIM1"].ToString();
                    dt = new System.Data.DataTable();
                    sSQL = "SELECT [CORREO] FROM [TB_CLIENTE] WHERE [ID]=@p0 ";
                    errMsj = mExeCmdBD(sConn, sSQL, dt, sIdCliente);
                    if (errMsj == "")
                    {
                        // Validacion si la lista no esta vacia
                        if (dt.Rows.Count > 0)
                        {
                            foreach (System.Data.DataRow r in dt.Rows)
                            {
                                Listas.Add(r[0].ToString());
                            }
                        }
                    }
                }

            }
            return Listas;
        }

        /// <summary>
        /// Does the same lookup as mMostrarCorreo after cutting a "code/name" entry down to the
        /// part before its first "/".
        /// </summary>
        [WebMethod]
        public ArrayList mMostrarCorreo_DESA(String sIdCliente)
        {
            int iPos = sIdCliente.IndexOf("/");
            sIdCliente = sIdCliente.Substring(0, iPos);
            string sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSAPLIMA"].ToString();
            ArrayList Listas = new ArrayList();
            System.Data.DataTable dt = new System.Data.DataTable();
            string sSQL = "SELECT U_LANTAVO_CorreoFE FROM OCRD WHERE CardCode=@p0 AND CardType='C'";
            string errMsj = mExeCmdBD(sConn, sSQL, dt, sIdCliente);
            if (errMsj == "")
            {
                // Validacion si la lista no esta vacia
                if (dt.Rows.Count > 0)
                {
                    foreach (System.Data.DataRow r in dt.Rows)
                    {
                        Listas.Add(r[0].ToString());
                    }
                }
                else
                {
                    // Codigo buscar en tabla TB_Cliente
                    sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSQLLIM1"].ToString();
                    dt = new System.Data.DataTable();
                    sSQL = "SELECT [CORREO] FROM [TB_CLIENTE] WHERE [ID]=@p0 ";
                    errMsj = mExeCmdBD(sConn, sSQL, dt, sIdCliente);
                    if (errMsj == "")
                    {
                        // Validacion si la lista no esta vacia
                        if (dt.Rows.Count > 0)
                        {
                            foreach (System.Data.DataRow r in dt.Rows)
                            {
                                Listas.Add(r[0].ToString());
                            }
                        }
                    }
                }

            }
            return Listas;
        }

        /// <summary>
        /// Collects phone numbers for a "code/name" entry: Phone1, Phone2 and Cellular from OCRD on
        /// DirSAPLIMA, or MOVIL from TB_CLIENTE when OCRD succeeds with no row.
        /// </summary>
        [WebMethod]
        public ArrayList mMostrarOtros_DESA(String sIdCliente)
        {
            int iPos = sIdCliente.IndexOf("/");
            sIdCliente = sIdCliente.Substring(0, iPos);
            string sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSAPLIMA"].ToString();
            ArrayList Listas = new ArrayList();
            System.Data.DataTable dt = new System.Data.DataTable();
            string sSQL = "SELECT Phone1,Phone2,Cellular FROM OCRD WHERE  CardType='C' AND CardCode=@p0 ";
            string errMsj = mExeCmdBD(sConn, sSQL, dt, sIdCliente);
            if (errMsj == "")
            {
                if (dt.Rows.Count > 0)
                {
                    foreach (System.Data.DataRow r in dt.Rows)
                    {
                        // DBNull.ToString() is "", so a NULL phone column is skipped the same way
                        // as an empty one. A row with all three filled adds three entries, in the
                        // order Phone1, Phone2, Cellular.
                        if (r[0].ToString() != "")
                        {
                            Listas.Add(r[0].ToString());
                        }
                        if (r[1].ToString() != "")
                        {
                            Listas.Add(r[1].ToString());
                        }
                        if (r[2].ToString() != "")
                        {
                            Listas.Add(r[2].ToString());
                        }
                    }
                }
                else
                {
                    // Codigo buscar en tabla TB_Cliente
                    sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSQLLIM1"].ToString();
                    dt = new System.Data.DataTable();
                    // The fallback reads one column per TB_CLIENTE row, so there is at most one
                    // number per matching ID.
                    sSQL = "SELECT [MOVIL] FROM [TB_CLIENTE] WHERE [ID]= @p0 ";
                    errMsj = mExeCmdBD(sConn, sSQL, dt, sIdCliente);
                    if (errMsj == "")
                    {
                        // Validacion si la lista no esta vacia
                        if (dt.Rows.Count > 0)
                        {
                            foreach (System.Data.DataRow r in dt.Rows)
                            {
                                Listas.Add(r[0].ToString());
                            }
                        }
                    }
                }
            }
            return Listas;
        }

        /// <summary>
        /// Lists the first column of every row from SP_CONSULTAR_DEPARTAMENTO on DirSQLLIM1. Any
        /// other columns the procedure returns are dropped.
        /// </summary>
        [WebMethod]
        public ArrayList mMostrarDepatamentos()
        {
            string sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSQLLIM1"].ToString();
            ArrayList Listas = new ArrayList();
            System.Data.DataTable dt = new System.Data.DataTable();
            string sSQL = "EXEC [SP_CONSULTAR_DEPARTAMENTO] ";
            string errMsj = mExeCmdBD(sConn, sSQL, dt);
            if (errMsj == "")
            {
                // Validacion si la lista no esta vacia
                if (dt.Rows.Count > 0)
                {
                    foreach (System.Data.DataRow r in dt.Rows)
                    {
                        Listas.Add(r[0].ToString());
                    }
                }
            }
            return Listas;
        }

        [WebMethod]
        public ArrayList mMostrarProvincias(String sDepartamento)
        {
            string sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSQLLIM1"].ToString();
            ArrayList Listas = new ArrayList();
            System.Data.DataTable dt = new System.Data.DataTable();
            string sSQL = "EXEC [SP_CONSULTAR_PROVINCIA] @p0 ";
            string errMsj = mExeCmdBD(sConn, sSQL, dt, sDepartamento);
            if (errMsj == "")
            {
                // Validacion si la lista no esta vacia
                if (dt.Rows.Count > 0)
                {
                    foreach (System.Data.DataRow r in dt.Rows)
                    {
                        Listas.Add(r[0].ToString());
                    }
                }
            }
            return Listas;
        }

        /// <summary>
        /// Works like mMostrarProvincias one level down: sProvincia goes to SP_CONSULTAR_DISTRITO,
        /// and the first column of each returned row is listed.
        /// </summary>
        [WebMethod]
        public ArrayList mMostrarDistritos(String sProvincia)
        {
            string sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSQLLIM1"].ToString();
            ArrayList Listas = new ArrayList();
            System.Data.DataTable dt = new System.Data.DataTable();
            string sSQL = "EXEC [SP_CONSULTAR_DISTRITO] @p0 ";
            string errMsj = mExeCmdBD(sConn, sSQL, dt, sProvincia);
            if (errMsj == "")
            {
                // Validacion si la lista no esta vacia
                if (dt.Rows.Count > 0)
                {
                    foreach (System.Data.DataRow r in dt.Rows)
                    {
                        Listas.Add(r[0].ToString());
                    }
                }
            }
            return Listas;
        }

        /// <summary>
        /// Lists the visits recorded for a device in a date range, keeping only visits whose client
        /// name contains sNomCliente. SP_AppWeb_ClienteVisitado supplies the rows, and the first
        /// column of each row is taken as a client id and resolved through mObtenerCliente. Each
        /// kept row becomes a list of the resolved name followed by all of the row's columns.
        /// </summary>
        [WebMethod]
        public List<List<string>> mConsultarVisitaXcliente(String sNomCliente, String sFchDesde, String sFchHasta, String sImei,String sIdProyecto)
        {
            // DateTime.Parse uses the server's current culture and throws FormatException on text
            // it cannot read; nothing in this method catches it. In the output format, "/" is the
            // culture's date separator rather than a literal slash.
            sFchDesde = DateTime.Parse(sFchDesde).ToString("yyyy/MM/dd");
            sFchHasta = DateTime.Parse(sFchHasta).ToString("yyyy/MM/dd");
            List<string> lstCabecera = new List<string>();
            List<List<string>> lstCabSendObject = new List<List<string>>();
            string sSQL = "";
            string errMsj = "";
            string sConn = "";
            sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSQLLIM1"].ToString();
            System.Data.DataTable dtBuscarCliente = new System.Data.DataTable();
            sSQL = "EXEC [SP_AppWeb_ClienteVisitado] @p0,@p1, @p2 ";
            // The upper bound gets " 23:59:59" appended, so visits during the last day are
            // included. Without it, the bound would mean midnight at the start of that day.
            errMsj = mExeCmdBD(sConn, sSQL, dtBuscarCliente, sImei, sFchDesde, sFchHasta + " 23:59:59");
            if (errMsj == "")
            {
                int contTabla = 0;
                if (dtBuscarCliente.Rows.Count > 0)
                {
                    foreach (System.Data.DataRow r in dtBuscarCliente.Rows)
                    {
                        lstCabecera = new List<string>();
                        // iAux counts the columns added for this row. It stays 0 only when the
                        // name lookup on the first column returns "".
                        int iAux = 0;
                        foreach (System.Data.DataColumn col in dtBuscarCliente.Columns)
                        {
                            String sValor = r[col.ColumnName].ToString();
                            if (iAux == 0)
                            {

                                // Each visit row costs one or two extra queries (OCRD, then
                                // TB_CLIENTE), so a wide date range means many database round
                                // trips.
                                string sNombreCliente = mObtenerCliente(sValor, sNomCliente);
                                if (sNombreCliente != "")
                                {
                                    lstCabecera.Add(sNombreCliente);
                                }
                                else
                                {
                                    // Leaves the column loop before anything is added, so iAux
                                    // stays 0 and the row is dropped below.
                                    break;
                                }

                            }
                            // The id itself follows the name, so a kept row with n columns yields
                            // n + 1 strings: name, id, then the remaining columns.
                            lstCabecera.Add(sValor);
                            iAux++;
                        }

                        if (iAux != 0)
                        {
                            // Inserting at the running count is the same as appending, so rows
                            // keep the order in which the procedure returned them.
                            lstCabSendObject.Insert(contTabla, lstCabecera);
                            contTabla++;
                        }


                    }
                }
            }
            // ToList() returns a new outer list holding the same inner lists.
            return lstCabSendObject.ToList();
        }

        /// <summary>
        /// Resolves a client id to its name, but only when the name contains sNombreCliente. It
        /// looks first in OCRD by CardCode and then, if OCRD succeeds with no match, in TB_CLIENTE
        /// by ID. It returns "" when nothing matches or a query fails, and mConsultarVisitaXcliente
        /// reads "" as "drop this row". An empty filter matches any non-NULL name, because the
        /// pattern becomes '%%'.
        /// </summary>
        private string mObtenerCliente(String sIdCliente,String sNombreCliente)
        {
            string sNomCliente = "";
            string sSQL = "";
            string errMsj = "";
            string sConn = "";
            System.Data.DataTable dtBuscarCliente = new System.Data.DataTable();
            sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSAPLIMA"].ToString();
            dtBuscarCliente = new System.Data.DataTable();
            // Both conditions must hold at once. TOP(10) caps the rows, but only the first row's
            // CardName is read.
            sSQL = "SELECT TOP(10) CardName,CardCode FROM OCRD AS TCLIENTE WHERE CardName LIKE '%' + @p0 + '%' AND CardCode=@p1 AND CardType='C'";
            errMsj = mExeCmdBD(sConn, sSQL, dtBuscarCliente, sNombreCliente, sIdCliente);
            if (errMsj == "")
            {
                if (dtBuscarCliente.Rows.Count  > 0)
                {
                    sNomCliente = dtBuscarCliente.Rows[0].ItemArray[0].ToString();
                }
                else
                {
                    sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSQLLIM1"].ToString();
                    dtBuscarCliente = new System.Data.DataTable();
                    // The fallback repeats the same two-part match on TB_CLIENTE, taking CLIENTE
                    // for the name and ID for the code, and stays on DirSQLLIM1.
                    sSQL = "SELECT [CLIENTE] FROM [TB_CLIENTE] WHERE [CLIENTE] LIKE '%' + @p0 + '%' AND ID=@p1 ";
                    errMsj = mExeCmdBD(sConn, sSQL, dtBuscarCliente, sNombreCliente, sIdCliente);
                    if (errMsj == "")
                    {
                        if (dtBuscarCliente.Rows.Count > 0)
                        {
                            sNomCliente = dtBuscarCliente.Rows[0].ItemArray[0].ToString();
                        }
                    }
                }
            }
            return sNomCliente;
        }

        /// <summary>
        /// Returns the detail rows of one client's visit at an exact timestamp, joining device
        /// users, visit headers, details and visit forms on DirSQLLIM1. Each row becomes ten
        /// strings in the SELECT's column order. Any exception, including a missing setting, is
        /// swallowed and returns the rows collected so far, which is usually none.
        /// </summary>
        [WebMethod]
        public List<List<string>> mConsultarDetalleXcliente(String sIdCliente, String sFchDetalle)
        {
            List<string> lstCabecera = new List<string>();
            List<List<string>> lstCabSendObject = new List<List<string>>();
            try
            {
                string sSQL = "";
                string errMsj = "";
                string sConn = "";
                sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSQLLIM1"].ToString();
                System.Data.DataTable dtBuscarCliente = new System.Data.DataTable();
                // The joins run TB_USUARIO to TB_CAB_REGVEN by MAC, then to TB_DET_REGVEN by
                // header ID, then to TB_REG_VISITA_CLIENTE by visit id. CONVERT style 20 renders
                // FH_EVENTO as yyyy-mm-dd hh:mi:ss, so sFchDetalle must be that exact text down to
                // the second. The char(50) result is space-padded, which SQL Server ignores in an
                // = comparison.
                sSQL = "SELECT " +
                    "[ID_CLIENTE]  " +
                    ",[TIPO_CLIENTE] " +
                    ",[DIRECCION] " +
                    ",[CONTACTO]" +
                    ",[MOVIL] " +
                    ",[PEDIDO] " +
                    ",[SOLICITUD_CREDITO] " +
                    ",[OBSERVACION] " +
                    ",[CORREO] " +
                    ",T1.[FH_EVENTO] " +
                    " FROM [LANTAVO_WEB].[dbo].[TB_USUARIO] AS TU " +
                    " LEFT JOIN [LANTAVO_WEB].[dbo].[TB_CAB_REGVEN] AS T0 ON TU.MAC=T0.MAC " +
                    " LEFT JOIN [LANTAVO_WEB].[dbo].[TB_DET_REGVEN] AS T1 ON T0.ID=T1.ID_REGVEN " +
                    " LEFT JOIN [LANTAVO_WEB].[dbo].[TB_REG_VISITA_CLIENTE] AS T2 ON T1.ID_REGVISITACLIE=T2.ID " +
                    " WHERE [ID_CLIENTE]=@p0 AND CONVERT(char(50), T1.FH_EVENTO,20)=@p1 ";
                errMsj = mExeCmdBD(sConn, sSQL, dtBuscarCliente, sIdCliente, sFchDetalle);
                if (errMsj == "")
                {
                    int contTabla = 0;
                    if (dtBuscarCliente.Rows.Count > 0)
                    {
                        foreach (System.Data.DataRow r in dtBuscarCliente.Rows)
                        {
                            lstCabecera = new List<string>();
                            foreach (System.Data.DataColumn col in dtBuscarCliente.Columns)
                            {
                                String sValor = r[col.ColumnName].ToString();
                                lstCabecera.Add(sValor);
                            }
                            lstCabSendObject.Insert(contTabla, lstCabecera);
                            contTabla++;
                        }
                    }
                }
            }
            catch
            {
            }
            return lstCabSendObject.ToList();
        }

        [WebMethod]
        public string mRegistrarVisitaCliente(String sLatitud, String sLongitud, String sUbicacion, string sMac,string sNivelBateria,String sNomCliente,
            String sTipo, String sDireccion,
            String sContacto, String sMovil, String sPedido, String sSolicitudCredito, String sObservacion, String sFirmaCliente)
        {
            System.Data.DataTable dt = new System.Data.DataTable();
            string sRespuesta = "";
            string sSQL = "";
            string sConn = "";
            string sIdCliente = "";
            sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSAPLIMA"].ToString();
            dt = new System.Data.DataTable();
            // This is exact equality, unlike the LIKE searches, so the name must be sent exactly
            // as the list methods returned it. If several rows share the name, the first row's
            // code is used.
            sSQL = "SELECT CardCode FROM OCRD WHERE CardName=@p0 AND CardType='C' ";
            sRespuesta = mExeCmdBD(sConn, sSQL, dt, sNomCliente);
            if (sRespuesta == "")
            {
                if (dt.Rows.Count > 0)
                {
                    // This "0" is always replaced by the result of the procedure call below, so it
                    // never reaches the caller.
                    sRespuesta = "0";
                    sIdCliente = dt.Rows[0].ItemArray[0].ToString();
                    sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSQLLIM1"].ToString();
                    dt = new System.Data.DataTable();
                    sSQL = "EXEC [SP_INSERT_REGVEN_CLIENTE] @p0,@p1,@p2,@p3,@p4, @p5,@p6,@p7,@p8, @p9,@p10,@p11,@p12,@p13 ";
                    // Argument order is the contract with the procedure. The resolved id sits at
                    // @p5, between sNivelBateria and sTipo, and sFirmaCliente is last at @p13.
                    sRespuesta = mExeCmdBD(sConn, sSQL, dt, sLatitud, sLongitud, sUbicacion, sMac, sNivelBateria,
                        sIdCliente, sTipo, sDireccion, sContacto, sMovil, sPedido, sSolicitudCredito, sObservacion, sFirmaCliente);
                    if (sRespuesta == "")
                    {
                        sRespuesta = "1";
                        if (dt.Rows.Count > 0)
                        {
                        }
                    }
                }
                else
                {
                    sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSQLLIM1"].ToString();
                    dt = new System.Data.DataTable();
                    // The connection stays on DirSQLLIM1 for both this lookup and the procedure
                    // call that uses the ID found here.
                    sSQL = "SELECT ID FROM [TB_CLIENTE] WHERE CLIENTE=@p0 ";
                    sRespuesta = mExeCmdBD(sConn, sSQL, dt, sNomCliente);
                    if (sRespuesta == "")
                    {
                        if (dt.Rows.Count > 0)
                        {
                            sIdCliente = dt.Rows[0].ItemArray[0].ToString();
                            dt = new System.Data.DataTable();
                            sSQL = "EXEC [SP_INSERT_REGVEN_CLIENTE] @p0,@p1,@p2,@p3,@p4, @p5,@p6,@p7,@p8, @p9,@p10,@p11,@p12,@p13 ";
                            sRespuesta = mExeCmdBD(sConn, sSQL, dt, sLatitud, sLongitud, sUbicacion, sMac, sNivelBateria,
                                sIdCliente, sTipo, sDireccion, sContacto, sMovil, sPedido, sSolicitudCredito, sObservacion, sFirmaCliente);
                            if (sRespuesta == "")
                            {
                                sRespuesta = "1";
                                if (dt.Rows.Count > 0)
                                {
                                }
                            }
                        }
                    }
                }
            }
            return sRespuesta;
        }

        [WebMethod]
        public string mRegistrarVisitaCliente_DESA(String sLatitud, String sLongitud, String sUbicacion, string sMac, string sNivelBateria, String sNomCliente,
            String sTipo, String sDireccion,
            String sContacto, String sMovil, String sPedido, String sSolicitudCredito, String sObservacion, String sFirmaCliente, String sCorreo, String sDocumento)
        {
            System.Data.DataTable dt = new System.Data.DataTable();
            string sRespuesta = "";
            string sSQL = "";
            string sConn = "";
            string sIdCliente = "";
            sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSAPLIMA"].ToString();
            dt = new System.Data.DataTable();
            sSQL = "SELECT CardCode FROM OCRD WHERE CardName=@p0 AND CardType='C' ";
            sRespuesta = mExeCmdBD(sConn, sSQL, dt, sNomCliente);
            if (sRespuesta == "")
            {
                if (dt.Rows.Count > 0)
                {
                    sRespuesta = "0";
                    sIdCliente = dt.Rows[0].ItemArray[0].ToString();

                    sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSQLLIM1"].ToString();
                    dt = new System.Data.DataTable();
                    sSQL = "EXEC [SP_INSERT_REGVEN_CLIENTE_DESA] @p0,@p1,@p2,@p3,@p4, @p5,@p6,@p7,@p8, @p9,@p10,@p11,@p12,@p13,@p14,@p15 ";
                    sRespuesta = mExeCmdBD(sConn, sSQL, dt, sLatitud, sLongitud, sUbicacion, sMac, sNivelBateria,
                        sIdCliente, sTipo, sDireccion, sContacto, sMovil, sPedido, sSolicitudCredito, sObservacion, sFirmaCliente, sCorreo, sDocumento);
                    if (sRespuesta == "")
                    {
                        sRespuesta = "1";
                        if (dt.Rows.Count > 0)
                        {
                        }
                    }
                }
                else
                {
                    sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSQLLIM1"].ToString();
                    dt = new System.Data.DataTable();
                    sSQL = "SELECT ID FROM [TB_CLIENTE] WHERE CLIENTE=@p0 ";
                    sRespuesta = mExeCmdBD(sConn, sSQL, dt, sNomCliente);
                    if (sRespuesta == "")
                    {
                        if (dt.Rows.Count > 0)
                        {
                            sIdCliente = dt.Rows[0].ItemArray[0].ToString();
                            dt = new System.Data.DataTable();
                            sSQL = "EXEC [SP_INSERT_REGVEN_CLIENTE_DESA] @p0,@p1,@p2,@p3,@p4, @p5,@p6,@p7,@p8, @p9,@p10,@p11,@p12,@p13,@p14,@p15 ";
                            sRespuesta = mExeCmdBD(sConn, sSQL, dt, sLatitud, sLongitud, sUbicacion, sMac, sNivelBateria,
                                sIdCliente, sTipo, sDireccion, sContacto, sMovil, sPedido, sSolicitudCredito, sObservacion, sFirmaCliente, sCorreo, sDocumento);
                            if (sRespuesta == "")
                            {
                                sRespuesta = "1";
                                if (dt.Rows.Count > 0)
                                {
                                }
                            }
                        }
                    }
                }
            }
            return sRespuesta;
        }

        [WebMethod]
        public string mRegistrarVisitaCliente_PROD(String sLatitud, String sLongitud, String sUbicacion, string sMac, string sNivelBateria, String sIdCliente,
            String sTipo, String sDireccion,
            String sContacto, String sMovil, String sPedido, String sSolicitudCredito, String sObservacion, String sFirmaCliente, String sCorreo, String sDocumento)
        {
            System.Data.DataTable dt = new System.Data.DataTable();
            string sRespuesta = "0";
            string sSQL = "";
            string sConn = "";
            sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSQLLIM1"].ToString();
            dt = new System.Data.DataTable();
            sSQL = "EXEC [SP_INSERT_REGVEN_CLIENTE_DESA] @p0,@p1,@p2,@p3,@p4, @p5,@p6,@p7,@p8, @p9,@p10,@p11,@p12,@p13,@p14,@p15 ";
            sRespuesta = mExeCmdBD(sConn, sSQL, dt, sLatitud, sLongitud, sUbicacion, sMac, sNivelBateria,
                sIdCliente, sTipo, sDireccion, sContacto, sMovil, sPedido, sSolicitudCredito, sObservacion, sFirmaCliente, sCorreo, sDocumento);
            if (sRespuesta == "")
            {
                sRespuesta = "1";
                if (dt.Rows.Count > 0)
                {
                }
            }
            return sRespuesta;
        }

        /// <summary>
        /// Echoes the IMEI together with the server's current time, so a device can check that it
        /// reaches the service without any database work.
        /// </summary>
        [WebMethod]
        public String mProbarConexcionWS(String sIMEI)
        {
            // Formatting with "G" and parsing back in the same culture drops the fractional
            // seconds. The final format then gives "HOLA Fecha: yyyy/MM/dd HH:mm:ss, Imei: " plus
            // the IMEI, with the culture's date separator in place of "/".
            string sFecha = System.DateTime.Now.ToString("G");
            DateTime dFecha = DateTime.Parse(sFecha);
            sFecha = dFecha.ToString("yyyy/MM/dd HH:mm:ss");
            string cadena = "HOLA Fecha: " + sFecha + ", Imei: " + sIMEI + "";
            return cadena;
        }

        /// <summary>
        /// Builds the same two-stage "code/name" list as mMostrarListaCliente_DESA inside a try. An
        /// exception inside the try, such as a missing DirSQLLIM1 setting, returns the entries
        /// gathered so far. A missing DirSAPLIMA setting throws before the try is entered.
        /// </summary>
        [WebMethod]
        public ArrayList mMostrarListaCliente(String sNomCliente)
        {
            // SAPLIMA
            string sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSAPLIMA"].ToString();
            ArrayList Listas = new ArrayList();
            try
            {
                System.Data.DataTable dt = new System.Data.DataTable();
                string sSQL = "SELECT TOP(15) TCLIENTE.CardCode,CardName, COUNT(*) AS 'CONTA' FROM OCRD AS TCLIENTE LEFT JOIN CRD1 AS TDETCLIENTE ON TCLIENTE.CardCode=TDETCLIENTE.CardCode WHERE TCLIENTE.CardName LIKE '%' + @p0 + '%' AND TCLIENTE.CardType='C' AND TDETCLIENTE.AdresType='S' GROUP BY TCLIENTE.CardCode,CardName ";
                string errMsj = "";
                dt = new System.Data.DataTable();
                errMsj = mExeCmdBD(sConn, sSQL, dt, sNomCliente);
                if (errMsj == "")
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (System.Data.DataRow r in dt.Rows)
                        {
                            Listas.Add(r[0].ToString() + "/" + r[1].ToString());
                        }
                    }

                    // Codigo buscar en tabla TB_Cliente
                    sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSQLLIM1"].ToString();
                    dt = new System.Data.DataTable();
                    sSQL = "SELECT [ID],[CLIENTE] FROM [TB_CLIENTE] WHERE [CLIENTE] LIKE '%' + @p0 + '%' ";
                    errMsj = mExeCmdBD(sConn, sSQL, dt, sNomCliente);
                    if (errMsj == "")
                    {
                        // Validacion si la lista no esta vacia
                        if (dt.Rows.Count > 0)
                        {
                            sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSAPLIMA"].ToString();
                            string codigo = "";
                            string nombre = "";
                            foreach (System.Data.DataRow r in dt.Rows)
                            {
                                codigo = r[0].ToString();
                                nombre = r[1].ToString();
                                System.Data.DataTable dtBuscar = new System.Data.DataTable();
                                sSQL = "SELECT * FROM OCRD WHERE CardCode=@p0";
                                // As in the _DESA version, each local match costs one OCRD lookup,
                                // and a failed lookup leaves that match out of the list.
                                errMsj = mExeCmdBD(sConn, sSQL, dtBuscar, codigo);
                                if (errMsj == "")
                                {
                                    if (dtBuscar.Rows.Count <= 0)
                                    {
                                        Listas.Add(codigo + "/" + nombre);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return Listas;
        }

        /// <summary>
        /// Lists today's manifests for one driver from the DirSAPLIMA_SGA database, one inner list
        /// per manifest: Id_Manifiesto, CLIENTES, BULTOS.
        /// </summary>
        [WebMethod]
        public List<List<string>> mObtenerManifiestos(String sIdSGA)
        {
            List<string> lstCabecera = new List<string>();
            List<List<string>> lstCabSendObject = new List<List<string>>();
            System.Data.DataTable dt = new System.Data.DataTable();
            // COUNT(*) over the LEFT JOIN counts detail rows, and a manifest with no details still
            // counts 1, with BULTOS NULL, which ToString turns into "". For example, three details
            // with 2, 5 and 1 bultos give CLIENTES 3 and BULTOS 8.
            String sSQL = "SELECT " +
                "T0.Id_Manifiesto," +
                "COUNT(*) AS 'CLIENTES'," +
                "SUM(T1.CantidadBulto) AS 'BULTOS' " +
                " FROM SGAA_Manifiesto AS T0 " +
                " LEFT JOIN SGAA_ManifiestoDetalle AS T1 ON T0.Id_Manifiesto=T1.Id_Manifiesto" +
                " WHERE  Id_Conductor =@p0 AND T0.FechaHoraInicio >= @p1 AND T0.FechaHoraInicio < @p2" +
                " GROUP BY T0.Id_Manifiesto ";
            string sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSAPLIMA_SGA"].ToString();
            // "Today" is the server's local date. The window is today 00:00 inclusive to tomorrow
            // 00:00 exclusive, sent in the "s" format yyyy-MM-ddTHH:mm:ss, which SQL Server
            // converts when comparing with FechaHoraInicio.
            String errMsj = mExeCmdBD(sConn, sSQL, dt, sIdSGA, DateTime.Today.ToString("s"), DateTime.Today.AddDays(1).ToString("s"));
            if (errMsj == "")
            {
                int contTabla = 0;
                if (dt.Rows.Count > 0)
                {
                    foreach (System.Data.DataRow r in dt.Rows)
                    {
                        lstCabecera = new List<string>();
                        foreach (System.Data.DataColumn col in dt.Columns)
                        {
                            String sValor = r[col.ColumnName].ToString();
                            lstCabecera.Add(sValor);
                        }
                        lstCabSendObject.Insert(contTabla, lstCabecera);
                        contTabla++;
                    }
                }
            }
            return lstCabSendObject.ToList();
        }

        /// <summary>
        /// Searches clients by name fragment through up to three sources in turn, stopping at the
        /// first that returns rows: OCRD on DirSAPLIMA (TOP 10), then TB_CLIENTE on DirSQLLIM1,
        /// then OCRD on DirSAPLIMA_SELVA. OCRD rows arrive as [CardCode, CardName, CONTA] and
        /// TB_CLIENTE rows as [ID, CLIENTE], so callers must accept both shapes. A failure of the
        /// first query ends the search with an empty result.
        /// </summary>
        [WebMethod]
        public List<List<string>> mObtenerClientes(String sNombreCliente)
        {
            List<string> lstCabecera = new List<string>();
            List<List<string>> lstCabSendObject = new List<List<string>>();

            string sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSAPLIMA"].ToString();

            try
            {
                System.Data.DataTable dt = new System.Data.DataTable();
                string sSQL = "SELECT TOP(10) TCLIENTE.CardCode,CardName, COUNT(*) AS 'CONTA' FROM OCRD AS TCLIENTE LEFT JOIN CRD1 AS TDETCLIENTE ON TCLIENTE.CardCode=TDETCLIENTE.CardCode WHERE TCLIENTE.CardName LIKE '%' + @p0 + '%' AND TCLIENTE.CardType='C' AND TDETCLIENTE.AdresType='S' GROUP BY TCLIENTE.CardCode,CardName ";
                string errMsj = "";

                dt = new System.Data.DataTable();
                errMsj = mExeCmdBD(sConn, sSQL, dt, sNombreCliente);
                if (errMsj == "")
                {
                    int contTabla = 0;
                    if (dt.Rows.Count > 0)
                    {
                        foreach (System.Data.DataRow r in dt.Rows)
                        {
                            lstCabecera = new List<string>();

                            foreach (System.Data.DataColumn col in dt.Columns)
                            {
                                String sValor = r[col.ColumnName].ToString();

                                lstCabecera.Add(sValor);
                            }

                            lstCabSendObject.Insert(contTabla, lstCabecera);
                            contTabla++;
                        }
                    }
                    else
                    {
                        // Codigo buscar en tabla TB_Cliente
                        sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSQLLIM1"].ToString();
                        dt = new System.Data.DataTable();
                        sSQL = "SELECT [ID],[CLIENTE] FROM [TB_CLIENTE] WHERE [CLIENTE] LIKE '%' + @p0 + '%' ";
                        // The error text is not checked here. A failing TB_CLIENTE query leaves dt
                        // empty, so the search moves on to DirSAPLIMA_SELVA.
                        errMsj = mExeCmdBD(sConn, sSQL, dt, sNombreCliente);
                        //Filas
                        if (dt.Rows.Count > 0)
                        {
                            foreach (System.Data.DataRow r in dt.Rows)
                            {
                                lstCabecera = new List<string>();

                                foreach (System.Data.DataColumn col in dt.Columns)
                                {
                                    String sValor = r[col.ColumnName].ToString();

                                    lstCabecera.Add(sValor);
                                }

                                lstCabSendObject.Insert(contTabla, lstCabecera);
                                contTabla++;
                            }
                        }
                        else
                        {
                            // The DirSAPLIMA_SELVA search repeats the first OCRD query unchanged,
                            // so its rows have the same three columns.
                            sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSAPLIMA_SELVA"].ToString();
                            dt = new System.Data.DataTable();
                            sSQL = "SELECT TOP(10) TCLIENTE.CardCode,CardName, COUNT(*) AS 'CONTA' FROM OCRD AS TCLIENTE LEFT JOIN CRD1 AS TDETCLIENTE ON TCLIENTE.CardCode=TDETCLIENTE.CardCode WHERE TCLIENTE.CardName LIKE '%' + @p0 + '%' AND TCLIENTE.CardType='C' AND TDETCLIENTE.AdresType='S' GROUP BY TCLIENTE.CardCode,CardName ";
                            errMsj = "";

                            dt = new System.Data.DataTable();
                            errMsj = mExeCmdBD(sConn, sSQL, dt, sNombreCliente);
                            if (errMsj == "")
                            {
                                // No rows have been added when this branch runs, so restarting the
                                // insert position at 0 still appends.
                                contTabla = 0;
                                if (dt.Rows.Count > 0)
                                {
                                    foreach (System.Data.DataRow r in dt.Rows)
                                    {
                                        lstCabecera = new List<string>();

                                        foreach (System.Data.DataColumn col in dt.Columns)
                                        {
                                            String sValor = r[col.ColumnName].ToString();

                                            lstCabecera.Add(sValor);
                                        }

                                        lstCabSendObject.Insert(contTabla, lstCabecera);
                                        contTabla++;
                                    }
                                }
                            }

                        }
                    }
                }
                return lstCabSendObject.ToList();
            }
            catch
            {
                return lstCabSendObject.ToList();
            }
        }


        /// <summary>
        /// Picks the source by project. "1" searches DirSAPLIMA, and any other value, null
        /// included, searches DirSAPLIMA_SELVA. In either case, TB_CLIENTE is the fallback when
        /// that search succeeds with no rows. Row shapes match mObtenerClientes, and exceptions are
        /// swallowed, returning whatever was collected.
        /// </summary>
        [WebMethod]
        public List<List<string>> mObtenerClientes_V3_1(String sNombreCliente, String sIdProyecto)
        {
            List<string> lstCabecera = new List<string>();
            List<List<string>> lstCabSendObject = new List<List<string>>();

            try
            {
                System.Data.DataTable dt = new System.Data.DataTable();
                string sSQL = "";
                string errMsj = "";
                string sConn = "";
                int contTabla = 0;

                // String == is ordinal and exact, so " 1" or "01" take the DirSAPLIMA_SELVA
                // branch.
                if (sIdProyecto == "1")
                {
                    // SAPLIMA
                    sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSAPLIMA"].ToString();
                    sSQL = "SELECT TOP(10) TCLIENTE.CardCode,CardName, COUNT(*) AS 'CONTA' FROM OCRD AS TCLIENTE LEFT JOIN CRD1 AS TDETCLIENTE ON TCLIENTE.CardCode=TDETCLIENTE.CardCode WHERE TCLIENTE.CardName LIKE '%' + @p0 + '%' AND TCLIENTE.CardType='C' AND TDETCLIENTE.AdresType='S' GROUP BY TCLIENTE.CardCode,CardName ";
                    errMsj = "";
                    dt = new System.Data.DataTable();
                    errMsj = mExeCmdBD(sConn, sSQL, dt, sNombreCliente);
                    if (errMsj == "")
                    {
                        //Filas
                        if (dt.Rows.Count > 0)
                        {
                            foreach (System.Data.DataRow r in dt.Rows)
                            {
                                lstCabecera = new List<string>();

                                foreach (System.Data.DataColumn col in dt.Columns)
                                {
                                    String sValor = r[col.ColumnName].ToString();

                                    lstCabecera.Add(sValor);
                                }

                                lstCabSendObject.Insert(contTabla, lstCabecera);
                                contTabla++;
                            }
                        }
                        else
                        {
                            sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSQLLIM1"].ToString();
                            dt = new System.Data.DataTable();
                            sSQL = "SELECT [ID],[CLIENTE] FROM [TB_CLIENTE] WHERE [CLIENTE] LIKE '%' + @p0 + '%' ";
                            errMsj = mExeCmdBD(sConn, sSQL, dt, sNombreCliente);
                            //Filas
                            if (dt.Rows.Count > 0)
                            {
                                foreach (System.Data.DataRow r in dt.Rows)
                                {
                                    lstCabecera = new List<string>();

                                    foreach (System.Data.DataColumn col in dt.Columns)
                                    {
                                        String sValor = r[col.ColumnName].ToString();

                                        lstCabecera.Add(sValor);
                                    }

                                    lstCabSendObject.Insert(contTabla, lstCabecera);
                                    contTabla++;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The DirSAPLIMA_SELVA branch uses the same TOP(10) OCRD query as project "1".
                    // Only the database it runs against differs.
                    sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSAPLIMA_SELVA"].ToString();
                    dt = new System.Data.DataTable();
                    sSQL = "SELECT TOP(10) TCLIENTE.CardCode,CardName, COUNT(*) AS 'CONTA' FROM OCRD AS TCLIENTE LEFT JOIN CRD1 AS TDETCLIENTE ON TCLIENTE.CardCode=TDETCLIENTE.CardCode WHERE TCLIENTE.CardName LIKE '%' + @p0 + '%' AND TCLIENTE.CardType='C' AND TDETCLIENTE.AdresType='S' GROUP BY TCLIENTE.CardCode,CardName ";
                    errMsj = "";

                    dt = new System.Data.DataTable();
                    errMsj = mExeCmdBD(sConn, sSQL, dt, sNombreCliente);
                    if (errMsj == "")
                    {
                        contTabla = 0;
                        if (dt.Rows.Count > 0)
                        {
                            foreach (System.Data.DataRow r in dt.Rows)
                            {
                                lstCabecera = new List<string>();

                                foreach (System.Data.DataColumn col in dt.Columns)
                                {
                                    String sValor = r[col.ColumnName].ToString();

                                    lstCabecera.Add(sValor);
                                }

                                lstCabSendObject.Insert(contTabla, lstCabecera);
                                contTabla++;
                            }
                        }
                        else
                        {
                            sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSQLLIM1"].ToString();
                            dt = new System.Data.DataTable();
                            sSQL = "SELECT [ID],[CLIENTE] FROM [TB_CLIENTE] WHERE [CLIENTE] LIKE '%' + @p0 + '%' ";
                            errMsj = mExeCmdBD(sConn, sSQL, dt, sNombreCliente);
                            //Filas
                            if (dt.Rows.Count > 0)
                            {
                                foreach (System.Data.DataRow r in dt.Rows)
                                {
                                    lstCabecera = new List<string>();

                                    foreach (System.Data.DataColumn col in dt.Columns)
                                    {
                                        String sValor = r[col.ColumnName].ToString();

                                        lstCabecera.Add(sValor);
                                    }

                                    lstCabSendObject.Insert(contTabla, lstCabecera);
                                    contTabla++;
                                }
                            }
                        }

                    }
                }
                return lstCabSendObject.ToList();
            }
            catch
            {
                return lstCabSendObject.ToList();
            }
        }

        /// <summary>
        /// Gathers a client's phone numbers from Phone1, Phone2 and Cellular in OCRD on DirSAPLIMA,
        /// else MOVIL from TB_CLIENTE, else the OCRD phones on DirSAPLIMA_SELVA. It then adds any
        /// distinct MOVIL values recorded in TB_REG_VISITA_CLIENTE for that client that are not
        /// already listed. The whole chain, including the visit-history step, runs only if the
        /// first OCRD query succeeds.
        /// </summary>
        [WebMethod]
        public ArrayList mMostrarOtros(String sIdCliente)
        {
            string sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSAPLIMA"].ToString();
            ArrayList Listas = new ArrayList();
            System.Data.DataTable dt = new System.Data.DataTable();
            try
            {
                string sSQL = "SELECT Phone1,Phone2,Cellular FROM OCRD WHERE  CardType='C' AND CardCode=@p0 ";
                string errMsj = mExeCmdBD(sConn, sSQL, dt, sIdCliente);
                if (errMsj == "")
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (System.Data.DataRow r in dt.Rows)
                        {
                            if (r[0].ToString() != "")
                            {
                                Listas.Add(r[0].ToString());
                            }
                            if (r[1].ToString() != "")
                            {
                                Listas.Add(r[1].ToString());
                            }
                            if (r[2].ToString() != "")
                            {
                                Listas.Add(r[2].ToString());
                            }
                        }
                    }
                    else
                    {
                        // Codigo buscar en tabla TB_Cliente
                        sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSQLLIM1"].ToString();
                        dt = new System.Data.DataTable();
                        sSQL = "SELECT [MOVIL] FROM [TB_CLIENTE] WHERE [ID]= @p0 ";
                        // As in the other cascades, the error text is not tested here: an empty or
                        // failed result moves on to the next source.
                        errMsj = mExeCmdBD(sConn, sSQL, dt, sIdCliente);
                        // Validacion si la lista no esta vacia
                        if (dt.Rows.Count > 0)
                        {
                            foreach (System.Data.DataRow r in dt.Rows)
                            {
                                Listas.Add(r[0].ToString());
                            }
                        }
                        else
                        {
                            // This is the third source, reached only when both DirSAPLIMA and
                            // TB_CLIENTE gave no rows. It applies the same empty-column filter as
                            // the first.
                            sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSAPLIMA_SELVA"].ToString();
                            dt = new System.Data.DataTable();
                            sSQL = "SELECT Phone1,Phone2,Cellular FROM OCRD WHERE  CardType='C' AND CardCode=@p0 ";
                            errMsj = mExeCmdBD(sConn, sSQL, dt, sIdCliente);
                            if (dt.Rows.Count > 0)
                            {
                                foreach (System.Data.DataRow r in dt.Rows)
                                {
                                    if (r[0].ToString() != "")
                                    {
                                        Listas.Add(r[0].ToString());
                                    }
                                    if (r[1].ToString() != "")
                                    {
                                        Listas.Add(r[1].ToString());
                                    }
                                    if (r[2].ToString() != "")
                                    {
                                        Listas.Add(r[2].ToString());
                                    }
                                }
                            }
                        }
                    }
                    // En caso tenga movil salga 2 veces 
                    sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSQLLIM1"].ToString();
                    dt = new System.Data.DataTable();
                    // GROUP BY returns each MOVIL once per client, so any duplicates can only come
                    // from numbers already found above.
                    sSQL = "SELECT MOVIL FROM [TB_REG_VISITA_CLIENTE] WHERE ID_CLIENTE=@p0 GROUP BY MOVIL ";
                    errMsj = mExeCmdBD(sConn, sSQL, dt, sIdCliente);
                    if (errMsj == "")
                    {
                        if (dt.Rows.Count > 0)
                        {
                            foreach (System.Data.DataRow r in dt.Rows)
                            {
                                bool bEstado = false;
                                // A linear scan with exact string comparison. Listas ["111","222"]
                                // plus history rows "222" and "333" ends as ["111","222","333"].
                                for (int i = 0; i < Listas.Count; i++)
                                {
                                    if (Listas[i].ToString() == r[0].ToString())
                                    {
                                        bEstado = true;
                                        break;
                                    }
                                }
                                if (!bEstado)
                                {
                                    Listas.Add(r[0].ToString());
                                }
                            }
                        }
                    }
                }
                return Listas;
            }
            catch
            {
                return Listas;
            }
        }

        /// <summary>
        /// Project "1" reads OCRD on DirSAPLIMA with TB_CLIENTE as fallback, and any other project
        /// reads only DirSAPLIMA_SELVA. Unlike mMostrarOtros, the visit-history merge runs whatever
        /// the outcome of the earlier queries, because it sits outside the project branches.
        /// </summary>
        [WebMethod]
        public ArrayList mMostrarOtros_V3_1(String sIdCliente, String sIdProyecto)
        {
            string sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSAPLIMA"].ToString();
            ArrayList Listas = new ArrayList();
            System.Data.DataTable dt = new System.Data.DataTable();
            try
            {
                string sSQL = "";
                string errMsj = "";

                if (sIdProyecto == "1")
                {
                    sSQL = "SELECT Phone1,Phone2,Cellular FROM OCRD WHERE  CardType='C' AND CardCode=@p0 ";
                    errMsj = mExeCmdBD(sConn, sSQL, dt, sIdCliente);
                    if (errMsj == "")
                    {
                        if (dt.Rows.Count > 0)
                        {
                            foreach (System.Data.DataRow r in dt.Rows)
                            {
                                if (r[0].ToString() != "")
                                {
                                    Listas.Add(r[0].ToString());
                                }
                                if (r[1].ToString() != "")
                                {
                                    Listas.Add(r[1].ToString());
                                }
                                if (r[2].ToString() != "")
                                {
                                    Listas.Add(r[2].ToString());
                                }
                            }
                        }
                        else
                        {
                            sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSQLLIM1"].ToString();
                            dt = new System.Data.DataTable();
                            sSQL = "SELECT [MOVIL] FROM [TB_CLIENTE] WHERE [ID]= @p0 ";
                            errMsj = mExeCmdBD(sConn, sSQL, dt, sIdCliente);
                            // Validacion si la lista no esta vacia
                            if (dt.Rows.Count > 0)
                            {
                                foreach (System.Data.DataRow r in dt.Rows)
                                {
                                    Listas.Add(r[0].ToString());
                                }
                            }
                        }
                    }
                }
                else
                {
                    sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSAPLIMA_SELVA"].ToString();
                    dt = new System.Data.DataTable();
                    sSQL = "SELECT Phone1,Phone2,Cellular FROM OCRD WHERE  CardType='C' AND CardCode=@p0 ";
                    errMsj = mExeCmdBD(sConn, sSQL, dt, sIdCliente);
                    if (errMsj == "")
                    {
                        if (dt.Rows.Count > 0)
                        {
                            foreach (System.Data.DataRow r in dt.Rows)
                            {
                                if (r[0].ToString() != "")
                                {
                                    Listas.Add(r[0].ToString());
                                }
                                if (r[1].ToString() != "")
                                {
                                    Listas.Add(r[1].ToString());
                                }
                                if (r[2].ToString() != "")
                                {
                                    Listas.Add(r[2].ToString());
                                }
                            }
                        }
                    }
                }

                // En caso tenga movil salga 2 veces 
                sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSQLLIM1"].ToString();
                dt = new System.Data.DataTable();
                // This runs even when the earlier queries failed or found nothing. A client that
                // has only visit records still gets the numbers captured during those visits.
                sSQL = "SELECT MOVIL FROM [TB_REG_VISITA_CLIENTE] WHERE ID_CLIENTE=@p0 GROUP BY MOVIL ";
                errMsj = mExeCmdBD(sConn, sSQL, dt, sIdCliente);
                if (errMsj == "")
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (System.Data.DataRow r in dt.Rows)
                        {
                            bool bEstado = false;
                            for (int i = 0; i < Listas.Count; i++)
                            {
                                if (Listas[i].ToString() == r[0].ToString())
                                {
                                    bEstado = true;
                                    break;
                                }
                            }
                            if (!bEstado)
                            {
                                Listas.Add(r[0].ToString());
                            }
                        }
                    }
                }
                return Listas;
            }
            catch
            {
                return Listas;
            }
        }

        /// <summary>
        /// Returns one [document, e-mail] list per row: LicTradNum and the e-mail column from OCRD
        /// on DirSAPLIMA, else DOCUMENTO and CORREO from TB_CLIENTE, else the OCRD pair from
        /// DirSAPLIMA_SELVA. Each fallback runs only when the previous source gave no rows, and
        /// only the first query's error text stops the chain.
        /// </summary>
        [WebMethod]
        public List<List<string>> mObtener_Documento_Correo(String sIdCliente)
        {
            string sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSAPLIMA"].ToString();

            List<string> lstCabecera = new List<string>();
            List<List<string>> lstCabSendObject = new List<List<string>>();

            try
            {
                System.Data.DataTable dt = new System.Data.DataTable();
                string sSQL = "SELECT LicTradNum,U_LANTAVO_CorreoFE FROM OCRD WHERE CardCode=@p0 AND CardType='C' ";
                string errMsj = mExeCmdBD(sConn, sSQL, dt, sIdCliente);
                int contTabla = 0;
                if (errMsj == "")
                {
                    // Validacion si la lista no esta vacia
                    if (dt.Rows.Count > 0)
                    {
                        foreach (System.Data.DataRow r in dt.Rows)
                        {
                            lstCabecera = new List<string>();
                            foreach (System.Data.DataColumn col in dt.Columns)
                            {
                                String sValor = r[col.ColumnName].ToString();
                                lstCabecera.Add(sValor);
                            }
                            lstCabSendObject.Insert(contTabla, lstCabecera);
                            contTabla++;
                        }
                    }
                    else
                    {
                        // Codigo buscar en tabla TB_Cliente
                        sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSQLLIM1"].ToString();
                        dt = new System.Data.DataTable();
                        // The TB_CLIENTE pair keeps the same order as the OCRD pair (document
                        // first, then e-mail), so callers can read every row by the same
                        // positions.
                        sSQL = "SELECT [DOCUMENTO],[CORREO] FROM [TB_CLIENTE] WHERE [ID]=@p0 ";
                        errMsj = mExeCmdBD(sConn, sSQL, dt, sIdCliente);
                        // Validacion si la lista no esta vacia
                        if (dt.Rows.Count > 0)
                        {
                            foreach (System.Data.DataRow r in dt.Rows)
                            {
                                lstCabecera = new List<string>();
                                foreach (System.Data.DataColumn col in dt.Columns)
                                {
                                    String sValor = r[col.ColumnName].ToString();
                                    lstCabecera.Add(sValor);
                                }
                                lstCabSendObject.Insert(contTabla, lstCabecera);
                                contTabla++;
                            }
                        }
                        else
                        {
                            sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSAPLIMA_SELVA"].ToString();
                            dt = new System.Data.DataTable();
                            sSQL = "SELECT LicTradNum,U_LANTAVO_CorreoFE FROM OCRD WHERE CardCode=@p0 AND CardType='C' ";
                            errMsj = mExeCmdBD(sConn, sSQL, dt, sIdCliente);
                            if (dt.Rows.Count > 0)
                            {
                                foreach (System.Data.DataRow r in dt.Rows)
                                {
                                    lstCabecera = new List<string>();
                                    foreach (System.Data.DataColumn col in dt.Columns)
                                    {
                                        String sValor = r[col.ColumnName].ToString();
                                        lstCabecera.Add(sValor);
                                    }
                                    lstCabSendObject.Insert(contTabla, lstCabecera);
                                    contTabla++;
                                }
                            }
                        }
                    }
                }
                return lstCabSendObject.ToList();
            }
            catch
            {
                return lstCabSendObject.ToList();
            }
        }

        /// <summary>
        /// Project "1" tries DirSAPLIMA and then TB_CLIENTE, while other projects try only
        /// DirSAPLIMA_SELVA. The DirSAPLIMA_SELVA error text is not checked, so a failure there
        /// simply returns an empty list.
        /// </summary>
        [WebMethod]
        public List<List<string>> mObtener_Documento_Correo_V3_1(String sIdCliente, String sIdProyecto)
        {
            string sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSAPLIMA"].ToString();

            List<string> lstCabecera = new List<string>();
            List<List<string>> lstCabSendObject = new List<List<string>>();

            try
            {
                System.Data.DataTable dt = new System.Data.DataTable();
                string sSQL = "";
                string errMsj = "";
                int contTabla = 0;
                if (sIdProyecto == "1")
                {
                    sSQL = "SELECT LicTradNum,U_LANTAVO_CorreoFE FROM OCRD WHERE CardCode=@p0 AND CardType='C' ";
                    errMsj = mExeCmdBD(sConn, sSQL, dt, sIdCliente);
                    if (errMsj == "")
                    {
                        // Validacion si la lista no esta vacia
                        if (dt.Rows.Count > 0)
                        {
                            foreach (System.Data.DataRow r in dt.Rows)
                            {
                                lstCabecera = new List<string>();
                                foreach (System.Data.DataColumn col in dt.Columns)
                                {
                                    String sValor = r[col.ColumnName].ToString();
                                    lstCabecera.Add(sValor);
                                }
                                lstCabSendObject.Insert(contTabla, lstCabecera);
                                contTabla++;
                            }
                        }
                        else
                        {
                            // Codigo buscar en tabla TB_Cliente
                            sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSQLLIM1"].ToString();
                            dt = new System.Data.DataTable();
                            sSQL = "SELECT [DOCUMENTO],[CORREO] FROM [TB_CLIENTE] WHERE [ID]=@p0 ";
                            errMsj = mExeCmdBD(sConn, sSQL, dt, sIdCliente);
                            // Validacion si la lista no esta vacia
                            if (dt.Rows.Count > 0)
                            {
                                foreach (System.Data.DataRow r in dt.Rows)
                                {
                                    lstCabecera = new List<string>();
                                    foreach (System.Data.DataColumn col in dt.Columns)
                                    {
                                        String sValor = r[col.ColumnName].ToString();
                                        lstCabecera.Add(sValor);
                                    }
                                    lstCabSendObject.Insert(contTabla, lstCabecera);
                                    contTabla++;
                                }
                            }
                        }
                    }
                }
                else
                {
                    sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSAPLIMA_SELVA"].ToString();
                    dt = new System.Data.DataTable();
                    sSQL = "SELECT LicTradNum,U_LANTAVO_CorreoFE FROM OCRD WHERE CardCode=@p0 AND CardType='C' ";
                    errMsj = mExeCmdBD(sConn, sSQL, dt, sIdCliente);
                    if (dt.Rows.Count > 0)
                    {
                        foreach (System.Data.DataRow r in dt.Rows)
                        {
                            lstCabecera = new List<string>();
                            foreach (System.Data.DataColumn col in dt.Columns)
                            {
                                String sValor = r[col.ColumnName].ToString();
                                lstCabecera.Add(sValor);
                            }
                            lstCabSendObject.Insert(contTabla, lstCabecera);
                            contTabla++;
                        }
                    }
                }
                return lstCabSendObject.ToList();
            }
            catch
            {
                return lstCabSendObject.ToList();
            }
        }

        /// <summary>
        /// Lists ship-to Street values (AdresType 'S') for a bare code through the cascade
        /// DirSAPLIMA, then TB_CLIENTE DIRECCION_TOTAL, then DirSAPLIMA_SELVA. sIdProyecto does not
        /// pick the source here; every call starts at DirSAPLIMA. Database errors are caught inside
        /// mExeCmdBD, so only a missing setting can throw.
        /// </summary>
        [WebMethod]
        public ArrayList mMostrarDirecciones(String sIdCliente, String sIdProyecto)
        {
            string sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSAPLIMA"].ToString();
            ArrayList Listas = new ArrayList();
            System.Data.DataTable dt = new System.Data.DataTable();
            string sSQL = "SELECT TDIREC.Street FROM OCRD AS TCLIE " +
                " LEFT JOIN CRD1 AS TDIREC ON TCLIE.CardCode=TDIREC.CardCode " +
                " WHERE TCLIE.CardCode=@p0 AND TCLIE.CardType='C' AND TDIREC.AdresType='S'";
            string errMsj = mExeCmdBD(sConn, sSQL, dt, sIdCliente);
            if (errMsj == "")
            {
                if (dt.Rows.Count > 0)
                {
                    foreach (System.Data.DataRow r in dt.Rows)
                    {
                        Listas.Add(r[0].ToString());
                    }
                }
                else
                {
                    // Codigo buscar en tabla TB_Cliente
                    sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSQLLIM1"].ToString();
                    dt = new System.Data.DataTable();
                    sSQL = "SELECT [DIRECCION_TOTAL] FROM [TB_CLIENTE] WHERE [ID]=@p0 ";
                    errMsj = mExeCmdBD(sConn, sSQL, dt, sIdCliente);
                    // Validacion si la lista no esta vacia
                    if (dt.Rows.Count > 0)
                    {
                        foreach (System.Data.DataRow r in dt.Rows)
                        {
                            Listas.Add(r[0].ToString());
                        }
                    }
                    else
                    {
                        // This third source is reached only when TB_CLIENTE returned no rows,
                        // which also covers a failed TB_CLIENTE query, because its error text is
                        // not tested.
                        sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSAPLIMA_SELVA"].ToString();
                        dt = new System.Data.DataTable();
                        sSQL = "SELECT TDIREC.Street FROM OCRD AS TCLIE " +
                            " LEFT JOIN CRD1 AS TDIREC ON TCLIE.CardCode=TDIREC.CardCode " +
                            " WHERE TCLIE.CardCode=@p0 AND TCLIE.CardType='C' AND TDIREC.AdresType='S'";
                        errMsj = mExeCmdBD(sConn, sSQL, dt, sIdCliente);
                        if (dt.Rows.Count > 0)
                        {
                            foreach (System.Data.DataRow r in dt.Rows)
                            {
                                Listas.Add(r[0].ToString());
                            }
                        }
                    }
                }
            }
            return Listas;
        }

        /// <summary>
        /// Picks the source the way the other _V3_1 methods do: "1" reads DirSAPLIMA with
        /// TB_CLIENTE as fallback, and anything else reads DirSAPLIMA_SELVA only. Exceptions inside
        /// the try return the addresses gathered so far.
        /// </summary>
        [WebMethod]
        public ArrayList mMostrarDirecciones_V3_1(String sIdCliente, String sIdProyecto)
        {
            string sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSAPLIMA"].ToString();
            ArrayList Listas = new ArrayList();
            try
            {
                System.Data.DataTable dt = new System.Data.DataTable();
                string sSQL = "";
                string errMsj = "";

                if (sIdProyecto == "1")
                {
                    sSQL = "SELECT TDIREC.Street FROM OCRD AS TCLIE " +
                    " LEFT JOIN CRD1 AS TDIREC ON TCLIE.CardCode=TDIREC.CardCode " +
                    " WHERE TCLIE.CardCode=@p0 AND TCLIE.CardType='C' AND TDIREC.AdresType='S'";
                    errMsj = mExeCmdBD(sConn, sSQL, dt, sIdCliente);
                    if (errMsj == "")
                    {
                        if (dt.Rows.Count > 0)
                        {
                            foreach (System.Data.DataRow r in dt.Rows)
                            {
                                Listas.Add(r[0].ToString());
                            }
                        }
                        else
                        {
                            // Codigo buscar en tabla TB_Cliente
                            sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSQLLIM1"].ToString();
                            dt = new System.Data.DataTable();
                            sSQL = "SELECT [DIRECCION_TOTAL] FROM [TB_CLIENTE] WHERE [ID]=@p0 ";
                            errMsj = mExeCmdBD(sConn, sSQL, dt, sIdCliente);
                            // Validacion si la lista no esta vacia
                            if (dt.Rows.Count > 0)
                            {
                                foreach (System.Data.DataRow r in dt.Rows)
                                {
                                    Listas.Add(r[0].ToString());
                                }
                            }
                        }
                    }
                }
                else
                {
                    sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSAPLIMA_SELVA"].ToString();
                    dt = new System.Data.DataTable();
                    sSQL = "SELECT TDIREC.Street FROM OCRD AS TCLIE " +
                            " LEFT JOIN CRD1 AS TDIREC ON TCLIE.CardCode=TDIREC.CardCode " +
                            " WHERE TCLIE.CardCode=@p0 AND TCLIE.CardType='C' AND TDIREC.AdresType='S'";
                    errMsj = mExeCmdBD(sConn, sSQL, dt, sIdCliente);
                    if (errMsj == "")
                    {
                        if (dt.Rows.Count > 0)
                        {
                            foreach (System.Data.DataRow r in dt.Rows)
                            {
                                Listas.Add(r[0].ToString());
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return Listas;
        }

        /// <summary>
        /// Runs SP_MOVIL_AUTOREGISTRO_USUARIO for the device id and reports the outcome by code. It
        /// returns "1" when the call succeeds without returning rows, "2" when it returns at least
        /// one row, and the exception text when it fails. It returns "" if an exception escapes
        /// before the call, such as a missing setting.
        /// </summary>
        [WebMethod]
        public string mRegistrarNuevoUuario(String sIdMac)
        {
            System.Data.DataTable dtBuscarCliente = new System.Data.DataTable();
            string sRespuesta = "";
            try
            {
                string sSQL = "EXEC [SP_MOVIL_AUTOREGISTRO_USUARIO] @p0";
                string sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSQLLIM1"].ToString();
                sRespuesta = mExeCmdBD(sConn, sSQL, dtBuscarCliente, sIdMac);
                if (sRespuesta == "")
                {
                    sRespuesta = "1";
                    if (dtBuscarCliente.Rows.Count > 0)
                    {
                        sRespuesta = "2";
                    }
                }
            }
            catch
            {
            }
            return sRespuesta;
        }

        /// <summary>
        /// Returns every row of SP_MOVIL_USUARIO_ESTADO_SEGUIMIENTO for the device as a list of
        /// column strings in the procedure's column order. A failure and an empty result both give
        /// an empty outer list.
        /// </summary>
        [WebMethod]
        public List<List<string>> mObtenerEstadoSeguimiento(String sIdMac)
        {
            List<string> lstCabecera = new List<string>();
            List<List<string>> lstCabSendObject = new List<List<string>>();
            try
            {
                System.Data.DataTable dt = new System.Data.DataTable();
                string sSQL = "EXEC [SP_MOVIL_USUARIO_ESTADO_SEGUIMIENTO] @p0 ";
                string sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSQLLIM1"].ToString();
                string errMsj = mExeCmdBD(sConn, sSQL, dt, sIdMac);
                if (errMsj == "")
                {
                    int contTabla = 0;
                    if (dt.Rows.Count > 0)
                    {
                        foreach (System.Data.DataRow r in dt.Rows)
                        {
                            lstCabecera = new List<string>();
                            foreach (System.Data.DataColumn col in dt.Columns)
                            {
                                String sValor = r[col.ColumnName].ToString();
                                lstCabecera.Add(sValor);
                            }
                            lstCabSendObject.Insert(contTabla, lstCabecera);
                            contTabla++;
                        }
                    }
                }
            }
            catch
            {
            }
            return lstCabSendObject.ToList();
        }

        /// <summary>
        /// Same row-to-list conversion as mObtenerEstadoSeguimiento, applied to
        /// SP_MOVIL_USUARIO_VALIDACION for the given device id.
        /// </summary>
        [WebMethod]
        public List<List<string>> mObtenerUsuarioMovil(String sIdMac)
        {
            List<string> lstCabecera = new List<string>();
            List<List<string>> lstCabSendObject = new List<List<string>>();
            try
            {
                System.Data.DataTable dt = new System.Data.DataTable();
                string sSQL = "EXEC [SP_MOVIL_USUARIO_VALIDACION] @p0 ";
                string sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSQLLIM1"].ToString();
                string errMsj = mExeCmdBD(sConn, sSQL, dt, sIdMac);
                if (errMsj == "")
                {
                    int contTabla = 0;
                    if (dt.Rows.Count > 0)
                    {
                        foreach (System.Data.DataRow r in dt.Rows)
                        {
                            lstCabecera = new List<string>();
                            foreach (System.Data.DataColumn col in dt.Columns)
                            {
                                String sValor = r[col.ColumnName].ToString();
                                lstCabecera.Add(sValor);
                            }
                            lstCabSendObject.Insert(contTabla, lstCabecera);
                            contTabla++;
                        }
                    }
                }
            }
            catch
            {
            }
            return lstCabSendObject.ToList();
        }

        /// <summary>
        /// Flattens every result set of SP_MOVIL_USUARIO_VALIDACION_V3_1 into one list of strings,
        /// returned as the only inner list. Callers read values by position, so each table's column
        /// count matters. An empty table still contributes "--" per column, which keeps the
        /// positions of later tables fixed.
        /// </summary>
        [WebMethod]
        public List<List<string>> mObtenerUsuarioMovil_V3_1(String sIdMac)
        {
            List<string> lstCabecera = new List<string>();
            List<List<string>> lstCabSendObject = new List<List<string>>();
            try
            {
                System.Data.DataSet ds = new System.Data.DataSet();

                string sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSQLLIM1"].ToString();
                string sSQL = "";
                string errMsj = "";

                // No borrar
                sSQL = "EXEC [SP_MOVIL_USUARIO_VALIDACION_OFFLINE_V3_1] @p0 ";
                // Nothing from this call reaches the response: the DataSet is replaced on the next
                // statement, and the error text is overwritten by the second call.
                errMsj = mExeCmdBD_MT(sConn, sSQL, ds, sIdMac);
                if (errMsj == "")
                {
                }

                ds = new System.Data.DataSet();
                sSQL = "EXEC [SP_MOVIL_USUARIO_VALIDACION_V3_1] @p0 ";
                // mExeCmdBD_MT is used because the procedure can return several result sets, and
                // each one is filled into its own DataTable in ds.
                errMsj = mExeCmdBD_MT(sConn, sSQL, ds, sIdMac);
                if (errMsj == "")
                {
                    //Table
                    lstCabecera = new List<string>();

                    // Example: a first table with columns A and B and one row ("x","y"), followed
                    // by a second table with three columns and no rows, gives
                    // ["x","y","--","--","--"]. A table with two rows adds both rows' values one
                    // after the other.
                    foreach (System.Data.DataTable dt1 in ds.Tables)
                    {
                        if (dt1.Rows.Count > 0)
                        {
                            foreach (System.Data.DataRow r in dt1.Rows)
                            {
                                foreach (System.Data.DataColumn col in dt1.Columns)
                                {
                                    String sValor = r[col.ColumnName].ToString();
                                    lstCabecera.Add(sValor);
                                }
                            }
                        }
                        else
                        {
                            foreach (System.Data.DataColumn col in dt1.Columns)
                            {
                                String sValor = "--";
                                lstCabecera.Add(sValor);
                            }
                        }


                    }

                    // The list is inserted once, after all tables. If the procedure fails, nothing
                    // is inserted and the outer list is empty.
                    lstCabSendObject.Insert(0, lstCabecera);
                }
            }
            catch
            {
            }
            return lstCabSendObject.ToList();
        }

        /// <summary>
        /// Passes latitude, longitude, location text, device MAC and battery level to
        /// SP_MOVIL_INIRECORRIDO. It returns "1" on success or the exception text. With no try
        /// block, a missing setting throws to the caller.
        /// </summary>
        [WebMethod]
        public string mGrabarInicioRecorrido(String sLatitud, String sLongitud, String sUbicacion, string sMac, string sNivelBateria)
        {
            string sRespuesta = "";
            System.Data.DataTable dt = new System.Data.DataTable();
            string sSQL = "";
            sSQL = "EXEC [SP_MOVIL_INIRECORRIDO] @p0,@p1,@p2,@p3,@p4 ";
            string sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSQLLIM1"].ToString();
            sRespuesta = mExeCmdBD(sConn, sSQL, dt, sLatitud, sLongitud, sUbicacion, sMac, sNivelBateria);
            if (sRespuesta == "")
            {
                sRespuesta = "1";
            }
            return sRespuesta;
        }

        /// <summary>
        /// Sends the five base values plus location type, GPS status, connection type, internet
        /// status and app version, all as strings, to SP_MOVIL_INIRECORRIDO_V3_1. On success the
        /// reply is a list that starts with "1" and is followed by the returned row's column
        /// values. On failure it is a single list holding the exception text.
        /// </summary>
        [WebMethod]
        public List<List<string>> mGrabarInicioRecorrido_V3_1(String sLatitud, String sLongitud, String sUbicacion, string sMac, string sNivelBateria, string iTipoUbicacion, string bStatusGPS, string iTipoConexionInternet, string bStatusInternet, string sVersion)
        {
            List<string> lstCabecera = new List<string>();
            List<List<string>> lstCabSendObject = new List<List<string>>();
            try
            {
                string sRespuesta = "";
                System.Data.DataTable dt = new System.Data.DataTable();
                string sSQL = "";
                sSQL = "EXEC [SP_MOVIL_INIRECORRIDO_V3_1] @p0,@p1,@p2,@p3,@p4, @p5,@p6,@p7,@p8,@p9";
                string sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSQLLIM1"].ToString();
                sRespuesta = mExeCmdBD(sConn, sSQL, dt, sLatitud, sLongitud, sUbicacion, sMac, sNivelBateria, iTipoUbicacion, bStatusGPS, iTipoConexionInternet, bStatusInternet, sVersion);
                if (sRespuesta == "")
                {
                    lstCabecera = new List<string>();
                    lstCabecera.Add("1");
                    int contTabla = 0;
                    // If the procedure returns no row, nothing is inserted, so a successful call
                    // then yields an empty outer list and the "1" never reaches the caller.
                    if (dt.Rows.Count > 0)
                    {
                        foreach (System.Data.DataRow r in dt.Rows)
                        {
                            foreach (System.Data.DataColumn col in dt.Columns)
                            {
                                String sValor = r[col.ColumnName].ToString();
                                lstCabecera.Add(sValor);
                            }
                            lstCabSendObject.Insert(contTabla, lstCabecera);
                            contTabla++;
                        }
                    }
                }
                else
                {
                    lstCabecera = new List<string>();
                    // Failure is reported in-band as one single-element list, so callers tell the
                    // outcomes apart by the first string: "1" or an error message.
                    lstCabecera.Add(sRespuesta);
                    lstCabSendObject.Insert(0, lstCabecera);
                }
            }
            catch
            {
            }
            return lstCabSendObject.ToList();
        }


        /// <summary>
        /// Same call shape as mGrabarInicioRecorrido, against SP_MOVIL_INIVISITA. It returns "1" on
        /// success, otherwise the exception text.
        /// </summary>
        [WebMethod]
        public string mGrabarInicioVisita(String sLatitud, String sLongitud, String sUbicacion, string sMac, string sNivelBateria)
        {
            string sRespuesta = "";
            System.Data.DataTable dt = new System.Data.DataTable();
            string sSQL = "";
            sSQL = "EXEC [SP_MOVIL_INIVISITA] @p0,@p1,@p2,@p3,@p4 ";
            string sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSQLLIM1"].ToString();
            sRespuesta = mExeCmdBD(sConn, sSQL, dt, sLatitud, sLongitud, sUbicacion, sMac, sNivelBateria);
            if (sRespuesta == "")
            {
                sRespuesta = "1";
            }
            return sRespuesta;
        }

        /// <summary>
        /// Sends ten string values to SP_MOVIL_INIVISITA_V3_1, in the same order as the other _V3_1
        /// event methods. It returns "1", the exception text, or "" if something throws before the
        /// call.
        /// </summary>
        [WebMethod]
        public string mGrabarInicioVisita_V3_1(String sLatitud, String sLongitud, String sUbicacion, string sMac, string sNivelBateria, string iTipoUbicacion, string bStatusGPS, string iTipoConexionInternet, string bStatusInternet, string sVersion)
        {
            string sRespuesta = "";
            try
            {
                System.Data.DataTable dt = new System.Data.DataTable();
                string sSQL = "";
                sSQL = "EXEC [SP_MOVIL_INIVISITA_V3_1] @p0,@p1,@p2,@p3,@p4, @p5,@p6,@p7,@p8,@p9";
                string sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSQLLIM1"].ToString();
                sRespuesta = mExeCmdBD(sConn, sSQL, dt, sLatitud, sLongitud, sUbicacion, sMac, sNivelBateria, iTipoUbicacion, bStatusGPS, iTipoConexionInternet, bStatusInternet, sVersion);
                if (sRespuesta == "")
                {
                    sRespuesta = "1";
                }
            }
            catch
            {
            }
            return sRespuesta;
        }


        /// <summary>
        /// Same five-value call as mGrabarInicioVisita, against SP_MOVIL_FINVISITA, with the same
        /// "1" or exception-text reply.
        /// </summary>
        [WebMethod]
        public string mGrabarFinVisita(String sLatitud, String sLongitud, String sUbicacion, string sMac, string sNivelBateria)
        {
            string sRespuesta = "";
            System.Data.DataTable dt = new System.Data.DataTable();
            string sSQL = "";
            sSQL = "EXEC [SP_MOVIL_FINVISITA] @p0,@p1,@p2,@p3,@p4 ";
            string sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSQLLIM1"].ToString();
            sRespuesta = mExeCmdBD(sConn, sSQL, dt, sLatitud, sLongitud, sUbicacion, sMac, sNivelBateria);
            if (sRespuesta == "")
            {
                sRespuesta = "1";
            }
            return sRespuesta;
        }

        /// <summary>
        /// The ten-value variant for SP_MOVIL_FINVISITA_V3_1. Exceptions before the call are
        /// swallowed and leave the reply "".
        /// </summary>
        [WebMethod]
        public string mGrabarFinVisita_V3_1(String sLatitud, String sLongitud, String sUbicacion, string sMac, string sNivelBateria, string iTipoUbicacion, string bStatusGPS, string iTipoConexionInternet, string bStatusInternet, string sVersion)
        {
            string sRespuesta = "";
            try
            {
                System.Data.DataTable dt = new System.Data.DataTable();
                string sSQL = "";
                sSQL = "EXEC [SP_MOVIL_FINVISITA_V3_1] @p0,@p1,@p2,@p3,@p4, @p5,@p6,@p7,@p8,@p9";
                string sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSQLLIM1"].ToString();
                sRespuesta = mExeCmdBD(sConn, sSQL, dt, sLatitud, sLongitud, sUbicacion, sMac, sNivelBateria, iTipoUbicacion, bStatusGPS, iTipoConexionInternet, bStatusInternet, sVersion);
                if (sRespuesta == "")
                {
                    sRespuesta = "1";
                }
            }
            catch
            {
            }
            return sRespuesta;
        }

        /// <summary>
        /// Same five-value call, against SP_MOVIL_FINRECORRIDO. It returns "1" on success,
        /// otherwise the exception text.
        /// </summary>
        [WebMethod]
        public string mGrabarFinRecorrido(String sLatitud, String sLongitud, String sUbicacion, string sMac, string sNivelBateria)
        {
            string sRespuesta = "";
            System.Data.DataTable dt = new System.Data.DataTable();
            string sSQL = "";
            sSQL = "EXEC [SP_MOVIL_FINRECORRIDO] @p0,@p1,@p2,@p3,@p4 ";
            string sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSQLLIM1"].ToString();
            sRespuesta = mExeCmdBD(sConn, sSQL, dt, sLatitud, sLongitud, sUbicacion, sMac, sNivelBateria);
            if (sRespuesta == "")
            {
                sRespuesta = "1";
            }
            return sRespuesta;
        }

        /// <summary>
        /// The ten-value variant for SP_MOVIL_FINRECORRIDO_V3_1, with the same "1", exception text,
        /// or "" reply.
        /// </summary>
        [WebMethod]
        public string mGrabarFinRecorrido_V3_1(String sLatitud, String sLongitud, String sUbicacion, string sMac, string sNivelBateria, string iTipoUbicacion, string bStatusGPS, string iTipoConexionInternet, string bStatusInternet, string sVersion)
        {
            string sRespuesta = "";
            try
            {
                System.Data.DataTable dt = new System.Data.DataTable();
                string sSQL = "";
                sSQL = "EXEC [SP_MOVIL_FINRECORRIDO_V3_1] @p0,@p1,@p2,@p3,@p4, @p5,@p6,@p7,@p8,@p9";
                string sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSQLLIM1"].ToString();
                sRespuesta = mExeCmdBD(sConn, sSQL, dt, sLatitud, sLongitud, sUbicacion, sMac, sNivelBateria, iTipoUbicacion, bStatusGPS, iTipoConexionInternet, bStatusInternet, sVersion);
                if (sRespuesta == "")
                {
                    sRespuesta = "1";
                }
            }
            catch
            {
            }
            return sRespuesta;
        }

        /// <summary>
        /// Sends one tracking point (position, location text, MAC, battery) to
        /// SP_MOVIL_SEGUIMIENTO_RECORRIDO. It returns "1" on success or the exception text.
        /// </summary>
        [WebMethod]
        public string mGrabarRutaSeguimiento(String sLatitud, String sLongitud, String sUbicacion, string sMac, string sNivelBateria)
        {
            string sRespuesta = "";
            System.Data.DataTable dt = new System.Data.DataTable();
            string sSQL = "";
            sSQL = "EXEC [SP_MOVIL_SEGUIMIENTO_RECORRIDO] @p0,@p1,@p2,@p3,@p4 ";
            string sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSQLLIM1"].ToString();
            sRespuesta = mExeCmdBD(sConn, sSQL, dt, sLatitud, sLongitud, sUbicacion, sMac, sNivelBateria);
            if (sRespuesta == "")
            {
                sRespuesta = "1";
            }
            return sRespuesta;
        }

        /// <summary>
        /// The ten-value variant of the tracking call, against SP_MOVIL_SEGUIMIENTO_RECORRIDO_V3_1.
        /// Its status values and app version follow the same positions as the other _V3_1 methods.
        /// </summary>
        [WebMethod]
        public string mGrabarRutaSeguimiento_V3_1(String sLatitud, String sLongitud, String sUbicacion, string sMac, string sNivelBateria, string iTipoUbicacion, string bStatusGPS, string iTipoConexionInternet, string bStatusInternet, string sVersion)
        {
            string sRespuesta = "";
            try
            {
                System.Data.DataTable dt = new System.Data.DataTable();
                string sSQL = "";
                sSQL = "EXEC [SP_MOVIL_SEGUIMIENTO_RECORRIDO_V3_1] @p0,@p1,@p2,@p3,@p4, @p5,@p6,@p7,@p8,@p9";
                string sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSQLLIM1"].ToString();
                sRespuesta = mExeCmdBD(sConn, sSQL, dt, sLatitud, sLongitud, sUbicacion, sMac, sNivelBateria, iTipoUbicacion, bStatusGPS, iTipoConexionInternet, bStatusInternet, sVersion);
                if (sRespuesta == "")
                {
                    sRespuesta = "1";
                }
            }
            catch
            {
            }
            return sRespuesta;
        }


        /// <summary>
        /// Returns the rows of SP_MOVIL_ACTUALIZAR_PROGRAMACIONSEGUIMIENTO for a weekday and a
        /// project, one list of column strings per row. Both arguments are sent as text, so the
        /// procedure performs any conversion they need.
        /// </summary>
        [WebMethod]
        public List<List<string>> mActualizar_ProgramacionSeguimiento(String sDiaSemana, String sIdProyecto)
        {
            List<string> lstCabecera = new List<string>();
            List<List<string>> lstCabSendObject = new List<List<string>>();
            try
            {
                System.Data.DataTable dt = new System.Data.DataTable();
                string sSQL = "EXEC [SP_MOVIL_ACTUALIZAR_PROGRAMACIONSEGUIMIENTO] @p0,@p1 ";
                string sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSQLLIM1"].ToString();
                string errMsj = mExeCmdBD(sConn, sSQL, dt, sDiaSemana, sIdProyecto);
                if (errMsj == "")
                {
                    int contTabla = 0;
                    if (dt.Rows.Count > 0)
                    {
                        foreach (System.Data.DataRow r in dt.Rows)
                        {
                            lstCabecera = new List<string>();
                            foreach (System.Data.DataColumn col in dt.Columns)
                            {
                                String sValor = r[col.ColumnName].ToString();
                                lstCabecera.Add(sValor);
                            }
                            lstCabSendObject.Insert(contTabla, lstCabecera);
                            contTabla++;
                        }
                    }
                }
            }
            catch
            {
            }
            return lstCabSendObject.ToList();
        }


        /// <summary>
        /// Records a visit by client id, passing seventeen values to
        /// SP_MOVIL_INSERT_REGISTROVISITA. It returns "1" on success and the exception text on
        /// failure. It keeps its initial "0" only when something throws before the call, such as a
        /// missing setting.
        /// </summary>
        [WebMethod]
        public string mRegistroVenta(String sLatitud, String sLongitud, String sUbicacion, string sMac, string sNivelBateria, String sIdCliente,
            String sTipo, String sDireccion,
            String sContacto, String sMovil, String sPedido, String sSolicitudCredito, String sObservacion,
            String sFirmaCliente, String sCorreo, String sDocumento, String sIdVisita)
        {
            string sRespuesta = "0";
            try
            {
                System.Data.DataTable dt = new System.Data.DataTable();

                string sSQL = "";
                string sConn = "";

                sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSQLLIM1"].ToString();
                dt = new System.Data.DataTable();
                sSQL = "EXEC [SP_MOVIL_INSERT_REGISTROVISITA] @p0,@p1,@p2,@p3,@p4, @p5,@p6,@p7,@p8, @p9,@p10,@p11,@p12,@p13,@p14,@p15,@p16 ";
                // Order must match the procedure's parameters: the first five are position and
                // device data, the client id is @p5, and sCorreo, sDocumento and sIdVisita are
                // @p14 to @p16.
                sRespuesta = mExeCmdBD(sConn, sSQL, dt, sLatitud, sLongitud, sUbicacion, sMac, sNivelBateria,
                    sIdCliente, sTipo, sDireccion, sContacto, sMovil, sPedido, sSolicitudCredito, sObservacion, sFirmaCliente, sCorreo, sDocumento, sIdVisita);
                if (sRespuesta == "")
                {
                    sRespuesta = "1";
                    if (dt.Rows.Count > 0)
                    {
                    }
                }
            }
            catch
            {
            }
            return sRespuesta;
        }

        [WebMethod]
        public string mRegistrarNuevoCiente(String sNombre, String sApellido, String sDocumento, string sMovil
           , String sPersona, String sDepartamento,
            String sProvincia, String sDistrito,
            String sDireccion, String sMac)
        {
            System.Data.DataTable dtBuscarCliente = new System.Data.DataTable();
            string sRespuesta = "";
            try
            {
                string sSQL = "";
                string sConn = "";
                sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSQLLIM1"].ToString();
                dtBuscarCliente = new System.Data.DataTable();
                sSQL = "EXEC [SP_INSERT_REG_NUEVOCLIENTE] @p0,@p1,@p2,@p3,@p4, @p5,@p6,@p7,@p8, @p9 ";
                sRespuesta = mExeCmdBD(sConn, sSQL, dtBuscarCliente, sNombre, sApellido, sDocumento, sMovil, sPersona,
                    sDepartamento, sProvincia, sDistrito, sDireccion, sMac);
                if (sRespuesta == "")
                {
                    sRespuesta = "1";
                }
            }
            catch
            {
            }
            return sRespuesta;
        }

        [WebMethod]
        public string mRegistrarNuevoCiente_V3_1(String sNombre, String sApellido, String sDocumento, string sMovil
           , String sPersona, String sDepartamento,
            String sProvincia, String sDistrito,
            String sDireccion, String sMac, String sCorreo)
        {
            System.Data.DataTable dtBuscarCliente = new System.Data.DataTable();
            string sRespuesta = "";
            try
            {
                string sSQL = "";
                string sConn = "";
                sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSQLLIM1"].ToString();
                dtBuscarCliente = new System.Data.DataTable();
                sSQL = "EXEC [SP_INSERT_REG_NUEVOCLIENTE_V3_1] @p0,@p1,@p2,@p3,@p4, @p5,@p6,@p7,@p8, @p9, @p10 ";
                sRespuesta = mExeCmdBD(sConn, sSQL, dtBuscarCliente, sNombre, sApellido, sDocumento, sMovil, sPersona,
                    sDepartamento, sProvincia, sDistrito, sDireccion, sMac, sCorreo);
                if (sRespuesta == "")
                {
                    sRespuesta = "1";
                }
            }
            catch
            {
            }
            return sRespuesta;
        }

        [WebMethod]
        public string mInsertarBDinfo(String SQuery)
        {
            System.Data.DataTable dtBuscarCliente = new System.Data.DataTable();
            string sRespuesta = "";
            try
            {
                string sSQL = "";
                string sConn = "";
                sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSQLLIM1"].ToString();
                dtBuscarCliente = new System.Data.DataTable();
                sSQL = SQuery;

                sRespuesta = mExeCmdBD(sConn, sSQL, dtBuscarCliente);
                if (sRespuesta == "")
                {
                    sRespuesta = "0";
                    if (dtBuscarCliente.Rows.Count > 0)
                    {
                        sRespuesta = "1";
                    }
                }
            }
            catch
            {
            }
            return sRespuesta;
        }

        /// <summary>
        /// Returns the SP_MOVIL_CONSULTAVISITAS rows for the device, one list of column strings per
        /// row. Errors and exceptions both end in an empty outer list.
        /// </summary>
        [WebMethod]
        public List<List<string>> mConsultarVisitas(String sMac)
        {

            List<string> lstCabecera = new List<string>();

            List<List<string>> lstCabSendObject = new List<List<string>>();

            try
            {
                System.Data.DataTable dt = new System.Data.DataTable();
                string sSQL = "EXEC [SP_MOVIL_CONSULTAVISITAS] @p0 ";
                string sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSQLLIM1"].ToString();
                string errMsj = mExeCmdBD(sConn, sSQL, dt, sMac);
                if (errMsj == "")
                {
                    int contTabla = 0;
                    if (dt.Rows.Count > 0)
                    {
                        foreach (System.Data.DataRow r in dt.Rows)
                        {
                            lstCabecera = new List<string>();
                            foreach (System.Data.DataColumn col in dt.Columns)
                            {
                                String sValor = r[col.ColumnName].ToString();
                                lstCabecera.Add(sValor);
                            }
                            lstCabSendObject.Insert(contTabla, lstCabecera);
                            contTabla++;
                        }
                    }
                }
            }
            catch
            {

            }


            return lstCabSendObject.ToList();
        }

        /// <summary>
        /// Checks whether a MAC is registered in TB_USUARIO. The reply is "1" followed directly by
        /// NOMB_AP when found (a name N gives "1N"), "0" when not found, and the exception text on
        /// failure. It returns "" if an exception escapes before the query. Callers must drop the
        /// first character to get the name.
        /// </summary>
        [WebMethod]
        public string mValUsuario(string sMac)
        {
            System.Data.DataTable dtBuscarCliente = new System.Data.DataTable();
            string sRespuesta = "";
            try
            {
                // No space is needed in "[TB_USUARIO]WHERE", because the closing bracket ends the
                // identifier.
                string sSQL = "SELECT [NOMB_AP] FROM [TB_USUARIO]WHERE [MAC]=@p0";
                string sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSQLLIM1"].ToString();
                sRespuesta = mExeCmdBD(sConn, sSQL, dtBuscarCliente, sMac);
                if (sRespuesta == "")
                {
                    if (dtBuscarCliente.Rows.Count > 0)
                    {
                        sRespuesta = "1" + dtBuscarCliente.Rows[0].ItemArray[0].ToString();
                    }
                    else
                    {
                        sRespuesta = "0";
                    }
                }
            }
            catch
            {

            }

            return sRespuesta;
        }

        /// <summary>
        /// Runs the same query as mValUsuario but returns the bare NOMB_AP. "" means not found,
        /// which cannot be told apart from an empty name, and a failure returns the exception text.
        /// </summary>
        [WebMethod]
        public string mInfoUsuario(String sMac)
        {
            System.Data.DataTable dtBuscarCliente = new System.Data.DataTable();
            string sSQL = "SELECT [NOMB_AP] FROM [TB_USUARIO]WHERE [MAC]=@p0";
            string sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSQLLIM1"].ToString();
            string sRespuesta = mExeCmdBD(sConn, sSQL, dtBuscarCliente, sMac);
            if (sRespuesta == "")
            {
                if (dtBuscarCliente.Rows.Count > 0)
                {
                    sRespuesta = dtBuscarCliente.Rows[0].ItemArray[0].ToString();
                }
            }
            return sRespuesta;
        }

        /// <summary>
        /// Returns PROCESO from the first TB_CAB_REGVEN row for the MAC with COMPLETO 'FALSE', "-1"
        /// when there is none, or the exception text. With no ORDER BY, the database decides which
        /// row comes first when several match.
        /// </summary>
        [WebMethod]
        public string mValStatus(String sMac)
        {
            System.Data.DataTable dtBuscarCliente = new System.Data.DataTable();
            string sSQL = "SELECT [PROCESO] FROM [TB_CAB_REGVEN] WHERE [MAC]=@p0 AND COMPLETO='FALSE' ";
            string sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSQLLIM1"].ToString();
            string sRespuesta = mExeCmdBD(sConn, sSQL, dtBuscarCliente, sMac);
            if (sRespuesta == "")
            {
                if (dtBuscarCliente.Rows.Count > 0)
                {
                    sRespuesta = dtBuscarCliente.Rows[0].ItemArray[0].ToString();
                }
                else
                {
                    sRespuesta = "-1";
                }
            }
            return sRespuesta;
        }

        /// <summary>
        /// Maps the MAC's TB_CAB_REGVEN flags to a stage code, testing combinations in order and
        /// stopping at the first match. All four flags FALSE gives "0"; only bINI_REC TRUE gives
        /// "1"; bINI_REC and bINI_VIS TRUE gives "2"; those two plus bFIN_VIS TRUE gives "3". An
        /// unknown MAC, or a MAC whose rows match none of these, returns the last query's result
        /// text, which is "" on success.
        /// </summary>
        [WebMethod]
        public String mValidacionSesion(String sMac)
        {
            System.Data.DataTable dtBuscarCliente = new System.Data.DataTable();
            string sSQL = "SELECT * FROM [TB_USUARIO]WHERE [MAC]=@p0";
            string sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSQLLIM1"].ToString();
            string sRespuesta = mExeCmdBD(sConn, sSQL, dtBuscarCliente, sMac);
            if (sRespuesta == "")
            {
                if (dtBuscarCliente.Rows.Count > 0)
                {
                    dtBuscarCliente = new System.Data.DataTable();
                    sSQL = "SELECT * FROM [TB_CAB_REGVEN] WHERE [MAC]=@p0 AND [bINI_REC]='FALSE' AND [bINI_VIS]='FALSE' AND [bFIN_VIS]='FALSE' AND [bFIN_REC]='FALSE' ";
                    sRespuesta = mExeCmdBD(sConn, sSQL, dtBuscarCliente, sMac);
                    // The result text is overwritten but not tested. A failing query leaves no
                    // rows, so control falls through to the next combination.
                    if (dtBuscarCliente.Rows.Count > 0)
                    {
                        sRespuesta = "0";
                    }
                    else
                    {
                        dtBuscarCliente = new System.Data.DataTable();
                        sSQL = "SELECT * FROM [TB_CAB_REGVEN] WHERE [MAC]=@p0 AND [bINI_REC]='TRUE' AND [bINI_VIS]='FALSE' AND [bFIN_VIS]='FALSE' AND [bFIN_REC]='FALSE' ";
                        sRespuesta = mExeCmdBD(sConn, sSQL, dtBuscarCliente, sMac);
                        if (dtBuscarCliente.Rows.Count > 0)
                        {
                            sRespuesta = "1";
                        }
                        else
                        {
                            dtBuscarCliente = new System.Data.DataTable();
                            sSQL = "SELECT * FROM [TB_CAB_REGVEN] WHERE [MAC]=@p0 AND [bINI_REC]='TRUE' AND [bINI_VIS]='TRUE' AND [bFIN_VIS]='FALSE' AND [bFIN_REC]='FALSE' ";
                            sRespuesta = mExeCmdBD(sConn, sSQL, dtBuscarCliente, sMac);
                            if (dtBuscarCliente.Rows.Count > 0)
                            {
                                sRespuesta = "2";
                            }
                            else
                            {
                                dtBuscarCliente = new System.Data.DataTable();
                                sSQL = "SELECT * FROM [TB_CAB_REGVEN] WHERE [MAC]=@p0 AND [bINI_REC]='TRUE' AND [bINI_VIS]='TRUE' AND [bFIN_VIS]='TRUE' AND [bFIN_REC]='FALSE' ";
                                sRespuesta = mExeCmdBD(sConn, sSQL, dtBuscarCliente, sMac);
                                if (dtBuscarCliente.Rows.Count > 0)
                                {
                                    sRespuesta = "3";
                                }
                            }
                        }
                    }
                }
            }
            return sRespuesta;
        }

        /// <summary>
        /// Static, so every request shares it. mGenRandom stores its last candidate code here.
        /// </summary>
        private static String sRandom = "";
        /// <summary>
        /// Holds the result text of mGenRandom's last lookup: "" when the lookup succeeded,
        /// otherwise the exception message.
        /// </summary>
        private static String sErrorRandom = "";

        /// <summary>
        /// Draws 8-character codes from the 62 letters and digits until one is not an ID in
        /// TB_CAB_REGVEN, then stores it in sRandom and returns true. If a lookup fails, it returns
        /// false with the message in sErrorRandom, and sRandom holds the untested candidate. With
        /// 62^8 ≈ 2.18 × 10^14 possible codes, the first candidate is normally free.
        /// </summary>
        private static bool mGenRandom()
        {
            bool bAux = true;
            string sNum = "";
            string sCaracteres = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            char[] aux = new char[8];
            // The database check, not the generator, is what ensures the code was unused at the
            // time of the lookup.
            Random r = new Random();
            while (true)
            {
                for (int i = 0; i < aux.Length; i++)
                {
                    aux[i] = sCaracteres[r.Next(sCaracteres.Length)];
                }
                sNum = new string(aux);
                System.Data.DataTable dtBuscarCliente = new System.Data.DataTable();
                string sSQL = "SELECT * FROM [TB_CAB_REGVEN]WHERE [ID]='" + sNum + "'";
                string sConn = System.Web.Configuration.WebConfigurationManager.AppSettings["DirSQLLIM1"].ToString();
                sErrorRandom = mExeCmdBD(sConn, sSQL, dtBuscarCliente);
                if (sErrorRandom == "")
                {
                    if (dtBuscarCliente.Rows.Count <= 0)
                    {
                        break;
                    }
                }
                else
                {
                    bAux = false;
                    break;
                }
            }
            sRandom = sNum;
            return bAux;
        }

        static private String mExeCmdBD(string sCadCon, string sCmd, System.Data.DataTable dtSQL, params string[] aValores)
        {
            string errMsj = "";
            try
            {
                using (System.Data.SqlClient.SqlConnection sConexion = new System.Data.SqlClient.SqlConnection(sCadCon))
                {
                    sConexion.Open();
                    // The adapter's SelectCommand is used for every statement, EXEC and INSERT
                    // included. Fill simply adds no rows when nothing comes back.
                    System.Data.SqlClient.SqlDataAdapter daSql = new System.Data.SqlClient.SqlDataAdapter(sCmd, sConexion);
                    for (int i = 0; i < aValores.Length; i++)
                    {
                        // AddWithValue takes the type from the .NET value, so every parameter
                        // reaches SQL Server as nvarchar. The server converts it where a number or
                        // date is needed, and the call fails if the text does not convert.
                        daSql.SelectCommand.Parameters.AddWithValue("@p" + i, aValores[i] ?? "");
                    }
                    // Fill into a DataTable keeps only the first result set. Rows are added to
                    // whatever the table already holds, which is why callers pass a fresh table
                    // each time.
                    daSql.Fill(dtSQL);
                    sConexion.Close();
                }
            }
            catch (Exception err)
            {
                // Connection, SQL and conversion errors all end here. Callers see only the message
                // text plus any rows filled before the failure.
                errMsj = err.Message;
            }
            return errMsj;
        }

        /// <summary>
        /// Same contract as mExeCmdBD, but it fills a DataSet, so each result set becomes its own
        /// table (Table, Table1, …) in the order the command returns them.
        /// </summary>
        private string mExeCmdBD_MT(string sCadCon, string sCmd, System.Data.DataSet dsSQL, params string[] aValores)
        {
            string errMsj = "";
            try
            {
                using (System.Data.SqlClient.SqlConnection sConexion = new System.Data.SqlClient.SqlConnection(sCadCon))
                {
                    sConexion.Open();
                    System.Data.SqlClient.SqlDataAdapter daSql = new System.Data.SqlClient.SqlDataAdapter(sCmd, sConexion);
                    for (int i = 0; i < aValores.Length; i++)
                    {
                        daSql.SelectCommand.Parameters.AddWithValue("@p" + i, aValores[i] ?? "");
                    }
                    daSql.Fill(dsSQL);
                    sConexion.Close();
                }
            }
            catch (Exception err)
            {
                errMsj = err.Message;
            }
            return errMsj;
        }

    }

}
