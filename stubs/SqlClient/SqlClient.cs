// Stand-in for System.Data.SqlClient's SqlConnection and SqlException: SQL Server cannot run
// here, so each connection is handed on to PostgreSQL through Npgsql. A connection opened inside
// a TransactionScope enlists in it, so disposing the scope without Complete rolls back.
using System;

using Npgsql;

namespace System.Data.SqlClient
{
    public sealed class SqlConnection : IDisposable
    {
        static SqlConnection()
        {
            // SQL Server stores DateTime.MinValue as a date; Npgsql would write -infinity.
            AppContext.SetSwitch("Npgsql.DisableDateTimeInfinityConversions", true);
        }

        public SqlConnection(string connectionString)
        {
            Inner = new NpgsqlConnection(connectionString);
        }

        internal NpgsqlConnection Inner { get; private set; }

        public void Open()
        {
            try
            {
                Inner.Open();
            }
            catch (NpgsqlException exception)
            {
                throw new SqlException(exception);
            }
        }

        public void Dispose()
        {
            Inner.Dispose();
        }
    }

    public sealed class SqlException : Exception
    {
        internal SqlException(NpgsqlException inner)
            : base(inner.Message, inner)
        {
            Number = inner.ErrorCode;
        }

        public int Number { get; private set; }
    }
}
