// Stand-in for the maker's TELTATRO.CssKit, which can't be had: only the member that
// CaptureCompilerKit calls.

#region Using directives

using System.Collections.Generic;
using System.Xml;

using TELTATRO.XmlKit;

#endregion

namespace TELTATRO.CssKit
{
	public static class CssExtensions
	{
		// <summary>
		// Sets one property in the element's style attribute and keeps the others.
		// </summary>
		public static void SetStyleProperty( this XmlNode node, string name, string value )
		{
			List<string> properties = new List<string>();
			foreach ( string property in ( (XmlElement) node ).GetAttribute( "style" ).Split( ';' ) )
			{
				if ( property.Trim().Length > 0 && property.Split( ':' )[ 0 ].Trim() != name )
				{
					properties.Add( property.Trim() );
				}
			}
			properties.Add( name + ": " + value );
			node.SetAttribute( "style", string.Join( "; ", properties ) );
		}
	}
}
