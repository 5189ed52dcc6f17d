// Hace la parte del programa MIDAS que crea el objeto COM KNmNovtuBD.KNmNovtu:
// dotnet run --project example -- SERVIDOR SERVICIO USUARIO SQL
using System;
using KactusAppServerClient;

using AppServerProxy proxy = new AppServerProxy();
// Set_Appserver only takes the address; ProgramLogin opens the session that every later call needs
proxy.Set_Appserver(args[0], args[1]);
if (proxy.ProgramLogin(new object[] { args[2] }, out object datosLogin, out string txtError) == 1)
{
    Console.WriteLine(txtError);
    return 1;
}
Console.WriteLine(proxy.BuscarFechaServidor());
if (proxy.EjecutarSQL(new object[] { args[3] }, out object filas, out string error) == 1)
{
    Console.WriteLine(error);
    return 1;
}
// Each row arrives as its own object[], so filas is an array of arrays
foreach (object[] fila in (object[])filas)
{
    Console.WriteLine(string.Join("\t", fila));
}
return 0;
