/*
 * Runs AppServerProxy against the stubs/AppServer server the way the MIDAS program does, with one
 * fact per proxy method. The class fixture starts one server for the whole class, so every fact
 * shares its in-memory SQLite database. For that reason each fact creates its own table name and
 * measures counts against what is already there. Each fact gets a fresh proxy logged in as ana,
 * and the server treats it as a new session with an empty empresa. Rows come back as object[] of
 * object[], with SQLite integers as long and SQL NULL as null.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;

namespace KactusAppServerClient.Tests
{
    // Usa AppServerProxy como lo hace el programa MIDAS, contra el servidor de stubs/AppServer
    public class AppServerProxyTests : IClassFixture<ServidorDePrueba>, IDisposable
    {
        private readonly ServidorDePrueba servidor;
        private readonly AppServerProxy proxy;
        /// <summary>
        /// Passed by ref as OwnerData to the AS_ calls; no fact checks it.
        /// </summary>
        private object owner;

        public AppServerProxyTests(ServidorDePrueba servidor)
        {
            this.servidor = servidor;
            // A new proxy per fact keeps session state such as AsignaEmpresa from reaching other
            // facts, because the server keeps one instance per session.
            proxy = servidor.Conectar(servidor.Servidor);
        }

        public void Dispose()
        {
            proxy.Dispose();
        }

        /// <summary>
        /// Puts the statement at index 0 and the parameters after it, the layout the server's
        /// EjecutarSQL splits apart; Sql("... ?", 1) sends { sql, 1 }. It asserts return code 0 and
        /// casts the rows.
        /// </summary>
        private object[] Sql(string sql, params object[] parametros)
        {
            object[] datos = new object[parametros.Length + 1];
            datos[0] = sql;
            parametros.CopyTo(datos, 1);
            Assert.Equal(0, proxy.EjecutarSQL(datos, out object filas, out string error));
            return (object[])filas;
        }

        [Fact]
        public void ProgramLogin_AbreLaSesion_YSinUsuarioDevuelveElError()
        {
            using AppServerProxy nuevo = new AppServerProxy();
            nuevo.Set_Appserver(servidor.Servidor, "KNmNovtu");
            // An empty user is rejected with code 1 and the server's message.
            Assert.Equal(1, nuevo.ProgramLogin(new object[] { "", "clave" }, out object vacio, out string error));
            Assert.Equal("Debe indicar el usuario", error);
            // A successful login echoes the user back as the only output element.
            Assert.Equal(0, nuevo.ProgramLogin(new object[] { "luis", "clave" }, out object datos, out error));
            Assert.Equal(new object[] { "luis" }, datos);
            using AppServerProxy sinServidor = new AppServerProxy();
            sinServidor.Set_Appserver("localhost:1", "KNmNovtu");
            // Nothing listens on port 1, so login returns 1 with an error naming the address.
            Assert.Equal(1, sinServidor.ProgramLogin(new object[] { "luis", "clave" }, out datos, out error));
            Assert.Contains("localhost:1", error);
            // A proxy that never logged in throws COMException instead of returning 1.
            Assert.Throws<COMException>(() => sinServidor.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
        }

        [Fact]
        public void EjecutarSQL_DevuelveLasFilas_YElErrorDeUnaSentenciaMala()
        {
            Sql("CREATE TABLE CIUDADES (CODIGO INTEGER, NOMBRE TEXT)");
            // The null parameter is stored as SQL NULL and comes back as null in the second row.
            Sql("INSERT INTO CIUDADES VALUES (?, ?), (?, ?)", 1, "Bogota", 2, null);
            Assert.Equal(new object[] { new object[] { "Bogota" }, new object[] { null } }, Sql("SELECT NOMBRE FROM CIUDADES WHERE CODIGO >= ? ORDER BY CODIGO", 1));
            // A statement SQLite can't parse returns 1 with the SQLite message rather than
            // throwing.
            Assert.Equal(1, proxy.EjecutarSQL(new object[] { "SELEC 1" }, out object filas, out string error));
            Assert.Contains("syntax error", error);
        }

        [Fact]
        public void AS_GetProviderNames_DevuelveLasTablas()
        {
            Sql("CREATE TABLE BANCOS (CODIGO TEXT)");
            // The shared database holds the tables of every fact, so only containment is checked.
            Assert.Contains("BANCOS", (object[])proxy.AS_GetProviderNames());
        }

        [Fact]
        public void AS_GetRecords_ConCountCommandTextYParams()
        {
            Sql("CREATE TABLE CARGOS (CODIGO INTEGER, NOMBRE TEXT); INSERT INTO CARGOS VALUES (1, 'A'), (2, 'B'), (3, 'C')");
            object parametros = DBNull.Value;
            // Count 2 cuts the three rows to the first two, and a null CommandText makes the
            // server read the whole table. The integer codes come back as long.
            object[] filas = (object[])proxy.AS_GetRecords("CARGOS", 2, out int recsOut, 0, null, ref parametros, ref owner);
            Assert.Equal(new object[] { new object[] { 1L, "A" }, new object[] { 2L, "B" } }, filas);
            Assert.Equal(2, recsOut);
            // DBNull.Value sent as Params comes back as an empty string.
            Assert.Equal("", parametros);
            parametros = new object[] { 2 };
            // Count -1 keeps every row, and the object[] Params fill the ? placeholders in order.
            filas = (object[])proxy.AS_GetRecords("CARGOS", -1, out recsOut, 0, "SELECT NOMBRE FROM CARGOS WHERE CODIGO >= ?", ref parametros, ref owner);
            Assert.Equal(new object[] { new object[] { "B" }, new object[] { "C" } }, filas);
            Assert.Equal(2, recsOut);
            // A single non-array value also works as the one parameter.
            parametros = 3;
            filas = (object[])proxy.AS_GetRecords("CARGOS", -1, out recsOut, 0, "SELECT NOMBRE FROM CARGOS WHERE CODIGO = ?", ref parametros, ref owner);
            Assert.Equal(new object[] { new object[] { "C" } }, filas);
        }

        [Fact]
        public void AS_ApplyUpdates_InsertaLasFilas_YCuentaLasQueFallan()
        {
            Sql("CREATE TABLE BARRIOS (CODIGO INTEGER PRIMARY KEY, NOMBRE TEXT)");
            object delta = new object[] { new object[] { 1, "Centro" }, new object[] { 2, "Norte" } };
            // When every row inserts, the server returns null, which arrives here as DBNull.Value.
            Assert.Equal(DBNull.Value, proxy.AS_ApplyUpdates("BARRIOS", delta, -1, out int errores, ref owner));
            Assert.Equal(0, errores);
            delta = new object[] { new object[] { 3, "Sur" }, new object[] { 1, "Repetido" } };
            // Row 3 inserts, but the repeated primary key 1 fails, so only that row is returned
            // and counted. The earlier inserts stay, which leaves 3 rows.
            Assert.Equal(new object[] { new object[] { 1, "Repetido" } }, proxy.AS_ApplyUpdates("BARRIOS", delta, -1, out errores, ref owner));
            Assert.Equal(1, errores);
            Assert.Equal(3, Sql("SELECT * FROM BARRIOS").Length);
        }

        [Fact]
        public void AS_GetParams_DevuelveLasColumnas()
        {
            Sql("CREATE TABLE PAISES (CODIGO TEXT, NOMBRE TEXT)");
            // The column names come in declaration order, taken from SQLite's table_info.
            Assert.Equal(new object[] { "CODIGO", "NOMBRE" }, proxy.AS_GetParams("PAISES", ref owner));
        }

        [Fact]
        public void AS_RowRequest_DevuelveLaFilaDeLaLlave()
        {
            Sql("CREATE TABLE SEDES (CODIGO INTEGER, NOMBRE TEXT); INSERT INTO SEDES VALUES (1, 'Uno'), (2, 'Dos')");
            // The key is matched against the first column, and the one row comes back unwrapped.
            Assert.Equal(new object[] { 2L, "Dos" }, proxy.AS_RowRequest("SEDES", 2, 0, ref owner));
        }

        [Fact]
        public void AS_DataRequest_DevuelveLasFilasPedidas_YConDBNullPideLaVacia()
        {
            Sql("CREATE TABLE AREAS (CODIGO TEXT, NOMBRE TEXT); INSERT INTO AREAS VALUES ('A', 'Ventas'), ('B', 'Compras'), ('C', 'Caja'), ('', 'Ninguna')");
            // IN over the first column returns A and C only.
            Assert.Equal(new object[] { new object[] { "A", "Ventas" }, new object[] { "C", "Caja" } }, proxy.AS_DataRequest("AREAS", new object[] { "A", "C" }));
            // DBNull.Value is expected to request key '', the row whose code is empty.
            Assert.Equal(new object[] { new object[] { "", "Ninguna" } }, proxy.AS_DataRequest("AREAS", DBNull.Value));
        }

        [Fact]
        public void AS_Execute_EjecutaElComandoConSusParametros()
        {
            Sql("CREATE TABLE MONEDAS (CODIGO TEXT, NOMBRE TEXT)");
            object parametros = new object[] { "COP", "Peso" };
            // The server runs CommandText with these parameters and ignores ProviderName.
            proxy.AS_Execute("MONEDAS", "INSERT INTO MONEDAS VALUES (?, ?)", ref parametros, ref owner);
            Assert.Equal(new object[] { new object[] { "COP", "Peso" } }, Sql("SELECT * FROM MONEDAS"));
        }

        [Fact]
        public void Generic_DevuelveUsuarioEmpresaYDatos_YConDBNullEnviaUnVacio()
        {
            // The result is the number of input items, and the output starts with the session's
            // user and empresa; empresa is empty until AsignaEmpresa.
            Assert.Equal(2, proxy.Generic(new object[] { "x", 5 }, out object salida));
            Assert.Equal(new object[] { "ana", "", "x", 5 }, salida);
            // DBNull.Value is expected to go out as one empty string, which gives count 1 and a
            // trailing "".
            Assert.Equal(1, proxy.Generic(DBNull.Value, out salida));
            Assert.Equal(new object[] { "ana", "", "" }, salida);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaFechaDelServidor()
        {
            // Server and test run on the same machine, so one minute either way is enough.
            Assert.InRange(proxy.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_RegistraLaSalidaDelUsuario()
        {
            proxy.ActualizarSalidas("NOM010");
            // The server records the session's user together with the program code.
            Assert.Equal(new object[] { new object[] { "ana" } }, Sql("SELECT USUARIO FROM SALIDAS WHERE PROGRAMA = ?", "NOM010"));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DevuelveLasRutas()
        {
            Sql("INSERT INTO PROGRAMAS VALUES (?, ?)", "NOM001", "/kactus/nomina");
            // A code with no PROGRAMAS row gives an empty path, so there is still one output per
            // input.
            proxy.BuscarPathProgramaArreglo(new object[] { "NOM001", "NOEXISTE" }, "", "A", "ana", out object rutas);
            Assert.Equal(new object[] { "/kactus/nomina", "" }, rutas);
        }

        [Fact]
        public void GenerarRMT_AgregaElRegistro()
        {
            // The count is taken first because the fixture shares RMT; GenerarRMT returns the
            // total count after its insert.
            int antes = Sql("SELECT * FROM RMT").Length;
            Assert.Equal(antes + 1, proxy.GenerarRMT(new object[] { "2026", 12 }));
            // The items are stored joined with semicolons, so { "2026", 12 } becomes "2026;12".
            Assert.Equal(new object[] { new object[] { "ana", "" } }, Sql("SELECT USUARIO, EMPRESA FROM RMT WHERE DATOS = ?", "2026;12"));
        }

        [Fact]
        public void AsignaEmpresa_CambiaLaEmpresaDeLaSesion()
        {
            // This empresa belongs to this session only, and Generic shows it right after the
            // user.
            proxy.AsignaEmpresa(new object[] { "EMP01" });
            proxy.Generic(new object[0], out object salida);
            Assert.Equal(new object[] { "ana", "EMP01" }, salida);
        }

        [Fact]
        public void SesionPerdida_EjecutarSQLIngresaDeNuevo_YBuscarFechaServidorAvisa()
        {
            using AppServerProxy perdido = servidor.Conectar(servidor.Iniciar(1));
            Thread.Sleep(2500);
            // After the timeout, the test expects EjecutarSQL to log in again and succeed.
            Assert.Equal(0, perdido.EjecutarSQL(new object[] { "SELECT 1" }, out object filas, out string error));
            Thread.Sleep(2500);
            // A second timeout on BuscarFechaServidor is expected as a COMException carrying the
            // proxy's own message.
            COMException ex = Assert.Throws<COMException>(() => perdido.BuscarFechaServidor());
            Assert.Contains("El tiempo de inactividad ha sido superado", ex.Message);
        }

        [Fact]
        public void FallaDelServidor_LlegaComoCOMExceptionConSuMensaje()
        {
            // The server's AS_Execute doesn't catch SQLite errors, so the failure travels as a
            // fault and should arrive as a COMException with the SQLite text.
            object parametros = null;
            COMException ex = Assert.Throws<COMException>(() => proxy.AS_Execute("MONEDAS", "SELEC 1", ref parametros, ref owner));
            Assert.Contains("syntax error", ex.Message);
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            // After Dispose, any call is expected to throw COMException.
            proxy.Dispose();
            Assert.Throws<COMException>(() => proxy.BuscarFechaServidor());
        }
    }
}
