/*
 * Builds and runs an Oracle query that returns agreement rows for one firm within a date range,
 * optionally narrowed by client code and status, and hands them back as a DataTable. getIpvDetails
 * uses the connection held on the ldclasslibrary object and builds a branch filter from that
 * object's settings. It appends a query body read piece by piece from StringTable, then fills the
 * table through a data adapter also stored on that object. Afterwards it disposes the connection
 * and adapter and sets both to null, so each call needs a freshly opened connection. Failures show
 * up as a null return with the reason in gcErrormessage.
 */
namespace genericfunctions {
using BLL;
using EmbeddedAssets;
using Ldcommon;
using Microsoft.VisualBasic.CompilerServices;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;

public partial class genfunction : BllDisposable {
  public DataTable getIpvDetails(ldclasslibrary loLdcommon, DateTime tdStartDate, DateTime tdEndDate, string tcClientCode, string tcStatus) {
      string lcSqlQuery = string.Empty;
      DataTable loDatatable = new DataTable();
      try {
          // The method never opens the connection itself, so the caller must open it first.
          // Returning here still runs the finally block, which disposes the connection and sets it
          // to null.
          if (loLdcommon.gcConn.State != ConnectionState.Open) {
              loLdcommon.gcErrormessage = "Database engine is not connected.";
              return null;
          }
          // A 32-bit process on a 64-bit operating system is refused. The connection is closed
          // here, and finally then disposes it.
          if (System.Environment.Is64BitOperatingSystem && !System.Environment.Is64BitProcess) {
              loLdcommon.gcErrormessage = "You cannot use X86 version on X64 operating systems. Please change settings with 64 bit option.";
              if (loLdcommon.gcConn.State == ConnectionState.Open) {
                  loLdcommon.gcConn.Close();
              }
              return null;
          }
          string lcSubbranchSns = string.Empty;
          // The branch filter is built only when the branch id starts with "H" and is not exactly
          // "HOB". Otherwise lcSubbranchSns stays empty and nothing follows the firm-number
          // fragment. An empty branch id makes Substring throw, which the catch turns into a null
          // return.
          if (loLdcommon.gcBranchid.Substring(0, 1) == "H" && Operators.CompareString(loLdcommon.gcBranchid, "HOB", false) != 0) {
              if (loLdcommon.gnSubho == 1) {
                  int i = 0;
                  // The inline list of comparisons is used when there are at most 75 sub-branches,
                  // or when individual login is set. Otherwise the else branch supplies a SELECT
                  // text instead.
                  if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1) {
                      lcSubbranchSns = StringTable.GetString(340);
                      // Each code becomes one comparison, joined by a separator fragment from
                      // StringTable. A ")" is added after the last element, or as soon as the next
                      // entry is blank, and the loop then stops. For {"B1","B2",""}, clauses for
                      // B1 and B2 are written, ")" follows B2, and the blank entry is skipped.
                      for (i = 0; i <= (loLdcommon.gaSubbranchho.Length - 1); i++) {
                          lcSubbranchSns = lcSubbranchSns + " AX.CR_BRANCH_CODE = '";
                          lcSubbranchSns = lcSubbranchSns + loLdcommon.gaSubbranchho[i];
                          lcSubbranchSns = lcSubbranchSns + '\'';
                          if ((i + 1) <= (loLdcommon.gaSubbranchho.Length - 1)) {
                              if (Operators.CompareString(loLdcommon.gaSubbranchho[i + 1].Trim(), string.Empty, false) != 0) {
                                  lcSubbranchSns = lcSubbranchSns + StringTable.GetString(391);
                              } else {
                                  lcSubbranchSns = lcSubbranchSns + ")";
                                  break;
                              }
                          } else {
                              lcSubbranchSns = lcSubbranchSns + ")";
                          }
                      }
                      // A second group over gaSubbranchcode is added when any listed flag is set.
                      // The column compared is chosen by the first flag found, checked in this
                      // order: family, sub-family, dealer, current dealer, team leader,
                      // introducer. The relationship flag has no branch of its own, so with only
                      // that flag set the codes are compared against AX.CR_BRANCH_CODE.
                      if ((((loLdcommon.gnFamilyfilter == 1) | (loLdcommon.gnSubFamilyfilter == 1)) | (loLdcommon.gnDealerfilter == 1)) | (loLdcommon.gnTeamleaderfilter == 1) | (loLdcommon.gnIntroducerfilter == 1) | (loLdcommon.gnRelationshipfilter == 1) | (loLdcommon.gnCurDealerfilter == 1)) {
                          i = 0;
                          lcSubbranchSns = lcSubbranchSns + StringTable.GetString(340);
                          for (i = 0; i <= (loLdcommon.gaSubbranchcode.Length - 1); i++) {
                              if ((loLdcommon.gnFamilyfilter == 1) == true) {
                                  lcSubbranchSns = lcSubbranchSns + " AX.CR_ALLOTMENT_BRANCH_CODE = '";
                                  lcSubbranchSns = lcSubbranchSns + loLdcommon.gaSubbranchcode[i];
                                  lcSubbranchSns = lcSubbranchSns + '\'';
                              } else if ((loLdcommon.gnSubFamilyfilter == 1) == true) {
                                  lcSubbranchSns = lcSubbranchSns + " AX.CR_SUB_FAMILY_CODE = '";
                                  lcSubbranchSns = lcSubbranchSns + loLdcommon.gaSubbranchcode[i];
                                  lcSubbranchSns = lcSubbranchSns + '\'';
                              } else if ((loLdcommon.gnDealerfilter == 1) == true) {
                                  lcSubbranchSns = lcSubbranchSns + " AX.DN_DISTCODE = '";
                                  lcSubbranchSns = lcSubbranchSns + loLdcommon.gaSubbranchcode[i];
                                  lcSubbranchSns = lcSubbranchSns + '\'';
                              } else if ((loLdcommon.gnCurDealerfilter == 1) == true) {
                                  lcSubbranchSns = lcSubbranchSns + " AX.DN_SUB_DIST_CODE = '";
                                  lcSubbranchSns = lcSubbranchSns + loLdcommon.gaSubbranchcode[i];
                                  lcSubbranchSns = lcSubbranchSns + '\'';
                              } else if ((loLdcommon.gnTeamleaderfilter == 1) == true) {
                                  lcSubbranchSns = lcSubbranchSns + " AXI_TEAM_LIST.AM_DIST_CODE = '";
                                  lcSubbranchSns = lcSubbranchSns + loLdcommon.gaSubbranchcode[i];
                                  lcSubbranchSns = lcSubbranchSns + '\'';
                              } else if ((loLdcommon.gnIntroducerfilter == 1) == true) {
                                  lcSubbranchSns = lcSubbranchSns + " Cx.CR_INTRO_CODE = '";
                                  lcSubbranchSns = lcSubbranchSns + loLdcommon.gaSubbranchcode[i];
                                  lcSubbranchSns = lcSubbranchSns + '\'';
                              } else {
                                  lcSubbranchSns = lcSubbranchSns + " AX.CR_BRANCH_CODE = '";
                                  lcSubbranchSns = lcSubbranchSns + loLdcommon.gaSubbranchcode[i];
                                  lcSubbranchSns = lcSubbranchSns + '\'';
                              }
                              if ((i + 1) <= (loLdcommon.gaSubbranchcode.Length - 1)) {
                                  if (Operators.CompareString(loLdcommon.gaSubbranchcode[i + 1].Trim(), string.Empty, false) != 0) {
                                      lcSubbranchSns = lcSubbranchSns + StringTable.GetString(391);
                                  } else {
                                      lcSubbranchSns = lcSubbranchSns + ")";
                                      break;
                                  }
                              } else {
                                  lcSubbranchSns = lcSubbranchSns + ")";
                              }
                          }
                      }
                  } else {
                      // This standalone SELECT is built from the firm number and user id. It is
                      // appended as-is after the firm-number fragment, in place of the inline
                      // list.
                      lcSubbranchSns = "SELECT SUB_BRANCH_CODE FROM (SELECT SUB_BRANCH_CODE, RA.RELATIONSHIP_CODE,RELATIONSHIP_NAME FROM BRANCH_MASTER A LEFT JOIN DEALER_MASTER B ON A.BRANCH_CODE=B.BRANCH_CODE LEFT JOIN RELATIONSHIP_MASTER RA ON RA.RELATIONSHIP_CODE = B.RELATIONSHIP_CODE " + " WHERE A.FIRM_NUMBER = '" + loLdcommon.gcFirmnumber + '\'' + " AND USER_ID = '" + loLdcommon.gcUserid + '\'' + " UNION " + "SELECT '' AS SUB_BRANCH_CODE,'' AS RELATIONSHIP_CODE,'' AS RELATIONSHIP_NAME FROM DUAL) ORDER BY RELATIONSHIP_CODE";
                  }
              } else {
                  // When gnSubho is not 1, the filter is a SELECT of the single branch
                  // gcBranchcode.
                  lcSubbranchSns = "SELECT BRANCH_CODE AS SUB_BRANCH_CODE, RA.RELATIONSHIP_CODE,RELATIONSHIP_NAME FROM BRANCH_MASTER M LEFT JOIN RELATIONSHIP_MASTER RA ON RA.RELATIONSHIP_CODE=M.RELATIONSHIP_CODE " + " WHERE BRANCH_CODE = '" + loLdcommon.gcBranchcode + '\'';
              }
          }
          // The query body is these StringTable entries joined in exactly this order, so
          // reordering or removing one changes the SQL.
          int[] laQueryParts = {
              519293, 519394, 519491, 519564, 519647, 519742, 519849, 519960, 520073,
              520166, 520277, 520378, 520493, 520596, 520719, 520802, 520913, 521012,
              521127, 521319, 521430, 521690, 522046, 522396, 522594, 522717, 522836,
              522972, 523071, 523178, 523301, 523420, 523547, 523679, 523796, 523909,
              523978, 524029, 524130, 524233, 524332, 524464, 524591, 524698, 524828
          };
          foreach (int lnQueryPart in laQueryParts) {
              lcSqlQuery += StringTable.GetString(lnQueryPart);
          }
          // The firm number is placed between two further fragments, and the branch filter built
          // above follows directly after them.
          lcSqlQuery = lcSqlQuery + StringTable.GetString(524962) + loLdcommon.gcFirmnumber + StringTable.GetString(525033) + lcSubbranchSns;
          List<OracleParameter> loParameters = new List<OracleParameter>();
          // Client code and status are sent as bound parameters. A blank status adds no status
          // condition, and neither does "ALL", which is compared case-sensitively.
          if (!string.IsNullOrWhiteSpace(tcClientCode)) {
              lcSqlQuery = lcSqlQuery + " AND A.CR_CODE = :tcClientCode";
              loParameters.Add(new OracleParameter("tcClientCode", tcClientCode));
          }
          if (!string.IsNullOrWhiteSpace(tcStatus) && Operators.CompareString(tcStatus, "ALL", false) != 0) {
              lcSqlQuery = lcSqlQuery + " AND AGREEMENT_STATUS = :tcStatus";
              loParameters.Add(new OracleParameter("tcStatus", tcStatus));
          }
          // Both bounds use a two-digit day, an English month abbreviation and a four-digit year.
          // The invariant culture keeps the month names from following the machine locale. The
          // time of day in tdStartDate and tdEndDate is not included.
          lcSqlQuery = ((lcSqlQuery + " AND AGREEMENT_DATE >= '" + tdStartDate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + '\'') + " AND AGREEMENT_DATE <= '" + tdEndDate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + '\'') + " ORDER BY AGREEMENT_NUMBER";
          loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlQuery, loLdcommon.gcConn);
          // BindByName matches the parameters by their names rather than by the order they were
          // added.
          loLdcommon.moDataadapter.SelectCommand.BindByName = true;
          foreach (OracleParameter loParameter in loParameters) {
              loLdcommon.moDataadapter.SelectCommand.Parameters.Add(loParameter);
          }
          loLdcommon.moDataadapter.Fill(loDatatable);
          // The connection is closed once the fill succeeds, and finally then disposes it.
          if (loLdcommon.gcConn.State == ConnectionState.Open) {
              loLdcommon.gcConn.Close();
          }
          lcSqlQuery = null;
          return loDatatable;
      } catch (Exception ex) {
          // The line number is taken from a ":line N" entry in the stack trace. It stays 0 when
          // the trace has no line information or the match starts at the very beginning.
          int lnLine = 0;
          if (Regex.IsMatch(ex.StackTrace, "line [0-9]"))
              {
              if (Regex.Match(ex.StackTrace, "line [0-9]").Index > 0) {
                  int.TryParse(Regex.Match(ex.StackTrace, @":line (\d+)").Groups[1].Value, out lnLine);
              }
          }
          loLdcommon.gcErrormessage = "User Error :  " + ex.Message + Environment.NewLine + "Procedure :" + MethodBase.GetCurrentMethod().Name + "Line     :" + lnLine.ToString();
          // The logged SQL text is whatever had been built when the failure happened, and can be
          // empty.
          loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, string.Empty, lcSqlQuery);
          if (loLdcommon.gcConn.State == ConnectionState.Open) {
              loLdcommon.gcConn.Close();
          }
          return null;
      } finally {
          // This runs after every return in the try and catch. It disposes the shared adapter and
          // connection and clears both fields, so gcConn cannot be used again after this method.
          if (loLdcommon.moDataadapter != null) {
              loLdcommon.moDataadapter.Dispose();
          }
          loLdcommon.moDataadapter = null;
          loLdcommon.gcConn.Dispose();
          loLdcommon.gcConn = null;
      }
  }
}
}
