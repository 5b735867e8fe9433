/*
 * Keeps a process-wide, in-memory list of entries keyed by an email and investigation ID pair,
 * with every read and write guarded by one shared lock object. Add skips pairs already present,
 * Stop marks a matching entry without deleting it, and Remove deletes it. Readers get single
 * lookups or a copied list.
 */
using System.Collections.Generic;
using System.Linq;

namespace PhishingReporter
{
    public class AddInCacheRepository
    {
        private static AddInCacheRepository _instance;
        private readonly List<AddInCache> _addInCaches;
        private readonly object _lock = new object();
        private AddInCacheRepository()
        {
            _addInCaches = new List<AddInCache>();
        }
        public static AddInCacheRepository Instance => _instance ?? (_instance = new AddInCacheRepository());

        public void Add(string email, string investigationId)
        {
            lock (_lock)
            {
                // IsExist takes the same lock again, which is fine because C# locks are reentrant
                // on one thread. Doing the check and the insert under one lock keeps Add from
                // storing a second entry for the same pair.
                if (IsExist(email, investigationId)) return;
                _addInCaches.Add(new AddInCache {Email = email, InvestigationId = investigationId});
            }
        }

        public AddInCache GetItem(string email, string investigationId)
        {
            lock (_lock)
            {
                return _addInCaches.Find(p =>
                    p.Email == email &&
                    p.InvestigationId == investigationId);
            }
        }

        public void Stop(string email, string investigationId)
        {
            lock (_lock)
            {
                var addInCache = _addInCaches.Find(p =>
                    p.Email == email &&
                    p.InvestigationId == investigationId);
                // An unknown pair is ignored without error. A found entry stays in the list and is
                // only flagged.
                if (addInCache !=null)
                {
                    addInCache.IsStopped = true;
                }
            }
        }

        public bool IsExist(string email, string investigationId)
        {
            lock (_lock)
            {
                return _addInCaches.FirstOrDefault(p =>
                    p.Email == email &&
                    p.InvestigationId == investigationId) != null;
            }
        }

        public List<AddInCache> GetAddInCaches()
        {
            lock (_lock)
            {
                // Returns a new list so callers can enumerate it without holding the lock while
                // other threads add or remove entries.
                return _addInCaches.ToList();
            }
        }

        public void Remove(string email, string investigationId)
        {
            lock (_lock)
            {
                if (IsExist(email, investigationId))
                {
                    _addInCaches.RemoveAll(x => x.Email == email && x.InvestigationId == investigationId);
                }
            }
        }
    }
}
