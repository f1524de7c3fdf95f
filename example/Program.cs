/*
 * Runs a console walk-through against a Kactus application server. It connects KGnAdest to the
 * address in the first argument (default localhost:8523) and logs in with the user and password
 * from the next two arguments. It then selects company "01" and prints the server date, the
 * provider names, and EMPLEADOS rows read two ways. It exits with 1 when login fails and 0
 * otherwise.
 */
namespace KGnAdestExample
{
    using System;
    using System.Data;
    using System.IO;
    using KGnAdestBD;

    /// <summary>
    /// Does the Delphi client's part: logs in, sets the company and reads through KGnAdest.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            KGnAdest adest = new KGnAdest();
            adest.Set_Appserver(args.Length > 0 ? args[0] : "localhost:8523", "KGnAdestWCF");
            object datos;
            string error;
            // A nonzero return means the login was refused, with the reason in error.
            if (adest.ProgramLogin(new object[] { args.Length > 1 ? args[1] : "ADMIN", args.Length > 2 ? args[2] : "kactus" }, out datos, out error) != 0)
            {
                Console.WriteLine(error);
                return 1;
            }
            adest.AsignaEmpresa(new object[] { "01" });
            Console.WriteLine("Fecha del servidor: " + adest.BuscarFechaServidor());
            Console.WriteLine("Proveedores: " + adest.AS_GetProviderNames());

            int registros;
            object parametros = DBNull.Value, propietario = null;
            Console.WriteLine("EMPLEADOS:");
            // Count -1 puts no limit on the rows, and both ref arguments may be rewritten by the
            // call.
            Imprimir(adest.AS_GetRecords("EMPLEADOS", -1, out registros, 0, "", ref parametros, ref propietario));

            object resultado;
            // The array holds the table, the filter, the column list, an empty element and the
            // sort column.
            adest.EjecutarSQL(new object[] { "EMPLEADOS", "CAR_EMPL <> ''", "COD_EMPL,NOM_EMPL", "", "NOM_EMPL" }, out resultado, out error);
            Console.WriteLine("EjecutarSQL:");
            // The result is an object array whose first element is the XML packet.
            Imprimir(((object[])resultado)[0]);
            adest.Dispose();
            return 0;
        }

        static void Imprimir(object paquete)
        {
            DataTable tabla = new DataTable();
            // DataTable.ReadXml cannot infer columns, so the packet must carry its inline schema.
            tabla.ReadXml(new StringReader((string)paquete));
            foreach (DataRow fila in tabla.Rows)
            {
                Console.WriteLine(string.Join(" | ", fila.ItemArray));
            }
        }
    }
}
