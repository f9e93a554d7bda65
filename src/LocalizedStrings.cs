/*
 * Lets this assembly fetch localized UI strings by number. Each call forwards to StringManager
 * with this class's type and the text written at the call site.
 */
#region Using directives


using TELTATRO.CoreKit;

#endregion

namespace TELTATRO.CaptureCompilerKit
{
	internal abstract class LocalizedStrings : StringManager
	{
		public static string Get( int id, string s )
		{
			return StringManager.Get( typeof(LocalizedStrings), id, s );
		}

		public static string Get( StringList langs, int id, string s )
		{
			return StringManager.Get( langs, typeof(LocalizedStrings), id, s );
		}

		public static string GetSL( int id, string s )
		{
			return StringManager.GetSL( typeof(LocalizedStrings), id, s );
		}
	}
}
