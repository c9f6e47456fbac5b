/*
 * Console sample that points a KNmDrasavan client at the host and port given as the first two
 * arguments and logs in with the optional third argument as user name. Only when login returns 0
 * does it store two rows under the Empleados provider, read them back, ask for the server date and
 * run one SQL statement, printing each result.
 */
using System;
using KNmDrasavanBD;

namespace KNmDrasavanEjemplo
{
    public class Program
    {
        public static void Main(string[] args)
        {
            KNmDrasavan kn = new KNmDrasavan();
            kn.Set_Appserver(args[0], args[1]);

            object datos;
            string error;
            // A missing third argument sends an empty user name, which the tests expect to return
            // 1 and so skip the block below.
            int resultado = kn.ProgramLogin(new object[] { args.Length > 2 ? args[2] : "" }, out datos, out error);
            Console.WriteLine("ProgramLogin: " + resultado + " " + error);
            if (resultado == 0)
            {
                int errores;
                int registros;
                object owner = null;
                object parametros = DBNull.Value;
                kn.AS_ApplyUpdates("Empleados", new object[] { "Fila 1", "Fila 2" }, -1, out errores, ref owner);
                Console.WriteLine("AS_ApplyUpdates: errores " + errores);
                Console.WriteLine("AS_GetProviderNames: " + kn.AS_GetProviderNames());
                object filas = kn.AS_GetRecords("Empleados", -1, out registros, 0, null, ref parametros, ref owner);
                Console.WriteLine("AS_GetRecords: " + registros + " filas: " + string.Join(", ", (object[])filas));
                Console.WriteLine("BuscarFechaServidor: " + kn.BuscarFechaServidor());
                resultado = kn.EjecutarSQL(new object[] { "SELECT * FROM EMPLEADOS" }, out datos, out error);
                Console.WriteLine("EjecutarSQL: " + resultado + " " + string.Join(", ", (object[])datos) + error);
            }
            kn.Dispose();
        }
    }
}
