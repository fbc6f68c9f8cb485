/*
 * Copies the rows of a SQL query into new items of a SharePoint list. ActionBody opens the
 * impersonation scope, the database reader and a SharePoint connection, then loads the list
 * together with its fields. For each record it adds an item, fills it through SetFieldValues and
 * commits it with its own ExecuteQueryAsync call. SetFieldValues matches columns to fields through
 * a column mapping that is parsed once and cached, and SetFieldValue handles the lookup format.
 * Mapping and value problems are logged only while the first record is processed.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Client;
using FenmeBex.Activities.Common;
using WelteNo.Common.Development;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using WelteNo.Common.Dictionary;

namespace WelteNo
{
	public class ExecuteSqlCommandInListInput : WFActionInput
	{
		public string SqlCode { get; set; }

		public string ConnectionString { get; set; }

		public int DatabaseType { get; set; }

		public string ListUrl { get; set; }

		public string ColumnMapping { get; set; }

		public string TokenOrLoginPass { get; set; }
	}

	public class ExecuteSqlCommandInListOutput : WFActionOutput
	{
		public int RecordsAffected { get; set; }
	}


	[WFAction(ID = "{85F55567-1A15-4BD0-9285-C8D22A24AF56}")]
	public class ExecuteSqlCommandInList : DirectActionWF<ExecuteSqlCommandInListInput, ExecuteSqlCommandInListOutput>, ISPWF
	{
		public string SqlCode { get; protected set; }

		public string ConnectionString { get; protected set; }

		public int DatabaseType { get; protected set; }

		public string ListUrl { get; protected set; }

		public string ColumnMapping { get; protected set; }

		public string TokenOrLoginPass { get; protected set; }

		[WFStoreProperty]
		public string TokenSharePoint { get; protected set; }

		[WFStoreProperty]
		public string TokenSPAutoLogon { get; protected set; }

		[WFStoreProperty]
		public string LoginPassSharePoint { get; protected set; }

		[WFStoreProperty]
		public string LoginPassSqlServer { get; protected set; }


		public ExecuteSqlCommandInList(ExecuteSqlCommandInListInput input) : base(input)
		{
			SqlCode = input.SqlCode;
			ConnectionString = input.ConnectionString;
			DatabaseType = input.DatabaseType;
			ListUrl = input.ListUrl;
			ColumnMapping = input.ColumnMapping;
			TokenOrLoginPass = input.TokenOrLoginPass;
		}

		protected void ValidateArguments()
		{
			if (string.IsNullOrEmpty(ListUrl))
			{
				CommonExceptions.IncorrectParameterException("ListUrl");
			}
		}

		/// <summary>
		/// Lookup fields accept only strings containing ';#' and take the number before the first
		/// ';' as the lookup ID. For example, '5;#North' sets LookupId 5, while 'x;#North' or a
		/// non-string value leaves the field unchanged. Other fields get the database value as it
		/// is, null included.
		/// </summary>
		private void SetFieldValue(ListItem item, Field spField, object dbValue, bool isLogError)
		{
			if (spField is FieldLookup)
			{
				if (!(dbValue is string && (dbValue as string).Contains(";#")))
				{
					if (isLogError)
					{
						this.WriteToLog("SharePoint field '{0}' is a lookup type, so database value should be formatted as 'Id;#Value'. Field value was not modified", spField.Title);
					}
					return;
				}

				int lookupId;
				if (int.TryParse((dbValue as string).Split(';')[0], out lookupId))
				{
					// The field is addressed by its Title, the same title that SetFieldValues
					// matched.
					item[spField.Title] = new FieldLookupValue() { LookupId = lookupId };
				}
				else
				{
					if (isLogError)
					{
						this.WriteToLog("SharePoint field '{0}' is a lookup type, but failed to retrieve the lookup ID from '{1}'. Field value was not modified", spField.Title, dbValue as string);
					}
					return;
				}
			}
			else
			{
				item[spField.Title] = dbValue;
			}
		}

		protected override async Task<ExecuteSqlCommandInListOutput> ActionBody()
		{
			ValidateArguments();
			int recordsAffected = 0;

			SqlManager sqlManager = new SqlManager(SqlCode, ConnectionString, DatabaseType);

			using (ImpersonationContext impersonation = SqlImpersonation.ImpersonateIfNeeded(sqlManager, LoginPassSqlServer))
			{
				if (impersonation != null)
				{
					this.WriteToServerLog("SQL Server login and password for integrated security have been applied.");
				}

				using (DbConnection connection = sqlManager.GetConnection())
				using (IDataReader dataReader = sqlManager.GetDataReader(connection))
				using (SharePoint sp = SharePoint.Create(ListUrl, TokenOrLoginPass))
				{
					// The field collection is requested together with the list because
					// SetFieldValues searches it for every record.
					List list = sp.GetListByUrl(ListUrl, l => l.Fields);
					while (dataReader.Read())
					{
						ListItem item = list.AddItem(new ListItemCreationInformation());
						// Passing recordsAffected == 0 limits warnings to the first record, since
						// every record has the same columns.
						SetFieldValues(item, list.Fields, dataReader, recordsAffected == 0);
						item.Update();
						// Each item is sent in its own query, so records already committed stay in
						// the list if a later one fails.
						await sp.ExecuteQueryAsync();
						recordsAffected++;
					}
				}
			}

			WriteToLog("SQL command has been executed, list items created: " + recordsAffected.ToString());
			return new ExecuteSqlCommandInListOutput { Succeded = true, RecordsAffected = recordsAffected };
		}

		/// <summary>
		/// Cached mapping from column name to field title, built on first use by SetFieldValues.
		/// </summary>
		private Dictionary<string, string> columnMapping;

		/// <summary>
		/// Puts each column of a record into the list field the column mapping names for it (Column=Field), else into
		/// the field titled like the column; a column without such a field is left out.
		/// </summary>
		internal void SetFieldValues(ListItem item, FieldCollection fields, IDataRecord record, bool isLogError)
		{
			columnMapping = columnMapping ?? ParseColumnMapping();
			for (int i = 0; i < record.FieldCount; i++)
			{
				string fieldTitle;
				if (!columnMapping.TryGetValue(record.GetName(i), out fieldTitle))
				{
					fieldTitle = record.GetName(i);
				}

				// Titles are compared ignoring case, and the first match wins.
				Field spField = fields.FirstOrDefault(f => string.Equals(f.Title, fieldTitle, StringComparison.OrdinalIgnoreCase));
				if (spField == null)
				{
					if (isLogError)
					{
						this.WriteToLog("SharePoint field '{0}' was not found, so column '{1}' was not copied", fieldTitle, record.GetName(i));
					}
					continue;
				}

				// DBNull becomes null before the value reaches SetFieldValue.
				SetFieldValue(item, spField, record.IsDBNull(i) ? null : record.GetValue(i), isLogError);
			}
		}

		/// <summary>
		/// Splits the text into lines on CR or LF and drops empty lines. Each line is split at its
		/// first '=' and both sides are trimmed, so ' Name = Title ' maps Name to Title and 'A=B=C'
		/// maps A to 'B=C'. Lines without '=' are skipped, and a name repeated in any casing makes
		/// Add throw.
		/// </summary>
		private Dictionary<string, string> ParseColumnMapping()
		{
			Dictionary<string, string> dictionary = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

			if (!string.IsNullOrEmpty(ColumnMapping))
			{
				string[] readLines = ColumnMapping.Split(new[] { '\r', '\n' } , StringSplitOptions.RemoveEmptyEntries);

				foreach (string line in readLines)
				{
					string[] pairs = line.Split(new[] { '=' }, 2);

					if (pairs.Length >= 2)
						dictionary.Add(pairs[0].Trim(), pairs[1].Trim());
				}
			}

			return dictionary ;
		}
	}
}
