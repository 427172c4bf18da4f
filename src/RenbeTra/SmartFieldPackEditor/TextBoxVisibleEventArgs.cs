namespace RenbeTra.SmartFieldPackEditor
{
	/// <summary>
	/// Event data carrying a text.
	/// </summary>
	public class TextBoxVisibleEventArgs : System.EventArgs {
		private string text;

		public TextBoxVisibleEventArgs(string text)
		{
			this.text = text;
		}

		/// <summary>
		/// Read-only; the text is set once when the event data is created.
		/// </summary>
		public string Text {
			get {
				return this.text;
			}
		}

	}
}
