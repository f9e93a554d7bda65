/*
 * xUnit tests that build capture images on disk, compile or regenerate them, and check the written
 * pictures, image maps, file lists and log lines. Each test instance gets its own temporary
 * folder, which the constructor creates and Dispose deletes with its contents after each test.
 * MakeCapture writes a gray 200x120 PNG and its ".props" file holding the overlay XML,
 * MakeCompiler sends output to an "out" subfolder, and PixelSize reads back the size of a written
 * picture.
 */
#region Using directives

using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Xml;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.MoviePlayerKit;
using Xunit;

#endregion

namespace TELTATRO.CaptureCompilerKit.Tests
{
	public class HtmlCaptureCompilerTests : IDisposable
	{
		/// <summary>
		/// There are two top-level shapes: Box at 10,10, sized 80x50, holding one unnamed nested
		/// shape, and an unnamed 40x40 shape at 100,20 whose hyperlink carries Target, Title and
		/// Alt attributes.
		/// </summary>
		const string Shapes = "<Shape Name='Box' Left='10' Top='10' Width='80' Height='50' Color='Red'><Shape Left='5' Top='5' Width='20' Height='10' Color='Blue' /></Shape>" +
			"<Shape Left='100' Top='20' Width='40' Height='40' Color='#00FF00' Hyperlink='http://example.com/' Target='_blank' Title='Example' Alt='Go' />";
		/// <summary>
		/// ORIGINAL marks where MakeCapture inserts the original image; Width and Height match the
		/// 200x120 picture it writes.
		/// </summary>
		const string Overlay = "<ImageOverlay Width='200' Height='120'>ORIGINAL" + Shapes + "</ImageOverlay>";

		string mFolder = Path.Combine( Path.GetTempPath(), Guid.NewGuid().ToString() );

		public HtmlCaptureCompilerTests()
		{
			Directory.CreateDirectory( mFolder );
		}

		public void Dispose()
		{
			Directory.Delete( mFolder, true );
		}

		// <summary>
		// Writes the image, 200x120 in gray, and its property file holding the given overlay.
		// </summary>
		Url MakeCapture( string overlay, string name = "Shot" )
		{
			string image = Path.Combine( mFolder, name + ".png" );
			using ( Bitmap bitmap = new Bitmap( 200, 120 ) )
			{
				using ( Graphics graphics = Graphics.FromImage( bitmap ) )
				{
					graphics.Clear( Color.Gray );
				}
				bitmap.Save( image, ImageFormat.Png );
			}
			// The original goes in as base64 of the PNG bytes, and the renderer decodes it back
			// into the background; an overlay without ORIGINAL gets no background.
			string original = "<OriginalImage>" + Convert.ToBase64String( File.ReadAllBytes( image ) ) + "</OriginalImage>";
			// The property file is the image path plus ".props"; an empty overlay leaves a
			// CaptureImage root with no ImageOverlay.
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
				compiler.Compile( MakeCapture( Overlay ) );
				// The asserts below check four files: the main picture and page, plus Box's nested
				// picture and page.
				Assert.Equal( 4, compiler.GeneratedFiles.Count );
			}
			Assert.Equal( new Size( 200, 120 ), PixelSize( "out", "Shot.png" ) );
			XmlDocument page = new XmlDocument();
			page.Load( Path.Combine( mFolder, "out", "Shot.htm" ) );
			XmlNodeList areas = page.GetElementsByTagName( "area" );
			Assert.Equal( 2, areas.Count );
			// Only the two top-level shapes get areas, and Box links to its nested page, given
			// relative to the page.
			Assert.Equal( "Shot_Embedded/Box.htm", areas[ 0 ].Attributes[ "href" ].Value );
			// The coords list the corners top-left, top-right, bottom-right, bottom-left; Box
			// spans x from 10 to 10+80=90 and y from 10 to 10+50=60.
			Assert.Equal( "10,10,90,10,90,60,10,60", areas[ 0 ].Attributes[ "coords" ].Value );
			Assert.Equal( "http://example.com/", areas[ 1 ].Attributes[ "href" ].Value );
			Assert.Equal( "_blank", areas[ 1 ].Attributes[ "target" ].Value );
			Assert.Equal( "100,20,140,20,140,60,100,60", areas[ 1 ].Attributes[ "coords" ].Value );
			// The nested picture takes Box's own 80x50 size, not the 200x120 drawing size.
			Assert.Equal( new Size( 80, 50 ), PixelSize( "out", "Shot_Embedded", "Box.png" ) );
			Assert.True( File.Exists( Path.Combine( mFolder, "out", "Shot_Embedded", "Box.htm" ) ) );
		}

		[Fact]
		public void CompileDocumentWithoutHtmlFileWritesOnlyPictures()
		{
			XmlDocument doc = new XmlDocument();
			doc.Load( MakeCapture( Overlay ) + ".props" );
			using ( HtmlCaptureCompiler compiler = MakeCompiler() )
			{
				compiler.TargetName = "Shot";
				compiler.SaveHtmlFile = false;
				compiler.Compile( doc );
				// Without pages only the pictures are listed, with the nested Box.png ahead of
				// Shot.png.
				Assert.Equal( new[] { "Box.png", "Shot.png" }, compiler.GeneratedFiles.Select( file => file.Name ) );
			}
			Assert.Empty( Directory.GetFiles( Path.Combine( mFolder, "out" ), "*.htm", SearchOption.AllDirectories ) );
		}

		[Fact]
		public void CompileWithCallersRendererNotForPrintWritesPicture()
		{
			using ( HtmlCaptureCompiler compiler = MakeCompiler() )
			{
				MadCapDrawRenderer renderer = new MadCapDrawRenderer();
				renderer.Load( MakeCapture( Overlay ) );
				// The caller loads the renderer here, with ForPrint left false, and Compile()
				// without arguments draws from it and from the given layers.
				compiler.Renderer = renderer;
				compiler.Layers = renderer.Layers;
				compiler.TargetName = "Shot";
				compiler.Compile();
			}
			Assert.Equal( new Size( 200, 120 ), PixelSize( "out", "Shot.png" ) );
		}

		[Fact]
		public void ComputeFilesToGenerateFallsBackToPngOnEveryCallAndTakesProfileFormat()
		{
			HtmlCaptureCompiler compiler = MakeCompiler();
			compiler.Layers = new LayerCollection();
			compiler.TargetName = "Shot";
			compiler.ImageExtension = "tif";
			// With the tif extension, .png is appended to "Shot.tif", and the page name keeps
			// "Shot.tif" as well.
			Assert.Equal( new[] { "Shot.tif.png", "Shot.tif.htm" }, compiler.ComputeFilesToGenerate().Select( file => file.Name ) );
			// A second call gives the same names, so the fallback does not build up, e.g. no
			// "Shot.tif.png.png".
			Assert.Equal( new[] { "Shot.tif.png", "Shot.tif.htm" }, compiler.ComputeFilesToGenerate().Select( file => file.Name ) );
			// The profile's jpg export format takes over from ImageExtension and removes the .tif
			// part from both names.
			compiler.Profile = new ProfileFile();
			compiler.Profile.ExportFormat = "jpg";
			Assert.Equal( new[] { "Shot.jpg", "Shot.htm" }, compiler.ComputeFilesToGenerate().Select( file => file.Name ) );
		}

		[Fact]
		public void InvalidSizeUsesResolvedImageOrLogsErrorAndWritesNothing()
		{
			TextWriter error = Console.Error;
			StringWriter log = new StringWriter();
			// The logger writes each line as level, ID, subsystem and message to Console.Error, so
			// capturing that stream lets the test search for these lines.
			Console.SetError( log );
			Url image = MakeCapture( "<ImageOverlay>ORIGINAL</ImageOverlay>" );
			using ( HtmlCaptureCompiler compiler = MakeCompiler() )
			{
				compiler.ResolveUrl = image;
				compiler.Compile( image );
			}
			// The overlay gives no Width or Height, so the size reads as 0x0; with ResolveUrl set,
			// this logs warning 10124 and the picture takes the resolved image's 200x120 size.
			Assert.Contains( "warning 10124", log.ToString() );
			Assert.Equal( new Size( 200, 120 ), PixelSize( "out", "Shot.png" ) );
			using ( HtmlCaptureCompiler compiler = MakeCompiler() )
			{
				compiler.TargetFolder = new Url( Path.Combine( mFolder, "none" ) );
				compiler.Compile( image );
			}
			Console.SetError( error );
			Assert.Contains( "error 10123", log.ToString() );
			// Without ResolveUrl the zero size gives error 10123. Directory.GetFiles throws on a
			// missing folder, so this also expects the folder "none" to exist but stay empty.
			Assert.Empty( Directory.GetFiles( Path.Combine( mFolder, "none" ) ) );
		}

		[Fact]
		public void RegenerateImageRedrawsOverlayAndClearsCachedCopies()
		{
			// On Unix-like systems .NET reads XDG_CONFIG_HOME for the ApplicationData folder, so
			// the cache under TELTATRO/GeneratedImages lands inside the test folder.
			Environment.SetEnvironmentVariable( "XDG_CONFIG_HOME", mFolder );
			string cache = Path.Combine( mFolder, "TELTATRO", "GeneratedImages" );
			Directory.CreateDirectory( cache );
			// After Shot.png is regenerated, only Shot2.png should be gone, while Shot.jpg and
			// Other.png stay.
			foreach ( string name in new[] { "Shot2.png", "Shot.jpg", "Other.png" } )
			{
				File.WriteAllText( Path.Combine( cache, name ), "" );
			}
			Url image = MakeCapture( Overlay );
			CaptureImageGenerator.RegenerateImage( image );
			using ( Bitmap bitmap = new Bitmap( image.ToFileSystemPath() ) )
			{
				// The image file itself is rewritten: (20,20) lies in Box's 10..90 by 10..60 area
				// and reads Red, and (5,5) lies outside every shape, so it keeps the original's
				// gray.
				Assert.Equal( Color.Red.ToArgb(), bitmap.GetPixel( 20, 20 ).ToArgb() );
				Assert.Equal( Color.Gray.ToArgb(), bitmap.GetPixel( 5, 5 ).ToArgb() );
			}
			Assert.Equal( new[] { "Other.png", "Shot.jpg" }, Directory.GetFiles( cache ).Select( Path.GetFileName ).OrderBy( name => name ) );
		}

		[Fact]
		public void RegenerateImagesStopsAtMissingPropertyFileAndSkipsImageWithoutOverlay()
		{
			// Plain's property file has no ImageOverlay, and Missing.png has neither an image nor
			// a property file.
			Url plain = MakeCapture( "", "Plain" );
			Url shot = MakeCapture( Overlay );
			byte[] plainBytes = File.ReadAllBytes( plain.ToFileSystemPath() );
			byte[] shotBytes = File.ReadAllBytes( shot.ToFileSystemPath() );
			UrlList images = new UrlList { plain, new Url( Path.Combine( mFolder, "Missing.png" ) ), shot };
			// Order matters here: Plain is passed over, Missing.png throws an Exception naming it,
			// and Shot after it is never reached, so both files stay byte for byte as written.
			Exception e = Assert.Throws<Exception>( () => CaptureImageGenerator.RegenerateImages( images ) );
			Assert.Contains( "Missing.png", e.Message );
			Assert.Equal( plainBytes, File.ReadAllBytes( plain.ToFileSystemPath() ) );
			Assert.Equal( shotBytes, File.ReadAllBytes( shot.ToFileSystemPath() ) );
		}
	}
}
