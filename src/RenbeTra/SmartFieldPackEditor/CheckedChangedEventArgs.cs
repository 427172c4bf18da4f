/*
 * Carries the checked state that a change produced; it is set once at construction and is
 * read-only.
 */
using System;

namespace RenbeTra.SmartFieldPackEditor
{
	public class CheckedChangedEventArgs : EventArgs
	{
		private bool checkedState;

		public CheckedChangedEventArgs(bool checkedState)
		{
			this.checkedState = checkedState;
		}

		public bool Checked
		{
			get { return checkedState; }
		}
	}
}
