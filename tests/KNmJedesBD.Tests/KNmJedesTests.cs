/*
 * xUnit tests that call KNmJedes the way a COM client would, against a Servidor host running in
 * the same process. The constructor finds a free loopback port, starts the host there with the
 * single user ana:secreto, points KNmJedes at it and logs in, so every test starts with a live
 * session. Dispose closes KNmJedes before the host. Servidor keeps its database static, so tables
 * and rows survive across tests in one process, which is why each test creates tables under its
 * own names.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServer;
using KNmJedesBD;
using Xunit;

namespace KNmJedesBD.Tests
{
    /* Cada prueba llama a KNmJedes como un cliente COM, contra el servidor sustituto en un puerto local. */
    public class KNmJedesTests : IDisposable {

        private readonly string puerto;
        private ServiceHost host;
        private readonly KNmJedes jedes = new KNmJedes();
        private object datos;
        private string error;

        public KNmJedesTests() {
            // Binding to port 0 lets the system choose a free port. The listener is stopped right
            // away so the host can take that port.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            puerto = ((IPEndPoint) libre.LocalEndpoint).Port.ToString();
            libre.Stop();
            host = Servidor.Iniciar(puerto, new[] {"ana:secreto"});
            jedes.Set_Appserver("127.0.0.1", puerto);
            // The login's output stays in datos, and the first test checks it.
            Assert.Equal(0, jedes.ProgramLogin(new object[] {"ana", "secreto"}, out datos, out error));
        }

        public void Dispose() {
            jedes.Dispose();
            host.Close();
        }

        /// <summary>
        /// Runs the SQL through EjecutarSQL, requires result 0, and returns the rows as an object[]
        /// of object[].
        /// </summary>
        private object[] Filas(string sql) {
            Assert.Equal(0, jedes.EjecutarSQL(new object[] {sql}, out datos, out error));
            return (object[]) datos;
        }

        [Fact]
        public void ProgramLogin_DevuelveElUsuario_YUnaClaveErradaOSinConexionDa1ConElTexto() {
            // datos still holds the constructor's login output.
            Assert.Equal(new object[] {"ana"}, datos);
            KNmJedes otro = new KNmJedes();
            otro.Set_Appserver("127.0.0.1", puerto);
            Assert.Equal(1, otro.ProgramLogin(new object[] {"ana", "errada"}, out datos, out error));
            Assert.Contains("no valido", error);
            otro.Dispose();
            // This listener accepts the connection and closes the socket at once, so the login has
            // to report the broken connection as 1 instead of throwing.
            TcpListener cortada = new TcpListener(IPAddress.Loopback, 0);
            cortada.Start();
            otro.Set_Appserver("127.0.0.1", ((IPEndPoint) cortada.LocalEndpoint).Port.ToString());
            cortada.AcceptSocket().Close();
            cortada.Stop();
            Assert.Equal(1, otro.ProgramLogin(new object[] {"ana", "secreto"}, out datos, out error));
        }

        [Fact]
        public void AsignaEmpresa_LaDevuelveGeneric() {
            jedes.AsignaEmpresa(new object[] {"EMP01"});
            // Generic returns the session's user and company first, then the data passed in.
            Assert.Equal(0, jedes.Generic(new object[] {"x", 7}, out datos));
            Assert.Equal(new object[] {"ana", "EMP01", "x", 7}, datos);
            // With DBNull in place of an array, only the user and company come back.
            jedes.Generic(DBNull.Value, out datos);
            Assert.Equal(new object[] {"ana", "EMP01"}, datos);
        }

        [Fact]
        public void BuscarFechaServidor_DaLaHoraDelServidor() {
            Assert.InRange(jedes.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void EjecutarSQL_CreaInsertaConParametrosYConsulta_YUnErrorDa1ConElMensaje() {
            Filas("create table SQL1 (A integer, B text)");
            Assert.Equal(0, jedes.EjecutarSQL(new object[] {"insert into SQL1 values (?, ?)", 5, "cinco"}, out datos, out error));
            // SQLite returns integers as 64-bit values, so the 5 comes back as 5L.
            Assert.Equal(new object[] {new object[] {5L, "cinco"}}, Filas("select * from SQL1"));
            // "selec" is a deliberate syntax error. The call must give 1, the SQLite message and
            // an empty datos.
            Assert.Equal(1, jedes.EjecutarSQL(new object[] {"selec 1"}, out datos, out error));
            Assert.Contains("syntax error", error);
            Assert.Empty((object[]) datos);
        }

        [Fact]
        public void ActualizarSalidas_QuedaEnSALIDAS() {
            jedes.ActualizarSalidas("PRG_SALE");
            // The row records the logged-in user, ana, as the one leaving the program.
            object[] filas = Filas("select USUARIO from SALIDAS where PROGRAMA = 'PRG_SALE'");
            Assert.Equal(new object[] {new object[] {"ana"}}, filas);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DaLaRutaDeCadaPrograma() {
            Filas("insert into PROGRAMAS values ('NM01', '/kactus/nm01')");
            // A code with no row in PROGRAMAS yields "" in its place, and the order of the input
            // is kept.
            jedes.BuscarPathProgramaArreglo(new object[] {"NM01", "NO_HAY"}, "", "A", "ana", out datos);
            Assert.Equal(new object[] {"/kactus/nm01", ""}, datos);
        }

        [Fact]
        public void GenerarRMT_CuentaLosDatos() {
            Assert.Equal(3, jedes.GenerarRMT(new object[] {"a", "b", "c"}));
        }

        [Fact]
        public void DataSnap_ActualizaYLeeLosProveedores() {
            object propietario = null;
            int errores;
            Filas("create table DS1 (ID integer, NOMBRE text)");
            object delta = new object[] {new object[] {1, "uno"}, new object[] {2, null}, new object[] {3, "tres"}};
            // When no insert fails the server returns null, which reaches the caller as
            // DBNull.Value.
            Assert.Equal(DBNull.Value, jedes.AS_ApplyUpdates("DS1", delta, 0, out errores, ref propietario));
            Assert.Equal(0, errores);
            // A one-value row does not fit the two columns of DS1, so one error comes back with
            // SQLite's message.
            object[] fallas = (object[]) jedes.AS_ApplyUpdates("DS1", new object[] {new object[] {4}}, 0, out errores, ref propietario);
            Assert.Equal(1, errores);
            Assert.Contains("2 columns", (string) fallas[0]);

            Assert.Contains("DS1", (object[]) jedes.AS_GetProviderNames());
            Assert.Equal(new object[] {"ID", "NOMBRE"}, jedes.AS_GetParams("DS1", ref propietario));
            // The match uses the first column, ID, so 2 finds the row that was inserted with a
            // null NOMBRE.
            Assert.Equal(new object[] {2L, null}, jedes.AS_RowRequest("DS1", 2, 0, ref propietario));
            Assert.Null(jedes.AS_RowRequest("DS1", 9, 0, ref propietario));
            // Three rows, with IDs 1, 2 and 3, were stored; the row with ID 4 failed.
            Assert.Equal(3L, jedes.AS_DataRequest("DS1", DBNull.Value));

            int recibidos;
            object parametros = DBNull.Value;
            Assert.Equal(3, ((object[]) jedes.AS_GetRecords("DS1", -1, out recibidos, 0, null, ref parametros, ref propietario)).Length);
            Assert.Equal(3, recibidos);
            parametros = new object[] {1};
            // ID > 1 in order gives rows 2 and 3, and Count 1 stops after row 2, whose NOMBRE is
            // null.
            object filas = jedes.AS_GetRecords("DS1", 1, out recibidos, 0, "select NOMBRE from DS1 where ID > ? order by ID", ref parametros, ref propietario);
            Assert.Equal(new object[] {new object[] {null}}, filas);
            Assert.Equal(1, recibidos);

            object cambiados = null;
            // IDs 1 and 2 satisfy ID < 3, so the changed-row count returned in Params is 2.
            jedes.AS_Execute("DS1", "update DS1 set NOMBRE = 'x' where ID < 3", ref cambiados, ref propietario);
            Assert.Equal(2, cambiados);
        }

        [Fact]
        public void ServidorReiniciado_ReconectaYEntraDeNuevo_OLanzaElErrorDelLogin() {
            // After a restart the old session is gone. The next call still has to succeed, so
            // KNmJedes must reconnect and repeat the login by itself.
            host.Close();
            host = Servidor.Iniciar(puerto, new[] {"ana:secreto"});
            Assert.Equal(new object[] {new object[] {1L}}, Filas("select 1"));
            host.Close();
            host = Servidor.Iniciar(puerto, new[] {"ana:secreto"});
            int recibidos;
            object parametros = DBNull.Value, propietario = null;
            Assert.NotNull(jedes.AS_GetRecords("SALIDAS", -1, out recibidos, 0, "", ref parametros, ref propietario));
            host.Close();
            // The new host no longer knows ana, so the automatic login fails and its text arrives
            // inside a COMException.
            host = Servidor.Iniciar(puerto, new[] {"otro:clave"});
            COMException rechazo = Assert.Throws<COMException>(() => jedes.EjecutarSQL(new object[] {"select 1"}, out datos, out error));
            Assert.Contains("no valido", rechazo.Message);
        }

        [Fact]
        public void UnaFallaDelServidor_LlegaComoCOMException() {
            int recibidos;
            object parametros = DBNull.Value, propietario = null;
            // The missing table makes the SQLite read fail on the server, and that failure must
            // reach the caller as a COMException.
            Assert.Throws<COMException>(() => jedes.AS_GetRecords("NO_EXISTE", -1, out recibidos, 0, "", ref parametros, ref propietario));
        }

        [Fact]
        public void Dispose_CierraElCanal() {
            jedes.Dispose();
            // After Dispose, calls fail with a COMException whose message names
            // ObjectDisposedException.
            COMException cerrado = Assert.Throws<COMException>(() => jedes.BuscarFechaServidor());
            Assert.Contains("ObjectDisposedException", cerrado.Message);
        }
    }
}
