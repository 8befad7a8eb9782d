/*
 * Returns a PacketInformation array's length as nuint; a null array throws NullReferenceException.
 */
namespace CoreLib
{
	using System;
	using Seldevel.PacketGenerator;

	internal sealed class TemplateOptions
	{
		internal static nuint QuoteDirectory(PacketInformation[] currentFilter)
		{
			return (nuint)currentFilter.Length;
		}
	}

}
