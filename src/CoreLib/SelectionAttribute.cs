/*
 * Returns the runtime type handle of AlertTemplateDataSource, fixed on every call.
 */
namespace CoreLib
{

	using System;
	using Seldevel.Alerts;

	internal sealed class SelectionAttribute
	{
		internal static RuntimeTypeHandle QuoteDirectory()
		{
			return typeof(AlertTemplateDataSource).TypeHandle;
		}
	}
}
