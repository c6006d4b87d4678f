/*
 * Reads and writes SQL Server Compact tables by reflection. Each CRUD method takes the table name
 * from the object's runtime type name and the columns from its public readable, writable
 * properties whose type name lacks System.Collection, treating a property named id (any case) as
 * the key. Every method calls Connection, which puts a new connection for the current string in
 * the calling thread's field, then Command, which binds to that field; the connection opens just
 * before execution and is disposed on return. Filename rewrites the shared string for all later
 * connections. Result and GetList turn raw records into typed objects through the target type's
 * static GetData.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Reflection;
using System.Configuration;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Collections.Generic;
using System.Linq;

namespace Simplify.Core.DataHelpers
{
    /// <summary>
    /// Database kinds, numbered 0 to 2; the class only builds SqlCe connections and commands,
    /// matching its databaseType constant of SqlCE.
    /// </summary>
    public enum DbTypes
    {
        Sql = 0,
        SqlCE = 1,
        SQLite = 2
    }

    /// <summary>
    /// The connection string is read from the ConnectionStringSqlCE entry when the type is first
    /// used; without that entry the static initializer throws and no member of the class can be
    /// used.
    /// </summary>
    public static class Database
    {
        #region DBConnectionString
        /// <summary>
        /// store connection based on database type
        /// </summary>
        private static string DbConnectionString = ConfigurationManager.ConnectionStrings["ConnectionStringSqlCE"].ConnectionString;
        /// <summary>
        /// The database file that every connection opens; the configured connection string gives
        /// its first value, and setting it points the next connection at another company's file.
        /// </summary>
        public static string Filename
        {
            // Parses the current string and returns its Data Source value; if the string has no
            // Data Source key, the builder's indexer throws.
            get { return new DbConnectionStringBuilder { ConnectionString = DbConnectionString }["Data Source"].ToString(); }
            set
            {
                // Round-trips through the builder so only Data Source changes and the string's
                // other keys are kept; e.g. a string pointing at a.sdf, set to b.sdf, points at
                // b.sdf with everything else as before.
                var builder = new DbConnectionStringBuilder { ConnectionString = DbConnectionString };
                builder["Data Source"] = value;
                // Connections created before this assignment keep the old file; only later calls
                // to Connection see the new one.
                DbConnectionString = builder.ConnectionString;
            }
        }
        /// <summary>
        /// store database type to access
        /// </summary>
        private const DbTypes databaseType = DbTypes.SqlCE;
        #endregion

        #region Database connection
        /// <summary>
        /// store general database connection, one for each thread
        /// </summary>
        [ThreadStatic]
        private static SqlCeConnection Inst;
        /// <summary>
        /// connection method based on database type
        /// </summary>
        /// <returns></returns>
        private static SqlCeConnection Connection()
        {
            // Each call replaces the calling thread's field, and Command binds to that field, so
            // Connection must be called before Command in each method.
            Inst = new SqlCeConnection(DbConnectionString);
            // Callers wrap the returned instance in using, so each connection lives for one method
            // call.
            return Inst;
        }
        /// <summary>
        /// command method based on database type
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        private static SqlCeCommand Command(string query = "")
        {
            // With the default empty query the caller sets CommandText afterwards; Inst must
            // already be set by Connection on this thread, or the command has no connection.
            SqlCeCommand command = new SqlCeCommand(query, Inst);
            return command;
        }
        #endregion

        #region CRUD operations
        /// <summary>
        /// insert record into table as per properties of object passed
        /// </summary>
        /// <param name="sqlObject">strong typed object</param>
        /// <param name="returnIdentity">Returns latest inserted id</param>
        /// <returns></returns>
        public static int Insert(object sqlObject, bool returnIdentity = false)
        {
            // sqlObject must not be null; its runtime type name is the table name, so a derived
            // class writes to a table named after itself.
            Type type = sqlObject.GetType();

            //exclude reference type properties
            IEnumerable<PropertyInfo> properties = type.GetProperties().Where(
                            p => !p.PropertyType.FullName.Contains("System.Collection") && p.CanWrite && p.CanRead);
            // For a class Items with properties Id, Name and MRP the finished text is INSERT INTO
            // [Items] (Name,MRP) VALUES (@Name,@MRP), each column paired with a parameter of the
            // same name.
            string query = string.Format("INSERT INTO [{0}] (@Fields) VALUES (@Values)", type.Name);

            string fields = "";
            string Values = "";
            foreach (PropertyInfo p in properties)
            {
                // id is matched without regard to case, so Id, ID and id are all left out of the
                // column list.
                if (p.Name.ToLower() != "id") //exclude id
                {
                    fields += p.Name + ",";
                    Values += "@" + p.Name + ",";
                }
            }
            // The trailing comma is cut off; if the type's only mapped property is id, fields is
            // empty and Substring(0, -1) throws ArgumentOutOfRangeException.
            query = query.Replace("@Fields", fields.Substring(0, fields.Length - 1));
            query = query.Replace("@Values", Values.Substring(0, Values.Length - 1));

            using (SqlCeConnection connection = Connection())
            {
                using (SqlCeCommand command = Command())
                {
                    command.CommandText = query;
                    // properties is a deferred query, so the reflection filter runs again here.
                    foreach (PropertyInfo prop in properties)
                    {
                        // Null values, and the id property whatever its value, are sent as an
                        // empty string.
                        if (prop.Name.ToLower() != "id" && prop.GetValue(sqlObject, null) != null)
                        {
                            SqlCeParameter parameter = command.CreateParameter();
                            parameter.ParameterName = prop.Name;
                            parameter.Value = prop.GetValue(sqlObject, null);
                            command.Parameters.Add(parameter);
                        }
                        else
                        {
                            SqlCeParameter parameter = command.CreateParameter();
                            parameter.ParameterName = prop.Name;
                            parameter.Value = string.Empty;
                            command.Parameters.Add(parameter);
                        }
                    }

                    connection.Open();
                    // ExecuteNonQuery returns the rows affected; the result is the new identity
                    // with returnIdentity, otherwise 1, and 0 when nothing was inserted.
                    if (command.ExecuteNonQuery() > 0)
                    {
                        if (returnIdentity)
                        {
                            // Reusing the same command keeps the same open connection, on which
                            // @@IDENTITY reports the last identity value created; the old
                            // parameters stay attached but the new text refers to none of them.
                            command.CommandText = "SELECT @@IDENTITY";
                            return int.Parse(command.ExecuteScalar().ToString());
                        }
                        else
                        {
                            return 1;
                        }
                    }
                    else
                    {
                        return 0;
                    }
                }
            }
        }
        /// <summary>
        /// insert multiple records into table as per properties of object passed
        /// </summary>
        /// <param name="sqlObject">strong typed object</param>
        /// <param name="returnTotalInsertCount">Returns total inserted records count</param>
        /// <returns></returns>
        public static int BulkInsert<T>(List<T> sqlObject, bool returnTotalInsertCount = true)
        {
            // An empty list, or one whose first element is null, inserts nothing and returns 0.
            T obj = sqlObject.FirstOrDefault();
            if (obj == null)
                return 0;
            // Columns come from the first element's runtime type and every element is bound with
            // those same properties, so all elements need that type's properties.
            Type type = obj.GetType();
            
            //exclude reference type properties
            IEnumerable<PropertyInfo> properties = type.GetProperties().Where(
                            p => !p.PropertyType.FullName.Contains("System.Collection") && p.CanWrite && p.CanRead);
            string query = string.Format("INSERT INTO [{0}] (@Fields) VALUES (@Values)", type.Name);

            string fields = "";
            string Values = "";
            foreach (PropertyInfo p in properties)
            {
                if (p.Name.ToLower() != "id") //exclude id
                {
                    fields += p.Name + ",";
                    Values += "@" + p.Name + ",";
                }
            }
            query = query.Replace("@Fields", fields.Substring(0, fields.Length - 1));
            query = query.Replace("@Values", Values.Substring(0, Values.Length - 1));

            int recordsInserted = 0;

            using (SqlCeConnection connection = Connection())
            {
                using (SqlCeCommand command = Command())
                {
                    command.CommandText = query;

                    // One connection is opened for the whole list and the same command text runs
                    // once per element.
                    connection.Open();

                    foreach (T tobj in sqlObject)
                    {
                        // Clearing drops the previous element's values before this element's are
                        // bound.
                        command.Parameters.Clear();

                        foreach (PropertyInfo prop in properties)
                        {
                            if (prop.CanWrite)
                            {
                                if (prop.Name.ToLower() != "id" && prop.GetValue(tobj, null) != null)
                                {
                                    SqlCeParameter parameter = command.CreateParameter();
                                    parameter.ParameterName = prop.Name;
                                    parameter.Value = prop.GetValue(tobj, null);
                                    command.Parameters.Add(parameter);
                                }
                                else
                                {
                                    SqlCeParameter parameter = command.CreateParameter();
                                    parameter.ParameterName = prop.Name;
                                    parameter.Value = string.Empty;
                                    command.Parameters.Add(parameter);
                                }
                            }

                        }
                        // The single & always runs ExecuteNonQuery, so rows are inserted even when
                        // returnTotalInsertCount is false; e.g. three elements give 3 with the
                        // flag true, and with it false are still inserted while 0 is returned.
                        if (command.ExecuteNonQuery() > 0 & returnTotalInsertCount)
                        {
                            recordsInserted = recordsInserted + 1;
                        }
                    }
                }
            }
            return recordsInserted;
        }
        /// <summary>
        /// updates record in table as per properties of object passed on basis of Primary key(Id)
        /// </summary>
        /// <param name="sqlObject">strong typed object</param>
        /// <returns></returns>
        public static bool Update(object sqlObject)
        {
            // The object's Id selects the row and every other mapped property is written, so a
            // property left null sets its column to an empty string.
            Type type = sqlObject.GetType();

            //exclude reference type properties
            IEnumerable<PropertyInfo> properties = type.GetProperties().Where(
                p => !p.PropertyType.FullName.Contains("System.Collection") && p.CanWrite && p.CanRead);
            // For Items with Id, Name and MRP the text becomes UPDATE [Items] SET
            // Name=@Name,MRP=@MRP WHERE Id=@Id.
            string query = string.Format("UPDATE [{0}] SET @FieldValues WHERE Id=@Id", type.Name);

            string fieldValue = "";
            foreach (PropertyInfo p in properties)
            {
                if (p.Name.ToLower() != "id") //exclude id
                {
                    fieldValue += p.Name + "=@" + p.Name + ",";
                }
            }

            query = query.Replace("@FieldValues", fieldValue.Substring(0, fieldValue.Length - 1));

            using (SqlCeConnection connection = Connection())
            {
                using (SqlCeCommand command = Command())
                {
                    command.CommandText = query;
                    // Unlike Insert, the id property is bound with its own value here, since the
                    // WHERE clause needs @Id.
                    foreach (PropertyInfo prop in properties)
                    {
                        if (prop.GetValue(sqlObject, null) != null)
                        {
                            SqlCeParameter parameter = command.CreateParameter();
                            parameter.ParameterName = prop.Name;
                            parameter.Value = prop.GetValue(sqlObject, null);
                            command.Parameters.Add(parameter);
                        }
                        else
                        {
                            SqlCeParameter parameter = command.CreateParameter();
                            parameter.ParameterName = prop.Name;
                            parameter.Value = string.Empty;
                            command.Parameters.Add(parameter);
                        }
                    }

                    connection.Open();
                    // True when at least one row matched the Id.
                    return (command.ExecuteNonQuery() > 0);
                }
            }
        }
        /// <summary>
        /// deletes record in table as per properties of object passed on basis of Primary key(Id)
        /// </summary>
        /// <param name="sqlObject">strong typed object</param>
        /// <returns></returns>
        public static bool Delete(object sqlObject)
        {
            Type type = sqlObject.GetType();

            //exclude reference type properties
            IEnumerable<PropertyInfo> properties = type.GetProperties().Where(
                p => !p.PropertyType.FullName.Contains("System.Collection") && p.CanWrite && p.CanRead);

            // Only the id property is bound; if the type has none, @Id has no value when the
            // command runs.
            string query = string.Format("DELETE FROM [{0}] WHERE Id=@Id", type.Name);

            using (SqlCeConnection connection = Connection())
            {
                using (SqlCeCommand command = Command())
                {
                    command.CommandText = query;
                    foreach (PropertyInfo prop in properties)
                    {
                        if (prop.Name.ToLower() == "id")
                        {
                            SqlCeParameter parameter = command.CreateParameter();
                            parameter.ParameterName = prop.Name;
                            parameter.Value = prop.GetValue(sqlObject, null);
                            command.Parameters.Add(parameter);
                            // The first property named id in any case supplies the value.
                            break;
                        }
                    }
                    connection.Open();
                    // False when no row has that Id.
                    return (command.ExecuteNonQuery() > 0);
                }
            }
        }
        /// <summary>
        /// deletes all records in table as per properties of object passed(use with care)
        /// </summary>
        /// <param name="sqlObject">strong typed object</param>
        /// <returns></returns>
        public static bool DeleteAll(object sqlObject, bool reseedTable = true)
        {
            // Only the runtime type name is used; the object's property values do not narrow the
            // delete.
            Type type = sqlObject.GetType();

            string query = string.Format("DELETE FROM [{0}]", type.Name);

            using (SqlCeConnection connection = Connection())
            {
                using (SqlCeCommand command = Command())
                {
                    command.CommandText = query;
                    connection.Open();
                    // Reseeding runs only when at least one row was deleted, so an already empty
                    // table returns false and keeps its seed; IDENTITY (1,1) makes the Id column
                    // count again from 1 in steps of 1.
                    if (command.ExecuteNonQuery() > 0)
                    {
                        if (reseedTable)
                        {
                            command.CommandText = string.Format("ALTER TABLE [{0}] ALTER COLUMN Id IDENTITY (1,1);", type.Name);
                            command.ExecuteNonQuery();
                        }
                        return true;
                    }
                    else
                        return false;

                }
            }
        }

        /// <summary>
        /// select record(s) from table as per properties of object passed
        /// </summary>
        /// <param name="sqlObject">strong typed object</param>
        /// <returns></returns>
        public static IEnumerable<IDataRecord> Select(object sqlObject)
        {
            // Builds a query by example: each property holding a non-default value becomes an
            // equality test joined by AND, and an object with no such values selects the whole
            // table.
            Type type = sqlObject.GetType();

            //exclude reference type properties
            IEnumerable<PropertyInfo> properties = type.GetProperties().Where(
                p => !p.PropertyType.FullName.Contains("System.Collection") && p.CanWrite && p.CanRead);
            List<IDataRecord> rows = new List<IDataRecord>();

            string query = string.Format("SELECT * FROM [{0}]", type.Name);
            string whereClause = "";

            //create where clause string as per properties of object passed
            foreach (PropertyInfo property in properties)
            {
                // The Id property must be an int, since its value is cast directly; a zero Id is
                // left out of the filter, a non-zero one matched.
                object val = property.GetValue(sqlObject, null);

                // ignore Id
                if (property.Name.ToLower() == "id" && (int)val == 0)
                    continue;
                // where clause for Id
                else if (property.Name.ToLower() == "id" && (int)val != 0)
                    whereClause += (whereClause != "" ? " AND " : "") + property.Name + "=@" + property.Name;
                // where clause for value(s) other than Id; false and an unset date are left out
                else if (val != null && val.ToString() != "0" && !Equals(val, false) && !Equals(val, DateTime.MinValue))
                {
                    // Values left out are null, those whose text is exactly "0", false and
                    // DateTime.MinValue; an empty string is kept and matched. E.g. Items with Id
                    // 0, Name "Pen", MRP 0 and its other strings null gives SELECT * FROM [Items]
                    // WHERE Name=@Name.
                    if (whereClause != "")
                        whereClause += " AND ";
                    whereClause += property.Name + "=@" + property.Name;
                }

            }
            if (whereClause != "")
                query = query + " WHERE " + whereClause;

            using (SqlCeConnection connection = Connection())
            {
                using (SqlCeCommand command = Command())
                {
                    command.CommandText = query;
                    if (whereClause != "")
                    {
                        // A parameter is added for every non-null property, including ones the
                        // filter leaves out, such as a zero Id or a false flag.
                        foreach (PropertyInfo prop in properties)
                        {
                            object val = prop.GetValue(sqlObject, null);
                            if (val != null)
                            {
                                SqlCeParameter parameter = command.CreateParameter();
                                parameter.ParameterName = prop.Name;
                                parameter.Value = val;
                                command.Parameters.Add(parameter);
                            }
                        }
                    }
                    connection.Open();
                    // All rows are read into a list before the using blocks dispose the command
                    // and connection.
                    rows = command.ExecuteReader().Cast<IDataRecord>().ToList();
                }
                return rows;
            }
        }

        /// <summary>
        /// Runs the text exactly as given, with no parameters, and returns its rows as a list;
        /// GetList feeds this output to Result.
        /// </summary>
        public static IEnumerable<IDataRecord> Query(string query)
        {
            List<IDataRecord> rows = new List<IDataRecord>();

            using (SqlCeConnection connection = Connection())
            {
                using (SqlCeCommand command = Command())
                {
                    command.CommandText = query;
                    connection.Open();
                    rows = command.ExecuteReader().Cast<IDataRecord>().ToList();
                }
                return rows;
            }
        }

        /// <summary>
        /// Runs the given SQL text as it is and returns the number of rows it changed.
        /// </summary>
        public static int NonQuery(string query)
        {
            // Connection is still called before Command(query) so the command, whose text is set
            // at creation, binds to this call's connection.
            using (SqlCeConnection connection = Connection())
            {
                using (SqlCeCommand command = Command(query))
                {
                    connection.Open();
                    return command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Every row of the table named after T, each made into a T by T's static GetData.
        /// </summary>
        public static IEnumerable<T> GetList<T>()
        {
            // T's name is the table name, as in the CRUD methods.
            return Result<T>(Query(string.Format("SELECT * FROM [{0}]", typeof(T).Name)));
        }

        /// <summary>
        /// Makes each record into a T by T's static GetData(IDataRecord).
        /// </summary>
        public static IEnumerable<T> Result<T>(IEnumerable<IDataRecord> records)
        {
            // GetData must be public, static and take exactly one IDataRecord; if T has none,
            // getData is null and Invoke throws on the first record, while an empty record set
            // returns an empty list without error.
            MethodInfo getData = typeof(T).GetMethod("GetData", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(IDataRecord) }, null);
            // ToList runs every conversion now rather than when the caller enumerates.
            return records.Select(record => (T)getData.Invoke(null, new object[] { record })).ToList();
        }
        #endregion
    }
}
