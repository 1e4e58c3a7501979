/*
 * Runs one HTTP exchange over Unity's WWW as a small state machine (Pending, WaitingAnswer,
 * Cancelled, Completed) driven by coroutines. Execute disposes any earlier WWW and starts
 * ExecuteRequest, which builds the call and runs CheckTimeout beside it. Whichever finishes first
 * routes to OnAnswerReceived or OnTransmissionFailed. Both handlers ask the listener whether to
 * retry and re-execute while under MAX_RETRY_COUNT; otherwise they mark the request Completed.
 * OnCompletion then reports cancellation, success or failure to the listener and to global
 * signals.
 */
using System.Collections;
using System.Text;
using System;
using System.Collections.Generic;
using Engine;
using cyteria.bellevo.framework;
using Game;
using UnityEngine;
using Ionic;

namespace Network
{
	public class HTTPRequest : IRequest,ILoggable
	{
		enum States
		{
			Pending = 0,
			WaitingAnswer,
			Cancelled,
			Completed,
		};
		const float	DEFAULT_TIMEOUT = 15.0f;
		/// <summary>
		/// Retry runs only while _retryCount is below this, so with 3 a request can be sent at most
		/// four times: the first try and three retries.
		/// </summary>
		const int	MAX_RETRY_COUNT = 3;
		/// <summary>
		/// Shared by all instances and pre-incremented, so the first request created gets id 1.
		/// </summary>
		static uint _totalRequestCount = 0;

		protected WWW _webRequest;
		States _state;
		int _retryCount;
		RequestType _requestType;
		HTTPDescription _HTTPDescription;
		TransmissionErrorCode _transmissionCode;
		ServerToken _serverToken;
		IHTTPRequestListener _httpRequestListener;
		/// <summary>
		/// Set when the WWW has been disposed. ClearRequest reads it to avoid a second Dispose, and
		/// CheckTimeout reads it to stop polling.
		/// </summary>
		bool _disposed;
		uint _requestId;
		Coroutine _executionCoroutine;
		Coroutine _timeOutCoroutine;
		/// <summary>
		/// Seconds. Used both for the timeout check and for the delay reported after retries.
		/// </summary>
		float _timeoutTime = 30.0f;

		/// <summary>
		/// True when any response header value equals "json_error" exactly.
		/// </summary>
		bool _hasErrorAnswerInJSON;

		const string DATE_HEADER = "DATE";
		/// <summary>
		/// Only requests whose URL contains this substring forward the response Date header as
		/// server time.
		/// </summary>
		const string TIME_FILTER = "kwyjibo";

		public uint RequestId {
			get {
				return _requestId;
			}
		}

		/// <summary>
		/// A request with no token is always valid; otherwise validity follows the token's expiry.
		/// </summary>
		public bool Valid {
			get {
				if (this._serverToken != null) {
					return !this._serverToken.IsExpired;
				}

				return true;
			}
		}

		public bool Cancelled {
			get {
				return _state == States.Cancelled;
			}
		}

		public bool Completed {
			get {
				return _state == States.Completed;
			}
		}

		public bool Pending {
			get {
				return _state == States.Pending;
			}
		}

		public bool WaitingAnswer {
			get {
				return _state == States.WaitingAnswer;
			}
		}

		public bool HasErrorAnswerInJSON {
			get {
				return _hasErrorAnswerInJSON;
			}
		}

		public void SetTimeoutTime (float time)
		{
			_timeoutTime = time;
		}

		/// <summary>
		/// The state starts as Pending, the enum default. The sent size posted is the character
		/// count of the formatted headers plus the body, not an encoded byte count.
		/// </summary>
		public HTTPRequest (RequestType requestType, HTTPDescription desc, IHTTPRequestListener httpRequestListener, ServerToken token)
		{
			_retryCount = 0;
			_requestType = requestType;
			_HTTPDescription = desc;
			_serverToken = token;
			_httpRequestListener = httpRequestListener;
			Singleton<NetworkSignals>.Instance.NetPacketSentSize.Post(desc.FormattedHeaders.Length + desc.Body.Length);

			_requestId = ++ _totalRequestCount;

			// Full headers and body are logged only when the Requests category is on; otherwise
			// only method, type, id and URL are logged.
			if (this.IsLogEnabled()) {
				if (this.CanLogCategory (LoggingCategory.Requests)) {
					this.LogInfo (string.Format ("NET_URL: {0}. {1}. {2}. {3}\nHeaders: {4}\nBODY: {5}", desc.HTTPMethod.ToString (), requestType.ToString (), _requestId, desc.Url, desc.FormattedHeaders, desc.Body));
				} else {
					this.Log (string.Format ("NET_URL: {0}. {1}. {2}. {3}", desc.HTTPMethod.ToString (), requestType.ToString (), _requestId, desc.Url), LoggingCategory.Network);
				}
			}
		}

		/// <summary>
		/// Returns 0 before Execute, and again once the request has been cleared or timed out.
		/// </summary>
		public float GetProgress()
		{
			float progress = 0f;
			if (this._webRequest != null) {
				progress = this._webRequest.progress;
			}
			return progress;
		}

		public virtual void Shutdown ()
		{
			ClearRequest ();
		}

		IEnumerator ExecuteRequest ()
		{
			// Reset for the new WWW, so the dispose guards apply to it.
			_disposed = false;
            switch (_HTTPDescription.HTTPMethod)
            {
                // GET passes no data. Every other method sends the body as UTF-8 post data, with
                // the description's headers in both cases.
                case HTTPMethod.METHOD_GET:
                    _webRequest = new WWW(_HTTPDescription.Url, null, _HTTPDescription.Headers.Headers);
                    break;
                default:
                    _webRequest = new WWW(_HTTPDescription.Url, System.Text.Encoding.UTF8.GetBytes(_HTTPDescription.Body), _HTTPDescription.Headers.Headers);
                    break;
            }
            
			// Started only after _webRequest is assigned, because CheckTimeout's loop exits at
			// once if it sees null.
			_timeOutCoroutine = CoroutineCreator.Instance.StartCoroutine (CheckTimeout());
		    yield return _webRequest;
		    // If CheckTimeout fires, it stops this coroutine, so the code below runs only when the
		    // WWW finished before the deadline.
		    while (_webRequest != null && !_webRequest.isDone) {
		        yield return new WaitForSeconds(0.05f);
		    }
			try {
				// Stops the timer so it cannot report a timeout for a request that has already
				// ended. Any exception from stopping is ignored.
				if (_timeOutCoroutine != null) {
					CoroutineCreator.Instance.StopCoroutine (_timeOutCoroutine);
					_timeOutCoroutine = null;
				}
			} catch (Exception) {
			}

			// A missing WWW counts as failure with an empty error text.
			string error = _webRequest != null ? _webRequest.error : string.Empty;
			if (_webRequest != null && string.IsNullOrEmpty (error)) {
				OnAnswerReceived ();
			} else {    
				if (this.IsLogEnabled ()) {
					this.Log (string.Format ("NET_FAIL: {0}. {1}. {2}.", _requestType.ToString (), this._requestId, error), LoggingCategory.Network);
				}
				OnTransmissionFailed (TransmissionErrorCode.CODE_ERROR_GENERIC);
			}
		}

		/// <summary>
		/// Checks once per frame against Time.time from its own start. With the 30-second default,
		/// a WWW still running 30 seconds later is stopped, disposed, nulled and reported as
		/// CODE_ERROR_TIMEOUT. The loop ends quietly once the WWW is done or disposed.
		/// </summary>
		IEnumerator CheckTimeout()
		{
			float startTime = Time.time;
			while (this._webRequest != null && !this._disposed && !_webRequest.isDone) {
				if ((Time.time - startTime) >= this._timeoutTime) {
					try {
						CoroutineCreator.Instance.StopCoroutine (this._executionCoroutine);
					} catch (Exception e) {
						if (this.IsLogEnabled ()) {
							this.Log("NET_FALI_TIMEOUT. :" + e  , LoggingCategory.Obligatory);
						}
					}
					this._executionCoroutine = null;
					this._webRequest.Dispose();
					this._disposed = true;
					this._webRequest = null;
					if (this.IsLogEnabled ()) {
						this.Log (string.Format ("NET_FAIL: {0}. {1}. TIMEOUT.", this._requestType.ToString (), this._requestId), LoggingCategory.Network);
					}
					OnTransmissionFailed (TransmissionErrorCode.CODE_ERROR_TIMEOUT);
					break;
				}
				yield return null;
			}
		}

		/// <summary>
		/// Goes through Pending to WaitingAnswer, so the answer handlers accept results only from
		/// the run this call starts.
		/// </summary>
		public void Execute ()
		{
			ClearRequest ();
			_state = States.WaitingAnswer;
			_executionCoroutine = CoroutineCreator.Instance.StartCoroutine (ExecuteRequest ());
		}

		/// <summary>
		/// Only changes the state. Because both answer handlers act only while WaitingAnswer, any
		/// result that arrives later is ignored.
		/// </summary>
		public virtual void Cancel ()
		{
			_state = States.Cancelled;
		}

		public virtual void OnAnswerReceived ()
		{
            if (WaitingAnswer)
            {
		        string additionalLogMessage = string.Empty;

				string receivedText = null;
				bool failedGZip = false;

                if (_webRequest.bytesDownloaded > 0)
                {
                    // Check if request was zipped

					Dictionary<string, string> headers = _webRequest.responseHeaders;

					if (headers != null)
                    {
                        string headerContentEncoding = null;
						_hasErrorAnswerInJSON = headers.ContainsValue("json_error");

                        // Response keys keep the server's casing, so the match is
                        // case-insensitive. The original key is kept so its value can be read.
                        foreach (string key in headers.Keys)
                        {
							string key2 = key.ToLower();
                            if (key2.CompareTo("content-encoding") == 0)
                            {
                                headerContentEncoding = key;
                                break;
                            }
                        }

                        if (!string.IsNullOrEmpty(headerContentEncoding))
                        {
                            string headerValue = string.Empty;
                            headers.TryGetValue(headerContentEncoding, out headerValue);

                            // The value must be exactly "gzip", lower-case.
                            if (!string.IsNullOrEmpty(headerValue) && headerValue.CompareTo("gzip") == 0 && _webRequest.bytes != null)
                            {
                                // Little check to see if it's already uncompressed text instead of gZip
                                bool uncompressedText = true;
                                // Checks at most the first 10 bytes. Any byte below 32 other than
                                // tab, LF or CR marks the body as binary. A body starting with "{"
                                // is treated as plain text and is not decompressed.
                                for (int i = 0; i < Math.Min(_webRequest.bytes.Length, 10); i++)
                                {
                                    // Test for valid text just for non-control or tab byte
                                    byte c = _webRequest.bytes[i];
                                    if (c < 32 && c != 9 && c != 10 && c != 13)
                                    {
                                        // We have a control char...
                                        uncompressedText = false;
                                        break;
                                    }
                                }

                                if (!uncompressedText)
                                {
                                    try
                                    {
                                        receivedText = Ionic.Zlib.GZipStream.UncompressString(_webRequest.bytes);
                                        // The log suffix shows the size growth: 200 compressed
                                        // bytes that expand to 1000 characters give " gzip.800".
                                        additionalLogMessage = " gzip." + (receivedText.Length - _webRequest.bytes.Length);
                                        
                                    }
                                    catch (System.Exception e)
                                    {
                                        failedGZip = true;
                                        if (this.IsLogEnabled ())
                                        {
                                            this.Log(string.Format("NET_ERROR: {0}. {1}. Can't UnGZIP: {2}", _requestType.ToString(), this._requestId, e), LoggingCategory.Network);
                                        }
                                    }
                                }
                            }
                        }
                    }    
                }

				// Still null when nothing was downloaded, the body was not gzip, it already looked
				// like text, or decompression failed.
				if (receivedText == null)
				{
					if (failedGZip && !string.IsNullOrEmpty(_webRequest.text))
					{
						// After a failed decompression, a control character or any character above
						// 255 in the first 10 turns the answer into a transmission failure, which
						// may retry or complete.
						for (int j = 0; j < Math.Min(_webRequest.text.Length, 10); j++)
						{
							// Test for valid text just for non-control or tab byte
							char c = _webRequest.text[j];
							if ((c < 32 && c != '\t' && c != '\n' && c != '\r') || _webRequest.text[j] > 255) // Some downloaded text ends with end of line...
							{
								// We have a control char...
								if (this.IsLogEnabled ())
								{
									this.Log(string.Format("NET_ERROR: {0}. {1}. After failed UnGZIP text[{2}] contains {3}", _requestType.ToString(), this._requestId, j, _webRequest.text[j]), LoggingCategory.Network);
								}
								OnTransmissionFailed (TransmissionErrorCode.CODE_ERROR_GENERIC);
								return;
							}
						}
					}

					// An empty download becomes an empty string, so the size post and the listener
					// never get null.
					receivedText = _webRequest.bytesDownloaded > 0 ? _webRequest.text : string.Empty;
				}

                if (this.IsLogEnabled ())
                {
					string log = string.Empty;
					if (!string.IsNullOrEmpty(receivedText))
					{
						// Answers longer than 150 characters are cut to 150 plus "....." unless
						// the Requests category is on. The logged length is 0 when there is no
						// text.
						if (this.CanLogCategory(LoggingCategory.Requests) || receivedText.Length <= 150)
						{
							log = receivedText;
						}
						else
						{
							log = receivedText.Substring(0, 150) + ".....";
						}
					}
					
					this.Log(string.Format("NET_RECV: {0}. {1}.{2} {3}. {4}", _requestType.ToString(), this._requestId, additionalLogMessage, !string.IsNullOrEmpty(log)?receivedText.Length:0, log), LoggingCategory.Network);
                }

                if (_retryCount > 0)
                {
                    // Reports an estimated delay of retries times timeout. After two retries with
                    // the 30-second default, this sends "60".
                    RiverManager.Instance.NetworkRequestDelayed((_retryCount * this._timeoutTime).ToString(), this._requestType.ToString());
                }

				Singleton<NetworkSignals>.Instance.NetPacketReceivedSize.Post(receivedText.Length);

				// The listener may replace the text through ref. The received size has already
				// been posted from the original.
				_httpRequestListener.OnDataReceived(_requestType, _webRequest, ref receivedText, this._requestId,  HasErrorAnswerInJSON);
				bool retryConditionMet = _httpRequestListener.IsRetryNeeded(this, _requestType);
				if (retryConditionMet && _retryCount < MAX_RETRY_COUNT)
				{
					if (this.IsLogEnabled ())
					{
						this.Log(string.Format("NET_FAIL(): {0}. {1}. Rcount={2}", _requestType.ToString(), this._requestId, _retryCount), LoggingCategory.Network);
					}

					_httpRequestListener.OnRestart();
					// Execute resets the state and starts a new run before the count is raised, so
					// _retryCount counts retries already launched.
					Retry();
				}
				else
				{
					_state = States.Completed;
				}
            }
		}

		public virtual void OnTransmissionFailed (TransmissionErrorCode code)
		{
            if (WaitingAnswer)
            {
                // At the limit, this failure is final, because a retry needs the count to be below
                // MAX_RETRY_COUNT.
                if (_retryCount == MAX_RETRY_COUNT)
                {
                    RiverManager.Instance.NetworkRequestFailed(_requestType.ToString());  
                }
              
				bool retryConditionMet = _httpRequestListener.IsRetryNeeded(this, _requestType);
				if (this.IsLogEnabled ())
				{
					this.Log(string.Format("NET_FAIL({0}): {1}. {2}. need={3}. Rcount={4}", code, _requestType.ToString(), this._requestId, retryConditionMet, _retryCount), LoggingCategory.Network);
				}
                if (retryConditionMet && _retryCount < MAX_RETRY_COUNT)
                {
                    _httpRequestListener.OnRestart();
                    Retry();
                }
                else
                {
                    _state = States.Completed;
                    // The error code is stored only on the final failure, and OnCompletion reads
                    // it to pick between success and failure.
                    _transmissionCode = code;
                }
            }
		}

		/// <summary>
		/// A cancelled request only tells the listener. Otherwise the server time may be updated,
		/// and a Completed request is reported as success or failure by _transmissionCode. If the
		/// request is not Completed, an error is logged and nothing is dispatched.
		/// </summary>
		public virtual void OnCompletion ()
		{
			if (Cancelled) {
				if (this.IsLogEnabled ()) {
					this.Log (string.Format ("NET_CANC: {0}. {1}", _requestType.ToString (), this._requestId), LoggingCategory.Network);
				}
				if (_httpRequestListener != null) {
					_httpRequestListener.OnRequestCancelled (_requestType);
				}
			} else {
                TryUpdateTime();

                if (this.IsLogEnabled () && _httpRequestListener == null) {
					this.LogError ("HTTPRequest.OnCompletion: Only canceled request can have a NULL listener");
				}

				// Non cancelled
				if (this.IsLogEnabled () && !Completed) {
					this.LogError ("HTTPRequest.OnCompletion: Request MUST be completed to call OnCompletion()!!");
				}

				if (Completed) {
					// Internal generic receiver to send errors to HUD

					if (_transmissionCode == TransmissionErrorCode.CODE_NO_ERROR) {
						Singleton<Game.NetworkErrorsSignals>.Instance.NetworkLowLevelSuccess.Send (_requestType);
						if (_httpRequestListener != null) {
							_httpRequestListener.OnRequestSucceed (_requestType);
						}
					} else {
						Singleton<Game.NetworkErrorsSignals>.Instance.NetworkLowLevelError.Send (_requestType, _transmissionCode);
						if (_httpRequestListener != null) {
							_httpRequestListener.OnRequestFailed (_requestType, _transmissionCode);
						}
					}
				}
			}
		}

		/// <summary>
		/// Same-named headers are overwritten. The change affects only later runs, because headers
		/// are read when the WWW is built.
		/// </summary>
		public virtual void UpdateHeaders (HTTPHeaders headers)
		{
			foreach (KeyValuePair<string, string> h in headers.Headers) {
				_HTTPDescription.Headers.SetHeader (h.Key, h.Value);
			}
		}

		void ClearRequest ()
		{
			// The state goes back to Pending even when there is no WWW to dispose.
			_state = States.Pending;
			if (_webRequest != null && !_disposed) {
				_webRequest.Dispose ();
				_disposed = true;
				_webRequest = null;
			}
		}

		void Retry ()
		{
			this.Execute();
			_retryCount++;
		}

        private void TryUpdateTime()
        {
            // The WWW and its headers must still exist, so this has no effect after a timeout has
            // nulled the request.
            if (_webRequest != null && _webRequest.responseHeaders != null && _HTTPDescription != null && !string.IsNullOrEmpty(_HTTPDescription.Url) && 
                _HTTPDescription.Url.Contains(TIME_FILTER))
            {
                string value = null;
                foreach (string k in _webRequest.responseHeaders.Keys)
                {
                    // Keys are compared upper-cased, so "Date" or "date" match. If several keys
                    // match, the last one seen wins, and the raw header text is posted.
                    if (k.ToUpper().Equals(DATE_HEADER))
                    {
                        value = _webRequest.responseHeaders[k];
                    }
                }

                if (!string.IsNullOrEmpty(value))
                {
                    if (this.IsLogEnabled ())
                    {
                        this.LogInfo(string.Format("HTTPRequest.TryUpdateTime: {0} from {1}", value, _HTTPDescription.Url), LoggingCategory.Network);
                    }

                    Singleton<EngineSignals>.Instance.UpdateServerTime.Post(value);
                }
            }
        }
    }
}
