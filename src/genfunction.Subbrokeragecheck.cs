/*
 * Builds and runs a report query on the Oracle connection held by the shared ldclasslibrary object
 * and returns the rows as a DataTable, or null when the call is rejected or fails. It first checks
 * that the connection is open and that a 64-bit OS is running a 64-bit process. It then derives
 * optional SQL filter fragments from the session's branch id, sub-branch arrays and hierarchy
 * flags. One of three query shapes, chosen by tnAngleselection, is assembled from StringTable
 * fragments, the quoted firm number and those filters. Status and error text go back through
 * gcErrormessage, and the finally block disposes and clears both the adapter and the connection,
 * so each call uses up the connection it is given.
 */
using System;
using System.Reflection;
using System.Text.RegularExpressions;
using EmbeddedAssets;
using Ldcommon;
using Oracle.ManagedDataAccess.Client;

namespace genericfunctions
{
    public partial class genfunction : BLL.BllDisposable
    {
        /// <summary>
        /// Returns the filled table, or null when the connection is not open, the process bitness
        /// check fails, or any exception is raised. On every exit the connection on loLdcommon ends
        /// up disposed and set to null, so a caller must assign a new open connection before
        /// calling again.
        /// </summary>
        public System.Data.DataTable getSubbrokeragecheck(int tnAngleselection, ldclasslibrary loLdcommon)
        {
            // The query text is built up in this variable. The local functions below write to it,
            // and the catch block logs whatever part of it was built before a failure.
            string lcRptsqlcmd = string.Empty;

            // Appends the StringTable entries for the given ids to the query text in argument
            // order. The ids are used only as lookup keys, and the order in which they are passed
            // decides the shape of the final SQL.
            void lfAppend(params int[] taIds)
            {
                foreach (int lnId in taIds)
                {
                    lcRptsqlcmd += StringTable.GetString(lnId);
                }
            }

            // Doubles each single quote so a value can sit inside a quoted SQL literal: O'Neil
            // becomes O''Neil. A null input gives null, which string concatenation then treats as
            // an empty string.
            string lfSqlvalue(string tcValue)
            {
                return tcValue == null ? null : tcValue.Replace("'", "''");
            }

            try
            {
                // This early return is inside the try, so the finally block still disposes the
                // connection even though it was never used.
                if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Please Open the Connection";
                    return null;
                }

                // On a 32-bit OS this check is skipped. On a 64-bit OS only a 64-bit process is
                // allowed to go on to the Oracle query.
                if (System.Environment.Is64BitOperatingSystem)
                {
                    if (!System.Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = "Please Enable the 64 Bit in Server Framework Lib";
                        if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }
                // Each filter starts empty and is added to the query verbatim. If the branch rules
                // below leave a filter empty, the query is not narrowed by that column.
                string lcBranchfilter = string.Empty;
                string lcRelationshipfilter = string.Empty;
                string lcDealerfilter = string.Empty;
                string lcIntroducerfilter = string.Empty;
                string lcHierarchyfilter = string.Empty;

                // Filters are built only for branch ids that start with "S" and are not exactly
                // "SUB0". Any other branch id leaves every filter empty.
                if ((loLdcommon.gcBranchid.Substring(0, 1)) == "S")
                {
                    if (loLdcommon.gcBranchid != "SUB0")
                    {
                        // When gnSubho is 1, each filter becomes an OR list built from the
                        // gaSubbranchho array. Otherwise it becomes a single equality test on
                        // gcBranchcode, set in the else branch further down.
                        if (loLdcommon.gnSubho == 1)
                        {
                            int i = 0;
                            // Every term appended in the loop ends with "OR", so the list is
                            // closed with the always-false " 1 = 0)". That keeps the disjunction
                            // valid without removing the trailing OR.
                            lcBranchfilter = "AND (";
                            lcRelationshipfilter = "AND (";
                            lcDealerfilter = "AND (";
                            lcIntroducerfilter = "AND (";
                            // Each array value is added to all four filters at once, so the four
                            // filters always list the same values. For {"B1","B2"} the branch
                            // filter becomes "AND ( A.BRANCH_NUM = 'B1' OR A.BRANCH_NUM = 'B2' OR
                            // 1 = 0)".
                            for (i = 0; i <= loLdcommon.gaSubbranchho.Length - 1; i++)
                            {
                                lcBranchfilter = lcBranchfilter + " A.BRANCH_NUM = '" + lfSqlvalue(loLdcommon.gaSubbranchho[i]) + "' OR";
                                lcRelationshipfilter = lcRelationshipfilter + " A.RELATIONSHIP_ID = '" + lfSqlvalue(loLdcommon.gaSubbranchho[i]) + "' OR";
                                lcDealerfilter = lcDealerfilter + " A.DEALER_CODE = '" + lfSqlvalue(loLdcommon.gaSubbranchho[i]) + "' OR";
                                lcIntroducerfilter = lcIntroducerfilter + " A.INTRODUCER_CODE = '" + lfSqlvalue(loLdcommon.gaSubbranchho[i]) + "' OR";

                                // The closing term is added only here. It is added early when the
                                // next entry is blank, or at the last entry. The list therefore
                                // stops at the first blank value after index 0, and entry 0 is
                                // always included, whatever its value.
                                if ((i + 1) <= loLdcommon.gaSubbranchho.Length - 1)
                                {
                                    if (loLdcommon.gaSubbranchho[i + 1].Trim() != string.Empty)
                                    {
                                        lcBranchfilter += "";
                                        lcRelationshipfilter += "";
                                        lcDealerfilter += "";
                                        lcIntroducerfilter += "";
                                    }
                                    else
                                    {
                                        // Closing on a blank next entry and then breaking means
                                        // trailing blank slots in the array are never turned into
                                        // conditions.
                                        lcBranchfilter += " 1 = 0)";
                                        lcRelationshipfilter += " 1 = 0)";
                                        lcDealerfilter += " 1 = 0)";
                                        lcIntroducerfilter += " 1 = 0)";
                                        break;
                                    }
                                }
                                else
                                {
                                    // This is the last index, so the list is closed here. The loop
                                    // then ends naturally.
                                    lcBranchfilter += " 1 = 0)";
                                    lcRelationshipfilter += " 1 = 0)";
                                    lcDealerfilter += " 1 = 0)";
                                    lcIntroducerfilter += " 1 = 0)";
                                }
                            }
                            // The hierarchy filter is built only when at least one of the seven
                            // flags is 1. It is built only in the gnSubho path, from
                            // gaSubbranchcode, and closed with the same " 1 = 0)" terminator rules
                            // as the filters above.
                            if ((loLdcommon.gnFamilyfilter == 1) || (loLdcommon.gnSubFamilyfilter == 1) || (loLdcommon.gnDealerfilter == 1) || (loLdcommon.gnTeamleaderfilter == 1) || (loLdcommon.gnIntroducerfilter == 1) || (loLdcommon.gnRelationshipfilter == 1) || (loLdcommon.gnCurDealerfilter == 1))
                            {
                                i = 0;
                                lcHierarchyfilter = lcHierarchyfilter + "AND (";
                                // Within each pass, the first flag set in the order family,
                                // subfamily, dealer, current dealer, team leader, introducer
                                // decides the column. Since the flags do not change inside the
                                // loop, every value is tested against the same column.
                                for (i = 0; i <= loLdcommon.gaSubbranchcode.Length - 1; i++)
                                {
                                    // If gnFamilyfilter and gnDealerfilter are both 1, only
                                    // FAMILY_CODE is used, because the chain stops at the first
                                    // match.
                                    if (loLdcommon.gnFamilyfilter == 1)
                                    {
                                        lcHierarchyfilter = lcHierarchyfilter + "  A.FAMILY_CODE = '" + lfSqlvalue(loLdcommon.gaSubbranchcode[i]) + "' OR";
                                    }
                                    else if (loLdcommon.gnSubFamilyfilter == 1)
                                    {
                                        lcHierarchyfilter = lcHierarchyfilter + "  A.SUBFAMILY_CODE = '" + lfSqlvalue(loLdcommon.gaSubbranchcode[i]) + "' OR";
                                    }
                                    else if (loLdcommon.gnDealerfilter == 1)
                                    {
                                        lcHierarchyfilter = lcHierarchyfilter + "  A.PREV_DEALER_CODE = '" + lfSqlvalue(loLdcommon.gaSubbranchcode[i]) + "' OR";
                                    }
                                    else if (loLdcommon.gnCurDealerfilter == 1)
                                    {
                                        lcHierarchyfilter = lcHierarchyfilter + "  A.CUR_DEALER_CODE = '" + lfSqlvalue(loLdcommon.gaSubbranchcode[i]) + "' OR";
                                    }
                                    else if (loLdcommon.gnTeamleaderfilter == 1)
                                    {
                                        lcHierarchyfilter = lcHierarchyfilter + "  A.TEAM_LEADER = '" + lfSqlvalue(loLdcommon.gaSubbranchcode[i]) + "' OR";
                                    }
                                    else if (loLdcommon.gnIntroducerfilter == 1)
                                    {
                                        lcHierarchyfilter = lcHierarchyfilter + "  A.INTRODUCER_CODE = '" + lfSqlvalue(loLdcommon.gaSubbranchcode[i]) + "' OR";
                                    }
                                    else
                                    {
                                        // This branch is reached only when none of the six flags
                                        // above is 1. Given the outer condition, that means
                                        // gnRelationshipfilter is 1, and values are then matched
                                        // against SUBBROKERAGE_ID.
                                        lcHierarchyfilter = lcHierarchyfilter + "  A.SUBBROKERAGE_ID = '" + lfSqlvalue(loLdcommon.gaSubbranchcode[i]) + "' OR";
                                    }
                                    // This is the same closing logic as the sub-branch loop. A
                                    // blank next code closes the list and stops, and the last
                                    // index closes it.
                                    if ((i + 1) <= loLdcommon.gaSubbranchcode.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchcode[i + 1].Trim() != string.Empty)
                                        {
                                            lcHierarchyfilter += "";
                                        }
                                        else
                                        {
                                            lcHierarchyfilter += " 1 = 0)";
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        lcHierarchyfilter += " 1 = 0)";
                                    }
                                }
                            }
                        }
                        else
                        {
                            // This is the single-value form used when gnSubho is not 1. The
                            // hierarchy filter is left empty in this path.
                            lcBranchfilter = "AND A.BRANCH_NUM = '" + lfSqlvalue(loLdcommon.gcBranchcode) + "'";
                            lcRelationshipfilter = "AND A.RELATIONSHIP_ID = '" + lfSqlvalue(loLdcommon.gcBranchcode) + "'";
                            lcDealerfilter = "AND A.DEALER_CODE = '" + lfSqlvalue(loLdcommon.gcBranchcode) + "'";
                            lcIntroducerfilter = "AND A.INTRODUCER_CODE = '" + lfSqlvalue(loLdcommon.gcBranchcode) + "'";
                        }
                    }
                }
                // The table is created before the query runs. Fill adds rows to it, and only this
                // table is returned on success.
                System.Data.DataTable loTable = new System.Data.DataTable();

                lcRptsqlcmd = string.Empty;
                // The selection decides which fragment sequence is used and which filters are
                // spliced in. Case 1 uses the branch, relationship, introducer and dealer filters.
                // Case 2 swaps the dealer filter for the hierarchy filter. Case 3 uses only the
                // firm number.
                switch (tnAngleselection)
                {
                    case 1:
                        lfAppend(404093, 404136, 125306, 404221, 404306, 404405, 100226);
                        // The firm number is quoted and placed between two fixed fragments, with
                        // entry 386 always following it. The branch filter comes right after, so
                        // it applies to the clause that fragment closes.
                        lcRptsqlcmd += StringTable.GetString(309102) + lfSqlvalue(loLdcommon.gcFirmnumber) + StringTable.GetString(386) + lcBranchfilter;
                        lfAppend(404627, 404668, 404733, 404794, 404855, 404922, 404985, 405082, 405183, 405280, 405391, 323332);
                        lcRptsqlcmd += StringTable.GetString(17889) + lfSqlvalue(loLdcommon.gcFirmnumber) + StringTable.GetString(386) + lcRelationshipfilter;
                        lfAppend(404627, 405637, 405706, 405771, 405836, 405907, 405946, 406051, 406160, 406265, 406384, 406503);
                        lcRptsqlcmd += StringTable.GetString(406584) + lfSqlvalue(loLdcommon.gcFirmnumber) + StringTable.GetString(386) + lcIntroducerfilter;
                        lfAppend(404627, 406673, 406752, 406827, 406902, 406983, 407030, 407125, 407228, 407323, 407430, 407570);
                        lcRptsqlcmd += StringTable.GetString(407742) + lfSqlvalue(loLdcommon.gcFirmnumber) + StringTable.GetString(386);
                        lfAppend(407825, 407944, 408055, 408168, 408271, 408401, 408520, 408635, 408746, 408869, 408986, 409065, 409156, 409275);
                        lcRptsqlcmd += StringTable.GetString(409386) + lcDealerfilter;
                        lfAppend(409489, 409542, 409623, 409704, 409781, 409860, 63542, 410098, 410376, 410634,
                                 410942, 411104, 411211, 411332, 411375, 411444, 411555, 411682, 411801, 411941,
                                 412012, 412186, 412384, 412570, 412786, 412863, 413085, 413339, 413577, 413855);
                        lcRptsqlcmd += StringTable.GetString(413910) + lfSqlvalue(loLdcommon.gcFirmnumber) + StringTable.GetString(386);
                        lfAppend(413975, 414241, 414533, 414548, 414688, 414787, 250325, 414870, 415138, 76034, 415350);
                        break;
                    // This sequence matches case 1 up to the introducer filter, with extra
                    // fragments added. After that it applies lcHierarchyfilter and never uses
                    // lcDealerfilter.
                    case 2:
                        lfAppend(404093, 404136, 125306, 404221, 404306, 415576, 404405, 100226);
                        lcRptsqlcmd += StringTable.GetString(309102) + lfSqlvalue(loLdcommon.gcFirmnumber) + StringTable.GetString(386) + lcBranchfilter;
                        lfAppend(404627, 404668, 404733, 404794, 415665, 404855, 404922, 404985, 405082, 405183, 405280, 415730, 415831, 323332);
                        lcRptsqlcmd += StringTable.GetString(17889) + lfSqlvalue(loLdcommon.gcFirmnumber) + StringTable.GetString(386) + lcRelationshipfilter;
                        lfAppend(404627, 405637, 405706, 405771, 416075, 405836, 405907, 405946, 406051, 406160, 406265, 416144, 406384, 406503);
                        lcRptsqlcmd += StringTable.GetString(406584) + lfSqlvalue(loLdcommon.gcFirmnumber) + StringTable.GetString(386) + lcIntroducerfilter;
                        lfAppend(404627, 406673, 406752, 406827, 416253, 416332, 416411, 416601, 416690, 416912,
                                 417118, 417364, 417570, 417655, 371422, 371519, 371620, 371729, 371842, 371957,
                                 372087, 410942, 417760, 411332, 417865, 417936, 418055, 418191, 418318, 418466,
                                 418591, 418664, 418846, 419052, 419246, 419470, 413855);
                        lcRptsqlcmd += StringTable.GetString(419662) + lfSqlvalue(loLdcommon.gcFirmnumber) + StringTable.GetString(386);
                        lfAppend(419735, 419959, 420201);
                        lcRptsqlcmd += StringTable.GetString(420254) + lfSqlvalue(loLdcommon.gcFirmnumber) + StringTable.GetString(386) + lcHierarchyfilter;
                        lfAppend(420325, 414533, 420549, 250325, 420759, 420808, 421014, 76034, 421178);
                        break;
                    // No branch, dealer or hierarchy filter is spliced in here. The query is
                    // narrowed only by the firm number, which is repeated in each firm-number
                    // insertion point.
                    case 3:
                        lfAppend(421352, 404136, 125306, 404221, 404306, 421393, 421496, 421595);
                        lcRptsqlcmd += StringTable.GetString(319114) + lfSqlvalue(loLdcommon.gcFirmnumber) + StringTable.GetString(386);
                        lfAppend(421712, 421842, 421963, 422078, 422163, 422230, 422293, 422356, 422437, 40575,
                                 422504, 125306, 404221, 404306, 422589, 422694, 421595);
                        lcRptsqlcmd += StringTable.GetString(319114) + lfSqlvalue(loLdcommon.gcFirmnumber) + StringTable.GetString(386);
                        lfAppend(421712, 421842, 421963, 422795, 422163, 422230, 422293, 422882, 422965, 423030,
                                 422504, 125306, 404221, 404306, 423087, 423192, 423293);
                        lcRptsqlcmd += StringTable.GetString(360606) + lfSqlvalue(loLdcommon.gcFirmnumber) + StringTable.GetString(386);
                        lfAppend(423408, 423535, 423654, 423767, 423852, 423915, 423974, 424033, 424112, 45305,
                                 424187, 424270, 424357, 424440, 424537, 424640, 423293);
                        lcRptsqlcmd += StringTable.GetString(360606) + lfSqlvalue(loLdcommon.gcFirmnumber) + StringTable.GetString(386);
                        lfAppend(423408, 423535, 423654, 424739, 423852, 423915, 423974, 424824, 424903, 424968,
                                 424997, 425084, 425175, 425262, 425363, 425464, 425565);
                        lcRptsqlcmd += StringTable.GetString(425688) + lfSqlvalue(loLdcommon.gcFirmnumber) + StringTable.GetString(386);
                        lfAppend(425769, 425901, 423654, 426024, 426111, 426178, 426241, 426304, 426381, 45305,
                                 426448, 425084, 425175, 425262, 426535, 426638, 425565);
                        lcRptsqlcmd += StringTable.GetString(425688) + lfSqlvalue(loLdcommon.gcFirmnumber) + StringTable.GetString(386);
                        lfAppend(425769, 425901, 423654, 426741, 426111, 426178, 426241, 426830, 426909, 45305,
                                 426448, 425084, 425175, 425262, 426974, 427077, 425565);
                        lcRptsqlcmd += StringTable.GetString(425688) + lfSqlvalue(loLdcommon.gcFirmnumber) + StringTable.GetString(386);
                        lfAppend(425769, 425901, 423654, 427180, 427269, 427334, 427395, 427456, 427533, 45305,
                                 426448, 425084, 425175, 425262, 424537, 427610, 427713);
                        lcRptsqlcmd += StringTable.GetString(425688) + lfSqlvalue(loLdcommon.gcFirmnumber) + StringTable.GetString(386);
                        lfAppend(425769, 425901, 423654, 427836, 426111, 426178, 426241, 424824, 427925, 427994,
                                 428025, 428118, 428215, 428308, 428415, 428510, 428617);
                        lcRptsqlcmd += StringTable.GetString(428688) + lfSqlvalue(loLdcommon.gcFirmnumber) + StringTable.GetString(386);
                        lfAppend(428773, 428846, 428915, 428984, 429055, 429130, 429165, 429246, 429335, 429416,
                                 429501, 429594, 429721, 429780, 429839, 429908);
                        lcRptsqlcmd += StringTable.GetString(429965) + lfSqlvalue(loLdcommon.gcFirmnumber) + StringTable.GetString(386);
                        lfAppend(430028, 430125, 430214, 430305, 430386, 430493, 430592, 430687, 430778, 430881,
                                 430978, 431049, 431104, 431201, 431290, 431377, 431436, 431495, 219801, 431550,
                                 431607, 431686, 431761, 431838, 416601, 431949, 432036, 432119, 432204, 432331,
                                 432414, 432493, 432574, 432693, 432786, 432875, 432966, 433106, 433189, 433268,
                                 433349, 417570, 433468, 433575, 433674, 433777, 433888, 434003, 434120, 434254,
                                 434396, 434566, 434675, 434796, 434835, 434902, 435021, 435157, 435284, 435432,
                                 435559, 435628, 435812, 436020, 436216, 436442, 436638, 436713, 436943, 437205,
                                 437451, 437737, 437983);
                        lcRptsqlcmd += StringTable.GetString(438036) + lfSqlvalue(loLdcommon.gcFirmnumber) + StringTable.GetString(386);
                        lfAppend(438109, 438363, 438659);
                        lcRptsqlcmd += StringTable.GetString(438710) + lfSqlvalue(loLdcommon.gcFirmnumber) + StringTable.GetString(386);
                        lfAppend(438781, 439057, 439219, 439298, 439458, 439547, 439632, 439723, 439778, 439877,
                                 439972, 440069, 440174, 440259, 440340, 440423, 385598, 440514, 440603, 440688,
                                 440775);
                        break;
                }
                // The adapter is stored on the shared object rather than in a local variable, so
                // the finally block can dispose it whether Fill succeeds or throws.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcRptsqlcmd, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loTable);
                // On success gcErrormessage holds a row count status, not an error. Callers that
                // read it must tell the two uses apart.
                loLdcommon.gcErrormessage = "Datatable Rows Cnt : " + loTable.Rows.Count;

                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                // The query text is cleared only after a successful fill. On failure the catch
                // block still has it for the error log.
                lcRptsqlcmd = null;
                return loTable;
            }
            catch (Exception ex)
            {
                // The line number stays empty when the stack trace has no line information, for
                // example when no symbols are present.
                string lcLineno = string.Empty;
                if (Regex.IsMatch(ex.StackTrace, @"line"))
                {
                    if (Regex.Match(ex.StackTrace, @"line").Index > 0)
                    {
                        lcLineno = Regex.Match(ex.StackTrace, @":line (\d+)").Groups[1].Value;
                    }
                }

                // The method name comes from reflection at run time, so the logged module name
                // follows this method's actual name.
                loLdcommon.gcErrormessage = @"Error : " + ex.Message + Environment.NewLine + @" Module Name : " + MethodBase.GetCurrentMethod().Name + " Line No. : " + lcLineno;
                // The partial or full query text is logged together with the firm number and stack
                // trace, so the failing SQL can be reproduced from the log.
                loLdcommon.WriteToErrorLog("FILE", ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "", lcRptsqlcmd);

                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                return null;
            }
            finally
            {
                // This runs after both the success and failure returns. The null-conditional call
                // covers failures that happen before any adapter was created.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                // The connection is disposed and cleared here even though the code above already
                // closed it. Later code that reads loLdcommon.gcConn without assigning a new
                // connection will get null.
                loLdcommon.gcConn?.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
