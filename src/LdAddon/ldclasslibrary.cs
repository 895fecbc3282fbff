using System;
using System.Data;

namespace LdAddon
{
    // The add-on reads of the caller's session: exchange parameters and the settlement master.
    // Each sets gcErrormessage to a text starting "OK" on success, as the callers test.
    public class ldclasslibrary
    {
        public DataTable getExchangeparameter(int tnWhereclauses, int tnAccessall, string tcSelect, string tcAccessname, string tcBackend,
                                              string tcTablename, string tcExchangecode, string tcExchangeoperation, Ldcommon.ldclasslibrary loLdcommon)
        {
            throw new NotImplementedException("getExchangeparameter: issue 6");
        }

        public DataTable getSettlementmaster(int tnDatasessionid, int tnMode, string tcExchangecode, string tcBooktypecode, int tnSettlement,
                                             DateTime tdDate, Ldcommon.ldclasslibrary loLdcommon)
        {
            throw new NotImplementedException("getSettlementmaster: issue 14");
        }
    }
}
