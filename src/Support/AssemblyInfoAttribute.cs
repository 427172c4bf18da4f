/*
 * Attribute that takes one string argument, which its constructor discards.
 */
using System;

namespace Support
{
	public class AssemblyInfoAttribute : Attribute
	{
		public AssemblyInfoAttribute(string str)
		{
		}
	}
}
