using System;
using System.Data;
using Oracle.ManagedDataAccess.Client;

namespace LdAddon
{
    // The add-on reads of the caller's session: exchange parameters and the settlement master.
    // Each sets gcErrormessage to a text starting "OK" on success, as the callers test.
    public class ldclasslibrary
    {
        // tcSelect is either a whole SELECT statement (run as given) or the code of an exchange parameter
        // (e.g. "GENRACC"), read from exchange_parameter for the login's firm and, with tnWhereclauses = 1,
        // for the exchange tcExchangecode; its value is in the column EXCPARVAL. The result is named tcTablename.
        // No row is an error, as the callers read the first row.
        public DataTable getExchangeparameter(int tnWhereclauses, int tnAccessall, string tcSelect, string tcAccessname, string tcBackend,
                                              string tcTablename, string tcExchangecode, string tcExchangeoperation, Ldcommon.ldclasslibrary loLdcommon)
        {
            // A blank tcTablename still gives the result a name, so the returned table never has
            // an empty TableName.
            DataTable loResult = new DataTable(string.IsNullOrWhiteSpace(tcTablename) ? "Exchangeparameter" : tcTablename);
            string lcSql = string.Empty;
            try
            {
                OracleCommand loCommand;
                // The test ignores leading blanks and case, so " Select ..." runs as a statement.
                // Any code that begins with "select" is taken as a statement too. A null tcSelect
                // throws here, and the catch returns null.
                if (tcSelect.TrimStart().StartsWith("select", StringComparison.OrdinalIgnoreCase))
                {
                    // A statement given whole is run with no bind parameters. tnWhereclauses and
                    // tcExchangecode play no part on this path.
                    lcSql = tcSelect;
                    loCommand = new OracleCommand(lcSql, loLdcommon.gcConn);
                }
                else
                {
                    // EXCHANGE_CODE is selected so the rows can be told apart when tnWhereclauses
                    // is not 1 and the code is set for several exchanges.
                    lcSql = "SELECT EXCHANGE_CODE, EXCPARCOD, EXCPARVAL FROM EXCHANGE_PARAMETER WHERE FIRMNUMBER = :FIRMNUMBER AND EXCPARCOD = :EXCPARCOD";
                    if (tnWhereclauses == 1)
                    {
                        lcSql = lcSql + " AND EXCHANGE_CODE = :EXCHANGE_CODE";
                    }
                    loCommand = new OracleCommand(lcSql, loLdcommon.gcConn);
                    // ODP.NET binds by position unless BindByName is set. With it set, the order
                    // of the Parameters.Add calls need not follow the placeholders.
                    loCommand.BindByName = true;
                    loCommand.Parameters.Add(new OracleParameter("FIRMNUMBER", loLdcommon.gcFirmnumber));
                    loCommand.Parameters.Add(new OracleParameter("EXCPARCOD", tcSelect.Trim()));
                    // This test matches the one that adds the clause, so the EXCHANGE_CODE
                    // placeholder and its parameter are always present together.
                    if (tnWhereclauses == 1)
                        loCommand.Parameters.Add(new OracleParameter("EXCHANGE_CODE", (tcExchangecode ?? string.Empty).Trim()));
                }
                // With a blank tcAccessname the text reads "Exchange parameter not defined for
                // exchange X (Y)". Otherwise the name sits after "parameter".
                return Read(loCommand, loResult, "Exchange parameter " + (string.IsNullOrWhiteSpace(tcAccessname) ? "" : tcAccessname.Trim() + " ")
                    + "not defined for exchange " + tcExchangecode + " (" + tcExchangeoperation + ")", loLdcommon);
            }
            catch (Exception ex)
            {
                // A failure returns null, while a missing row returns an empty table. Callers must
                // test for null before they read Rows.
                loLdcommon.gcErrormessage = "Error while reading the exchange parameters: " + ex.Message;
                loLdcommon.WriteToErrorLog("LdAddon-getExchangeparameter", ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcSql);
                return null;
            }
        }

        // Mode 5, the one its callers use: the settlement tnSettlement of the book type tcBooktypecode of the exchange,
        // for the login's firm, from settlement_master. A settlement that is not there is an error, as the callers go on
        // only with "OK".
        public DataTable getSettlementmaster(int tnDatasessionid, int tnMode, string tcExchangecode, string tcBooktypecode, int tnSettlement,
                                             DateTime tdDate, Ldcommon.ldclasslibrary loLdcommon)
        {
            DataTable loResult = new DataTable("Settlementmaster");
            string lcSql = "SELECT FIRMNUMBER, EXCHANGE_CODE, BOOKTYPE_CODE, SETTLEMENT_NO, START_DATE, END_DATE, PAYIN_DATE, PAYOUT_DATE, AUCTION_FLAG"
                         + " FROM SETTLEMENT_MASTER WHERE FIRMNUMBER = :FIRMNUMBER AND EXCHANGE_CODE = :EXCHANGE_CODE"
                         + " AND BOOKTYPE_CODE = :BOOKTYPE_CODE AND SETTLEMENT_NO = :SETTLEMENT_NO";
            try
            {
                // Any mode other than 5 returns the empty, named table. Its message does not start
                // with "OK", so a caller that tests for "OK" stops there.
                if (tnMode != 5)
                {
                    loLdcommon.gcErrormessage = "Settlement master: mode " + tnMode + " is not supported";
                    return loResult;
                }
                OracleCommand loCommand = new OracleCommand(lcSql, loLdcommon.gcConn);
                loCommand.BindByName = true;
                loCommand.Parameters.Add(new OracleParameter("FIRMNUMBER", loLdcommon.gcFirmnumber));
                // Both codes are trimmed before binding. A null code binds an empty string, which
                // Oracle treats as NULL, so no settlement matches.
                loCommand.Parameters.Add(new OracleParameter("EXCHANGE_CODE", (tcExchangecode ?? string.Empty).Trim()));
                loCommand.Parameters.Add(new OracleParameter("BOOKTYPE_CODE", (tcBooktypecode ?? string.Empty).Trim()));
                loCommand.Parameters.Add(new OracleParameter("SETTLEMENT_NO", tnSettlement));
                return Read(loCommand, loResult, "Settlement " + (tcBooktypecode ?? string.Empty).Trim() + " " + tnSettlement
                    + " of exchange " + tcExchangecode + " is not in the settlement master", loLdcommon);
            }
            catch (Exception ex)
            {
                // Here null means the read failed. An unsupported mode or a missing settlement
                // instead returns a table with no rows.
                loLdcommon.gcErrormessage = "Error while reading the settlement master: " + ex.Message;
                loLdcommon.WriteToErrorLog("LdAddon-getSettlementmaster", ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcSql);
                return null;
            }
        }

        // Fills toResult from toCommand; gcErrormessage is "OK", or tcMissing when no row came back.
        private static DataTable Read(OracleCommand toCommand, DataTable toResult, string tcMissing, Ldcommon.ldclasslibrary loLdcommon)
        {
            // The command is disposed once Fill is done, so it cannot be reused. Fill leaves an
            // open connection open and closes only a connection that it opened itself.
            using (toCommand)
            using (OracleDataAdapter loAdapter = new OracleDataAdapter(toCommand))
            {
                loAdapter.Fill(toResult);
            }
            // Only the row count is tested. Two or more rows still give "OK", and the callers use
            // the first.
            loLdcommon.gcErrormessage = toResult.Rows.Count == 0 ? tcMissing : "OK";
            return toResult;
        }
    }
}
