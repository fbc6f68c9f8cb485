/*
 * Runs a SQL command and turns its result into a dictionary for the workflow. ActionBody restores
 * the stored properties so LoginPassSqlServer is available, and opens an impersonation scope when
 * SqlImpersonation returns one. It then reads the first column of every row, plus every column of
 * the first row. Which of the two becomes the output depends on the row count and on whether the
 * reader reports affected records.
 */
using FenmeBex.Activities.Common;
using WelteNo.Common.Dictionary;
using WelteNo.Common.Development;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;

namespace WelteNo
{
    public class ExecuteSqlCommandInput : WFActionInput
    {
        public string SqlCode { get; set; }

        public string ConnectionString { get; set; }

        public int DatabaseType { get; set; }
    }

    public class ExecuteSqlCommandOutput : WFActionOutput
    {
        public int RecordsAffected { get; set; }

        public Dictionary<string, object> OutputVariable { get; set; }
    }


    [WFAction(ID = "{9BA2E0D2-7753-44AB-9ECA-E532FCFAFB5B}")]
    public class ExecuteSqlCommand : DirectActionWF<ExecuteSqlCommandInput, ExecuteSqlCommandOutput>
    {
        public string SqlCode { get; protected set; }

        public string ConnectionString { get; protected set; }

        public int DatabaseType { get; protected set; }

        [WFStoreProperty]
        public string LoginPassSqlServer { get; protected set; }

        public ExecuteSqlCommand(ExecuteSqlCommandInput input) : base(input)
        {
            SqlCode = input.SqlCode;
            ConnectionString = input.ConnectionString;
            DatabaseType = input.DatabaseType;
        }

        protected override async Task<ExecuteSqlCommandOutput> ActionBody()
        {
            RestoreStoreProperties();
            // Holds the first-column value of every row, with DBNull read as null.
            ArrayList rows = new ArrayList() ;
            // Holds all columns of the first row only, filled while that row is read.
            ArrayList firstRow = new ArrayList() ;

			Common.Development.SqlManager sqlManager = new Common.Development.SqlManager(SqlCode, ConnectionString, DatabaseType);

			using (ImpersonationContext impersonation = SqlImpersonation.ImpersonateIfNeeded(sqlManager, LoginPassSqlServer))
			{
				if (impersonation != null)
				{
					this.WriteToServerLog("SQL Server login and password for integrated security have been applied.");
				}

				using (DbConnection connection = sqlManager.GetConnection())
				using (IDataReader dataReader = sqlManager.GetDataReader(connection))
				{
					while (dataReader.Read())
					{
						object value = null;

						if (!dataReader.IsDBNull(0))
						{
							value = dataReader.GetValue(0);
						}

						rows.Add(value);

						// Count equals 1 only right after the first row is added, so the remaining
						// columns are read just once.
						if (rows.Count == 1)
						{
							firstRow.Add(value);
							for (int j = 1; j < dataReader.FieldCount; j++)
							{
								value = null;

								if (!dataReader.IsDBNull(j))
								{
									value = dataReader.GetValue(j);
								}
								firstRow.Add(value);
							}
						}

					}

					// The reader is closed before RecordsAffected is read. IDataReader reports -1
					// for a SELECT, and the row count is then used instead.
					dataReader.Close();
					int recordsAffected = dataReader.RecordsAffected;

					if (recordsAffected == -1)
					{
						recordsAffected = rows.Count;
					}

					Dictionary<string, object> output = DictionaryHelper.ToDictionary(rows);

					// A single-row query result becomes a dictionary of that row's columns. For
					// example, one row with three columns yields three values, while two rows
					// yield the first column of each row.
					if (rows.Count == 1 && dataReader.RecordsAffected == -1)
                    {
						output = DictionaryHelper.ToDictionary(firstRow);
					}

					connection.Close();

					WriteToLog("SQL command has been executed, records affected: " + recordsAffected.ToString());
					return new ExecuteSqlCommandOutput()
					{
						Succeded = true,
						RecordsAffected = recordsAffected,
						OutputVariable = output
					};
				}
			}
        }
    }
}
