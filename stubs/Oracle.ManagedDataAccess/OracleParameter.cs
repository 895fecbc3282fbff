// Stand-in for Oracle.ManagedDataAccess.Client.OracleParameter, OracleParameterCollection and OracleDbType,
// not Oracle's code: the members genericfunctions calls. OracleCommand hands the values on to Npgsql.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace Oracle.ManagedDataAccess.Client
{
    public enum OracleDbType
    {
        Char, NChar, Varchar2, NVarchar2, Long, Clob, Blob, Date, TimeStamp, Int16, Int32, Int64, Decimal, Double, Single
    }

    public sealed class OracleParameter : DbParameter, IDisposable
    {
        public void Dispose() { }   // holds nothing unmanaged here

        private OracleDbType meType = OracleDbType.Varchar2;
        private bool mlTypeSet;

        public OracleParameter() { }
        /// <summary>
        /// Giving a value here leaves OracleDbType at Varchar2 and TypeSet false, while ODP.NET
        /// infers the Oracle type from the value's .NET type.
        /// </summary>
        public OracleParameter(string tcName, object toValue) { ParameterName = tcName; Value = toValue; }
        public OracleParameter(string tcName, OracleDbType teType) { ParameterName = tcName; OracleDbType = teType; }
        public OracleParameter(string tcName, OracleDbType teType, int tnSize) : this(tcName, teType) { Size = tnSize; }
        public OracleParameter(string tcName, OracleDbType teType, ParameterDirection teDirection) : this(tcName, teType) { Direction = teDirection; }
        public OracleParameter(string tcName, OracleDbType teType, int tnSize, ParameterDirection teDirection) : this(tcName, teType, tnSize) { Direction = teDirection; }

        public OracleDbType OracleDbType
        {
            get => meType;
            set { meType = value; mlTypeSet = true; }
        }
        internal bool TypeSet => mlTypeSet;

        /// <summary>
        /// DbType is stored apart from OracleDbType in this stub, so setting either one leaves the
        /// other as it was, unlike ODP.NET, where setting one also changes the other.
        /// </summary>
        public override DbType DbType { get; set; } = DbType.String;
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; } = true;
        public override string ParameterName { get; set; } = string.Empty;
        public override string SourceColumn { get; set; } = string.Empty;
        public override bool SourceColumnNullMapping { get; set; }
        public override object Value { get; set; }
        public override int Size { get; set; }
        public override void ResetDbType() { DbType = DbType.String; mlTypeSet = false; }
    }

    public sealed class OracleParameterCollection : DbParameterCollection
    {
        private readonly List<OracleParameter> maItems = new List<OracleParameter>();

        public OracleParameter Add(OracleParameter toParameter) { maItems.Add(toParameter); return toParameter; }
        public OracleParameter Add(string tcName, object toValue) => Add(new OracleParameter(tcName, toValue));
        public OracleParameter Add(string tcName, OracleDbType teType) => Add(new OracleParameter(tcName, teType));
        public OracleParameter Add(string tcName, OracleDbType teType, int tnSize) => Add(new OracleParameter(tcName, teType, tnSize));

        public new OracleParameter this[int index] { get => maItems[index]; set => maItems[index] = value; }
        public new OracleParameter this[string name] { get => maItems[IndexOf(name)]; set => maItems[IndexOf(name)] = value; }

        public override int Count => maItems.Count;
        public override object SyncRoot => ((ICollection)maItems).SyncRoot;
        public override int Add(object value) { maItems.Add((OracleParameter)value); return maItems.Count - 1; }
        public override void AddRange(Array values) { foreach (object loValue in values) Add(loValue); }
        public override void Clear() => maItems.Clear();
        public override bool Contains(object value) => maItems.Contains(value as OracleParameter);
        public override bool Contains(string value) => IndexOf(value) >= 0;
        public override void CopyTo(Array array, int index) => ((ICollection)maItems).CopyTo(array, index);
        public override IEnumerator GetEnumerator() => maItems.GetEnumerator();
        public override int IndexOf(object value) => maItems.IndexOf(value as OracleParameter);
        public override int IndexOf(string parameterName)
            => maItems.FindIndex(p => string.Equals(p.ParameterName.TrimStart(':'), parameterName.TrimStart(':'), StringComparison.OrdinalIgnoreCase));
        public override void Insert(int index, object value) => maItems.Insert(index, (OracleParameter)value);
        public override void Remove(object value) => maItems.Remove(value as OracleParameter);
        public override void RemoveAt(int index) => maItems.RemoveAt(index);
        public override void RemoveAt(string parameterName) => maItems.RemoveAt(IndexOf(parameterName));
        protected override DbParameter GetParameter(int index) => maItems[index];
        protected override DbParameter GetParameter(string parameterName) => maItems[IndexOf(parameterName)];
        protected override void SetParameter(int index, DbParameter value) => maItems[index] = (OracleParameter)value;
        protected override void SetParameter(string parameterName, DbParameter value) => maItems[IndexOf(parameterName)] = (OracleParameter)value;
        internal IReadOnlyList<OracleParameter> Items => maItems;
    }
}
