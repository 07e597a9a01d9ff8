/*
 * Stand-in for the SqlSugar ORM, which the NuGet registry reachable here does not serve. It holds
 * only the members that Ferment4Data calls and runs them as real SQL on SQLite through
 * Microsoft.Data.Sqlite. Tables and columns come from the SugarTable and SugarColumn attributes,
 * Where expressions become SQL with every value passed as a parameter, and each call opens and
 * closes its own connection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.Data.Sqlite;

namespace SqlSugar
{
    /// <summary>
    /// 表名
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class SugarTable : Attribute
    {
        public SugarTable(string tableName)
        {
            TableName = tableName;
        }

        public string TableName { get; }
    }

    /// <summary>
    /// 列定义
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class SugarColumn : Attribute
    {
        public bool IsPrimaryKey { get; set; }
        public bool IsIdentity { get; set; }
        public bool IsNullable { get; set; }
        public bool IsIgnore { get; set; }
        public string ColumnDescription { get; set; }
        public string ColumnDataType { get; set; }
    }

    public enum DbType
    {
        Sqlite
    }

    public enum InitKeyType
    {
        Attribute
    }

    public class ConnectionConfig
    {
        public string ConnectionString { get; set; }
        public DbType DbType { get; set; }
        public bool IsAutoCloseConnection { get; set; }
        public InitKeyType InitKeyType { get; set; }
    }

    public class SqlSugarClient
    {
        private readonly string mConnectionString;

        /// <summary>
        /// Only the data source is read from the config. DbType, IsAutoCloseConnection and
        /// InitKeyType are never read, and the client speaks SQLite whatever DbType holds.
        /// </summary>
        public SqlSugarClient(ConnectionConfig config)
        {
            // Microsoft.Data.Sqlite refuses keywords such as "Version", so only the data source is taken.
            string source = null;
            foreach (var part in config.ConnectionString.Split(';'))
            {
                var pair = part.Split('=', 2);
                if (pair.Length == 2 && pair[0].Trim().Equals("Data Source", StringComparison.OrdinalIgnoreCase))
                {
                    source = pair[1].Trim();
                }
            }
            mConnectionString = new SqliteConnectionStringBuilder() { DataSource = source }.ToString();
        }

        public SugarCodeFirst CodeFirst
        {
            get { return new SugarCodeFirst(this); }
        }

        public SugarQueryable<T> Queryable<T>() where T : class, new()
        {
            return new SugarQueryable<T>(this);
        }

        public SugarInsertable<T> Insertable<T>(T data) where T : class, new()
        {
            return new SugarInsertable<T>(this, new List<T>() { data });
        }

        public SugarInsertable<T> Insertable<T>(List<T> list) where T : class, new()
        {
            return new SugarInsertable<T>(this, list);
        }

        public SugarUpdateable<T> Updateable<T>(T data) where T : class, new()
        {
            return new SugarUpdateable<T>(this, new List<T>() { data });
        }

        public SugarUpdateable<T> Updateable<T>(List<T> list) where T : class, new()
        {
            return new SugarUpdateable<T>(this, list);
        }

        public SugarDeleteable<T> Deleteable<T>() where T : class, new()
        {
            return new SugarDeleteable<T>(this);
        }

        internal SqliteConnection Open()
        {
            var conn = new SqliteConnection(mConnectionString);
            conn.Open();
            return conn;
        }

        /* 执行一组语句，返回影响行数 */
        internal int Execute(Func<SqliteConnection, int> work)
        {
            using (var conn = Open())
            {
                return work(conn);
            }
        }
    }

    /// <summary>
    /// 由特性得到的表结构
    /// </summary>
    internal class TableInfo
    {
        public string Name;
        public List<(PropertyInfo Property, SugarColumn Column)> Columns;

        /// <summary>
        /// This SugarColumn has no ColumnName, so column names here always equal property names,
        /// where SqlSugar lets the attribute rename a column.
        /// </summary>
        public static TableInfo Of(Type type)
        {
            var table = type.GetCustomAttribute<SugarTable>();
            return new TableInfo()
            {
                Name = table != null ? table.TableName : type.Name,
                Columns = type.GetProperties()
                    .Select(p => (p, p.GetCustomAttribute<SugarColumn>() ?? new SugarColumn()))
                    .Where(c => !c.Item2.IsIgnore)
                    .ToList()
            };
        }

        public (PropertyInfo Property, SugarColumn Column) Key
        {
            get { return Columns.First(c => c.Column.IsPrimaryKey); }
        }

        public static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        public static void AddParameter(SqliteCommand cmd, string name, object value)
        {
            cmd.Parameters.AddWithValue(name, value ?? DBNull.Value);
        }

        /* 在一个事务里对每一行执行sql，参数@v0、@v1…依次取columns的值 */
        public static int ExecuteEach<T>(SqliteConnection conn, List<T> list, List<PropertyInfo> columns, string sql)
        {
            int count = 0;
            using (var tran = conn.BeginTransaction())
            {
                foreach (var one in list)
                {
                    var cmd = conn.CreateCommand();
                    cmd.CommandText = sql;
                    for (int i = 0; i < columns.Count; i++)
                    {
                        AddParameter(cmd, "@v" + i, columns[i].GetValue(one));
                    }
                    count += cmd.ExecuteNonQuery();
                }
                tran.Commit();
            }
            return count;
        }
    }

    public class SugarCodeFirst
    {
        private readonly SqlSugarClient mDb;

        internal SugarCodeFirst(SqlSugarClient db)
        {
            mDb = db;
        }

        /* 创建缺少的表 */
        public void InitTables(Type[] types)
        {
            // SqlSugar also adds the columns that an existing table lacks. Here CREATE TABLE IF
            // NOT EXISTS leaves an existing table as it is, so a property added later gets no
            // column.
            mDb.Execute(conn =>
            {
                foreach (var type in types)
                {
                    var table = TableInfo.Of(type);
                    var columns = table.Columns.Select(c => TableInfo.Quote(c.Property.Name) + " " + columnType(c.Property, c.Column));
                    var cmd = conn.CreateCommand();
                    cmd.CommandText = "CREATE TABLE IF NOT EXISTS " + TableInfo.Quote(table.Name) + " (" + string.Join(", ", columns) + ")";
                    cmd.ExecuteNonQuery();
                }
                return 0;
            });
        }

        private static string columnType(PropertyInfo property, SugarColumn column)
        {
            if (column.IsIdentity)
            {
                return "INTEGER PRIMARY KEY AUTOINCREMENT";
            }
            var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            string sql = column.ColumnDataType;
            if (sql == null)
            {
                if (type == typeof(int) || type == typeof(long) || type == typeof(bool))
                {
                    sql = "INTEGER";
                }
                else if (type == typeof(double) || type == typeof(float) || type == typeof(decimal))
                {
                    sql = "REAL";
                }
                else
                {
                    sql = "TEXT";
                }
            }
            if (!column.IsNullable)
            {
                sql += " NOT NULL";
            }
            if (column.IsPrimaryKey)
            {
                sql += " PRIMARY KEY";
            }
            return sql;
        }
    }

    /// <summary>
    /// 把Where表达式翻译成带参数的SQL条件
    /// </summary>
    internal class WhereBuilder
    {
        private readonly List<string> mConditions = new List<string>();
        private readonly List<object> mValues = new List<object>();

        public void Add(LambdaExpression expression)
        {
            mConditions.Add(sql(expression.Body));
        }

        public string Sql
        {
            get { return mConditions.Count == 0 ? "" : " WHERE " + string.Join(" AND ", mConditions); }
        }

        public void Bind(SqliteCommand cmd)
        {
            for (int i = 0; i < mValues.Count; i++)
            {
                TableInfo.AddParameter(cmd, "@w" + i, mValues[i]);
            }
        }

        private string sql(Expression e)
        {
            if (e is BinaryExpression b)
            {
                // Only comparisons, AndAlso and OrElse are translated. Any other operator,
                // arithmetic included, throws NotSupportedException, where SqlSugar also
                // translates arithmetic.
                string op = b.NodeType switch
                {
                    ExpressionType.Equal => " = ",
                    ExpressionType.NotEqual => " <> ",
                    ExpressionType.GreaterThan => " > ",
                    ExpressionType.GreaterThanOrEqual => " >= ",
                    ExpressionType.LessThan => " < ",
                    ExpressionType.LessThanOrEqual => " <= ",
                    ExpressionType.AndAlso => " AND ",
                    ExpressionType.OrElse => " OR ",
                    _ => throw new NotSupportedException(b.NodeType.ToString())
                };
                return "(" + sql(b.Left) + op + sql(b.Right) + ")";
            }
            if (e is MemberExpression m && m.Expression is ParameterExpression)
            {
                return TableInfo.Quote(m.Member.Name);
            }
            if (e is UnaryExpression u && u.NodeType == ExpressionType.Convert)
            {
                return sql(u.Operand);
            }
            // Any call named Contains becomes an IN list over the evaluated collection. SqlSugar
            // turns a string Contains on a column into LIKE, which this stub does not do.
            if (e is MethodCallExpression call && call.Method.Name == "Contains")
            {
                // list.Contains(t.Column) 转成 IN
                var items = (IEnumerable)value(call.Object ?? call.Arguments[0]);
                var names = new List<string>();
                foreach (var item in items)
                {
                    names.Add(parameter(item));
                }
                return names.Count == 0 ? "0" : sql(call.Arguments[call.Arguments.Count - 1]) + " IN (" + string.Join(", ", names) + ")";
            }
            return parameter(value(e));
        }

        private string parameter(object v)
        {
            mValues.Add(v);
            return "@w" + (mValues.Count - 1);
        }

        private static object value(Expression e)
        {
            return Expression.Lambda(e).Compile().DynamicInvoke();
        }
    }

    public class SugarQueryable<T> where T : class, new()
    {
        private readonly SqlSugarClient mDb;
        private readonly TableInfo mTable = TableInfo.Of(typeof(T));
        private readonly WhereBuilder mWhere = new WhereBuilder();
        private readonly List<string> mOrder = new List<string>();

        internal SugarQueryable(SqlSugarClient db)
        {
            mDb = db;
        }

        public SugarQueryable<T> Where(Expression<Func<T, bool>> expression)
        {
            mWhere.Add(expression);
            return this;
        }

        public SugarQueryable<T> OrderBy(string orderFields)
        {
            mOrder.Add(orderFields);
            return this;
        }

        public SugarQueryable<T> OrderBy(Expression<Func<T, object>> expression)
        {
            // Ordering by an expression is always ascending. SqlSugar's OrderBy takes an
            // OrderByType second argument, which is absent here.
            var body = expression.Body is UnaryExpression u ? u.Operand : expression.Body;
            mOrder.Add(TableInfo.Quote(((MemberExpression)body).Member.Name));
            return this;
        }

        public List<T> ToList()
        {
            var list = new List<T>();
            using (var conn = mDb.Open())
            {
                var cmd = command(conn, "*");
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var one = new T();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            var column = mTable.Columns.FirstOrDefault(c => c.Property.Name == reader.GetName(i));
                            if (column.Property != null && !reader.IsDBNull(i))
                            {
                                var type = Nullable.GetUnderlyingType(column.Property.PropertyType) ?? column.Property.PropertyType;
                                column.Property.SetValue(one, Convert.ChangeType(reader.GetValue(i), type));
                            }
                        }
                        list.Add(one);
                    }
                }
            }
            return list;
        }

        /* 第一条，没有时为null */
        public T First()
        {
            return ToList().FirstOrDefault();
        }

        public int Count()
        {
            using (var conn = mDb.Open())
            {
                return Convert.ToInt32(command(conn, "COUNT(*)").ExecuteScalar());
            }
        }

        public Dictionary<string, object> ToDictionary(Expression<Func<T, object>> key, Expression<Func<T, object>> value)
        {
            var getKey = key.Compile();
            var getValue = value.Compile();
            return ToList().ToDictionary(t => getKey(t).ToString(), t => getValue(t));
        }

        private SqliteCommand command(SqliteConnection conn, string fields)
        {
            var cmd = conn.CreateCommand();
            cmd.CommandText = "SELECT " + fields + " FROM " + TableInfo.Quote(mTable.Name) + mWhere.Sql
                + (mOrder.Count > 0 ? " ORDER BY " + string.Join(", ", mOrder) : "");
            mWhere.Bind(cmd);
            return cmd;
        }
    }

    public class SugarInsertable<T> where T : class, new()
    {
        private readonly SqlSugarClient mDb;
        private readonly List<T> mList;

        internal SugarInsertable(SqlSugarClient db, List<T> list)
        {
            mDb = db;
            mList = list;
        }

        public int ExecuteCommand()
        {
            return mDb.Execute(conn => insert(conn));
        }

        /* 插入一行并返回自增主键 */
        public int ExecuteReturnIdentity()
        {
            return mDb.Execute(conn =>
            {
                insert(conn);
                var cmd = conn.CreateCommand();
                cmd.CommandText = "SELECT last_insert_rowid()";
                return Convert.ToInt32(cmd.ExecuteScalar());
            });
        }

        private int insert(SqliteConnection conn)
        {
            var table = TableInfo.Of(typeof(T));
            var columns = table.Columns.Where(c => !c.Column.IsIdentity).Select(c => c.Property).ToList();
            return TableInfo.ExecuteEach(conn, mList, columns, "INSERT INTO " + TableInfo.Quote(table.Name)
                + " (" + string.Join(", ", columns.Select(c => TableInfo.Quote(c.Name))) + ")"
                + " VALUES (" + string.Join(", ", columns.Select((c, i) => "@v" + i)) + ")");
        }
    }

    public class SugarUpdateable<T> where T : class, new()
    {
        private readonly SqlSugarClient mDb;
        private readonly List<T> mList;

        internal SugarUpdateable(SqlSugarClient db, List<T> list)
        {
            mDb = db;
            mList = list;
        }

        /* 按主键更新 */
        public int ExecuteCommand()
        {
            var table = TableInfo.Of(typeof(T));
            // 主键放在最后，作为WHERE的参数
            var columns = table.Columns.Where(c => !c.Column.IsPrimaryKey).Select(c => c.Property).Append(table.Key.Property).ToList();
            var sql = "UPDATE " + TableInfo.Quote(table.Name) + " SET "
                + string.Join(", ", columns.Take(columns.Count - 1).Select((c, i) => TableInfo.Quote(c.Name) + " = @v" + i))
                + " WHERE " + TableInfo.Quote(table.Key.Property.Name) + " = @v" + (columns.Count - 1);
            return mDb.Execute(conn => TableInfo.ExecuteEach(conn, mList, columns, sql));
        }
    }

    public class SugarDeleteable<T> where T : class, new()
    {
        private readonly SqlSugarClient mDb;
        private readonly WhereBuilder mWhere = new WhereBuilder();

        internal SugarDeleteable(SqlSugarClient db)
        {
            mDb = db;
        }

        public SugarDeleteable<T> Where(Expression<Func<T, bool>> expression)
        {
            mWhere.Add(expression);
            return this;
        }

        public int ExecuteCommand()
        {
            return mDb.Execute(conn =>
            {
                var cmd = conn.CreateCommand();
                cmd.CommandText = "DELETE FROM " + TableInfo.Quote(TableInfo.Of(typeof(T)).Name) + mWhere.Sql;
                mWhere.Bind(cmd);
                return cmd.ExecuteNonQuery();
            });
        }
    }
}
