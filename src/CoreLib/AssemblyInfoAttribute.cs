using System;

namespace CoreLib
{

	/// <summary>
	/// Applies once per assembly; the string argument is accepted and not stored.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
	class AssemblyInfoAttribute : Attribute
	{
		public AssemblyInfoAttribute(string str)
		{

		}
	}

}
