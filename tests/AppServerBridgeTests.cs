using System;
using System.Runtime.InteropServices;
using Gateway.Client;
using Xunit;

public class AppServerBridgeTests
{
    [Fact]
    public void CallBeforeSetAppserverIsReportedAsCOMException()
    {
        Assert.Throws<COMException>(() => new AppServerBridge().BuscarFechaServidor());
    }
}
