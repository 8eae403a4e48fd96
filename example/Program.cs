// Does the part of the desktop program that loads KNmRtranBD.KNmRtran through COM:
// Example.exe host:port service user
using System;
using KNmRtranBD;

namespace KNmRtranBD.Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            KNmRtran lvRtran = new KNmRtran();
            IKNmRtran lvCliente = lvRtran;
            Midas.IAppServer lvProveedor = lvRtran;

            // The first two arguments are host:port and the service name; the client is pointed at
            // the server before any other call.
            lvCliente.Set_Appserver(args[0], args[1]);

            object lvDataOut;
            string lvError;
            // The user from the third argument is the only element sent; the line below prints the
            // code, the out array joined by commas and the error text.
            int lnResult = lvCliente.ProgramLogin(new object[] { args[2] }, out lvDataOut, out lvError);
            Console.WriteLine("ProgramLogin: " + lnResult + " " + string.Join(",", (object[])lvDataOut) + " " + lvError);

            int lnErrors;
            object lvOwner = "";
            // Both records go to provider "Empleados", and the same lvOwner is passed by ref to
            // every provider call.
            lvProveedor.AS_ApplyUpdates("Empleados", "1;Ana", 0, out lnErrors, ref lvOwner);
            lvProveedor.AS_ApplyUpdates("Empleados", "2;Luis", 0, out lnErrors, ref lvOwner);

            int lnRecs;
            object lvParams = DBNull.Value;
            // Count -1 asks for every record, and Params starts as DBNull.Value.
            object lvRecords = lvProveedor.AS_GetRecords("Empleados", -1, out lnRecs, 0, "", ref lvParams, ref lvOwner);
            Console.WriteLine("AS_GetRecords: " + lnRecs + " registros");
            Console.WriteLine(lvRecords);

            Console.WriteLine("BuscarFechaServidor: " + lvCliente.BuscarFechaServidor());

            // The SQL text comes first, and the next two elements are the values for @p1 and @p2.
            lnResult = lvCliente.EjecutarSQL(new object[] { "SELECT @p1 || ' ' || @p2", "Hola", args[2] }, out lvDataOut, out lvError);
            Console.WriteLine("EjecutarSQL: " + lnResult + " " + string.Join(",", (object[])lvDataOut) + " " + lvError);

            lvRtran.Dispose();
        }
    }
}
