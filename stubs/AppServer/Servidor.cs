// Stand-in for the Kactus application server, which can't be had here: a plain WCF service of
// IAppServerService over net.tcp that hands the database work to one in-memory SQLite database.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Mono.Data.Sqlite;
using KactusDiscovery;
using KNmJedesBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode=InstanceContextMode.PerSession)]
    public class Servidor : IAppServerService {

        private static SqliteConnection db;
        private static Dictionary<string, string> usuarios;
        private string usuario = "";
        private string empresa = "";

        static void Main(string[] args) {
            Iniciar(args[0], args.Skip(1));
            Console.WriteLine("AppServer escuchando en net.tcp://localhost:" + args[0] + "/KNmJedesWCF");
            Thread.Sleep(Timeout.Infinite);
        }

        /* Abre el host en el puerto con los pares usuario:clave; la base de datos es una sola para todo el proceso. */
        public static ServiceHost Iniciar(string puerto, IEnumerable<string> pares) {
            usuarios = pares.Select(p => p.Split(new[] {':'}, 2)).ToDictionary(p => p[0], p => p[1]);
            if (db == null) {
                db = new SqliteConnection("Data Source=:memory:");
                db.Open();
                Ejecutar("create table SALIDAS (USUARIO text, PROGRAMA text, FECHA datetime)", null);
                Ejecutar("create table PROGRAMAS (CODIGO text, RUTA text)", null);
            }
            ServiceHost host = new ServiceHost(typeof(Servidor));
            TiposConocidos.Aplicar(host.AddServiceEndpoint(typeof(IAppServerService), new NetTcpBinding(SecurityMode.None),
                                                           "net.tcp://localhost:" + puerto + "/KNmJedesWCF"));
            host.Open();
            return host;
        }

        /* Un arreglo que solo tiene "" es lo que KNmJedes envia cuando no hay parametros. */
        private static object[] Lista(object[] datos) {
            if (datos == null || (datos.Length == 1 && "".Equals(datos[0]))) {
                return new object[0];
            }
            return datos;
        }

        private static SqliteCommand Comando(string sql, object[] parametros) {
            SqliteCommand cmd = new SqliteCommand(sql, db);
            foreach (object p in Lista(parametros)) {
                cmd.Parameters.Add(new SqliteParameter { Value = p ?? DBNull.Value });
            }
            return cmd;
        }

        /* Filas (un object[] cada una) del SQL, a lo sumo max (todas cuando max es -1). */
        private static object[] Leer(string sql, object[] parametros, int max) {
            lock (typeof(Servidor)) {
                using (SqliteCommand cmd = Comando(sql, parametros))
                using (SqliteDataReader lector = cmd.ExecuteReader()) {
                    List<object> filas = new List<object>();
                    while (filas.Count != max && lector.Read()) {
                        object[] fila = new object[lector.FieldCount];
                        lector.GetValues(fila);
                        filas.Add(fila.Select(v => v is DBNull ? null : v).ToArray());
                    }
                    return filas.ToArray();
                }
            }
        }

        private static int Ejecutar(string sql, object[] parametros) {
            lock (typeof(Servidor)) {
                using (SqliteCommand cmd = Comando(sql, parametros)) {
                    return cmd.ExecuteNonQuery();
                }
            }
        }

        private static object[] Columna(object[] filas, int i) {
            return filas.Select(f => ((object[]) f)[i]).ToArray();
        }

        /// <summary>
        /// A DataSnap server's AS_ApplyUpdates takes a delta packet of inserts, changes and
        /// deletions and stops after MaxErrors errors. This stub takes plain rows, only inserts
        /// them into the table named by ProviderName, ignores MaxErrors and tries every row.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData) {
            List<object> errores = new List<object>();
            foreach (object[] fila in (object[]) Delta) {
                try {
                    string marcas = string.Join(",", fila.Select(v => "?"));
                    Ejecutar("insert into " + ProviderName + " values (" + marcas + ")", fila);
                }
                catch (SqliteException exception) {
                    errores.Add(exception.Message);
                }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : errores.ToArray();
        }

        /// <summary>
        /// A DataSnap server resolves ProviderName to one of its provider components and returns a
        /// data packet. This stub uses ProviderName as a SQLite table name, returns an array of
        /// rows and ignores Options.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData) {
            string sql = CommandText == "" ? "select * from " + ProviderName : CommandText;
            object[] filas = Leer(sql, Params, Count);
            RecsOut = filas.Length;
            return filas;
        }

        /// <summary>
        /// DataSnap hands Data to the provider's custom data-request handler. This stub ignores
        /// Data and returns the table's row count.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object[] Data) {
            return ((object[]) Leer("select count(*) from " + ProviderName, null, 1)[0])[0];
        }

        public object AS_GetProviderNames() {
            return Columna(Leer("select name from sqlite_master where type = 'table'", null, -1), 0);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData) {
            return Columna(Leer("pragma table_info(" + ProviderName + ")", null, -1), 1);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData) {
            object primera = ((object[]) AS_GetParams(ProviderName, ref OwnerData))[0];
            return Leer("select * from " + ProviderName + " where " + primera + " = ?", new[] {Row}, 1).FirstOrDefault();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData) {
            Params = Ejecutar(CommandText, null);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError) {
            string clave;
            if (usuarios.TryGetValue((string) pDataIN[0], out clave) && clave == (string) pDataIN[1]) {
                usuario = (string) pDataIN[0];
                pDataOUT = new object[] {usuario};
                pStError = "";
                return 0;
            }
            pDataOUT = new object[0];
            pStError = "Usuario o clave no valido";
            return 1;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT) {
            pDataOUT = new object[] {usuario, empresa}.Concat(Lista(pDataIN)).ToArray();
            return 0;
        }

        public DateTime BuscarFechaServidor() {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg) {
            Ejecutar("insert into SALIDAS values (?, ?, ?)", new object[] {usuario, pStCodProg, DateTime.Now});
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT) {
            pDataOUT = pArrPrograma.Select(codigo => Columna(Leer("select RUTA from PROGRAMAS where CODIGO = ?", new[] {codigo}, 1), 0)
                                                     .DefaultIfEmpty("").First()).ToArray();
        }

        public int GenerarRMT(object[] pDataIN) {
            return Lista(pDataIN).Length;
        }

        public void AsignaEmpresa(object[] pDataIN) {
            empresa = (string) pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError) {
            try {
                pDataOUT = Leer((string) pDataIN[0], pDataIN.Skip(1).ToArray(), -1);
                pStError = "";
                return 0;
            }
            catch (SqliteException exception) {
                pDataOUT = new object[0];
                pStError = exception.Message;
                return 1;
            }
        }
    }
}
