/*
 * Wraps a cloud print web API behind a small facade: the public GCP methods turn plain arguments
 * into named string parameters, the nested Client posts them to the service, and Convert maps the
 * returned wire objects onto the outer Job and Printer types. Every Client call first trades the
 * stored refresh token for a new access token, then sends the parameters as multipart form fields.
 * The service can report failure in two ways, and each becomes an Exception: a non-success HTTP
 * status is read as an Error body, and a success status with success=false is read as a Response
 * message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Configuration;
using Newtonsoft.Json;
using System.Dynamic;

namespace WelteNo.Common.CloudPrinting
{
	/// <summary>
	/// Instances come only from Init, and each holds one Client bound to a single refresh token.
	/// </summary>
	public class GCP
	{
		/// <summary>
		/// The lowercase property names on the nested DTOs match the JSON keys they bind to.
		/// </summary>
		private class Client
		{
			private string RefreshToken { get; set; }
			/// <summary>
			/// The app setting is read again on every access, so a config change takes effect on
			/// the next request.
			/// </summary>
			private static string googleCloudPrintService => ConfigurationManager.AppSettings["GoogleCloudPrintUrl"] ?? "https://www.google.com/cloudprint";

			public Client(string refreshToken) => RefreshToken = refreshToken;

			/// <summary>
			/// Posts the refresh token as JSON to the token endpoint and returns the access token
			/// found in the reply's message field.
			/// </summary>
			private async Task<string> GetAccessToken()
			{
				var url = ConfigurationManager.AppSettings["GoogleCloudPrintTokenUrl"] ?? $"https://auth.vendor.example/Google/AccessToken";
				using (var client = new HttpClient())
				{
					var response = await client.PostAsJsonAsync(url, new { refresh_token = RefreshToken });
					if (response.IsSuccessStatusCode)
					{
						// Here a 2xx reply can still carry success=false, and then message holds
						// the error text.
						var message = await response.Content.ReadAsAsync<Response>();
						if (message.success)
						{
							return message.message;
						}
						else
						{
							throw new Exception(message.message);
						}
					}
					else
					{
						var error = await response.Content.ReadAsAsync<Error>();
						throw new Exception(error.Message);
					}
				}
			}

			/// <summary>
			/// GetJob, DeleteJob, GetPrinterById and SearchPrinters follow this same pattern and
			/// differ only in the endpoint name and the reply type they read.
			/// </summary>
			public async Task<Job> Print(IEnumerable<KeyValuePair<string, string>> parametrs)
			{
				var response = await Post("submit", parametrs);

				if (response.IsSuccessStatusCode)
				{
					var message = await response.Content.ReadAsAsync<JobResponse>();
					if (message.success)
					{
						return message.job;
					}
					else
					{
						throw new Exception(message.message);
					}
				}
				else
				{
					var error = await response.Content.ReadAsAsync<Error>();
					throw new Exception(error.Message);
				}
			}

			public async Task<Job> GetJob(IEnumerable<KeyValuePair<string, string>> parametrs)
			{
				var response = await Post("job", parametrs);
				if (response.IsSuccessStatusCode)
				{
					var message = await response.Content.ReadAsAsync<JobResponse>();
					if (message.success)
					{
						return message.job;
					}
					else
					{
						throw new Exception(message.message);
					}
				}
				else
				{
					var error = await response.Content.ReadAsAsync<Error>();
					throw new Exception(error.Message);
				}
			}

			public async Task DeleteJob(IEnumerable<KeyValuePair<string, string>> parametrs)
			{
				var response = await Post("deletejob", parametrs);
				if (response.IsSuccessStatusCode)
				{
					var message = await response.Content.ReadAsAsync<Response>();
					if (!message.success)
					{
						throw new Exception(message.message);
					}
				}
				else
				{
					var error = await response.Content.ReadAsAsync<Error>();
					throw new Exception(error.Message);
				}
			}

			public async Task<Printer> GetPrinterById(IEnumerable<KeyValuePair<string, string>> parametrs)
			{
				var response = await Post("printer", parametrs);
				if (response.IsSuccessStatusCode)
				{
					var message = await response.Content.ReadAsAsync<PrintersResponse>();
					if (message.success)
					{
						// First throws if the service returns an empty printers list.
						return message.printers.First();
					}
					else
					{
						throw new Exception(message.message);
					}
				}
				else
				{
					var error = await response.Content.ReadAsAsync<Error>();
					throw new Exception(error.Message);
				}
			}

			public async Task<List<Printer>> SearchPrinters(IEnumerable<KeyValuePair<string, string>> parametrs)
			{
				var response = await Post("search", parametrs);
				if (response.IsSuccessStatusCode)
				{
					var message = await response.Content.ReadAsAsync<PrintersResponse>();
					if (message.success)
					{
						return message.printers;
					}
					else
					{
						throw new Exception(message.message);
					}
				}
				else
				{
					var error = await response.Content.ReadAsAsync<Error>();
					throw new Exception(error.Message);
				}
			}

			/// <summary>
			/// Each call creates its own HttpClient and fetches a fresh access token, so one API
			/// call makes two HTTP round trips.
			/// </summary>
			private async Task<HttpResponseMessage> Post(string method, IEnumerable<KeyValuePair<string, string>> parametrs)
			{
				using (var client = new HttpClient())
				{
					client.DefaultRequestHeaders.Accept.Clear();
					client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/x-www-form-urlencoded"));

					// The token is sent under the OAuth scheme rather than Bearer.
					client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("OAuth", await GetAccessToken());

					using (var content = new MultipartFormDataContent())
					{
						// Each dictionary key becomes the name of a form field. For example,
						// jobid=42 becomes a part named jobid whose body is 42.
						foreach (var parametr in parametrs)
						{
							content.Add(new StringContent(parametr.Value), parametr.Key);
						}
						// The endpoint name is added as a path segment under the service base URL,
						// with output=json and hl=en as query parameters.
						return await client.PostAsync($"{googleCloudPrintService}/{method}?output=json&hl=en", content);
					}
				}
			}

			public class Error
			{
				public string Message { get; set; }
			}

			public class Response
			{
				public bool success { get; set; }
				public string message { get; set; }
			}

			public class JobResponse : Response
			{
				public Job job { get; set; }
			}

			public class PrintersResponse : Response
			{
				public List<Printer> printers { get; set; }
			}

			/// <summary>
			/// Numbering starts at 1, so DRAFT=1, QUEUED=2 and so on up to EXPIRED=8.
			/// </summary>
			public enum JobState
			{
				DRAFT = 1,
				QUEUED,
				IN_PROGRESS,
				PAUSE,
				DONE,
				CANCELLED,
				ERROR,
				EXPIRED
			}

			public class JobUiState
			{
				public JobState summary { get; set; }
				public string progress { get; set; }
				public string cause { get; set; }
			}
			public class Job
			{
				public string id { get; set; }
				public JobUiState uiState { get; set; }
			}

			/// <summary>
			/// Numbering starts at 0: IDLE=0 through OFFLINE=3. PrinterConnectionState below also
			/// runs from 0 to 3.
			/// </summary>
			public enum PrinterState
			{
				IDLE = 0,
				PROCESSING,
				STOPPED,
				OFFLINE
			}

			public enum PrinterConnectionState
			{
				UNKNOWN = 0,
				NOT_CONFIGURED,
				ONLINE,
				OFFLINE
			}

			public class PrinterUIState
			{
				public PrinterState summary { get; set; }
			}

			public class Printer
			{
				public string id { get; set; }
				public string name { get; set; }
				public string displayName { get; set; }
				public PrinterUIState uiState { get; set; }
				public PrinterConnectionState connectionStatus { get; set; }
			}
		}

		private Client CloudClient { get; set; }

		private GCP(string refreshToken) => CloudClient = new Client(refreshToken);

		public static GCP Init(string refreshToken) => new GCP(refreshToken);

		/// <summary>
		/// Reads uiState without a null check, so the reply must include it. A null cause becomes
		/// an empty Description.
		/// </summary>
		private Job Convert(Client.Job clientJob)
		{
			return new Job
			{
				Id = clientJob.id,
				CloudPrint = this,
				State = (JobState)clientJob.uiState.summary,
				Description = clientJob.uiState.cause ?? string.Empty
			};
		}

		/// <summary>
		/// Both enum casts keep the numeric values, so an OFFLINE summary (3) maps to the outer
		/// member with the value 3.
		/// </summary>
		private Printer Convert(Client.Printer clientPrinter)
		{
			return new Printer
			{
				Id = clientPrinter.id,
				CloudPrint = this,
				Name = clientPrinter.name,
				DisplayName = clientPrinter.displayName,
				State = (PrinterState)clientPrinter.uiState.summary,
				ConnectionState = (PrinterConnectionState)clientPrinter.connectionStatus
			};
		}

		/// <summary>
		/// Builds the JSON print ticket. With null options the result is just version "1.0" and an
		/// empty print object.
		/// </summary>
		private string GetTicketString(PrintOptions printOptions)
		{
			dynamic ticket = new ExpandoObject();
			ticket.version = "1.0";

			dynamic printSetting = new ExpandoObject();

			if (printOptions != null)
			{
				// Each option enum is written as its integer value inside a type field.
				printSetting.color = new { type = (int)printOptions.ColorType };
				printSetting.duplex = new { type = (int)printOptions.DuplexType };
				printSetting.page_orientation = new { type = (int)printOptions.PageOrientationType };
				printSetting.copies = new { copies = printOptions.Copies };
				printSetting.fit_to_page = new { type = (int)printOptions.FitToPageType };

				// A page_range entry is added only when there is at least one range, so an empty
				// list adds nothing.
				if (printOptions.PageRanges != null && printOptions.PageRanges.Any())
				{
					printSetting.page_range = new ExpandoObject();
					printSetting.page_range.interval = new List<ExpandoObject>();
					foreach (var pageRange in printOptions.PageRanges)
					{
						dynamic interval = new ExpandoObject();
						// A missing end makes the range a single page. (3, null) gives start 3,
						// end 3, while (2, 5) gives start 2, end 5.
						if (pageRange.Item2.HasValue)
							interval.end = pageRange.Item2.Value;
						else
							interval.end = pageRange.Item1;
						interval.start = pageRange.Item1;
						printSetting.page_range.interval.Add(interval);
					}
				}
			}
			ticket.print = printSetting;

			return JsonConvert.SerializeObject(ticket);
		}

		/// <summary>
		/// Returns the created job converted to the outer Job type, which links back to this
		/// instance through CloudPrint.
		/// </summary>
		public async Task<Job> Print(string printerId, Document document, PrintOptions printOptions = null)
		{
			var ticketString = GetTicketString(printOptions);
			// document.Content is inserted as it stands, so it must already be base64 text. With
			// ContentType application/pdf the value starts with data:application/pdf;base64.
			var content = $"data:{document.ContentType};base64,{document.Content}";
			var parametrs = new Dictionary<string, string> {
				{ "printerid", printerId },
				{ "title", document.Name },
				{ "content", content },
				{ "contentType", "dataUrl" },
				{ "ticket", ticketString }
			};

			var job = await CloudClient.Print(parametrs);
			return Convert(job);
		}

		public async Task<Job> GetJob(string jobId)
		{
			var parametrs = new Dictionary<string, string>
			{
				{ "jobid", jobId }
			};

			var job = await CloudClient.GetJob(parametrs);
			return Convert(job);
		}

		/// <summary>
		/// Completes without a value on success and throws on either kind of failure.
		/// </summary>
		public async Task DeleteJob(string jobId)
		{
			var parametrs = new Dictionary<string, string>
			{
				{ "jobid", jobId }
			};

			await CloudClient.DeleteJob(parametrs);
		}

		public async Task<Printer> GetPrinterById(string printerId)
		{
			var parametrs = new Dictionary<string, string>
			{
				{ "printerid", printerId },
				{ "extra_fields", "connectionStatus,uiState,-tags" }
			};

			var printer = await CloudClient.GetPrinterById(parametrs);

			return Convert(printer);
		}

		public async Task<List<Printer>> SearchPrinters(string query)
		{
			var parametrs = new Dictionary<string, string>
			{
				{ "q", query },
				{ "extra_fields", "connectionStatus,uiState,-tags" }
			};

			var printers = await CloudClient.SearchPrinters(parametrs);

			// Each printer goes through the same Convert, so a result without uiState fails here
			// too.
			return printers.Select(printer => Convert(printer)).ToList();
		}
	}
}
