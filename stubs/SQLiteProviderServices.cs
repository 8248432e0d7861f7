// Stands in for the part of an Entity Framework 6 provider for SQL Server that System.Data.SQLite.EF6
// 1.0.115.5 lacks when it runs on System.Data.SQLite 2.0.4 and a plain SQLite library: creating,
// finding and deleting the database, a provider manifest (including SQL Server's time type, for
// TimeSpan properties), the SQL functions its generated SQL calls, and one connection per context
// for the whole of a TransactionScope. Everything else is handed on
// to System.Data.SQLite.EF6's own provider services.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Common.CommandTrees.ExpressionBuilder;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure.Interception;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Transactions;
using System.Xml;

namespace Stubs.SQLite
{
    /// <summary>
    /// EF6 provider services for a SQLite file, registered in the entityFramework section under the
    /// invariant names System.Data.SQLite.EF6 and System.Data.SQLite.
    /// </summary>
    public sealed class SQLiteProviderServices : DbProviderServices
    {
        /// <summary>
        /// The instance EF's provider registration reads.
        /// </summary>
        public static readonly SQLiteProviderServices Instance = new SQLiteProviderServices();

        private static readonly Assembly Ef6Assembly = typeof(System.Data.SQLite.EF6.SQLiteProviderFactory).Assembly;

        private static readonly DbProviderServices Inner = (DbProviderServices)((IServiceProvider)System.Data.SQLite.EF6.SQLiteProviderFactory.Instance).GetService(typeof(DbProviderServices));

        private static readonly SQLiteTypeCallbacks TimeCallbacks = SQLiteTypeCallbacks.Create(null, ReadTime, null, null);

        static SQLiteProviderServices()
        {
            SQLiteFunction.RegisterFunction(typeof(CharIndexFunction));
            SQLiteFunction.RegisterFunction(typeof(ReverseFunction));
            SQLiteConnection.Changed += OnConnectionChanged;
            DbInterception.Add(new TransactionConnectionKeeper());
        }

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            return Inner.GetProviderManifestToken(connection);
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            return new Manifest(manifestToken);
        }

        /// <summary>
        /// System.Data.SQLite.EF6 writes the SQL; the row count it asks for after each INSERT comes
        /// from SQLite's changes(). It cannot write a TimeSpan, so the TimeSpan values an INSERT or
        /// UPDATE sets are handed to it as ticks.
        /// </summary>
        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            var insert = commandTree as DbInsertCommandTree;
            var update = commandTree as DbUpdateCommandTree;
            if (insert != null)
            {
                commandTree = new DbInsertCommandTree(insert.MetadataWorkspace, insert.DataSpace, insert.Target,
                    insert.SetClauses.Select(TimeAsTicks).ToList().AsReadOnly(), insert.Returning);
            }
            else if (update != null)
            {
                commandTree = new DbUpdateCommandTree(update.MetadataWorkspace, update.DataSpace, update.Target, update.Predicate,
                    update.SetClauses.Select(TimeAsTicks).ToList().AsReadOnly(), update.Returning);
            }
            DbCommand command = Inner.CreateCommandDefinition(((Manifest)providerManifest).Sqlite, commandTree).CreateCommand();
            command.CommandText = command.CommandText.Replace("last_rows_affected()", "changes()");
            return CreateCommandDefinition(command);
        }

        /// <summary>
        /// Query parameters get their values here; a TimeSpan is stored as ticks.
        /// </summary>
        protected override void SetDbParameterValue(DbParameter parameter, TypeUsage parameterType, object value)
        {
            // The base DbProviderServices passes the value through unchanged. Here a TimeSpan
            // becomes an Int64 of ticks; for example, 1 hour 30 minutes is stored as 54000000000.
            // ReadTime turns the number back into a TimeSpan when it reads a time column.
            if (value is TimeSpan)
            {
                parameter.DbType = DbType.Int64;
                value = ((TimeSpan)value).Ticks;
            }
            parameter.Value = value;
        }

        protected override string DbCreateDatabaseScript(string providerManifestToken, StoreItemCollection storeItemCollection)
        {
            var tables = new List<string>();
            foreach (EntitySet set in storeItemCollection.GetItems<EntityContainer>().SelectMany(c => c.BaseEntitySets.OfType<EntitySet>()))
            {
                var keys = set.ElementType.KeyMembers;
                bool identity = keys.Count == 1 && ((EdmProperty)keys[0]).StoreGeneratedPattern == StoreGeneratedPattern.Identity;
                var lines = set.ElementType.Properties.Select(p => Quote(p.Name) + " " + (identity && keys[0] == p
                    ? "INTEGER PRIMARY KEY AUTOINCREMENT" : p.TypeName + (p.Nullable ? "" : " NOT NULL"))).ToList();
                if (!identity)
                {
                    lines.Add("PRIMARY KEY (" + string.Join(", ", keys.Select(k => Quote(k.Name))) + ")");
                }
                foreach (AssociationSet association in set.EntityContainer.BaseEntitySets.OfType<AssociationSet>())
                {
                    foreach (ReferentialConstraint constraint in association.ElementType.ReferentialConstraints)
                    {
                        if (association.AssociationSetEnds[constraint.ToRole.Name].EntitySet == set)
                        {
                            lines.Add("FOREIGN KEY (" + string.Join(", ", constraint.ToProperties.Select(p => Quote(p.Name))) + ") REFERENCES "
                                + Quote(TableName(association.AssociationSetEnds[constraint.FromRole.Name].EntitySet))
                                + " (" + string.Join(", ", constraint.FromProperties.Select(p => Quote(p.Name))) + ")"
                                + (constraint.FromRole.DeleteBehavior == OperationAction.Cascade ? " ON DELETE CASCADE" : ""));
                        }
                    }
                }
                tables.Add("CREATE TABLE " + Quote(TableName(set)) + " (\n    " + string.Join(",\n    ", lines) + "\n);\n");
            }
            return string.Concat(tables);
        }

        protected override void DbCreateDatabase(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            // The provider manifest token is passed as null because DbCreateDatabaseScript never
            // reads it.
            string script = DbCreateDatabaseScript(null, storeItemCollection);
            Open(connection, () => Command(connection, commandTimeout, script).ExecuteNonQuery());
        }

        /// <summary>
        /// Opening the connection creates an empty file when there is none, which counts as no database.
        /// </summary>
        protected override bool DbDatabaseExists(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            return Open(connection, () => Convert.ToInt64(Command(connection, commandTimeout, "SELECT COUNT(*) FROM sqlite_master WHERE type = 'table'").ExecuteScalar()) > 0);
        }

        protected override void DbDeleteDatabase(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            // The file name is read while the connection is open. ClearAllPools then releases
            // pooled handles on the file before it is deleted. The command timeout and the store
            // items are not used.
            string file = Open(connection, () => ((SQLiteConnection)connection).FileName);
            SQLiteConnection.ClearAllPools();
            File.Delete(file);
        }

        private static DbModificationClause TimeAsTicks(DbModificationClause clause)
        {
            var set = (DbSetClause)clause;
            var constant = set.Value as DbConstantExpression;
            return constant != null && constant.Value is TimeSpan
                ? DbExpressionBuilder.SetClause(set.Property, DbExpression.FromInt64(((TimeSpan)constant.Value).Ticks).CastTo(constant.ResultType))
                : clause;
        }

        private static string Quote(string name)
        {
            return "\"" + name + "\"";
        }

        private static string TableName(EntitySet set)
        {
            return set.Table ?? set.Name;
        }

        private static DbCommand Command(DbConnection connection, int? commandTimeout, string sql)
        {
            DbCommand command = connection.CreateCommand();
            command.CommandText = sql;
            if (commandTimeout.HasValue)
            {
                command.CommandTimeout = commandTimeout.Value;
            }
            return command;
        }

        private static T Open<T>(DbConnection connection, Func<T> action)
        {
            bool wasClosed = connection.State == ConnectionState.Closed;
            if (wasClosed)
            {
                connection.Open();
            }
            try
            {
                return action();
            }
            finally
            {
                if (wasClosed)
                {
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// Every connection reads the time columns through ReadTime.
        /// </summary>
        private static void OnConnectionChanged(object sender, ConnectionEventArgs e)
        {
            var connection = sender as SQLiteConnection;
            if (e.EventType == SQLiteConnectionEventType.Opened && connection != null)
            {
                connection.Flags |= SQLiteConnectionFlags.UseConnectionReadValueCallbacks;
                connection.SetTypeCallbacks("time", TimeCallbacks);
            }
        }

        private static void ReadTime(SQLiteConvert convert, SQLiteDataReader reader, SQLiteConnectionFlags flags, SQLiteReadEventArgs e,
                                     string typeName, int index, object userData, out bool complete)
        {
            var args = e as SQLiteReadValueEventArgs;
            complete = args != null && args.MethodName == "GetValue" && !reader.IsDBNull(index);
            if (complete)
            {
                args.Value.Value = new TimeSpan(reader.GetInt64(index));
            }
        }

        /// <summary>
        /// The types and functions come from System.Data.SQLite.EF6's manifest, with a time type
        /// added. Its own manifest class, whose constructor calls a method System.Data.SQLite 2.0.4
        /// no longer has, is made without that constructor for the SQL generator, which reads only
        /// the date and Guid settings parsed from the token.
        /// </summary>
        private sealed class Manifest : DbXmlEnabledProviderManifest
        {
            internal readonly DbProviderManifest Sqlite;

            internal Manifest(string manifestToken)
                : base(XmlReader.Create(new StringReader(new StreamReader(Resource("ProviderManifest.xml")).ReadToEnd()
                    .Replace("</Types>", "<Type Name=\"time\" PrimitiveTypeKind=\"Time\"><FacetDescriptions>"
                    + "<Precision Minimum=\"0\" Maximum=\"7\" DefaultValue=\"7\" Constant=\"false\" /></FacetDescriptions></Type></Types>"))))
            {
                Type type = Ef6Assembly.GetType("System.Data.SQLite.EF6.SQLiteProviderManifest");
                Sqlite = (DbProviderManifest)FormatterServices.GetUninitializedObject(type);
                type.GetMethod("SetFromOptions", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(Sqlite, new object[] { SQLiteConnection.ParseConnectionString(null, manifestToken, false, true, false) });
            }

            public override TypeUsage GetEdmType(TypeUsage storeType)
            {
                return Convert(storeType, PrimitiveType.GetEdmPrimitiveType(((PrimitiveType)storeType.EdmType).PrimitiveTypeKind));
            }

            /// <summary>
            /// The first store type of the same kind: int, integer, float, nvarchar, datetime, time and so on.
            /// </summary>
            public override TypeUsage GetStoreType(TypeUsage edmType)
            {
                return Convert(edmType, GetStoreTypes().First(t => t.PrimitiveTypeKind == ((PrimitiveType)edmType.EdmType).PrimitiveTypeKind));
            }

            protected override XmlReader GetDbInformation(string informationType)
            {
                return XmlReader.Create(Resource("." + informationType + "."));
            }

            private static Stream Resource(string part)
            {
                return Ef6Assembly.GetManifestResourceStream(Ef6Assembly.GetManifestResourceNames().First(n => n.Contains(part)));
            }

            private static TypeUsage Convert(TypeUsage from, PrimitiveType to)
            {
                switch (to.PrimitiveTypeKind)
                {
                    case PrimitiveTypeKind.String:
                        int? length = Facet<int?>(from, "MaxLength");
                        bool unicode = Facet<bool?>(from, "Unicode") ?? true, fixedLength = Facet<bool?>(from, "FixedLength") ?? false;
                        return length.HasValue ? TypeUsage.CreateStringTypeUsage(to, unicode, fixedLength, length.Value)
                                               : TypeUsage.CreateStringTypeUsage(to, unicode, fixedLength);
                    case PrimitiveTypeKind.Decimal:
                        byte? precision = Facet<byte?>(from, "Precision"), scale = Facet<byte?>(from, "Scale");
                        return precision.HasValue && scale.HasValue ? TypeUsage.CreateDecimalTypeUsage(to, precision.Value, scale.Value)
                                                                    : TypeUsage.CreateDecimalTypeUsage(to);
                    default:
                        // Kinds other than String and Decimal take the default facets. A time(3)
                        // or datetime2(3) column therefore comes back with the default precision
                        // of 7 rather than 3.
                        return TypeUsage.CreateDefaultTypeUsage(to);
                }
            }

            private static T Facet<T>(TypeUsage type, string name)
            {
                Facet facet;
                // An unbounded facet gives the default value, just like a missing one. For
                // example, nvarchar(max) has an unbounded MaxLength, so it becomes a string usage
                // with no length.
                return type.Facets.TryGetValue(name, false, out facet) && !facet.IsUnbounded ? (T)facet.Value : default(T);
            }
        }

        /// <summary>
        /// SQL Server's CHARINDEX(find, search): the 1-based position of find in search, 0 when it is
        /// not there, NULL when either is NULL. Case is ignored, as under SQL Server's default collation.
        /// </summary>
        [SQLiteFunction(Name = "CHARINDEX", Arguments = 2, FuncType = FunctionType.Scalar)]
        private sealed class CharIndexFunction : SQLiteFunction
        {
            /// <summary>
            /// SQL Server's CHARINDEX also takes an optional third argument, the start position.
            /// This one is registered with exactly two arguments, so a three-argument call finds no
            /// function.
            /// </summary>
            public override object Invoke(object[] args)
            {
                string find = args[0] as string, search = args[1] as string;
                if (find == null || search == null)
                {
                    return DBNull.Value;
                }
                // An empty find string gives 1 here, because IndexOf returns 0 for it and 1 is
                // added. SQL Server's CHARINDEX returns 0 for an empty string. The
                // case-insensitive match is ordinal, not collation-aware, so accents and culture
                // rules are not folded as a SQL Server collation might fold them.
                return search.IndexOf(find, StringComparison.OrdinalIgnoreCase) + 1;
            }
        }

        /// <summary>
        /// REVERSE(text): the characters in reverse order, NULL for NULL.
        /// </summary>
        [SQLiteFunction(Name = "REVERSE", Arguments = 1, FuncType = FunctionType.Scalar)]
        private sealed class ReverseFunction : SQLiteFunction
        {
            public override object Invoke(object[] args)
            {
                var text = args[0] as string;
                if (text == null)
                {
                    return DBNull.Value;
                }
                char[] chars = text.ToCharArray();
                Array.Reverse(chars);
                return new string(chars);
            }
        }

        /// <summary>
        /// A context that saves twice inside one TransactionScope gets its connection back from SQL
        /// Server's pool, still in the transaction. A new SQLite connection would begin a second
        /// transaction and wait on the first one's lock, so a connection that EF closes inside a
        /// transaction stays open, and is closed when the transaction ends.
        /// </summary>
        private sealed class TransactionConnectionKeeper : IDbConnectionInterceptor
        {
            public void Closing(DbConnection connection, DbConnectionInterceptionContext interceptionContext)
            {
                Transaction transaction = Transaction.Current;
                if (transaction == null || !(connection is SQLiteConnection) || connection.State != ConnectionState.Open)
                {
                    return;
                }
                // Suppressing the close keeps this connection open. It is closed later, when the
                // ambient transaction completes, whether that transaction committed or rolled
                // back.
                interceptionContext.SuppressExecution();
                transaction.TransactionCompleted += (sender, e) => connection.Close();
            }

            public void BeginningTransaction(DbConnection connection, BeginTransactionInterceptionContext interceptionContext) { }
            public void BeganTransaction(DbConnection connection, BeginTransactionInterceptionContext interceptionContext) { }
            public void Closed(DbConnection connection, DbConnectionInterceptionContext interceptionContext) { }
            public void ConnectionStringGetting(DbConnection connection, DbConnectionInterceptionContext<string> interceptionContext) { }
            public void ConnectionStringGot(DbConnection connection, DbConnectionInterceptionContext<string> interceptionContext) { }
            public void ConnectionStringSetting(DbConnection connection, DbConnectionPropertyInterceptionContext<string> interceptionContext) { }
            public void ConnectionStringSet(DbConnection connection, DbConnectionPropertyInterceptionContext<string> interceptionContext) { }
            public void ConnectionTimeoutGetting(DbConnection connection, DbConnectionInterceptionContext<int> interceptionContext) { }
            public void ConnectionTimeoutGot(DbConnection connection, DbConnectionInterceptionContext<int> interceptionContext) { }
            public void DatabaseGetting(DbConnection connection, DbConnectionInterceptionContext<string> interceptionContext) { }
            public void DatabaseGot(DbConnection connection, DbConnectionInterceptionContext<string> interceptionContext) { }
            public void DataSourceGetting(DbConnection connection, DbConnectionInterceptionContext<string> interceptionContext) { }
            public void DataSourceGot(DbConnection connection, DbConnectionInterceptionContext<string> interceptionContext) { }
            public void Disposing(DbConnection connection, DbConnectionInterceptionContext interceptionContext) { }
            public void Disposed(DbConnection connection, DbConnectionInterceptionContext interceptionContext) { }
            public void EnlistingTransaction(DbConnection connection, EnlistTransactionInterceptionContext interceptionContext) { }
            public void EnlistedTransaction(DbConnection connection, EnlistTransactionInterceptionContext interceptionContext) { }
            public void Opening(DbConnection connection, DbConnectionInterceptionContext interceptionContext) { }
            public void Opened(DbConnection connection, DbConnectionInterceptionContext interceptionContext) { }
            public void ServerVersionGetting(DbConnection connection, DbConnectionInterceptionContext<string> interceptionContext) { }
            public void ServerVersionGot(DbConnection connection, DbConnectionInterceptionContext<string> interceptionContext) { }
            public void StateGetting(DbConnection connection, DbConnectionInterceptionContext<ConnectionState> interceptionContext) { }
            public void StateGot(DbConnection connection, DbConnectionInterceptionContext<ConnectionState> interceptionContext) { }
        }
    }
}
