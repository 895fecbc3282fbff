/*
 * Builds one large Oracle query from numbered StringTable fragments, runs it against the
 * connection held in loLdcommon, and returns the rows as a DataTable for a date range. Before
 * querying it checks that the connection is open, that a 64-bit OS runs a 64-bit process, and that
 * the start date is not after the end date; each failure sets loLdcommon.gcErrormessage and
 * returns null. Access scope comes from the login state on loLdcommon and is built three times as
 * lcM, lcF and lcO, each spliced into a different part of the query. Branch, region and zone
 * selections go through BindFilterlist into laFilterparameters, which are bound to the adapter's
 * command by name. The finally block disposes the adapter and connection and sets both to null on
 * loLdcommon after every call, so the caller must supply an open connection each time.
 */
using System.Data;
using System.Globalization;
using System.Diagnostics;
using System.Reflection;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using BLL;
using EmbeddedAssets;

namespace genericfunctions
{
	public partial class genfunction : BllDisposable
	{
		/// <summary>
		/// Returns the filled table, or null on any failed check or exception. On success
		/// gcErrormessage holds a row-count message rather than an error. Passing 0 in
		/// tnEntirebranch, tnEntireregion or tnEntirezone restricts the query to the matching
		/// filter string. tnOnlypremium is written into the query text as a number.
		/// </summary>
		public DataTable Clientpiecomparision(DateTime tdStartdate, DateTime tdEnddate, int tnAngleselection, Ldcommon.ldclasslibrary loLdcommon, int tnOnlypremium, int tnEntirebranch, string tcBranchfilter, int tnEntireregion, string tcRegionfilter, int tnEntirezone, string tcZonefilter)
		{
			string lcSqlstr = string.Empty;
			string lcM = string.Empty;
			string lcF = string.Empty;
			string lcO = string.Empty;
			// lcVal4 to lcVal6 hold fixed fragments. lcVal6 is inserted twice, and the second time
			// it is altered first.
			string lcBranchfilter = string.Empty, lcRegionfilter = string.Empty, lcZonefilter = string.Empty, lcVal4 = string.Empty, lcVal5 = string.Empty, lcVal6 = string.Empty;
			// Collects the bind parameters that the BindFilterlist calls create. They are attached
			// to the command just before Fill.
			List<OracleParameter> laFilterparameters = new List<OracleParameter>();
			try
			{
				if (loLdcommon.gcConn.State != ConnectionState.Open)
				{
					loLdcommon.gcErrormessage = StringTable.GetString(122);
					return null;
				}

				// A 32-bit OS skips this check entirely. Only a 32-bit process on a 64-bit OS is
				// rejected.
				if (Environment.Is64BitOperatingSystem == true)
				{
					if (Environment.Is64BitProcess == false)
					{
						loLdcommon.gcErrormessage = StringTable.GetString(1);
						if ((loLdcommon.gcConn.State == ConnectionState.Open))
						{
							loLdcommon.gcConn.Close();
						}
						return null;
					}
				}

				DataTable loDt = new DataTable();

				// Equal start and end dates pass this check.
				if (tdStartdate > tdEnddate)
				{
					loLdcommon.gcErrormessage = StringTable.GetString(43397);
					if ((loLdcommon.gcConn.State == ConnectionState.Open))
					{
						loLdcommon.gcConn.Close();
					}
					return null;
				}


				// When the branch-id test below fails, or the id equals fragment 329, all three
				// stay empty and the query gets no scope clause. An empty gcBranchid makes
				// Substring throw, which ends in the catch block and returns null.
				lcM = string.Empty; lcF = string.Empty; lcO = string.Empty;

				if (loLdcommon.gcBranchid.Substring(0, 1) == StringTable.GetString(326))
				{
					if ((loLdcommon.gcBranchid != StringTable.GetString(329)))
					{
						if ((loLdcommon.gnSubho == 1))
						{
							int lnVal1 = 0;
							// Lists that are short (75 or fewer entries) or tied to an individual
							// login are written out entry by entry. Longer lists take the else
							// branch, which uses the firm number and user id instead of the
							// entries.
							if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
							{

								lcM = StringTable.GetString(340);
								lcF = StringTable.GetString(340);
								lcO = StringTable.GetString(340);

								lnVal1 = 0;

								// Wraps each entry in a prefix and fragment 386, separates entries
								// with 391, and closes the list with 400. For {"A","B",""}, A and
								// B are joined by 391; the blank third entry then triggers 400 and
								// the break, so trailing blanks are never added.
								for (lnVal1 = 0; lnVal1 <= loLdcommon.gaSubbranchho.Length - 1; lnVal1++)
								{
									lcM = lcM + StringTable.GetString(353) + loLdcommon.gaSubbranchho[lnVal1] + StringTable.GetString(386);
									lcF = lcF + StringTable.GetString(43490) + loLdcommon.gaSubbranchho[lnVal1] + StringTable.GetString(386);
									lcO = lcO + StringTable.GetString(124515) + loLdcommon.gaSubbranchho[lnVal1] + StringTable.GetString(386);
									if (lnVal1 + 1 <= loLdcommon.gaSubbranchho.Length - 1)
									{
										if ((loLdcommon.gaSubbranchho[lnVal1 + 1].Trim() != string.Empty))
										{
											lcM += StringTable.GetString(391);
											lcF += StringTable.GetString(391);
											lcO += StringTable.GetString(391);
										}
										else
										{
											lcM += StringTable.GetString(400);
											lcF += StringTable.GetString(400);
											lcO += StringTable.GetString(400);
											break;
										}
									}
									else
									{
										lcM += StringTable.GetString(400);
										lcF += StringTable.GetString(400);
										lcO += StringTable.GetString(400);
									}
								}

								// Adds a second list to lcM only, built from gaSubbranchcode with
								// the same join and close rules. One prefix is used for every
								// entry, chosen in this order: family, sub-family, dealer, current
								// dealer, team leader, introducer. The final else applies when
								// only the relationship flag is set.
								if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1)
								{
									lnVal1 = 0;
									lcM += StringTable.GetString(340);
									for (lnVal1 = 0; lnVal1 <= loLdcommon.gaSubbranchcode.Length - 1; lnVal1++)
									{
										if ((loLdcommon.gnFamilyfilter == 1))
										{
											lcM = lcM + StringTable.GetString(403) + loLdcommon.gaSubbranchcode[lnVal1] + StringTable.GetString(386);
										}
										else if ((loLdcommon.gnSubFamilyfilter == 1))
										{
											lcM = lcM + StringTable.GetString(436) + loLdcommon.gaSubbranchcode[lnVal1] + StringTable.GetString(386);
										}
										else if ((loLdcommon.gnDealerfilter == 1))
										{
											lcM = lcM + StringTable.GetString(475) + loLdcommon.gaSubbranchcode[lnVal1] + StringTable.GetString(386);
										}
										else if ((loLdcommon.gnCurDealerfilter == 1))
										{
											lcM = lcM + StringTable.GetString(516) + loLdcommon.gaSubbranchcode[lnVal1] + StringTable.GetString(386);
										}
										else if ((loLdcommon.gnTeamleaderfilter == 1))
										{
											lcM = lcM + StringTable.GetString(565) + loLdcommon.gaSubbranchcode[lnVal1] + StringTable.GetString(386);
										}
										else if ((loLdcommon.gnIntroducerfilter == 1))
										{
											lcM = lcM + StringTable.GetString(608) + loLdcommon.gaSubbranchcode[lnVal1] + StringTable.GetString(386);
										}
										else
										{
											lcM = lcM + StringTable.GetString(659) + loLdcommon.gaSubbranchcode[lnVal1] + StringTable.GetString(386);
										}
										if (lnVal1 + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
										{
											if ((loLdcommon.gaSubbranchcode[lnVal1 + 1].Trim() != string.Empty))
											{
												lcM += StringTable.GetString(391);
											}
											else
											{
												lcM += StringTable.GetString(400);
												break;
											}
										}
										else
										{
											lcM += StringTable.GetString(400);
										}
									}
								}
							}
							else
							{
								// The same firm-number and user-id clause, closed with 1022,
								// follows a different opening fragment in each of the three scope
								// strings.
								lcM = StringTable.GetString(714);
								lcM = lcM + StringTable.GetString(888) + loLdcommon.gcFirmnumber + StringTable.GetString(961) + loLdcommon.gcUserid + StringTable.GetString(386);
								lcM += StringTable.GetString(1022);
								lcF = StringTable.GetString(43521);
								lcF = lcF + StringTable.GetString(888) + loLdcommon.gcFirmnumber + StringTable.GetString(961) + loLdcommon.gcUserid + StringTable.GetString(386);
								lcF += StringTable.GetString(1022);
								lcO = StringTable.GetString(306893);
								lcO = lcO + StringTable.GetString(888) + loLdcommon.gcFirmnumber + StringTable.GetString(961) + loLdcommon.gcUserid + StringTable.GetString(386);
								lcO += StringTable.GetString(1022);
							}
						}
						else
						{
							// A login that is not a sub-HO is scoped to its own single branch
							// code.
							lcM = StringTable.GetString(1107) + loLdcommon.gcBranchcode + StringTable.GetString(386);
							lcF = StringTable.GetString(43693) + loLdcommon.gcBranchcode + StringTable.GetString(386);
							lcO = StringTable.GetString(124726) + loLdcommon.gcBranchcode + StringTable.GetString(386);
						}
					}
				}

				lcBranchfilter = string.Empty;
				// The text from BindFilterlist goes between an opening and a closing fragment. The
				// quote at each join is trimmed off, so the pieces fit together without stray
				// quotes.
				if (tnEntirebranch == 0)
				{
					lcBranchfilter = StringTable.GetString(22579).TrimEnd('\'') + BindFilterlist(tcBranchfilter, "branch", StringTable.GetString(22625).Trim('\''), laFilterparameters) + StringTable.GetString(56282).TrimStart('\'');
				}

				lcRegionfilter = string.Empty;
				if (tnEntireregion == 0)
				{
					lcRegionfilter = StringTable.GetString(307081).TrimEnd('\'') + BindFilterlist(tcRegionfilter, "region", StringTable.GetString(307126).Trim('\''), laFilterparameters) + StringTable.GetString(56282).TrimStart('\'');
				}

				lcZonefilter = string.Empty;
				if (tnEntirezone == 0)
				{
					lcZonefilter = StringTable.GetString(307169).TrimEnd('\'') + BindFilterlist(tcZonefilter, "zone", StringTable.GetString(307232).Trim('\''), laFilterparameters) + StringTable.GetString(56282).TrimStart('\'');
				}

				lcVal4 = StringTable.GetString(307293);
				lcVal5 = StringTable.GetString(307298);
				lcVal6 = StringTable.GetString(307303);

				// Built once and inserted at seven separate points in the query below.
				string lcPremium = StringTable.GetString(310736) + tnOnlypremium.ToString() + StringTable.GetString(310781);

				lcSqlstr = string.Empty;
				lcSqlstr = StringTable.GetString(307422);
				// The query is plain concatenation, so the order of these id lists and inserts is
				// the order of the SQL text. The repeated blocks below differ in only a few ids,
				// so a change to one block does not carry over to its copies.
				lcSqlstr += ConcatStringTableParts(307461, 307603, 307686, 307765, 307858, 307994, 308097, 308275, 308457, 307994, 308629, 308275, 308835, 309045);
				lcSqlstr = lcSqlstr + StringTable.GetString(309102) + loLdcommon.gcFirmnumber + StringTable.GetString(386);
				lcSqlstr += ConcatStringTableParts(309179, 309272, 309355, 309432, 309511, 309590);
				// The lcF scope goes here, lcO goes into the later section, and lcM goes in with
				// the branch filter.
				lcSqlstr = lcSqlstr + StringTable.GetString(309669) + lcF;
				lcSqlstr = lcSqlstr + StringTable.GetString(309748) + lcVal4 + StringTable.GetString(386);
				lcSqlstr += StringTable.GetString(309825);
				lcSqlstr = lcSqlstr + StringTable.GetString(309748) + lcVal5 + StringTable.GetString(386);
				lcSqlstr = lcSqlstr + StringTable.GetString(309924) + lcVal6 + StringTable.GetString(15175);
				lcSqlstr += ConcatStringTableParts(310003, 310050, 310121, 310192, 310259, 310294, 310438, 310519, 310600, 310695);
				lcSqlstr += lcPremium;
				lcSqlstr += ConcatStringTableParts(310800, 310887, 310952, 311100, 311250, 311315, 311416, 311481, 310800, 311528, 311589, 311712, 311819, 311712, 311942, 312009, 312151, 312212, 310695);
				lcSqlstr += lcPremium;
				lcSqlstr += ConcatStringTableParts(312287, 312378, 312459, 312623, 312789, 312870, 312987, 311481, 312287, 313135, 313204, 313336, 313451, 313336, 85447, 313583, 313733, 313885, 313958);
				lcSqlstr += lcPremium;
				lcSqlstr += ConcatStringTableParts(310800, 310887, 310952, 311100, 311250, 311315, 311416, 311481, 310800, 311528, 311589, 311712, 311819, 311712, 311942, 312009, 312151, 314011, 310695);
				lcSqlstr += lcPremium;
				lcSqlstr += ConcatStringTableParts(312287, 312378, 312459, 312623, 312789, 312870, 312987, 311481, 312287, 313135, 313204, 313336, 313451, 313336, 85447, 313583, 313733, 314048, 310695);
				lcSqlstr += lcPremium;
				lcSqlstr += ConcatStringTableParts(312287, 312378, 312459, 312623, 312789, 312870, 314123, 311481, 312287, 313135, 313204, 313336, 313451, 313336, 85447, 313583, 314295, 314471, 313958);
				lcSqlstr += lcPremium;
				lcSqlstr += ConcatStringTableParts(310800, 310887, 310952, 311100, 311250, 311315, 311416, 311481, 310800, 311528, 311589, 311712, 311819, 311712, 311942, 312009, 312151, 314011, 310695);
				lcSqlstr += lcPremium;
				lcSqlstr += ConcatStringTableParts(312287, 312378, 312459, 312623, 312789, 312870, 314123, 311481, 312287, 313135, 313204, 313336, 313451, 313336, 85447, 313583, 314295, 314548, 314629);
				lcSqlstr = lcSqlstr + StringTable.GetString(314694) + loLdcommon.gcFirmnumber + StringTable.GetString(386);
				lcSqlstr += ConcatStringTableParts(314775, 314872);
				lcSqlstr = lcSqlstr + StringTable.GetString(314959) + lcO;
				lcSqlstr = lcSqlstr + StringTable.GetString(315040) + lcVal4 + StringTable.GetString(386);
				lcSqlstr = lcSqlstr + StringTable.GetString(315172) + lcVal5 + StringTable.GetString(386);
				// Only this second use of lcVal6 swaps one fragment for another before insertion.
				lcSqlstr = lcSqlstr + StringTable.GetString(315253) + lcVal6.Replace(StringTable.GetString(315346), StringTable.GetString(315377)) + StringTable.GetString(15175);
				lcSqlstr += ConcatStringTableParts(315412, 310003, 315517, 315592, 315667, 315734, 315851, 315972, 316049, 316146,
					26613, 26688, 26771, 26854, 26955, 27064, 27143, 27228, 27303, 27398, 27485, 27584, 27669, 27766, 27857, 27960,
					28051, 28178, 28305, 28445, 28585, 28725, 28865, 29005, 29163, 29321, 29455, 29589, 29735, 29881, 30015, 30149, 30283,
					316229, 316338, 316449, 316518, 316635, 316724, 316948, 317210, 317420, 317658, 317896, 141214);
				lcSqlstr = lcSqlstr + StringTable.GetString(247071) + loLdcommon.gcFirmnumber + StringTable.GetString(386);
				// lcM and the optional branch filter go in together. The region and zone filters
				// follow the same pattern further down.
				lcSqlstr = lcSqlstr + StringTable.GetString(317957) + lcM + lcBranchfilter;
				lcSqlstr += ConcatStringTableParts(318064, 7242, 7343, 318137);
				lcSqlstr = lcSqlstr + StringTable.GetString(8539) + lcRegionfilter;
				lcSqlstr += ConcatStringTableParts(8660, 318246, 8860);
				lcSqlstr = lcSqlstr + StringTable.GetString(9000) + lcZonefilter;
				lcSqlstr += ConcatStringTableParts(247751, 10026, 10127, 247824, 10299, 10406, 247909, 10578, 10679, 247982, 10875, 10992,
					248083, 11218, 11335, 248184, 11578, 11699, 248293, 11950, 12090, 248398, 12353, 12491,
					248503, 12760, 12902, 248616, 13175, 13317, 248721, 13598, 13744, 248842, 14033, 14181, 248951, 14452, 14594);
				// Formatting with the invariant culture keeps the date text the same whatever the
				// server's locale.
				lcSqlstr = lcSqlstr + StringTable.GetString(318351) + tdStartdate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(17090);
				lcSqlstr = lcSqlstr + StringTable.GetString(318448) + tdEnddate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(17090);
				lcSqlstr += ConcatStringTableParts(318545, 318582, 318621);

				loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstr, loLdcommon.gcConn);
				// Binding by name lets the parameters from all three filter lists match their
				// placeholders whatever order they were added in.
				loLdcommon.moDataadapter.SelectCommand.BindByName = true;
				loLdcommon.moDataadapter.SelectCommand.Parameters.AddRange(laFilterparameters.ToArray());
				// The connection is already open here, so it stays open after Fill and is closed
				// explicitly below.
				loLdcommon.moDataadapter.Fill(loDt);

				loLdcommon.gcErrormessage = StringTable.GetString(22440) + loDt.Rows.Count.ToString();

				if ((loLdcommon.gcConn.State == ConnectionState.Open))
				{
					loLdcommon.gcConn.Close();
				}

				lcSqlstr = null;

				return loDt;
			}
			catch (Exception loEx)
			{
				string lcStackTrace = string.Empty;

				// When the pattern matches past the start of the trace, only the text from six
				// characters after the match is kept. Otherwise lcStackTrace stays empty.
				if (Regex.IsMatch(loEx.StackTrace, StringTable.GetString(22447)))
				{
					if (Regex.Match(loEx.StackTrace, StringTable.GetString(22447)).Index > 0)
					{
						lcStackTrace = loEx.StackTrace.Substring(Regex.Match(loEx.StackTrace, StringTable.GetString(22447)).Index + 6);
					}
				}

				loLdcommon.gcErrormessage = StringTable.GetString(22471) + loEx.Message + Environment.NewLine + StringTable.GetString(22518) + MethodBase.GetCurrentMethod().Name + StringTable.GetString(43347) + lcStackTrace;
				// lcSqlstr is logged as built so far, so it may be partial or empty depending on
				// where the exception happened.
				loLdcommon.WriteToErrorLog(StringTable.GetString(318658), loEx.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, StringTable.GetString(15175), lcSqlstr);

				if ((loLdcommon.gcConn.State == ConnectionState.Open))
				{
					loLdcommon.gcConn.Close();
				}

				return null;
			}
			finally
			{
				// This runs after the early validation returns as well, so every exit leaves
				// loLdcommon with no adapter and no connection.
				if (loLdcommon.moDataadapter != null)
				{
					loLdcommon.moDataadapter.Dispose();
				}
				loLdcommon.moDataadapter = null;

				if (loLdcommon.gcConn != null)
				{
					loLdcommon.gcConn.Dispose();
				}
				loLdcommon.gcConn = null;
			}
		}

	}
}
