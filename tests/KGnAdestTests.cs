namespace KGnAdestBD.Tests
{
    using System;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.ServiceModel;
    using KGnAdestServer;
    using Xunit;

    /// <summary>
    /// xUnit builds this fixture once for the test class, which opens the host, and disposes it
    /// after the last test, which aborts the host.
    /// </summary>
    public class ServidorDePrueba : IDisposable
    {
        public const string Direccion = "localhost:8524";
        /// <summary>
        /// The field is public and writable so that Reiniciar can swap in a new host at the same
        /// address.
        /// </summary>
        public ServiceHost Host = Servidor.Abrir(Direccion);

        public void Dispose()
        {
            Host.Abort();
        }
    }

    /// <summary>
    /// Each job of KGnAdest, called as the Delphi client calls it, against the stand-in server.
    /// </summary>
    public class KGnAdestTests : IClassFixture<ServidorDePrueba>
    {
        /// <summary>
        /// xUnit makes a new test-class instance per test, so datos, error and cuenta, which serve
        /// as out targets, are never shared between tests.
        /// </summary>
        readonly ServidorDePrueba servidor;
        object propietario = null;
        object datos;
        string error;
        int cuenta;

        public KGnAdestTests(ServidorDePrueba servidor)
        {
            this.servidor = servidor;
        }

        /// <summary>
        /// The returned client has not logged in, and ErrorDelServidor relies on that.
        /// </summary>
        static KGnAdest Conectar()
        {
            KGnAdest adest = new KGnAdest();
            adest.Set_Appserver(ServidorDePrueba.Direccion, "KGnAdestWCF");
            return adest;
        }

        KGnAdest Ingresar()
        {
            KGnAdest adest = Conectar();
            // A wrong password here fails the assertion and stops the test before any other call.
            Assert.Equal(0, adest.ProgramLogin(new object[] { "ADMIN", "kactus" }, out datos, out error));
            return adest;
        }

        /// <summary>
        /// Packets must include their schema, as Delta writes them with WriteSchema, because
        /// DataTable.ReadXml cannot infer columns.
        /// </summary>
        static DataTable Leer(object paquete)
        {
            DataTable tabla = new DataTable();
            tabla.ReadXml(new StringReader((string)paquete));
            return tabla;
        }

        static string[] Columna(object paquete, string columna)
        {
            return Leer(paquete).Rows.Cast<DataRow>().Select(f => f[columna].ToString()).ToArray();
        }

        /// <summary>
        /// Builds a one-row EMPLEADOS packet whose four string columns follow the server table's
        /// order, so each value lands by position. For example, Delta("3001", "03", "Rosa Vega",
        /// "Asistente") gives one complete row.
        /// </summary>
        static string Delta(params string[] fila)
        {
            DataTable tabla = new DataTable("EMPLEADOS");
            foreach (string columna in new[] { "COD_EMPL", "COD_EMPR", "NOM_EMPL", "CAR_EMPL" }) tabla.Columns.Add(columna);
            tabla.Rows.Add(fila);
            StringWriter writer = new StringWriter();
            tabla.WriteXml(writer, XmlWriteMode.WriteSchema);
            return writer.ToString();
        }

        /// <summary>
        /// Reads every row (Count -1) that matches filtro and leaves the row count in cuenta.
        /// </summary>
        object Registros(KGnAdest adest, string filtro)
        {
            object parametros = DBNull.Value;
            object paquete = adest.AS_GetRecords("EMPLEADOS", -1, out cuenta, 0, filtro, ref parametros, ref propietario);
            // parametros goes in as DBNull.Value and must come back as an empty string.
            Assert.Equal("", parametros);
            return paquete;
        }

        [Fact]
        public void ProgramLogin_ValidaUsuarioYClave()
        {
            using (KGnAdest adest = Conectar())
            {
                Assert.Equal(1, adest.ProgramLogin(new object[] { "ADMIN", "otra" }, out datos, out error));
                Assert.Equal("Usuario o clave no valida", error);
                Assert.Equal(0, adest.ProgramLogin(new object[] { "ADMIN", "kactus" }, out datos, out error));
                Assert.Equal(new object[] { "ADMIN", "Administrador" }, (object[])datos);
            }
        }

        [Fact]
        public void AsignaEmpresa_LimitaLasLecturasALaEmpresa()
        {
            using (KGnAdest adest = Ingresar())
            {
                adest.AsignaEmpresa(new object[] { "02" });
                // After company "02" is chosen, both rows read carry COD_EMPR "02", although no
                // filter was given.
                Assert.Equal(new[] { "02", "02" }, Columna(Registros(adest, ""), "COD_EMPR"));
            }
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaFechaDelServidor()
        {
            using (KGnAdest adest = Ingresar())
            {
                // The server runs on this same machine, so a one-minute window on either side of
                // now is enough.
                Assert.InRange(adest.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            }
        }

        [Fact]
        public void AS_GetProviderNames_DevuelveLosProveedores()
        {
            using (KGnAdest adest = Ingresar())
            {
                // The names are joined with ';' in the order of the server's tables.
                Assert.Equal("USUARIOS;EMPLEADOS;PROGRAMAS", adest.AS_GetProviderNames());
            }
        }

        [Fact]
        public void AS_GetRecords_DevuelveLasFilasYSuNumero()
        {
            using (KGnAdest adest = Ingresar())
            {
                Assert.Equal(new[] { "Ana Gomez" }, Columna(Registros(adest, "COD_EMPL = '1001'"), "NOM_EMPL"));
                Assert.Equal(1, cuenta);
            }
        }

        [Fact]
        public void AS_ApplyUpdates_GuardaLasFilasYCuentaLasQueFallan()
        {
            using (KGnAdest adest = Ingresar())
            {
                // A clean apply returns DBNull.Value with a count of 0, and the new row can be
                // read right away.
                Assert.Equal(DBNull.Value, adest.AS_ApplyUpdates("EMPLEADOS", Delta("3001", "03", "Rosa Vega", "Asistente"), -1, out cuenta, ref propietario));
                Assert.Equal(0, cuenta);
                Assert.Equal(new[] { "Rosa Vega" }, Columna(Registros(adest, "COD_EMPL = '3001'"), "NOM_EMPL"));

                // A null key leaves COD_EMPL empty, so the row fails; the count becomes 1 and the
                // error text names the column.
                object fallas = adest.AS_ApplyUpdates("EMPLEADOS", Delta(null, "03", "Sin codigo", ""), -1, out cuenta, ref propietario);
                Assert.Equal(1, cuenta);
                Assert.Contains("COD_EMPL", (string)fallas);
            }
        }

        [Fact]
        public void AS_DataRequest_DevuelveLosDatosDelFiltro()
        {
            using (KGnAdest adest = Ingresar())
            {
                Assert.Equal(new[] { "Marta Ruiz" }, Columna(adest.AS_DataRequest("EMPLEADOS", new object[] { "COD_EMPL = '2001'" }), "NOM_EMPL"));
                // Passing DBNull.Value instead of a filter array still returns rows, including
                // seed employee 1001.
                Assert.Contains("1001", Columna(adest.AS_DataRequest("EMPLEADOS", DBNull.Value), "COD_EMPL"));
            }
        }

        [Fact]
        public void AS_GetParams_DevuelveLosParametros()
        {
            using (KGnAdest adest = Ingresar())
            {
                // The parameters come back as the table's column names in order, separated by ';'.
                Assert.Equal("COD_EMPL;COD_EMPR;NOM_EMPL;CAR_EMPL", adest.AS_GetParams("EMPLEADOS", ref propietario));
            }
        }

        [Fact]
        public void AS_RowRequest_DevuelveLaFila()
        {
            using (KGnAdest adest = Ingresar())
            {
                // The row is found by its key value alone; RequestType 0 is passed as the client
                // does.
                Assert.Equal(new[] { "Luis Perez" }, Columna(adest.AS_RowRequest("EMPLEADOS", "1002", 0, ref propietario), "NOM_EMPL"));
            }
        }

        [Fact]
        public void AS_Execute_EjecutaElComandoYDevuelveLosParametros()
        {
            using (KGnAdest adest = Ingresar())
            {
                // Inserting row 9001 first means the delete below touches only a row this test
                // owns.
                adest.AS_ApplyUpdates("EMPLEADOS", Delta("9001", "09", "Temporal", ""), -1, out cuenta, ref propietario);
                object parametros = null;
                adest.AS_Execute("EMPLEADOS", "COD_EMPL = '9001'", ref parametros, ref propietario);
                // After the call, parametros holds the number of rows deleted.
                Assert.Equal(1, parametros);
                // The deleted row no longer comes back from a row request, so the returned packet
                // is empty.
                Assert.Empty(Columna(adest.AS_RowRequest("EMPLEADOS", "9001", 0, ref propietario), "NOM_EMPL"));
            }
        }

        [Fact]
        public void Generic_EjecutaElProcedimiento()
        {
            using (KGnAdest adest = Ingresar())
            {
                Assert.Equal(0, adest.Generic(new object[] { "USUARIOS", "ADMIN" }, out datos));
                Assert.Equal(new object[] { "ADMIN", "kactus", "Administrador" }, (object[])datos);
                // A non-array argument still reaches the server, and the server's fault comes back
                // as a COMException.
                Assert.Equal("No existe ", Assert.Throws<COMException>(() => adest.Generic(DBNull.Value, out datos)).Message);
            }
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DevuelveUnPathPorPrograma()
        {
            using (KGnAdest adest = Ingresar())
            {
                adest.BuscarPathProgramaArreglo(new object[] { "SOSELECC", "NMNOMINA" }, "-e 01", "A", "ADMIN", out datos);
                // Each answer is the stored program path followed by a space and the parameter
                // string.
                Assert.Equal(new object[] { @"C:\Kactus\SoSelecc.exe -e 01", @"C:\Kactus\NmNomina.exe -e 01" }, (object[])datos);
            }
        }

        [Fact]
        public void ActualizarSalidas_RegistraLaSalida()
        {
            using (KGnAdest adest = Ingresar())
            {
                adest.ActualizarSalidas("NMNOMINA");
                adest.Generic(new object[] { "PROGRAMAS", "NMNOMINA" }, out datos);
                // Index 2 of the PROGRAMAS row is read as the exit time; the upper bound is now
                // with no slack, because the stamp was written before this line.
                Assert.InRange(DateTime.Parse((string)((object[])datos)[2]), DateTime.Now.AddMinutes(-1), DateTime.Now);
            }
        }

        [Fact]
        public void GenerarRMT_DevuelveElResultadoDelServidor()
        {
            using (KGnAdest adest = Ingresar())
            {
                // Two employees belong to company "01", and the call returns that count.
                Assert.Equal(2, adest.GenerarRMT(new object[] { "EMPLEADOS", "COD_EMPR = '01'" }));
            }
        }

        [Fact]
        public void EjecutarSQL_DevuelveElResultadoOElError()
        {
            using (KGnAdest adest = Ingresar())
            {
                // A one-column list gives a one-column table sorted by NOM_EMPL.
                Assert.Equal(0, adest.EjecutarSQL(new object[] { "EMPLEADOS", "COD_EMPR = '02'", "NOM_EMPL", "", "NOM_EMPL" }, out datos, out error));
                DataTable tabla = Leer(((object[])datos)[0]);
                Assert.Single(tabla.Columns);
                Assert.Equal(new[] { "Jorge Diaz", "Marta Ruiz" }, tabla.Rows.Cast<DataRow>().Select(f => f[0]).ToArray());

                // An unknown column gives return code 1, with an error that names the column.
                Assert.Equal(1, adest.EjecutarSQL(new object[] { "EMPLEADOS", "", "NO_EXISTE", "", "" }, out datos, out error));
                Assert.Contains("NO_EXISTE", error);
            }
        }

        /// <summary>
        /// Aborting drops every client channel, and the new host listens on the same address.
        /// </summary>
        void Reiniciar()
        {
            servidor.Host.Abort();
            servidor.Host = Servidor.Abrir(ServidorDePrueba.Direccion);
        }

        [Fact]
        public void ConexionPerdida_ReconectaYVuelveAIngresar()
        {
            using (KGnAdest primero = Ingresar())
            using (KGnAdest segundo = Ingresar())
            {
                Reiniciar();
                // primero makes a call after the first restart and gets its answer over a new
                // connection with a new login.
                Assert.Equal(new[] { "Ana Gomez" }, Columna(Registros(primero, "COD_EMPL = '1001'"), "NOM_EMPL"));
                Reiniciar();
                Assert.Equal(0, primero.EjecutarSQL(new object[] { "EMPLEADOS", "COD_EMPL = '1002'", "", "", "" }, out datos, out error));
                Assert.Equal(new[] { "Luis Perez" }, Columna(((object[])datos)[0], "NOM_EMPL"));
                // segundo was idle through both restarts, so its call fails; the message begins
                // with a .NET exception type and ends by asking the user to log in again.
                string mensaje = Assert.Throws<COMException>(() => segundo.Generic(new object[] { "PROGRAMAS", "NMNOMINA" }, out datos)).Message;
                Assert.Matches(@"^System\.[\w.]*Exception", mensaje);
                Assert.EndsWith("ingrese nuevamente", mensaje);
            }
        }

        [Fact]
        public void ErrorDelServidor_LlegaComoCOMException()
        {
            using (KGnAdest adest = Conectar())
            {
                // Before login, the server's fault text becomes the COMException message
                // unchanged.
                Assert.Equal("Debe ingresar primero", Assert.Throws<COMException>(() => adest.AS_GetProviderNames()).Message);
            }
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            KGnAdest adest = Ingresar();
            adest.Dispose();
            // Once the client is disposed, any call fails with a COMException whose message names
            // ObjectDisposedException.
            Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => adest.BuscarFechaServidor()).Message);
        }
    }
}
