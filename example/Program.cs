// Calls getTipoftheday as the back-office programs do: an ldclasslibrary holding an open connection.
// The connection string (Npgsql's form, to PostgreSQL standing in for Oracle) comes from GENFUNC_CONNECTION.
using System;
using Oracle.ManagedDataAccess.Client;

var loConn = new OracleConnection(Environment.GetEnvironmentVariable("GENFUNC_CONNECTION")
                                  ?? "Host=localhost;Port=5432;Username=postgres;Password=postgres;Database=genfunc");
loConn.Open();
var loLdcommon = new Ldcommon.ldclasslibrary
{
    gcConn = loConn,
    gcFirmnumber = "1",
    gcUserid = "ADMIN",
    gcBranchid = "HO",
    gcFinancialyear = "2024-2025",
    gnFinancialyear = 2024,
};
string lcTip = new genericfunctions.genfunction().getTipoftheday(loLdcommon);
Console.WriteLine(lcTip ?? loLdcommon.gcErrormessage);
