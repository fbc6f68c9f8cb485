/*
 * Runs a queue of actions with retries and backoff. On each attempt the loop first invokes every
 * queued action, then lets the subclass send the work through ExecuteNow or ExecuteNowAsync.
 * WebExceptions with status 503 or 429 and IOExceptions are retried after Wait; other errors are
 * rethrown at once. Messages are raised as WriteToLog and WriteToServerLog events for subscribers.
 * The queue is cleared after every run, success or failure, so an instance can be reused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using FenmeBex.Activities.Common.Services;
using Microsoft.SharePoint.Client;
using System.Diagnostics;
using System.IO;
using Microsoft.CSharp.RuntimeBinder;

namespace FenmeBex.Activities.Common
{
    public abstract class RetryableQuery : ICanWriteToLog
    {
        /// <summary>
        /// Allows up to MaxRetries + 1 = 8 attempts in total; the last failure is rethrown.
        /// </summary>
        public const int MaxRetries = 7;
        protected const int BackoffInterval = 5000;

        /// <summary>
        /// Seconds taken from the last throttled response's Retry-After header. It is reset to 0
        /// before each parse and stays 0 if the header is absent or not an integer.
        /// </summary>
        public int RetryAfter = 0;

        public event EventHandler<WriteToLogEventArgs> WriteToLog;
        public event EventHandler<WriteToLogEventArgs> WriteToServerLog;
        /// <summary>
        /// Actions re-invoked on every attempt, in insertion order.
        /// </summary>
        protected readonly List<Action> _queries = new List<Action>();

        /// <summary>
        /// Returns this so calls can be chained. A null action is rejected.
        /// </summary>
        public RetryableQuery Add(Action query)
        {
            if (query == null) throw new ArgumentNullException("query");
            _queries.Add(query);

            return this;
        }

        /// <summary>
        /// Appends to anything already queued through Add, so all queued actions run together.
        /// </summary>
        public bool ExecuteQuery(Action query, string appendToException = null)
        {
            _queries.Add(query);
            return ExecuteQuery(appendToException);
        }

        public async Task<bool> ExecuteQueryAsync(Action query, string appendToException = null)
        {
            _queries.Add(query);
            return await ExecuteQueryAsync(appendToException);
        }

        /// <summary>
        /// When appendToException is set, the final error is wrapped in an HweException whose
        /// message starts with that text; otherwise the original is rethrown. The finally block
        /// clears the queue either way.
        /// </summary>
        public bool ExecuteQuery(string appendToException = null)
        {
            try
            {
                ExecuteWithRetries();
                return true;
            }
            catch (Exception ex)
            {
                if (!string.IsNullOrWhiteSpace(appendToException))
                {
                    throw new HweException(appendToException + " " + ex.Message, ex);
                }
                else throw;
            }
            finally
            {
                _queries.Clear();
            }
        }

        public async Task<bool> ExecuteQueryAsync(string appendToException = null)
        {
            try
            {
                await ExecuteWithRetriesAsync();
                return true;
            }
            catch (Exception ex)
            {
                if (!string.IsNullOrWhiteSpace(appendToException))
                {
                    throw new HweException(appendToException + " " + ex.Message, ex);
                }
                else throw;
            }
            finally
            {
                _queries.Clear();
            }
        }

        /// <summary>
        /// Each pass runs the queued actions, then sends. Success breaks out of the loop; a
        /// retryable error waits and continues with the next attempt.
        /// </summary>
        protected void ExecuteWithRetries()
        {
            for (int i = 0; i <= MaxRetries; i++)
            {
                try
                {
                    ExecuteQueries();
                    ExecuteNow(i);
                }
                catch (WebException ex)
                {
                    if (i < MaxRetries)
                    {
                        var webResponse = ex.Response as HttpWebResponse;
                        if (webResponse != null)
                        {
                            // Only 503 Service Unavailable and 429 Too Many Requests are retried.
                            // Other status codes, and WebExceptions without an HTTP response, fall
                            // through to the rethrow.
                            if (webResponse.StatusCode == HttpStatusCode.ServiceUnavailable ||
                                webResponse.StatusCode == (HttpStatusCode)429 ||
                                IsDebug(i))
                            {
                                RetryAfter = 0;
                                try
                                {
                                    // Logs the response header names, then reads Retry-After. A
                                    // missing or non-integer header leaves RetryAfter at 0.
                                    OnWriteToLog(string.Join(" ", webResponse.Headers.Keys.OfType<string>()));
                                    RetryAfter = int.Parse(webResponse.Headers["Retry-After"]);
                                }
                                catch { }   
                                // With IsTrace set, throttling errors are rethrown instead of
                                // waited out.
                                if (IsTrace) throw;
                                OnWriteToServerLog("SharePoint request frequency exceeded usage limits. Request will be retried after pause. " + ex.Message);
                                Wait(i, RetryAfter);
                                continue;
                            }
                        }
                    }
                    throw;
                }
                catch (IOException ioe)
                {
                    // Network I/O errors are retried on every attempt except the last, without
                    // reading any headers.
                    if (i < MaxRetries)
                    {
                        OnWriteToServerLog("Network related error occured. Request will be retried after pause. " + ioe.Message);
                        Wait(i);
                        continue;
                    }
                    throw;
                }
                catch (Exception ex)
                {
                    if (i < MaxRetries && IsDebug(i))
                    {
                        OnWriteToServerLog("DEBUG TEST BLA. " + ex.Message);
                        Wait(i);
                        continue;
                    }
                    throw;
                }

                break;
            }
        }

        /// <summary>
        /// Same loop as ExecuteWithRetries, but awaits ExecuteNowAsync. The pauses still block the
        /// thread through Wait.
        /// </summary>
        protected async Task ExecuteWithRetriesAsync()
        {
            for (int i = 0; i <= MaxRetries; i++)
            {
                try
                {
                    ExecuteQueries();                    
                    await ExecuteNowAsync(i);
                }
                catch (WebException ex)
                {
                    if (i < MaxRetries)
                    {
                        var webResponse = ex.Response as HttpWebResponse;
                        if (webResponse != null)
                        {
                            if (webResponse.StatusCode == HttpStatusCode.ServiceUnavailable ||
                                webResponse.StatusCode == (HttpStatusCode)429 ||
                                IsDebug(i))
                            {
                                RetryAfter = 0;
                                try
                                {
                                    OnWriteToLog(string.Join(" ", webResponse.Headers.Keys.OfType<string>()));
                                    RetryAfter = int.Parse(webResponse.Headers["Retry-After"]);
                                }
                                catch { }
                                if (IsTrace) throw;
                                OnWriteToServerLog("SharePoint request frequency exceeded usage limits. Request will be retried after pause. "+ex.Message);
                                Wait(i, RetryAfter);
                                continue;
                            }
                        }
                    }
                    throw;
                }
                catch (IOException ioe)
                {
                    if (i < MaxRetries)
                    {
                        OnWriteToServerLog("Network related error occured. Request will be retried after pause. " + ioe.Message);
                        Wait(i);
                        continue;
                    }
                    throw;
                }
                catch (Exception ex)
                {
                    if (i < MaxRetries && IsDebug(i))
                    {
                        OnWriteToServerLog("DEBUG TEST BLA. " + ex.Message);
                        Wait(i);
                        continue;
                    }
                    throw;
                }

                break;
            }
        }

        protected void OnWriteToLog(string message)
        {
            // Copies the delegate before the null check, so the check and the call see the same
            // handler list.
            var write = WriteToLog;
            if (write != null) write(this, new WriteToLogEventArgs(message));
        }

        protected void OnWriteToServerLog(string message)
        {
            var write = WriteToServerLog;
            // Also writes to Trace, so server messages are recorded even with no subscriber.
            Trace.TraceInformation(message);
            if (write != null) write(this, new WriteToLogEventArgs(message));
        }

        protected void Wait(int attemptNumber, int retryAfter = 0)
        {
            // Delay is attempt² × 5000 + 1000 ms, raised to Retry-After seconds when that is
            // longer. Examples: attempt 0 waits 1 s, attempt 2 waits 21 s, and attempt 1 with
            // Retry-After 10 waits max(6000, 10000) ms = 10 s.
            int waitTime = (int)(Math.Pow(attemptNumber, 2) * BackoffInterval + 1000);
            int retryAfterTime = retryAfter * 1000;
            var waitTask = Task.Delay(Math.Max(waitTime, retryAfterTime));
            waitTask.Wait();
        }

        protected abstract Task ExecuteNowAsync(int i);
        protected abstract void ExecuteNow(int i);

        /// <summary>
        /// Virtual so subclasses can change how queued actions run. An exception from any action
        /// aborts the attempt and goes through the retry handling.
        /// </summary>
        protected virtual void ExecuteQueries()
        {
            _queries.ForEach(a => a.Invoke());
        }

        /// <summary>
        /// When true, throttled web errors are rethrown right away instead of retried.
        /// </summary>
        public bool IsTrace { get; set; }
        protected bool IsDebug(int i)
        {
            bool debug = false;
            return i == 0 & debug;
        }
    }
}
