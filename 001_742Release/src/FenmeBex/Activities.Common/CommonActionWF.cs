/*
 * Base class for workflow actions that work against a SharePoint site. The constructor copies the
 * target URL, workflow instance id, licensing key and global logging flag from a WFActionInput and
 * advances its stage counter. Subclasses supply the state store, container decryption, the
 * client-context factories and the two authentication and authorization stages. Authentication()
 * has to run first, because it fills ActionID and ActionSystemName, which the log methods use.
 * Messages collect in two in-memory lists: Log, split into 255-character entries and gated by the
 * logging flags, and ServerLog, which holds tab-separated diagnostic lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FenmeBex.Activities.Common.Security;
using FenmeBex.Activities.DTO;
using Microsoft.SharePoint.Client.WorkflowServices;
using Microsoft.SharePoint.Client;
using System.Reflection;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using FenmeBex.Activities.Common.Services;
using Microsoft.CSharp.RuntimeBinder;

namespace FenmeBex.Activities.Common
{
    public abstract class CommonActionWF
    {
        public Guid InstanceWFId { get; private set; }
        public Uri TargetUri { get; private set; }
        public string LicensingKey { get; private set; }
        protected Guid ActionID { get; private set; }
        public string ActionSystemName { get; private set; }
        /// <summary>
        /// Entries of at most 255 characters, filled only through Write. It holds messages that
        /// pass the logging flags, plus every exception summary.
        /// </summary>
        protected List<string> Log { get; private set; }
        /// <summary>
        /// Tab-separated diagnostic lines built by WriteToServerLog(string). Every WriteToLog call
        /// also lands here, whatever the logging flags say.
        /// </summary>
        protected List<string> ServerLog
        {
            get;
            set;
        }
        private MachineInfo MachineInfo { get; set; }

        protected int Stage { get; private set; }

        /// <summary>
        /// Fallback used when LogToWorkflowHistory is null. If both are null, logging to Log is on.
        /// </summary>
        protected bool? LoggingEnabledGlobal { get; private set; }
        /// <summary>
        /// Per-action override of the global flag. It is marked for the state store so it is saved
        /// and restored with the other store properties.
        /// </summary>
        [WFStoreProperty]
        protected bool? LogToWorkflowHistory { get; set; }


        /// <summary>
        /// Stage is pre-incremented on the caller's object, so both sides see the new value: an
        /// input.Stage of 2 becomes 3 here and in input. new Uri throws on a null or relative
        /// TargetUrl. ActionID and ActionSystemName stay unset until Authentication() runs.
        /// </summary>
        protected CommonActionWF(WFActionInput input)
        {
            TargetUri = new Uri(input.TargetUrl);
            InstanceWFId = input.InstanceWfId;
            LicensingKey = input.LicensingKey;
            LoggingEnabledGlobal = input.LoggingEnabledGlobal;
            Stage = ++input.Stage;
            Log = new List<string>();
            ServerLog = new List<string>();
            MachineInfo = new MachineInfo();
        }

        #region Abstract Methods

        /// <summary>
        /// Свойство хранилище переменных WF
        /// </summary>
        protected abstract IWFStateStore StateStore { get; }

        /// <summary>
        /// Функция декодировки параметров
        /// </summary>        	
        protected abstract IWFActionDecription ActionEncription { get; }

        /// <summary>
        /// Получить контекст клиент
        /// Прототип функции, заменяемо для конкретной реализации 
        /// в основном (клиентском) действии
        /// </summary>
        protected abstract ClientContext GetClientContext(Uri targetUri, string refreshToken);
        protected abstract ClientContext GetAppClientContext(Uri targetUri);

        protected abstract ClientContext GetClientContextByTokenOrLoginPass(Uri url, string tokenSharePoint, string loginPassSharePoint, string tokenSPAutoLogon);
        protected abstract ClientContext GetAdminClientContextByLoginPass(Uri adminUri, string adminLoginPassSharePoint);

        protected abstract CookieContainer GetCookieContainerForUrlByLoginAndPass(Uri uri, string loginPassSharePoint);

        protected abstract Uri GetDefaultAdminUri(Uri targetUri);

        protected abstract void SendServerLog();

        /// <summary>
        /// Функция преавторизационной проверки
        /// </summary>
        protected abstract Task AuthenticationStage();

        /// <summary>
        /// Функция собственно авторизационной проверки
        /// </summary>
        protected abstract Task<bool> AuthorizationStage();
        #endregion Abstract Methods

        #region Public Methods

        /// <summary>
        /// Сохранение набора указанных переменных хранилища переменных
        /// произвольных типов.
        /// </summary>
        public void SaveStoreProperties(IEnumerable<String> propertyNames)
        {
            // Any store failure is rethrown with a prefixed message, and the original is kept as
            // the inner exception.
            try
            {
                StateStore.SaveStorePropertiesFromAction(propertyNames);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Save store properties error. {0}", ex.Message), ex);
            }
        }

        public void SaveStoreProperties()
        {
            // Passes an empty list; what an empty list means is up to the StateStore
            // implementation.
            SaveStoreProperties(new List<string>());
        }

        /// <summary>
        /// Восстановление набора переменных хранилища из аттрибутов
        /// действия
        /// </summary>
        public void RestoreStoreProperties()
        {
            try
            {
                StateStore.RestoreStorePropertiesToAction();
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Restore store properties error. {0}", ex.Message), ex);
            }
        }
        #endregion Public Methods

        #region Protected Methods

        protected Guid GetActionId()
        {
            // Reads only the WFActionAttribute declared on the concrete type (inherit is false),
            // so a subclass of an attributed action needs its own attribute. ID must be in a form
            // the Guid constructor accepts.
            var idAttrib = GetType().GetCustomAttributes(typeof(WFActionAttribute), false).FirstOrDefault() as WFActionAttribute;
            if (idAttrib == null) throw new Exception("Action id undefined.");
            return new Guid(idAttrib.ID);
        }

        /// <summary>
        /// Matches EventHandler&lt;WriteToLogEventArgs&gt;, so it can be subscribed to a
        /// RetryableQuery's WriteToLog event to route that query's messages into Log.
        /// </summary>
        protected void WriteToLog(object sender, WriteToLogEventArgs args)
        {
            this.WriteToLog(args.Message);
        }

        protected void WriteToServerLog(object sender, WriteToLogEventArgs args)
        {
            this.WriteToServerLog(args.Message);
        }

        protected void WriteToServerLog(string format, params object[] args)
        {
            this.WriteToServerLog(string.Format(format, args));
        }

        /// <summary>
        /// Runs for every logged message, so GetActionId reflection runs each time and throws when
        /// the concrete class has no WFActionAttribute. The time is UTC down to 100-nanosecond
        /// ticks, and each line ends with a newline.
        /// </summary>
        protected virtual void WriteToServerLog(string message)
        {
            ServerLog.Add(
                string.Format(
                    "{0}\t{1}\t{2}\t{3}\t{4}\t{5}\n", 
                    DateTime.UtcNow.ToString("HH:mm:ss.fffffff"),
                    System.Diagnostics.Process.GetCurrentProcess().ProcessName,
                    System.Diagnostics.Process.GetCurrentProcess().Id,
                    InstanceWFId.ToString(),
                    GetActionId().ToString("D"), 
                    message
                )
            );
        }


        /// <summary>
        /// Any parse error is replaced by a fixed message, and the original exception is dropped.
        /// </summary>
        protected ContainerType GetContainerType(string value)
        {
            HPContainer container = null;
            try
            {
                container = HPContainer.Parse(value);
            }
            catch (Exception)
            {
                throw new Exception("GetContainerType: Unable to parse container");
            }

            return container.Type;
        }

        /// <summary>
        /// Steps run in this order: parse, check the type, then decrypt only if the container is
        /// flagged as encrypted. Type is compared on the still-encrypted container.
        /// </summary>
        protected HPContainer ExtractContainer(string value, ContainerType type)
        {
            HPContainer container = null;
            try
            {
                container = HPContainer.Parse(value);
            }
            catch (Exception)
            {
                throw new Exception("ExtractContainer: Unable to parse container");
            }

            if (container.Type != type)
            {
                throw new Exception(string.Format("ExtractContainer: Wrong container type {0}, {1} expected", container.Type.ToString(), type.ToString()));
            }

            if (container.IsEncrypted)
            {
                try
                {
                    container = ActionEncription.DecryptContainer(container);
                }
                catch (Exception)
                {
                    throw new Exception("ExtractContainer: Unable to decrypt container");
                }
            }

            return container;
        }



        /// <summary>
        /// Writes into log.
        /// Split string in multiples if it contains more than 255 chars.
        /// </summary>
        /// <param name="message"></param>
        private void Write(string message)
        {
            // Example: a 600-character message is stored as entries of 255, 255 and 90 characters.
            // An empty message still adds one empty entry.
            for (; message.Length > 255; message = message.Substring(255))
                Log.Add(message.Substring(0, 255));
            Log.Add(message);
        }

        protected void WriteToLog(string format, params object[] args)
        {
            WriteToLog(string.Format(format, args));
        }

        protected void WriteToLog(string message)
        {
            // For the LogToHistory action, messages are stored without the action prefix or
            // timestamp and bypass the logging flags.
            var historyAction = ActionSystemName == "LogToHistory"; // Write to history always for LogToHistory action

            if (!historyAction)
            {
                message = string.Format("Action: {0}. {1}", ActionSystemName, message);
                message = message + " (" + DateTime.UtcNow.ToLongTimeString() + ")";
            }
            
            // LogToWorkflowHistory wins when it is set, otherwise the global flag applies,
            // otherwise the result is true. For example, (null, false) gives false and (true,
            // false) gives true.
            var logToMainLog = ((LogToWorkflowHistory ?? LoggingEnabledGlobal) ?? true);

            if (logToMainLog || historyAction)
                this.Write(message);

            // The server log receives the message even when the flags keep it out of Log.
            WriteToServerLog(message);
        }

        /// <summary>
        /// Exception summaries go to Log regardless of the logging flags. The server log gets the
        /// full ex.ToString(), stack trace included.
        /// </summary>
        protected void WriteToLog(Exception ex)
        {
            string message = string.Format("Error occured. Message: {0}", ex.Message);

            message = string.Format("Action: {0}. {1}", ActionSystemName, message);

            Write(message);

            WriteToServerLog(ex.ToString());
        }

        protected void WriteToServerLog(Exception ex)
        {
            this.WriteToServerLog("Action: " + ActionSystemName + ". Error : " + ex.ToString());
        }

        /// <summary>
        /// A non-blank tokenOrLoginPass overrides the three values read from spWF. "autologon" in
        /// any case keeps only the auto-logon token. Any other value must be a Credentials or Token
        /// container, and its decrypted Data becomes the only credential passed on. Blank input
        /// uses spWF's values as they are.
        /// </summary>
        protected ClientContext GetClientContextByTokenOrLoginPass(Uri url, ISPWF spWF, string tokenOrLoginPass)
        {
            string tokenSharePoint = spWF.TokenSharePoint;
            string loginPassSharePoint = spWF.LoginPassSharePoint;
            string tokenSPAutoLogon = spWF.TokenSPAutoLogon;

            if (!String.IsNullOrWhiteSpace(tokenOrLoginPass))
            {
                if (tokenOrLoginPass.ToLower() == "autologon")
                {
                    tokenSharePoint = null;
                    loginPassSharePoint = null;
                }
                else
                {
                    tokenSharePoint = null;
                    loginPassSharePoint = null;
                    tokenSPAutoLogon = null;

                    var type = GetContainerType(tokenOrLoginPass);

                    var container = ExtractContainer(tokenOrLoginPass, type);

                    if (type == ContainerType.Credentials)
                    {
                        loginPassSharePoint = container.Data;
                    }
                    else if (type == ContainerType.Token)
                    {
                        tokenSharePoint = container.Data;
                    }
                    else
                    {
                        throw new Exception(String.Format("GetClientContextByTokenOrLoginPass: Container type {0} not supported for auth target {1}", type, "SharePoint"));
                    }
                }
            }

            return GetClientContextByTokenOrLoginPass(url, tokenSharePoint, loginPassSharePoint, tokenSPAutoLogon);
        }

        /// <summary>
        /// Converts by serializing the JContainer to a JSON string and deserializing that string
        /// into the dictionary type. A JSON null yields an empty dictionary. Any conversion error
        /// returns false with value set to null. Both the JSON text and the error message are
        /// written to Trace.
        /// </summary>
        protected bool TryGetDictionary<DicType>(JContainer container, out Dictionary<string, DicType> value)
        {
            try
            {
                var serialized = JsonConvert.SerializeObject(container);
                System.Diagnostics.Trace.TraceInformation(serialized);
                value = JsonConvert.DeserializeObject<Dictionary<string, DicType>>(serialized);
                value = value ?? new Dictionary<string, DicType>();
                return true;
            }
            catch(Exception ex)
            {
                System.Diagnostics.Trace.TraceInformation(ex.Message);
                value = null;
            }
            return false;
        }
        
        /// <summary>
        /// httpLoginAndPass is a JSON object with Login and Password properties, and malformed JSON
        /// throws from JsonConvert. Blank input means empty credentials. The timeout is one minute.
        /// </summary>
        protected HttpRequestService GetHttpRequestService(string httpLoginAndPass)
        {
            string login = "";
            string password = "";
            if (!string.IsNullOrWhiteSpace(httpLoginAndPass))
            {
                dynamic obj = JsonConvert.DeserializeObject(httpLoginAndPass);
                login = obj.Login;
                password = obj.Password;
            }
            return GetHttpRequestService(login, password, TimeSpan.FromMinutes(1));
        }

        protected HttpRequestService GetHttpRequestService(string login, string password, TimeSpan timeout)
        {
            return new HttpRequestService(timeout, 20971520, login, password);
        }

        protected HttpRequestService GetHttpRequestService()
        {
            return GetHttpRequestService("", "", TimeSpan.FromMinutes(1));
        }

        /// <summary>
        /// Sets ActionID and ActionSystemName before the subclass stage runs; the log methods
        /// depend on both. Failures are rethrown with only the message text, so the inner exception
        /// and its stack are lost.
        /// </summary>
        protected async Task Authentication()
        {
            try
            {
                ActionID = GetActionId();
                ActionSystemName = GetType().Name;

                await AuthenticationStage();
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Authentication Error. {0}", ex.Message));
            }
        }
        /// <summary>
        /// Uses the app-only context to load the workflow instance service and publish the event to
        /// this instance. The work runs inside a retryable query, so throttling is retried and a
        /// final failure carries the appended text. The method contains no await and finishes
        /// synchronously.
        /// </summary>
        public async Task PublishCustomEvent(string eventName, string payload) {
            using (ClientContext spContext = GetAppClientContext(TargetUri))
            {
                RetryableClientQuery.ExecuteQuery(spContext, () => {
                    var workflowInstanceService = new WorkflowServicesManager(spContext, spContext.Web).GetWorkflowInstanceService();
                    spContext.Load(workflowInstanceService);
                    var instance = workflowInstanceService.GetInstance(InstanceWFId);
                    workflowInstanceService.PublishCustomEvent(instance, eventName, payload);
                }, "The list item associated with the current workflow instance has been deleted. Workflow interrupted.");
            }
        }

        /// <summary>
        /// Like Authentication, this wraps any failure with a prefix and keeps only the message.
        /// </summary>
        protected async Task<bool> Authorization()
        { 
            try
            {
                return await AuthorizationStage();
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Authorization Error. {0}", ex.Message));
            }
        }


        #endregion
    }
}
