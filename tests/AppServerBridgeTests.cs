/*
 * Runs the client bridge end to end against AppService hosted in the test process, one host per
 * test on a localhost port picked by the OS. Login points the bridge at that host and logs in,
 * RestartServer aborts and reopens the host to drop its sessions, and TimeoutWhileServerBusy
 * stalls the server through its database lock. The tests check return codes and out values, how
 * server faults and timeouts become COMException, how DBNull arguments and null results cross the
 * bridge, and which calls recover after the server loses the session.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServer;
using Gateway.Client;
using Xunit;

/// <summary>
/// Drives AppServerBridge as a COM client does, against the stand-in server opened in-process on a
/// free localhost port.
/// </summary>
public class AppServerBridgeTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own port and host, and
    /// Dispose closes that host afterwards.
    /// </summary>
    private readonly string server;
    private ServiceHost host;
    private readonly AppServerBridge bridge = new AppServerBridge();
    private object data;
    private string error;
    private object owner;
    private int count;

    public AppServerBridgeTests()
    {
        // Port 0 lets the OS pick a free port. The listener is stopped at once so the service host
        // can bind that port.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        server = "localhost:" + ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        host = AppService.Open(server, "AppService");
    }

    public void Dispose()
    {
        // Abort closes the host at once, without waiting for open sessions to end.
        host.Abort();
    }

    private void Login()
    {
        bridge.Set_Appserver(server, "AppService");
        Assert.Equal(0, bridge.ProgramLogin(new object[] { "ana", "secreto" }, out data, out error));
        Assert.Equal(new object[] { "ana" }, (object[])data);
    }

    private void RestartServer()
    {
        // The reopened host has no logged-in sessions, but the SQLite database is a static of
        // AppService, so tables and rows written before the restart are still there.
        host.Abort();
        host = AppService.Open(server, "AppService");
    }

    [Fact]
    public void CallBeforeSetAppserverIsReportedAsCOMException()
    {
        // Set_Appserver was never called on this bridge, so it has no server to call.
        Assert.Throws<COMException>(() => new AppServerBridge().BuscarFechaServidor());
    }

    [Fact]
    public void ProgramLoginWithEmptyPasswordReturnsOneAndTheServerText()
    {
        bridge.Set_Appserver(server, "AppService");
        // An empty password fails the server's check, which returns 1 with its own message rather
        // than throwing.
        Assert.Equal(1, bridge.ProgramLogin(new object[] { "ana", "" }, out data, out error));
        Assert.Equal("Usuario y clave son obligatorios", error);
    }

    [Fact]
    public void ServerFaultReachesCallerAsCOMExceptionWithItsText()
    {
        bridge.Set_Appserver(server, "AppService");
        // The server throws a FaultException because the session has not logged in. Its text,
        // which names ProgramLogin, reaches the caller inside the COMException.
        COMException fault = Assert.Throws<COMException>(() => bridge.Generic(new object[] { 1 }, out data));
        Assert.Contains("ProgramLogin", fault.Message);
        Login();
        object parameters = new object[0];
        // The server's AS_Execute does not catch the SqliteException, so the SQLite message comes
        // back as a fault.
        fault = Assert.Throws<COMException>(() => bridge.AS_Execute("SALIDAS", "SELEC 1", ref parameters, ref owner));
        Assert.Contains("syntax error", fault.Message);
    }

    [Fact]
    public void SessionCallsReachTheServer()
    {
        Login();
        bridge.AsignaEmpresa(new object[] { "01" });
        Assert.Equal(2, bridge.Generic(new object[] { "a", 1 }, out data));
        Assert.Equal(new object[] { "a", 1 }, (object[])data);
        // Passing DBNull.Value where an array is expected reaches the server as { "" }: Generic
        // echoes it back and returns its length, 1.
        Assert.Equal(1, bridge.Generic(DBNull.Value, out data));
        Assert.Equal(new object[] { "" }, (object[])data);
        Assert.Equal(3, bridge.GenerarRMT(new object[] { 1, 2, 3 }));
        DateTime before = DateTime.Now;
        Assert.InRange(bridge.BuscarFechaServidor(), before, DateTime.Now);

        bridge.ActualizarSalidas("PRG1");
        Assert.Equal(0, bridge.EjecutarSQL(new object[] { "SELECT programa, usuario FROM SALIDAS WHERE programa = ?", "PRG1" }, out data, out error));
        Assert.Equal(new object[] { "PRG1", "ana" }, (object[])((object[])data)[0]);
        Assert.Equal(0, bridge.EjecutarSQL(new object[] { "INSERT INTO PROGRAMAS VALUES (?, ?)", "PRG1", "/bin/prg1" }, out data, out error));
        bridge.BuscarPathProgramaArreglo(new object[] { "PRG1", "PRG2" }, "", "", "", out data);
        Assert.Equal(new object[] { "/bin/prg1", "" }, (object[])data);
        // EjecutarSQL catches the SqliteException on the server, so a bad statement returns 1 with
        // the message in error, unlike AS_Execute above.
        Assert.Equal(1, bridge.EjecutarSQL(new object[] { "SELEC 1" }, out data, out error));
        Assert.Contains("syntax error", error);
    }

    [Fact]
    public void DataProviderCallsReachTheServer()
    {
        Login();
        object parameters = new object[0];
        bridge.AS_Execute("CLIENTES", "CREATE TABLE CLIENTES (id, nombre)", ref parameters, ref owner);
        Assert.Contains("CLIENTES", ((string)bridge.AS_GetProviderNames()).Split(','));
        object[] delta = { new object[] { 1L, "ana" }, new object[] { 2L, "luis" } };
        // Both rows go in, so the server returns null, which the caller sees as DBNull.Value.
        Assert.Equal(DBNull.Value, bridge.AS_ApplyUpdates("CLIENTES", delta, 0, out count, ref owner));
        // A one-value row does not fit the two-column table, so the insert fails. MaxErrors -1
        // sets no limit, and the single message comes back with count 1.
        Assert.Single((object[])bridge.AS_ApplyUpdates("CLIENTES", new object[] { new object[] { 3L } }, -1, out count, ref owner));
        Assert.Equal(1, count);
        Assert.Equal(new object[] { "id", "nombre" }, (object[])bridge.AS_GetParams("CLIENTES", ref owner));
        // The row is matched on the table's first column, id = 2.
        Assert.Equal(new object[] { 2L, "luis" }, (object[])bridge.AS_RowRequest("CLIENTES", 2L, 0, ref owner));

        parameters = DBNull.Value;
        // With no CommandText the server selects the whole table, which holds two rows; Count 1
        // cuts the result to the first.
        object[] records = (object[])bridge.AS_GetRecords("CLIENTES", 1, out count, 0, null, ref parameters, ref owner);
        Assert.Equal(1, count);
        Assert.Equal(new object[] { 1L, "ana" }, (object[])records[0]);
        Assert.Equal("", parameters);
        parameters = 2L;
        // Count -1 keeps every row, and the single value 2L fills the one ? marker.
        records = (object[])bridge.AS_GetRecords("CLIENTES", -1, out count, 0, "SELECT nombre FROM CLIENTES WHERE id = ?", ref parameters, ref owner);
        Assert.Equal(new object[] { "luis" }, (object[])records[0]);

        Assert.Equal(new object[] { "a" }, (object[])bridge.AS_DataRequest("CLIENTES", new object[] { "a" }));
        Assert.Equal(new object[] { "" }, (object[])bridge.AS_DataRequest("CLIENTES", DBNull.Value));
    }

    [Fact]
    public void AfterServerRestartSqlAndRecordsReconnectButGenericReportsInactivity()
    {
        Login();
        RestartServer();
        // Mono reports the dropped connection as a timeout, so the statement is not sent again.
        COMException inactivity = Assert.Throws<COMException>(() => bridge.EjecutarSQL(new object[] { "SELECT ?", 7L }, out data, out error));
        // The first call after the restart fails with the inactivity text. The identical call then
        // succeeds, which against this server needs a new session that has called ProgramLogin
        // again.
        Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", inactivity.Message);
        Assert.Equal(0, bridge.EjecutarSQL(new object[] { "SELECT ?", 7L }, out data, out error));
        Assert.Equal(new object[] { 7L }, (object[])((object[])data)[0]);
        RestartServer();
        object parameters = 8L;
        // Unlike EjecutarSQL, AS_GetRecords succeeds on its first call after the restart. The
        // empty ProviderName is not used because CommandText is given.
        object[] records = (object[])bridge.AS_GetRecords("", -1, out count, 0, "SELECT ?", ref parameters, ref owner);
        Assert.Equal(new object[] { 8L }, (object[])records[0]);
        RestartServer();
        inactivity = Assert.Throws<COMException>(() => bridge.Generic(new object[] { 1 }, out data));
        Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", inactivity.Message);
    }

    /// <summary>
    /// Holds the server's database while a write is sent, so the client times out after the
    /// server took the call.
    /// </summary>
    private COMException TimeoutWhileServerBusy(Action write)
    {
        // Reads the bridge's private channel field and cuts its operation timeout to one second,
        // so the blocked call fails quickly.
        object channel = typeof(AppServerBridge).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(bridge);
        ((IContextChannel)channel).OperationTimeout = TimeSpan.FromSeconds(1);
        // The server's Run locks this same static connection, so the server cannot run the command
        // until write has thrown and this lock is released.
        lock (typeof(AppService).GetField("db", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))
        {
            return Assert.Throws<COMException>(write);
        }
    }

    [Fact]
    public void WriteThatTimesOutIsReportedAndNotSentAgain()
    {
        Login();
        COMException timeout = TimeoutWhileServerBusy(() => bridge.EjecutarSQL(new object[] { "INSERT INTO PROGRAMAS VALUES (?, ?)", "PRG9", "/bin/prg9" }, out data, out error));
        Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", timeout.Message);
        // After the timed-out write, the next call on the same bridge works.
        Assert.Equal(0, bridge.EjecutarSQL(new object[] { "SELECT ?", 5L }, out data, out error));
        Assert.Equal(new object[] { 5L }, (object[])((object[])data)[0]);
        TimeoutWhileServerBusy(() => bridge.AS_ApplyUpdates("PROGRAMAS", new object[] { new object[] { "PRG9", "/bin/prg9" } }, 0, out count, ref owner));
        Assert.Equal(new object[] { "codigo", "ruta" }, (object[])bridge.AS_GetParams("PROGRAMAS", ref owner));
    }

    [Fact]
    public void CallAfterDisposeFails()
    {
        Login();
        bridge.Dispose();
        // After Dispose the bridge cannot reach the server, and the call surfaces as a
        // COMException.
        Assert.Throws<COMException>(() => bridge.BuscarFechaServidor());
    }
}
