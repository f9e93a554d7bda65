#region Using directives

using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Xml;

using TELTATRO.CoreKit;
using TELTATRO.CaptureCompilerKit;
using Xunit;

#endregion

namespace TELTATRO.CaptureCompilerKit.Tests
{
	public class HtmlCaptureCompilerTests
	{
		const string Shapes = "<Shape Name='Box' Left='10' Top='10' Width='80' Height='50' Color='Red'><Shape Left='5' Top='5' Width='20' Height='10' Color='Blue' /></Shape>" +
			"<Shape Left='100' Top='20' Width='40' Height='40' Color='#00FF00' Hyperlink='http://example.com/' Target='_blank' Title='Example' Alt='Go' />";

		string mFolder = Path.Combine( Path.GetTempPath(), Guid.NewGuid().ToString() );

		// <summary>
		// Writes Shot.png, 200x120 in gray, and its property file holding the given overlay.
		// </summary>
		Url MakeCapture( string overlay )
		{
			Directory.CreateDirectory( mFolder );
			string image = Path.Combine( mFolder, "Shot.png" );
			using ( Bitmap bitmap = new Bitmap( 200, 120 ) )
			{
				using ( Graphics graphics = Graphics.FromImage( bitmap ) )
				{
					graphics.Clear( Color.Gray );
				}
				bitmap.Save( image, ImageFormat.Png );
			}
			string original = "<OriginalImage>" + Convert.ToBase64String( File.ReadAllBytes( image ) ) + "</OriginalImage>";
			File.WriteAllText( image + ".props", "<CaptureImage>" + overlay.Replace( "ORIGINAL", original ) + "</CaptureImage>" );
			return new Url( image );
		}

		HtmlCaptureCompiler MakeCompiler()
		{
			HtmlCaptureCompiler compiler = new HtmlCaptureCompiler();
			compiler.ExecContext = new ExecContext();
			compiler.Title = "Shot";
			compiler.TargetFolder = new Url( Path.Combine( mFolder, "out" ) );
			return compiler;
		}

		Size PixelSize( params string[] path )
		{
			return ImageHelper.GetPixelSize( new Url( Path.Combine( mFolder, Path.Combine( path ) ) ) );
		}

		[Fact]
		public void CompileUrlWritesPictureAndImageMapAndNestedPictureAndPage()
		{
			using ( HtmlCaptureCompiler compiler = MakeCompiler() )
			{
				compiler.Compile( MakeCapture( "<ImageOverlay Width='200' Height='120'>ORIGINAL" + Shapes + "</ImageOverlay>" ) );
				Assert.Equal( 4, compiler.GeneratedFiles.Count );
			}
			Assert.Equal( new Size( 200, 120 ), PixelSize( "out", "Shot.png" ) );
			XmlDocument page = new XmlDocument();
			page.Load( Path.Combine( mFolder, "out", "Shot.htm" ) );
			XmlNodeList areas = page.GetElementsByTagName( "area" );
			Assert.Equal( 2, areas.Count );
			Assert.Equal( "Shot_Embedded/Box.htm", areas[ 0 ].Attributes[ "href" ].Value );
			Assert.Equal( "10,10,90,10,90,60,10,60", areas[ 0 ].Attributes[ "coords" ].Value );
			Assert.Equal( "http://example.com/", areas[ 1 ].Attributes[ "href" ].Value );
			Assert.Equal( "_blank", areas[ 1 ].Attributes[ "target" ].Value );
			Assert.Equal( "100,20,140,20,140,60,100,60", areas[ 1 ].Attributes[ "coords" ].Value );
			Assert.Equal( new Size( 80, 50 ), PixelSize( "out", "Shot_Embedded", "Box.png" ) );
			Assert.True( File.Exists( Path.Combine( mFolder, "out", "Shot_Embedded", "Box.htm" ) ) );
		}
	}
}
