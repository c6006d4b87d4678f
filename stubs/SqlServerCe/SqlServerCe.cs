// Stand-in for Microsoft SQL Server Compact (System.Data.SqlServerCe). Its engine is Windows-only
// and no package registry serves it, so this assembly of the same name holds only the members that
// Simplify.Core calls and hands the work on to SQLite through Mono.Data.Sqlite. It turns the few
// SQL CE forms the code sends into SQLite's, and hands values back with the .NET types SQL CE gives:
// Int32 for integer columns and Decimal for numeric ones, computed columns (SUM, AVG) included.
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeConnection : IDisposable
    {
        internal readonly SqliteConnection Inner;

        public SqlCeConnection(string connectionString)
        {
            var source = new DbConnectionStringBuilder { ConnectionString = connectionString }["Data Source"].ToString();
            source = source.Replace("|DataDirectory|", AppDomain.CurrentDomain.BaseDirectory);
            // Like SQL CE, opening a file that does not exist fails instead of creating it.
            Inner = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = source, FailIfMissing = true }.ConnectionString);
        }

        public void Open()
        {
            Inner.Open();
        }

        public void Dispose()
        {
            Inner.Dispose();
        }
    }

    public sealed class SqlCeParameter
    {
        public string ParameterName { get; set; }
        public object Value { get; set; }
    }

    public sealed class SqlCeParameterCollection
    {
        internal readonly List<SqlCeParameter> Items = new List<SqlCeParameter>();

        public void Add(SqlCeParameter parameter)
        {
            Items.Add(parameter);
        }

        public void Clear()
        {
            Items.Clear();
        }
    }

    public sealed class SqlCeCommand : IDisposable
    {
        private static readonly Regex Top = new Regex(@"^\s*SELECT\s+TOP\s*\(?\s*(\d+)\s*\)?\s+(.*?)\s*;?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex Reseed = new Regex(@"^\s*ALTER\s+TABLE\s+\[?(\w+)\]?\s+ALTER\s+COLUMN\s+\w+\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)\s*;?\s*$", RegexOptions.IgnoreCase);
        private static readonly Regex Identity = new Regex(@"@@IDENTITY", RegexOptions.IgnoreCase);

        private readonly SqlCeConnection connection;

        public SqlCeCommand(string commandText, SqlCeConnection connection)
        {
            CommandText = commandText;
            this.connection = connection;
        }

        public string CommandText { get; set; }

        public SqlCeParameterCollection Parameters { get; } = new SqlCeParameterCollection();

        public SqlCeParameter CreateParameter()
        {
            return new SqlCeParameter();
        }

        public int ExecuteNonQuery()
        {
            // The real SQL CE command runs in place, while this one builds a new SQLite command on
            // every call, with the SQL translated and the parameters converted.
            using (var command = Prepare())
                return command.ExecuteNonQuery();
        }

        public object ExecuteScalar()
        {
            return ExecuteReader().Cast<IDataRecord>().Select(r => r[0]).FirstOrDefault();
        }

        /// <summary>
        /// Unlike SQL CE's reader, which streams rows from the open connection, this reads every
        /// row into memory and closes the SQLite reader before returning.
        /// </summary>
        public SqlCeDataReader ExecuteReader()
        {
            var rows = new List<IDataRecord>();
            using (var command = Prepare())
            using (var reader = command.ExecuteReader())
            {
                var names = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray();
                var computed = Enumerable.Range(0, reader.FieldCount).Select(i => string.IsNullOrEmpty(reader.GetDataTypeName(i))).ToArray();
                while (reader.Read())
                {
                    var values = new object[reader.FieldCount];
                    for (int i = 0; i < values.Length; i++)
                        values[i] = AsSqlCe(reader.GetValue(i), computed[i]);
                    rows.Add(new SqlCeRecord(names, values));
                }
            }
            return new SqlCeDataReader(rows);
        }

        /// <summary>
        /// Does nothing here, whereas the real SqlCeCommand's Dispose releases the command's
        /// resources.
        /// </summary>
        public void Dispose()
        {
        }

        private SqliteCommand Prepare()
        {
            var command = new SqliteCommand(Translate(CommandText), connection.Inner);
            foreach (var p in Parameters.Items)
                command.Parameters.Add(new SqliteParameter(p.ParameterName.StartsWith("@") ? p.ParameterName : "@" + p.ParameterName, AsSqlite(p.Value)));
            return command;
        }

        private static string Translate(string sql)
        {
            var reseed = Reseed.Match(sql);
            // SQL CE restarts the identity at seed 1. This instead clears the table's SQLite
            // AUTOINCREMENT counter, so the next id is one past the largest id still in the table,
            // or 1 when it is empty.
            if (reseed.Success)
                return "DELETE FROM sqlite_sequence WHERE name='" + reseed.Groups[1].Value + "'";
            var top = Top.Match(sql);
            if (top.Success)
                sql = "SELECT " + top.Groups[2].Value + " LIMIT " + top.Groups[1].Value;
            return Identity.Replace(sql, "last_insert_rowid()");
        }

        // Dates are stored as sortable text, which is what the code's date comparisons send.
        private static object AsSqlite(object value)
        {
            if (value is DateTime date)
                return date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            if (value is decimal number)
                return number.ToString(CultureInfo.InvariantCulture);
            return value;
        }

        private static object AsSqlCe(object value, bool computed)
        {
            if (computed && (value is long || value is double))
                return Convert.ToDecimal(value);
            if (value is long whole)
                return (int)whole;
            if (value is double real)
                return Convert.ToDecimal(real);
            return value;
        }
    }

    public sealed class SqlCeDataReader : IEnumerable
    {
        private readonly List<IDataRecord> rows;

        internal SqlCeDataReader(List<IDataRecord> rows)
        {
            this.rows = rows;
        }

        public IEnumerator GetEnumerator()
        {
            return rows.GetEnumerator();
        }
    }

    /// <summary>
    /// One row. As a type descriptor it shows each column as a read-only property, so binding
    /// paths such as DisplayMemberPath="Name" read the column.
    /// </summary>
    internal sealed class SqlCeRecord : ComponentModel.CustomTypeDescriptor, IDataRecord
    {
        private readonly string[] names;
        private readonly object[] values;

        public SqlCeRecord(string[] names, object[] values)
        {
            this.names = names;
            this.values = values;
        }

        public override ComponentModel.PropertyDescriptorCollection GetProperties() =>
            new ComponentModel.PropertyDescriptorCollection(names.Select((n, i) => (ComponentModel.PropertyDescriptor)new Column(n, i, GetFieldType(i))).ToArray(), true);

        public override ComponentModel.PropertyDescriptorCollection GetProperties(Attribute[] attributes) => GetProperties();

        private sealed class Column : ComponentModel.PropertyDescriptor
        {
            private readonly int ordinal;
            private readonly Type type;

            public Column(string name, int ordinal, Type type) : base(name, null)
            {
                this.ordinal = ordinal;
                this.type = type;
            }

            public override Type ComponentType => typeof(SqlCeRecord);
            public override bool IsReadOnly => true;
            public override Type PropertyType => type;
            public override object GetValue(object component) => ((SqlCeRecord)component).values[ordinal];
            public override bool CanResetValue(object component) => false;
            public override void ResetValue(object component) => throw new NotSupportedException();
            public override void SetValue(object component, object value) => throw new NotSupportedException();
            public override bool ShouldSerializeValue(object component) => false;
        }

        public int FieldCount => values.Length;
        public object this[int i] => values[i];
        public object this[string name] => values[GetOrdinal(name)];
        public string GetName(int i) => names[i];
        public object GetValue(int i) => values[i];
        public bool IsDBNull(int i) => values[i] is DBNull;

        public int GetOrdinal(string name)
        {
            int i = Array.FindIndex(names, n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
            if (i < 0)
                throw new IndexOutOfRangeException(name);
            return i;
        }

        public int GetValues(object[] target)
        {
            int n = Math.Min(target.Length, values.Length);
            Array.Copy(values, target, n);
            return n;
        }

        /// <summary>
        /// Takes the type from the stored value, so a null column reports DBNull. SQL CE reports
        /// the column's declared type.
        /// </summary>
        public Type GetFieldType(int i) => values[i].GetType();
        /// <summary>
        /// Gives the .NET type name, such as "Int32", where SQL CE gives the SQL type name.
        /// </summary>
        public string GetDataTypeName(int i) => GetFieldType(i).Name;
        public bool GetBoolean(int i) => Convert.ToBoolean(values[i]);
        public byte GetByte(int i) => Convert.ToByte(values[i]);
        public char GetChar(int i) => Convert.ToChar(values[i]);
        public DateTime GetDateTime(int i) => Convert.ToDateTime(values[i]);
        public decimal GetDecimal(int i) => Convert.ToDecimal(values[i]);
        public double GetDouble(int i) => Convert.ToDouble(values[i]);
        public float GetFloat(int i) => Convert.ToSingle(values[i]);
        public Guid GetGuid(int i) => (Guid)values[i];
        public short GetInt16(int i) => Convert.ToInt16(values[i]);
        public int GetInt32(int i) => Convert.ToInt32(values[i]);
        public long GetInt64(int i) => Convert.ToInt64(values[i]);
        public string GetString(int i) => Convert.ToString(values[i]);
        /// <summary>
        /// GetBytes, GetChars and GetData throw here, while SQL CE's reader supports them.
        /// </summary>
        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length) => throw new NotSupportedException();
        public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length) => throw new NotSupportedException();
        public IDataReader GetData(int i) => throw new NotSupportedException();
    }
}
