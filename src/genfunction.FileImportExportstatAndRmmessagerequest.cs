/*
 * Two query methods that each take a shared ldclasslibrary context, use its open Oracle connection
 * to fill a DataTable, and report results through its gcErrormessage field. FileImportExportstat
 * builds its SELECT entirely from StringTable fragments plus a start and end date, choosing
 * fragments by the tnTransactiondate flag. Rmmessagerequest selects a fixed column list from
 * TMESSAGEREQUESTLOG joined to SYDEALER, adds a branch and dealer-code filter from the context's
 * arrays, and binds the firm number as a parameter. Both need the connection open on entry and
 * stop when running as a 32-bit process on a 64-bit OS. Their finally blocks dispose the adapter
 * and the connection and set both context fields to null, so the context needs a new connection
 * before each call.
 */
using System;
using System.Globalization;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.VisualBasic;
using Oracle.ManagedDataAccess.Client;
using Ldcommon;
using EmbeddedAssets;


namespace genericfunctions
{
    #region "Generic Functions"
    public partial class genfunction : BLL.BllDisposable
    {
        #region "FILE IMPORT EXPORT STATUS"
        /// <summary>
        /// Returns the filled table, or null when the process check fails, the connection is not
        /// open, or any step throws; in every case gcErrormessage describes the outcome and the
        /// connection is disposed on exit.
        /// </summary>
        public DataTable FileImportExportstat(int tnTransactiondate, DateTime tdStartdate, DateTime tdEnddate, ldclasslibrary loLdcommon)
        {
            // Declared outside the try so the catch block can pass however much of the command was
            // built to the error log.
            string lcCmdString = string.Empty;

            try
            {
                #region "IF 32 Bit Machine"
                // Environment.Is64BitProcess will return false in 32 Bit machine
                if (Environment.Is64BitOperatingSystem == true)
                {
                    // A 32-bit process on a 64-bit OS gets StringTable message 1 and a null
                    // result; on a 32-bit OS the check is skipped. The finally block still runs
                    // after this return and disposes the connection.
                    if (Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = StringTable.GetString(1);
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }

                        return null;
                    }
                }
                #endregion  "IF 32 Bit Machine"

                // The connection must already be open, because this method never opens it.
                // Returning here still reaches finally, so an unopened connection is also disposed
                // and gcConn cleared.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = StringTable.GetString(122);
                    return null;
                }

                DataTable loDatatable = new DataTable();

                // The base SELECT is these StringTable entries joined in array order; reordering
                // the array changes the SQL text.
                int[] laSelectparts = { 487684, 487830, 487947, 488064, 488181, 488290, 488415, 488549, 488662, 488775, 488892, 489009, 489130, 489264, 489387, 489502, 489593 };
                foreach (int lnPart in laSelectparts)
                {
                    lcCmdString += StringTable.GetString(lnPart);
                }

                // Dates are formatted with InvariantCulture so the text placed in the SQL does not
                // depend on the machine's regional settings; each date sits between a StringTable
                // prefix and lcDateclose.
                string lcDateformat = StringTable.GetString(17069);
                string lcDateclose = StringTable.GetString(126583);
                // A value of 1 picks one pair of date-condition fragments; any other value,
                // including 0 or a negative number, picks the other pair. Both pairs take
                // tdStartdate first, then tdEnddate.
                if (tnTransactiondate == 1)
                {
                    lcCmdString = lcCmdString + StringTable.GetString(489753) + tdStartdate.ToString(lcDateformat, CultureInfo.InvariantCulture) + lcDateclose;
                    lcCmdString = lcCmdString + StringTable.GetString(489887) + tdEnddate.ToString(lcDateformat, CultureInfo.InvariantCulture) + lcDateclose;
                }
                else
                {
                    lcCmdString = lcCmdString + StringTable.GetString(490021) + tdStartdate.ToString(lcDateformat, CultureInfo.InvariantCulture) + lcDateclose;
                    lcCmdString = lcCmdString + StringTable.GetString(490140) + tdEnddate.ToString(lcDateformat, CultureInfo.InvariantCulture) + lcDateclose;
                }

                lcCmdString += StringTable.GetString(155477);
                // The same flag chooses this trailing fragment, so it always switches together
                // with the date fragments above.
                lcCmdString += StringTable.GetString(tnTransactiondate == 1 ? 490259 : 490305);
                lcCmdString += StringTable.GetString(490282);

                // The adapter is stored on the shared context, which lets the finally block
                // dispose it on every exit path.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcCmdString, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loDatatable);
                // On success gcErrormessage holds the row count rather than an error, so callers
                // read it for both outcomes.
                loLdcommon.gcErrormessage = "No of records found in source :" + loDatatable.Rows.Count;

                // Closed here, then disposed and set to null again in finally.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                lcCmdString = null;
                return loDatatable;
            }
            catch (Exception ex)
            {
                int lnError = 0;
                if (Regex.IsMatch(ex.StackTrace, "line"))
                {
                    if (Regex.Match(ex.StackTrace, "line").Index > 0)
                    {
                        int.TryParse(Regex.Match(ex.StackTrace, @":line (\d+)").Groups[1].Value, out lnError);
                    }
                }

                // MethodBase.GetCurrentMethod() here reports the method that runs this catch
                // block.
                loLdcommon.gcErrormessage = "ERROR: " + ex.Message + Environment.NewLine + "Error Function :" + MethodBase.GetCurrentMethod().Name + ", Line No: " + lnError.ToString();

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                // The partly built command text is logged together with the stack trace, the firm
                // number and the user id joined directly to the login IP address.
                loLdcommon.WriteToErrorLog(StringTable.GetString(490330), ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcCmdString);
                return null;
            }
            finally
            {
                // Runs after every return above, so the context never keeps the adapter or the
                // connection once this method ends.
                if (loLdcommon.moDataadapter != null)
                {
                    loLdcommon.moDataadapter.Dispose();
                }
                loLdcommon.moDataadapter = null;
                // The passed-in connection is disposed here, so a reused context needs a new
                // connection assigned before its next query.
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
        #endregion "FILE IMPORT EXPORT STATUS"

        #region "MESSAGE REQUEST LOG"
        /// <summary>
        /// Returns TMESSAGEREQUESTLOG rows for the context's firm, narrowed by branch and dealer
        /// codes according to the user's branch settings, or null on the same failures as
        /// FileImportExportstat.
        /// </summary>
        public DataTable Rmmessagerequest(string tcStatus, ldclasslibrary loLdcommon)
        {
            // Declared before the try so the error log receives the command text, which is still
            // empty if the failure happens while the filter is being built.
            string lcCmdString = string.Empty;

            #region "try-catch" 

            try
            {

                #region "IF 32 Bit Machine"
                // Environment.Is64BitProcess will return false in 32 Bit machine
                if (Environment.Is64BitOperatingSystem == true)
                {

                    // Same 32-bit guard as in FileImportExportstat; the finally block still
                    // disposes the connection after this return.
                    if (Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = StringTable.GetString(1);
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }

                        return null;
                    }
                }

                #endregion  "IF 32 Bit Machine"

                // An unopened connection yields StringTable message 122 and a null result.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = StringTable.GetString(122);
                    return null;
                }

                DataTable loDatatable = new DataTable();

                // Condition added for branch security
                string lcBranchidfilter = string.Empty;
                // The filter is added only when gcBranchid begins with "0"; otherwise
                // lcBranchidfilter stays empty and rows from every branch of the firm are
                // returned. An empty gcBranchid makes Substring throw, which the catch block
                // handles.
                if (loLdcommon.gcBranchid.Substring(0, 1) == "0")
                {
                    if (loLdcommon.gcBranchid != "10100")
                    {
                        // When gnSubho is 1 the filter uses the list of branches in gaSubbranchho;
                        // any other value compares against the single gcBranchcode.
                        if (loLdcommon.gnSubho == 1)
                        {
                            int i = 0;

                            lcBranchidfilter = " AND TMESSAGEREQUESTLOG.CBRANCHID IN (";

                            // Each entry is quoted after EscapeSqlText, and a comma follows only
                            // if the next entry is non-blank. A blank next entry closes the list
                            // and stops the loop, so entries after it are ignored. Example:
                            // {"B1","B2"," ","B4"} gives IN ('B1','B2'). Reaching the last element
                            // also closes the list.
                            for (i = 0; i <= loLdcommon.gaSubbranchho.Length - 1; i++)
                            {
                                lcBranchidfilter = lcBranchidfilter + "'" + EscapeSqlText(loLdcommon.gaSubbranchho[i]) + "'";

                                if (i + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                {
                                    if (loLdcommon.gaSubbranchho[i + 1].Trim() != "")
                                    {
                                        lcBranchidfilter = lcBranchidfilter + ",";
                                    }
                                    else
                                    {
                                        lcBranchidfilter = lcBranchidfilter + ")";
                                        break;
                                    }
                                }
                                else
                                {
                                    lcBranchidfilter = lcBranchidfilter + ")";
                                }
                            }

                            // If any one of these seven flags is 1, a dealer-code condition is
                            // built from gaSubbranchcode using the same list rules as the branch
                            // list.
                            if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1)
                            {
                                i = 0;

                                lcBranchidfilter = lcBranchidfilter + " AND TMESSAGEREQUESTLOG.CDEALERCODE IN (";
                                for (i = 0; i <= loLdcommon.gaSubbranchcode.Length - 1; i++)
                                {
                                    // Every branch of this chain appends the same quoted, escaped
                                    // code, so which flag is set does not change the resulting
                                    // text.
                                    if (loLdcommon.gnFamilyfilter == 1)
                                    {
                                        lcBranchidfilter = lcBranchidfilter + "'" + EscapeSqlText(loLdcommon.gaSubbranchcode[i]) + "'";
                                    }
                                    else if (loLdcommon.gnSubFamilyfilter == 1)
                                    {
                                        lcBranchidfilter = lcBranchidfilter + "'" + EscapeSqlText(loLdcommon.gaSubbranchcode[i]) + "'";
                                    }
                                    else if (loLdcommon.gnDealerfilter == 1)
                                    {
                                        lcBranchidfilter = lcBranchidfilter + "'" + EscapeSqlText(loLdcommon.gaSubbranchcode[i]) + "'";
                                    }
                                    else if (loLdcommon.gnCurDealerfilter == 1)
                                    {
                                        lcBranchidfilter = lcBranchidfilter + "'" + EscapeSqlText(loLdcommon.gaSubbranchcode[i]) + "'";
                                    }
                                    else if (loLdcommon.gnTeamleaderfilter == 1)
                                    {
                                        lcBranchidfilter = lcBranchidfilter + "'" + EscapeSqlText(loLdcommon.gaSubbranchcode[i]) + "'";
                                    }
                                    else if (loLdcommon.gnIntroducerfilter == 1)
                                    {
                                        lcBranchidfilter = lcBranchidfilter + "'" + EscapeSqlText(loLdcommon.gaSubbranchcode[i]) + "'";
                                    }
                                    else
                                    {
                                        lcBranchidfilter = lcBranchidfilter + "'" + EscapeSqlText(loLdcommon.gaSubbranchcode[i]) + "'";
                                    }

                                    // As with the branch list, a blank following entry ends the
                                    // list with ')' and stops the loop; the final element also
                                    // closes it.
                                    if (i + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchcode[i + 1].Trim() != "")
                                        {
                                            lcBranchidfilter = lcBranchidfilter + ",";
                                        }
                                        else
                                        {
                                            lcBranchidfilter = lcBranchidfilter + ")";
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        lcBranchidfilter = lcBranchidfilter + ")";
                                    }
                                }
                            }
                        }
                        else
                        {
                            // The single-branch case compares with gcBranchcode, not gcBranchid.
                            lcBranchidfilter = " AND TMESSAGEREQUESTLOG.CBRANCHID = '" + EscapeSqlText(loLdcommon.gcBranchcode) + "'";
                        }
                    }

                }

               // The branch filter sits between two copies of StringTable fragment 15175, and
               // three more fragments finish the statement. Only the firm number is a bind
               // parameter; branch and dealer codes are placed inline as escaped literals.
               // CCANVASSERFIRSTNAME is always returned as an empty string.
               lcCmdString = " SELECT CFIRMNUMBER ,VFIRMHO ,CSELECT ,CBRANCHID ,CREQUEST_ID ,CTYPE ,CSNAME ,CADDRESS1 ,CADDRESS2 ,CCITY ,CDISTRICT ,CSTATE ,CCOUNTRY ,CPINCODE ,CTELRES ,CTELOUT ,COFFICE_FAX ,CMOBILE ,COFFICE_EMAIL ,CRLATIONSHIP ,CREMARKS ,CASSIGNTO ,CREQSTATUS ,CERRORNUMBER ,CERRORDESCRIPTION ,NADVANCEPAY ,COLDREQUEST_ID ,DREQUESTDT ,CBRANCH ,CMESAPPLYFOR ,CATTENDBY ,DREQUEST_DATE ,DREQUEST_TIME ,DSRN_ISSUEDATE ,CWEEKLYOFF ,DMARRIAGEDT ,CFAMILYTYPE ,CLASTENTRYBY ,DLASTENTRYDT ,CLASTMODIFIEDBY ,DLASTMODIFIEDDT ,CLANGUAGECODE ,CTEL_OFFICE_COUNTRYCODE ,CTEL_OFFICE_AREACODE ,CTEL_OFFICE_NO ,CTEL_RESIDENCECOUNTRYCODE ,CTEL_RESIDENCE_AREACODE ,CTEL_RESIDENCE_NO ,CTEL_MOBILE_COUNTRYCODE ,CTEL_MOBILE_AREACODE ,CTEL_MOBILE_NO ,CPAGER_COUNTRYCODE ,CPAGER_AREACODE ,CPAGER_NO ,CCANVASSERCODE ,'' AS CCANVASSERFIRSTNAME ,CCANVASSERSURNAME ,CMESCODE ,CMESSENGERNAME ,CREGISTERCODE ,CREGISTERNAME ,CDEALERCODE ,CDEALERNAME ,CDEALER_SURNAME ,NADJUSTABLE_ADVANCE ,NADVANCE_IOU ,NADJUSTABLE_CASH ,NCASH_IOU ,NRECOVERY_AMOUNT ,CBANK_COUNTRYCODE ,CBANK_STATECODE ,CBANK_CITYCODE ,CBANK_CODE ,CBANK_NAME ,CBANK_COUNTRYNAME ,CBANK_STATENAME ,CBANK_CITYNAME ,CBANKBRANCHCODE ,CBANKBRANCHNAME ,CBANK_ACCOUNTNO ,CBANK_SIGNATORYTYPE ,CBANK_SIGNATORYNAME ,CEBANK_SIGNATORYNAME ,CACCOUNT_ADDRESS_1 ,CACCOUNT_ADDRESS_2 ,CCOUNTRYCODE ,CCOUNTRYNAME ,CSTATECODE ,CSTATENAME ,CCITYCODE ,CCITYNAME ,CPINCODE ,CSRN_SENTADD ,CSRN_COURIERNO ,DSRN_COURIER_DATE ,CSRN_COURIERNAME ,CSRN_ADDRESS1 ,CSRN_ADDRESS2 ,CSRN_COUNTRYCODE ,CSRN_COUNTRYNAME ,CSRN_STATECODE ,CSRN_STATENAME ,CSRN_CITYCODE ,CSRN_CITYNAME ,CSRN_PINCODE ,CSRN_PHONE_NO ,CBOOK_SENTADD ,CBOOK_COURIERNO ,DBOOK_COURIER_DATE ,CBOOK_COURIERNAME ,CBOOK_ADDRESS1 ,CBOOK_ADDRESS2 ,CBOOK_COUNTRYCODE ,CBOOK_COUNTRYNAME ,CBOOK_STATECODE ,CBOOK_STATENAME ,CBOOK_CITYCODE ,CBOOK_CITYNAME ,CBOOK_PINCODE ,CBOOK_PHONE_NO ,CANEXBOOK_SENTADD ,CANEXBOOK_COURIERNO ,DANEXBOOK_COURIER_DATE ,CANEXBOOK_COURIERNAME ,CANEXBOOK_ADDRESS1 ,CANEXBOOK_ADDRESS2 ,CANEXBOOK_COUNTRYCODE ,CANEXBOOK_COUNTRYNAME ,CANEXBOOK_STATECODE ,CANEXBOOK_STATENAME ,CANEXBOOK_CITYCODE ,CANEXBOOK_CITYNAME ,CANEXBOOK_PINCODE ,CANEXBOOK_PHONE_NO ,CRANKNAME ,CMOBILENO ,CEMAILADDRESS " +
                                " FROM TMESSAGEREQUESTLOG "
                                + " LEFT OUTER JOIN SYDEALER ON TMESSAGEREQUESTLOG.CFIRMNUMBER = SYDEALER.CFIRMNUMBER AND TMESSAGEREQUESTLOG.CDEALERCODE = SYDEALER.CDEALERCODE "
                                + " WHERE TMESSAGEREQUESTLOG.CFIRMNUMBER = :cfirmnumber"
                                + StringTable.GetString(15175) + lcBranchidfilter + StringTable.GetString(15175)
                                + StringTable.GetString(493580) + StringTable.GetString(493695) + StringTable.GetString(493818);

                loLdcommon.moDataadapter = new OracleDataAdapter(lcCmdString, loLdcommon.gcConn);
                // ODP.NET binds parameters by position unless BindByName is set; setting it makes
                // the ':cfirmnumber' placeholder match the parameter by its name.
                loLdcommon.moDataadapter.SelectCommand.BindByName = true;
                // A null firm number is sent as DBNull.Value, so the equality test on CFIRMNUMBER
                // matches no rows instead of failing on a null parameter value.
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("cfirmnumber", (object)loLdcommon.gcFirmnumber ?? DBNull.Value));

                // Fill adds the returned rows to loDatatable; its returned count is kept in
                // lnFilltable, but the message below uses Rows.Count.
                int lnFilltable = loLdcommon.moDataadapter.Fill(loDatatable);
                loLdcommon.gcErrormessage = "No of records found in source :" + loDatatable.Rows.Count;


                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                lcCmdString = null;
                return loDatatable;

            }
            catch (Exception ex)
            {

                int lnError = 0;
                // The failing line number is extracted the same way as in FileImportExportstat and
                // stays 0 when the stack trace has no line information.
                if (Regex.IsMatch(ex.StackTrace, "line"))
                {
                    if (Regex.Match(ex.StackTrace, "line").Index > 0)
                    {
                        int.TryParse(Regex.Match(ex.StackTrace, @":line (\d+)").Groups[1].Value, out lnError);
                    }
                }

                loLdcommon.gcErrormessage = "ERROR: " + ex.Message + Environment.NewLine + "Error Function :" + MethodBase.GetCurrentMethod().Name + ", Line No: " + lnError.ToString();

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                // The log source here is the literal "genfunction.CS", whereas
                // FileImportExportstat takes its source text from StringTable.
                loLdcommon.WriteToErrorLog("genfunction.CS", ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcCmdString);
                return null;

            }
            
            finally
            {
                // Disposes the adapter and the connection and clears both fields after every path,
                // including the early returns.
                if (loLdcommon.moDataadapter != null)
                {
                    loLdcommon.moDataadapter.Dispose();
                }
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }

            #endregion "try-catch"
        }

        #endregion "MESSAGE REQUEST LOG"

    }
    #endregion "Generic Functions"

}
