/*
 * Command-line client for the application server. It points a KNmJedes at the host and port in the
 * first two arguments and logs in with the next two. It runs the fifth argument as SQL through
 * EjecutarSQL and prints each row joined by " | ". It then fetches the same SQL again through
 * AS_GetRecords to print the row count, prints the server's date, and disposes the object.
 */
using System;
using KNmJedesBD;

namespace Cliente
{
    /* Lo que hace un cliente Delphi por COM: Cliente.exe <host> <puerto> <usuario> <clave> <sql> */
    class Cliente {
        static int Main(string[] args) {
            KNmJedes jedes = new KNmJedes();
            jedes.Set_Appserver(args[0], args[1]);
            object datos;
            string error;
            // A result of 1 means the login was refused or failed, and the reason is in error; the
            // process then exits with 1.
            if (jedes.ProgramLogin(new object[] {args[2], args[3]}, out datos, out error) == 1) {
                Console.WriteLine(error);
                return 1;
            }
            jedes.EjecutarSQL(new object[] {args[4]}, out datos, out error);
            foreach (object[] fila in (object[]) datos) {
                Console.WriteLine(string.Join(" | ", fila));
            }
            int registros;
            object parametros = DBNull.Value, propietario = null;
            // The provider name is empty because the SQL goes in CommandText, and Count -1 asks
            // for every row.
            jedes.AS_GetRecords("", -1, out registros, 0, args[4], ref parametros, ref propietario);
            Console.WriteLine("AS_GetRecords: " + registros + " registros");
            Console.WriteLine("Fecha del servidor: " + jedes.BuscarFechaServidor());
            jedes.Dispose();
            return 0;
        }
    }
}
