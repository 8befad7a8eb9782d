/*
 * Casts an object to Action<IConfigurationChangedArgs>; null stays null, and other types throw
 * InvalidCastException.
 */
namespace CoreLib
{
	using System;
	using Seldevel.Controller;

	internal sealed class VectorAttribute
	{
		internal static Action<IConfigurationChangedArgs> QuoteDirectory(object currentFilter)
		{
			return (Action<IConfigurationChangedArgs>) currentFilter;
		}
	}

}
