/*
 * Exposes boolean state properties that all read and write one shared Flags bit field, plus a
 * license check and disposal. Each getter calls EnsureCurrent and then tests a single StateFlags
 * bit. Each setter first requires IsReady, then sets or clears only its own bit, so a change made
 * through one property is seen by the others. IsLicenseValid checks two fields with CodecHelper
 * before handing over to LicenseCrypto.VerifyLicense. Dispose follows the Dispose(bool) pattern
 * and runs a fixed teardown sequence when disposing.
 */
using System;

namespace Support {
    internal partial class PollingCache {
        /// <summary>
        /// Reports and changes the IsQueued bit of Flags; the getter works in any state, while the
        /// setter throws unless IsReady is true.
        /// </summary>
        public bool IsQueued {
            get {
                // EnsureCurrent runs before Flags is read; the value stored in upToDate plays no
                // part in the result.
                var upToDate = EnsureCurrent();
                return (Flags & StateFlags.IsQueued) != 0;
            }
            set {
                // The check comes before any bit changes, so a rejected set leaves Flags
                // untouched; the message text comes from StringTable entry 7251.
                if (!IsReady) throw new InvalidOperationException(StringTable.GetString(7251));
                // Setting ORs the bit in; clearing ANDs Flags with a mask of every other
                // StateFlags member named here, so among those only this bit drops. For example,
                // with IsQueued and IsCached both set, assigning false leaves IsCached set.
                if (value) Flags |= StateFlags.IsQueued;
                else Flags &= (StateFlags.Flag01 | StateFlags.IsFaulted | StateFlags.Flag04 | StateFlags.Flag05 | StateFlags.Flag06 | StateFlags.Flag07 | StateFlags.Flag08 | StateFlags.Flag09 | StateFlags.Flag10 | StateFlags.Flag11 | StateFlags.Flag12 | StateFlags.IsDirty | StateFlags.Flag14 | StateFlags.Flag15 | StateFlags.Flag16 | StateFlags.Flag17 | StateFlags.IsCached | StateFlags.IsStale | StateFlags.Flag20 | StateFlags.Flag21 | StateFlags.IsLoading | StateFlags.Flag23 | StateFlags.Flag24 | StateFlags.IsPinned | StateFlags.Flag26 | StateFlags.Flag27 | StateFlags.Flag28 | StateFlags.Flag29 | StateFlags.Flag30 | StateFlags.Flag31 | StateFlags.Flag32);
            }
        }

        /// <summary>
        /// Same get and set scheme as IsQueued, applied to the IsFaulted bit; its clearing mask
        /// leaves out IsFaulted and keeps IsQueued.
        /// </summary>
        public bool IsFaulted {
            get {
                var upToDate = EnsureCurrent();
                return (Flags & StateFlags.IsFaulted) != 0;
            }
            set {
                if (!IsReady) throw new InvalidOperationException(StringTable.GetString(7251));
                if (value) Flags |= StateFlags.IsFaulted;
                else Flags &= (StateFlags.Flag01 | StateFlags.IsQueued | StateFlags.Flag04 | StateFlags.Flag05 | StateFlags.Flag06 | StateFlags.Flag07 | StateFlags.Flag08 | StateFlags.Flag09 | StateFlags.Flag10 | StateFlags.Flag11 | StateFlags.Flag12 | StateFlags.IsDirty | StateFlags.Flag14 | StateFlags.Flag15 | StateFlags.Flag16 | StateFlags.Flag17 | StateFlags.IsCached | StateFlags.IsStale | StateFlags.Flag20 | StateFlags.Flag21 | StateFlags.IsLoading | StateFlags.Flag23 | StateFlags.Flag24 | StateFlags.IsPinned | StateFlags.Flag26 | StateFlags.Flag27 | StateFlags.Flag28 | StateFlags.Flag29 | StateFlags.Flag30 | StateFlags.Flag31 | StateFlags.Flag32);
            }
        }

        /// <summary>
        /// Same scheme for the IsDirty bit; clearing it keeps IsQueued, IsFaulted, IsCached and the
        /// rest.
        /// </summary>
        public bool IsDirty {
            get {
                var upToDate = EnsureCurrent();
                return (Flags & StateFlags.IsDirty) != 0;
            }
            set {
                if (!IsReady) throw new InvalidOperationException(StringTable.GetString(7251));
                if (value) Flags |= StateFlags.IsDirty;
                else Flags &= (StateFlags.Flag01 | StateFlags.IsQueued | StateFlags.IsFaulted | StateFlags.Flag04 | StateFlags.Flag05 | StateFlags.Flag06 | StateFlags.Flag07 | StateFlags.Flag08 | StateFlags.Flag09 | StateFlags.Flag10 | StateFlags.Flag11 | StateFlags.Flag12 | StateFlags.Flag14 | StateFlags.Flag15 | StateFlags.Flag16 | StateFlags.Flag17 | StateFlags.IsCached | StateFlags.IsStale | StateFlags.Flag20 | StateFlags.Flag21 | StateFlags.IsLoading | StateFlags.Flag23 | StateFlags.Flag24 | StateFlags.IsPinned | StateFlags.Flag26 | StateFlags.Flag27 | StateFlags.Flag28 | StateFlags.Flag29 | StateFlags.Flag30 | StateFlags.Flag31 | StateFlags.Flag32);
            }
        }

        /// <summary>
        /// Same scheme for the IsCached bit.
        /// </summary>
        public bool IsCached {
            get {
                var upToDate = EnsureCurrent();
                return (Flags & StateFlags.IsCached) != 0;
            }
            set {
                if (!IsReady) throw new InvalidOperationException(StringTable.GetString(7251));
                if (value) Flags |= StateFlags.IsCached;
                else Flags &= (StateFlags.Flag01 | StateFlags.IsQueued | StateFlags.IsFaulted | StateFlags.Flag04 | StateFlags.Flag05 | StateFlags.Flag06 | StateFlags.Flag07 | StateFlags.Flag08 | StateFlags.Flag09 | StateFlags.Flag10 | StateFlags.Flag11 | StateFlags.Flag12 | StateFlags.IsDirty | StateFlags.Flag14 | StateFlags.Flag15 | StateFlags.Flag16 | StateFlags.Flag17 | StateFlags.IsStale | StateFlags.Flag20 | StateFlags.Flag21 | StateFlags.IsLoading | StateFlags.Flag23 | StateFlags.Flag24 | StateFlags.IsPinned | StateFlags.Flag26 | StateFlags.Flag27 | StateFlags.Flag28 | StateFlags.Flag29 | StateFlags.Flag30 | StateFlags.Flag31 | StateFlags.Flag32);
            }
        }

        /// <summary>
        /// Same scheme for the IsStale bit.
        /// </summary>
        public bool IsStale {
            get {
                // This getter does not store the EnsureCurrent result, but the flag is still read
                // only after the call returns.
                EnsureCurrent();
                return (Flags & StateFlags.IsStale) != 0;
            }
            set {
                if (!IsReady) throw new InvalidOperationException(StringTable.GetString(7251));
                if (value) Flags |= StateFlags.IsStale;
                else Flags &= (StateFlags.Flag01 | StateFlags.IsQueued | StateFlags.IsFaulted | StateFlags.Flag04 | StateFlags.Flag05 | StateFlags.Flag06 | StateFlags.Flag07 | StateFlags.Flag08 | StateFlags.Flag09 | StateFlags.Flag10 | StateFlags.Flag11 | StateFlags.Flag12 | StateFlags.IsDirty | StateFlags.Flag14 | StateFlags.Flag15 | StateFlags.Flag16 | StateFlags.Flag17 | StateFlags.IsCached | StateFlags.Flag20 | StateFlags.Flag21 | StateFlags.IsLoading | StateFlags.Flag23 | StateFlags.Flag24 | StateFlags.IsPinned | StateFlags.Flag26 | StateFlags.Flag27 | StateFlags.Flag28 | StateFlags.Flag29 | StateFlags.Flag30 | StateFlags.Flag31 | StateFlags.Flag32);
            }
        }

        /// <summary>
        /// Same scheme for the IsLoading bit.
        /// </summary>
        public bool IsLoading {
            get {
                var upToDate = EnsureCurrent();
                return (Flags & StateFlags.IsLoading) != 0;
            }
            set {
                if (!IsReady) throw new InvalidOperationException(StringTable.GetString(7251));
                if (value) Flags |= StateFlags.IsLoading;
                else Flags &= (StateFlags.Flag01 | StateFlags.IsQueued | StateFlags.IsFaulted | StateFlags.Flag04 | StateFlags.Flag05 | StateFlags.Flag06 | StateFlags.Flag07 | StateFlags.Flag08 | StateFlags.Flag09 | StateFlags.Flag10 | StateFlags.Flag11 | StateFlags.Flag12 | StateFlags.IsDirty | StateFlags.Flag14 | StateFlags.Flag15 | StateFlags.Flag16 | StateFlags.Flag17 | StateFlags.IsCached | StateFlags.IsStale | StateFlags.Flag20 | StateFlags.Flag21 | StateFlags.Flag23 | StateFlags.Flag24 | StateFlags.IsPinned | StateFlags.Flag26 | StateFlags.Flag27 | StateFlags.Flag28 | StateFlags.Flag29 | StateFlags.Flag30 | StateFlags.Flag31 | StateFlags.Flag32);
            }
        }

        /// <summary>
        /// Returns false as soon as either field checked by CodecHelper.IsNullOrEmpty is null or
        /// empty, without calling LicenseCrypto; otherwise the result is whatever VerifyLicense
        /// reports for this instance and c50f04f14b6bd344b8762b95acb18c0f9.
        /// </summary>
        internal bool IsLicenseValid() {
            if (CodecHelper.IsNullOrEmpty(ce872d19e20fb8caafbdd4628f7feb685) || CodecHelper.IsNullOrEmpty(cd1c196683dd6546b011af2a7ddf587d9)) return false;
            return LicenseCrypto.VerifyLicense(this, c50f04f14b6bd344b8762b95acb18c0f9);
        }

        /// <summary>
        /// Runs the teardown through Dispose(true), then tells the garbage collector not to run a
        /// finalizer for this object.
        /// </summary>
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Teardown happens only when disposing is true and the state field is not
        /// CacheState.Disposed; a call with false does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            // Any exception from a step is caught and discarded, so the steps after it do not run
            // and the caller sees no error.
            try {
                if (disposing)
                    if (cb5489ef1d691e07dfd686a90707bc2e8 != CacheState.Disposed) {
                        // Entries are cleared first, then resources, handlers, worker, monitor and
                        // storage are shut down in this order.
                        ClearEntries(true);

                        ReleaseResources();
                        DetachHandlers();
                        StopWorker();
                        StopMonitor(true);
                        CloseStorage();
                    }
            }
            catch { }
        }

    }
}
