// Stands in for Kactus's WCF application server (KNmDrasavanWCF): the service behind one session.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KNmDrasavanBD.ServiceReference;

namespace KNmDrasavanWCF
{
    public class Servicio : IKNmDrasavanWCF
    {
        private static readonly Dictionary<string, List<object>> filas = new Dictionary<string, List<object>>();
        private static readonly Dictionary<string, object> parametros = new Dictionary<string, object>();
        public string Usuario { get; private set; }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string usuario = pDataIN != null && pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            if (usuario == "")
            {
                pDataOUT = new object[0];
                pStError = "El usuario no es valido";
                return 1;
            }
            Usuario = usuario;
            pDataOUT = new object[] { usuario };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            lock (filas)
            {
                filas.TryAdd(ProviderName, new List<object>());
                filas[ProviderName].AddRange(Delta as object[] ?? new object[] { Delta });
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            lock (filas)
            {
                if (!filas.TryGetValue(ProviderName, out List<object> lista))
                {
                    throw new FaultException("Proveedor desconocido: " + ProviderName);
                }
                object[] datos = lista.Take(Count == -1 ? lista.Count : Count).ToArray();
                RecsOut = datos.Length;
                return datos;
            }
        }

        public object AS_GetProviderNames()
        {
            lock (filas)
            {
                return string.Join(",", filas.Keys);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            lock (parametros)
            {
                parametros[ProviderName] = Params;
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            lock (parametros)
            {
                return parametros.GetValueOrDefault(ProviderName);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Row;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Data;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Console.WriteLine("ActualizarSalidas: " + pStCodProg);
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Console.WriteLine("AsignaEmpresa: " + string.Join(", ", pDataIN));
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string sentencia = pDataIN != null && pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            if (sentencia == "")
            {
                pDataOUT = new object[0];
                pStError = "La sentencia SQL esta vacia";
                return 1;
            }
            pDataOUT = new object[] { sentencia };
            pStError = "";
            return 0;
        }
    }
}
