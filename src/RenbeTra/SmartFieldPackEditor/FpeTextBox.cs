/*
 * Plain TextBox subclass kept out of the designer toolbox.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace RenbeTra.SmartFieldPackEditor
{
	[ToolboxItem(false)]
	public class FpeTextBox : TextBox
	{
		public FpeTextBox()
		{
		}
	}
}
