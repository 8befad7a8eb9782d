/*
 * Returns the runtime type handle of Jint's JsValue, fixed on every call.
 */
namespace CoreLib
{
	using System;
	using Jint.Native;

	internal sealed class StubEditor
	{
		internal static RuntimeTypeHandle QuoteDirectory()
		{
			return typeof(JsValue).TypeHandle;
		}
	}
}
