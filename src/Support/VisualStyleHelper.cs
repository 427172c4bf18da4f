/*
 * Wraps the native uxtheme API so controls can draw themed parts and read theme colors, metrics,
 * file names, margins, content rectangles and part sizes. Each VisualStyleHelper value packs a
 * part id, a class-name index and an optional sub-app-name index into one int. The indices pick
 * strings from two shared static lists, which SetString can extend. The drawing and query methods
 * check AreThemesActive, which runs EnsureInitialized, then open a ThemeHandle from the packed
 * value, call the native function and fall back to a fixed result on failure. Class-only handles
 * are cached per class index and closed by ResetState, which a hidden window runs when the theme
 * changes.
 */
namespace Support {
    using System;
    using System.Collections;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Windows.Forms;
    using System.Windows.Forms.VisualStyles;

    /// <summary>
    /// A value type whose only instance state is m_ThemeClassDef. Copies are independent, but the
    /// string lists and handle cache they index into are static and shared.
    /// </summary>
    internal struct VisualStyleHelper {
		/// <summary>
		/// Bit layout of m_ThemeClassDef: bits 0-7 hold the part id, bits 8-23 the class index and
		/// bits 24-31 the sub-app index. Both indices are 1-based, and 0 means none. For example,
		/// 0x02000503 gives part 3, class index 5 (s_classNames[4]) and sub-app index 2
		/// (s_appNames[1]).
		/// </summary>
		private const int THEMECLASSDEF_PARTMASK = 0x000000ff;
		private const int THEMECLASSDEF_CLASSSHIFT = 8;
		private const int THEMECLASSDEF_CLASSMASK = 0x0000ffff;
		private const int THEMECLASSDEF_SUBAPPSHIFT = 24;
		private const int THEMECLASSDEF_SUBAPPMASK = 0xff;
		/// <summary>
		/// Length of the s_classNames prefix that SetString binary-searches before it falls back to
		/// a linear search from this position.
		/// </summary>
		private const int CLASSNAME_COUNT = 25;
		private const int SUBAPPNAME_COUNT = 15;
		private const int TMT_TEXTCOLOR = 3803;

		/// <summary>
		/// Set only once EnsureInitialized has run inside a message loop. ResetState clears it so
		/// the next call re-queries the version and theme state.
		/// </summary>
		private static bool _isVerified;
		private static bool _isSupported;
		private static bool _isPlatformSupported;
		private static Version _comCtlVersion;

        /// <summary>
        /// Window whose handle every cached class-only theme handle is opened on.
        /// </summary>
        private static Control s_cachedThemeControl;
        /// <summary>
        /// Window used for uncached handles and as the target of SetWindowTheme when a sub-app name
        /// is in use. A non-null value also marks the hidden controls as already created.
        /// </summary>
        private static Control UxThemeControl;
        private static Control s_themeChangeWatcher;

        int m_ThemeClassDef;
		static ArrayList s_classNames;

		static ArrayList s_appNames;

        /// <summary>
        /// One slot per class name in the list as first built, indexed by class index minus one. A
        /// zero handle in a slot means it has not been opened yet.
        /// </summary>
        private static ThemeHandle[] cachedRenderers;

		public VisualStyleHelper(int themeClassDef) {
			m_ThemeClassDef = themeClassDef;
		}

		/// <summary>
		/// Fills both lists in a fixed order. An entry's position plus one is the index stored in
		/// m_ThemeClassDef, so reordering them changes the meaning of every existing packed value.
		/// </summary>
		static VisualStyleHelper() {
			s_classNames = new ArrayList();
			s_classNames.Add(StringTable.GetString(4098));
			s_classNames.Add(StringTable.GetString(4111));
			s_classNames.Add(StringTable.GetString(4122));
			s_classNames.Add(StringTable.GetString(4139));
			s_classNames.Add(StringTable.GetString(4148));
			s_classNames.Add(StringTable.GetString(4171));
			s_classNames.Add(StringTable.GetString(4184));
			s_classNames.Add(StringTable.GetString(4201));
			s_classNames.Add(StringTable.GetString(4210));
			s_classNames.Add(StringTable.GetString(4227));
			s_classNames.Add(StringTable.GetString(4236));
			s_classNames.Add(StringTable.GetString(4253));
			s_classNames.Add(StringTable.GetString(4264));
			s_classNames.Add(StringTable.GetString(4283));
			s_classNames.Add(StringTable.GetString(4292));
			s_classNames.Add(StringTable.GetString(4313));
			s_classNames.Add(StringTable.GetString(4326));
			s_classNames.Add(StringTable.GetString(4333));
			s_classNames.Add(StringTable.GetString(4350));
			s_classNames.Add(StringTable.GetString(4365));
			s_classNames.Add(StringTable.GetString(4380));
			s_classNames.Add(StringTable.GetString(4395));
			s_classNames.Add(StringTable.GetString(4412));
			s_classNames.Add(StringTable.GetString(4433));
			s_classNames.Add(StringTable.GetString(4450));
			s_classNames.Add(StringTable.GetString(4463));

			s_appNames = new ArrayList();
			s_appNames.Add(StringTable.GetString(4148));
			s_appNames.Add(StringTable.GetString(4484));
			s_appNames.Add(StringTable.GetString(4503));
			s_appNames.Add(StringTable.GetString(4514));
			s_appNames.Add(StringTable.GetString(4333));
			s_appNames.Add(StringTable.GetString(4533));
			s_appNames.Add(StringTable.GetString(4568));
			s_appNames.Add(StringTable.GetString(4350));
			s_appNames.Add(StringTable.GetString(4593));
			s_appNames.Add(StringTable.GetString(4412));
			s_appNames.Add(StringTable.GetString(4616));
			s_appNames.Add(StringTable.GetString(4647));
			s_appNames.Add(StringTable.GetString(4686));
			s_appNames.Add(StringTable.GetString(4715));
			s_appNames.Add(StringTable.GetString(4752));

			// Sized before SetString can append anything, so class names added later get indices
			// past the array and are never cached.
			cachedRenderers = new ThemeHandle[s_classNames.Count];
		}

        /// <summary>
        /// Without a message loop the _isVerified block is skipped and retried on each call. The
        /// theme-change watcher is still created on the first call either way.
        /// </summary>
        private static void EnsureInitialized() {
			if (!_isVerified) {
				if (System.Windows.Forms.Application.MessageLoop) {	// If the app doesn't use a message loop, don't create a control - We would leak native ctrl handles.
					_comCtlVersion = MarshalVersion();

					_isSupported = OSFeature.Feature.IsPresent(OSFeature.Themes);

					// _isPlatformSupported stays false unless the common controls major version is
					// at least 6.
					if (_comCtlVersion.Major >= 6) {
						_isPlatformSupported = NativeMethods.UxTheme.IsThemeActive();
					}

					// The hidden controls are created once and kept across ResetState, because
					// only _isVerified and the version are cleared there.
					if (UxThemeControl == null) {
						s_cachedThemeControl = new HiddenControl();
						UxThemeControl = new HiddenControl();
					}

					_isVerified = true;
				}
			}
			if (s_themeChangeWatcher == null) {
				s_themeChangeWatcher = new ThemeChangeWatcher();
			}
		}

        /// <summary>
        /// DllGetVersion needs Size set before the call. The returned status is not checked, so a
        /// failed call yields whatever the zeroed struct holds.
        /// </summary>
        static Version MarshalVersion() {
			NativeMethods.ComCtlVersionInfo info = new NativeMethods.ComCtlVersionInfo();
			info.Size = Marshal.SizeOf(typeof(NativeMethods.ComCtlVersionInfo));
			int hr = NativeMethods.DllGetVersion(ref info);
			return new Version(info.MajorVersion, info.MinorVersion, info.BuildNumber);
		}

        /// <summary>
        /// Gates all the drawing and query methods that check it. When it is false they return
        /// their fallback result without opening a theme handle.
        /// </summary>
        public static bool AreThemesActive {
			get {
				EnsureInitialized();
				return _isSupported;
			}
		}

        /// <summary>
        /// Returns false while _comCtlVersion is null, which happens before verification inside a
        /// message loop and after ResetState.
        /// </summary>
        public static bool IsVisualStyleEnabled {
			get {
				EnsureInitialized();
				if (_comCtlVersion == null || _comCtlVersion.Major < 6) {
					return false;
				}
				if (_isPlatformSupported) {
					return IsAppThemed();
				}
				
				return false;
			}
		}

		private static bool IsAppThemed() {
			return NativeMethods.UxTheme.IsAppThemed();
		}

		/// <summary>
		/// Does not run EnsureInitialized, so it can return null.
		/// </summary>
		public static Version ComCtlVersion {
			get {
				return _comCtlVersion;
			}
		}

        /// <summary>
        /// Closing the cached handles and replacing the array forces every cached handle to reopen
        /// on the next use.
        /// </summary>
        public static void ResetState() {
			// Clearing the version makes IsVisualStyleEnabled report false until the next
			// EnsureInitialized call re-queries it.
			_isVerified = false;
			_comCtlVersion = null;
			// Only slots that were actually opened hold a nonzero handle, so unopened ones are
			// skipped.
			foreach (ThemeHandle cached in cachedRenderers) {
				if (cached.IsValid) {
					NativeMethods.UxTheme.CloseThemeData(cached.Handle);
				}
			}
			cachedRenderers = new ThemeHandle[s_classNames.Count];
		}

        /// <summary>
        /// Color.Equals also compares named and known-color identity. A BackColor with the same
        /// ARGB value but not built from SystemColors.Control therefore counts as non-default.
        /// </summary>
        public static bool HasDefaultBackground(Control control) {
			if (control.BackgroundImage != null) {
				return false;
			}

			Color backColor = control.BackColor;
			if (! backColor.Equals(SystemColors.Control)) {
				return false;
			}

			return true;
		}

        public static void DrawParentBackground(Control control, PaintEventArgs e) {
			if (!AreThemesActive) {
				// Do Nothing
				return;
			}

			IntPtr hdc = IntPtr.Zero;

			try {
				// The device context is released in finally so the Graphics stays usable even if
				// the native draw throws.
				hdc = e.Graphics.GetHdc();
				DrawParentBackground(control, hdc, e.ClipRectangle);
			}
			finally {
				e.Graphics.ReleaseHdc(hdc);
			}
		}

        /// <summary>
        /// Unlike the PaintEventArgs overload, this one does not check AreThemesActive and calls
        /// the native function directly.
        /// </summary>
        public static void DrawParentBackground(Control control, IntPtr hdc, Rectangle bounds) {
			NativeMethods.NativeRect rect = new NativeMethods.NativeRect(bounds);
			NativeMethods.UxTheme.DrawThemeParentBackground(control.Handle, hdc, ref rect);
		}

		/// <summary>
		/// Extracts a 1-based index from the packed value. For example, a class field of 3 returns
		/// strings[2]. A value of 0, or one above strings.Count, returns null.
		/// </summary>
		private string GetString(ArrayList strings, int shift, int mask) {
			int stringIndex = (m_ThemeClassDef >> shift) & mask;

			if (stringIndex > 0 && stringIndex <= strings.Count) {
				return strings[stringIndex - 1] as string;
			}

			return null;
		}

		/// <summary>
		/// A null value clears the field to 0 (none). Otherwise the field is set to the position of
		/// the string in the list plus one, and the other bits are left unchanged.
		/// </summary>
		private void SetString(ArrayList strings, int maxIndex, int shift, int mask, string value) {
			if (value == null) {
				this.m_ThemeClassDef &= ~( mask << shift);
				return;
			}

			// Binary search needs the first maxIndex entries to be in ascending order under the
			// default comparer. A negative result means not found in that prefix.
			int index = strings.BinarySearch(0, maxIndex, value, null);

			if (index < 0) {
				// Strings appended by earlier calls sit after maxIndex, so a linear search from
				// there finds them before anything is added again.
				index = strings.IndexOf(value, maxIndex);

				if (index < 0) {
					// Appends to the shared static list, so the new name stays available to every
					// instance for the life of the process.
					index = strings.Add(value);
				}
			}

			// Example: index 4 stored in the class field with shift 8 writes 5 << 8 (0x500) after
			// clearing bits 8-23. An index too large for the mask spills into the bits above the
			// field.
			m_ThemeClassDef = (((index + 1) << shift) | (m_ThemeClassDef & ~(mask << shift)));
		}

		public String SubAppName {
			get {
				return GetString(s_appNames, THEMECLASSDEF_SUBAPPSHIFT, THEMECLASSDEF_SUBAPPMASK);
			}

			set {
				SetString(s_appNames, SUBAPPNAME_COUNT, THEMECLASSDEF_SUBAPPSHIFT, THEMECLASSDEF_SUBAPPMASK, value);
			}
		}

		public String ClassList {
			get {
				return GetString(s_classNames, THEMECLASSDEF_CLASSSHIFT, THEMECLASSDEF_CLASSMASK);
			}

			set {
				SetString(s_classNames, CLASSNAME_COUNT, THEMECLASSDEF_CLASSSHIFT, THEMECLASSDEF_CLASSMASK, value);
			}
		}

		public int PartId {
			get {
				return m_ThemeClassDef & THEMECLASSDEF_PARTMASK;
			}

			set {
				// Only the low 8 bits of the new value are kept. For example, setting 0x105 stores
				// part 5.
				m_ThemeClassDef = (m_ThemeClassDef & ~THEMECLASSDEF_PARTMASK) | (value & THEMECLASSDEF_PARTMASK);
			}
		}

        public void DrawBackground(Graphics g, int state, Rectangle bounds) {
			DrawBackground(g, state, bounds, bounds);
		}

        public void DrawBackground(Graphics g, int state, Rectangle bounds, Rectangle cliprectangle) {
			if (!AreThemesActive) {
				// Do Nothing
				return;
			}

			IntPtr hdc = IntPtr.Zero;

			try {
				// hdc is assigned inside the call so the finally block can release it only if
				// GetHdc succeeded.
				DrawBackgroundInternal((hdc = g.GetHdc()), state, bounds, cliprectangle);
			}
			finally {
				if (hdc != IntPtr.Zero) {
					g.ReleaseHdc(hdc);
				}
			}
		}

        public void DrawBackground(IntPtr hdc, int state, Rectangle bounds, Rectangle cliprectangle) {
			if (!AreThemesActive) {
				// Do Nothing
				return;
			}

			DrawBackgroundInternal(hdc, state, bounds, cliprectangle);
		}

        /// <summary>
        /// Opens or borrows a handle for the current class and sub-app, and draws only if the open
        /// returned a nonzero handle.
        /// </summary>
        private void DrawBackgroundInternal(IntPtr hdc, int state, Rectangle bounds, Rectangle cliprectangle) {
			using (ThemeHandle handle = new ThemeHandle(this)) {
				if (handle.IsValid) {
					NativeMethods.NativeRect rectB = new NativeMethods.NativeRect(bounds);
					NativeMethods.NativeRect rectC = new NativeMethods.NativeRect(cliprectangle);
					NativeMethods.UxTheme.DrawThemeBackground(handle.Handle, hdc, PartId, state, ref rectB, ref rectC);
				}
			}
		}

        public void DrawBackground(IntPtr hdc, int state, Rectangle bounds, Rectangle cliprectangle, DrawFlags options) {
			if (!AreThemesActive) {
				// Do Nothing
				return;
			}

			using (ThemeHandle handle = new ThemeHandle(this)) {
				if (handle.IsValid) {
					NativeMethods.NativePoint pOld;
					// With this flag set, both rectangles are shifted by twice the DC's window
					// origin and the flag is removed before the native call. For example, origin
					// (3,4) shifts them by (6,8).
					if ((options & DrawFlags.DTBG_OMITBORDER) == DrawFlags.DTBG_OMITBORDER) {
						NativeMethods.GetWindowOrgEx(hdc, out pOld);
						bounds.Offset(pOld.X * 2, pOld.Y * 2);
						cliprectangle.Offset(pOld.X * 2, pOld.Y * 2);
						options &= ~DrawFlags.DTBG_OMITBORDER;
					}
					NativeMethods.NativeRect rectB = new NativeMethods.NativeRect(bounds);
					NativeMethods.ThemeBackgroundInfo opts = new NativeMethods.ThemeBackgroundInfo();
					// The native call reads the struct size from Size, so it must be filled in
					// before the call.
					opts.Size = Marshal.SizeOf(typeof(NativeMethods.ThemeBackgroundInfo));
					opts.Flags = (int)options;
					opts.ClipRect = new NativeMethods.NativeRect(cliprectangle);
					NativeMethods.UxTheme.DrawThemeBackgroundEx(handle.Handle, hdc, PartId, state, ref rectB, ref opts);
				}
			}
		}

        public void DrawText(IntPtr hdc, int state, Rectangle bounds, string text, bool grayed, TextFormatFlags flags) {
			if (!AreThemesActive) {
				// Do Nothing
				return;
			}
			// Empty or null text, or a zero DC, returns before any theme handle is opened.
			if (text == null || text.Length == 0 || hdc == IntPtr.Zero) {
				return;
			}
			using (ThemeHandle handle = new ThemeHandle(this)) {
				if (handle.IsValid) {
					NativeMethods.NativeRect rect = new NativeMethods.NativeRect(bounds);
					// The boolean is passed to the second flags parameter as 1 or 0.
					NativeMethods.UxTheme.DrawThemeText(handle.Handle, hdc, PartId, state, text, text.Length, (int)flags, grayed ? 1 : 0, ref rect);
				}
			}
		}

        public Color GetColor(int state, ColorProperty prop) {
			return GetColorInternal(state, (int)prop);
		}

        public Color GetTextColor(int state) {
			return GetColorInternal(state, TMT_TEXTCOLOR);
		}

		/// <summary>
		/// Color.Red is the result when themes are inactive, when the handle is invalid and when
		/// GetThemeColor does not return S_OK.
		/// </summary>
		private Color GetColorInternal(int state, int prop) {
			if (!AreThemesActive) {
				// Do Nothing
				return Color.Red;
			}

			int cRef;

			using (ThemeHandle handle = new ThemeHandle(this)) {
				if (handle.IsValid) {
					if (NativeMethods.UxTheme.GetThemeColor(handle.Handle, PartId, state, prop, out cRef) == 0x00000000) { //S_OK
						return ColorTranslator.FromWin32(cRef);
					}
				}

				// Reached from inside the using block, so the handle is still disposed before the
				// method returns.
				return Color.Red;
			}
		}

        public int GetMetric(int state, IntegerProperty prop) {
			if (!AreThemesActive) {
				// Do Nothing
				return 0;
			}
			using (ThemeHandle handle = new ThemeHandle(this)) {
				if (handle.IsValid) {
					int value;
					// No device context is passed, so the metric is not scaled to a particular DC.
					if (NativeMethods.UxTheme.GetThemeMetric(handle.Handle, IntPtr.Zero, PartId, state, (int)prop, out value) == 0x00000000) { //S_OK
						return value;
					}
				}
			}

			return 0;
		}

        public string GetFilename(int state, FilenameProperty prop) {
			if (!AreThemesActive) {
				// Do Nothing
				return null;
			}
			using (ThemeHandle handle = new ThemeHandle(this)) {
				if (handle.IsValid) {
					// The buffer holds 128 characters but 127 is passed as the limit, so at least
					// one trailing null remains for the IndexOf below to find.
					string name = new string('\0', 128);

					if (NativeMethods.UxTheme.GetThemeFilename(handle.Handle, PartId, state, (int)prop, name, 127) == 0x00000000) { //S_OK
						// Cuts the result at the first null. An empty file name therefore returns
						// an empty string, not null.
						return name.Substring(0, name.IndexOf('\0'));
					}
				}
			}
			return null;
		}

        public Rectangle GetMarginRectangle(int state, Rectangle bounds, MarginProperty prop) {
			if (!AreThemesActive) {
				// Do Nothing
				return bounds;
			}

			using (ThemeHandle handle = new ThemeHandle(this)) {
				if (handle.IsValid) {
					NativeMethods.NativeRect rectB = new NativeMethods.NativeRect(bounds);
					int[] margins = new int[4];
					if (NativeMethods.UxTheme.GetThemeMargins(handle.Handle, IntPtr.Zero, PartId, state, (int)prop, ref rectB, margins) == 0x00000000) {
						// The margins array is read as left, right, top, bottom. For example,
						// bounds (10,10,100,40) with margins {2,3,4,5} gives left 12, top 14,
						// right 107 and bottom 45.
						return Rectangle.FromLTRB(bounds.X + margins[0], bounds.Y + margins[2], bounds.Right - margins[1], bounds.Bottom - margins[3]);
					}
				}
			}

			return bounds;
		}

        public Rectangle GetBackgroundContentRect(IntPtr hdc, int state, Rectangle bounds) {
			if (!AreThemesActive) {
				// Do Nothing
				return bounds;
			}

			using (ThemeHandle handle = new ThemeHandle(this)) {
				if (handle.IsValid) {
					NativeMethods.NativeRect rectB = new NativeMethods.NativeRect(bounds);
					NativeMethods.NativeRect rect;
					if (NativeMethods.UxTheme.GetThemeBackgroundContentRect(handle.Handle, hdc, PartId, state, ref rectB, out rect) == 0x00000000) {
						// On success the native content rectangle replaces bounds. On failure
						// bounds comes back unchanged.
						return rect.ToRectangle();
					}
				}
			}

			return bounds;
		}

        public Size GetPartSize(IntPtr hdc, int state, ThemeSizeType type) {
			if (!AreThemesActive) {
				// Do Nothing
				return Size.Empty;
			}

			using (ThemeHandle handle = new ThemeHandle(this)) {
				if (handle.IsValid) {
					NativeMethods.NativePoint size;
					// The native point carries width in X and height in Y. Size.Empty is the
					// fallback.
					if (NativeMethods.UxTheme.GetThemePartSize(handle.Handle, hdc, PartId, state, IntPtr.Zero, type, out size) == 0x00000000) {
						return new Size(size.X, size.Y);
					}
				}
			}

			return Size.Empty;
		}

		/// <summary>
		/// Calls CreateControl during construction instead of waiting for Handle to be read on
		/// first use.
		/// </summary>
		private class HiddenControl : Control
		{
			public HiddenControl() {
				CreateControl();
			}
		}

		/// <summary>
		/// A hidden window that receives the theme-change message and clears cached state before
		/// normal processing continues.
		/// </summary>
		private class ThemeChangeWatcher : HiddenControl
		{
			protected override void WndProc(ref Message m) {
				if (m.Msg == 0x031A) {
					// WM_THEMECHANGED
					ResetState();
				}

				base.WndProc(ref m);
			}
		}

		/// <summary>
		/// Either borrows a handle from cachedRenderers, which Dispose leaves open for ResetState
		/// to close, or owns a freshly opened handle that Dispose closes.
		/// </summary>
		private struct ThemeHandle : IDisposable {
			private bool _isCached;
			/// <summary>
			/// Static, so it records the last sub-app name applied to UxThemeControl across all
			/// handles. It starts as null.
			/// </summary>
			private static string cachedName;
			private IntPtr handle;
			public ThemeHandle(VisualStyleHelper renderer) {
				// The sub-app field sits in the top bits, so any nonzero value after the shift
				// means a sub-app index is set.
				bool hasSubAppName = (renderer.m_ThemeClassDef >> THEMECLASSDEF_SUBAPPSHIFT) != 0;

				if (hasSubAppName) {
					String nameStr = renderer.SubAppName;
					// SetWindowTheme runs only when the name differs from the one last applied,
					// which avoids re-theming the window on every call.
					if (nameStr != cachedName) {
						NativeMethods.UxTheme.SetWindowTheme(UxThemeControl.Handle, cachedName = nameStr, null);
					}
				}

				if (!hasSubAppName) {
					int index = (renderer.m_ThemeClassDef >> THEMECLASSDEF_CLASSSHIFT) & THEMECLASSDEF_CLASSMASK;

					// Class indices beyond the array, such as names appended by SetString, skip
					// the cache and open an uncached handle below.
					if (index > 0 && index <= cachedRenderers.Length) {
						index--;

						ThemeHandle h = cachedRenderers[index];

						// A cached handle is opened lazily on s_cachedThemeControl. ResetState replaces
						// the array after a theme change, so the next call reopens the handle.
						if (h.handle == IntPtr.Zero) {
							h.handle = NativeMethods.UxTheme.OpenThemeData(s_cachedThemeControl.Handle, renderer.ClassList);

							// ThemeHandle is a struct, so the opened copy must be written back or
							// the slot would stay empty.
							cachedRenderers[index] = h;
						}

						handle = h.handle;
						_isCached = true;
						return;
					}
				}

				// Reached when a sub-app name is set or the class index is outside the cache. The
				// handle is opened on UxThemeControl so that any sub-app theme applied above takes
				// effect.
				handle = NativeMethods.UxTheme.OpenThemeData(UxThemeControl.Handle, renderer.ClassList);
				_isCached = false;
			}

			public bool IsValid {
				get {
					return handle != IntPtr.Zero;
				}
			}

			public IntPtr Handle {
				get {
					return handle;
				}
			}

			/// <summary>
			/// Cached handles are not closed here. They stay open until ResetState closes them.
			/// </summary>
			public void Dispose() {
				if (!_isCached) {
					NativeMethods.UxTheme.CloseThemeData(handle);
				}
			}
		}

		private class NativeMethods {
			[DllImport("comctl32.dll", EntryPoint = "DllGetVersion")]
			public static extern int DllGetVersion(ref ComCtlVersionInfo dllVersionInfo);

			[DllImport("gdi32.dll", EntryPoint = "GetWindowOrgEx")]
			public static extern bool GetWindowOrgEx(IntPtr hDC, out NativePoint point);

			/// <summary>
			/// Field order matches the native RECT layout that the uxtheme calls read by reference.
			/// </summary>
			public struct NativeRect {
				public int Left;
				public int Top;
				public int Right;
				public int Bottom;

				public NativeRect(Rectangle rectangle) {
					Left = rectangle.Left;
					Top = rectangle.Top;
					Right = rectangle.Right;
					Bottom = rectangle.Bottom;
				}

				public Rectangle ToRectangle() {
					return Rectangle.FromLTRB(Left, Top, Right, Bottom);
				}

				public override string ToString() {
					return ToRectangle().ToString();
				}
			}

			[SuppressUnmanagedCodeSecurity]
			public sealed class UxTheme {
				[DllImport("uxtheme", CharSet = CharSet.Unicode)]
				public static extern IntPtr OpenThemeData(IntPtr hWnd, string classes);

				[DllImport("uxtheme", CharSet = CharSet.Unicode)]
				public static extern bool CloseThemeData(IntPtr hTheme);

				[DllImport("uxtheme", CharSet = CharSet.Unicode)]
				public static extern int DrawThemeBackground(IntPtr hTheme, IntPtr hdc, int partId, int stateId, ref NativeRect pRect, ref NativeRect pClipRect);

				[DllImport("uxtheme", CharSet = CharSet.Unicode)]
				public static extern int DrawThemeBackgroundEx(IntPtr hTheme, IntPtr hdc, int partId, int stateId, ref NativeRect pRect, ref ThemeBackgroundInfo options);

				[DllImport("uxtheme", CharSet = CharSet.Unicode)]
				public static extern int DrawThemeParentBackground(IntPtr hWnd, IntPtr hdc, ref NativeRect pRect);

				[DllImport("uxtheme", CharSet = CharSet.Unicode)]
				public static extern int GetThemeColor(IntPtr hTheme, int partId, int stateId, int propId, out int color);

				[DllImport("uxtheme", CharSet = CharSet.Unicode)]
				public static extern int GetThemeMargins(IntPtr hTheme, IntPtr hdc, int partId, int stateId, int propId, ref NativeRect pRect, int[] margins);

				[DllImport("uxtheme", CharSet = CharSet.Unicode)]
				public static extern int GetThemeMetric(IntPtr hTheme, IntPtr hdc, int partId, int stateId, int propId, out int metric);

				[DllImport("uxtheme", CharSet = CharSet.Unicode)]
				public static extern int GetThemeBackgroundContentRect(IntPtr hTheme, IntPtr hdc, int partId, int stateId, ref NativeRect pBoundingRect, out NativeRect pContentRect);

				[DllImport("uxtheme", CharSet = CharSet.Auto)]
				public static extern int GetThemePartSize(IntPtr hTheme, IntPtr hdc, int partId, int stateId, IntPtr pRect, ThemeSizeType eSize, out NativePoint size);

				[DllImport("uxtheme", CharSet = CharSet.Unicode)]
				public static extern int DrawThemeText(IntPtr hTheme, IntPtr hdc, int partId, int stateId, [MarshalAs(UnmanagedType.LPWStr)] string text, int charCount, int flags, int flags2, ref NativeRect pRect);

				[DllImport("uxtheme", CharSet = CharSet.Unicode)]
				public static extern int GetThemeFilename(IntPtr hTheme, int partId, int stateId, int propId, [MarshalAs(UnmanagedType.LPWStr)] string name, int cchMaxBuffChars);

				[DllImport("uxtheme", ExactSpelling = true, CharSet = CharSet.Unicode)]
				public static extern int GetCurrentThemeName(string pszThemeFileName, int dwMaxNameChars, string pszColorBuff, int cchMaxColorChars, string pszSizeBuff, int cchMaxSizeChars);

				[DllImport("uxtheme", ExactSpelling = true)]
				public static extern bool IsAppThemed();

				[DllImport("uxtheme", CharSet = CharSet.Unicode)]
				public static extern int SetWindowTheme(IntPtr hWnd, string subAppName, string subIdList);

				[DllImport("uxtheme", CharSet = CharSet.Unicode)]
				public static extern bool IsThemeActive();

				[DllImport("uxtheme", CharSet = CharSet.Unicode)]
				public static extern int GetThemeAppProperties();

				private UxTheme() {
				}
			}

			/// <summary>
			/// Size must be set to the marshalled size of this struct before it is passed to
			/// DrawThemeBackgroundEx.
			/// </summary>
			public struct ThemeBackgroundInfo {
				public int Size;
				public int Flags;
				public NativeRect ClipRect;
			}

			public struct NativePoint {
				public int X;
				public int Y;
			}

			/// <summary>
			/// Passed by reference to DllGetVersion, which fills in the version fields after Size
			/// is set.
			/// </summary>
			public struct ComCtlVersionInfo {
				public int Size;
				public int MajorVersion;
				public int MinorVersion;
				public int BuildNumber;
				public int PlatformId;
			}
		}
    }
}
