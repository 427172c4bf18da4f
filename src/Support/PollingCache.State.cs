using System;
using System.Collections;
using System.IO;
using System.Threading;

namespace Support {
    /// <summary>
    /// The licence context: the licence under test, the public key it must be signed for, and the
    /// statuses FieldPackEditor.GetLicense reads. It polls the licence file beside the library.
    /// </summary>
    internal partial class PollingCache {
        private enum CacheState {
            Created = 1,
            Loaded,
            Disposed,
        }

        /// <summary>
        /// Flag01 to Flag32 are bits 0 to 31, the positions the clearing masks name; the flags past
        /// bit 31 stay outside every mask.
        /// </summary>
        [Flags]
        private enum StateFlags : ulong {
            Flag01 = 1UL << 0, IsQueued = 1UL << 1, IsFaulted = 1UL << 2, Flag04 = 1UL << 3,
            Flag05 = 1UL << 4, Flag06 = 1UL << 5, Flag07 = 1UL << 6, Flag08 = 1UL << 7,
            Flag09 = 1UL << 8, Flag10 = 1UL << 9, Flag11 = 1UL << 10, Flag12 = 1UL << 11,
            IsDirty = 1UL << 12, Flag14 = 1UL << 13, Flag15 = 1UL << 14, Flag16 = 1UL << 15,
            Flag17 = 1UL << 16, IsCached = 1UL << 17, IsStale = 1UL << 18, Flag20 = 1UL << 19,
            Flag21 = 1UL << 20, IsLoading = 1UL << 21, Flag23 = 1UL << 22, Flag24 = 1UL << 23,
            IsPinned = 1UL << 24, Flag26 = 1UL << 25, Flag27 = 1UL << 26, Flag28 = 1UL << 27,
            Flag29 = 1UL << 28, Flag30 = 1UL << 29, Flag31 = 1UL << 30, Flag32 = 1UL << 31,
            Available = 1UL << 32, Refreshing = 1UL << 33, Active = 1UL << 34,
        }

        [Flags]
        private enum ConfigFlags {
            AutoRefresh = 1,
            HasContent = 2,
            HasDeadline = 4,
        }

        /// <summary>
        /// Values kept by SetValue; Save writes them to the storage stream when one is attached.
        /// </summary>
        private sealed class StateStore {
            private readonly PollingCache owner;
            internal readonly Hashtable Values = new Hashtable();

            internal StateStore(PollingCache owner) {
                this.owner = owner;
            }

            internal void Save() {
                if (owner.storage == null) return;
                owner.storage.SetLength(0);
                new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(new InvertingStream(owner.storage), Values);
                owner.storage.Flush();
            }
        }

        private CacheState cb5489ef1d691e07dfd686a90707bc2e8 = CacheState.Created;
        private StateFlags Flags;
        private ConfigFlags Config;
        private int IntervalMinutes;
        private DateTime deadline = DateTime.MaxValue;
        private byte[] ContentBytes;
        private readonly StateStore State;
        private Stream storage;
        private PollEventHandler pollHandler;
        private EventHandler changedHandler;
        private EventWaitHandle stopSignal;
        private EventWaitHandle wakeSignal;
        private Thread workerThread;
        private Thread monitorThread;

        // The licence text under test, and the public key text it must be signed for.
        private string ce872d19e20fb8caafbdd4628f7feb685;
        private readonly string cd1c196683dd6546b011af2a7ddf587d9;
        private byte[] licenseData;
        private string licensedMachine;

        internal LicenseStatus eStatus;
        internal string eMessage;
        internal LicenseStatus eValidationStatus;

        /// <summary>
        /// Only stores its arguments; the public key (base64 of a public key blob) is decoded on use.
        /// </summary>
        internal PollingCache(LicenseStatus status, string message, string publicKey) {
            eStatus = status;
            eValidationStatus = status;
            eMessage = message;
            cd1c196683dd6546b011af2a7ddf587d9 = publicKey;
            State = new StateStore(this);
        }

        private byte[] c50f04f14b6bd344b8762b95acb18c0f9 {
            get { return Convert.FromBase64String(cd1c196683dd6546b011af2a7ddf587d9); }
        }

        internal string licenseCode {
            get { return ce872d19e20fb8caafbdd4628f7feb685; }
            set { ce872d19e20fb8caafbdd4628f7feb685 = value; }
        }

        internal string LicenseKey {
            get { return ce872d19e20fb8caafbdd4628f7feb685; }
        }

        // The licence file: the library's file name with the .lic extension, beside it.
        private static string LicenseFilePath {
            get {
                string location = typeof(PollingCache).Assembly.Location;
                return location.Length == 0 ? null : Path.ChangeExtension(location, ".lic");
            }
        }

        /// <summary>
        /// When the licence file holds text, it becomes the licence under test.
        /// </summary>
        internal bool PrecheckLicenseFile() {
            try {
                string path = LicenseFilePath;
                if (path == null || !File.Exists(path)) return false;
                string text = File.ReadAllText(path).Trim();
                if (text.Length == 0) return false;
                licenseCode = text;
                return true;
            }
            catch (IOException) { return false; }
            catch (UnauthorizedAccessException) { return false; }
        }

        /// <summary>
        /// True when the licence was accepted on another machine than this one.
        /// </summary>
        internal bool SystemChanged() {
            return licensedMachine != null && licensedMachine != Environment.MachineName;
        }

        /// <summary>
        /// Checks the licence file again; any error counts as not valid. The status is left to the
        /// next activation.
        /// </summary>
        internal bool RevalidateLicense(LicenseChallenge challenge) {
            if (challenge == null) throw new ArgumentNullException(nameof(challenge));
            try {
                return PrecheckLicenseFile() && IsLicenseValid();
            }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// Keeps the data of an accepted licence and marks the licence as provided. The flag is written
        /// directly, since the guarded setter refuses writes before the cache is loaded.
        /// </summary>
        internal void SetData(byte[] data) {
            licenseData = data;
            licensedMachine = Environment.MachineName;
            Flags |= StateFlags.IsQueued;
        }

        private bool IsReady {
            get { return cb5489ef1d691e07dfd686a90707bc2e8 == CacheState.Loaded; }
        }

        private bool EnsureLoaded() {
            if (cb5489ef1d691e07dfd686a90707bc2e8 == CacheState.Created) cb5489ef1d691e07dfd686a90707bc2e8 = CacheState.Loaded;
            return cb5489ef1d691e07dfd686a90707bc2e8 == CacheState.Loaded;
        }

        private bool EnsureCurrent() {
            if (!EnsureLoaded()) return false;
            if ((Flags & StateFlags.IsStale) != 0) return RefreshContent();
            return true;
        }

        private byte[] ReadContent() {
            return File.ReadAllBytes(LicenseFilePath);
        }

        private bool RefreshContent() {
            try {
                byte[] content = ReadContent();
                ContentBytes = content.Length == 0 ? null : content;
                if (ContentBytes == null) Config &= ~ConfigFlags.HasContent;
                else Config |= ConfigFlags.HasContent;
                Flags &= ~StateFlags.IsStale;
                return true;
            }
            catch (Exception) { return false; }
        }

        private void ExpireContent() {
            ContentBytes = null;
            Config &= ~ConfigFlags.HasContent;
            Flags |= StateFlags.IsStale;
        }

        private void ClearEntries(bool disposing) {
            if (disposing) State.Values.Clear();
        }

        private void ReleaseResources() {
            ContentBytes = null;
            Config &= ~ConfigFlags.HasContent;
        }

        private void DetachHandlers() {
            pollHandler = null;
            changedHandler = null;
        }

        private void CloseStorage() {
            if (storage != null) {
                storage.Close();
                storage = null;
            }
            cb5489ef1d691e07dfd686a90707bc2e8 = CacheState.Disposed;
        }
    }
}
