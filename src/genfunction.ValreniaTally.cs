/*
 * Builds one of several large Oracle query texts from numbered string-table entries and runs it on
 * the connection held by a shared ldclasslibrary object, returning the rows as a DataTable. An
 * integer selection chooses which text is built. The caller's filter strings, the firm number and,
 * for some selections, the financial year, transaction date and custodian flag are spliced in
 * between fixed entries. The branch filter is turned into a text fragment plus a list of bind
 * parameters. Status and error messages go back through loLdcommon.gcErrormessage, and a failure
 * returns null instead of throwing. The connection and data adapter stored on loLdcommon are
 * disposed and set to null on every exit, so each call needs a newly opened connection.
 */
using System;
using System.Data;
using System.Globalization;
using EmbeddedAssets;
using Oracle.ManagedDataAccess.Client;

namespace genericfunctions
{
    public partial class genfunction : BLL.BllDisposable
    {
        /// <summary>
        /// Returns the filled table on success and null when a precondition is refused or an
        /// exception is caught. Selections 1, 2, 22, 3 and 4 each have a branch; with any other
        /// value the text stays empty and that empty text is handed to the adapter. Some arguments
        /// are read by only one selection: tdTransactiondate by 4, tnIncludecustodian,
        /// tcBsemoneyfilter, tcNsemoneyfilter and tcFomoneyfilter by 3. tcInclchargesfilter is read
        /// only by 2 and 22.
        /// </summary>
        public DataTable ValreniaTally(DateTime tdTransactiondate, string tcBillfilter, string tcLedgerfilter, string tcBranchfilter, Ldcommon.ldclasslibrary loLdcommon, int tnAngleselection, string tcCashfilter, string tcFofilter, string tcBsemoneyfilter, string tcNsemoneyfilter, string tcFomoneyfilter, string tcInclchargesfilter, int tnIncludecustodian)
        {
            // Concatenates the entries for the given ids in argument order, so the order of the
            // ids is the order of the query text. A repeated id repeats its text, and an empty id
            // list yields an empty string.
            string JoinText(params int[] taIds)
            {
                string lcText = string.Empty;
                foreach (int lnId in taIds)
                {
                    lcText += StringTable.GetString(lnId);
                }
                return lcText;
            }

            // Declared outside the try so the catch can pass whatever text was built before a
            // failure to the error log.
            string lcSql = String.Empty;
            try
            {
                // A connection that is not open is refused before any text is built. The finally
                // block still runs on this early return, so the connection object is disposed and
                // set to null anyway.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = StringTable.GetString(122);
                    return null;
                }
                // On a 64-bit operating system the query runs only in a 64-bit process. A 32-bit
                // process gets the message from entry 1 and a null result.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = StringTable.GetString(1);
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }
                // Every selection except 4 needs non-empty bill and ledger filters. Selection 4
                // still appends tcBillfilter in its first block, but it accepts an empty one.
                if (!(tnAngleselection == 4))
                {
                    if (String.IsNullOrEmpty(tcBillfilter))
                    {
                        loLdcommon.gcErrormessage = StringTable.GetString(56136);
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                    if (String.IsNullOrEmpty(tcLedgerfilter))
                    {
                        loLdcommon.gcErrormessage = StringTable.GetString(56207);
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }
                // Stays empty when no branch filter is given. Every later concatenation, and every
                // Replace on it, then adds nothing.
                string lcBranchfilter = string.Empty;
                var laFilterparameters = new System.Collections.Generic.List<OracleParameter>();
                if (!(String.IsNullOrEmpty(tcBranchfilter)))
                {
                    // Trailing single quotes are trimmed from the opening entry, leading ones from
                    // the closing entry, and both ends of the name passed to BindFilterlist. No
                    // quote from those entries ends up next to the generated list.
                    // laFilterparameters is attached to the command only after the text is built.
                    lcBranchfilter = StringTable.GetString(22579).TrimEnd('\'') + BindFilterlist(tcBranchfilter, "branch", StringTable.GetString(22625).Trim('\''), laFilterparameters) + StringTable.GetString(56282).TrimStart('\'');
                }
                // Each case appends fixed entries in a set order, with caller values placed
                // between them. Moving an id or a splice point changes the structure of the
                // statement.
                switch (tnAngleselection)
                {
                    case 1:
                        lcSql += JoinText(56287, 56310, 56482, 56569, 56660, 56747, 56850, 56953);
                        // The firm number always sits between an opening entry and entry 386. This
                        // pairing recurs in every block that filters by firm.
                        lcSql += StringTable.GetString(57034) + loLdcommon.gcFirmnumber + StringTable.GetString(386);
                        lcSql += JoinText(57107, 57214);
                        // The bill filter and branch fragment go in unchanged here and again in
                        // the second block, so both parts are given the same conditions.
                        lcSql += StringTable.GetString(57291) + tcBillfilter + lcBranchfilter;
                        lcSql += JoinText(57382, 57411, 57510, 57569, 57624, 45305, 57677, 56482, 56569, 56660, 56747, 56850, 56953);
                        lcSql += StringTable.GetString(57034) + loLdcommon.gcFirmnumber + StringTable.GetString(386);
                        lcSql += JoinText(57107, 57849);
                        lcSql += StringTable.GetString(57291) + tcBillfilter + lcBranchfilter;
                        lcSql += JoinText(57382, 57411, 57510, 57569, 57926, 57983, 58008, 58123, 58212, 58309, 58398, 58511, 58620);
                        // Before appending, the branch fragment is rewritten by replacing the text
                        // of entry 16928 with entry 58748. The cash, charges and fo blocks use
                        // other replacement entries (16955, 80718, 17968), so one fragment is
                        // adapted to each sub-query.
                        lcSql += StringTable.GetString(58673) + loLdcommon.gcFirmnumber + StringTable.GetString(386) + tcLedgerfilter + lcBranchfilter.Replace(StringTable.GetString(16928), StringTable.GetString(58748));
                        lcSql += JoinText(58783, 58858, 58994, 59069, 24971, 59154, 59217, 59280, 59339, 59404, 59447, 59534, 59678);
                        lcSql += StringTable.GetString(59751) + loLdcommon.gcFirmnumber + StringTable.GetString(386);
                        lcSql += JoinText(18248, 59862, 59885, 60021, 60112, 60211, 60302, 60401, 60498, 60553, 60634);
                        lcSql += StringTable.GetString(60737) + loLdcommon.gcFirmnumber + StringTable.GetString(386) + tcLedgerfilter + lcBranchfilter.Replace(StringTable.GetString(16928), StringTable.GetString(58748));
                        lcSql += JoinText(60818, 60901, 24971, 60984, 59154, 59217, 61047, 61108, 61131, 61269, 61362, 61463, 61556, 61657, 61756);
                        // This block appends the ledger filter with no branch fragment, unlike the
                        // two ledger blocks before it.
                        lcSql += StringTable.GetString(61813) + loLdcommon.gcFirmnumber + StringTable.GetString(386) + tcLedgerfilter;
                        lcSql += JoinText(61896, 61981, 62066, 62290, 62552, 62798, 17214, 63076, 63143, 63210, 63277, 63340, 63433, 63542, 63619);
                        // This id list recurs unchanged in the second half of the case. The list
                        // that follows also recurs there, with only its first id changed (71154
                        // becomes 76156), so the same long passage is emitted twice with a
                        // different lead-in.
                        lcSql += JoinText(63720, 63745, 63854, 63957, 64129, 64232, 64404, 64509, 64681, 64798, 64970, 65089, 65212, 65305, 65491, 65604, 65790, 65909, 66085, 66194, 66370, 66485, 66671, 66786, 66972, 67093, 67279, 67404, 67590, 67722, 67845, 67942, 68065, 68178, 68301, 68400, 68523, 68624, 68747, 68848, 68971, 69058, 69181, 69266, 69389, 69472, 69595, 69662, 69785, 69844, 69967, 70066, 70189, 70282, 70405, 70476, 70599, 70670, 70793, 70864, 70987, 71058, 71091);
                        lcSql += JoinText(71154, 63720, 63745, 71205, 63957, 71246, 64232, 71281, 64509, 71316, 64798, 71353, 65089, 71390, 65305, 71425, 65604, 71462, 65909, 71499, 66194, 71536, 66485, 71573, 66786, 71610, 67093, 71647, 67404, 71684, 67722, 71721, 68178, 71756, 68400, 71791, 68624, 71826, 68848, 71861, 69058, 71896, 69266, 71931, 67942, 71968, 69472, 72005, 69662, 72042, 69844, 72079, 70066, 72116, 70282, 72153, 70476, 72190, 70670, 72227, 70864, 72264, 71058, 72301);
                        lcSql += JoinText(72342, 72397, 72500, 72611, 72815, 72993, 73209, 73405, 73579, 73751, 73768, 73817, 73912, 73995, 74094, 74185, 74234, 74382, 74512, 74666, 74804, 74853, 75033, 75189, 75377, 75549);
                        lcSql += StringTable.GetString(75624) + loLdcommon.gcFirmnumber + StringTable.GetString(386);
                        lcSql += JoinText(75677, 75766, 75873, 75892, 75959, 76034, 76085);
                        lcSql += JoinText(63720, 63745, 63854, 63957, 64129, 64232, 64404, 64509, 64681, 64798, 64970, 65089, 65212, 65305, 65491, 65604, 65790, 65909, 66085, 66194, 66370, 66485, 66671, 66786, 66972, 67093, 67279, 67404, 67590, 67722, 67845, 67942, 68065, 68178, 68301, 68400, 68523, 68624, 68747, 68848, 68971, 69058, 69181, 69266, 69389, 69472, 69595, 69662, 69785, 69844, 69967, 70066, 70189, 70282, 70405, 70476, 70599, 70670, 70793, 70864, 70987, 71058, 71091);
                        lcSql += JoinText(76156, 63720, 63745, 71205, 63957, 71246, 64232, 71281, 64509, 71316, 64798, 71353, 65089, 71390, 65305, 71425, 65604, 71462, 65909, 71499, 66194, 71536, 66485, 71573, 66786, 71610, 67093, 71647, 67404, 71684, 67722, 71721, 68178, 71756, 68400, 71791, 68624, 71826, 68848, 71861, 69058, 71896, 69266, 71931, 67942, 71968, 69472, 72005, 69662, 72042, 69844, 72079, 70066, 72116, 70282, 72153, 70476, 72190, 70670, 72227, 70864, 72264, 71058, 72301);
                        lcSql += JoinText(76181, 76204);
                        break;
                    case 2:
                        // Cases 2 and 22 are built alike. They differ only in some ids of four
                        // lists: those after the first ledger block, the cash block, the charges
                        // block and the fo block.
                        lcSql += JoinText(76237, 76288, 60112, 60211, 76418, 60498);
                        lcSql += StringTable.GetString(60737) + loLdcommon.gcFirmnumber + StringTable.GetString(386) + tcLedgerfilter + lcBranchfilter.Replace(StringTable.GetString(16928), StringTable.GetString(58748));
                        lcSql += JoinText(76558, 60818, 60901, 24971, 59154, 59217, 61047, 76659, 76710, 76781, 76868, 76959, 77046, 77095, 77206, 77271, 77439, 77613, 77730, 77902, 78070, 78244, 78361, 78533, 78596, 77206, 77271, 78649, 77613, 78817, 77902, 78983, 78244, 79151, 78533, 79317, 79440);
                        // The cash filter is appended as given. The branch fragment follows, with
                        // entry 16928 replaced by entry 16955.
                        lcSql += StringTable.GetString(79499) + loLdcommon.gcFirmnumber + StringTable.GetString(386) + tcCashfilter + lcBranchfilter.Replace(StringTable.GetString(16928), StringTable.GetString(16955));
                        lcSql += JoinText(79582, 79679, 79724, 79795, 79862, 79931, 76710, 79986, 80103, 80237, 80354, 80490);
                        // tcInclchargesfilter is appended as given, with the firm number before
                        // it. Entry 15175 and the branch fragment rewritten with entry 80718
                        // follow on the next line.
                        lcSql += StringTable.GetString(80605) + loLdcommon.gcFirmnumber + StringTable.GetString(386) + tcInclchargesfilter;
                        lcSql += StringTable.GetString(15175) + lcBranchfilter.Replace(StringTable.GetString(16928), StringTable.GetString(80718));
                        lcSql += JoinText(79679, 80773, 80874, 80983, 81082, 76710, 81129, 81220, 81315, 77046, 81406, 81521, 81590, 81816, 81954, 82146, 82382, 82572, 81816, 81954, 82798, 82382, 83034, 83107, 83184, 83311, 83366, 83435, 83663, 83803, 84039, 84277, 84511, 83663, 84739, 84975, 85213, 85447, 85522, 85601, 85718, 85787);
                        // tcFofilter is followed by the branch fragment with entry 16928 replaced
                        // by entry 17968.
                        lcSql += StringTable.GetString(85854) + loLdcommon.gcFirmnumber + StringTable.GetString(386) + tcFofilter + lcBranchfilter.Replace(StringTable.GetString(16928), StringTable.GetString(17968));
                        lcSql += JoinText(85941, 79679, 86042, 86117, 86188, 86259, 86537, 86620, 86918, 87058, 87256, 87383, 87723, 87812, 87933, 88073, 88229, 88377, 88490, 88698, 88930, 89150, 89280, 89544, 89840, 90120);
                        lcSql += StringTable.GetString(90199) + loLdcommon.gcFirmnumber + StringTable.GetString(386);
                        lcSql += JoinText(90274, 90568, 90904, 90933, 91187, 91246);
                        break;
                    case 22:
                        lcSql += JoinText(76237, 76288, 60112, 60211, 76418, 60498);
                        lcSql += StringTable.GetString(60737) + loLdcommon.gcFirmnumber + StringTable.GetString(386) + tcLedgerfilter + lcBranchfilter.Replace(StringTable.GetString(16928), StringTable.GetString(58748));
                        lcSql += JoinText(76558, 60818, 60901, 24971, 59154, 59217, 61047, 76659, 76710, 91514, 91613, 91728, 77046, 77095, 77206, 77271, 77439, 77613, 77730, 77902, 78070, 78244, 78361, 78533, 78596, 77206, 77271, 78649, 77613, 78817, 77902, 78983, 78244, 79151, 78533, 79317, 79440);
                        lcSql += StringTable.GetString(79499) + loLdcommon.gcFirmnumber + StringTable.GetString(386) + tcCashfilter + lcBranchfilter.Replace(StringTable.GetString(16928), StringTable.GetString(16955));
                        lcSql += JoinText(79582, 79679, 91827, 91910, 92001, 79931, 76710, 92082, 92183, 92300, 80354, 80490, 92401, 92486, 92634, 92774, 92924);
                        lcSql += StringTable.GetString(80605) + loLdcommon.gcFirmnumber + StringTable.GetString(386) + tcInclchargesfilter;
                        lcSql += StringTable.GetString(15175) + lcBranchfilter.Replace(StringTable.GetString(16928), StringTable.GetString(80718));
                        lcSql += JoinText(79679, 93056, 93141, 93234, 81082, 76710, 93317, 93420, 93539, 77046, 81406, 81521, 81590, 81816, 81954, 82146, 82382, 82572, 81816, 81954, 82798, 82382, 83034, 83107, 83184, 83311, 83366, 83435, 83663, 83803, 84039, 84277, 84511, 83663, 84739, 84975, 85213, 85447, 85522, 85601, 85718, 85787);
                        lcSql += StringTable.GetString(85854) + loLdcommon.gcFirmnumber + StringTable.GetString(386) + tcFofilter + lcBranchfilter.Replace(StringTable.GetString(16928), StringTable.GetString(17968));
                        lcSql += JoinText(85941, 79679, 93642, 93729, 93824, 86259, 86537, 86620, 86918, 87058, 87256, 87383, 87723, 87812, 87933, 88073, 88229, 88377, 88490, 88698, 88930, 89150, 89280, 89544, 89840, 90120);
                        lcSql += StringTable.GetString(90199) + loLdcommon.gcFirmnumber + StringTable.GetString(386);
                        lcSql += JoinText(90274, 90568, 90904, 90933, 91187, 91246);
                        break;
                    case 3:
                        // Selection 3 applies the branch fragment only to its ledger block. The
                        // money filters and the cash filter that follow are each enclosed on both
                        // sides by entry 15175.
                        lcSql += JoinText(93907, 76288, 60112, 60211, 93960, 94069, 60498, 94209, 94286, 94401, 94508, 94603, 94722);
                        lcSql += StringTable.GetString(60737) + loLdcommon.gcFirmnumber + StringTable.GetString(386) + tcLedgerfilter + lcBranchfilter.Replace(StringTable.GetString(16928), StringTable.GetString(58748));
                        lcSql += JoinText(60818, 60901, 94833, 24971, 59154, 59217, 59280, 94993, 41222, 95054, 95101, 95259, 95378, 95489, 95663, 95718, 95848, 95990, 96051, 96187, 96296, 96389, 96472, 96612);
                        lcSql += StringTable.GetString(96744) + loLdcommon.gcFirmnumber + StringTable.GetString(386);
                        lcSql += StringTable.GetString(15175) + tcBsemoneyfilter + StringTable.GetString(15175);
                        lcSql += JoinText(96839, 96868, 96955, 97034, 97109, 41222, 97232, 97291, 97449, 97576, 95489, 97695, 97895, 98039, 98136, 98276, 98448);
                        // Only selection 3 reads gcFinancialyear. It is placed between entry 98628
                        // and entry 386, in the same way the firm number is.
                        lcSql += StringTable.GetString(98628) + loLdcommon.gcFinancialyear + StringTable.GetString(386);
                        lcSql += JoinText(23511, 98731, 98875);
                        lcSql += StringTable.GetString(99011) + loLdcommon.gcFirmnumber + StringTable.GetString(386);
                        lcSql += StringTable.GetString(99106);
                        lcSql += StringTable.GetString(15175) + tcNsemoneyfilter + StringTable.GetString(15175);
                        lcSql += JoinText(96839, 99308, 99395, 99482, 97109, 45305, 99565, 76868, 76959, 95489, 99690, 99737, 99836, 78596, 99945, 100060, 100155, 100226, 23511, 100279, 100398);
                        lcSql += StringTable.GetString(100501) + loLdcommon.gcFirmnumber + StringTable.GetString(386);
                        lcSql += StringTable.GetString(100572);
                        // The custodian flag is written into the text as its decimal digits. It
                        // also chooses between two entries below.
                        lcSql += StringTable.GetString(100645) + tnIncludecustodian.ToString() + StringTable.GetString(15175);
                        lcSql += JoinText(100684, 100775);
                        lcSql += StringTable.GetString(15175) + tcCashfilter + StringTable.GetString(15175);
                        lcSql += JoinText(96839, 100864, 100919, 100970, 97109, 41222, 101021, 101068, 101226, 101362, 101489);
                        // A flag of exactly 1 appends entry 101645. Any other value, including 0
                        // or a negative number, appends entry 102043.
                        if (tnIncludecustodian == 1)
                        {
                            lcSql += StringTable.GetString(101645);
                        }
                        else
                        {
                            lcSql += StringTable.GetString(102043);
                        }
                        lcSql += JoinText(102213, 102365, 102478, 102525, 102628, 102739, 102846, 41222, 102967, 103006, 103152, 103275, 95489, 103390, 104032, 23511, 104121, 104261);
                        lcSql += StringTable.GetString(104384) + loLdcommon.gcFirmnumber + StringTable.GetString(386);
                        lcSql += StringTable.GetString(15175) + tcFomoneyfilter + StringTable.GetString(15175);
                        lcSql += JoinText(96839, 104475, 104550, 104633, 97109, 104712, 104729, 86537, 104993, 105277, 105423, 105530, 105579, 105791, 83311, 105923, 106048, 106101, 106239, 106266, 106393, 106525, 106584, 106724, 106870, 95990, 107004, 107148, 107225, 107371, 107408, 107439, 107554, 107673, 107724, 107854, 107990, 108115, 108166, 108283, 108334, 108470, 108531, 108667, 108760, 108877, 109017, 109173, 109321, 109438, 109648, 109882, 110104, 110201, 110451, 110733, 90120);
                        lcSql += StringTable.GetString(90199) + loLdcommon.gcFirmnumber + StringTable.GetString(386);
                        lcSql += JoinText(110999, 111279, 90904, 111601, 91187, 111841);
                        break;
                    case 4:
                        // Selection 4 starts from an empty text, which is the state every case
                        // begins in.
                        lcSql = string.Empty;
                        lcSql += JoinText(112095, 112148, 112298, 112512);
                        lcSql += StringTable.GetString(112607) + loLdcommon.gcFirmnumber + StringTable.GetString(386);
                        // The date is formatted with the pattern in entry 17069 under
                        // InvariantCulture, so the text does not depend on the server's regional
                        // settings. Each of the date splices below repeats this same pattern and
                        // its closing entry 17090.
                        lcSql += StringTable.GetString(112704) + tdTransactiondate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(17090) + tcBillfilter;
                        lcSql += JoinText(112831, 112870, 112963, 113028, 113190, 113410, 113511, 113594, 113734, 113880, 113967, 114113, 114243, 114320, 114454, 114588, 114724);
                        // Selection 4 never appends lcBranchfilter, and its bind parameters are
                        // likewise not attached to the command.
                        lcSql += StringTable.GetString(114862) + loLdcommon.gcFirmnumber + StringTable.GetString(386);
                        lcSql += StringTable.GetString(114931);
                        lcSql += StringTable.GetString(115018) + tdTransactiondate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(17090);
                        lcSql += JoinText(115099, 115164, 115235, 115425, 115494);
                        // The cash filter here is appended directly after entry 115565, with no
                        // branch fragment and no enclosing entries.
                        lcSql += StringTable.GetString(115565) + tcCashfilter;
                        lcSql += JoinText(115636, 115669, 115766, 115801, 115965, 116179, 116274, 113594, 113734, 113880, 113967, 114113, 114243, 114320, 114454, 114588, 114724);
                        lcSql += StringTable.GetString(114862) + loLdcommon.gcFirmnumber + StringTable.GetString(386);
                        lcSql += StringTable.GetString(116353);
                        lcSql += StringTable.GetString(116448) + tdTransactiondate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(17090);
                        lcSql += JoinText(116537, 116634, 116707, 116784, 116863, 117061);
                        lcSql += StringTable.GetString(117140) + tcCashfilter;
                        lcSql += JoinText(117219, 117262, 117361, 117434, 117594, 117808, 117903, 117996, 118138, 114243, 118286, 118416, 118546, 118678);
                        lcSql += StringTable.GetString(46233) + loLdcommon.gcFirmnumber + StringTable.GetString(386);
                        lcSql += JoinText(118812, 118903, 118994, 119085, 119164);
                        lcSql += StringTable.GetString(119249) + tdTransactiondate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(17090);
                        // tcFofilter is appended in two blocks of this selection, each time after
                        // its own date splice.
                        lcSql += StringTable.GetString(119340) + tcFofilter;
                        lcSql += JoinText(102478, 119423, 119528, 117434, 117594, 117808, 119569, 117996, 118138, 114243, 118286, 118416, 118546, 118678);
                        lcSql += StringTable.GetString(119658) + loLdcommon.gcFirmnumber + StringTable.GetString(386);
                        lcSql += JoinText(119735, 119830, 119915, 120000, 120073, 120150);
                        lcSql += StringTable.GetString(120229) + tdTransactiondate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(17090);
                        lcSql += StringTable.GetString(120314) + tcFofilter;
                        lcSql += JoinText(120411, 120452, 120551, 120590, 120651, 120823, 120979, 121109, 121174, 121328, 121504, 121631, 121758, 121823, 121920, 122056);
                        break;
                }

                // The adapter is stored on loLdcommon rather than in a local, so the finally block
                // can dispose it on every path.
                DataTable loDatatable = new DataTable();
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                // Binding by name lets Oracle match the branch parameters to placeholders by name,
                // so the order of laFilterparameters does not need to follow their order in the
                // text.
                loLdcommon.moDataadapter.SelectCommand.BindByName = true;
                // Parameters are attached only when a branch fragment could be in the text. With
                // an empty tcBranchfilter the list is empty anyway, and selection 4 leaves them
                // off.
                if (!(String.IsNullOrEmpty(tcBranchfilter)) && tnAngleselection != 4)
                {
                    loLdcommon.moDataadapter.SelectCommand.Parameters.AddRange(laFilterparameters.ToArray());
                }
                // Loads every returned row into the table. An exception here goes to the catch,
                // with lcSql still holding the complete text for the log.
                loLdcommon.moDataadapter.Fill(loDatatable);
                // On success gcErrormessage holds entry 22440 followed by the row count. For
                // example, 37 rows appends "37". Callers read it as a status line as well as for
                // errors.
                loLdcommon.gcErrormessage = StringTable.GetString(22440) + loDatatable.Rows.Count;
                // The connection is closed here. The finally block then disposes it.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                lcSql = null;
                return loDatatable;
            }
            catch (Exception loEx)
            {
                string lcMyLineNo = string.Empty;
                // The pattern in entry 22447 is searched for in the stack trace. Only a match that
                // does not start at index 0 sets lcMyLineNo.
                if (System.Text.RegularExpressions.Regex.IsMatch(loEx.StackTrace, StringTable.GetString(22447)))
                {
                    if (System.Text.RegularExpressions.Regex.Match(loEx.StackTrace, StringTable.GetString(22447)).Index > 0)
                    {
                        // Takes the stack trace from six characters past the match to its end. A
                        // match at index 150 keeps everything from index 156 on.
                        lcMyLineNo = loEx.StackTrace.Substring(System.Text.RegularExpressions.Regex.Match(loEx.StackTrace, StringTable.GetString(22447)).Index + 6);
                    }
                }
                // Joins entry 22471, the exception message, a newline, entry 22518, the enclosing
                // method's name, entry 43347 and the stack-trace tail. If no match was found, the
                // tail is empty.
                loLdcommon.gcErrormessage = StringTable.GetString(22471) + loEx.Message + Environment.NewLine + StringTable.GetString(22518) + System.Reflection.MethodBase.GetCurrentMethod().Name + StringTable.GetString(43347) + lcMyLineNo;
                // Logs the firm number together with the query text built so far. After a failure
                // during building, that text is incomplete.
                loLdcommon.WriteToErrorLog(StringTable.GetString(122097), loEx.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, StringTable.GetString(15175), lcSql);
                // The connection is closed before the null result is returned, as in every other
                // failure branch. Disposal follows in the finally block.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return null;
            }
            finally
            {
                // Runs after every return above, including the early refusals. It disposes the
                // adapter and connection and clears both fields, so a later call must first assign
                // and open a new connection on loLdcommon.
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
