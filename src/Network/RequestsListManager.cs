/*
 * Drives IRequest objects through four lists, using each request's own Pending, Valid, Completed
 * and Cancelled flags. InsertRequest puts a request in the pending list and also files it under
 * its listener. Each OnUpdate call executes valid pending requests into the active list, then
 * sorts the active ones back out by their flags. Completed and cancelled requests get OnCompletion
 * then Shutdown before their lists are emptied. ServerToken holds a token string with an expiry
 * based on NetworkUtils epoch time. SocialInfo copies NimbleUserInfo fields over its own and
 * reports whether any value changed.
 */
using System;
using System.Collections.Generic;

using cyteria.bellevo.framework;

namespace Network
{
    //================================================================================

    public sealed class RequestsListManager : ILoggable
    {
        /// <summary>
        /// Requests waiting to execute. This list object is also the lock used by InsertRequest,
        /// the cancel methods and HandlePendingRequests.
        /// </summary>
        List<IRequest> _pendingRequestList = new List<IRequest>();
        List<IRequest> _activeRequestList = new List<IRequest>();
        List<IRequest> _completedList = new List<IRequest>();
        List<IRequest> _cancelledList = new List<IRequest>();
        /// <summary>
        /// Maps each listener to its requests, for CancelRequestsForListener. Finished requests are
        /// taken out of these lists, but a listener's key stays until CancelRequestsForListener
        /// removes it.
        /// </summary>
        Dictionary<object, List<IRequest>> _listenersRequests = new Dictionary<object, List<IRequest>>();

        public bool IsRunning
        {
            get
            {
                // Completed and cancelled requests still waiting for OnCompletion in the next
                // OnUpdate do not count as running.
                return !_pendingRequestList.Empty() || !_activeRequestList.Empty();
            }
        }

        /// <summary>
        /// Shuts down the requests in all four lists without clearing the lists or the listener
        /// map.
        /// </summary>
        public void Shutdown()
        {
            _pendingRequestList.ForEach(request =>
            {
                request.Shutdown();
            });
            _activeRequestList.ForEach(request =>
            {
                request.Shutdown();
            });
            _completedList.ForEach(request =>
            {
                request.Shutdown();
            });
            _cancelledList.ForEach(request =>
            {
                request.Shutdown();
            });
        }

        /// <summary>
        /// The listener's list is created on first use. The request runs on a later OnUpdate, and
        /// only once it reports Pending and Valid.
        /// </summary>
        public void InsertRequest(IRequest request, object listener)
        {
            // to listener
            List<IRequest> requestsList;
            if (_listenersRequests.ContainsKey(listener))
            {
                requestsList = _listenersRequests[listener];
            }
            else
            {
                requestsList = new List<IRequest>();
                _listenersRequests[listener] = requestsList;
            }
            requestsList.Add(request);

            // to pending list
            lock (_pendingRequestList)
            {
                _pendingRequestList.Add(request);
            }
        }

        /// <summary>
        /// Requests cancelled this way are taken out of every list and shut down at once.
        /// OnCompletion never runs for them, unlike CancelAllRequests(false).
        /// </summary>
        public void CancelRequestsForListener(object listener)
        {
            lock (_pendingRequestList)
            {
                if (_listenersRequests.ContainsKey(listener))
                {
                    foreach (IRequest request in _listenersRequests[listener])
                    {
                        _activeRequestList.Remove(request);
                        _pendingRequestList.Remove(request);
                        _cancelledList.Remove(request);
                        _completedList.Remove(request);

                        request.Shutdown();
                    }
                    _listenersRequests.Remove(listener);
                }
            }
        }

        public void CancelAllRequests(bool forceCancel)
        {
            lock (_pendingRequestList)
            {
                // Forced: active and pending requests are shut down at once with no OnCompletion.
                // Requests already in the completed or cancelled lists are left to the next
                // OnUpdate.
                if (forceCancel)
                {
                    _activeRequestList.ForEach(request =>
                    {
                        RemoveFromListeners(request);
                        request.Shutdown();
                    });
                    _pendingRequestList.ForEach(request =>
                    {
                        RemoveFromListeners(request);
                        request.Shutdown();
                    });
                    _activeRequestList.Clear();
                    _pendingRequestList.Clear();
                }
                else
                {
                    // Not forced: each request is marked cancelled and moved to the cancelled
                    // list. The next OnUpdate then runs OnCompletion and Shutdown for it and drops
                    // it from its listener's list.
                    _activeRequestList.ForEach(request =>
                    {
                        request.Cancel();
                    });
                    _cancelledList.AddRange(_activeRequestList);
                    _activeRequestList.Clear();

                    _pendingRequestList.ForEach(request =>
                    {
                        request.Cancel();
                    });
                    _cancelledList.AddRange(_pendingRequestList);
                    _pendingRequestList.Clear();
                }
            }
        }

        /// <summary>
        /// Removes the request from the first listener list that holds it and stops there.
        /// </summary>
        private void RemoveFromListeners(IRequest request)
        {
            foreach(List<IRequest> requestsList in _listenersRequests.Values)
            {
                if (requestsList.Contains(request))
                {
                    requestsList.Remove(request);
                    break;
                }
            }
        }

        /// <summary>
        /// Pending requests are handled first, so a request executed here that is already Completed
        /// afterwards moves to the completed list and gets its OnCompletion in this same call.
        /// </summary>
        public void OnUpdate()
        {
            if (!_pendingRequestList.Empty())
            {
                HandlePendingRequests();
            }

            if (!_activeRequestList.Empty())
            {
                HandleActiveRequests();
            }

            _completedList.ForEach(request =>
            {
                RemoveFromListeners(request);
                // Shutdown runs even when OnCompletion throws.
                try
                {
                    request.OnCompletion();
                }
                finally
                {
                    request.Shutdown();
                }
            });
            _completedList.Clear();

            // Cancelled requests go through the same OnCompletion then Shutdown as completed ones.
            _cancelledList.ForEach(request =>
            {
                RemoveFromListeners(request);
                try
                {
                    request.OnCompletion();
                }
                finally
                {
                    request.Shutdown();
                }
            });
            _cancelledList.Clear();
        }

        /// <summary>
        /// Only pending requests get the new session header; requests already active keep the
        /// headers they were executed with.
        /// </summary>
        public void OnClientTokenUpdate(string token)
        {
            HTTPHeaders header = new HTTPHeaders();
            header.SetHeader("mh_session_key", token);
            _pendingRequestList.ForEach(request =>
            {
                request.UpdateHeaders(header);
            });
        }

        private void HandlePendingRequests()
        {
            lock (_pendingRequestList)
            {
                try
                {
                    // Cancelled pending requests are moved out first, so a request that is both
                    // Cancelled and Pending is never executed.
                    List<IRequest> cancelledPendingList = _pendingRequestList.FindAll(request => request.Cancelled);
                    cancelledPendingList.ForEach(request =>
                    {
                        _pendingRequestList.Remove(request);
                    });
                    _cancelledList.AddRange(cancelledPendingList);

                    // A pending request that is not yet Valid stays in the pending list and is
                    // checked again on later calls.
                    List<IRequest> pendingList = _pendingRequestList.FindAll(request => request.Pending && request.Valid);
                    foreach (IRequest request in pendingList)
                    {
                        _pendingRequestList.Remove(request);
                        request.Execute();
                    }
                    _activeRequestList.AddRange(pendingList);
                }
                catch (Exception exception)
                {
                    // Exceptions are logged and not rethrown, so OnUpdate goes on to the remaining
                    // lists.
                    this.LogError(exception.ToString());
                }
            }
        }

        private void HandleActiveRequests()
        {
            // Completed is checked before Cancelled, so a request with both flags is handled as
            // completed.
            List<IRequest> completedList = _activeRequestList.FindAll(request => request.Completed);
            completedList.ForEach(request =>
            {
                _activeRequestList.Remove(request);
            });
            _completedList.AddRange(completedList);

            // Cancelled active requests go to the cancelled list so their completion still runs.
            List<IRequest> cancelledActiveList = _activeRequestList.FindAll(request => request.Cancelled);
            _activeRequestList.RemoveAll(request => request.Cancelled);
            _cancelledList.AddRange(cancelledActiveList);

            // An active request that reports Pending again goes back to the pending list and is
            // executed again once it is Valid. A request with none of the three flags stays
            // active.
            List<IRequest> pendingList = _activeRequestList.FindAll(request => request.Pending);
            pendingList.ForEach(request =>
            {
                _activeRequestList.Remove(request);
            });
            _pendingRequestList.AddRange(pendingList);
        }
    }

    //================================================================================

    public class ServerToken
    {
        private string _token;
        private long _timeExpire;

        public ServerToken()
        {
            Clear();
        }

        public void Update(string token, long timespan)
        {
            // The expiry uses the same units as NetworkUtils.GetUnixEpochTime. For example, a time
            // of 1000 and a timespan of 300 give 1300, and IsExpired becomes true once the time
            // reaches 1300.
            _timeExpire = NetworkUtils.GetUnixEpochTime() + timespan;
            _token = token;
        }

        public bool IsExpired
        {
            get
            {
                // An empty token counts as expired whatever the time, so a freshly constructed or
                // cleared token is always expired.
                return _token.Length == 0 || NetworkUtils.GetUnixEpochTime() >= _timeExpire;
            }
        }

        public string Token
        {
            get
            {
                return _token;
            }
        }

        public long ExpirationTimeNs
        {
            get
            {
                return _timeExpire;
            }
        }

        public void Clear()
        {
            _token = string.Empty;
            _timeExpire = 0;
        }
    }

    //================================================================================

    public class SocialInfo : NimbleUserInfo
    {
        /// <summary>
        /// Set by Update and UpdateStringValue whenever a field takes a new value; Update returns
        /// it.
        /// </summary>
        private bool _updated;

        public SocialInfo()
        {
            _updated = false;
        }

        /// <summary>
        /// Starts from default field values, so every non-null string in rhs counts as a change.
        /// </summary>
        public SocialInfo(NimbleUserInfo rhs)
        {
            Update(rhs);
        }

        /// <summary>
        /// A null new value keeps the old one, so Update never clears a field through null; an
        /// empty string does replace a value.
        /// </summary>
        private string UpdateStringValue(string oldString, string newString)
        {
            if (newString != null)
            {
                if (newString != oldString)
                {
                    _updated = true;
                    return newString;
                }
            }
            return oldString;
        }

        public bool Update(NimbleUserInfo rhs)
        {
            _updated = false;
            // Authenticator is always copied and never marks the info as changed.
            Authenticator = rhs.Authenticator;
            AuthenticatorID = UpdateStringValue(AuthenticatorID, rhs.AuthenticatorID);
            DisplayName = UpdateStringValue(DisplayName, rhs.DisplayName);
            OriginalFullName = UpdateStringValue(OriginalFullName, rhs.OriginalFullName);
            FacebookID = UpdateStringValue(FacebookID, rhs.FacebookID);
            FacebookToken = UpdateStringValue(FacebookToken, rhs.FacebookToken);
            OriginToken = UpdateStringValue(OriginToken, rhs.OriginToken);
            OriginTokenType = UpdateStringValue(OriginTokenType, rhs.OriginTokenType);
            GameCenterID = UpdateStringValue(GameCenterID, rhs.GameCenterID);
            LastLogin = UpdateStringValue(LastLogin, rhs.LastLogin);
            NucleusID = UpdateStringValue(NucleusID, rhs.NucleusID);
            ApplicationID = UpdateStringValue(ApplicationID, rhs.ApplicationID);
            ProfilePictureUrl = UpdateStringValue(ProfilePictureUrl, rhs.ProfilePictureUrl);
            Username = UpdateStringValue(Username, rhs.Username);

            // HasApp is copied whenever it differs, including a change to false.
            if (HasApp != rhs.HasApp)
            {
                _updated = true;
                HasApp = rhs.HasApp;
            }

            UserID = UpdateStringValue(UserID, rhs.UserID);
            MayhemUserID = UpdateStringValue(MayhemUserID, rhs.MayhemUserID);
            SynergyUserID = UpdateStringValue(SynergyUserID, rhs.SynergyUserID);

            // Timestamps
            if (rhs.LastActivity != TimeSpan.Zero)
            {
                if (LastActivity != rhs.LastActivity)
                {
                    _updated = true;
                    LastActivity = rhs.LastActivity;
                }
            }
            LastPlatformUsed = UpdateStringValue(LastPlatformUsed, rhs.LastPlatformUsed);
            PlatformsUsed = UpdateStringValue(PlatformsUsed, rhs.PlatformsUsed);
            LastSynergyPlatformUsed = UpdateStringValue(LastSynergyPlatformUsed, rhs.LastSynergyPlatformUsed);
            if (rhs.SignupTime != DateTime.MinValue)
            {
                if (SignupTime != rhs.SignupTime)
                {
                    _updated = true;
                    SignupTime = rhs.SignupTime;
                }
            }

            // True if at least one field changed during this call.
            return _updated;
        }
    }
}
