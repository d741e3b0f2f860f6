/*
 * Sends SOAP 1.1 requests to the service on the local port and unwraps the method's Result
 * element. mTexto, mLista and mTabla read that element as text, as a list or as rows, while mSql
 * and mUnico support test data.
 */
using System.Net.Http;
using System.Security;
using System.Text;
using System.Xml.Linq;

namespace WebService1.Tests
{
    // Llama al servicio en marcha por SOAP 1.1, como lo hacen sus clientes
    public static class Soap
    {
        /// <summary>
        /// One HttpClient is shared by all calls.
        /// </summary>
        private static readonly HttpClient oHttp = new HttpClient();
        private static readonly XNamespace ns = "http://tempuri.org/";

        public static async Task<XElement> mLlamar(string sMetodo, params string[] aParametros)
        {
            StringBuilder sCuerpo = new StringBuilder();
            // Parameters come in name, value order; an odd count makes aParametros[i + 1] throw.
            // Values are XML-escaped, names are written as given.
            for (int i = 0; i < aParametros.Length; i += 2)
            {
                sCuerpo.Append("<" + aParametros[i] + ">" + SecurityElement.Escape(aParametros[i + 1]) + "</" + aParametros[i] + ">");
            }
            string sSobre = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
                + "<" + sMetodo + " xmlns=\"http://tempuri.org/\">" + sCuerpo + "</" + sMetodo + "></soap:Body></soap:Envelope>";
            HttpRequestMessage oPedido = new HttpRequestMessage(HttpMethod.Post, "http://127.0.0.1:8080/Service1.asmx");
            oPedido.Content = new StringContent(sSobre, Encoding.UTF8, "text/xml");
            // SOAPAction is the namespace followed by the method name, in quotes.
            oPedido.Headers.Add("SOAPAction", "\"http://tempuri.org/" + sMetodo + "\"");
            HttpResponseMessage oRespuesta = await oHttp.SendAsync(oPedido);
            string sTexto = await oRespuesta.Content.ReadAsStringAsync();
            // A non-success status fails the test and shows the response body, such as a SOAP
            // fault's text.
            Assert.True(oRespuesta.IsSuccessStatusCode, sTexto);
            // Exactly one element named after the method plus "Result", in the tempuri namespace,
            // must be present, or Single throws.
            return XDocument.Parse(sTexto).Descendants(ns + sMetodo + "Result").Single();
        }

        public static async Task<string> mTexto(string sMetodo, params string[] aParametros)
        {
            // Value joins all descendant text, so an empty result gives an empty string.
            return (await mLlamar(sMetodo, aParametros)).Value;
        }

        // ArrayList: un elemento por valor
        public static async Task<List<string>> mLista(string sMetodo, params string[] aParametros)
        {
            return (await mLlamar(sMetodo, aParametros)).Elements().Select(e => e.Value).ToList();
        }

        // List<List<string>>: una fila por ArrayOfString
        public static async Task<List<List<string>>> mTabla(string sMetodo, params string[] aParametros)
        {
            return (await mLlamar(sMetodo, aParametros)).Elements().Select(f => f.Elements().Select(e => e.Value).ToList()).ToList();
        }

        // Datos de prueba, por el mismo servicio (mInsertarBDinfo, con [BASE].[dbo].[TABLA] para las otras bases)
        public static async Task mSql(string sSQL)
        {
            // Data-changing statements answer "0", so any other answer, such as an error message,
            // fails the seeding step.
            Assert.Equal("0", await mTexto("mInsertarBDinfo", "SQuery", sSQL));
        }

        public static string mUnico(string sPrefijo)
        {
            // Appends the first eight hex digits of a new GUID to the prefix.
            return sPrefijo + Guid.NewGuid().ToString("N").Substring(0, 8);
        }
    }
}
