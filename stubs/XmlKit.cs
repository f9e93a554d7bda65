// Stand-in for the maker's TELTATRO.XmlKit, which can't be had: only the members that
// CaptureCompilerKit calls.

#region Using directives

using System.Xml;

using TELTATRO.CoreKit;

#endregion

namespace TELTATRO.XmlKit
{
	public static class XmlDocumentWrapper
	{
		public static void Load( XmlDocument doc, IUrl url )
		{
			doc.Load( url.ToFileSystemPath() );
		}

		// <summary>
		// An html document with empty head and body, in the XHTML namespace when xhtml is true.
		// </summary>
		public static XmlDocument CreateEmptyMadCapXhtmlTopic( bool xhtml )
		{
			XmlDocument doc = new XmlDocument();
			doc.AppendChild( doc.CreateElement( "html", xhtml ? "http://www.w3.org/1999/xhtml" : "" ) );
			doc.DocumentElement.AddChild( "head" );
			doc.DocumentElement.AddChild( "body" );
			return doc;
		}

		public static void SaveAsXhtml( XmlDocument doc, IUrl url )
		{
			doc.Save( url.ToFileSystemPath() );
		}
	}

	public static class XmlNodeExtensions
	{
		public static XmlNode LookupChild( this XmlNode node, string name )
		{
			foreach ( XmlNode child in node.ChildNodes )
			{
				if ( child is XmlElement && child.LocalName == name )
				{
					return child;
				}
			}
			return null;
		}

		public static XmlNode AcquireChild( this XmlNode node, string name )
		{
			return node.LookupChild( name ) ?? node.AddChild( name );
		}

		// <summary>
		// Appends a new element, in its parent's namespace.
		// </summary>
		public static XmlNode AddChild( this XmlNode node, string name )
		{
			return node.AppendChild( node.OwnerDocument.CreateElement( name, node.NamespaceURI ) );
		}

		public static void SetAttribute( this XmlNode node, string name, string value )
		{
			( (XmlElement) node ).SetAttribute( name, value );
		}

		public static void SetAttribute( this XmlNode node, string name, int value )
		{
			node.SetAttribute( name, value.ToString() );
		}
	}
}
