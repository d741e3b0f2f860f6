/*
 * Calls the running service's simplest SOAP methods through Soap.mTexto with name-value pairs. It
 * compares each answer exactly, or by pattern for the greeting that carries the current date and
 * time.
 */
using static WebService1.Tests.Soap;

namespace WebService1.Tests
{
    public class ConexionTests
    {
        [Fact]
        public async Task PruebasDeConexion()
        {
            Assert.Equal("Hello World", await mTexto("HelloWorld"));
            Assert.Equal("conectados como ana", await mTexto("mprueba", "nombre", "ana"));
            Assert.Matches(@"^HOLA Fecha: \d{4}/\d\d/\d\d \d\d:\d\d:\d\d, Imei: 35123$", await mTexto("mProbarConexcionWS", "sIMEI", "35123"));
            Assert.Equal("5", await mTexto("mSuma", "a", "2", "b", "3"));
        }
    }
}
