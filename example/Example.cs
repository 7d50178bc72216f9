// Does what a COM client does: Example.exe server service user password [sql [values...]]
using System;
using System.Linq;
using Gateway.Client;

public static class Example
{
    public static void Main(string[] args)
    {
        AppServerBridge bridge = new AppServerBridge();
        // args[0] is the server as host:port and args[1] the service name; with fewer than four
        // arguments the missing index throws IndexOutOfRangeException before anything is printed.
        bridge.Set_Appserver(args[0], args[1]);
        object data;
        string error;
        int result = bridge.ProgramLogin(new object[] { args[2], args[3] }, out data, out error);
        // The error text is printed only for result 1; any other nonzero result prints just the
        // number.
        Console.WriteLine("ProgramLogin: " + result + (result == 1 ? " " + error : ""));
        if (result == 0)
        {
            Console.WriteLine("BuscarFechaServidor: " + bridge.BuscarFechaServidor());
            if (args.Length > 4)
            {
                // Every argument from index 4 on is sent as a string: the first is the SQL and the
                // rest fill its ? markers in order. On 0, data holds one object[] per row.
                if (bridge.EjecutarSQL(args.Skip(4).ToArray<object>(), out data, out error) == 0)
                {
                    foreach (object[] row in (object[])data)
                    {
                        Console.WriteLine(string.Join(" | ", row));
                    }
                }
                else
                {
                    Console.WriteLine(error);
                }
            }
        }
        bridge.Dispose();
    }
}
