/*
 * Installs a thread-level window-message hook for the thread that called InstallHook, and forwards
 * each hooked message to an IDropDownContainer. The hook is on when Hooked is set to true and off
 * when Hooked is set to false, when Suspended is set to true, or when Release is called. The
 * native hook calls a WeakHookTarget, which holds this object only weakly. HookCallback decodes
 * the message and passes it to ProcessMessage. ProcessMessage ignores windows of other processes,
 * guards against re-entry, and lets the handler swallow the message.
 */
using System;
namespace Support {
    internal class ControlMessageHook {
        public ControlMessageHook(System.Windows.Forms.Control control, 
            IDropDownContainer handler) {
            this.control = control;
            this.handler = handler;
        }

        public void Release() {
            this.UninstallHook();
        }

        /// <summary>
        /// Installs the hook
        /// </summary>
        private void InstallHook() {
            GC.KeepAlive(this);

            // The early return keeps a second call from registering another hook and overwriting
            // hookProcHandle, which would leave the first GCHandle never freed.
            lock(this) {
                if (this.hookHandle != System.IntPtr.Zero) {
                    return;
                }

                // The process id is looked up once from the control's window and then cached.
                if (ProcessId == 0) {
                    global::RenbeTra.SmartFieldPackEditor.Win32Calls.GetWindowThreadProcessId(new System.Runtime.InteropServices.HandleRef(control, control.Handle), out this.ProcessId);
                }

                // The native hook refers only to this weak wrapper, so an installed hook does not
                // keep this object alive; once it is collected, InvokeHook returns zero.
                WeakHookTarget target = new WeakHookTarget(this);
                global::RenbeTra.SmartFieldPackEditor.Win32Calls.HookProc hookProc = new global::RenbeTra.SmartFieldPackEditor.Win32Calls.HookProc(target.InvokeHook);

                // Native code holds a pointer to the delegate, so the GCHandle keeps the delegate
                // from being collected until UninstallHook frees it.
                hookProcHandle = System.Runtime.InteropServices.GCHandle.Alloc(hookProc);
                // Hook id 4 is WH_CALLWNDPROC, which is why lParam is read as a CWPSTRUCT. With no
                // module and the current thread id, only messages sent to windows of this thread
                // are seen.
                this.hookHandle = global::RenbeTra.SmartFieldPackEditor.Win32Calls.SetWindowsHookEx(4, hookProc, System.IntPtr.Zero, global::RenbeTra.SmartFieldPackEditor.Win32Calls.GetCurrentThreadId());
            }
        }

        /// <summary>
        /// The callback for the message hook
        /// </summary>
        private System.IntPtr HookCallback(int code, System.IntPtr wParam, System.IntPtr lParam) {
            GC.KeepAlive(this);

            // A negative code must be passed straight to the next hook without processing.
            if (code >= 0) {
                global::RenbeTra.SmartFieldPackEditor.Win32Calls.CWPSTRUCT message = (global::RenbeTra.SmartFieldPackEditor.Win32Calls.CWPSTRUCT) System.Runtime.InteropServices.Marshal.PtrToStructure(lParam, typeof (global::RenbeTra.SmartFieldPackEditor.Win32Calls.CWPSTRUCT));

                if (this.ProcessMessage(message.hwnd, message.message, message.wParam, message.lParam)) {
                    // A swallowed message returns 1 and skips CallNextHookEx.
                    return new System.IntPtr(1);
                }
            }

            return global::RenbeTra.SmartFieldPackEditor.Win32Calls.CallNextHookEx(new System.Runtime.InteropServices.HandleRef(this, hookHandle), code, wParam, lParam);
        }

        /// <summary>
        /// Passes a message to the handler
        /// </summary>
        /// <returns>whether the message has been hooked</returns>
        private bool ProcessMessage(System.IntPtr hwnd, uint msg, System.IntPtr wParam, System.IntPtr lParam) {
            // While the handler runs, messages it causes are not passed to it again; they fall
            // through to the next hook.
            if (!this.processing) {
                int processId;
                global::RenbeTra.SmartFieldPackEditor.Win32Calls.GetWindowThreadProcessId(new System.Runtime.InteropServices.HandleRef(null, hwnd), out processId);
                // A message for a window of another process turns the hook off through the Hooked
                // setter.
                if (processId != this.ProcessId) {
                    Hooked = false;
                    return false;
                }

                try {
                    this.processing = true;

                    // Control.FromHandle gives null for a window that is not a WinForms control,
                    // so the handler can receive a null control.
                    if (handler.OnMessageHooked(System.Windows.Forms.Control.FromHandle(hwnd), msg, wParam, lParam)) {
                        return true;
                    }
                } finally {
                    // The flag is reset even when the handler throws; the exception then reaches
                    // InvokeHook, which swallows it.
                    this.processing = false;
                }
            }

            return false;
        }

        /// <summary>
        /// Uninstalls the hook
        /// </summary>
        private void UninstallHook() {
            GC.KeepAlive(this);

            lock(this) {
                if (this.hookHandle != System.IntPtr.Zero) {
                    global::RenbeTra.SmartFieldPackEditor.Win32Calls.UnhookWindowsHookEx(new System.Runtime.InteropServices.HandleRef(this, this.hookHandle));

                    // The delegate handle is freed only after unhooking, so native code never
                    // calls a freed delegate.
                    this.hookProcHandle.Free();
                    this.hookHandle = System.IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// Setting true uninstalls at once and stops Hooked = true from installing; setting false
        /// does not reinstall.
        /// </summary>
        public bool Suspended {
            get {
                return this.suspended;
            }

            set {
                this.suspended = value;
                if (value) {
                    this.UninstallHook();
                }
            }
        }

        public virtual bool Hooked {
            get {
                GC.KeepAlive(this);
                return this.hookHandle != System.IntPtr.Zero;
            }

            // True installs unless suspended; every other case uninstalls.
            set {
                if (value) {
                    if (!this.suspended) {
                        this.InstallHook();
                        return;
                    }
                }

                this.UninstallHook();
            }
        }

        private System.Windows.Forms.Control control;
        private IDropDownContainer handler;
        private bool suspended = false;
        private System.Runtime.InteropServices.GCHandle hookProcHandle;
        private bool processing = false;

        /// <summary>
        /// Zero means not yet looked up; it is set on first install and compared in ProcessMessage.
        /// </summary>
        internal int ProcessId;
        private System.IntPtr hookHandle     = System.IntPtr.Zero;

        private class WeakHookTarget {
            public WeakHookTarget(ControlMessageHook hook) {
                this.TargetReference = new System.WeakReference(hook, false);
            }

            /// <summary>
            /// Returns zero when the target was collected or the callback threw.
            /// </summary>
            public virtual System.IntPtr InvokeHook(int code, System.IntPtr wParam, System.IntPtr lParam) {
                // we must make sure that we handle exceptions, because if we pass them to the user the application would crash
                System.IntPtr result = System.IntPtr.Zero;
                try {
                    ControlMessageHook hook = (ControlMessageHook) this.TargetReference.Target;
                    if (hook != null) {
                        result = hook.HookCallback(code, wParam, lParam);
                    }
                } catch {
                }

                return result;
            }

            internal System.WeakReference TargetReference;
        }
    }
}
