using System.ComponentModel;

namespace RenbeTra.SmartFieldPackEditor.DateTimePack
{
	/// <summary>
	/// Carries the value about to be set; handlers may cancel the change or replace NewValue.
	/// </summary>
	public class ValueChangingEventArgs : CancelEventArgs
	{
		private object newValue;

		public ValueChangingEventArgs(object newValue)
		{
			this.newValue = newValue;
		}

		public object NewValue
		{
			get { return newValue; }
			set { newValue = value; }
		}
	}
}
