using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Threading;

namespace ZaldeZo
{
    /// <summary>
    /// Provides functionality to fire HTTP POST requests with paramters and receives response strings as a result.
    /// </summary>
    public sealed partial class WebDataPoster
    {
        /// <summary>
        /// Multipart form data unless the parameterized constructor sets another. DoSend adds the
        /// boundary to it.
        /// </summary>
        private string contentType = "multipart/form-data";
        private bool busy;
        /// <summary>
        /// Default of 30000 ms (30 seconds) when the parameterless constructor is used. It is
        /// copied to WebRequest.Timeout on each send.
        /// </summary>
        private int timeout = 30000;
        private string pageUrl;
        private NetworkCredential credentials;
        /// <summary>
        /// Keyed by parameter name, so each name appears at most once in the body. Dictionary
        /// enumeration order decides the order of the parts.
        /// </summary>
        private Dictionary<string, PosterParameter> parameters = new Dictionary<string, PosterParameter>();
        /// <summary>
        /// Holds only the most recent background thread. Abort acts on this one.
        /// </summary>
        private Thread postThread;

        /// <summary>
        /// Initializes a new instance of the <see cref="WebDataPoster"/> class.
        /// </summary>
        public WebDataPoster() { }

        /// <summary>
        /// Sends multipart form data to pageUrl, with the default timeout.
        /// </summary>
        public WebDataPoster(string pageUrl) : this(pageUrl, 30000) { }

        public WebDataPoster(string pageUrl, int timeout) : this(pageUrl, "multipart/form-data", timeout) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="WebDataPoster"/> class.
        /// </summary>
        /// <param name="pageUrl">The page to send POST requests to.</param>
        /// <param name="contentType">The content type of the sent POST requests.</param>
        /// <param name="timeout">The timeout in milliseconds.</param>
        /// <param name="parameters">The pairs of strings denoting <see cref="PosterParameter"/>s.
        /// One string should be the name of the parameter and the second string should be its value.</param>
        public WebDataPoster(string pageUrl, string contentType, int timeout, params string[] parameters)
        {
            // Values are only stored here; nothing is checked until DoSend creates the request.
            this.contentType = contentType;
            this.pageUrl = pageUrl;
            this.timeout = timeout;
            // Entries are read as name/value pairs. For example, "a", "1", "b", "2" adds a=1 and
            // b=2. With an odd count, the last name has no value and is skipped.
            if (parameters != null)
                for (int i = 0; i < parameters.Length; ++i)
                    if (i + 1 < parameters.Length)
                    {
                        // Stores a string as a PosterParameter, so it relies on a conversion from
                        // string. A repeated name throws ArgumentException from Dictionary.Add,
                        // not ParameterNameExistsException.
                        this.parameters.Add(parameters[i], parameters[i + 1]);
                        ++i;
                    }
        }

        /// <summary>
        /// Gets or sets the page to send POST requests to.
        /// </summary>
        /// <value>The page URL to send POST requests to.</value>
        public string PageURL { get { return pageUrl; } set { pageUrl = value; } }

        /// <summary>
        /// Gets or sets the timeout in milliseconds when sending POST requests.
        /// </summary>
        public int Timeout { get { return timeout; } set { timeout = value; } }

        /// <summary>
        /// Gets or sets the credentials to use when sending POST requests.
        /// </summary>
        /// <value>The credentials to use when sending POST requests.</value>
        public NetworkCredential Credentials { get { return credentials; } set { credentials = value; } }

        /// <summary>
        /// Gets a value indicating whether this <see cref="WebDataPoster"/> is busy.
        /// </summary>
        /// <value><c>true</c> if busy; otherwise, <c>false</c>.</value>
        public bool Busy { get { return busy; } }

        /// <summary>
        /// Sends the POST request synchronously and returns the response as a string.
        /// </summary>
        /// <returns>The response from the server.</returns>
        public string Send() { return DoSend(false); }

        /// <summary>
        /// Sends the POST request asynchronously.
        /// The response will be handled by the object in the <see cref="WebDataPoster.GotResponse"/> event.
        /// </summary>
        public void BeginSend() { DoSend(true); }

        /// <summary>
        /// Aborts the HTTP POST atempt immediately.
        /// </summary>
        public void Abort()
        {
            // Does nothing when no request is running or when the last send was synchronous.
            if (busy)
                if (postThread != null)
                {
                    postThread.Abort();
                    // Join blocks until PostData's finally has run, so Busy is false by the time
                    // Abort returns.
                    postThread.Join();
                }
        }

        /// <summary>
        /// Adds an HTTP POST parameter to the outgoing request.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="parameter">The <see cref="PosterParameter"/> object describing the parameter.</param>
        public void AddParameter(string name, PosterParameter parameter)
        {
            // Rejects duplicates with a named exception instead of the generic one Dictionary.Add
            // would throw.
            if (parameters.ContainsKey(name))
                throw new ParameterNameExistsException(name);
            parameters.Add(name, parameter);
        }

        /// <summary>
        /// Adds an HTTP POST parameter to the outgoing request.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="value">The value of the parameter. No content type will be specified.</param>
        public void AddParameter(string name, string value)
        {
            if (parameters.ContainsKey(name))
                throw new ParameterNameExistsException(name);
            parameters.Add(name, value);
        }

        /// <summary>
        /// Removes an HTTP POST parameter to the outgoing request.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        public void RemoveParameter(string name)
        {
            // Removing an unknown name throws, rather than returning silently as Dictionary.Remove
            // would.
            if (!parameters.ContainsKey(name))
                throw new ParameterNameNotExistsException(name);
            parameters.Remove(name);
        }

        /// <summary>
        /// Checks whether the object contains a parameter by a by-name lookup.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        public bool ContainsParameter(string name) { return parameters.ContainsKey(name); }

        /// <summary>
        /// Clears all added parameters.
        /// </summary>
        public void ClearParameters() { parameters.Clear(); }

        /// <summary>
        /// Combines all parameters from the <see cref="WebDataPoster.AddParameter(string, PosterParameter)"/> methods
        /// to form one big HTTP POST data.
        /// </summary>
        public string GetPostData()
        {
            // Builds each part as a delimiter line, a disposition header, an optional content
            // type, a blank line, then the value. One parameter a="1" gives
            // "--ElsalorWebRequest\r\nContent-Disposition: form-data; name=\"a\"\r\n\r\n1\r\n".
            // The closing delimiter is added by DoSend, not here.
            StringBuilder builder = new StringBuilder();
            foreach (var pair in parameters)
            {
                // This delimiter text must match the boundary set in DoSend's content type and its
                // closing line, or the server cannot split the parts.
                builder.Append("--ElsalorWebRequest\r\n");
                builder.Append("Content-Disposition: form-data; name=\"" + pair.Key + "\"\r\n");
                // The Content-Type header is written only when the parameter has one. A plain
                // string value gets a part with no type header.
                if(!string.IsNullOrEmpty(pair.Value.ContentType))
                    builder.Append("Content-Type: " + pair.Value.ContentType + "\r\n");
                // This blank line separates the part headers from the value and is needed even
                // when there is no Content-Type line.
                builder.Append("\r\n");
                builder.Append(pair.Value.Value + "\r\n");
            }
            return builder.ToString();
        }

        /// <summary>
        /// Combines all parameters from the <see cref="WebDataPoster.AddParameter(string, PosterParameter)"/> methods
        /// to form one big HTTP POST data.
        /// </summary>
        /// <param name="format">Specifies the format for each key-value pair. The first format item (index 0) denotes the
        /// parameter name, and the second format item (index 1) denotes the parameter value.</param>
        /// <param name="doNotInclude">Specifies the parameters which should not be included in the returned string.
        /// Can be <c>null</c> if you want to include all parameters.</param>
        public string GetPostData(string format, List<string> doNotInclude)
        {
            string str = string.Empty;
            foreach (var pair in parameters)
            {
                if (doNotInclude != null)
                    if (doNotInclude.Contains(pair.Key))
                        continue;
                // Each pair is formatted separately and concatenated with no separator. "{0}={1}&"
                // with a=1 and b=2 gives "a=1&b=2&". Excluded names are skipped entirely.
                str += string.Format(format, pair.Key, pair.Value.Value);
            }
            return str;
        }

        private string DoSend(bool threaded)
        {
            // Only one request per instance may run at a time. Busy stays true until PostData
            // finishes.
            if (busy)
                throw new Exception("This poster object is busy with current request.");
            try
            {
                busy = true;
                // StartSending is raised before the request is built, so it also fires for sends
                // that then fail while building.
                OnStartSending(this, EventArgs.Empty);
                WebRequest request = WebRequest.Create(pageUrl);
                request.Credentials = credentials;
                request.Method = "POST";
                request.Timeout = timeout;
                string postData = GetPostData();
                // The trailing "--" marks the final boundary and ends the multipart body.
                postData += "--ElsalorWebRequest--\r\n";
                byte[] requestBody = Encoding.UTF8.GetBytes(postData);
                // The boundary parameter must equal the delimiter written in GetPostData.
                request.ContentType = contentType + "; boundary=ElsalorWebRequest";
                // ContentLength is the UTF-8 byte count, not the string length. "é" is one char
                // but two bytes.
                request.ContentLength = requestBody.Length;

                PendingRequest data = new PendingRequest { request = request, requestBody = requestBody, runAsync = threaded };
                if (threaded)
                {
                    // The call returns at once with an empty string. The reply then arrives only
                    // through the GotResponse, Error or Aborted events, raised on this worker
                    // thread.
                    postThread = new Thread((object o) => { PostData(o as PendingRequest); });
                    postThread.Start(data);
                    return string.Empty;
                }
                else
                    return PostData(data);
            }
            catch (Exception ex)
            {
                // Background sends report build failures through Error. Synchronous sends rethrow
                // them to the caller. Both paths clear busy first.
                if (threaded)
                    OnError(this, new ExceptionEventArgs(ex));
                else
                {
                    busy = false;
                    throw ex;
                }
                busy = false;
                return string.Empty;
            }
        }

        /// <summary>
        /// Writes the body, reads the whole reply as text, and always clears busy.
        /// </summary>
        private string PostData(PendingRequest pending)
        {
            Stream stream = null;
            WebResponse response = null;
            string returndata = string.Empty;
            try
            {
                stream = pending.request.GetRequestStream();
                stream.Write(pending.requestBody, 0, pending.requestBody.Length);
                // The request stream must be closed before GetResponse, or the request is not
                // completed.
                stream.Close();
                response = pending.request.GetResponse();
                stream = response.GetResponseStream();
                StreamReader responseReader = new StreamReader(stream);
                returndata = responseReader.ReadToEnd();

                responseReader.Close();
                stream.Close();
                response.Close();
            }
            catch (ThreadAbortException)
            {
                // Cancels the underlying HTTP request so the aborted thread does not leave it
                // pending.
                if (pending != null)
                    if (pending.request != null)
                        pending.request.Abort();
                // ThreadAbortException is raised again when this catch block ends, so after an
                // abort the code below the finally never runs and GotResponse is not raised.
                OnAborted(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                // Network and HTTP errors are reported through the event for background sends and
                // thrown to the caller of a synchronous send. GotResponse is not raised then.
                if (!pending.runAsync)
                    throw;
                OnError(this, new ExceptionEventArgs(ex));
                return returndata;
            }
            finally
            {
                // Runs on success, error and abort, so Busy is cleared and the response with its
                // stream closed whatever the outcome.
                busy = false;
                if (response != null)
                    response.Close();
            }
            if (GotResponse != null)
                OnGotResponse(this, new ResponseEventArgs(returndata));
            return returndata;
        }

        /// <summary>
        /// Occurs when the sending data process of the object has started.
        /// </summary>
        public event EventHandler StartSending;

        /// <summary>
        /// Occurs when a response from the receiving server has been received.
        /// </summary>
        public event EventHandler<ResponseEventArgs> GotResponse;

        /// <summary>
        /// Occurs when the object has been forced to terminate its operation by calling the <see cref="WebDataPoster.Abort"/> method.
        /// </summary>
        public event EventHandler Aborted;

        /// <summary>
        /// Occurs when an error has happened.
        /// </summary>
        public event EventHandler<ExceptionEventArgs> Error;

        /// <summary>
        /// Each raiser runs handlers on the calling thread. For BeginSend, that is the worker
        /// thread.
        /// </summary>
        private void OnStartSending(object sender, EventArgs e)
        {
            if (StartSending != null)
                StartSending(sender, e);
        }

        private void OnGotResponse(object sender, ResponseEventArgs e)
        {
            if (GotResponse != null)
                GotResponse(sender, e);
        }

        private void OnAborted(object sender, EventArgs e)
        {
            if (Aborted != null)
                Aborted(sender, e);
        }

        private void OnError(object sender, ExceptionEventArgs e)
        {
            if (Error != null)
                Error(sender, e);
        }

        /// <summary>
        /// Represents an exception which occurred during HTTP POST sending and receiving
        /// from the <see cref="WebDataPoster.Error"/> event.
        /// </summary>
        public class ExceptionEventArgs : EventArgs
        {
            private Exception ex;

            /// <summary>
            /// Initializes a new instance of <see cref="ExceptionEventArgs"/>.
            /// </summary>
            /// <param name="exception">The exception to include.</param>
            public ExceptionEventArgs(Exception exception) { ex = exception; }

            /// <summary>
            /// Gets the exception object.
            /// </summary>
            public Exception Exception { get { return ex; } }
        }

        /// <summary>
        /// Represents an exception dealing with post parameters.
        /// </summary>
        public class ParameterException : Exception
        {
            private string paramName;

            /// <summary>
            /// Initializes a new instance of <see cref="ParameterException"/>.
            /// </summary>
            /// <param name="parameterName">The name of the parameter.</param>
            public ParameterException(string parameterName)
            {
                paramName = parameterName;
            }

            /// <summary>
            /// Gets the parameter name.
            /// </summary>
            public string ParameterName { get { return paramName; } }
        }

        /// <summary>
        /// Represents an exception when a parameter alerady exists.
        /// </summary>
        public partial class ParameterNameExistsException : ParameterException
        {
            public ParameterNameExistsException(string parameterName) : base(parameterName) { }

            /// <summary>
            /// Gets the exception message.
            /// </summary>
            public override string Message
            {
                get { return string.Format("The HTTP POST parameter name '{0}' exists, and therefore can not be added any more.", ParameterName); }
            }
        }

        /// <summary>
        /// Represents an exception when a parameter does not exist.
        /// </summary>
        public partial class ParameterNameNotExistsException : ParameterException
        {
            public ParameterNameNotExistsException(string parameterName) : base(parameterName) { }

            /// <summary>
            /// Gets the exception message.
            /// </summary>
            public override string Message
            {
                get { return string.Format("The HTTP POST parameter name '{0}' does not exist.", ParameterName); }
            }
        }

        /// <summary>
        /// Wraps a response string returned from the receiving server in the <see cref="WebDataPoster.GotResponse"/> event.
        /// </summary>
        public class ResponseEventArgs : EventArgs
        {
            private string response;

            /// <summary>
            /// Initializes a new instance of <see cref="ResponseEventArgs"/>.
            /// </summary>
            /// <param name="response">The string containing the response.</param>
            public ResponseEventArgs(string response)
            {
                this.response = response;
            }

            /// <summary>
            /// Gets the response string.
            /// </summary>
            public string Response { get { return response; } }
        }

        /// <summary>
        /// Bundles what the worker thread needs, because Thread.Start passes a single object.
        /// </summary>
        private sealed class PendingRequest
        {
            public WebRequest request;
            public byte[] requestBody;
            public bool runAsync;
        }
    }
}
