using System;
using System.ComponentModel;
using System.Data;

namespace GardeLin
{
    /// <summary>
    /// Typed dataset of the maker's licence database (SOLMEREN): the installations
    /// (AK_INSTALLAZIONI, one row per machine, with its licence) and the support tickets
    /// (AKT_TICKETS). Filled and saved by the adapters in DS_SOLMERENTableAdapters.
    /// </summary>
    [DesignerCategory("code")]
    [Serializable]
    public partial class DS_SOLMEREN : DataSet
    {
        private AK_INSTALLAZIONIDataTable tableAK_INSTALLAZIONI;
        private AKT_TICKETSDataTable tableAKT_TICKETS;

        public DS_SOLMEREN()
        {
            // BeginInit and EndInit bracket the schema build so the tables and their constraints
            // are set up as one initialisation.
            BeginInit();
            InitClass();
            EndInit();
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public AK_INSTALLAZIONIDataTable AK_INSTALLAZIONI => tableAK_INSTALLAZIONI;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public AKT_TICKETSDataTable AKT_TICKETS => tableAKT_TICKETS;

        /// <summary>
        /// The base clone rebuilds the tables, so the table fields are looked up again by name in
        /// the copy.
        /// </summary>
        public override DataSet Clone()
        {
            var cln = (DS_SOLMEREN)base.Clone();
            cln.InitVars();
            return cln;
        }

        private void InitClass()
        {
            DataSetName = "DS_SOLMEREN";
            Namespace = "http://tempuri.org/DS_SOLMEREN.xsd";
            // With constraints enforced, a duplicate AK_ID or AKT_ID, or a null in a non-null
            // column, throws as soon as the row is added or changed.
            EnforceConstraints = true;
            // IncludeSchema writes the schema with the data when the dataset is serialized. The
            // receiving side then rebuilds the same columns and constraints.
            SchemaSerializationMode = SchemaSerializationMode.IncludeSchema;
            tableAK_INSTALLAZIONI = new AK_INSTALLAZIONIDataTable();
            Tables.Add(tableAK_INSTALLAZIONI);
            tableAKT_TICKETS = new AKT_TICKETSDataTable();
            Tables.Add(tableAKT_TICKETS);
        }

        /// <summary>
        /// Rebinds the table fields, and each table's column fields, by name. A table missing from
        /// Tables leaves its field null. The ?. then skips that table's InitVars.
        /// </summary>
        internal void InitVars()
        {
            tableAK_INSTALLAZIONI = (AK_INSTALLAZIONIDataTable)Tables["AK_INSTALLAZIONI"];
            tableAK_INSTALLAZIONI?.InitVars();
            tableAKT_TICKETS = (AKT_TICKETSDataTable)Tables["AKT_TICKETS"];
            tableAKT_TICKETS?.InitVars();
        }

        /// <summary>One row per installation, found by its hardware id (CPUID).</summary>
        [Serializable]
        public partial class AK_INSTALLAZIONIDataTable : TypedTableBase<AK_INSTALLAZIONIRow>
        {
            private DataColumn columnAK_ID, columnCPUID, columnIDCLIENTE, columnLICENZA, columnEMAIL, columnDATASCAD,
                columnDATA_UC, columnURLWEBDAV, columnUSERNAME, columnAK_VER, columnAK_DBVER, columnAI_NOMEPC, columnAI_COMANDO;

            public AK_INSTALLAZIONIDataTable()
            {
                TableName = "AK_INSTALLAZIONI";
                // The table name is set before InitClass. DataSet.InitVars later finds the table
                // by this exact name.
                BeginInit();
                InitClass();
                EndInit();
            }

            /// <summary>
            /// Columns come from the serialized data here, and InitClass does not run. InitVars
            /// binds the column fields to them by name.
            /// </summary>
            protected AK_INSTALLAZIONIDataTable(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
                : base(info, context)
            {
                InitVars();
            }

            public DataColumn AK_IDColumn => columnAK_ID;
            public DataColumn CPUIDColumn => columnCPUID;
            public DataColumn IDCLIENTEColumn => columnIDCLIENTE;
            public DataColumn LICENZAColumn => columnLICENZA;
            public DataColumn EMAILColumn => columnEMAIL;
            public DataColumn DATASCADColumn => columnDATASCAD;
            public DataColumn DATA_UCColumn => columnDATA_UC;
            public DataColumn URLWEBDAVColumn => columnURLWEBDAV;
            public DataColumn USERNAMEColumn => columnUSERNAME;
            public DataColumn AK_VERColumn => columnAK_VER;
            public DataColumn AK_DBVERColumn => columnAK_DBVER;
            public DataColumn AI_NOMEPCColumn => columnAI_NOMEPC;
            public DataColumn AI_COMANDOColumn => columnAI_COMANDO;

            [Browsable(false)]
            public int Count => Rows.Count;

            public AK_INSTALLAZIONIRow this[int index] => (AK_INSTALLAZIONIRow)Rows[index];

            public void AddAK_INSTALLAZIONIRow(AK_INSTALLAZIONIRow row)
            {
                Rows.Add(row);
            }

            /// <summary>
            /// Returns null when no row has this AK_ID. New rows carry negative keys until
            /// replaced.
            /// </summary>
            public AK_INSTALLAZIONIRow FindByAK_ID(int AK_ID)
            {
                return (AK_INSTALLAZIONIRow)Rows.Find(new object[] { AK_ID });
            }

            /// <summary>
            /// The new row is detached and already carries the next negative AK_ID. It joins the
            /// table only through AddAK_INSTALLAZIONIRow.
            /// </summary>
            public AK_INSTALLAZIONIRow NewAK_INSTALLAZIONIRow()
            {
                return (AK_INSTALLAZIONIRow)NewRow();
            }

            /// <summary>
            /// The base clone builds the copy's columns itself. The cached column fields are
            /// rebound by name so the properties point at the copy's columns, not at columns
            /// outside it.
            /// </summary>
            public override DataTable Clone()
            {
                var cln = (AK_INSTALLAZIONIDataTable)base.Clone();
                cln.InitVars();
                return cln;
            }

            /// <summary>
            /// The base class calls this for Clone and similar copies, so the copy is again a typed
            /// table with typed rows.
            /// </summary>
            protected override DataTable CreateInstance() => new AK_INSTALLAZIONIDataTable();

            /// <summary>
            /// Each row gets the typed row class. That is what makes the casts in the indexer, Find
            /// and NewAK_INSTALLAZIONIRow valid.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new AK_INSTALLAZIONIRow(builder);

            protected override Type GetRowType() => typeof(AK_INSTALLAZIONIRow);

            /// <summary>
            /// Looks up every column by the same name InitClass used. Renaming a column in one
            /// place but not the other leaves a null field.
            /// </summary>
            internal void InitVars()
            {
                columnAK_ID = Columns["AK_ID"];
                columnCPUID = Columns["CPUID"];
                columnIDCLIENTE = Columns["IDCLIENTE"];
                columnLICENZA = Columns["LICENZA"];
                columnEMAIL = Columns["EMAIL"];
                columnDATASCAD = Columns["DATASCAD"];
                columnDATA_UC = Columns["DATA_UC"];
                columnURLWEBDAV = Columns["URLWEBDAV"];
                columnUSERNAME = Columns["USERNAME"];
                columnAK_VER = Columns["AK_VER"];
                columnAK_DBVER = Columns["AK_DBVER"];
                columnAI_NOMEPC = Columns["AI_NOMEPC"];
                columnAI_COMANDO = Columns["AI_COMANDO"];
            }

            private void InitClass()
            {
                columnAK_ID = new DataColumn("AK_ID", typeof(int));
                Columns.Add(columnAK_ID);
                columnCPUID = new DataColumn("CPUID", typeof(string));
                Columns.Add(columnCPUID);
                columnIDCLIENTE = new DataColumn("IDCLIENTE", typeof(string));
                Columns.Add(columnIDCLIENTE);
                columnLICENZA = new DataColumn("LICENZA", typeof(string));
                Columns.Add(columnLICENZA);
                columnEMAIL = new DataColumn("EMAIL", typeof(string));
                Columns.Add(columnEMAIL);
                columnDATASCAD = new DataColumn("DATASCAD", typeof(DateTime));
                Columns.Add(columnDATASCAD);
                columnDATA_UC = new DataColumn("DATA_UC", typeof(DateTime));
                Columns.Add(columnDATA_UC);
                columnURLWEBDAV = new DataColumn("URLWEBDAV", typeof(string));
                Columns.Add(columnURLWEBDAV);
                columnUSERNAME = new DataColumn("USERNAME", typeof(string));
                Columns.Add(columnUSERNAME);
                columnAK_VER = new DataColumn("AK_VER", typeof(string));
                Columns.Add(columnAK_VER);
                columnAK_DBVER = new DataColumn("AK_DBVER", typeof(int));
                Columns.Add(columnAK_DBVER);
                columnAI_NOMEPC = new DataColumn("AI_NOMEPC", typeof(string));
                Columns.Add(columnAI_NOMEPC);
                columnAI_COMANDO = new DataColumn("AI_COMANDO", typeof(string));
                Columns.Add(columnAI_COMANDO);
                // Marking the constraint as primary key makes AK_ID the table's PrimaryKey.
                // FindByAK_ID depends on that: Rows.Find throws MissingPrimaryKeyException on a
                // table with no primary key.
                Constraints.Add(new UniqueConstraint("Constraint1", new[] { columnAK_ID }, true));
                columnAK_ID.AutoIncrement = true;
                // Seed -1 with step -1 numbers rows added here as -1, -2, -3 and so on. These
                // temporary keys cannot collide with non-negative keys loaded from the database.
                columnAK_ID.AutoIncrementSeed = -1;
                columnAK_ID.AutoIncrementStep = -1;
                columnAK_ID.AllowDBNull = false;
                // ReadOnly makes writes through the row indexer throw ReadOnlyException, and the
                // AK_ID setter writes that way. Only the auto-increment or a load fills the key.
                columnAK_ID.ReadOnly = true;
                columnAK_ID.Unique = true;
                columnCPUID.AllowDBNull = false;
                // Setting a string longer than MaxLength throws ArgumentException. The limits here
                // should match the database columns so an oversized value fails before saving, not
                // during it.
                columnCPUID.MaxLength = 200;
                columnIDCLIENTE.MaxLength = 50;
                columnLICENZA.MaxLength = 50;
                columnEMAIL.MaxLength = 200;
                columnURLWEBDAV.MaxLength = 1000;
                columnUSERNAME.MaxLength = 100;
                columnAK_VER.MaxLength = 50;
                columnAI_NOMEPC.MaxLength = 100;
                columnAI_COMANDO.MaxLength = 1000;
            }
        }

        /// <summary>Support tickets, opened from F_Ticket.</summary>
        [Serializable]
        public partial class AKT_TICKETSDataTable : TypedTableBase<AKT_TICKETSRow>
        {
            private DataColumn columnAKT_ID, columnAKT_DATA, columnAKT_CPUID, columnAKT_OGGETTO, columnAKT_MESSAGGIO,
                columnAKT_MAIL, columnAKT_PHONE, columnAKT_LOG, columnAKT_OK;

            public AKT_TICKETSDataTable()
            {
                TableName = "AKT_TICKETS";
                BeginInit();
                InitClass();
                EndInit();
            }

            /// <summary>
            /// Columns come from the serialized data, not InitClass. InitVars binds the fields by
            /// name.
            /// </summary>
            protected AKT_TICKETSDataTable(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
                : base(info, context)
            {
                InitVars();
            }

            public DataColumn AKT_IDColumn => columnAKT_ID;
            public DataColumn AKT_DATAColumn => columnAKT_DATA;
            public DataColumn AKT_CPUIDColumn => columnAKT_CPUID;
            public DataColumn AKT_OGGETTOColumn => columnAKT_OGGETTO;
            public DataColumn AKT_MESSAGGIOColumn => columnAKT_MESSAGGIO;
            public DataColumn AKT_MAILColumn => columnAKT_MAIL;
            public DataColumn AKT_PHONEColumn => columnAKT_PHONE;
            public DataColumn AKT_LOGColumn => columnAKT_LOG;
            public DataColumn AKT_OKColumn => columnAKT_OK;

            [Browsable(false)]
            public int Count => Rows.Count;

            public AKT_TICKETSRow this[int index] => (AKT_TICKETSRow)Rows[index];

            public void AddAKT_TICKETSRow(AKT_TICKETSRow row)
            {
                Rows.Add(row);
            }

            /// <summary>
            /// Returns null when no ticket has this AKT_ID.
            /// </summary>
            public AKT_TICKETSRow FindByAKT_ID(int AKT_ID)
            {
                return (AKT_TICKETSRow)Rows.Find(new object[] { AKT_ID });
            }

            /// <summary>
            /// The new row is detached with the next negative AKT_ID. AddAKT_TICKETSRow adds it to
            /// the table.
            /// </summary>
            public AKT_TICKETSRow NewAKT_TICKETSRow()
            {
                return (AKT_TICKETSRow)NewRow();
            }

            /// <summary>
            /// The cached column fields are rebound by name so they refer to the copy's own
            /// columns.
            /// </summary>
            public override DataTable Clone()
            {
                var cln = (AKT_TICKETSDataTable)base.Clone();
                cln.InitVars();
                return cln;
            }

            protected override DataTable CreateInstance() => new AKT_TICKETSDataTable();

            /// <summary>
            /// Each row gets the typed row class, which makes the casts in the indexer, Find and
            /// NewAKT_TICKETSRow valid.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new AKT_TICKETSRow(builder);

            protected override Type GetRowType() => typeof(AKT_TICKETSRow);

            internal void InitVars()
            {
                columnAKT_ID = Columns["AKT_ID"];
                columnAKT_DATA = Columns["AKT_DATA"];
                columnAKT_CPUID = Columns["AKT_CPUID"];
                columnAKT_OGGETTO = Columns["AKT_OGGETTO"];
                columnAKT_MESSAGGIO = Columns["AKT_MESSAGGIO"];
                columnAKT_MAIL = Columns["AKT_MAIL"];
                columnAKT_PHONE = Columns["AKT_PHONE"];
                columnAKT_LOG = Columns["AKT_LOG"];
                columnAKT_OK = Columns["AKT_OK"];
            }

            private void InitClass()
            {
                columnAKT_ID = new DataColumn("AKT_ID", typeof(int));
                Columns.Add(columnAKT_ID);
                columnAKT_DATA = new DataColumn("AKT_DATA", typeof(DateTime));
                Columns.Add(columnAKT_DATA);
                columnAKT_CPUID = new DataColumn("AKT_CPUID", typeof(string));
                Columns.Add(columnAKT_CPUID);
                columnAKT_OGGETTO = new DataColumn("AKT_OGGETTO", typeof(string));
                Columns.Add(columnAKT_OGGETTO);
                columnAKT_MESSAGGIO = new DataColumn("AKT_MESSAGGIO", typeof(string));
                Columns.Add(columnAKT_MESSAGGIO);
                columnAKT_MAIL = new DataColumn("AKT_MAIL", typeof(string));
                Columns.Add(columnAKT_MAIL);
                columnAKT_PHONE = new DataColumn("AKT_PHONE", typeof(string));
                Columns.Add(columnAKT_PHONE);
                columnAKT_LOG = new DataColumn("AKT_LOG", typeof(string));
                Columns.Add(columnAKT_LOG);
                columnAKT_OK = new DataColumn("AKT_OK", typeof(int));
                Columns.Add(columnAKT_OK);
                // Marking the constraint as primary key makes AKT_ID the PrimaryKey. Rows.Find in
                // FindByAKT_ID needs it.
                Constraints.Add(new UniqueConstraint("Constraint1", new[] { columnAKT_ID }, true));
                columnAKT_ID.AutoIncrement = true;
                // Rows added here get keys -1, -2, -3 and so on, apart from non-negative keys
                // loaded from the database.
                columnAKT_ID.AutoIncrementSeed = -1;
                columnAKT_ID.AutoIncrementStep = -1;
                columnAKT_ID.AllowDBNull = false;
                columnAKT_ID.ReadOnly = true;
                columnAKT_ID.Unique = true;
                // AKT_MESSAGGIO and AKT_LOG get no MaxLength, so any length is accepted on this
                // side.
                columnAKT_CPUID.MaxLength = 200;
                columnAKT_OGGETTO.MaxLength = 200;
                columnAKT_MAIL.MaxLength = 200;
                columnAKT_PHONE.MaxLength = 50;
            }
        }

        public partial class AK_INSTALLAZIONIRow : DataRow
        {
            private readonly AK_INSTALLAZIONIDataTable tableAK_INSTALLAZIONI;

            /// <summary>
            /// The row caches its typed table so its properties can use the table's column fields.
            /// Those fields must already be bound, either by InitClass or InitVars.
            /// </summary>
            internal AK_INSTALLAZIONIRow(DataRowBuilder rb) : base(rb)
            {
                tableAK_INSTALLAZIONI = (AK_INSTALLAZIONIDataTable)Table;
            }

            /// <summary>
            /// Reading a DBNull field as string, DateTime or int fails the cast. The
            /// InvalidCastException is rethrown as StrongTypingException. Check the matching
            /// Is...Null method before reading a nullable column.
            /// </summary>
            private T Get<T>(DataColumn c)
            {
                try
                {
                    return (T)this[c];
                }
                catch (InvalidCastException e)
                {
                    throw new StrongTypingException("The value for column '" + c.ColumnName + "' in table 'AK_INSTALLAZIONI' is DBNull.", e);
                }
            }

            /// <summary>
            /// AK_ID and CPUID are read with a plain cast, not Get. Both columns have AllowDBNull
            /// false.
            /// </summary>
            public int AK_ID { get => (int)this[tableAK_INSTALLAZIONI.AK_IDColumn]; set => this[tableAK_INSTALLAZIONI.AK_IDColumn] = value; }
            public string CPUID { get => (string)this[tableAK_INSTALLAZIONI.CPUIDColumn]; set => this[tableAK_INSTALLAZIONI.CPUIDColumn] = value; }
            public string IDCLIENTE { get => Get<string>(tableAK_INSTALLAZIONI.IDCLIENTEColumn); set => this[tableAK_INSTALLAZIONI.IDCLIENTEColumn] = value; }
            public string LICENZA { get => Get<string>(tableAK_INSTALLAZIONI.LICENZAColumn); set => this[tableAK_INSTALLAZIONI.LICENZAColumn] = value; }
            public string EMAIL { get => Get<string>(tableAK_INSTALLAZIONI.EMAILColumn); set => this[tableAK_INSTALLAZIONI.EMAILColumn] = value; }
            public DateTime DATASCAD { get => Get<DateTime>(tableAK_INSTALLAZIONI.DATASCADColumn); set => this[tableAK_INSTALLAZIONI.DATASCADColumn] = value; }
            public DateTime DATA_UC { get => Get<DateTime>(tableAK_INSTALLAZIONI.DATA_UCColumn); set => this[tableAK_INSTALLAZIONI.DATA_UCColumn] = value; }
            public string URLWEBDAV { get => Get<string>(tableAK_INSTALLAZIONI.URLWEBDAVColumn); set => this[tableAK_INSTALLAZIONI.URLWEBDAVColumn] = value; }
            public string USERNAME { get => Get<string>(tableAK_INSTALLAZIONI.USERNAMEColumn); set => this[tableAK_INSTALLAZIONI.USERNAMEColumn] = value; }
            public string AK_VER { get => Get<string>(tableAK_INSTALLAZIONI.AK_VERColumn); set => this[tableAK_INSTALLAZIONI.AK_VERColumn] = value; }
            public int AK_DBVER { get => Get<int>(tableAK_INSTALLAZIONI.AK_DBVERColumn); set => this[tableAK_INSTALLAZIONI.AK_DBVERColumn] = value; }
            public string AI_NOMEPC { get => Get<string>(tableAK_INSTALLAZIONI.AI_NOMEPCColumn); set => this[tableAK_INSTALLAZIONI.AI_NOMEPCColumn] = value; }
            public string AI_COMANDO { get => Get<string>(tableAK_INSTALLAZIONI.AI_COMANDOColumn); set => this[tableAK_INSTALLAZIONI.AI_COMANDOColumn] = value; }

            /// <summary>
            /// Columns that allow DBNull get an Is...Null and Set...Null pair. Set...Null is the
            /// way to clear a value, since the typed setters take only non-null values for DateTime
            /// and int.
            /// </summary>
            public bool IsIDCLIENTENull() => IsNull(tableAK_INSTALLAZIONI.IDCLIENTEColumn);
            public void SetIDCLIENTENull() => this[tableAK_INSTALLAZIONI.IDCLIENTEColumn] = Convert.DBNull;
            public bool IsLICENZANull() => IsNull(tableAK_INSTALLAZIONI.LICENZAColumn);
            public void SetLICENZANull() => this[tableAK_INSTALLAZIONI.LICENZAColumn] = Convert.DBNull;
            public bool IsEMAILNull() => IsNull(tableAK_INSTALLAZIONI.EMAILColumn);
            public void SetEMAILNull() => this[tableAK_INSTALLAZIONI.EMAILColumn] = Convert.DBNull;
            public bool IsDATASCADNull() => IsNull(tableAK_INSTALLAZIONI.DATASCADColumn);
            public void SetDATASCADNull() => this[tableAK_INSTALLAZIONI.DATASCADColumn] = Convert.DBNull;
            public bool IsDATA_UCNull() => IsNull(tableAK_INSTALLAZIONI.DATA_UCColumn);
            public void SetDATA_UCNull() => this[tableAK_INSTALLAZIONI.DATA_UCColumn] = Convert.DBNull;
            public bool IsURLWEBDAVNull() => IsNull(tableAK_INSTALLAZIONI.URLWEBDAVColumn);
            public void SetURLWEBDAVNull() => this[tableAK_INSTALLAZIONI.URLWEBDAVColumn] = Convert.DBNull;
            public bool IsUSERNAMENull() => IsNull(tableAK_INSTALLAZIONI.USERNAMEColumn);
            public void SetUSERNAMENull() => this[tableAK_INSTALLAZIONI.USERNAMEColumn] = Convert.DBNull;
            public bool IsAK_VERNull() => IsNull(tableAK_INSTALLAZIONI.AK_VERColumn);
            public void SetAK_VERNull() => this[tableAK_INSTALLAZIONI.AK_VERColumn] = Convert.DBNull;
            public bool IsAK_DBVERNull() => IsNull(tableAK_INSTALLAZIONI.AK_DBVERColumn);
            public void SetAK_DBVERNull() => this[tableAK_INSTALLAZIONI.AK_DBVERColumn] = Convert.DBNull;
            public bool IsAI_NOMEPCNull() => IsNull(tableAK_INSTALLAZIONI.AI_NOMEPCColumn);
            public void SetAI_NOMEPCNull() => this[tableAK_INSTALLAZIONI.AI_NOMEPCColumn] = Convert.DBNull;
            public bool IsAI_COMANDONull() => IsNull(tableAK_INSTALLAZIONI.AI_COMANDOColumn);
            public void SetAI_COMANDONull() => this[tableAK_INSTALLAZIONI.AI_COMANDOColumn] = Convert.DBNull;
        }

        public partial class AKT_TICKETSRow : DataRow
        {
            private readonly AKT_TICKETSDataTable tableAKT_TICKETS;

            internal AKT_TICKETSRow(DataRowBuilder rb) : base(rb)
            {
                tableAKT_TICKETS = (AKT_TICKETSDataTable)Table;
            }

            /// <summary>
            /// Reading a DBNull field fails the cast, and the failure is rethrown as
            /// StrongTypingException. Call the matching IsAKT_...Null first for nullable columns.
            /// </summary>
            private T Get<T>(DataColumn c)
            {
                try
                {
                    return (T)this[c];
                }
                catch (InvalidCastException e)
                {
                    throw new StrongTypingException("The value for column '" + c.ColumnName + "' in table 'AKT_TICKETS' is DBNull.", e);
                }
            }

            /// <summary>
            /// AKT_ID is read with a plain cast because the column has AllowDBNull false. Every
            /// other ticket column can be DBNull.
            /// </summary>
            public int AKT_ID { get => (int)this[tableAKT_TICKETS.AKT_IDColumn]; set => this[tableAKT_TICKETS.AKT_IDColumn] = value; }
            public DateTime AKT_DATA { get => Get<DateTime>(tableAKT_TICKETS.AKT_DATAColumn); set => this[tableAKT_TICKETS.AKT_DATAColumn] = value; }
            public string AKT_CPUID { get => Get<string>(tableAKT_TICKETS.AKT_CPUIDColumn); set => this[tableAKT_TICKETS.AKT_CPUIDColumn] = value; }
            public string AKT_OGGETTO { get => Get<string>(tableAKT_TICKETS.AKT_OGGETTOColumn); set => this[tableAKT_TICKETS.AKT_OGGETTOColumn] = value; }
            public string AKT_MESSAGGIO { get => Get<string>(tableAKT_TICKETS.AKT_MESSAGGIOColumn); set => this[tableAKT_TICKETS.AKT_MESSAGGIOColumn] = value; }
            public string AKT_MAIL { get => Get<string>(tableAKT_TICKETS.AKT_MAILColumn); set => this[tableAKT_TICKETS.AKT_MAILColumn] = value; }
            public string AKT_PHONE { get => Get<string>(tableAKT_TICKETS.AKT_PHONEColumn); set => this[tableAKT_TICKETS.AKT_PHONEColumn] = value; }
            public string AKT_LOG { get => Get<string>(tableAKT_TICKETS.AKT_LOGColumn); set => this[tableAKT_TICKETS.AKT_LOGColumn] = value; }
            public int AKT_OK { get => Get<int>(tableAKT_TICKETS.AKT_OKColumn); set => this[tableAKT_TICKETS.AKT_OKColumn] = value; }

            /// <summary>
            /// Only null checks exist for tickets. Clearing a field goes through the row indexer
            /// with DBNull.Value.
            /// </summary>
            public bool IsAKT_DATANull() => IsNull(tableAKT_TICKETS.AKT_DATAColumn);
            public bool IsAKT_CPUIDNull() => IsNull(tableAKT_TICKETS.AKT_CPUIDColumn);
            public bool IsAKT_OGGETTONull() => IsNull(tableAKT_TICKETS.AKT_OGGETTOColumn);
            public bool IsAKT_MESSAGGIONull() => IsNull(tableAKT_TICKETS.AKT_MESSAGGIOColumn);
            public bool IsAKT_MAILNull() => IsNull(tableAKT_TICKETS.AKT_MAILColumn);
            public bool IsAKT_PHONENull() => IsNull(tableAKT_TICKETS.AKT_PHONEColumn);
            public bool IsAKT_LOGNull() => IsNull(tableAKT_TICKETS.AKT_LOGColumn);
            public bool IsAKT_OKNull() => IsNull(tableAKT_TICKETS.AKT_OKColumn);
        }
    }
}
