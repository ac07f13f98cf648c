using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;

namespace GardeLin.DS_SOLMERENTableAdapters
{
    /// <summary>
    /// Reads and writes the installations of the maker's licence database (SQL Server). The
    /// connection string is the application setting SOLMERENConnectionString: it points at this
    /// machine, where no licence server answers, so every call is refused (throws).
    /// </summary>
    [DesignerCategory("code")]
    public partial class AK_INSTALLAZIONITableAdapter : Component
    {
        private SqlDataAdapter _adapter;
        private SqlConnection _connection;
        private const string SelectAll = "SELECT AK_ID, CPUID, IDCLIENTE, LICENZA, EMAIL, DATASCAD, DATA_UC, URLWEBDAV, USERNAME, AK_VER, AK_DBVER, AI_NOMEPC, AI_COMANDO FROM dbo.AK_INSTALLAZIONI";

        public AK_INSTALLAZIONITableAdapter()
        {
            ClearBeforeFill = true;
        }

        public bool ClearBeforeFill { get; set; }

        internal SqlConnection Connection
        {
            get
            {
                if (_connection == null)
                    _connection = new SqlConnection(Properties.Settings.Default.SOLMERENConnectionString);
                return _connection;
            }
            // A new connection drops the adapter so that its commands are built again on that
            // connection.
            set { _connection = value; _adapter = null; }
        }

        protected internal SqlDataAdapter Adapter
        {
            get
            {
                // Built once and kept until Connection is set again.
                if (_adapter == null)
                    _adapter = Adattatori.Crea("AK_INSTALLAZIONI", "AK_ID", Cols, TypeOf, SelectAll, Connection);
                return _adapter;
            }
        }

        private static readonly string[] Cols = { "CPUID", "IDCLIENTE", "LICENZA", "EMAIL", "DATASCAD", "DATA_UC", "URLWEBDAV", "USERNAME", "AK_VER", "AK_DBVER", "AI_NOMEPC", "AI_COMANDO" };

        /// <summary>
        /// Any column not listed is sent as NVarChar.
        /// </summary>
        private static SqlDbType TypeOf(string col)
        {
            switch (col)
            {
                case "DATASCAD":
                case "DATA_UC": return SqlDbType.DateTime;
                case "AK_DBVER": return SqlDbType.Int;
                default: return SqlDbType.NVarChar;
            }
        }

        private int FillWith(DS_SOLMEREN.AK_INSTALLAZIONIDataTable dataTable, SqlCommand cmd)
        {
            // Each fill replaces the adapter's select command, so the last filter used stays on
            // the adapter.
            Adapter.SelectCommand = cmd;
            if (ClearBeforeFill)
                dataTable.Clear();
            return Adapter.Fill(dataTable);
        }

        /// <summary>Fills with the installation of one machine (its hardware id).</summary>
        public virtual int FillByCPU(DS_SOLMEREN.AK_INSTALLAZIONIDataTable dataTable, string CPUID)
        {
            var cmd = new SqlCommand(SelectAll + " WHERE CPUID = @CPUID", Connection);
            // A null CPUID compares the column to NULL, which matches no row under SQL Server's
            // default ANSI_NULLS setting.
            cmd.Parameters.Add("@CPUID", SqlDbType.NVarChar, 200).Value = (object)CPUID ?? DBNull.Value;
            return FillWith(dataTable, cmd);
        }

        /// <summary>Fills with the licence key that is free to activate (from the keys sold).</summary>
        public virtual int FillByCpuLic(DS_SOLMEREN.AK_INSTALLAZIONIDataTable dataTable, Guid LICENZA)
        {
            var cmd = new SqlCommand(SelectAll + " WHERE LICENZA = @LICENZA", Connection);
            // The Guid goes as 36 characters with hyphens, within the 50 of the parameter.
            cmd.Parameters.Add("@LICENZA", SqlDbType.NVarChar, 50).Value = LICENZA.ToString();
            return FillWith(dataTable, cmd);
        }

        public virtual int Update(DS_SOLMEREN.AK_INSTALLAZIONIDataTable dataTable) => Adapter.Update(dataTable);

        public virtual int Update(DS_SOLMEREN dataSet) => Adapter.Update(dataSet, "AK_INSTALLAZIONI");

        public virtual int Update(DataRow[] dataRows) => Adapter.Update(dataRows);

        /// <summary>Removes an activated key from the keys still to be activated.</summary>
        public virtual int DeleteLicenzaAttivata(Guid LICENZA)
        {
            var cmd = new SqlCommand("DELETE FROM dbo.AK_INSTALLAZIONI WHERE LICENZA = @LICENZA AND CPUID = ''", Connection);
            cmd.Parameters.Add("@LICENZA", SqlDbType.NVarChar, 50).Value = LICENZA.ToString();
            // The connection is opened only when it was not already open. State is a flags value,
            // so the Open bit is tested.
            var prev = cmd.Connection.State;
            if ((prev & ConnectionState.Open) != ConnectionState.Open)
                cmd.Connection.Open();
            try
            {
                return cmd.ExecuteNonQuery();
            }
            finally
            {
                // The connection is closed only when it was found closed, so a caller's open
                // connection stays open.
                if (prev == ConnectionState.Closed)
                    cmd.Connection.Close();
            }
        }
    }

    /// <summary>
    /// Reads and writes the support tickets of the maker's licence database (same connection
    /// setting as the installations).
    /// </summary>
    [DesignerCategory("code")]
    public partial class AKT_TICKETSTableAdapter : Component
    {
        private SqlDataAdapter _adapter;
        private SqlConnection _connection;
        private const string SelectAll = "SELECT AKT_ID, AKT_DATA, AKT_CPUID, AKT_OGGETTO, AKT_MESSAGGIO, AKT_MAIL, AKT_PHONE, AKT_LOG, AKT_OK FROM dbo.AKT_TICKETS";
        private static readonly string[] Cols = { "AKT_DATA", "AKT_CPUID", "AKT_OGGETTO", "AKT_MESSAGGIO", "AKT_MAIL", "AKT_PHONE", "AKT_LOG", "AKT_OK" };

        public AKT_TICKETSTableAdapter()
        {
            ClearBeforeFill = true;
        }

        public bool ClearBeforeFill { get; set; }

        internal SqlConnection Connection
        {
            get
            {
                if (_connection == null)
                    _connection = new SqlConnection(Properties.Settings.Default.SOLMERENConnectionString);
                return _connection;
            }
            set { _connection = value; _adapter = null; }
        }

        private static SqlDbType TypeOf(string col)
        {
            switch (col)
            {
                case "AKT_DATA": return SqlDbType.DateTime;
                case "AKT_OK": return SqlDbType.Int;
                default: return SqlDbType.NVarChar;
            }
        }

        protected internal SqlDataAdapter Adapter
        {
            get
            {
                if (_adapter == null)
                    _adapter = Adattatori.Crea("AKT_TICKETS", "AKT_ID", Cols, TypeOf, SelectAll, Connection);
                return _adapter;
            }
        }

        private int FillWith(DS_SOLMEREN.AKT_TICKETSDataTable dataTable, string sql)
        {
            Adapter.SelectCommand = new SqlCommand(sql, Connection);
            if (ClearBeforeFill)
                dataTable.Clear();
            return Adapter.Fill(dataTable);
        }

        /// <summary>Fills with no ticket: the schema for a new one.</summary>
        public virtual int Fill(DS_SOLMEREN.AKT_TICKETSDataTable dataTable) => FillWith(dataTable, SelectAll + " WHERE AKT_ID = 0");

        /// <summary>Fills with the open tickets (the maker's admin view).</summary>
        public virtual int FillByAdmin(DS_SOLMEREN.AKT_TICKETSDataTable dataTable) => FillWith(dataTable, SelectAll + " WHERE AKT_OK = 0 ORDER BY AKT_DATA DESC");

        public virtual int Update(DS_SOLMEREN.AKT_TICKETSDataTable dataTable) => Adapter.Update(dataTable);

        public virtual int Update(DS_SOLMEREN dataSet) => Adapter.Update(dataSet, "AKT_TICKETS");

        public virtual int Update(DataRow[] dataRows) => Adapter.Update(dataRows);
    }

    /// <summary>
    /// The data adapter of one table of the licence database: its columns mapped by name, and
    /// insert, update and delete commands by the table's identity key.
    /// </summary>
    internal static class Adattatori
    {
        internal static SqlDataAdapter Crea(string table, string key, string[] cols, Func<string, SqlDbType> typeOf, string selectAll, SqlConnection conn)
        {
            var adapter = new SqlDataAdapter();
            // "Table" is the name Fill gives the first result set; it is mapped to the DataSet
            // table of the same name.
            var tm = new System.Data.Common.DataTableMapping { SourceTable = "Table", DataSetTable = table };
            // The key is mapped for reading but is not in cols, so insert and update never write
            // it.
            tm.ColumnMappings.Add(key, key);
            foreach (var c in cols)
                tm.ColumnMappings.Add(c, c);
            adapter.TableMappings.Add(tm);

            adapter.DeleteCommand = new SqlCommand("DELETE FROM dbo." + table + " WHERE " + key + " = @Original_" + key, conn);
            // The delete matches the key's original version, so a row whose key was edited is
            // still found.
            adapter.DeleteCommand.Parameters.Add(new SqlParameter("@Original_" + key, SqlDbType.Int, 0, ParameterDirection.Input, false, 0, 0, key, DataRowVersion.Original, null));

            // For cols {A, B}: "INSERT INTO dbo.T (A, B) VALUES (@A, @B); SELECT ... WHERE K =
            // SCOPE_IDENTITY()". The trailing select returns the new row so the adapter can copy
            // its identity back into the DataRow.
            adapter.InsertCommand = new SqlCommand("INSERT INTO dbo." + table + " (" + string.Join(", ", cols) + ") VALUES (@" + string.Join(", @", cols) + "); "
                + selectAll + " WHERE " + key + " = SCOPE_IDENTITY()", conn);
            foreach (var c in cols)
                adapter.InsertCommand.Parameters.Add(new SqlParameter("@" + c, typeOf(c), 0, ParameterDirection.Input, true, 0, 0, c, DataRowVersion.Current, null));

            // Every column is set and the row is matched by key alone, so its stored values are
            // overwritten whatever they held.
            adapter.UpdateCommand = new SqlCommand("UPDATE dbo." + table + " SET " + string.Join(", ", Array.ConvertAll(cols, c => c + " = @" + c))
                + " WHERE " + key + " = @Original_" + key + "; " + selectAll + " WHERE " + key + " = @Original_" + key, conn);
            foreach (var c in cols)
                adapter.UpdateCommand.Parameters.Add(new SqlParameter("@" + c, typeOf(c), 0, ParameterDirection.Input, true, 0, 0, c, DataRowVersion.Current, null));
            adapter.UpdateCommand.Parameters.Add(new SqlParameter("@Original_" + key, SqlDbType.Int, 0, ParameterDirection.Input, false, 0, 0, key, DataRowVersion.Original, null));
            return adapter;
        }
    }

    /// <summary>
    /// Saves the changes of a DS_SOLMEREN through its table adapters, in one transaction.
    /// </summary>
    [DesignerCategory("code")]
    public partial class TableAdapterManager : Component
    {
        public enum UpdateOrderOption
        {
            InsertUpdateDelete = 0,
            UpdateInsertDelete = 1,
        }

        public UpdateOrderOption UpdateOrder { get; set; }

        public AK_INSTALLAZIONITableAdapter AK_INSTALLAZIONITableAdapter { get; set; }

        public AKT_TICKETSTableAdapter AKT_TICKETSTableAdapter { get; set; }

        public bool BackupDataSetBeforeUpdate { get; set; }

        private static DataRow[] Rows(DataTable t, DataRowState state)
        {
            // Deleted rows are asked for explicitly; a plain Select leaves them out. Only rows in
            // the exact requested state are kept.
            var rows = t.Select(null, null, DataViewRowState.Added | DataViewRowState.ModifiedCurrent | DataViewRowState.Deleted);
            return Array.FindAll(rows, r => r.RowState == state);
        }

        public virtual int UpdateAll(DS_SOLMEREN dataSet)
        {
            if (dataSet == null)
                throw new ArgumentNullException(nameof(dataSet));
            // With nothing to save, no connection is opened.
            if (!dataSet.HasChanges())
                return 0;
            // Both tables are saved on one connection. The installations adapter's connection wins
            // when both adapters are set.
            SqlConnection conn = AK_INSTALLAZIONITableAdapter?.Connection ?? AKT_TICKETSTableAdapter?.Connection;
            if (conn == null)
                throw new ArgumentException("TableAdapterManager contains no connection information. Set each TableAdapterManager TableAdapter property to a valid TableAdapter instance.");

            // On failure the copy restores the rows' states. Rows saved before the error have
            // already been marked unchanged, though the rollback undid them.
            DataSet backup = BackupDataSetBeforeUpdate ? dataSet.Copy() : null;
            bool opened = false;
            SqlTransaction tr = null;
            int result = 0;
            try
            {
                if ((conn.State & ConnectionState.Open) != ConnectionState.Open)
                {
                    conn.Open();
                    opened = true;
                }
                tr = conn.BeginTransaction();
                // Deletes always come last in either order.
                var steps = UpdateOrder == UpdateOrderOption.UpdateInsertDelete
                    ? new[] { DataRowState.Modified, DataRowState.Added, DataRowState.Deleted }
                    : new[] { DataRowState.Added, DataRowState.Modified, DataRowState.Deleted };
                // Within each step, installations are saved before tickets.
                foreach (var st in steps)
                {
                    if (AK_INSTALLAZIONITableAdapter != null)
                        result += Run(AK_INSTALLAZIONITableAdapter.Adapter, tr, Rows(dataSet.AK_INSTALLAZIONI, st));
                    if (AKT_TICKETSTableAdapter != null)
                        result += Run(AKT_TICKETSTableAdapter.Adapter, tr, Rows(dataSet.AKT_TICKETS, st));
                }
                tr.Commit();
            }
            catch
            {
                // An error from the rollback is swallowed so the original exception is the one
                // rethrown.
                try { tr?.Rollback(); } catch { }
                if (backup != null)
                {
                    dataSet.Clear();
                    dataSet.Merge(backup);
                }
                throw;
            }
            finally
            {
                // The connection is closed only if this call opened it.
                if (opened)
                    conn.Close();
            }
            return result;
        }

        private static int Run(SqlDataAdapter a, SqlTransaction tr, DataRow[] rows)
        {
            // With no rows, the commands are not touched.
            if (rows.Length == 0)
                return 0;
            foreach (var c in new[] { a.InsertCommand, a.UpdateCommand, a.DeleteCommand })
            {
                // Each command must run on the transaction's own connection and carry the
                // transaction, or SqlClient refuses to execute it.
                c.Connection = tr.Connection;
                c.Transaction = tr;
            }
            return a.Update(rows);
        }
    }
}
