/*
 * Builds and runs a trading-statistics query against an Oracle connection for a date range and
 * returns the result rows as a DataTable, or null on failure. It first checks that the connection
 * is open, that the process bitness matches the OS, and that the dates are in order. It then
 * builds hierarchy and dealer-group filter text from the login context in loLdcommon and runs a
 * probe query whose row count becomes a 1/0 flag. Next it assembles one of two query layouts from
 * StringTable fragments, chosen by tnAcrosssegment, and fills the result. loLdcommon carries the
 * shared state: the connection, the adapter and gcErrormessage, which explains every null return
 * and reports the row count on success. Every exit path disposes the connection and adapter and
 * sets them to null, so the caller must supply a fresh open connection before each call.
 */
using System;
using System.Globalization;
using System.Data;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;
using EmbeddedAssets;

namespace genericfunctions
{
	public partial class genfunction : BLL.BllDisposable
	{
		/// <summary>
		/// Returns null for a closed connection, bitness mismatch, reversed dates or any exception,
		/// with the reason left in loLdcommon.gcErrormessage. The finally block runs on every
		/// return path, including the early ones.
		/// </summary>
		public DataTable TradingStatistics(DateTime tdStartdate, DateTime tdEnddate, int tnDatasessionid , string tcBackend, string tcMainstring, Ldcommon.ldclasslibrary loLdcommon, int tnAcrosssegment)
		{
			// Declared outside the try so the catch block can log the query text as far as it had
			// been built when the exception occurred.
			string lcQuery = string.Empty;
			try
			{
				// This return skips the explicit Close, but the finally block still disposes
				// gcConn and sets it to null.
				if (loLdcommon.gcConn.State != ConnectionState.Open)
				{
					loLdcommon.gcErrormessage = "Connection Closed";
					return null;
				}

				// Only a 64-bit OS running a 32-bit process is rejected. On a 32-bit OS the inner
				// check is never reached.
				if (Environment.Is64BitOperatingSystem == true)
				{
					if (global::System.Environment.Is64BitProcess == false)
					{
						loLdcommon.gcErrormessage = "You are running 64-bit Windows with 32-bit 12c Install Client.  Please install 64-bit 12c Install Client!";

						if (loLdcommon.gcConn.State == ConnectionState.Open)
						{
							loLdcommon.gcConn.Close();
						}
						return null;
					}
				}

				// Equal start and end dates pass. Only a start date later than the end date is
				// rejected.
				if (tdStartdate > tdEnddate)
				{
					loLdcommon.gcErrormessage = "End date should be greater than or equal to Start date";
					if (loLdcommon.gcConn.State == ConnectionState.Open)
					{
						loLdcommon.gcConn.Close();
					}
					return null;
				}

				// Variable Declaration
				string lcSubbranchcode = string.Empty;
				string lcDealergroupfilter = string.Empty;
				// Single quotes are doubled so the user id and firm number can sit inside quoted
				// SQL literals later on, and a null value becomes an empty string.
				string lcUserid = (loLdcommon.gcUserid ?? string.Empty).Replace("'", "''");
				string lcFirmnumber = (loLdcommon.gcFirmnumber ?? string.Empty).Replace("'", "''");
				
				// A branch id must start with "H" to get a hierarchy filter. An empty gcBranchid
				// makes Substring throw, which lands in the catch and returns null.
				if (loLdcommon.gcBranchid.Substring(0, 1) == "H")        // SubHO / Region / ZM
				{
					// Exactly "HO" falls through with lcSubbranchcode still empty, as does any id
					// not starting with "H". The empty text is still spliced between the filter
					// fragments below.
					if (loLdcommon.gcBranchid != "HO")     // HO / Zonal Office / SubHO ---- Other than HO logins allow to filter with region as well
					{
						if (loLdcommon.gnSubho == 1)      // SubHO / Region / ZM
						{
							int lnCnt = 0;
							if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
							{
								lcSubbranchcode = StringTable.GetString(340);
								// Each code is wrapped in fragments 43490 and 386, with 391
								// between codes and 400 closing the list. The loop stops early at
								// the first blank following entry. For {"A","B",""}: open, A, 391,
								// B, 400, break. For {"A","B"}: the last code takes the else
								// branch and closes with 400. An empty array leaves only the
								// opening fragment 340.
								for (lnCnt = 0; lnCnt <= loLdcommon.gaSubbranchho.Length - 1; lnCnt++)
								{
									lcSubbranchcode = lcSubbranchcode + StringTable.GetString(43490) + (loLdcommon.gaSubbranchho[lnCnt] ?? string.Empty).Replace("'", "''") + StringTable.GetString(386);
									// Only entries after the first are tested for blank, so a
									// blank first entry is still wrapped and listed.
									if (lnCnt + 1 <= loLdcommon.gaSubbranchho.Length - 1)
									{
										if (loLdcommon.gaSubbranchho[lnCnt + 1].Trim() != string.Empty)
										{
											lcSubbranchcode += StringTable.GetString(391);
										}
										else
										{
											lcSubbranchcode += StringTable.GetString(400);
											break;
										}

									}
									else
									{
										lcSubbranchcode += StringTable.GetString(400);
									}

								}
								// The dealer-group filter is built only if at least one of the
								// seven filter flags is set.
								if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter ==1 || loLdcommon.gnTeamleaderfilter==1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1)
								{
									lnCnt = 0;
									lcDealergroupfilter += StringTable.GetString(340);
									// Same list shape and early stop as the branch list above. The
									// fragment before each code is picked by the first set flag,
									// in this order: family, sub-family, dealer, current dealer,
									// team leader, introducer, and otherwise relationship.
									for (lnCnt = 0; lnCnt <= loLdcommon.gaSubbranchcode.Length - 1; lnCnt++)
									{
										if (loLdcommon.gnFamilyfilter == 1)
										{
											lcDealergroupfilter = lcDealergroupfilter + StringTable.GetString(403) + (loLdcommon.gaSubbranchcode[lnCnt] ?? string.Empty).Replace("'", "''") + StringTable.GetString(386);
										}
										else if (loLdcommon.gnSubFamilyfilter == 1)
										{
											lcDealergroupfilter = lcDealergroupfilter + StringTable.GetString(436) + (loLdcommon.gaSubbranchcode[lnCnt] ?? string.Empty).Replace("'", "''") + StringTable.GetString(386);
										}
										else if (loLdcommon.gnDealerfilter == 1)
										{
											lcDealergroupfilter = lcDealergroupfilter + StringTable.GetString(475) + (loLdcommon.gaSubbranchcode[lnCnt] ?? string.Empty).Replace("'", "''") + StringTable.GetString(386);
										}
										else if (loLdcommon.gnCurDealerfilter == 1)
										{
											lcDealergroupfilter = lcDealergroupfilter + StringTable.GetString(516) + (loLdcommon.gaSubbranchcode[lnCnt] ?? string.Empty).Replace("'", "''") + StringTable.GetString(386);
										}
										else if (loLdcommon.gnTeamleaderfilter == 1)
										{
											lcDealergroupfilter = lcDealergroupfilter + StringTable.GetString(565) + (loLdcommon.gaSubbranchcode[lnCnt] ?? string.Empty).Replace("'", "''") + StringTable.GetString(386);
										}
										else if (loLdcommon.gnIntroducerfilter == 1)
										{
											lcDealergroupfilter = lcDealergroupfilter + StringTable.GetString(608) + (loLdcommon.gaSubbranchcode[lnCnt] ?? string.Empty).Replace("'", "''") + StringTable.GetString(386);
										}
										else
										{
											lcDealergroupfilter = lcDealergroupfilter + StringTable.GetString(659) + (loLdcommon.gaSubbranchcode[lnCnt] ?? string.Empty).Replace("'", "''") + StringTable.GetString(386);
										}


										// Mirrors the branch-list termination: 391 when a
										// non-blank code follows, 400 and break on a blank one,
										// and 400 after the last element.
										if (lnCnt + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
										{
											if (loLdcommon.gaSubbranchcode[lnCnt + 1].Trim() != string.Empty)
											{
												lcDealergroupfilter += StringTable.GetString(391);
											}
											else
											{
												lcDealergroupfilter += StringTable.GetString(400);
												break;
											}

										}
										else
										{
											lcDealergroupfilter += StringTable.GetString(400);
										}
									}
								}
							}
							else
							{
								// For large lists the filter refers to the firm number and user id
								// instead of spelling out every code.
								lcSubbranchcode = StringTable.GetString(43521);
								lcSubbranchcode = lcSubbranchcode + StringTable.GetString(888) + lcFirmnumber + StringTable.GetString(961) + lcUserid + StringTable.GetString(386);
								lcSubbranchcode += StringTable.GetString(1022);
							}
						}
						else
						{
							// A non-SubHO "H" login is filtered by its own branch code, with
							// quotes doubled.
							lcSubbranchcode = StringTable.GetString(43693) + (loLdcommon.gcBranchcode ?? string.Empty).Replace("'", "''") + StringTable.GetString(386);
						}
					}
				}

				
				// Probe query. Only whether it returns any rows is used, through llTempstoreEmpty,
				// which becomes a literal flag in the main query.
				DataTable loTempstore = new DataTable();
				lcQuery = StringTable.GetString(22975);
				lcQuery += StringTable.GetString(23032);
				lcQuery += StringTable.GetString(23047);
				
				loLdcommon.moDataadapter = new OracleDataAdapter(lcQuery, loLdcommon.gcConn);
				loLdcommon.moDataadapter.Fill(loTempstore);
				bool llTempstoreEmpty = loTempstore.Rows.Count == 0;

				// One fragment reused in every related-party comparison of both query layouts.
				string lcNSArelatedparty = StringTable.GetString(43732);

				// Ordered fragment id lists appended whole inside each union section. The strings
				// are concatenated in array order, so reordering or removing an id changes the
				// SQL.
				int[] laSharedparts = { 47306, 47391, 47496, 47593, 47702, 47797, 47904, 48003, 48092, 48185, 48286, 48391, 48498, 48619, 48751, 48840, 48941, 49030, 49155, 49280, 49418, 49556, 49694, 49832, 49970, 50126, 50282, 50414, 50546, 50690, 50834, 50966, 51098, 51230, 51362, 51461 };
				int[] laClosingparts = { 52088, 32823, 32936, 52181, 52302, 33168, 52427, 32150, 32249, 52492, 32340, 32459, 52593, 32564, 32702, 52690, 33795, 33894, 52765, 33981, 34086, 52852, 34185, 34284, 52927, 34379, 34494, 53030, 34619, 34734, 53133, 34868, 34987, 53244, 35133, 35271, 53351, 35429, 35565, 53458, 35721, 35861, 53573, 36029, 36169, 53680, 36329, 36473, 53803, 36653, 36799, 53914, 36961, 37101 };

				// A value of 0 selects the first layout, and any other value selects the second.
				// Both repeat the same block pattern: an optional access-control clause, the firm
				// number, the start and end dates, and the hierarchy filter.
				if (tnAcrosssegment == 0)
				{
					lcQuery = StringTable.GetString(43737);
					lcQuery += StringTable.GetString(43784);
					lcQuery += StringTable.GetString(43865);
					lcQuery += StringTable.GetString(43946);
					lcQuery += StringTable.GetString(44025);
					// The access-control join is added only when gnAccessControl is 1, and it ties
					// rows to the quoted user id.
					if (loLdcommon.gnAccessControl == 1)
					{
						lcQuery += StringTable.GetString(44072);
						lcQuery += StringTable.GetString(44189);
						lcQuery += StringTable.GetString(44308);
						lcQuery = lcQuery + StringTable.GetString(44423) + lcUserid + StringTable.GetString(386);
					}
					lcQuery = lcQuery + StringTable.GetString(44506) + lcFirmnumber + StringTable.GetString(44577);
					// Dates use a format string from the table with InvariantCulture, so the
					// literal text does not change with the machine's culture settings.
					lcQuery = lcQuery + StringTable.GetString(44590) + tdStartdate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(44675);
					lcQuery = lcQuery + StringTable.GetString(44716) + lcNSArelatedparty + StringTable.GetString(44577);
					lcQuery += StringTable.GetString(44781);
					lcQuery = lcQuery + StringTable.GetString(44862) + tdEnddate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(44675);
					lcQuery += StringTable.GetString(44947);
					lcQuery += StringTable.GetString(45127);
					// lcSubbranchcode is inserted unchanged here, with fragment 15175 closing the
					// clause.
					lcQuery = lcQuery + StringTable.GetString(45220) + lcSubbranchcode + StringTable.GetString(15175);
					lcQuery += StringTable.GetString(45305);
					lcQuery += StringTable.GetString(45336);
					lcQuery += StringTable.GetString(43865);
					lcQuery += StringTable.GetString(43946);
					lcQuery += StringTable.GetString(45379);
					if (loLdcommon.gnAccessControl == 1)
					{
						lcQuery += StringTable.GetString(44072);
						lcQuery += StringTable.GetString(44189);
						lcQuery += StringTable.GetString(44308);
						lcQuery = lcQuery + StringTable.GetString(44423) + lcUserid + StringTable.GetString(386);
					}
					lcQuery = lcQuery + StringTable.GetString(44506) + lcFirmnumber + StringTable.GetString(44577);
					lcQuery = lcQuery + StringTable.GetString(44590) + tdStartdate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(44675);
					lcQuery = lcQuery + StringTable.GetString(44716) + lcNSArelatedparty + StringTable.GetString(44577);
					lcQuery += StringTable.GetString(44781);
					lcQuery = lcQuery + StringTable.GetString(44862) + tdEnddate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(44675);
					lcQuery += StringTable.GetString(45474);
					// Becomes 1 when the probe query returned rows and 0 when it returned none.
					lcQuery = lcQuery + StringTable.GetString(45656) + (llTempstoreEmpty == false ? 1 : 0).ToString() + StringTable.GetString(45699);
					lcQuery += StringTable.GetString(45127);
					lcQuery = lcQuery + StringTable.GetString(45220) + lcSubbranchcode + StringTable.GetString(15175);
					lcQuery += StringTable.GetString(45710);
					lcQuery += StringTable.GetString(45727);
					lcQuery += StringTable.GetString(43784);
					lcQuery += StringTable.GetString(45768);
					lcQuery += StringTable.GetString(45853);
					lcQuery += StringTable.GetString(45936);
					if (loLdcommon.gnAccessControl == 1)
					{
						lcQuery += StringTable.GetString(44072);
						lcQuery += StringTable.GetString(45991);
						lcQuery += StringTable.GetString(46114);
						lcQuery = lcQuery + StringTable.GetString(44423) + lcUserid + StringTable.GetString(386);
					}
					lcQuery = lcQuery + StringTable.GetString(46233) + lcFirmnumber + StringTable.GetString(44577);
					lcQuery = lcQuery + StringTable.GetString(46308) + tdStartdate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(44675);
					lcQuery = lcQuery + StringTable.GetString(46397) + tdEnddate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(44675);
					lcQuery += StringTable.GetString(46486);
					// In these blocks any ":Hierarchychainfilter" text in the branch filter is
					// replaced with an empty quoted literal before insertion.
					lcQuery = lcQuery + StringTable.GetString(46682) + lcSubbranchcode.Replace(":Hierarchychainfilter", "''") + StringTable.GetString(15175);
					lcQuery += StringTable.GetString(45305);
					lcQuery += StringTable.GetString(45336);
					lcQuery += StringTable.GetString(45768);
					lcQuery += StringTable.GetString(45853);
					lcQuery += StringTable.GetString(46872);
					if (loLdcommon.gnAccessControl == 1)
					{
						lcQuery += StringTable.GetString(44072);
						lcQuery += StringTable.GetString(45991);
						lcQuery += StringTable.GetString(46114);
						lcQuery = lcQuery + StringTable.GetString(44423) + lcUserid + StringTable.GetString(386);
					}
					lcQuery = lcQuery + StringTable.GetString(46233) + lcFirmnumber + StringTable.GetString(44577);
					lcQuery = lcQuery + StringTable.GetString(46308) + tdStartdate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(44675);
					lcQuery = lcQuery + StringTable.GetString(46397) + tdEnddate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(44675);
					lcQuery += StringTable.GetString(46486);
					lcQuery = lcQuery + StringTable.GetString(46975) + (llTempstoreEmpty == false ? 1 : 0).ToString() + StringTable.GetString(15175);
					lcQuery = lcQuery + StringTable.GetString(46682) + lcSubbranchcode.Replace(":Hierarchychainfilter", "''") + StringTable.GetString(15175);
					// The first of two union sections built from fixed lists around the shared and
					// closing fragment arrays. Each section ends with the firm number and the
					// dealer-group filter.
					foreach (int lnPart in new int[] { 47026, 47039, 47134, 47235 })
					{
						lcQuery += StringTable.GetString(lnPart);
					}
					foreach (int lnPart in laSharedparts)
					{
						lcQuery += StringTable.GetString(lnPart);
					}
					foreach (int lnPart in new int[] { 51582, 51681, 51780, 51841, 51916, 51981 })
					{
						lcQuery += StringTable.GetString(lnPart);
					}
					foreach (int lnPart in laClosingparts)
					{
						lcQuery += StringTable.GetString(lnPart);
					}
					// lcDealergroupfilter is appended as built and is empty when no dealer flag
					// was set or the large-list path was taken.
					lcQuery = lcQuery + StringTable.GetString(54025) + lcFirmnumber + StringTable.GetString(386) + lcDealergroupfilter;
					// The second section differs from the first only in these joining fragment
					// lists (54080… and 54350…).
					foreach (int lnPart in new int[] { 54080, 54107, 37740, 54174, 47134, 54265 })
					{
						lcQuery += StringTable.GetString(lnPart);
					}
					foreach (int lnPart in laSharedparts)
					{
						lcQuery += StringTable.GetString(lnPart);
					}
					foreach (int lnPart in new int[] { 54350, 54445, 51780, 54540, 51916, 54607 })
					{
						lcQuery += StringTable.GetString(lnPart);
					}
					foreach (int lnPart in laClosingparts)
					{
						lcQuery += StringTable.GetString(lnPart);
					}
					lcQuery = lcQuery + StringTable.GetString(54025) + lcFirmnumber + StringTable.GetString(386) + lcDealergroupfilter;
					// Closing fragments that end the zero-layout query.
					lcQuery += StringTable.GetString(54710);
					lcQuery += StringTable.GetString(54733);
					lcQuery += StringTable.GetString(43228);
					lcQuery += StringTable.GetString(54794);
				}
				else
				{
					// The other layout uses the same filtered blocks in a different order and
					// joined with 54860/54881. It has only one shared/closing section instead of
					// two.
					lcQuery = StringTable.GetString(54815);
					lcQuery += StringTable.GetString(43784);
					lcQuery += StringTable.GetString(43865);
					lcQuery += StringTable.GetString(43946);
					lcQuery += StringTable.GetString(44025);
					if (loLdcommon.gnAccessControl == 1)
					{
						lcQuery += StringTable.GetString(44072);
						lcQuery += StringTable.GetString(44189);
						lcQuery += StringTable.GetString(44308);
						lcQuery = lcQuery + StringTable.GetString(44423) + lcUserid + StringTable.GetString(386);
					}
					lcQuery = lcQuery + StringTable.GetString(44506) + lcFirmnumber + StringTable.GetString(44577);
					lcQuery = lcQuery + StringTable.GetString(44590) + tdStartdate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(44675);
					lcQuery = lcQuery + StringTable.GetString(44716) + lcNSArelatedparty + StringTable.GetString(44577);
					lcQuery += StringTable.GetString(44781);
					lcQuery = lcQuery + StringTable.GetString(44862) + tdEnddate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(44675);
					lcQuery += StringTable.GetString(45474);
					lcQuery += StringTable.GetString(45127);
					lcQuery = lcQuery + StringTable.GetString(45220) + lcSubbranchcode + StringTable.GetString(15175);
					lcQuery += StringTable.GetString(54860);
					lcQuery += StringTable.GetString(54881);
					lcQuery += StringTable.GetString(45768);
					lcQuery += StringTable.GetString(45853);
					lcQuery += StringTable.GetString(45936);
					if (loLdcommon.gnAccessControl == 1)
					{
						lcQuery += StringTable.GetString(44072);
						lcQuery += StringTable.GetString(45991);
						lcQuery += StringTable.GetString(46114);
						lcQuery = lcQuery + StringTable.GetString(44423) + lcUserid + StringTable.GetString(386);
					}
					lcQuery = lcQuery + StringTable.GetString(46233) + lcFirmnumber + StringTable.GetString(44577);
					lcQuery = lcQuery + StringTable.GetString(46308) + tdStartdate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(44675);
					lcQuery = lcQuery + StringTable.GetString(46397) + tdEnddate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(44675);
					lcQuery += StringTable.GetString(46486);
					lcQuery = lcQuery + StringTable.GetString(46682) + lcSubbranchcode.Replace(":Hierarchychainfilter", "''") + StringTable.GetString(15175);
					lcQuery += StringTable.GetString(54860);
					lcQuery += StringTable.GetString(54881);
					lcQuery += StringTable.GetString(43865);
					lcQuery += StringTable.GetString(43946);
					lcQuery += StringTable.GetString(45379);
					if (loLdcommon.gnAccessControl == 1)
					{
						lcQuery += StringTable.GetString(44072);
						lcQuery += StringTable.GetString(44189);
						lcQuery += StringTable.GetString(44308);
						lcQuery = lcQuery + StringTable.GetString(44423) + lcUserid + StringTable.GetString(386);
					}
					lcQuery = lcQuery + StringTable.GetString(44506) + lcFirmnumber + StringTable.GetString(44577);
					lcQuery = lcQuery + StringTable.GetString(44590) + tdStartdate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(44675);
					lcQuery = lcQuery + StringTable.GetString(44716) + lcNSArelatedparty + StringTable.GetString(44577);
					lcQuery += StringTable.GetString(44781);
					lcQuery = lcQuery + StringTable.GetString(44862) + tdEnddate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(44675);
					lcQuery += StringTable.GetString(45474);
					lcQuery += StringTable.GetString(45127);
					// In this layout the probe flag comes after fragment 45127, not before it.
					lcQuery = lcQuery + StringTable.GetString(45656) + (llTempstoreEmpty == false ? 1 : 0).ToString() + StringTable.GetString(45699);
					lcQuery = lcQuery + StringTable.GetString(45220) + lcSubbranchcode + StringTable.GetString(15175);
					lcQuery += StringTable.GetString(54860);
					lcQuery += StringTable.GetString(54881);
					lcQuery += StringTable.GetString(45768);
					lcQuery += StringTable.GetString(45853);
					lcQuery += StringTable.GetString(46872);
					if (loLdcommon.gnAccessControl == 1)
					{
						lcQuery += StringTable.GetString(44072);
						lcQuery += StringTable.GetString(45991);
						lcQuery += StringTable.GetString(46114);
						lcQuery = lcQuery + StringTable.GetString(44423) + lcUserid + StringTable.GetString(386);
					}
					lcQuery = lcQuery + StringTable.GetString(46233) + lcFirmnumber + StringTable.GetString(44577);
					lcQuery = lcQuery + StringTable.GetString(46308) + tdStartdate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(44675);
					lcQuery = lcQuery + StringTable.GetString(46397) + tdEnddate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(44675);
					lcQuery += StringTable.GetString(46486);
					lcQuery = lcQuery + StringTable.GetString(46975) + (llTempstoreEmpty == false ? 1 : 0).ToString() + StringTable.GetString(15175);
					// This branch-filter clause is closed with 54922 instead of 15175.
					lcQuery = lcQuery + StringTable.GetString(46682) + lcSubbranchcode.Replace(":Hierarchychainfilter", "''") + StringTable.GetString(54922);
					foreach (int lnPart in new int[] { 54927, 47134, 55020 })
					{
						lcQuery += StringTable.GetString(lnPart);
					}
					foreach (int lnPart in laSharedparts)
					{
						lcQuery += StringTable.GetString(lnPart);
					}
					foreach (int lnPart in new int[] { 55095, 55192, 51780, 55289, 51916, 55360 })
					{
						lcQuery += StringTable.GetString(lnPart);
					}
					foreach (int lnPart in laClosingparts)
					{
						lcQuery += StringTable.GetString(lnPart);
					}
					// Firm number and dealer-group filter follow the closing fragments, as in the
					// zero layout.
					lcQuery = lcQuery + StringTable.GetString(54025) + lcFirmnumber + StringTable.GetString(386) + lcDealergroupfilter;
					lcQuery += StringTable.GetString(54080);
					lcQuery += StringTable.GetString(55465);
					lcQuery += StringTable.GetString(43228);
					lcQuery += StringTable.GetString(54794);
				}
				DataTable loData = new DataTable();
				
				// A new adapter replaces the probe query's adapter on loLdcommon. Only this last
				// one is disposed in the finally block.
				loLdcommon.moDataadapter = new OracleDataAdapter(lcQuery, loLdcommon.gcConn);
				loLdcommon.moDataadapter.Fill(loData);
				// gcErrormessage also carries the success message, which here is the retrieved row
				// count.
				loLdcommon.gcErrormessage = "Rows retrieved- " + loData.Rows.Count.ToString();
				// Closed before returning, and the finally block then disposes the connection and
				// clears the reference.
				if (loLdcommon.gcConn.State == ConnectionState.Open)
				{
					loLdcommon.gcConn.Close();
				}

				lcQuery = null;
				// The probe table is no longer needed once its row count has been turned into the
				// flag.
				loTempstore?.Dispose();
				loTempstore = null;
				return loData;
			}

			catch (System.Exception loExp)
			{

				// Stays empty unless the stack trace contains "Form1.vb" past its first character.
				// In that case it holds the trace text starting six characters after the match.
				string lcStacktrace = string.Empty;
				if (Regex.IsMatch(loExp.StackTrace, "Form1.vb") == true)
				{

					if (Regex.Match(loExp.StackTrace, "Form1.vb").Index > 0)
					{
						lcStacktrace = loExp.StackTrace.Substring(Regex.Match(loExp.StackTrace, "Form1.vb").Index + 6);
					}
				}
				// The message combines the exception text, the current method's name and the
				// trimmed trace. Callers read it after getting null.
				loLdcommon.gcErrormessage = "Error - " + loExp.Message + System.Environment.NewLine + "Error at - " + System.Reflection.MethodBase.GetCurrentMethod().Name + " :" + lcStacktrace;

				// The log receives the full stack trace plus lcQuery, which holds the partly built
				// query or the last one run.
				loLdcommon.WriteToErrorLog("COMIP-Subbroker", loExp.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "", lcQuery);
				// Only an open connection is closed here. Disposal happens in the finally block
				// whether or not it was open.
				if (loLdcommon.gcConn.State == ConnectionState.Open)
				{
					loLdcommon.gcConn.Close();
				}
				return null;
			}

			finally
			{
				// Runs after every return. loLdcommon.moDataadapter and gcConn are always null
				// afterwards, so any later use of loLdcommon needs a new connection assigned
				// first.
				loLdcommon.moDataadapter?.Dispose();
				loLdcommon.moDataadapter = null;
				loLdcommon.gcConn?.Dispose();
				loLdcommon.gcConn = null;

			}
		}
	}

}
