/*
 * xUnit tests that run a KNmDrasavan client against an in-process Servidor and check login,
 * provider reads and writes, direct calls, reconnection and how errors surface. xUnit makes a new
 * instance for each test, so each test gets its own server on a free port and its own client.
 * Servicio keeps rows and parameters in static dictionaries shared by every server in the process,
 * so each test writes under its own provider name.
 */
using System;
using System.Runtime.InteropServices;
using KNmDrasavanBD;
using KNmDrasavanWCF;
using Xunit;

namespace KNmDrasavanBD.Tests
{
    public class KNmDrasavanTests : IDisposable
    {
        /// <summary>
        /// Port 0 takes any free port, which is read back through Servidor.Port; the field is not
        /// readonly because the reconnection test replaces the server on the same port.
        /// </summary>
        private Servidor servidor = new Servidor(0);
        private readonly KNmDrasavan kn = new KNmDrasavan();
        private object owner = null;

        public KNmDrasavanTests()
        {
            kn.Set_Appserver("localhost", servidor.Port.ToString());
        }

        public void Dispose()
        {
            kn.Dispose();
            servidor.Stop();
        }

        private int Login(string usuario, out object datos, out string error)
        {
            return kn.ProgramLogin(new object[] { usuario }, out datos, out error);
        }

        private void Login()
        {
            Assert.Equal(0, Login("ana", out _, out _));
        }

        /// <summary>
        /// Servicio appends each row to the provider's list, creating the list on first use; the
        /// test expects DBNull.Value back although Servicio returns null.
        /// </summary>
        private void Insertar(string proveedor, params object[] filas)
        {
            int errores;
            Assert.Equal(DBNull.Value, kn.AS_ApplyUpdates(proveedor, filas, -1, out errores, ref owner));
            Assert.Equal(0, errores);
        }

        [Fact]
        public void ConectaEIniciaSesion()
        {
            object datos;
            string error;
            Assert.Equal(0, Login("ana", out datos, out error));
            Assert.Equal(new object[] { "ana" }, datos);
            Assert.Equal("", error);
        }

        [Fact]
        public void LeeAtravesDelProveedor()
        {
            Login();
            Insertar("Leer", "Fila 1", "Fila 2");
            int registros;
            object parametros = DBNull.Value;
            // Count -1 makes Servicio return every stored row.
            Assert.Equal(new object[] { "Fila 1", "Fila 2" }, kn.AS_GetRecords("Leer", -1, out registros, 0, "", ref parametros, ref owner));
            Assert.Equal(2, registros);
            Assert.Contains("Leer", ((string)kn.AS_GetProviderNames()).Split(','));
            Assert.Equal("Fila", kn.AS_RowRequest("Leer", "Fila", 1, ref owner));
            // Expected back as a one-element array holding an empty string, though Servicio
            // returns its Data argument as it is.
            Assert.Equal(new object[] { "" }, kn.AS_DataRequest("Leer", DBNull.Value));
        }

        [Fact]
        public void EscribeAtravesDelProveedor()
        {
            Login();
            Insertar("Escribir", "Fila 1");
            object parametros = new object[] { "P1", 7 };
            owner = "dueno";
            // Servicio keeps Params per provider name, overwriting any older value, and
            // AS_GetParams returns it; both by-ref arguments are expected to come back unchanged.
            kn.AS_Execute("Escribir", "UPDATE", ref parametros, ref owner);
            Assert.Equal(new object[] { "P1", 7 }, parametros);
            Assert.Equal("dueno", owner);
            Assert.Equal(new object[] { "P1", 7 }, kn.AS_GetParams("Escribir", ref owner));
        }

        [Fact]
        public void EjecutaLlamadasNativas()
        {
            Login();
            object datos;
            string error;
            // Expected to count as one element and come back as { "" }, since Servicio.Generic
            // echoes its input and returns its length.
            Assert.Equal(1, kn.Generic(DBNull.Value, out datos));
            Assert.Equal(new object[] { "" }, datos);
            Assert.True(Math.Abs((kn.BuscarFechaServidor() - DateTime.Now).TotalMinutes) < 1);
            kn.ActualizarSalidas("NM001");
            kn.BuscarPathProgramaArreglo(new object[] { "NM001" }, "", "U", "ana", out datos);
            Assert.Equal(new object[] { "NM001" }, datos);
            Assert.Equal(2, kn.GenerarRMT(new object[] { "A", "B" }));
            kn.AsignaEmpresa(new object[] { "EMP" });
            Assert.Equal(0, kn.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
            Assert.Equal(new object[] { "SELECT 1" }, datos);
        }

        [Fact]
        public void ReconectaEIniciaSesionDeNuevo()
        {
            Login();
            Insertar("Reconectar", "Fila 1");
            servidor.Stop();
            // Rows survive the restart because Servicio's dictionary is static; each connection
            // gets a new Servicio, so the read succeeds only if the client reconnects and logs in
            // again.
            servidor = new Servidor(servidor.Port);
            int registros;
            object parametros = DBNull.Value;
            Assert.Equal(new object[] { "Fila 1" }, kn.AS_GetRecords("Reconectar", -1, out registros, 0, "", ref parametros, ref owner));
            servidor.Stop();
            // With nothing listening, a COMException naming host and port is expected.
            Assert.Contains("localhost:" + servidor.Port, Assert.Throws<COMException>(() => kn.AS_GetRecords("Reconectar", -1, out registros, 0, "", ref parametros, ref owner)).Message);
        }

        [Fact]
        public void ErroresLleganComoCOMException()
        {
            // Before login the server faults every operation except ProgramLogin, and the fault
            // text is expected as the COMException message.
            Assert.Equal("Sesion no iniciada", Assert.Throws<COMException>(() => kn.AS_GetProviderNames()).Message);
            Login();
            Assert.StartsWith("System.InvalidCastException", Assert.Throws<COMException>(() => kn.GenerarRMT("no es arreglo")).Message);
        }

        [Fact]
        public void LiberaElCanal()
        {
            Login();
            kn.Dispose();
            Assert.Throws<COMException>(() => kn.BuscarFechaServidor());
        }

        [Fact]
        public void RechazaUsuarioVacioYServidorInalcanzable()
        {
            object datos;
            string error;
            Assert.Equal(1, Login("", out datos, out error));
            Assert.Equal("El usuario no es valido", error);
            servidor.Stop();
            // An unreachable server is expected to show in Login's return code and error text, not
            // as an exception.
            kn.Set_Appserver("localhost", servidor.Port.ToString());
            Assert.Equal(1, Login("ana", out datos, out error));
            Assert.Contains("localhost:" + servidor.Port, error);
        }

        [Fact]
        public void GetRecordsAjustaCommandTextYParams()
        {
            Login();
            Insertar("Params", "Fila 1", "Fila 2");
            int registros;
            object parametros = 5;
            // Count 1 keeps only the first row; a Params of 5 with a null CommandText is expected
            // to come back as an empty string.
            Assert.Equal(new object[] { "Fila 1" }, kn.AS_GetRecords("Params", 1, out registros, 0, null, ref parametros, ref owner));
            Assert.Equal("", parametros);
        }
    }
}
