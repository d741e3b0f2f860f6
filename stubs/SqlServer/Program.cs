// Stand-in for Microsoft SQL Server, which cannot run here. It listens for TDS on 127.0.0.1:1433 and runs
// each statement that Mono's System.Data.SqlClient sends (SQL batch, or RPC sp_executesql with NVARCHAR
// parameters) on MariaDB, in the database and with the user and password that the login names, after
// rewriting the T-SQL forms that src/Service1.asmx.cs uses. Every value goes back as NVARCHAR text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using MySqlConnector;

namespace SqlServerStandIn
{
    public static class Programa
    {
        public static void Main(string[] args)
        {
            // MARIADB: servidor y puerto de MariaDB; la base, el usuario y la clave vienen del login TDS
            string sMariaDB = Environment.GetEnvironmentVariable("MARIADB") ?? "Server=127.0.0.1;Port=3306";
            TcpListener oEscucha = new TcpListener(IPAddress.Loopback, 1433);
            oEscucha.Start();
            Console.WriteLine("TDS en 127.0.0.1:1433 -> MariaDB " + sMariaDB);
            while (true)
            {
                TcpClient oCliente = oEscucha.AcceptTcpClient();
                Sesion oSesion = new Sesion(oCliente, sMariaDB);
                Task.Run(oSesion.mAtender);
            }
        }
    }

    public class Resultado
    {
        public List<string> lColumnas = new List<string>();
        public List<string[]> lFilas = new List<string[]>();
    }

    public class Sesion
    {
        // SQL_Latin1_General_CP1_CI_AS
        private static readonly byte[] aColacion = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private readonly TcpClient oCliente;
        private readonly NetworkStream oFlujo;
        private readonly string sMariaDB;
        private MySqlConnection oConexion;

        public Sesion(TcpClient oCliente, string sMariaDB)
        {
            this.oCliente = oCliente;
            this.oFlujo = oCliente.GetStream();
            this.sMariaDB = sMariaDB;
        }

        public void mAtender()
        {
            try
            {
                while (true)
                {
                    byte iTipo;
                    byte[] aMensaje = mLeerMensaje(out iTipo);
                    if (aMensaje == null)
                    {
                        break;
                    }
                    // Message types other than these five get no reply here, whereas SQL Server
                    // answers each request it receives, so a client that sends one gets no answer.
                    if (iTipo == 0x12)
                    {
                        mEnviar(mPrelogin());
                    }
                    else if (iTipo == 0x10)
                    {
                        mEnviar(mLogin(aMensaje));
                    }
                    else if (iTipo == 0x01)
                    {
                        int iCabeceras = BitConverter.ToInt32(aMensaje, 0);
                        string sSQL = Encoding.Unicode.GetString(aMensaje, iCabeceras, aMensaje.Length - iCabeceras);
                        mEnviar(mEjecutar(sSQL, new List<KeyValuePair<string, string>>()));
                    }
                    else if (iTipo == 0x03)
                    {
                        mEnviar(mRpc(aMensaje));
                    }
                    else if (iTipo == 0x06)
                    {
                        // An attention is only acknowledged with DONE_ATTN, since each statement
                        // has already finished before the next message is read; SQL Server cancels
                        // a running statement.
                        MemoryStream oAtencion = new MemoryStream();
                        mDone(new BinaryWriter(oAtencion), 0x20, 0, 0);
                        mEnviar(oAtencion.ToArray());
                    }
                }
            }
            catch (IOException)
            {
            }
            finally
            {
                if (oConexion != null)
                {
                    oConexion.Dispose();
                }
                oCliente.Dispose();
            }
        }

        // Un mensaje TDS: paquetes con cabecera de 8 bytes hasta el que lleva el estado 0x01 (último)
        private byte[] mLeerMensaje(out byte iTipo)
        {
            iTipo = 0;
            MemoryStream oMensaje = new MemoryStream();
            while (true)
            {
                byte[] aCabecera = mLeerExacto(8);
                if (aCabecera == null)
                {
                    return null;
                }
                iTipo = aCabecera[0];
                int iLongitud = (aCabecera[2] << 8) | aCabecera[3];
                byte[] aDatos = mLeerExacto(iLongitud - 8);
                if (aDatos == null)
                {
                    return null;
                }
                oMensaje.Write(aDatos, 0, aDatos.Length);
                if ((aCabecera[1] & 0x01) != 0)
                {
                    return oMensaje.ToArray();
                }
            }
        }

        private byte[] mLeerExacto(int iCantidad)
        {
            byte[] aDatos = new byte[iCantidad];
            int iLeidos = 0;
            while (iLeidos < iCantidad)
            {
                int iN = oFlujo.Read(aDatos, iLeidos, iCantidad - iLeidos);
                if (iN <= 0)
                {
                    return null;
                }
                iLeidos += iN;
            }
            return aDatos;
        }

        // Respuesta tabular (0x04) en paquetes de 4096 bytes como máximo
        private void mEnviar(byte[] aRespuesta)
        {
            int iPos = 0;
            byte iPaquete = 1;
            do
            {
                int iTamano = Math.Min(4096 - 8, aRespuesta.Length - iPos);
                bool bUltimo = iPos + iTamano >= aRespuesta.Length;
                byte[] aPaquete = new byte[iTamano + 8];
                aPaquete[0] = 0x04;
                aPaquete[1] = (byte)(bUltimo ? 0x01 : 0x00);
                aPaquete[2] = (byte)((iTamano + 8) >> 8);
                aPaquete[3] = (byte)((iTamano + 8) & 0xFF);
                aPaquete[6] = iPaquete++;
                Array.Copy(aRespuesta, iPos, aPaquete, 8, iTamano);
                oFlujo.Write(aPaquete, 0, aPaquete.Length);
                iPos += iTamano;
            }
            while (iPos < aRespuesta.Length);
        }

        // PRELOGIN: VERSION, ENCRYPTION = 0x02 (no soportado), INSTOPT, THREADID vacío, MARS
        private static byte[] mPrelogin()
        {
            return new byte[]
            {
                0x00, 0, 26, 0, 6,
                0x01, 0, 32, 0, 1,
                0x02, 0, 33, 0, 1,
                0x03, 0, 34, 0, 0,
                0x04, 0, 34, 0, 1,
                0xFF,
                0x0F, 0x00, 0x07, 0xD0, 0x00, 0x00,
                0x02,
                0x00,
                0x00
            };
        }

        private static string mCampoLogin(byte[] aLogin, int iPosicion)
        {
            int iDesde = BitConverter.ToUInt16(aLogin, iPosicion);
            int iLargo = BitConverter.ToUInt16(aLogin, iPosicion + 2);
            return Encoding.Unicode.GetString(aLogin, iDesde, iLargo * 2);
        }

        // LOGIN7: usuario (40), clave (44) y base de datos (68); abre la conexión a MariaDB
        private byte[] mLogin(byte[] aLogin)
        {
            int iDesde = BitConverter.ToUInt16(aLogin, 44);
            byte[] aClave = new byte[BitConverter.ToUInt16(aLogin, 46) * 2];
            for (int i = 0; i < aClave.Length; i++)
            {
                int iB = aLogin[iDesde + i] ^ 0xA5;
                aClave[i] = (byte)(((iB & 0x0F) << 4) | (iB >> 4));
            }
            MySqlConnectionStringBuilder oCadena = new MySqlConnectionStringBuilder(sMariaDB);
            oCadena.UserID = mCampoLogin(aLogin, 40);
            oCadena.Password = Encoding.Unicode.GetString(aClave);
            oCadena.Database = mCampoLogin(aLogin, 68);
            oCadena.AllowUserVariables = true;
            MemoryStream oRespuesta = new MemoryStream();
            BinaryWriter w = new BinaryWriter(oRespuesta);
            try
            {
                oConexion = new MySqlConnection(oCadena.ConnectionString);
                oConexion.Open();
                new MySqlCommand("SET SESSION sql_mode='MSSQL'", oConexion).ExecuteNonQuery();
            }
            catch (Exception err)
            {
                return mFallo(18456, err.Message);
            }
            byte[] aPrograma = Encoding.Unicode.GetBytes("MariaDB");
            w.Write((byte)0xAD);
            w.Write((ushort)(1 + 4 + 1 + aPrograma.Length + 4));
            w.Write((byte)0x01);
            w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            w.Write((byte)(aPrograma.Length / 2));
            w.Write(aPrograma);
            w.Write(new byte[] { 0x0F, 0x00, 0x07, 0xD0 });
            // Only the collation ENVCHANGE follows LOGINACK here, while SQL Server also reports
            // the database, language and packet size at login.
            w.Write((byte)0xE3);
            w.Write((ushort)8);
            w.Write((byte)7);
            w.Write((byte)5);
            w.Write(aColacion);
            w.Write((byte)0);
            mDone(w, 0x00, 0, 0);
            return oRespuesta.ToArray();
        }

        // RPC sp_executesql: la sentencia, las declaraciones y luego @p0, @p1 ... (NVARCHAR)
        private byte[] mRpc(byte[] aRpc)
        {
            int iPos = BitConverter.ToInt32(aRpc, 0);
            // The procedure name or ID and the option flags are skipped unread, so every RPC runs
            // as sp_executesql, unlike SQL Server, which calls the procedure the request names.
            iPos += 2 + 2 + 2;
            List<KeyValuePair<string, string>> lValores = new List<KeyValuePair<string, string>>();
            while (iPos < aRpc.Length)
            {
                int iNombre = aRpc[iPos++];
                string sNombre = Encoding.Unicode.GetString(aRpc, iPos, iNombre * 2);
                iPos += iNombre * 2 + 1;
                // Any parameter type other than NVARCHAR is rejected with error 50000, unlike SQL
                // Server, which accepts every TDS type.
                if (aRpc[iPos] != 0xE7)
                {
                    return mFallo(50000, "Tipo de parámetro no soportado: 0x" + aRpc[iPos].ToString("X2"));
                }
                int iMaximo = BitConverter.ToUInt16(aRpc, iPos + 1);
                iPos += 1 + 2 + 5;
                string sValor = null;
                if (iMaximo == 0xFFFF)
                {
                    ulong iTotal = BitConverter.ToUInt64(aRpc, iPos);
                    iPos += 8;
                    if (iTotal != ulong.MaxValue)
                    {
                        MemoryStream oValor = new MemoryStream();
                        int iTrozo;
                        while ((iTrozo = BitConverter.ToInt32(aRpc, iPos)) != 0)
                        {
                            oValor.Write(aRpc, iPos + 4, iTrozo);
                            iPos += 4 + iTrozo;
                        }
                        sValor = Encoding.Unicode.GetString(oValor.ToArray());
                    }
                    iPos += 4;
                }
                else
                {
                    int iLargo = BitConverter.ToUInt16(aRpc, iPos);
                    iPos += 2;
                    if (iLargo != 0xFFFF)
                    {
                        sValor = Encoding.Unicode.GetString(aRpc, iPos, iLargo);
                        iPos += iLargo;
                    }
                }
                lValores.Add(new KeyValuePair<string, string>(sNombre, sValor));
            }
            // No RETURNSTATUS or output parameter values are sent back after the RPC, as SQL
            // Server would send them.
            return mEjecutar(lValores[0].Value, lValores.GetRange(2, lValores.Count - 2));
        }

        // Las formas T-SQL que usa el servicio, escritas para MariaDB (sql_mode=MSSQL)
        private static string mTraducir(string sSQL)
        {
            sSQL = sSQL.Trim();
            Match oTop = Regex.Match(sSQL, @"^SELECT\s+TOP\s*\(\s*(\d+)\s*\)", RegexOptions.IgnoreCase);
            if (oTop.Success)
            {
                sSQL = "SELECT" + sSQL.Substring(oTop.Length) + " LIMIT " + oTop.Groups[1].Value;
            }
            sSQL = Regex.Replace(sSQL, @"^EXEC\s+(\S+)\s*(.*)$", "CALL $1($2)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            sSQL = Regex.Replace(sSQL, @"('%'|@p\d+)\s*\+\s*(?='%'|@p\d+)", "$1 || ");
            sSQL = Regex.Replace(sSQL, @"CONVERT\(\s*(n?char\(\d+\))\s*,\s*([^,()]+?)\s*,\s*\d+\s*\)", "CONVERT($2, $1)", RegexOptions.IgnoreCase);
            sSQL = Regex.Replace(sSQL, @"\.\[?dbo\]?\.", ".", RegexOptions.IgnoreCase);
            sSQL = Regex.Replace(sSQL, @"=\s*'(TRUE|FALSE)'", "=$1", RegexOptions.IgnoreCase);
            return sSQL;
        }

        private byte[] mEjecutar(string sSQL, List<KeyValuePair<string, string>> lParametros)
        {
            MemoryStream oRespuesta = new MemoryStream();
            BinaryWriter w = new BinaryWriter(oRespuesta);
            List<Resultado> lResultados = new List<Resultado>();
            int iAfectadas = 0;
            try
            {
                MySqlCommand oComando = new MySqlCommand(mTraducir(sSQL), oConexion);
                foreach (KeyValuePair<string, string> oPar in lParametros)
                {
                    oComando.Parameters.AddWithValue(oPar.Key, oPar.Value);
                }
                using (MySqlDataReader oLector = oComando.ExecuteReader())
                {
                    do
                    {
                        if (oLector.FieldCount > 0)
                        {
                            Resultado oResultado = new Resultado();
                            for (int i = 0; i < oLector.FieldCount; i++)
                            {
                                oResultado.lColumnas.Add(oLector.GetName(i));
                            }
                            while (oLector.Read())
                            {
                                string[] aFila = new string[oLector.FieldCount];
                                for (int i = 0; i < aFila.Length; i++)
                                {
                                    aFila[i] = mTexto(oLector.GetValue(i));
                                }
                                oResultado.lFilas.Add(aFila);
                            }
                            lResultados.Add(oResultado);
                        }
                    }
                    while (oLector.NextResult());
                    iAfectadas = Math.Max(oLector.RecordsAffected, 0);
                }
            }
            catch (MySqlException err)
            {
                // The number is MariaDB's own error code, not SQL Server's, so code that checks
                // SqlException.Number against SQL Server numbers sees different values.
                return mFallo(err.Number, err.Message);
            }
            for (int r = 0; r < lResultados.Count; r++)
            {
                mEscribirResultado(w, lResultados[r]);
                mDone(w, r < lResultados.Count - 1 ? 0x11 : 0x10, 0xC1, lResultados[r].lFilas.Count);
            }
            if (lResultados.Count == 0)
            {
                mDone(w, 0x10, 0, iAfectadas);
            }
            return oRespuesta.ToArray();
        }

        private static string mTexto(object oValor)
        {
            if (oValor is DBNull)
            {
                return null;
            }
            if (oValor is DateTime)
            {
                return ((DateTime)oValor).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            }
            if (oValor is byte[])
            {
                return Encoding.UTF8.GetString((byte[])oValor);
            }
            return Convert.ToString(oValor, CultureInfo.InvariantCulture);
        }

        // COLMETADATA y ROW: NVARCHAR(4000), o NVARCHAR(MAX) si algún valor de la columna es más largo
        private static void mEscribirResultado(BinaryWriter w, Resultado oResultado)
        {
            int iColumnas = oResultado.lColumnas.Count;
            bool[] aMax = new bool[iColumnas];
            foreach (string[] aFila in oResultado.lFilas)
            {
                for (int i = 0; i < iColumnas; i++)
                {
                    aMax[i] |= aFila[i] != null && aFila[i].Length > 4000;
                }
            }
            w.Write((byte)0x81);
            w.Write((ushort)iColumnas);
            for (int i = 0; i < iColumnas; i++)
            {
                w.Write(0u);
                w.Write((ushort)0x0001);
                w.Write((byte)0xE7);
                w.Write((ushort)(aMax[i] ? 0xFFFF : 8000));
                w.Write(aColacion);
                byte[] aNombre = Encoding.Unicode.GetBytes(oResultado.lColumnas[i]);
                w.Write((byte)(aNombre.Length / 2));
                w.Write(aNombre);
            }
            foreach (string[] aFila in oResultado.lFilas)
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < iColumnas; i++)
                {
                    byte[] aValor = aFila[i] == null ? null : Encoding.Unicode.GetBytes(aFila[i]);
                    if (aMax[i] && aValor == null)
                    {
                        w.Write(ulong.MaxValue);
                    }
                    else if (aMax[i])
                    {
                        w.Write((ulong)aValor.Length);
                        if (aValor.Length > 0)
                        {
                            w.Write(aValor.Length);
                            w.Write(aValor);
                        }
                        w.Write(0);
                    }
                    else if (aValor == null)
                    {
                        w.Write((ushort)0xFFFF);
                    }
                    else
                    {
                        w.Write((ushort)aValor.Length);
                        w.Write(aValor);
                    }
                }
            }
        }

        // Un fallo: ERROR con el mensaje del motor y DONE con el bit de error
        private static byte[] mFallo(int iNumero, string sMensaje)
        {
            MemoryStream oRespuesta = new MemoryStream();
            BinaryWriter w = new BinaryWriter(oRespuesta);
            byte[] aMensaje = Encoding.Unicode.GetBytes(sMensaje);
            byte[] aServidor = Encoding.Unicode.GetBytes("MariaDB");
            w.Write((byte)0xAA);
            w.Write((ushort)(4 + 1 + 1 + 2 + aMensaje.Length + 1 + aServidor.Length + 1 + 4));
            w.Write(iNumero);
            w.Write((byte)1);
            // Severity is fixed at 16, and state and line at 1, for every error, while SQL Server
            // reports each error's own values.
            w.Write((byte)16);
            w.Write((ushort)(aMensaje.Length / 2));
            w.Write(aMensaje);
            w.Write((byte)(aServidor.Length / 2));
            w.Write(aServidor);
            w.Write((byte)0);
            w.Write(1);
            mDone(w, 0x02, 0, 0);
            return oRespuesta.ToArray();
        }

        private static void mDone(BinaryWriter w, int iEstado, int iComando, long iFilas)
        {
            w.Write((byte)0xFD);
            w.Write((ushort)iEstado);
            w.Write((ushort)iComando);
            w.Write(iFilas);
        }
    }
}
