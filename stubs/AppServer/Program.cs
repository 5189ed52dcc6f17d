// Stand-in for the Kactus application server (service IKNmNovtuWCF), which can't be had here.
// It hosts the client's own contract (src/ServiceReference/Reference.cs) on net.tcp and answers each
// call from one in-memory SQLite database. Run with mono: AppServer.exe PUERTO [SERVICIO] [INACTIVIDAD_SEGUNDOS]
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using Mono.Data.Sqlite;
using KactusAppServerClient.ServiceReference;

namespace KactusAppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class AppServerService : IAppServerService
    {
        static SqliteConnection conexion;
        static int inactividad;

        string usuario;
        string empresa = "";
        DateTime ultimaLlamada;

        public static void Main(string[] args)
        {
            string servicio = args.Length > 1 ? args[1] : "KNmNovtu";
            inactividad = args.Length > 2 ? int.Parse(args[2]) : 600;
            conexion = new SqliteConnection("Data Source=:memory:");
            conexion.Open();
            Consultar("CREATE TABLE SALIDAS (USUARIO TEXT, PROGRAMA TEXT, FECHA DATETIME);" +
                "CREATE TABLE PROGRAMAS (CODIGO TEXT PRIMARY KEY, RUTA TEXT);" +
                "CREATE TABLE RMT (USUARIO TEXT, EMPRESA TEXT, DATOS TEXT)", null);

            string direccion = "net.tcp://localhost:" + args[0] + "/" + servicio;
            ServiceHost host = new ServiceHost(typeof(AppServerService));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IAppServerService), new NetTcpBinding(SecurityMode.None), direccion);
            foreach (OperationDescription operacion in endpoint.Contract.Operations)
            {
                operacion.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operacion.Behaviors.Add(new SerializadorConArreglos(operacion));
            }
            host.Description.Behaviors.Add(new ManejadorErrores());
            host.Open();
            Console.WriteLine("Servidor de aplicaciones escuchando en " + direccion);
            Thread.Sleep(Timeout.Infinite);
        }

        // Filas como object[] (un object[] por fila); NULL de SQL viaja como null
        static object[] Consultar(string sql, object[] parametros)
        {
            lock (conexion)
            {
                using (SqliteCommand comando = new SqliteCommand(sql, conexion))
                {
                    if (parametros != null)
                    {
                        foreach (object parametro in parametros)
                        {
                            comando.Parameters.Add(new SqliteParameter { Value = parametro ?? DBNull.Value });
                        }
                    }
                    List<object> filas = new List<object>();
                    using (SqliteDataReader lector = comando.ExecuteReader())
                    {
                        while (lector.Read())
                        {
                            object[] fila = new object[lector.FieldCount];
                            lector.GetValues(fila);
                            for (int i = 0; i < fila.Length; i++)
                            {
                                if (fila[i] is DBNull)
                                {
                                    fila[i] = null;
                                }
                            }
                            filas.Add(fila);
                        }
                    }
                    return filas.ToArray();
                }
            }
        }

        static object[] Columna(object[] filas, int indice)
        {
            return Array.ConvertAll(filas, fila => ((object[])fila)[indice]);
        }

        static object[] Columnas(string ProviderName)
        {
            return Columna(Consultar("PRAGMA table_info(" + ProviderName + ")", null), 1);
        }

        static string Marcadores(int cantidad)
        {
            return string.Join(", ", Array.ConvertAll(new object[cantidad], x => "?"));
        }

        void ValidarSesion()
        {
            if (usuario == null)
            {
                throw new InvalidOperationException("La sesion no esta abierta, ingrese con ProgramLogin");
            }
            if ((DateTime.Now - ultimaLlamada).TotalSeconds > inactividad)
            {
                OperationContext.Current.Channel.Abort();
                throw new TimeoutException("El tiempo de inactividad de la sesion ha sido superado");
            }
            ultimaLlamada = DateTime.Now;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string usuarioIN = pDataIN != null && pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            if (usuarioIN == "")
            {
                pDataOUT = new object[0];
                pStError = "Debe indicar el usuario";
                return 1;
            }
            usuario = usuarioIN;
            ultimaLlamada = DateTime.Now;
            pDataOUT = new object[] { usuario };
            pStError = "";
            return 0;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            ValidarSesion();
            object[] parametros = new object[pDataIN.Length - 1];
            Array.Copy(pDataIN, 1, parametros, 0, parametros.Length);
            try
            {
                pDataOUT = Consultar((string)pDataIN[0], parametros);
                pStError = "";
                return 0;
            }
            catch (SqliteException ex)
            {
                pDataOUT = new object[0];
                pStError = ex.Message;
                return 1;
            }
        }

        public object AS_GetProviderNames()
        {
            ValidarSesion();
            return Columna(Consultar("SELECT name FROM sqlite_master WHERE type = 'table'", null), 0);
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            ValidarSesion();
            object[] filas = CommandText == "" ? Consultar("SELECT * FROM " + ProviderName, null) : Consultar(CommandText, Params);
            if (Count >= 0 && Count < filas.Length)
            {
                Array.Resize(ref filas, Count);
            }
            RecsOut = filas.Length;
            return filas;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            ValidarSesion();
            List<object> errores = new List<object>();
            foreach (object fila in (object[])Delta)
            {
                try
                {
                    object[] valores = (object[])fila;
                    Consultar("INSERT INTO " + ProviderName + " VALUES (" + Marcadores(valores.Length) + ")", valores);
                }
                catch (SqliteException)
                {
                    errores.Add(fila);
                }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : errores.ToArray();
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            ValidarSesion();
            return Columnas(ProviderName);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            ValidarSesion();
            object[] filas = Consultar("SELECT * FROM " + ProviderName + " WHERE " + Columnas(ProviderName)[0] + " = ?", new object[] { Row });
            return filas.Length == 0 ? null : filas[0];
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            ValidarSesion();
            return Consultar("SELECT * FROM " + ProviderName + " WHERE " + Columnas(ProviderName)[0] + " IN (" + Marcadores(Data.Length) + ")", Data);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            ValidarSesion();
            Consultar(CommandText, Params as object[]);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            ValidarSesion();
            List<object> salida = new List<object> { usuario, empresa };
            salida.AddRange(pDataIN);
            pDataOUT = salida.ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            ValidarSesion();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            ValidarSesion();
            Consultar("INSERT INTO SALIDAS VALUES (?, ?, ?)", new object[] { usuario, pStCodProg, DateTime.Now });
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            ValidarSesion();
            pDataOUT = Array.ConvertAll(pArrPrograma, codigo =>
            {
                object[] filas = Consultar("SELECT RUTA FROM PROGRAMAS WHERE CODIGO = ?", new object[] { codigo });
                return filas.Length == 0 ? "" : ((object[])filas[0])[0] ?? "";
            });
        }

        public int GenerarRMT(object[] pDataIN)
        {
            ValidarSesion();
            Consultar("INSERT INTO RMT VALUES (?, ?, ?)", new object[] { usuario, empresa, string.Join(";", pDataIN) });
            return Convert.ToInt32(((object[])Consultar("SELECT COUNT(*) FROM RMT", null)[0])[0]);
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            ValidarSesion();
            empresa = Convert.ToString(pDataIN[0]);
        }
    }

    // Mono no aplica [ServiceKnownType] en operaciones sincronicas: object[] se agrega a los tipos conocidos
    class SerializadorConArreglos : DataContractSerializerOperationBehavior
    {
        public SerializadorConArreglos(OperationDescription operacion) : base(operacion)
        {
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            List<Type> tipos = new List<Type>(knownTypes) { typeof(object[]) };
            return new DataContractSerializer(type, name, ns, tipos);
        }
    }

    // Las fallas de Mono no llevan RelatesTo: sin el, el cliente pierde la sesion
    class ManejadorErrores : IServiceBehavior, IErrorHandler
    {
        public bool HandleError(Exception error)
        {
            return true;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            fault = Message.CreateMessage(version, MessageFault.CreateFault(FaultCode.CreateSenderFaultCode(null), error.Message), "http://kactus/IKNmNovtuWCF/Fault");
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcher dispatcher in serviceHostBase.ChannelDispatchers)
            {
                dispatcher.ErrorHandlers.Add(this);
            }
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, System.Collections.ObjectModel.Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }
    }
}
