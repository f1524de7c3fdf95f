// Stand-in for the Kactus application server: the IKGnAdestWCF service, answering from Datos.xml.
namespace KGnAdestServer
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.ServiceModel;
    using KGnAdestBD.ServiceReference;

    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public class KGnAdestWCF : IKGnAdestWCF
    {
        static readonly DataSet Datos = Cargar();

        string usuario;
        string empresa;

        static DataSet Cargar()
        {
            DataSet datos = new DataSet();
            datos.ReadXml(Path.Combine(Path.GetDirectoryName(new Uri(typeof(KGnAdestWCF).Assembly.CodeBase).LocalPath), "Datos.xml"));
            foreach (DataTable tabla in datos.Tables)
            {
                tabla.PrimaryKey = new[] { tabla.Columns[0] };
            }
            datos.AcceptChanges();
            return datos;
        }

        void Sesion()
        {
            if (usuario == null) throw new FaultException("Debe ingresar primero");
        }

        DataTable Tabla(string nombre)
        {
            Sesion();
            if (!Datos.Tables.Contains(nombre)) throw new FaultException("No existe " + nombre);
            return Datos.Tables[nombre];
        }

        /// <summary>
        /// The rows of the table matching filtro within the session's company, sorted by orden
        /// </summary>
        DataView Vista(DataTable tabla, string filtro, string orden)
        {
            if (empresa != null && tabla.Columns.Contains("COD_EMPR"))
            {
                filtro = (string.IsNullOrEmpty(filtro) ? "" : "(" + filtro + ") AND ") + "COD_EMPR = '" + empresa + "'";
            }
            return new DataView(tabla, filtro, orden, DataViewRowState.CurrentRows);
        }

        static string Paquete(DataTable tabla)
        {
            StringWriter writer = new StringWriter();
            tabla.WriteXml(writer, XmlWriteMode.WriteSchema);
            return writer.ToString();
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            DataTable tabla = Tabla(ProviderName);
            DataTable delta = new DataTable();
            delta.ReadXml(new StringReader((string)Delta));
            List<string> errores = new List<string>();
            foreach (DataRow fila in delta.Rows)
            {
                if (MaxErrors >= 0 && errores.Count > MaxErrors) break;
                try
                {
                    tabla.LoadDataRow(fila.ItemArray, true);
                }
                catch (Exception ex)
                {
                    errores.Add(ex.Message);
                }
            }
            ErrorCount = errores.Count;
            return ErrorCount == 0 ? null : string.Join(Environment.NewLine, errores);
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            DataTable filas = Vista(Tabla(ProviderName), CommandText, "").ToTable();
            while (Count >= 0 && filas.Rows.Count > Count) filas.Rows.RemoveAt(Count);
            RecsOut = filas.Rows.Count;
            return Paquete(filas);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Paquete(Vista(Tabla(ProviderName), (string)Data[0], "").ToTable());
        }

        public object AS_GetProviderNames()
        {
            Sesion();
            return string.Join(";", Datos.Tables.Cast<DataTable>().Select(t => t.TableName));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return string.Join(";", Tabla(ProviderName).Columns.Cast<DataColumn>().Select(c => c.ColumnName));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            DataTable tabla = Tabla(ProviderName);
            DataTable fila = tabla.Clone();
            DataRow encontrada = tabla.Rows.Find(Row);
            if (encontrada != null) fila.ImportRow(encontrada);
            return Paquete(fila);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            DataTable tabla = Tabla(ProviderName);
            DataRowView[] filas = Vista(tabla, CommandText, "").Cast<DataRowView>().ToArray();
            foreach (DataRowView fila in filas)
            {
                fila.Row.Delete();
            }
            tabla.AcceptChanges();
            Params = filas.Length;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            DataRow fila = Datos.Tables["USUARIOS"].Rows.Find(pDataIN[0]);
            if (fila == null || !Equals(fila["CLA_USUA"], pDataIN[1]))
            {
                pDataOUT = new object[0];
                pStError = "Usuario o clave no valida";
                return 1;
            }
            usuario = (string)fila["COD_USUA"];
            pDataOUT = new object[] { fila["COD_USUA"], fila["NOM_USUA"] };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            DataRow fila = Tabla((string)pDataIN[0]).Rows.Find(pDataIN[1]);
            pDataOUT = fila == null ? new object[0] : fila.ItemArray;
            return fila == null ? 1 : 0;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            DataRow fila = Tabla("PROGRAMAS").Rows.Find(pStCodProg);
            if (fila == null) throw new FaultException("No existe " + pStCodProg);
            fila["FEC_SALI"] = DateTime.Now.ToString("s");
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            DataTable tabla = Tabla("PROGRAMAS");
            pDataOUT = new object[pArrPrograma.Length];
            for (int i = 0; i < pArrPrograma.Length; i++)
            {
                DataRow fila = tabla.Rows.Find(pArrPrograma[i]);
                pDataOUT[i] = fila == null ? "" : fila["PAT_PROG"] + " " + pStParams;
            }
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return Tabla((string)pDataIN[0]).Select((string)pDataIN[1]).Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Sesion();
            empresa = (string)pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            DataTable tabla = Tabla((string)pDataIN[0]);
            try
            {
                string[] campos = ((string)pDataIN[2]).Replace(" ", "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                pDataOUT = new object[] { Paquete(Vista(tabla, (string)pDataIN[1], (string)pDataIN[4]).ToTable(tabla.TableName, false, campos)) };
                pStError = "";
                return 0;
            }
            catch (Exception ex)
            {
                pDataOUT = new object[0];
                pStError = ex.Message;
                return 1;
            }
        }
    }
}
