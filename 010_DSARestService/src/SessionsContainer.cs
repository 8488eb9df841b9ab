/*
 * Keeps every live ApiSession in one process-wide dictionary keyed by session id, reached through
 * GetInstance. AddNewSession creates and stores a session, then attaches its SessionData and
 * copies the id into the install controller. RemoveSession and PurgeSessions drop entries;
 * PurgeSessions drops those older than four hours.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Intel.DSA.CommonCore;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Models;
using BelleZo.Controllers.Flow;
using BelleZo.Models;

namespace DSARestService
{
    public class SessionsContainer
    {
        private readonly TimeSpan _sessionTimeout = new TimeSpan(4, 0, 0);

        public Dictionary<ulong, ApiSession> Sessions { get; } = 
            new Dictionary<ulong, ApiSession>();
        private SessionsContainer()
        {

        }

        private static readonly SessionsContainer _instance;

        static SessionsContainer()
        {
            _instance = new SessionsContainer();
        }

        public static SessionsContainer GetInstance()
        {
            return _instance;
        }

        public void PurgeSessions()
        {
            // ToList takes a snapshot first, because removing from the dictionary while
            // enumerating it directly would throw.
            foreach (var sessionPair in Sessions.ToList())
            {
                var timeDifference = (DateTime.UtcNow - sessionPair.Value.Timestamp);
                // Age counts from creation, not last use: a session created at 08:00 UTC is purged
                // by any call after 12:00 UTC.
                if (timeDifference > _sessionTimeout)
                {
                    Sessions.Remove(sessionPair.Key);
                    Global.Logging.TraceInformation($"Removed {sessionPair.Key} from cache.",GetType(),nameof(PurgeSessions));
                }
            }
        }

        public ApiSession AddNewSession(ISettingsRead cachedSettings, UserLanguage userLanguage)
        {
            var session = new ApiSession();
            _instance.Sessions.Add(session.Id, session);
            session.SessionData = new SessionData(cachedSettings, userLanguage);
            session.SessionData.InstallFlowController.SessionId = session.Id;
            return session;
        }

        public void RemoveSession(ulong sessionId)
        {
            // An unknown id is ignored rather than treated as an error.
            if (_instance.Sessions.ContainsKey(sessionId))
            {
                _instance.Sessions.Remove(sessionId);
            }
        }
    }
}
